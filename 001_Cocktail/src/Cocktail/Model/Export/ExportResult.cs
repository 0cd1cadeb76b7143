/*
 * Collects the outcome of each card in an export, in order. The counts are worked out by scanning
 * the list each time they are read, so they always match Entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cocktail.Model.Export
{
	public sealed class ExportResult
	{
		private readonly List<CardOutcomeEntry> _entries = [];

		public IReadOnlyList<CardOutcomeEntry> Entries => _entries;

		public int Exported => _entries.Count(e => e.Outcome == CardOutcome.Exported);
		public int Skipped => _entries.Count(e => e.Outcome == CardOutcome.Skipped);
		public int Errors => _entries.Count(e => e.Outcome == CardOutcome.Failed);
		public bool HasErrors => Errors > 0;

		/// <summary>
		/// Duplicates are kept, so recording the same item twice counts it twice.
		/// </summary>
		public void Record(string itemId, CardOutcome outcome, string message = null, bool isBack = false)
			=> _entries.Add(new CardOutcomeEntry(itemId, outcome, message, isBack));

		public IEnumerable<CardOutcomeEntry> Failures => _entries.Where(e => e.Outcome == CardOutcome.Failed);
	}
}
