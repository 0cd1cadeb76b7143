/*
 * Packs a project and the files it refers to into one zip archive, and unpacks such an archive
 * into a folder. Create round-trips the project model through XML to get a detached copy. It then
 * writes deep copies of each layout, set and export profile under a temporary folder, at relative
 * paths with parent-folder steps stripped. Each data source with rows becomes an .xlsx workbook,
 * then the project file is written, the image files found while walking layout layers are copied,
 * and the folder is zipped. The PopulateImageLinks overloads gather those image paths and also
 * rewrite them inside the copied layouts, so the layouts match where the files land. Extract
 * locates the project file inside an archive, extracts everything and can rename that file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.View;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using ClosedXML.Excel;
using Velmetix.Core;

namespace Cocktail.Utility
{
    public class Archive
    {
        /// <summary>
        /// Create uses this to serialize each layout, set and export profile view model, so that
        /// CocktailTypeSerializer.Deserialize can turn the XML into an independent copy.
        /// </summary>
        private readonly CocktailTypeSerializer typeSerializer = new CocktailTypeSerializer();
        public Archive()
        {
        }

        /// <summary>
        /// Returns the path of the extracted project file, or null after logging an error when no
        /// entry name ends in .cocktail (checked without regard to case). Only the first such entry
        /// counts. With a projectName, the file is moved to destination\projectName.cocktail,
        /// replacing any file there. For example, entry Deck.cocktail with projectName "Spring"
        /// returns destination\Spring.cocktail.
        /// </summary>
        public static string Extract(string filePath, string destination, string projectName)
        {
            string projFile = null;
            // Check for .cocktail file and unzip all content
            using (ZipArchive zip = ZipFile.OpenRead(filePath))
            {
                // The entries are scanned before extracting, so an archive without a project
                // writes nothing to disk.
                foreach (var entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith(".cocktail", true, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        projFile = entry.FullName;
                        break;
                    }
                }
            }
            if (projFile == null)
            {
                Globals.Instance.Log.Error("No Cocktail Project Found In Archive");
                return null;
            }
            else
            {
                // The third argument allows overwriting, so extracting again into the same folder
                // does not fail on existing files.
                ZipFile.ExtractToDirectory(filePath, destination, true);
                var projLocation = destination + "\\" + projFile;
                if (projectName != null)
                {
                    string oldLocation = destination + "\\" + projFile;
                    projLocation = destination + "\\" + projectName + ".cocktail";
                    if (File.Exists(oldLocation))
                    {
                        if (oldLocation != projLocation)
                            File.Move(oldLocation, projLocation, true);
                    }
                }
                return projLocation;
            }
        }

        /// <summary>
        /// Nothing is exported if some item has no file yet and the user declines the prompt or the
        /// save does not complete. Every exception after that point is logged and swallowed,
        /// including the ones raised for unsaved items. The caller learns of a failure only through
        /// the log.
        /// </summary>
        public async Task Create(ProjectViewModel project, string path)
        {
            if (!AllFilePathsValid(project))
            {
                var choiceDialog = new ChoiceDialog
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    Message = "All Layouts, Sets and Export Profiles must be saved to a file inside a project folder.  Save all now?",
                    Option1 = "Yes",
                    Option2 = "No, Cancel Export",
                };
                choiceDialog.ShowDialog();
                if (choiceDialog.Choice != Choice.Option1)
                    return;
                if (!Globals.Instance.MainWindowVM.SaveAll())
                    return;
            }
            try
            {
                // GetRandomFileName returns a bare name, so this is a fresh folder path under the
                // system temp directory; the folder is created below and zipped as a whole at the
                // end.
                var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                StringBuilder sb = new StringBuilder();
                // The round trip through XML gives a copy that can be changed freely without
                // touching the open project.
                using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
                    new XmlSerializer(typeof(Project), string.Empty).Serialize(writer, project.Model);
                //Copy the project then fix the file paths manually
                var tempString = sb.ToString();
                // CurrentProject is captured before the copy is constructed and assigned back
                // right after, so the global holds the same project it held beforehand.
                var currentProject = Globals.Instance.CurrentProject;
                var projectCopy = new Project();
                Globals.Instance.CurrentProject = currentProject;
                using (var reader = XmlReader.Create(new StringReader(tempString)))
                    projectCopy.ReadXml(reader, false, null);
                // PopulateImageLinks searches this view model's data sources and rows for directly
                // linked image cells.
                var projectCopyVM = new ProjectViewModel(projectCopy);
                projectCopyVM.InitializeCollections();
                var imageLinks = new List<string>();
                //Create a temporary folder to compress at the end.
                string projectFileLocation = tempFilePath;
                Directory.CreateDirectory(projectFileLocation);
                projectFileLocation += "\\";
                foreach (var layoutVM in project.Layouts)
                {
                    // An item without a full path cannot be placed in the archive, so this aborts
                    // the whole export; the catch below logs it.
                    if (string.IsNullOrEmpty(layoutVM.Model.FileName.FullPath))
                        throw new Exception("Layout file \"" + layoutVM.Name + "\" not saved to file.");
                    // Serializing the view model and deserializing the XML as a Layout gives an
                    // independent copy, whose paths can be rewritten without changing the open
                    // layout.
                    var copyOfLayout = CocktailTypeSerializer.Deserialize(typeSerializer.SerializeData(layoutVM), typeof(Layout)) as Layout;
                    projectCopy.Layouts.Add(copyOfLayout);
                    copyOfLayout.FileName.RelativePath = layoutVM.Model.FileName.RelativePath;
                    var copyOfLayoutVM = new LayoutViewModel(copyOfLayout, null);
                    // Example: ..\Layouts\card.layout becomes ../Layouts/card.layout, then
                    // /Layouts/card.layout, then Layouts/card.layout, so the file lands inside the
                    // temporary folder.
                    copyOfLayout.FileName = ConvertPath(copyOfLayout.FileName);
                    // This must run before the copy is serialized below. It rewrites the copy's
                    // image paths to their converted form and records the original paths, which
                    // the copy step needs to find the source files.
                    PopulateImageLinks(projectCopyVM, copyOfLayoutVM, imageLinks);
                    //Write The Layout File To Disk
                    var layoutDestination = projectFileLocation + copyOfLayout.FileName.RelativePath;
                    EnsureFolderExists(layoutDestination);
                    using (var writer = new FileStream(layoutDestination, FileMode.Create))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(Layout), "");
                        ser.Serialize(writer, copyOfLayout);
                    }
                }
                // Only sources that get a workbook are collected here. The copy's data source list
                // is later replaced by this one, so a source with no rows is left out of the
                // archived project.
                var finalExcel = new List<DataSource>();
                foreach (var dataSourceVM in project.DataSources)
                {

                    var workbook = new XLWorkbook();
                    if (dataSourceVM.Model.NumRows > 0)
                    {
                        var archivedSheets = new ObservableCollection<LanguageSheetMap>();
                        foreach (var sheet in dataSourceVM.Model.LocalizationSheets)
                        {
                            // These per-sheet tallies of non-empty cells, indexed by output column
                            // and output row, decide which columns and rows are deleted
                            // afterwards.
                            var columnCountsForSheet = new int[dataSourceVM.Model.Columns.Count];
                            var rowCountsForSheet = new int[dataSourceVM.Model.NumRows];
                            // A CSV source's sheet is its file path: the worksheet gets a name Excel accepts, and the archived language map names it.
                            var sheetName = XLHelper.CreateSafeSheetName(sheet.Sheet);
                            // A repeated safe name gets a number in front until it is unique: a
                            // second sheet whose name is also Cards is tried as 2 Cards, then 3
                            // Cards.
                            for (int n = 2; workbook.Worksheets.Contains(sheetName); n++)
                                sheetName = XLHelper.CreateSafeSheetName(n + " " + sheet.Sheet);
                            archivedSheets.Add(new LanguageSheetMap(sheet.Language, sheetName));
                            var worksheet = workbook.Worksheets.Add(sheetName);
                            var colNum = 1;
                            // Row 1 holds the column keys as headers, without the id and name
                            // columns. Data starts at row 2, so output row r sits at spreadsheet
                            // row r + 2.
                            foreach (var column in dataSourceVM.Model.Columns)
                            {
                                if (!(column.Key.Equals(DataSource.idColumn) || column.Key.Equals(DataSource.nameColumn)))
                                {
                                    worksheet.Row(1).Cell(colNum).Value = column.Key;
                                    colNum++;
                                }
                            }
                            int rowNum = 0;
                            var oldRowId = "";
                            foreach (var id in dataSourceVM.Model.AllIds)
                            {
                                var colNumCount = 0;
                                var currentId = dataSourceVM.Model.GetCell(dataSourceVM.Model.IdColumn, id, sheet.Language, false);
                                // Consecutive ids whose id cell reads the same are written once,
                                // using the first. For example, ids reading A, A, B give A at row
                                // 2 and B at row 3. Because oldRowId starts empty, an id cell with
                                // empty text adds no row.
                                if (!oldRowId.Equals(currentId.ToString()))
                                {
                                    foreach (var column in dataSourceVM.Model.Columns)
                                    {
                                        if (!(column.Key.Equals(DataSource.idColumn) || column.Key.Equals(DataSource.nameColumn)))
                                        {
                                            object cellValue = dataSourceVM.Model.GetCell(column.Key, id, sheet.Language, false);
                                            // Null or empty values stay blank and are not counted,
                                            // so a column or row holding only these is deleted
                                            // below. Every value is written as text.
                                            if (cellValue != null && !string.IsNullOrEmpty(cellValue.ToString()))
                                            {
                                                worksheet.Row(rowNum + 2).Cell(colNumCount + 1).Value = cellValue.ToString();
                                                columnCountsForSheet[colNumCount]++;
                                                rowCountsForSheet[rowNum]++;
                                            }
                                            colNumCount++;
                                        }
                                    }
                                    rowNum++;
                                }
                                oldRowId = currentId.ToString();
                            }
                            // Deleting from the last column back keeps the indices still to be
                            // checked valid. If columns 1 and 3 are empty, 3 goes first and column
                            // 1 has not moved.
                            for (int i = columnCountsForSheet.Length - 1; i >= 0; i--)
                            {
                                if (columnCountsForSheet[i] == 0)
                                {
                                    worksheet.Column(i + 1).Delete();
                                }
                            }
                            // Rows are deleted bottom-up for the same reason. Tally entries past
                            // the last written row are also zero, so those rows are deleted too,
                            // though they are already empty.
                            for (int i = rowCountsForSheet.Length - 1; i >= 0; i--)
                            {
                                if (rowCountsForSheet[i] == 0)
                                {
                                    worksheet.Row(i + 2).Delete();
                                }
                            }
                        }

                        var workBookLocation = projectFileLocation + dataSourceVM.Model.UniqueId + ".xlsx";
                        workbook.SaveAs(workBookLocation);
                        // The archived source is always an Excel source. It keeps the id, column
                        // roles and layout and export mappings, with the new sheet map and the
                        // workbook's relative name in place of the originals.
                        var finalSource = new ExcelDataSource {
                            UniqueId = dataSourceVM.Model.UniqueId,
                            Name = dataSourceVM.Model.Name,
                            ProjectPath = dataSourceVM.Model.ProjectPath,
                            IdColumn = dataSourceVM.Model.IdColumn,
                            NameColumn = dataSourceVM.Model.NameColumn, 
                            VariantsColumn = dataSourceVM.Model.VariantsColumn,
                            DefaultLayoutId = dataSourceVM.Model.DefaultLayoutId,
                            DataSourceLayoutMap = dataSourceVM.Model.DataSourceLayoutMap,
                            DefaultBackLayoutId = dataSourceVM.Model.DefaultBackLayoutId,
                            DataSourceBackLayoutMap = dataSourceVM.Model.DataSourceBackLayoutMap,
                            DefaultExportProfileId = dataSourceVM.Model.DefaultExportProfileId,
                            LocalizationSheets = archivedSheets,
                            FileName = (FilePath)(dataSourceVM.Model.UniqueId + ".xlsx")
                        };
                        finalExcel.Add(finalSource);
                    }
                }
                projectCopy.DataSources.Clear();
                foreach (var ds in finalExcel)
                {
                    projectCopy.DataSources.Add(ds);
                }
                // Sets and export profiles follow the layout steps, without collecting images.
                foreach (var setVM in project.Sets)
                {
                    if (string.IsNullOrEmpty(setVM.Model.FileName.FullPath))
                        throw new Exception("Set file \"" + setVM.Name + "\" not saved to file.");
                    var copyOfSet = CocktailTypeSerializer.Deserialize(typeSerializer.SerializeData(setVM), typeof(Set)) as Set;
                    projectCopy.Sets.Add(copyOfSet);
                    copyOfSet.FileName.RelativePath = setVM.Model.FileName.RelativePath;
                    copyOfSet.FileName = ConvertPath(copyOfSet.FileName);
                    //Write The Set File To Disk
                    var setDestination = projectFileLocation + copyOfSet.FileName.RelativePath;
                    EnsureFolderExists(setDestination);
                    using (var writer = new FileStream(setDestination, FileMode.Create))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(Set), "");
                        ser.Serialize(writer, copyOfSet);
                    }
                }
                foreach (var exportVM in project.ExportProfiles)
                {
                    if (string.IsNullOrEmpty(exportVM.Model.FileName.FullPath))
                        throw new Exception("Export Profile file \"" + exportVM.Name + "\" not saved to file.");
                    var copyOfExport = CocktailTypeSerializer.Deserialize(typeSerializer.SerializeData(exportVM), typeof(ExportProfile)) as ExportProfile;
                    projectCopy.ExportProfiles.Add(copyOfExport);
                    copyOfExport.FileName.RelativePath = exportVM.Model.FileName.RelativePath;
                    copyOfExport.FileName = ConvertPath(copyOfExport.FileName);
                    //Write The Export Profile File To Disk
                    var exportProfileDestination = projectFileLocation + copyOfExport.FileName.RelativePath;
                    EnsureFolderExists(exportProfileDestination);
                    using (var writer = new FileStream(exportProfileDestination, FileMode.Create))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(ExportProfile), "");
                        ser.Serialize(writer, copyOfExport);
                    }
                }
                //Write The Project File To Disk
                var projectFileName = project.Model.FileName.Remove(0, project.Model.FileName.LastIndexOfAny(new char[] { '\\', '/' }));
                // projectFileName starts at the last separator of the project's path:
                // C:\Work\Deck.cocktail gives \Deck.cocktail. The project file therefore goes to
                // the root of the temporary folder under its current name.
                projectCopy.FileName = projectFileLocation + projectFileName;
                using (var writer = new FileStream(projectCopy.FileName, FileMode.Create))
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true }))
                    new XmlSerializer(typeof(Project), string.Empty).Serialize(xmlWriter, projectCopy);

                //copy the image files to new location
                foreach (var file in imageLinks.Distinct())
                {
                    // Distinct drops repeats, such as an image used by several layouts. Empty
                    // entries and files missing from disk are skipped rather than failing the
                    // export.
                    if (string.IsNullOrEmpty(file))
                        continue;
                    // The recorded text is the original relative path, so FullPath resolves to the
                    // source file, while ConvertPath gives the destination.
                    var filePath = new FilePath { RelativePath = file };
                    if (!filePath.FileExists)
                        continue;
                    var newFilePath = ConvertPath(filePath);
                    var fileDestination = projectFileLocation + newFilePath.RelativePath;
                    EnsureFolderExists(fileDestination);
                    // Overwrite is on because different sources can convert to one destination;
                    // ..\img\a.png and img\a.png both become img/a.png.
                    System.IO.File.Copy(filePath.FullPath, fileDestination, true);
                }
                //Overwrite File Just In Case
                if (File.Exists(path))
                    File.Delete(path);
                // The folder's contents, not the folder itself, become the entries, so Extract
                // finds the project file at the archive root.
                ZipFile.CreateFromDirectory(projectFileLocation, path);
                Cocktail.Globals.Instance.Log.Info("Successfully Exported " + project.Model.Name + " To " + path);
            }
            catch (Exception e)
            {
                Cocktail.Globals.Instance.Log.Error("Failed To Export Project", e);
            }
        }

        

        /// <summary>
        /// Switches to forward slashes, removes every .. sequence and trims leading separators, so
        /// the result stays below whatever folder it is appended to. The .. sequence is removed
        /// anywhere, so a..b.png becomes ab.png. Only RelativePath is set on the returned FilePath.
        /// </summary>
        private static FilePath ConvertPath(FilePath origPath)
        {
            FilePath newPath = new FilePath();
            newPath.RelativePath = origPath.RelativePath.Replace(@"\", @"/");
            newPath.RelativePath = newPath.RelativePath.Replace(@"..", string.Empty).TrimStart('\\', '/');
            return newPath;
        }

        /// <summary>
        /// Returns false only when creating the missing folder throws. Create does not check the
        /// result; a folder that could not be made shows up when the file is opened there.
        /// </summary>
        public static bool EnsureFolderExists(string filepath)
        {
            // use Path class to manipulate file path
            string folder = Path.GetDirectoryName(filepath);
            // check if folder exists and if not, create it
            if (!Directory.Exists(folder))
            { 
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        

        /// <summary>
        /// Visits the top-level layers; the layer overload recurses into groups, so nested layers
        /// are covered too.
        /// </summary>
        private void PopulateImageLinks(ProjectViewModel project, LayoutViewModel layout, List<string> imageLinks)
        {
            //Find All Links Belonging To Layout
            foreach (var layer in layout.Layers)
            {
                PopulateImageLinks(project, layout, layer, imageLinks);
            }
        }

        private void PopulateImageLinks(ProjectViewModel project, LayoutViewModel layout, LayerViewModel layer, List<string> imageLinks)
        {
            // Children of a group are visited first, and then the group's own properties are
            // checked like any layer's.
            if (layer is BaseGroupLayerViewModel)
            {
                foreach (LayerViewModel child in (layer as BaseGroupLayerViewModel).ChildLayers)
                {
                    PopulateImageLinks(project, layout, child, imageLinks);
                }
            }
            foreach (Property prop in layer.Properties.Values)
            {
                // Properties are picked by their metadata attribute; the value is then cast, and a
                // value of another type is skipped.
                if (prop.Metadata is DataLinkFilePathPropertyAttribute)
                {
                    var dataLinkFilePath = prop.Value as DataLink<FilePath>;
                    if (dataLinkFilePath != null)
                        PopulateImageLinks(project, layout, dataLinkFilePath, imageLinks);
                }
                if (prop.Metadata is DataLinkBrushPropertyAttribute)
                {
                    var dataLinkBrush = prop.Value as DataLink<BrushHolder>;
                    if (dataLinkBrush != null)
                        PopulateImageLinks(dataLinkBrush, imageLinks);
                }
            }
        }

        /// <summary>
        /// Collects from the design brush and, for mapped links only, from every mapped brush.
        /// </summary>
        private static void PopulateImageLinks(DataLink<BrushHolder> link, List<string> imageLinks)
        {
            var brush = link.DesignValue;
            if (brush != null)
                PopulateImageLinks(brush, imageLinks);
            if (link.LinkType == LinkType.Mapped)
            {
                foreach (var mapping in link.ValueMap)
                {
                    var brushMap = mapping.Value as BrushHolder;
                    if (brushMap != null)
                        PopulateImageLinks(brushMap, imageLinks);
                }
            }
        }
        /// <summary>
        /// An image or SVG brush whose file exists has its original path recorded and then replaced
        /// by the converted one. Other brush kinds and missing files keep their paths.
        /// </summary>
        private static void PopulateImageLinks(BrushHolder brush, List<string> imageLinks)
        {
            var pathAsImage = brush.CurrentBrushModel as Image;
            if (pathAsImage != null)
            {
                if (pathAsImage.FileName.FileExists)
                {
                    imageLinks.Add(pathAsImage.FileName.RelativePath);
                    pathAsImage.FileName.RelativePath = ConvertPath(pathAsImage.FileName).RelativePath;
                }
            }
            var pathAsSvg = brush.CurrentBrushModel as SvgDrawing;
            if (pathAsSvg != null)
            {
                if (pathAsSvg.FileName.FileExists)
                {
                    imageLinks.Add(pathAsSvg.FileName.RelativePath);
                    pathAsSvg.FileName.RelativePath = ConvertPath(pathAsSvg.FileName).RelativePath;
                }
            }
        }

        /// <summary>
        /// The design value is recorded and rewritten only when its file exists. A direct link
        /// reads the linked column in every project language for each row whose front or back
        /// layout is this layout; those cell paths are recorded but the cell text is left as it is.
        /// A mapped link records and rewrites every non-null mapped path without checking for the
        /// file; the copy step skips files that are missing.
        /// </summary>
        private static void PopulateImageLinks(ProjectViewModel project, LayoutViewModel layout, DataLink<FilePath> filePathLink, List<string> imageLinks)
        {
            if (filePathLink.DesignValue?.FileExists == true)
            {
                imageLinks.Add(filePathLink.DesignValue.RelativePath);
                filePathLink.DesignValue.RelativePath = ConvertPath(filePathLink.DesignValue).RelativePath;
            }
            if (filePathLink.IsLinked)
            {
                if (filePathLink.LinkType == LinkType.Direct)
                {
                    //Find Files Linked To Layout
                    var linkedColumn = filePathLink.LinkedColumn;
                    foreach (var ds in project.DataSources)
                    {
                        foreach (var row in ds.AllItems)
                        {
                            var layoutId = ds.Model.GetFrontLayoutAddress(row.Id);
                            var backId = ds.Model.GetBackLayoutAddress(row.Id);
                            if (layoutId == layout.Model.UniqueId || backId == layout.Model.UniqueId)
                            {
                                foreach (string language in project.Model.Languages)
                                {
                                    string imageFileLocation = ds.Model.GetCell(linkedColumn, row.Id, language, true) as string;
                                    if (imageFileLocation != null && !string.IsNullOrEmpty(imageFileLocation))
                                    {
                                        imageLinks.Add(imageFileLocation);
                                    }
                                }
                            }
                        }
                    }
                }
                if (filePathLink.LinkType == LinkType.Mapped)
                {
                    foreach (var vp in filePathLink.ValueMap)
                    {
                        var fp = vp.Value as FilePath;
                        if (fp?.RelativePath != null)
                        {
                            imageLinks.Add(fp.RelativePath);
                            fp.RelativePath = ConvertPath(fp).RelativePath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the ProjectViewModel and all Children VMs for a valid file path (like a \project\dummy.cocktail or somesuch)
        /// </summary>
        /// <param name="project">A ProjectViewModel</param>
        /// <returns>True if they are all valid, will properly relativise, etc.  False if any is invalid</returns>
        private bool AllFilePathsValid(ProjectViewModel project)
        {
            foreach (var layout in project.Layouts)
            {
                if (string.IsNullOrEmpty(layout.Model.FileName.FullPath))
                    return false;
            }
            foreach (var set in project.Sets)
            {
                if (string.IsNullOrEmpty(set.Model.FileName.FullPath))
                    return false;
            }
            foreach (var exportProfile in project.ExportProfiles)
            {
                if (string.IsNullOrEmpty(exportProfile.Model.FileName.FullPath))
                    return false;
            }
            return true;
        }
    }
}
