using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ABB.Robotics.RobotStudio;
using RobotStudio.API.Core;

namespace SafeMoveCommon.UndoRedo
{
    public static class UndoableObjectExtensions
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> undoableFields = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Records the current values of the object's [Undoable] fields into the open undo step (opening a step named
        /// <paramref name="undoStepName"/> when none is open), once per step: <paramref name="curUndoDeltaState"/> remembers
        /// the step already recorded. Call it before changing such a field. Does nothing while undo is suspended.
        /// </summary>
        public static void Backup(this IUndoableObject obj, ref int curUndoDeltaState, string undoStepName)
        {
            if (UndoRedoHelper.IsRecordingSuspended(obj))
                return;

            UndoContext context = Project.UndoContext;
            bool ownStep = !context.IsInUndoStep;
            if (ownStep)
                context.BeginUndoStep(undoStepName);
            try
            {
                if (curUndoDeltaState != context.DeltaState)
                {
                    curUndoDeltaState = context.DeltaState;
                    UndoManager.AddChange(new FieldsUndoChange(obj, GetUndoableFields(obj.GetType())));
                }
            }
            finally
            {
                if (ownStep)
                    context.EndUndoStep();
            }
        }

        private static FieldInfo[] GetUndoableFields(Type type)
        {
            return undoableFields.GetOrAdd(type, t =>
            {
                var fields = new List<FieldInfo>();
                for (; t != null; t = t.BaseType)
                {
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsDefined(typeof(UndoableAttribute), false)));
                }
                return fields.ToArray();
            });
        }

        /// <summary>Swaps the recorded field values with the current ones on undo and on redo.</summary>
        private sealed class FieldsUndoChange : IUndoChange
        {
            private readonly IUndoableObject obj;
            private readonly FieldInfo[] fields;
            private readonly object[] values;

            public FieldsUndoChange(IUndoableObject obj, FieldInfo[] fields)
            {
                this.obj = obj;
                this.fields = fields;
                values = fields.Select(f => f.GetValue(obj)).ToArray();
            }

            public void Undo()
            {
                Swap();
            }

            public void Redo()
            {
                Swap();
            }

            public void OnCloseDeltaState()
            {
            }

            public void OnReopenDeltaState()
            {
            }

            private void Swap()
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    object current = fields[i].GetValue(obj);
                    fields[i].SetValue(obj, values[i]);
                    values[i] = current;
                }
                obj.OnUndoRedo();
            }
        }
    }
}
