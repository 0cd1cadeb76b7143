using System;
using System.Collections.Generic;

namespace Cocktail.Model.Data
{
	// Resolves CSV header names to the *source* index of their first occurrence (header column
	// names are trimmed of whitespace; positions are 0-based). Blank header cells are skipped,
	// but still count towards the source index of the following columns. Duplicate non-blank
	// names are tracked and reported; lookups find the first occurrence.
	internal sealed class ColumnMap
	{
		internal readonly struct Entry
		{
			internal Entry(int sourceIndex, string header)
			{
				mSourceIndex = sourceIndex;
				mHeader = header;
			}

			internal int Index() => mSourceIndex;
			internal string Name() => mHeader;

			private readonly int mSourceIndex;
			private readonly string mHeader;
		}

		private readonly IReadOnlyList<Entry> mEntries;
		private readonly IReadOnlyList<string> mDuplicates;

		private ColumnMap(List<Entry> entries, List<string> duplicates)
		{
			mEntries = entries;
			mDuplicates = duplicates;
		}

		internal IReadOnlyList<Entry> AllEntries() => mEntries;
		internal IReadOnlyList<string> Duplicates() => mDuplicates;
		internal bool Empty() => AllEntries().Count == 0;

		internal static ColumnMap Create(IEnumerable<string> header)
		{
			var entries = new List<Entry>();
			var duplicates = new List<string>();
			// Names are compared case-insensitively, so "Id" and "ID" count as duplicates. Each
			// duplicate is listed once, in the spelling met second.
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			int col = 0;
			foreach (string raw in header ?? System.Linq.Enumerable.Empty<string>())
			{
				string name = raw?.Trim();
				if (!string.IsNullOrEmpty(name))
				{
					if (!seen.Add(name))
					{
						if (!System.Linq.Enumerable.Contains(duplicates, name, StringComparer.OrdinalIgnoreCase))
							duplicates.Add(name);
					}
					else
						entries.Add(new Entry(col, name));
				}
				// Blank cells still advance the index. For example, header ["A", " ", "B"] maps B
				// to 2.
				col++;
			}

			return new ColumnMap(entries, duplicates);
		}

		// Returns a dictionary of all entries — header name → raw value in the given row (entries
		// whose index lies beyond the row are empty strings).
		internal Dictionary<string, string> Row(IReadOnlyList<string> row)
		{
			var dict = new Dictionary<string, string>();
			for (int i = 0; i < AllEntries().Count; i++)
			{
				var entry = AllEntries()[i];
				string val = row != null && entry.Index() < row.Count ? row[entry.Index()] : string.Empty;
				// Entry names are unique ignoring case, so no key is overwritten. A null cell
				// becomes an empty string.
				dict[entry.Name()] = val ?? string.Empty;
			}

			return dict;
		}

		// Source index for `header`, compared case-insensitively. Returns -1 when the header is
		// blank or absent.
		internal int Index(string header)
		{
			if (string.IsNullOrEmpty(header))
				return -1;
			for (int i = 0; i < AllEntries().Count; i++)
			{
				var entry = AllEntries()[i];
				if (string.Equals(entry.Name(), header, StringComparison.OrdinalIgnoreCase))
					return entry.Index();
			}

			return -1;
		}

		internal bool Emit(string file)
		{
			// Duplicates are only logged and do not fail the check.
			foreach (var dup in Duplicates())
			{
				Globals.Instance.Log.Error("Column '" + dup + "' appears more than once in " + file
					+ " — only the first occurrence is used for lookups. Rename one of the columns to make references unambiguous.");
			}

			// An empty or null header ends up here.
			if (Empty())
			{
				Globals.Instance.Log.Error("No usable columns found in " + file + " — every header cell looks blank. Is this row the actual header row?");
				return false;
			}

			return true;
		}
	}
}
