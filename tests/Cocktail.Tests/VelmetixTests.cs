/*
 * Exercises the undo framework and two observable collections. The UndoContext tests drive a
 * Counter's Value through property-change operations and check undo, redo, the saved marker,
 * nested atomic groups and pausing. SyncedCollection is checked to keep its view models in step
 * with a model list and to undo its edits in reverse order. ObservableDictionary is checked for
 * default reads and switchable notifications, and Property's private conversion is reached by
 * reflection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using Velmetix.Core;
using Velmetix.Core.Undo;
using Xunit;

namespace Cocktail.Tests
{
    public class UndoContextTests
    {
        private class Counter : Base
        {
            public int Value { get; set; }
        }

        private static IUndoableOperation Set(Counter c, int to)
        {
            // The old value is taken from c.Value when this is called, so each operation must be
            // built before the counter changes.
            return new PropertyChangeOperation(c, typeof(Counter).GetProperty("Value"), "Value", c.Value, to);
        }

        [Fact]
        public void UndoRedo_RestoresValuesAndTracksSavedState()
        {
            var counter = new Counter();
            var undo = new UndoContext();
            undo.Execute(Set(counter, 1));
            // The state after the first step is marked saved, so undoing back to it must report
            // IsSaved again.
            undo.SetSaved();
            undo.Execute(Set(counter, 2));
            Assert.False(undo.IsSaved);

            undo.Undo();
            Assert.Equal(1, counter.Value);
            Assert.True(undo.IsSaved);
            Assert.True(undo.CanRedo);

            undo.Redo();
            Assert.Equal(2, counter.Value);

            // After this new step there is nothing left to redo.
            undo.Execute(Set(counter, 3));
            Assert.False(undo.CanRedo);
        }

        [Fact]
        public void NestedAtomicOperations_UndoAsOneStep()
        {
            var counter = new Counter();
            var undo = new UndoContext();
            // The inner group folds into the outer one, so a single Undo reverts all three sets
            // back to 0 and leaves nothing else to undo.
            undo.StartAtomicOperation();
            undo.Execute(Set(counter, 1));
            undo.StartAtomicOperation();
            undo.Execute(Set(counter, 2));
            undo.EndAtomicOperation();
            undo.Execute(Set(counter, 3));
            undo.EndAtomicOperation();

            undo.Undo();
            Assert.Equal(0, counter.Value);
            Assert.False(undo.CanUndo);
            undo.Redo();
            Assert.Equal(3, counter.Value);
        }

        [Fact]
        public void EmptyAtomicOperations_LeaveNoUndoStep()
        {
            var undo = new UndoContext();
            undo.StartAtomicOperation();
            undo.StartAtomicOperation();
            // Closes every open group at once, and empty groups add no undo entry.
            undo.EndAllAtomicOperations();

            Assert.False(undo.CanUndo);
        }

        [Fact]
        public void PausedContext_ExecutesWithoutRecording()
        {
            var counter = new Counter();
            // While paused, Execute still applies the change but records no undo step.
            var undo = new UndoContext { IsPaused = true };
            undo.Execute(Set(counter, 5));

            Assert.Equal(5, counter.Value);
            Assert.False(undo.CanUndo);
        }
    }

    public class SyncedCollectionTests
    {
        [Fact]
        public void ViewModelsFollowTheModelList_AndEditsUndo()
        {
            var models = new ObservableCollection<int> { 1, 2 };
            var undo = new UndoContext();
            // Each model m is shown as "vm" + m, and the existing models 1 and 2 get view models
            // as well.
            var synced = new SyncedCollection<string>(models, undo, m => "vm" + m);

            synced.Add(3);
            // Traced on the models: Add gives [1,2,3], moving index 0 to 2 gives [2,3,1], and
            // RemoveAt(0) gives [3,1].
            synced.Move(0, 2, typeof(int));
            synced.RemoveAt(0);
            Assert.Equal(new[] { 3, 1 }, models);
            Assert.Equal(new[] { "vm3", "vm1" }, synced);

            // The three undos reverse the remove, the move and the add, in that order, restoring
            // [1,2] and the matching view models.
            undo.Undo();
            undo.Undo();
            undo.Undo();
            Assert.Equal(new[] { 1, 2 }, models);
            Assert.Equal(new[] { "vm1", "vm2" }, synced);
        }
    }

    public class ObservableDictionaryTests
    {
        [Fact]
        public void MissingKeyReadsAsDefault_AndChangesNotifyOnlyWhenEnabled()
        {
            var dictionary = new ObservableDictionary<string, string>();
            var actions = new List<NotifyCollectionChangedAction>();
            dictionary.CollectionChanged += (s, e) => actions.Add(e.Action);

            // Reading a missing key returns the default value, null for string, instead of
            // throwing, and raises no event.
            Assert.Null(dictionary["missing"]);
            dictionary["a"] = "1";
            // Setting a key that already exists reports Replace, not Add.
            dictionary["a"] = "2";
            dictionary.ChangeNotificationEnabled = false;
            // No event is raised while notifications are off; ForceRefresh afterwards reports a
            // single Reset.
            dictionary.Add("b", "3");
            dictionary.ChangeNotificationEnabled = true;
            dictionary.ForceRefresh();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Reset }, actions);
            Assert.Equal("3", dictionary["b"]);
        }
    }

    public class PropertyConversionTests
    {
        private static object ConvertValue(object value, Type propertyType)
        {
            // ConvertValue is private and static, so it is reached by reflection and given the
            // value, its runtime type and the target type.
            var convert = typeof(Property).GetMethod("ConvertValue", BindingFlags.NonPublic | BindingFlags.Static);
            return convert.Invoke(null, new[] { value, value.GetType(), propertyType });
        }

        [Fact]
        public void TypedText_ConvertsThroughTheImplicitOperatorOfThePropertyType()
        {
            // The plain string is converted to a StringWrapper whose Text keeps "fr".
            var language = ConvertValue("fr", typeof(Cocktail.Model.StringWrapper)) as Cocktail.Model.StringWrapper;

            Assert.NotNull(language);
            Assert.Equal("fr", language.Text);
        }
    }
}
