/*
 * Checks the undo support that IUndoableObject types get by calling Backup in their setters. Only
 * fields marked [Undoable] are restored. Each test looks at separate edits, edits grouped by
 * PerformActionWithUndo, suspension, and rolling back a step that fails. All tests share the
 * global Project.UndoContext, so the collection keeps them from running in parallel.
 */
using System;
using ABB.Robotics.RobotStudio;
using RobotStudio.API.Core;
using SafeMoveCommon.UndoRedo;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    [Collection("Project.UndoContext")]
    public class UndoRedoTests
    {
        /// <summary>
        /// The top field is restored on undo. curUndoDeltaState starts at -1 and is passed by ref
        /// to Backup, which may update it.
        /// </summary>
        private class UndoableBase : IUndoableObject
        {
            [Undoable]
            private double top;

            private int curUndoDeltaState = -1;

            public bool IsUndoRedoSuspended { get; set; }

            public int UndoRedoCount { get; private set; }

            public double Top
            {
                get { return top; }
                set { Backup("Top"); top = value; }
            }

            public void OnUndoRedo()
            {
                // Counts each undo or redo applied to this object, so a test can check how many
                // steps touched it.
                UndoRedoCount++;
            }

            protected void Backup(string undoStepName)
            {
                this.Backup(ref curUndoDeltaState, undoStepName);
            }
        }

        /// <summary>
        /// id is restored on undo. notUndoable is not marked, so undo leaves its value even though
        /// its setter calls Backup.
        /// </summary>
        private class UndoableZone : UndoableBase
        {
            [Undoable]
            private int id;

            private int notUndoable;

            public int Id
            {
                get { return id; }
                set { Backup("Id"); id = value; }
            }

            public int NotUndoable
            {
                get { return notUndoable; }
                set { Backup("NotUndoable"); notUndoable = value; }
            }
        }

        public UndoRedoTests()
        {
            UndoRedoHelper.IsUndoSuspended = false;
            UndoRedoHelper.ClearSafeMoveUndos();
        }

        [Fact]
        public void EachEditOutsideAStepIsUndoneAndRedoneOnItsOwn()
        {
            var zone = new UndoableZone();
            // Two edits outside any step make two undo steps. The first Undo resets only Id, the
            // second resets Top, and Redo restores only Top = 1.
            zone.Top = 1;
            zone.Id = 4;

            Project.UndoContext.Undo();
            Assert.Equal(1, zone.Top);
            Assert.Equal(0, zone.Id);

            Project.UndoContext.Undo();
            Assert.Equal(0, zone.Top);
            Assert.Equal(2, zone.UndoRedoCount);

            Project.UndoContext.Redo();
            Assert.Equal(1, zone.Top);
            Assert.Equal(0, zone.Id);
        }

        [Fact]
        public void SeveralEditsInOneStepRecordOneChangeOfAllUndoableFieldsIncludingBaseClassOnes()
        {
            var zone = new UndoableZone();
            // All four edits form one step. Undo returns to the values from before the step, not
            // the intermediate Top = 1, and NotUndoable keeps 5. OnUndoRedo runs once, and no step
            // is left.
            UndoRedoHelper.PerformActionWithUndo("Edit zone", () =>
            {
                zone.Top = 1;
                zone.Id = 2;
                zone.Top = 3;
                zone.NotUndoable = 5;
            });

            Project.UndoContext.Undo();
            Assert.Equal(0, zone.Top);
            Assert.Equal(0, zone.Id);
            Assert.Equal(5, zone.NotUndoable);
            Assert.Equal(1, zone.UndoRedoCount);
            Assert.False(Project.UndoContext.CanUndo);

            Project.UndoContext.Redo();
            Assert.Equal(3, zone.Top);
            Assert.Equal(2, zone.Id);
        }

        [Fact]
        public void NothingIsRecordedWhileSuspended()
        {
            var zone = new UndoableZone();
            // Guards can nest, and suspension lasts until the outer guard is disposed. Setting
            // UndoRedoHelper.IsUndoSuspended also stops recording, so no step exists afterwards.
            using (new SuspendUndoRedoGuard(zone))
            {
                using (new SuspendUndoRedoGuard(zone))
                {
                    zone.Top = 1;
                }
                zone.Top = 2;
            }
            Assert.False(zone.IsUndoRedoSuspended);

            UndoRedoHelper.IsUndoSuspended = true;
            zone.Top = 3;
            UndoRedoHelper.IsUndoSuspended = false;

            Assert.False(Project.UndoContext.CanUndo);
        }

        [Fact]
        public void AFailingFunctionOrActionRollsItsStepBack()
        {
            var zone = new UndoableZone();
            // The function returns false, so its edit is rolled back and the result is false.
            bool result = UndoRedoHelper.PerformFunctionWithUndo("Remove", () =>
            {
                zone.Top = 1;
                return false;
            }, false);
            Assert.False(result);
            Assert.Equal(0, zone.Top);

            // The exception propagates, but the edit is rolled back first. No step stays open or
            // undoable.
            Assert.Throws<ArgumentException>(() => UndoRedoHelper.PerformActionWithUndo("Edit", () =>
            {
                zone.Top = 2;
                throw new ArgumentException();
            }));
            Assert.Equal(0, zone.Top);
            Assert.False(Project.UndoContext.IsInUndoStep);
            Assert.False(Project.UndoContext.CanUndo);

            UndoRedoHelper.IsUndoSuspended = true;
            // With undo suspended, a throwing function returns false instead of propagating the
            // exception.
            result = UndoRedoHelper.PerformFunctionWithUndo("Drag", () => throw new ArgumentException(), true);
            UndoRedoHelper.IsUndoSuspended = false;
            Assert.False(result);
        }
    }
}
