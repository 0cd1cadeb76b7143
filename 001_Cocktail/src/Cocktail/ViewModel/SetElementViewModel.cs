/*
 * Wraps a SetElement model for binding: it links the model to the project data source and item
 * named by its DataSourceId and ItemId, and reports validation errors through
 * INotifyDataErrorInfo. The constructor looks up the item first and then builds validation. That
 * step clears all errors and rebuilds them from each Property's errors, plus an entry keyed by
 * ItemId when no item was found. Later assignments to DataSourceItem add or drop that entry, and
 * Property error events keep the other entries in step. Update calls are passed on to the item
 * only when it exists.
 */
using Cocktail.Model;
using Cocktail.Model.Data;
using Velmetix;
using Velmetix.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Velmetix.Core.Undo;
using System.Net.NetworkInformation;

namespace Cocktail.ViewModel
{
	public class SetElementViewModel : ViewModelBase, INotifyDataErrorInfo
	{
		/// <summary>
		/// Keys are either property names, for Property errors, or the model's ItemId, for the
		/// missing-item error, so GetErrors(ItemId) is the way to read that one.
		/// </summary>
		readonly Dictionary<string, ICollection<string>> m_validationErrors = new Dictionary<string, ICollection<string>>();
		SetElement m_model;
		ObservableDictionary<string, string> _cellVal;
		private EventHandler<DataErrorsChangedEventArgs> _propertyErrorChanged;

		private DataSourceViewModel _dataSource;
		private DataSourceItemViewModel _dsivm;
		private bool _isDnD = false;
		private bool _isDragOver = false;

		public SetElementViewModel(SetElement element, IUndoContext undoContext) : base(element, undoContext)
		{
			Model = element;

			// Order matters: SetupPropertyValidation clears the error dictionary, so it runs after
			// the item lookup and then adds the missing-item error itself if the lookup found
			// nothing.
			SetDataSourceItem();
			DataSourceCellValues = new ObservableDictionary<string, string>();
			SetupPropertyValidation();
		}
		public SetElement Model
		{
			get => m_model;
			set => m_model = value;
		}

		public DataSourceItemViewModel DataSourceItem
		{
			get => _dsivm;
			protected set
			{
				// The error entry and ErrorsChanged change only when the item actually changes;
				// the field and the DataSourceItem notification are updated either way.
				if (value != _dsivm)
				{
					if (value == null)
					{
						var error = GetItemNotFoundErrorMessage();

						m_validationErrors[Model.ItemId] = new List<string> { error };
					}
					else
					{
						m_validationErrors.Remove(Model.ItemId);
					}
					OnPropertyChanged(nameof(ValidationErrors));
					ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(Model.ItemId));
				}

				_dsivm = value;
				OnPropertyChanged("DataSourceItem");
			}
		}

		// How many copies of the item the set holds; set through the property so that it is undoable
		public int Count
		{
			get => Model.Count;
			set => Properties[SetElement.countProperties].Value = value;
		}

		public DataSourceViewModel DataSource
		{
			get => _dataSource;
			protected set
			{
				_dataSource = value;
				OnPropertyChanged("DataSource");
			}
		}

