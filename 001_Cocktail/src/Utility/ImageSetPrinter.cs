using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.View;
using Cocktail.ViewModel;

// ReSharper disable AccessToModifiedClosure

namespace Cocktail.Utility {
	/// <summary>
	/// Utility class to help with printing an ImageSet.
	/// </summary>
	public class ImageSetPrinter {
		#region Constructors and Private Fields
		private string name;
		private IEnumerable<SetElement> itemList;
		private bool isDuplex;
		private bool drawCutLines;
		private double spacing;
		/// <summary>
		/// WPF units are 1/96 inch; the sizes below convert between these and project pixels.
		/// </summary>
		private readonly double bitmapDensity = 96.0;   // XPS standard.
		// ReSharper disable once MemberCanBePrivate.Global
		public ImageSetPrinter () {
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the name of the set being printed.
		/// </summary>
		/// <value>
		/// The name of the set.
		/// </value>
		public string SetName {
			get => name;
			set => name = value;
		}
		/// <summary>
		/// Gets or sets the list of items to print as an enumerable collection.
		/// </summary>
		/// <value>
		/// The item list.
		/// </value>
		public IEnumerable<SetElement> ItemList {
			get => itemList;
			set => itemList = value;
		}
		/// <summary>
		/// Gets or sets a value indicating whether to print both sides of the page.
		/// </summary>
		/// <value>
		/// <c>true</c> if should duplex, else <c>false</c>.
		/// </value>
		public bool IsDuplex {
			protected get => isDuplex;
			set => isDuplex = value;
		}
		/// <summary>
		/// Gets or sets a value indicating whether to draw cut lines around the printed items.
		/// </summary>
		/// <value>
		/// <c>true</c> if cut lines to be drawn, else <c>false</c>.
		/// </value>
		public bool DrawCutLines {
			protected get => drawCutLines;
			set => drawCutLines = value;
		}
		/// <summary>
		/// Gets or sets the spacing between printed items in centimeters or inches (depending on the backing project's
		/// base unit).
		/// </summary>
		/// <value>
		/// The spacing.
		/// </value>
		public double ImageSpacing {
			get => spacing;
			set => spacing = value;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Starts the process to print the image set.
		/// </summary>
		public void Print () {
			if (ItemList == null || !ItemList.Any()) {
				Globals.Instance.Log.Warning("The image set to be printed does not contain any set elements. Exiting…");
				return;
			}
			var printingSettingsDialog = new PrintOptionsDialog {
				Owner = Application.Current.MainWindow
			}.ShowDialog();
			if (printingSettingsDialog == true) {
				IsDuplex = false;
				DrawCutLines = false;
				ImageSpacing = 0.0;
			} else {
				return;
			}
			var printDlg = new PrintDialog();
			if (printDlg.ShowDialog() != true) {
				return;
			}
			var printCancelSource = new System.Threading.CancellationTokenSource();
			var ct = printCancelSource.Token;
			// This counts copies, not elements: each SetElement prints Count times, as
			// GetItemListAsSelectedItems expands it.
			int numberOfElements = ItemList.Aggregate(0, (p, s) => p + s.Count);
			var progressDialog = new PrintProgressDialog {
				Owner = Application.Current.MainWindow,
				Message = Strings.ModelWindow_PrintImageSet_Sending + SetName + Strings.ModelWindow_PrintImageSet_SendEllipsis,
				MaxValue = numberOfElements
			};
			progressDialog.SetCancellationSource(printCancelSource);
			var progress = new Progress<ProgressData>(progressDialog.AddToProgress);
			var task = PrintDocumentAsync(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight,
				printDlg.PrintQueue.FullName, printDlg.PrintTicket, progress, ct);
			// The continuation runs off the UI thread, so dialog updates go through the
			// dispatcher. A fault and a cancel both show the cancelled message.
			task.ContinueWith(t => {
				if (t.IsFaulted || ct.IsCancellationRequested) {
					Application.Current.Dispatcher.Invoke(() => { progressDialog.Message = Strings.ModelWindow_PrintImageSet_PrintingCancelled;
						progressDialog.IsFinished = true; });
				} else { 
					Application.Current.Dispatcher.Invoke(() => {
						progressDialog.Message = Strings.ModelWindow_PrintImageSet_PrintingCompleted;
						progressDialog.IsFinished = true; });
				}
			});
			// This is modal, but the dispatcher keeps pumping, so the continuation's Invoke calls
			// complete while it is open.
			progressDialog.ShowDialog();
		}
		/// <summary>
		/// Asynchronously prints the document.
		/// </summary>
		/// <param name="printWidth">Width of the print.</param>
		/// <param name="printHeight">Height of the print.</param>
		/// <param name="queueName">The print queue name.</param>
		/// <param name="printTicket">The print ticket.</param>
		/// <param name="progress">An object to receive progress notifications.</param>
		/// <param name="ct">An object to support cancelling printing.</param>
		/// <returns>Task&lt;System.Int32&gt;.</returns>
		public async Task<int> PrintDocumentAsync (double printWidth, double printHeight, string queueName,
			PrintTicket printTicket, IProgress<ProgressData> progress, System.Threading.CancellationToken ct) {
			// NOTE: The document and its visuals are built within an STA thread, as WPF requires it.
			double densyPro = Globals.Instance.CurrentProject.PixelDensity;
			// In centimetre projects the density is per centimetre. Times 2.54 gives per inch,
			// e.g. 118.11 per cm becomes 300 per inch.
			if (Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters) {
				densyPro *= 2.54;
			}
			int numberOfErrors = 0;
			await StaTask.Start(() => {
				var layouts = new List<LayoutViewModel>();
				var printer = new LocalPrintServer();
				var printQueue = printer.GetPrintQueue(queueName);
				// This maps project pixels to WPF units, e.g. 96 / 300 = 0.32.
				double scale = bitmapDensity / densyPro;
				// This is the page size in project pixels, e.g. an 816-unit (8.5 in) width at 300
				// per inch is 2550.
				double pageWidth = printWidth / bitmapDensity * densyPro;
				double pageHeight = printHeight / bitmapDensity * densyPro;
				// Each item gets half the spacing as margin on every side, so neighbours end up
				// one full spacing apart.
				double imageSpace = ImageSpacing * densyPro * 0.5;
				// Items come grouped by size, so each size fills pages together.
				var selectedItems = GetItemListAsSelectedItems();
				var fd = new FixedDocument();
				fd.DocumentPaginator.PageSize = new Size(printWidth, printHeight);
				bool newPage = true;
				var previousSize = Size.Empty;
				int colCount = 0, rowCount = 0;
				int pw = 0, ph = 0;
				// ReSharper disable once JoinDeclarationAndInitializer
				Grid duplexGrid = null, grid = null;
				for (int i = 0; i < selectedItems.Count; ++i) {
					if (ct.IsCancellationRequested) {
						// Returning here skips the write, so nothing reaches the printer.
						return;
					}
					progress.Report(new ProgressData(i + 1, numberOfErrors > 0));
					var item = selectedItems[i];
					var size = GetItemSize(item);
					// An unknown size counts as an error. Any error stops the whole document from
					// being written.
					if (size == Size.Empty) {
						Globals.Instance.Log.Error(Strings.ImageSetPrinter_PrintDocumentAsync_Size_retrieval_error_for + item.ItemId + Strings.ImageSetPrinter_PrintDocumentAsync_was_not_found_or_data_source_is_broken);
						++numberOfErrors;
						// Recording the empty size makes the next good item start a new page.
						previousSize = size;
						continue;
					}
					var itemSize = new Size(size.Width + imageSpace * 2, size.Height + imageSpace * 2);
					// Each page's grid has one fixed cell size, so a new size needs a new page.
					if (size != previousSize) {
						newPage = true;
					}
					if (newPage) {
						newPage = false;
						colCount = 0;   // horizontal
						rowCount = 0;
						// Only whole cells count, e.g. 2550 / 750 = 3.4 gives 3 columns.
						pw = (int)(pageWidth / itemSize.Width);    // cols
						ph = (int)(pageHeight / itemSize.Height);  // rows
						#region Sanity Check
						// An item larger than the page still gets one cell, so pw and ph stay
						// usable as counts.
						if (pw < 1) {
							pw = 1;
						}
						if (ph < 1) {
							ph = 1;
						}
						#endregion
						// The leftover space is split on both sides and scaled to centre the grid,
						// e.g. (2550 - 3 × 750) / 2 × 0.32 = 48.
						double widthOffset = (pageWidth - itemSize.Width * pw) / 2.0 * scale;
						double heightOffset = (pageHeight - itemSize.Height * ph) / 2.0 * scale;
						grid = CreateGrid(scale, fd, pw, ph, itemSize, widthOffset, heightOffset);
						// The back grid is created right after the front, so front and back pages
						// alternate in the document.
						if (IsDuplex) {
							duplexGrid = CreateGrid(scale, fd, pw, ph, itemSize, widthOffset, heightOffset);
						}
					}
					var ds = Globals.Instance.CurrentProject.DataSources.FirstOrDefault(a => a.UniqueId == item.DataSourceId);
					if (ds == null) {
						Globals.Instance.Log.Error(Strings.ImageSetPrinter_PrintDocumentAsync_DataSource_retrieval_error + item.ItemId + Strings.ImageSetPrinter_PrintDocumentAsync_was_not_found_or_datasource_is_broken);
					}
					if (ds.AllIds.Contains(item.ItemId)) {
						double width = size.Width;
						double height = size.Height;
						Layout tpl = null;
						string lId = ds.GetLayoutIdFromItemId(item.ItemId);
						if (lId != null) {
							tpl = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(a => a.UniqueId == lId);
						}
						if (tpl == null) {
							Globals.Instance.Log.Error(Strings.TemplateImageSet_Print_Layout_retrieval_error_with_item + item.ItemId + Strings.TemplateImageSet_Template_retrieval_error_from_source + ds.Name + Strings.TemplateImageSet_GetLayoutIdFromItemId_for_item + ds.GetLayoutIdFromItemId(item.ItemId, false) + Strings.ImageSetPrinter_PrintDocumentAsync__25);
							// A missing front layout is an error that blocks the write, but it
							// still takes its cell.
							++numberOfErrors;
						} else {
							AddItemToLayout(layouts, imageSpace, rowCount, colCount, grid, ds, item.ItemId, width, height, tpl);
						}
						if (duplexGrid != null) {
							Layout dl = null;
							string dlId = ds.GetDuplexLayoutIdFromItemId(item.ItemId);
							if (dlId != null) {
								dl = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(a => a.UniqueId == dlId);
							}
							// A missing back layout is only a warning; that back cell stays empty.
							if (dl == null) {
								Globals.Instance.Log.Warning(Strings.ImageSetPrinter_PrintDocumentAsync_Size_retrieval_error_for + item.ItemId + Strings.TemplateImageSet_Template_retrieval_error_from_source + ds.Name + Strings.TemplateImageSet_GetDuplexLayoutIdFromItemId_for_item + ds.GetLayoutIdFromItemId(item.ItemId, true) + Strings.TemplateImageSet_Print_Duplex_flipped_single_page_instead);
							} else {
								// Columns mirror on the back so each back lands behind its front
								// after a left-right flip: with 3 columns, column 0 goes to 2.
								int dupCol = pw - 1 - colCount;
								AddItemToLayout(layouts, imageSpace, rowCount, dupCol, duplexGrid, ds, item.ItemId, width, height, dl);
							}
						}
						// Cells fill row by row. A full page makes the next item start a new page.
						++colCount;
						if (colCount >= pw) {
							colCount = 0;
							++rowCount;
							if (rowCount >= ph) {
								rowCount = 0;
								newPage = true;
							}
						}
					}
					previousSize = size;
				}
				// Any error suppresses the print job. The count is returned so the caller can
				// tell.
				if (numberOfErrors == 0) {
					var w = PrintQueue.CreateXpsDocumentWriter(printQueue);
					w.Write(fd, printTicket);
				}
				// The layout view models are kept until the document is written, then released.
				foreach (var layout in layouts) {
					layout.Release();
				}
			});
			return numberOfErrors;
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Each preview gets its own LayoutViewModel, gathered in layouts so all can be released
		/// after printing.
		/// </summary>
		private void AddItemToLayout (List<LayoutViewModel> layouts, double imageSpace, int rowCount, int colCount, Grid grid,
			DataSource ds, string sId, double width, double height, Layout l) {
			var t = new LayoutViewModel(l, null);
			layouts.Add(t);
			var pc = new PreviewControl {
				AutoSetLayout = false,
				DataSource = ds,
				ItemId = sId,
				CurrentLanguage = (string)Globals.Instance.CurrentProject.DefaultLanguage,
				Margin = new Thickness(imageSpace),
				ReportErrors = true
			};
			pc.SetLayout(t);
			// These controls are never shown on screen, so they are laid out explicitly before
			// printing.
			pc.Measure(new Size(width, height));
			pc.Arrange(new Rect(new Size(width, height)));
			pc.UpdateLayout();
			// ReSharper disable once PossibleNullReferenceException
			grid.Children.Add(pc);
			Grid.SetColumn(pc, colCount);
			Grid.SetRow(pc, rowCount);
			if (DrawCutLines) {
				// This goes in the same cell with the same margin and is added after the preview,
				// so the lines lie over the item.
				var cutLines = new CutLinesContol { Margin = new Thickness(imageSpace) };
				grid.Children.Add(cutLines);
				Grid.SetColumn(cutLines, colCount);
				Grid.SetRow(cutLines, rowCount);
				cutLines.Measure(new Size(width, height));
				cutLines.Arrange(new Rect(new Size(width, height)));
				cutLines.UpdateLayout();
			}
		}
		/// <summary>
		/// padding is used as the scale factor. Cells are sized in project pixels and the render
		/// transform shrinks them to WPF units. The offsets come in already scaled.
		/// </summary>
		private static Grid CreateGrid (double padding, FixedDocument fd, int colCount, int rowCount, Size itemSize,
			double widthOffset, double heightOffset) {
			var grid = new Grid();
			for (int h = 0; h < rowCount; ++h) {
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(itemSize.Height) });
			}
			for (int w = 0; w < colCount; ++w) {
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(itemSize.Width) });
			}
			grid.RenderTransform = new ScaleTransform(padding, padding);
			grid.Margin = new Thickness(widthOffset, heightOffset, widthOffset, heightOffset);
			var fp = new FixedPage() {
				Width = fd.DocumentPaginator.PageSize.Width,
				Height = fd.DocumentPaginator.PageSize.Height
			};
			fp.Children.Add(grid);
			var pc = new PageContent {
				Child = fp
			};
			// Each call adds a page, so grids must be created in page order.
			fd.Pages.Add(pc);
			return grid;
		}
		/// <summary>
		/// Each element appears Count times. Elements of equal size stay together, with the sizes
		/// in order of first appearance.
		/// </summary>
		private List<SetElement> GetItemListAsSelectedItems () {
			var res = new List<SetElement>();
			var items = ItemList.GroupBy(GetItemSize);
			foreach (var size in items) {
				foreach (var si in size) {
					int c = si.Count;
					for (int i = 0; i < c; ++i) {
						res.Add(si);
					}
				}
			}
			return res;
		}
		#endregion
		#region Public Static Methods
		/// <summary>
		/// Return the size in units of the selected item.
		/// </summary>
		/// <param name="item">The selected item.</param>
		/// <returns>The size in device-independent resolution-scaled pixels. Empty if not found.</returns>
		public static Size GetItemSize (SetElement item) {
			// Gives the layout's own Width and Height; empty when the data source or the layout is
			// missing.
			var ds = Globals.Instance.CurrentProject.DataSources.FirstOrDefault(a => a.UniqueId == item.DataSourceId);
			if (ds != null) {
				var l = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(a => a.UniqueId == ds.GetLayoutIdFromItemId(item.ItemId));
				if (l == null) {
					return Size.Empty;
				}
				return new Size(l.Width, l.Height);
			}
			return Size.Empty;
		}
		#endregion
	}	// end of ImageSetPrinter class def
}	// end of Cocktail.Utility namespace
