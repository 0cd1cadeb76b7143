using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cocktail.View;
using Velmetix.Core;

namespace Cocktail.ViewModel
{
	/// <summary>
	/// One row of a data source: its id and names, the front layout it is shown with and a thumbnail of it.
	/// The thumbnail is rendered while something shows the item (StartDataUpdate) and dropped when nothing does.
	/// </summary>
	public class DataSourceItemViewModel : ViewModelBase
	{
		const double ThumbnailHeight = 256;

		readonly DataSourceViewModel m_owner;
		LayoutViewModel m_layout;
		ImageSource m_thumbnail;
		int m_references;
		bool m_renderCancelled;

		public DataSourceItemViewModel(DataSourceViewModel owner)
		{
			m_owner = owner;
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public new string DisplayName { get; set; }

		public override bool IsSelected
		{
			get => m_isSelected;
			set
			{
				m_isSelected = value;
				if (value)
				{
					m_owner.SelectedItem = this;
				}
				else if (m_owner.SelectedItem == this)
				{
					m_owner.SelectedItem = null;
				}
				OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// The front layout of this row
		/// </summary>
		public LayoutViewModel Layout
		{
			get
			{
				if (m_layout == null)
				{
					string layoutId = m_owner.Model.GetFrontLayoutAddress(Id);
					m_layout = Globals.Instance.MainWindowVM.Project.Layouts.FirstOrDefault(a => a.Model.UniqueId == layoutId);
				}
				return m_layout;
			}
		}

		public ImageSource Thumbnail
		{
			get => m_thumbnail;
			private set
			{
				m_thumbnail = value;
				OnPropertyChanged("Thumbnail");
			}
		}

		/// <summary>
		/// Something shows this item: render its thumbnail if there is none
		/// </summary>
		public void StartDataUpdate()
		{
			m_references++;
			if (Thumbnail == null)
			{
				RenderThumbnail();
			}
		}

		/// <summary>
		/// Something no longer shows this item: drop the thumbnail when nothing does
		/// </summary>
		public void EndDataUpdateWithoutUndoItem()
		{
			if (m_references > 0)
			{
				m_references--;
			}
			if (m_references == 0)
			{
				CancelRenderThumbnail();
				Thumbnail = null;
			}
		}

		/// <summary>
		/// The layouts or the data changed: forget the layout and the thumbnail made from them
		/// </summary>
		public void EndDataUpdateWithUndoItem()
		{
			m_layout = null;
			Thumbnail = null;
		}

		/// <summary>
		/// Render the thumbnail again if something shows this item
		/// </summary>
		public void StartUpdate()
		{
			if (m_references > 0)
			{
				RenderThumbnail();
			}
		}

		public void CancelRenderThumbnail()
		{
			m_renderCancelled = true;
		}

		void RenderThumbnail()
		{
			m_renderCancelled = false;
			Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (m_renderCancelled || Layout == null)
				{
					return;
				}

				var layout = new LayoutViewModel(Layout.Model, null);
				double scale = ThumbnailHeight / layout.Model.Height;
				var preview = new PreviewControl()
				{
					AutoSetLayout = false,
					DataSource = m_owner.Model,
					ItemId = Id,
					CurrentLanguage = (string)Globals.Instance.CurrentProject.DefaultLanguage,
					RenderTransform = new ScaleTransform(scale, scale)
				};
				try
				{
					preview.SetLayout(layout);
					preview.Measure(new Size(layout.Model.Width, layout.Model.Height));
					preview.Arrange(new Rect(new Size(layout.Model.Width, layout.Model.Height)));
					preview.UpdateLayout();
					var bitmap = new RenderTargetBitmap((int)Math.Ceiling(layout.Model.Width * scale), (int)ThumbnailHeight, 96, 96, PixelFormats.Pbgra32);
					bitmap.Render(preview);
					bitmap.Freeze();
					Thumbnail = bitmap;
				}
				catch (Exception e)
				{
					Globals.Instance.Log.Error($"Unable to render the thumbnail of item '{Id}' of data source '{m_owner.Model.Name}'.", e);
				}
				finally
				{
					preview.SetLayout(null);
					layout.Release();
				}
			}));
		}
	}
}
