/*
 * Holds the program's color settings as a single, lazily created instance. On the first start
 * after a new install, the constructor copies SavedColors from the previous settings version,
 * upgrades the settings store and clears the install flag. It then loads SavedColors into an
 * observable collection that Save writes back as an array. Recent colors are kept only in memory,
 * in a queue fixed at 30 entries.
 */
using Velmetix.Core.Undo;
using Velmetix.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace Velmetix.Core
{
    public class Settings : Base
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the constructor once, even when Instance is first
        /// read from several threads at the same time.
        /// </summary>
        private static readonly Lazy<Settings> lazy = new Lazy<Settings>(() => new Settings());
        private ObservableCollection<Color> savedColors;
        private ObservableQueue<HsvColor> recentColors;


        /// <summary>
        /// The constructor is private, so Instance is the only way to get this object.
        /// </summary>
        private Settings()
        {
            if (Velmetix.Properties.Settings.Default.IsNewInstall)
            {
                try
                {
                    var savedColors = Velmetix.Properties.Settings.Default.GetPreviousVersion("SavedColors") as Color[]; // on upgrade, load previous version's SavedColors
                    if (savedColors != null)
                    {
                        Velmetix.Properties.Settings.Default.SavedColors = savedColors;
                    }
                }
                catch // no error popup, because failure to load SavedColors is covered by null check
                { }

                // Upgrade copies the earlier version's stored values into the current one.
                // Clearing and saving the flag keeps this block from running again on later
                // starts.
                Velmetix.Properties.Settings.Default.Upgrade();
                Velmetix.Properties.Settings.Default.IsNewInstall = false;
                Velmetix.Properties.Settings.Default.Save();
            }

            // The value is read through the indexer as Color[]. If it is missing or has another
            // type, the result is null and the collection starts empty.
            Color[] colors = Velmetix.Properties.Settings.Default["SavedColors"] as Color[];
            if (colors != null)
            {
                this.SavedColors = new ObservableCollection<Color>(colors);
            }
            else
            {
                this.SavedColors = new ObservableCollection<System.Windows.Media.Color>();
            }
            // Save never writes RecentColors, so this queue starts empty on every run. Its
            // capacity is 30, and IsResizable is false.
            this.recentColors = new ObservableQueue<HsvColor>() { Capacity = 30, IsResizable = false };
        }

        public void Save()
        {
            // ToArray stores a plain Color[], the same type the constructor reads back.
            Velmetix.Properties.Settings.Default["SavedColors"] = this.SavedColors.ToArray();
            Velmetix.Properties.Settings.Default.Save();
        }

        public static Settings Instance
        {
            get { return lazy.Value; }
        }


        public ObservableCollection<Color> SavedColors
        {
            get { return savedColors; }
            // Replacing the whole collection raises the change notice so bindings switch to the
            // new instance.
            set { this.savedColors = value; this.OnPropertyChanged("SavedColors"); }
        }

        public ObservableQueue<HsvColor> RecentColors
        {
            get { return recentColors; }
            set { this.recentColors = value; this.OnPropertyChanged("RecentColors"); }
        }
    }
}
