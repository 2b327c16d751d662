// Stand-in for RobotStudio's SDK: the undo context with its undo steps and undo/redo stacks.
using System;
using System.Collections.Generic;
using RobotStudio.API.Core;

namespace ABB.Robotics.RobotStudio
{
    public enum CancelUndoStepType { RollBack }

    /// <summary>
    /// Undo history: changes (<see cref="IUndoChange"/>) are recorded into the open step; steps nest, and only the
    /// outermost BeginUndoStep/EndUndoStep/CancelUndoStep open, close or drop the step.
    /// </summary>
    public class UndoContext
    {
        private sealed class Step
        {
            public string Name;
            public readonly List<IUndoChange> Changes = new List<IUndoChange>();
        }

        private readonly Stack<Step> undoStack = new Stack<Step>();
        private readonly Stack<Step> redoStack = new Stack<Step>();
        private Step open;
        private int depth;

        public bool IsInUndoStep => depth > 0;

        /// <summary>Changes every time a new step is opened.</summary>
        public int DeltaState { get; private set; }

        public bool CanUndo => !IsInUndoStep && undoStack.Count > 0;

        public bool CanRedo => !IsInUndoStep && redoStack.Count > 0;

        public void BeginUndoStep(string name)
        {
            if (depth++ > 0) return;
            open = new Step { Name = name };
            DeltaState++;
        }

        /// <summary>The outermost call closes the step and keeps it if it holds changes; without an open step it does nothing.</summary>
        public void EndUndoStep()
        {
            if (depth == 0 || --depth > 0) return;
            Step step = open;
            open = null;
            foreach (var change in step.Changes) change.OnCloseDeltaState();
            if (step.Changes.Count == 0) return;
            undoStack.Push(step);
            redoStack.Clear();
        }

        /// <summary>The outermost call undoes the open step's changes (last first) and drops the step; a following EndUndoStep does nothing.</summary>
        public void CancelUndoStep(CancelUndoStepType type)
        {
            if (depth == 0 || --depth > 0) return;
            Step step = open;
            open = null;
            for (int i = step.Changes.Count - 1; i >= 0; i--) step.Changes[i].Undo();
        }

        public void Undo()
        {
            if (!CanUndo) return;
            Step step = undoStack.Pop();
            for (int i = step.Changes.Count - 1; i >= 0; i--) step.Changes[i].Undo();
            redoStack.Push(step);
        }

        public void Redo()
        {
            if (!CanRedo) return;
            Step step = redoStack.Pop();
            foreach (var change in step.Changes) change.Redo();
            undoStack.Push(step);
        }

        /// <summary>Drops the undo and redo history.</summary>
        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        internal void AddChange(IUndoChange change)
        {
            if (IsInUndoStep)
            {
                open.Changes.Add(change);
                return;
            }
            BeginUndoStep("");
            open.Changes.Add(change);
            EndUndoStep();
        }
    }
}
