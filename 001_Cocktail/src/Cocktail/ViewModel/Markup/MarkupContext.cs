/*
 * Carries per-parse settings shared by every markup view model: where the content came from, its
 * language, and whether problems should be logged.
 */
using Cocktail.Model.Data;

namespace Cocktail.ViewModel.Markup {
	public class MarkupContext {

		#region Public properties

        public DataSource DataSource { get; set; }

		public string ItemId { get; set; }

		public string Language { get; set; }

		public bool ReportErrors { get; set; }

		#endregion

		#region Public functions

		/// <summary>
		/// Builds the location text for log messages, for example "data source item 'x' in data
		/// source 'Main'". With no ItemId it is just "data source".
		/// </summary>
		public string Describe() {
			if (string.IsNullOrEmpty(ItemId)) {
				return "data source";
			}
			string description = "data source item '" + ItemId;
			if (DataSource == null){
				return description;
            }
			return description + "' in data source '" + DataSource.Name + "'";
        }

        #endregion
    }
}
