/*
 * Checks the undoable collections and the id-bounded safe-function set: undo and redo of add,
 * remove, replace and clear through the shared Project.UndoContext, handing out free ids and
 * refusing bad ones, and clamping values into a range. The constructor resets the global undo
 * state before each test. The Project.UndoContext collection keeps these tests from running in
 * parallel with other tests that use the same global context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    [Collection("Project.UndoContext")]
    public class CollectionsTests
    {
        /// <summary>
        /// Minimal owner for the collections. It only carries the suspension flag, and its
        /// OnUndoRedo does nothing.
        /// </summary>
        private class Parent : IUndoableObject
        {
            public bool IsUndoRedoSuspended { get; set; }

            public void OnUndoRedo()
            {
            }
        }

        private class Item : ISafeFunctionSetItem
        {
            public Item(int id)
            {
                Id = id;
            }

            public int Id { get; }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and clears any
        /// undo steps or suspension left over from an earlier one.
        /// </summary>
        public CollectionsTests()
        {
            UndoRedoHelper.IsUndoSuspended = false;
            UndoRedoHelper.ClearSafeMoveUndos();
        }

        [Fact]
        public void UndoableNotificationListUndoesAndRedoesAddAndRemove()
        {
            var list = new UndoableNotificationList<string>(new Parent());
            var added = new List<string>();
            var removed = new List<string>();
            list.Added += (s, e) => added.AddRange(e.Items);
            list.Removed += (s, e) => removed.AddRange(e.Items);

            // Both adds form one undo step, while the Remove below records a step of its own. The
            // first Undo therefore brings back "a", and the second Undo empties the list.
            UndoRedoHelper.PerformActionWithUndo("Add", () =>
            {
                list.Add("a");
                list.Add("b");
            });
            list.Remove("a");
            Assert.Equal(new[] { "b" }, list);

            Project.UndoContext.Undo();
            Assert.Equal(new[] { "a", "b" }, list);
            Project.UndoContext.Undo();
            Assert.Empty(list);
            Project.UndoContext.Redo();
            Assert.Equal(new[] { "a", "b" }, list);
            // Events fire on undo and redo too. Added gets a and b from the adds, a from undoing
            // the remove, and a and b from the redo. Removed gets a from Remove, then b and a, in
            // that order, when the add step is undone.
            Assert.Equal(new[] { "a", "b", "a", "a", "b" }, added);
            Assert.Equal(new[] { "a", "b", "a" }, removed);
        }

        [Fact]
        public void UndoableSafeFunctionSetUndoesReplaceAndClear()
        {
            var set = new UndoableSafeFunctionSet<Item>(new Parent(), 8, 1, true);
            Item first = new Item(1), second = new Item(1);
            set.Add(first);
            // Both items carry id 1, so the indexer replaces first with second. No step wraps
            // these three calls, so each is undone on its own, clear first and add last.
            set[1] = second;
            set.Clear();

            Project.UndoContext.Undo();
            Assert.Same(second, set[1]);
            Project.UndoContext.Undo();
            Assert.Same(first, set[1]);
            Project.UndoContext.Undo();
            Assert.Empty(set);
        }

        [Fact]
        public void SafeFunctionSetHandsOutTheLowestFreeIdOfItsRange()
        {
            // With these arguments the set accepts ids 1 to 3, as the asserts below show.
            // TryGetAvailableId returns the lowest unused id, here 1 because only 2 is taken.
            var set = new SafeFunctionSet<Item>(3, 1);
            set.Add(new Item(2));
            Assert.True(set.TryGetAvailableId(out int id));
            Assert.Equal(1, id);

            set.Add(new Item(1));
            set.Add(new Item(3));
            Assert.False(set.TryGetAvailableId(out id));
            // The items enumerate in id order (1, 2, 3) even though they were added as 2, 1, 3.
            Assert.Equal(new[] { 1, 2, 3 }, set.Select(i => i.Id));
            // An id outside the range throws ArgumentOutOfRangeException, while an id already in
            // the set throws ArgumentException.
            Assert.Throws<ArgumentOutOfRangeException>(() => set.Add(new Item(4)));
            Assert.Throws<ArgumentException>(() => set.Add(new Item(3)));

            // Remove takes an id. Freeing 2 makes it the only available id again.
            set.Remove(2);
            Assert.True(set.TryGetAvailableId(out id));
            Assert.Equal(2, id);
        }

        [Fact]
        public void LimitValueClampsIntoTheRange()
        {
            // The arguments are lower bound, upper bound, value: 5 rises to 12, 1000 drops to 720,
            // and 100 passes unchanged. The int overload clamps 20 to 15.
            Assert.Equal(12d, SafeMoveCommon.Utilities.LimitValue(12d, 720d, 5d));
            Assert.Equal(720d, SafeMoveCommon.Utilities.LimitValue(12d, 720d, 1000d));
            Assert.Equal(100d, SafeMoveCommon.Utilities.LimitValue(12d, 720d, 100d));
            Assert.Equal(15, SafeMoveCommon.Utilities.LimitValue(2, 15, 20));
        }
    }
}