		/// <summary>
		/// Unlike SelectableItemViewModel, this only stores the flag and notifies; the global
		/// selected item is left as it is.
		/// </summary>
		public override bool IsSelected
		{
			get => m_isSelected;
			set
			{
				m_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public bool IsInDragAndDrop
		{
			get => _isDnD;
			set
			{
				_isDnD = value;
				OnPropertyChanged("IsInDragAndDrop");
			}
		}

		public bool IsDragOver
		{
			get => _isDragOver;
			internal set
			{
				_isDragOver = value;
				OnPropertyChanged("IsDragOver");
			}
		}

		public ObservableDictionary<string, string> DataSourceCellValues
		{
			get => _cellVal;
			set
			{
				_cellVal = value;
			}
		}

		public void CopyDataSourceCellValues()
		{
			// With no data source, the previous cell values stay as they are.
			if (DataSource != null)
			{
				DataSourceCellValues.Clear();
				foreach (var column in DataSource.Model.Columns)
				{
					var header = column.Value.Header;
					// One entry per column, keyed by header; a cell that is not a string is stored
					// as null because of the as cast.
					DataSourceCellValues.Add(header, DataSource.Model.GetCell(header, Model.ItemId, null, true) as string);
				}
			}
		}

		internal string GetItemNotFoundErrorMessage()
		{
			// Without a data source a fixed message is returned; otherwise the message names the
			// item ID and the data source.
			if (DataSource is null)
				return "Данные не подгружены!";

			var error =
				"Запись с ID = '" +
				Model?.ItemId +
				"' не найдена в источнике данных '" +
				DataSource.Name +
				"'";

			return error;
		}

		internal void SetDataSourceItem()
		{
			// Takes the first project data source whose UniqueId equals the model's DataSourceId;
			// if there is none, DataSourceItem is not touched here.
			DataSource = Globals.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(a => a.Model.UniqueId == Model.DataSourceId);
			if (DataSource != null)
			{
				DataSourceItem = DataSource.AllItems.FirstOrDefault(a => a.Id == Model.ItemId);
			}
		}

		internal void StartUpdate()
		{
			if (DataSourceItem != null)
			{
				DataSourceItem.StartDataUpdate();
			}
		}

		internal void EndDataUpdateWithoutUndoItem()
		{
			if (DataSourceItem != null)
			{
				DataSourceItem.EndDataUpdateWithoutUndoItem();
			}
		}

		internal void EndDataUpdateWithUndoItem()
		{
			if (DataSourceItem != null)
			{
				DataSourceItem.EndDataUpdateWithUndoItem();
			}
		}

		internal void UpdateDataSourceItem()
		{
			// Same lookup as SetDataSourceItem, but a found item is then told to start its update.
			DataSource = Globals.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(a => a.Model.UniqueId == Model.DataSourceId);
			if (DataSource != null)
			{
				DataSourceItem = DataSource.AllItems.FirstOrDefault(a => a.Id == Model.ItemId);
				if (DataSourceItem != null)
				{
					DataSourceItem.StartUpdate();
					return;
				}
			}
			// Reached when either the data source or the item is missing; the message includes the
			// source name only when the source was found.
			Globals.Instance.Log.Warning(DataSource == null ? "Данные не загружены " + Model.ItemId + ". Невозможно обновить данные в шаблоне . Этот предмет помечен ошибкой" : "Данные не загружены " + Model.ItemId + " из " + DataSource.Model.Name + ". Невозможно обновить данные в шаблоне. Этот предмет помечен ошибкой");
		}

		public Dictionary<string, ICollection<string>> ValidationErrors => m_validationErrors;
		public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

		public void SetupPropertyValidation()
		{
			m_validationErrors.Clear();

			foreach (KeyValuePair<string, Property> kvp in Properties)
			{
				string propertyName = kvp.Key;
				Property prop = kvp.Value;

				// Capture local variable for closure
				var localPropertyName = propertyName;

				// Each Property gets its own lambda that captures its dictionary key, so
				// HandleErrorsChanged knows which entry to update; the field keeps only the last
				// lambda.
				_propertyErrorChanged = (_, e) =>
				{
					HandleErrorsChanged(_, e, localPropertyName);
				};

				prop.ErrorsChanged += _propertyErrorChanged;

				// Errors present before subscribing are copied in now rather than waiting for an
				// event.
				if (prop.HasErrors)
				{
					m_validationErrors.Add(localPropertyName, (ICollection<string>)prop.GetErrors(null));
					OnPropertyChanged(nameof(ValidationErrors));
				}
			}
			if(DataSourceItem == null)
			{
				var error = GetItemNotFoundErrorMessage();
				m_validationErrors[Model.ItemId] = new List<string> { error };
				OnPropertyChanged(nameof(ValidationErrors));
			}
		}
		public IEnumerable GetErrors(string propertyName)
		{
			// A null or empty name returns null, so no entity-level errors are reported; valid
			// keys are property names or the ItemId.
			if (string.IsNullOrEmpty(propertyName) || !m_validationErrors.ContainsKey(propertyName))
			{
				return null;
			}
			return m_validationErrors[propertyName];
		}
		/// <summary>
		/// True when any entry exists, including the missing-item entry.
		/// </summary>
		public bool HasErrors => m_validationErrors.Count > 0;
		private void HandleErrorsChanged(object sender, DataErrorsChangedEventArgs e, string localPropertyName)
		{
			// Only a Property sender updates the dictionary; notifications are raised for any
			// sender.
			if (sender is Property prop)
			{
				// Reads the Property through its key rather than through the sender; when it has
				// errors the stored collection is replaced, otherwise the key is removed.
				if (Properties[localPropertyName].HasErrors)
				{
					m_validationErrors[localPropertyName] =
						(ICollection<string>)Properties[localPropertyName].GetErrors(e.PropertyName);
				}
				else
				{
					m_validationErrors.Remove(localPropertyName);
				}
			}

			OnPropertyChanged(nameof(ValidationErrors));
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(localPropertyName));
		}
	}
}
