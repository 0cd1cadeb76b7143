/*
 * Describes a warp group layer by mesh rows, columns, position and size, a list of warp points,
 * and a WarpPresetHolder that picks the preset in use. The holder builds one instance of each of
 * nine preset kinds, keys them by type, and forwards their parameter changes as its own
 * ParametersChanged event. PointsSpecified ties these together for XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Warp", Default = "Warp *")]
    public class WarpLayer : GroupLayer
    {
        /// <summary>
        /// Rows, Columns, MeshWidth and MeshHeight start at 1, while MeshLeft and MeshTop start at
        /// 0.
        /// </summary>
        [Property]
        public int Rows { get; set; } = 1;

        [Property]
        public int Columns { get; set; } = 1;
        
        [Property]
        public double MeshWidth { get; set; } = 1;

        [Property]
        public double MeshHeight { get; set; } = 1;

        [Property]
        public double MeshLeft { get; set; }

        [Property]
        public double MeshTop { get; set; }

        [Property]
        public ObservableCollection<WarpPoint> Points { get; set; } = new ObservableCollection<WarpPoint>();

        [Property("Warp Preset", Editor = "WarpPresetTemplate", ExtendedEditor = "ExtendedWarpPresetTemplate")]
        public WarpPresetHolder Preset { get; set; } = new WarpPresetHolder();

        /// <summary>
        /// XmlSerializer reads a public bool named PointsSpecified to decide whether to write
        /// Points. It is true with a null Preset or a Custom or None type, and false for the nine
        /// preset kinds. The setter discards what deserialization assigns, so the value always
        /// comes from Preset.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool PointsSpecified
        {
            get
            {
                if (Preset == null) return true; // old warp layers don't have preset type

                return Preset.PresetType == WarpPresetType.Custom || Preset.PresetType == WarpPresetType.None;
            }
            set { } // ignored
        }
    }

    /// <summary>
    /// Extends a shape point with Up and Down coordinate pairs beside the inherited In and Out
    /// pairs, and with separate horizontal and vertical smoothing flags.
    /// </summary>
    [Serializable]
    public class WarpPoint : ShapePoint
    {
        [FloatProperty("Up X", Min = double.MinValue, Step = 1)]
        public double UpX { get; set; }

        [FloatProperty("Up Y", Min = double.MinValue, Step = 1)]
        public double UpY { get; set; }

        [FloatProperty("Down X", Min = double.MinValue, Step = 1)]
        public double DownX { get; set; }

        [FloatProperty("Down Y", Min = double.MinValue, Step = 1)]
        public double DownY { get; set; }

        [Property]
        public bool SmoothHorizontal { get; set; }

        [Property]
        public bool SmoothVertical { get; set; }
    }

    /// <summary>
    /// Holds the chosen preset type and the preset object behind it. It raises ParametersChanged,
    /// with itself as sender, when a preset it subscribed to reports a change.
    /// </summary>
    [Serializable]
    public class WarpPresetHolder : Base
    {
        private WarpPresetType m_presetType;
        private WarpPreset m_currentPreset;

        public event EventHandler ParametersChanged;
        public event EventHandler PresetTypeChanged;

        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<WarpPresetType, WarpPreset> AllPresets { get; } = new Dictionary<WarpPresetType, WarpPreset>();

        public WarpPresetHolder()
        {
            AllPresets.Add(WarpPresetType.Arc, new ArcPreset());
            AllPresets.Add(WarpPresetType.Arch, new ArchPreset());
            AllPresets.Add(WarpPresetType.Bulge, new BulgePreset());
            AllPresets.Add(WarpPresetType.Wave, new WavePreset());
            AllPresets.Add(WarpPresetType.Perspective, new PerspectivePreset());
            AllPresets.Add(WarpPresetType.Shear, new ShearPreset());
            AllPresets.Add(WarpPresetType.Twist, new TwistPreset());
            AllPresets.Add(WarpPresetType.Inflate, new InflatePreset());
            AllPresets.Add(WarpPresetType.Flag, new FlagPreset());

            // Each built-in preset is subscribed here, so a change on any of the nine reaches
            // ParametersChanged even while it is not current.
            foreach (var preset in AllPresets)
            {
                preset.Value.ParametersChanged += OnPresetParametersChanged;
            }
        }

        [EnumProperty("Warp Preset", typeof(WarpPresetType))]
        public WarpPresetType PresetType
        {
            get { return m_presetType; }
            set
            {
                // The change test runs before the field is overwritten, so PresetTypeChanged fires
                // only for a real change, while both PropertyChanged notices fire on every
                // assignment.
                bool c = m_presetType != value;
                m_presetType = value;
                // Custom and None give null; any other type is looked up in AllPresets, whose
                // indexer throws KeyNotFoundException for a type never added. The field is set
                // first so CurrentPreset files the preset under the new type.
                CurrentPreset = m_presetType == WarpPresetType.Custom || m_presetType == WarpPresetType.None ? null : AllPresets[m_presetType];
                OnPropertyChanged(nameof(PresetType));
                OnPropertyChanged(nameof(CurrentPreset));
                if (c) PresetTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Property]
        public WarpPreset CurrentPreset
        {
            get { return m_currentPreset; }
            set
            {
                // A non-null preset replaces the dictionary entry for the current type and is
                // subscribed; under Custom it is kept only in the field. This setter raises no
                // PropertyChanged of its own.
                m_currentPreset = value;
                if (value != null && m_presetType != WarpPresetType.Custom)
                {
                    AllPresets[m_presetType] = value;
                    m_currentPreset.ParametersChanged += OnCurrentPresetChanged;
                }
            }
        }

        private void OnPresetParametersChanged(object sender, EventArgs e)
        {
            ParametersChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnCurrentPresetChanged(object sender, EventArgs e)
        {
            ParametersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
