using System;
using System.Collections.Generic;
using System.Linq;

namespace Cocktail.ViewModel.LayoutEditor {
	/// <summary>
	/// The set of selected local vertex indices. Only indices within the
	/// current point count are accepted; Changed is raised after each change.
	/// </summary>
	public sealed class PointSelection {
		/// <summary>
		/// Being a HashSet, this collapses duplicate indices, so adding the same index twice leaves
		/// one entry.
		/// </summary>
		private readonly HashSet<int> _indices = new HashSet<int>();
		private readonly Func<int> _pointCount;
		public event EventHandler Changed;
		
		public PointSelection(Func<int> pointCount) {
			_pointCount = pointCount;
		}
		
		/// <summary>The currently-selected indices.</summary>
		public IReadOnlyCollection<int> Indices { get { return _indices; } }
		
		/// <summary>How many points are currently selected.</summary>
		public int Count { get { return _indices.Count; } }
		
		/// <summary>True when the given local index is currently selected.</summary>
		public bool Contains(int index) { return _indices.Contains(index); }
		
		/// <summary>
		/// Return a copy of the currently-selected indices.
		/// </summary>
		public List<int> Snapshot() { return _indices.ToList(); }
		
		/// <summary>
		/// The count is read on every call, so the range follows the current point count. Indices
		/// selected earlier are not dropped when the count later shrinks.
		/// </summary>
		private bool InRange(int index) { return index >= 0 && index < _pointCount(); }
		
		/// <summary>Replace the current set with the given index.</summary>
		public void Set(int index) {
			// Clearing comes first, so an out-of-range index leaves the selection empty. Changed
			// is raised even when nothing differs.
			_indices.Clear();
			if (InRange(index)) {
				_indices.Add(index);
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>Replace the current set with the given indices.</summary>
		public void Set(IEnumerable<int> indices) {
			_indices.Clear();
			if (indices != null) {
				foreach (var index in indices) {
					if (InRange(index)) {
						_indices.Add(index);
					}
				}
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>Insert the given indices.</summary>
		public void Add(IEnumerable<int> indices) {
			// A null sequence returns without raising Changed. Otherwise Changed is raised even if
			// no index was in range.
			if (indices == null) {
				return;
			}
			foreach (var index in indices) {
				if (InRange(index)) {
					_indices.Add(index);
				}
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>Flip the selected state of the given index.</summary>
		public void Toggle(int index) {
			if (!InRange(index)) {
				return;
			}
			// Remove returns false when the index was absent, and only then is it added.
			if (!_indices.Remove(index)) {
				_indices.Add(index);
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>Remove every selected index.</summary>
		public void Clear() {
			// Clear raises Changed only when something was actually removed.
			if (_indices.Count == 0) {
				return;
			}
			_indices.Clear();
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}
}
