using System.Linq;
using Cocktail.Model.Data;

namespace Cocktail.Model.Export
{
	/// <summary>
	/// How a set element's card resolves against the project, with the reason when it can't.
	/// </summary>
	public sealed class CardResolution
	{
		/// <summary>
		/// The constructor is private, so instances come only from Unresolved or Resolved. That
		/// keeps Problem null exactly when the card resolved.
		/// </summary>
		private CardResolution(string itemId, DataSource dataSource, Layout frontLayout, Layout backLayout, string problem, string backProblem)
		{
			ItemId = itemId;
			DataSource = dataSource;
			FrontLayout = frontLayout;
			BackLayout = backLayout;
			Problem = problem;
			BackProblem = backProblem;
		}

		public bool IsResolved => Problem == null;

		/// <summary>The element's item identifier — kept on every outcome, resolved or not.</summary>
		public string ItemId { get; }

		/// <summary>The resolved data source — null when unresolved.</summary>
		public DataSource DataSource { get; }

		/// <summary>The resolved primary (front) layout — null when unresolved.</summary>
		public Layout FrontLayout { get; }

		/// <summary>The resolved flip-side (back) layout — null when the card has none or it didn't resolve.</summary>
		public Layout BackLayout { get; }

		/// <summary>Why the element doesn't resolve, or null when it does.</summary>
		public string Problem { get; }

		/// <summary>Why the card's flip-side layout didn't resolve, or null when it resolved (or the card has none).</summary>
		public string BackProblem { get; }

		/// <summary>
		/// An unresolved card carries no data source or layouts, only the id and the reason.
		/// </summary>
		internal static CardResolution Unresolved(string itemId, string problem) =>
			new(itemId, null, null, null, problem, null);

		/// <summary>
		/// A resolved card can still carry a BackProblem when its back layout address names no
		/// layout.
		/// </summary>
		internal static CardResolution Resolved(string itemId, DataSource dataSource, Layout frontLayout, Layout backLayout, string backProblem) =>
			new(itemId, dataSource, frontLayout, backLayout, null, backProblem);
	}

	/// <summary>
	/// Resolves set elements against the current project's data sources and layouts.
	/// </summary>
	public static class CardResolver
	{
		/// <summary>
		/// Resolves one set element. Unresolved results name the reason — no project, no data source
		/// matching the element's source id, the item id isn't a row in it, or no layout matches.
		/// </summary>
		public static CardResolution Resolve(SetElement element, bool wantBack)
		{
			// A null element gets the id "<null>", so the outcome still has an identifier.
			if (element == null)
				return CardResolution.Unresolved("<null>", "The set element is missing.");

			var id = element.ItemId;

			// A null Globals.Instance also reads as no project loaded.
			var project = Globals.Instance?.CurrentProject;
			if (project == null)
				return CardResolution.Unresolved(id, $"Item '{id}' could not be resolved because no project is loaded.");

			var dataSource = project.DataSources.FirstOrDefault(ds => ds.UniqueId == element.DataSourceId);
			if (dataSource == null)
				return CardResolution.Unresolved(id, $"Item '{id}' could not be resolved because its data source could not be found.");

			if (!dataSource.AllIds.Contains(id))
				return CardResolution.Unresolved(id, $"Item '{id}' could not be found in data source '{dataSource.Name}'.");

			var layoutId = dataSource.GetFrontLayoutAddress(id);

			// An empty front layout address skips the lookup and is reported like a missing
			// layout.
			var layout = string.IsNullOrEmpty(layoutId) ? null : project.Layouts.FirstOrDefault(l => l.UniqueId == layoutId);
			if (layout == null)
				return CardResolution.Unresolved(id, $"Item '{id}' could not be resolved because a layout could not be found for data source '{dataSource.Name}' and item preferences '{dataSource.GetLayoutAddressDescription(id, false)}'.");

			Layout backLayout = null;
			string backProblem = null;
			if (wantBack)
			{
				var backLayoutId = dataSource.GetBackLayoutAddress(id);
				backLayout = string.IsNullOrEmpty(backLayoutId) ? null : project.Layouts.FirstOrDefault(l => l.UniqueId == backLayoutId);
				// An empty back address means the card has no back, which is not a problem. Only
				// an address naming no layout records one, and the front still resolves.
				if (backLayout == null && !string.IsNullOrEmpty(backLayoutId))
					backProblem = $"Back of item '{id}' could not be resolved because a layout could not be found for data source '{dataSource.Name}' and item preferences '{dataSource.GetLayoutAddressDescription(id, true)}'.";
			}

			return CardResolution.Resolved(id, dataSource, layout, backLayout, backProblem);
		}

		/// <summary>
		/// The item's display name — its value in <see cref="DataSource.NameColumn"/> when one is
		/// set, falling back to the item id.
		/// </summary>
		public static string DisplayName(DataSource dataSource, string itemId)
		{
			// A null data source or empty id returns the id unchanged, or an empty string when the
			// id is null.
			if (dataSource == null || string.IsNullOrEmpty(itemId))
				return itemId ?? string.Empty;
			var value = string.IsNullOrEmpty(dataSource.NameColumn)
				? null
				: dataSource.GetCell(dataSource.NameColumn, itemId, null, true)?.ToString();
			// An empty name cell falls back to the id.
			return string.IsNullOrEmpty(value) ? itemId : value;
		}
	}
}
