/*
 * Holds three small view helpers: a drag handler that moves the end points of a line in a layout,
 * a converter that conditionally inverts a flag, and a wrapper for a grid layer's background and
 * opacity mask. The drag handler expects OnDragStarted, then any number of OnDragDelta calls, then
 * OnDragCompleted. The first and last of these bracket all property edits in one atomic undo
 * operation.
 */
using System.Windows;
using Velmetix.Core;
using Velmetix.Core.Undo;


namespace App.Views
{
	public sealed class LineDragHandler : CanvasItemContext
	{
		/// <summary>
		/// Pointer position at the previous drag step; each delta is measured from this point, not
		/// from where the drag began.
		/// </summary>
		private Point start;

		public LineDragHandler(
			IDynamicLayer layer,
			LayoutViewModel layout) : base(layer, layout)
		{
		}


		public Velmetix.Core.Property Y1Property { get; set; }
		public Velmetix.Core.Property X1Property { get; set; }
		public Velmetix.Core.Property X2Property { get; set; }
		public Velmetix.Core.Property Y2Property { get; set; }

		public override void OnDragStarted(DraggingHandleType handle, Point point, Rect orgin)
		{
			base.DraggingHandle = handle;
			// Opens an atomic undo operation so that every coordinate change made by the following
			// deltas can be undone as one step; OnDragCompleted closes it.
			this.Layout.UndoContext.StartAtomicOperation();
			this.start = point;
		}

		public override void OnDragCompleted(Point point, Rect bounds)
		{
			// Closes the atomic operation only while a handle is being dragged, so a repeated
			// completion call does not end it a second time.
			if (base.DraggingHandle != DraggingHandleType.None)
			{
				base.DraggingHandle = DraggingHandleType.None;
				this.Layout.UndoContext.EndAtomicOperation();
			}
		}

		/// <summary>
		/// Adds the movement since the last call to the coordinates of the dragged handle.
		/// FirstPoint moves X1/Y1, SecondPoint moves X2/Y2, and Center moves all four, shifting the
		/// line without changing its length. Example: start (10,10) and point (13,8) add 3 to X and
		/// -2 to Y.
		/// </summary>
		public override void OnDragDelta(Point point, Rect bounds)
		{
			Vector move = point - this.start;

			var dragginHandle = base.DraggingHandle;
			if (dragginHandle != DraggingHandleType.None)
			{
				switch (dragginHandle)
				{
					case DraggingHandleType.FirstPoint:
						double x1 = (double)this.X1Property[ResourceStrings.Lookup(66519147)].Value + move.X;
						double y1 = (double)this.Y1Property[ResourceStrings.Lookup(66519147)].Value + move.Y;
						this.X1Property[ResourceStrings.Lookup(66519147)].Value = x1;
						this.Y1Property[ResourceStrings.Lookup(66519147)].Value = y1;
						break;
					case DraggingHandleType.SecondPoint:
						double x2 = (double)this.X2Property[ResourceStrings.Lookup(66519147)].Value + move.X;
						double y2 = (double)this.Y2Property[ResourceStrings.Lookup(66519147)].Value + move.Y;
						this.X2Property[ResourceStrings.Lookup(66519147)].Value = x2;
						this.Y2Property[ResourceStrings.Lookup(66519147)].Value = y2;
						break;
					case DraggingHandleType.Center:
						var x1c = (double)this.X1Property[ResourceStrings.Lookup(66519147)].Value + move.X;
						var y1c = (double)this.Y1Property[ResourceStrings.Lookup(66519147)].Value + move.Y;
						var x2c = (double)this.X2Property[ResourceStrings.Lookup(66519147)].Value + move.X;
						var y2c = (double)this.Y2Property[ResourceStrings.Lookup(66519147)].Value + move.Y;
						this.X1Property[ResourceStrings.Lookup(66519147)].Value = x1c;
						this.Y1Property[ResourceStrings.Lookup(66519147)].Value = y1c;
						this.X2Property[ResourceStrings.Lookup(66519147)].Value = x2c;
						this.Y2Property[ResourceStrings.Lookup(66519147)].Value = y2c;
						break;
					default:
						break;
				}
			}
			// Resetting start keeps the next delta incremental; without it, each call would add
			// the whole displacement since the drag began again.
			this.start = point;
		}
	}

	/// <summary>
	/// Returns values[1] inverted when values[0] is true and unchanged when it is false. If either
	/// value is not a bool, it returns UnsetValue so the binding falls back.
	/// </summary>
	public sealed class ConditionalInverseConverter :
		System.Windows.Data.IMultiValueConverter
	{
		public object Convert(
			object[] values,
			System.Type targetType,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			var b0 = values[0];
			if (b0 is bool)
			{
				var b0b = (bool)b0;
				var b1 = values[1];
				if (b1 is bool)
				{
					var b1b = (bool)b1;
					if (b0b)
					{
						return !b1b;
					}
					return b1b;
				}
			}
			return System.Windows.DependencyProperty.UnsetValue;
		}

		public object[] ConvertBack(
			object value,
			System.Type[] targetTypes,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}
}
namespace App.Views
{
	public sealed class ObjectList : System.Collections.Generic.List<object>
	{
	}

	/// <summary>
	/// Wraps a grid layer's background and opacity mask design values in DesignValueBinding objects
	/// tied to the main undo context, with this object as their owner.
	/// </summary>
	public sealed class GridLayerProperties : ILayerContainer
	{
		private DesignValueBinding _background;
		private DesignValueBinding _opacityMask;

		public GridLayerProperties(
			Cocktail.Model.Layers.GridLayer settings,
			IUndoContext mainUndoContext,
			Velmetix.Core.ViewModelBase valuepair)
			: base(settings, mainUndoContext, valuepair)
		{
			this.Background = new DesignValueBinding(
				settings.Background.DesignValue,
				mainUndoContext,
				this);
			this.OpacityMask = new DesignValueBinding(
				settings.OpacityMask.DesignValue,
				mainUndoContext,
				this);
		}

		public DesignValueBinding Background
		{
			get
			{
				return _background;
			}
			set
			{
				_background = value;
			}
		}

		public DesignValueBinding OpacityMask
		{
			get
			{
				return _opacityMask;
			}
			set
			{
				_opacityMask = value;
			}
		}

		/// <summary>
		/// Releases both bindings, clears them, then runs the base release; after this call
		/// Background and OpacityMask are null.
		/// </summary>
		public override void Release()
		{
			this.Background.Release();
			this.OpacityMask.Release();
			this.Background = null;
			this.OpacityMask = null;
			base.Release();
		}
	}
}
