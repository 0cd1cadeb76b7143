/*
 * Moves layers, layouts, sets, data sources and export profiles through the system clipboard and
 * drag data as XML strings. The format name is the ClipboardType name, and CocktailTypeSerializer
 * handles the conversion. A counter shared by Copy, Paste and DeserializeCopy appends a rising
 * number to pasted names.
 */
using System;
using System.Windows;

namespace Cocktail.Utility
{
    public class ClipboardManager
    {
        /// <summary>
        /// A count of the number of times we have pasted something, so we can duplicate names distinctly.
        /// </summary>
        private int copyCounter = 0;

        private readonly CocktailTypeSerializer serializer = new CocktailTypeSerializer();

        public ClipboardManager()
        {
        }

        public void Copy(IClipboardObject obj)
        {
            string data = serializer.SerializeData(obj);
            if (data != null)
                Clipboard.SetData(obj.CliboardObjectType.ToString(), data);
            // Resetting here makes pastes of the new copy count from 1 again: a copy followed by
            // two pastes gives Name 1 and then Name 2.
            this.copyCounter = 0;
        }

        public DataObject GetDragData(IClipboardObject obj)
        {
            string data = serializer.SerializeData(obj);
            if (data != null)
            {
                var dragData = new DataObject();
                dragData.SetData(obj.CliboardObjectType.ToString(), data);
                return dragData;
            }
            return null;
        }

        /// <summary>
        /// Pastes the first format, in enum order, that is on the clipboard and accepted by the
        /// target. If that data is not a string, it stops without pasting. The counter rises on
        /// every call, even when nothing is pasted.
        /// </summary>
        public void Paste(IClipboardTarget target)
        {
            copyCounter++;
            foreach (ClipboardType clipType in Enum.GetValues(typeof(ClipboardType)))
            {
                string dataFormat = clipType.ToString();
                if (Clipboard.ContainsData(dataFormat) && target.CanPaste(clipType))
                {
                    var xml = Clipboard.GetData(dataFormat) as string;
                    if (xml == null)
                        break;
                    var obj = serializer.DeserializeType(xml, clipType, " " + copyCounter.ToString());
                    target.Paste(obj);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first enum value, in declaration order, whose format is on the clipboard, or
        /// NotSet.
        /// </summary>
        public static ClipboardType GetDataType()
        {
            foreach (ClipboardType clipType in Enum.GetValues(typeof(ClipboardType)))
            {
                string dataFormat = clipType.ToString();
                if (Clipboard.ContainsData(dataFormat))
                {
                    return clipType;
                }
            }
            return ClipboardType.NotSet;
        }

        public string SerializeData(IClipboardObject obj)
        {
            return serializer.SerializeData(obj);
        }

        /// <summary>
        /// With rename off, no suffix is added and the counter is left alone; the serializer then
        /// keeps layer ids, as a move needs.
        /// </summary>
        public object DeserializeCopy(string xml, ClipboardType dataType, bool rename = true)
        {
            string postFix = string.Empty;
            if (rename)
            {
                copyCounter++;
                postFix = " " + copyCounter.ToString();
            }
            return serializer.DeserializeType(xml, dataType, postFix);
        }

        public object DeserializeType(string xml, ClipboardType dataType, string namePostfix = "")
        {
            return serializer.DeserializeType(xml, dataType, namePostfix);
        }
    }
}
