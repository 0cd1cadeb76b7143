using Velmetix.Core;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Cocktail.ViewModel.LayoutEditor
{
	/// <summary>
	/// Base of the layout editor's tools: a toolbar button with a shortcut key that, while selected,
	/// turns the mouse input on the layout canvas into new layers. Its options are in Properties.
	/// </summary>
	public abstract class ToolViewModel : ViewModelBase
	{
		protected LayoutViewModel m_layout;

		private bool m_isActive;
		private InputBinding m_shortcutKeyBinding;
		private CommandBinding m_shortcutCommandBinding;

		public ToolViewModel(LayoutViewModel layout)
		{
			m_layout = layout;
			Init();

			// The shortcut key selects the tool.
			RoutedCommand command = new RoutedCommand(Name, GetType());
			m_shortcutCommandBinding = new CommandBinding(command, (sender, e) => IsSelected = true);
			m_shortcutKeyBinding = new KeyBinding(command, ShortcutKey);
		}

		public KeyGesture ShortcutKey { get; protected set; }

		public string Name { get; protected set; }

		public string Description { get; protected set; }

		public Geometry Icon { get; protected set; }

		public InputBinding ShortcutKeyBinding
		{
			get { return m_shortcutKeyBinding; }
		}

		public CommandBinding ShortcutCommandBinding
		{
			get { return m_shortcutCommandBinding; }
		}

		public override bool IsSelected
		{
			get { return m_isSelected; }
			set
			{
				m_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));

				if (!m_isSelected)
				{
					OnDeselected();
				}
			}
		}

		/// <summary>
		/// True while the tool is drawing (between button down and up).
		/// </summary>
		public bool IsActive
		{
			get { return m_isActive; }
			protected set
			{
				m_isActive = value;
				OnPropertyChanged(nameof(IsActive));
			}
		}

		/// <summary>
		/// Sets the name, description, shortcut key, icon and options of the tool.
		/// </summary>
		protected abstract void Init();

		protected virtual void OnDeselected()
		{
		}

		public abstract void LeftButtonDown(Point point);

		public abstract void LeftButtonUp(Point point);

		public abstract void MouseMove(Point point);

		/// <summary>
		/// Abandons the drawing in progress.
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// Snaps a layout point to the grid when grid snapping is on in the settings.
		/// </summary>
		public static Point SnapPoint(Point point)
		{
			PropertyCollection settings = Globals.Instance.Settings.Properties;

			if (!(bool)settings[Cocktail.Properties.ViewOptions.SnappingEnabledProperty].Value ||
				!(bool)settings[Cocktail.Properties.ViewOptions.GridSnappingEnabledProperty].Value)
			{
				return point;
			}

			double spacing = (double)settings[Cocktail.Properties.ViewOptions.GridSpacingProperty].Value;

			return new Point(Math.Round(point.X / spacing) * spacing, Math.Round(point.Y / spacing) * spacing);
		}
	}
}
