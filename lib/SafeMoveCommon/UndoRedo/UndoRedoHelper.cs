using System;
using ABB.Robotics.RobotStudio;

namespace SafeMoveCommon.UndoRedo
{
    public static class UndoRedoHelper
    {
        /// <summary>Global switch: while true nothing is recorded (set during 3D freehand dragging, which is recorded afterwards as one change).</summary>
        public static bool IsUndoSuspended { get; set; }

        /// <summary>True while nothing may be recorded for <paramref name="obj"/>: undo is suspended globally or for it.</summary>
        internal static bool IsRecordingSuspended(IUndoableObject obj)
        {
            // A null object is governed by the global switch alone.
            return IsUndoSuspended || (obj != null && obj.IsUndoRedoSuspended);
        }

        /// <summary>Performs <paramref name="action"/> so that everything it changes forms one undo step named <paramref name="undoStepName"/>.</summary>
        /// <param name="catchExceptions">When true an exception of the action is swallowed after the step was rolled back; otherwise it is rethrown.</param>
        public static void PerformActionWithUndo(string undoStepName, Action action, bool catchExceptions = false)
        {
            PerformFunctionWithUndo(undoStepName, () =>
            {
                action();
                return true;
            }, catchExceptions);
        }

        /// <summary>
        /// Performs <paramref name="function"/> so that everything it changes forms one undo step named <paramref name="undoStepName"/>;
        /// the step is rolled back when the function returns false or throws. Returns the function's result.
        /// </summary>
        /// <param name="catchExceptions">When true an exception of the function is swallowed after the step was rolled back (the result is false); otherwise it is rethrown.</param>
        public static bool PerformFunctionWithUndo(string undoStepName, Func<bool> function, bool catchExceptions = false)
        {
            // While suspended, no step is opened. A false result therefore rolls nothing back.
            if (IsUndoSuspended)
            {
                try
                {
                    return function();
                }
                catch when (catchExceptions)
                {
                    return false;
                }
            }

            UndoContext context = Project.UndoContext;
            // The step is begun outside the try, so a failing Begin has no step to cancel.
            context.BeginUndoStep(undoStepName);
            bool result;
            try
            {
                result = function();
            }
            catch
            {
                // Changes are rolled back before deciding whether to swallow the exception, so
                // partial edits never remain.
                context.CancelUndoStep(CancelUndoStepType.RollBack);
                if (catchExceptions)
                    return false;
                // A bare throw keeps the original stack trace.
                throw;
            }

            if (result)
                context.EndUndoStep();
            else
                context.CancelUndoStep(CancelUndoStepType.RollBack);
            return result;
        }

        /// <summary>Drops the undo and redo history (after a configuration was loaded).</summary>
        public static void ClearSafeMoveUndos()
        {
            // This clears the entire project undo context, not only the steps recorded through
            // this helper.
            Project.UndoContext.Clear();
        }
    }
}
