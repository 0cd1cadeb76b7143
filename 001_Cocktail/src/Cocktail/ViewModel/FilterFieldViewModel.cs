/*
 * Holds a field name, its values to choose from and the currently chosen value.
 */
using System.Collections.ObjectModel;

namespace Cocktail.ViewModel
{
    public class FilterFieldViewModel : Velmetix.Core.Base
    {
        public FilterFieldViewModel()
        {
        }

        private string m_fieldName;
        public string FieldName
        {
            get { return m_fieldName; }
            set { m_fieldName = value; }
        }

        private ObservableCollection<string> m_values = new ObservableCollection<string>();
        public ObservableCollection<string> Values
        {
            get { return m_values; }
            set { m_values = value; }
        }

        private string m_currentValue;
        public string CurrentValue
        {
            get { return m_currentValue; }
            // Only this property raises a change notification; replacing FieldName or Values does
            // not notify bindings.
            set
            {
                m_currentValue = value;
                OnPropertyChanged("CurrentValue");
            }
        }
    }
}
