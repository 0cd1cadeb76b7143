/*
 * Converts the models behind the five clipboard-capable view models to XML strings and back, with
 * XmlSerializer doing the work. SerializeData picks the model type from the object's clipboard
 * type. DeserializeType rebuilds the model, appends a name suffix and assigns new ids according to
 * the type. Archive also uses the static Serialize and Deserialize pair for deep copies, and those
 * keep every id.
 */
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.ViewModel;
using Cocktail.ViewModel.Export;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Cocktail.Utility
{
    public class CocktailTypeSerializer
    {
        public CocktailTypeSerializer()
        {

        }

        /// <summary>
        /// A view model of the wrong class for its declared clipboard type throws. A type outside
        /// the five cases returns null, which callers take as nothing to copy.
        /// </summary>
        public string SerializeData(IClipboardObject obj)
        {
            string data = null;
            switch (obj.CliboardObjectType)
            {
                case ClipboardType.CocktailLayer:
                    LayerViewModel layerVM = obj as LayerViewModel;
                    if (layerVM != null)
                        data = CocktailTypeSerializer.Serialize(layerVM.Model, typeof(Layer));
                    else
                        throw new Exception("CocktailTypeSerializer.SerializeData got ClipboardType Layer but tried to cast it on a LayerViewModel");
                    break;
                case ClipboardType.CocktailLayout:
                    LayoutViewModel layoutVM = obj as LayoutViewModel;
                    if (layoutVM != null)
                        data = CocktailTypeSerializer.Serialize(layoutVM.Model, typeof(Layout));
                    else
                        throw new Exception("CocktailTypeSerializer.SerializeData got ClipboardType Layout but tried to cast it on a LayoutViewModel");
                    break;
                case ClipboardType.CocktailSet:
                    SetViewModel setVM = obj as SetViewModel;
                    if (setVM != null)
                        data = CocktailTypeSerializer.Serialize(setVM.Model, typeof(Set));
                    else
                        throw new Exception("CocktailTypeSerializer.SerializeData got ClipboardType Set but tried to cast it on a SetViewModel");
                    break;
                case ClipboardType.CocktailDataSource:
                    DataSourceViewModel dsVM = obj as DataSourceViewModel;
                    if (dsVM != null)
                        data = CocktailTypeSerializer.Serialize(dsVM.Model, typeof(DataSource));
                    else
                        throw new Exception("CocktailTypeSerializer.SerializeData got ClipboardType DataSource but tried to cast it on a DataSourceViewModel");
                    break;
                case ClipboardType.CocktailExportProfile:
                    ExportProfileViewModel exProfVM = obj as ExportProfileViewModel;
                    if (exProfVM != null)
                        data = CocktailTypeSerializer.Serialize(exProfVM.Model, typeof(ExportProfile));
                    else
                        throw new Exception("CocktailTypeSerializer.SerializeData got ClipboardType ExportProfile but tried to cast it on a ExportProfileViewModel");
                    break;
            }
            return data;
        }

        /// <summary>
        /// Layouts, data sources and export profiles always get a fresh GUID in the braced "B"
        /// format. Layers get one only when a suffix is given, and sets keep theirs. An unknown
        /// type returns null, and XML of the wrong shape makes XmlSerializer throw.
        /// </summary>
        public object DeserializeType(string xml, ClipboardType dataType, string namePostfix = "")
        {
            switch (dataType)
            {
                case ClipboardType.CocktailLayer:
                    var dataAsLayer = CocktailTypeSerializer.Deserialize(xml, typeof(Layer));
                    var layer = dataAsLayer as Layer;
                    if (layer != null)
                    {
                        layer.Name += namePostfix;
                        if (!string.IsNullOrEmpty(namePostfix)) // a copy, not a drag-move (which must keep its id)
                            RenewIds(layer);
                    }
                    return dataAsLayer;
                case ClipboardType.CocktailLayout:
                    var dataAsLayout = CocktailTypeSerializer.Deserialize(xml, typeof(Layout));
                    var layout = dataAsLayout as Layout;
                    if (layout != null)
                    {
                        layout.Name += namePostfix;
                        layout.UniqueId = Guid.NewGuid().ToString("B");
                    }
                    return dataAsLayout;
                case ClipboardType.CocktailSet:
                    var dataAsSet = CocktailTypeSerializer.Deserialize(xml, typeof(Set));
                    var set = dataAsSet as Set;
                    if (set != null)
                        set.Name += namePostfix;
                    return dataAsSet;
                case ClipboardType.CocktailDataSource:
                    var dataAsDataSource = CocktailTypeSerializer.Deserialize(xml, typeof(DataSource));
                    var dataSource = dataAsDataSource as DataSource;
                    if (dataSource != null)
                    {
                        dataSource.Name += namePostfix;
                        dataSource.UniqueId = Guid.NewGuid().ToString("B");
                        // This returns at once while Initialize runs. ReloadData runs after
                        // Initialize finishes, whether or not Initialize succeeded, so the caller
                        // may receive the source before its data is loaded.
                        dataSource.Initialize().ContinueWith((Task<bool> v) => { dataSource.ReloadData(); });
                    }
                    return dataAsDataSource;
                case ClipboardType.CocktailExportProfile:
                    var dataAsExportProfile = CocktailTypeSerializer.Deserialize(xml, typeof(ExportProfile));
                    var exportProfile = dataAsExportProfile as ExportProfile;
                    if (exportProfile != null)
                    {
                        exportProfile.Name += namePostfix;
                        exportProfile.UniqueId = Guid.NewGuid().ToString("B");
                    }
                    return dataAsExportProfile;
                default:
                    return null;
            }

        }

        /// <summary>
        /// Gives the layer, and recursively every layer inside a group, a new GUID, so a pasted
        /// copy shares no id with its source.
        /// </summary>
        private static void RenewIds(Layer layer)
        {
            layer.UniqueId = Guid.NewGuid().ToString("B");
            if (layer is Cocktail.Model.Layers.GroupLayer group)
                foreach (Layer child in group.Layers)
                    RenewIds(child);
        }

        /// <summary>
        /// A new XmlSerializer is built on each call. The result is an object that callers cast to
        /// the type they asked for.
        /// </summary>
        internal static object Deserialize(string xml, Type type)
        {
            using (TextReader sr = new StringReader(xml))
            {
                var xs = new XmlSerializer(type);
                return xs.Deserialize(sr);
            }
        }

        /// <summary>
        /// Returns the whole XML document as one string, which both the clipboard and Archive's
        /// deep copies use.
        /// </summary>
        internal static string Serialize(Object obj, Type type)
        {
            var xs = new XmlSerializer(type);
            using (var sw = new StringWriter())
            {
                xs.Serialize(sw, obj);
                return sw.ToString();
            }
        }
    }
}
