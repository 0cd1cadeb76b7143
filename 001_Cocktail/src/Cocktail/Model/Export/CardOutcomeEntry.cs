namespace Cocktail.Model.Export
{
	// One card's (or sheet's) outcome in an export, with its identifier and message.
	public sealed class CardOutcomeEntry
	{
		private readonly string _itemId;
		private readonly CardOutcome _outcome;
		private readonly string _message;
		private readonly bool _isBack;

		/// <summary>
		/// Values are fixed at construction. The message may be null, since ExportResult.Record
		/// defaults it to null.
		/// </summary>
		public CardOutcomeEntry(string itemId, CardOutcome outcome, string message, bool isBack)
		{
			_itemId = itemId;
			_outcome = outcome;
			_message = message;
			_isBack = isBack;
		}

		public string ItemId => _itemId;

		public CardOutcome Outcome => _outcome;

		public string Message => _message;

		public bool IsBack => _isBack;
	}
}
