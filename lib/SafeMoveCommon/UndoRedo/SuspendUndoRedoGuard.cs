using System;
using System.Runtime.CompilerServices;

namespace SafeMoveCommon.UndoRedo
{
    /// <summary>Suspends undo recording of an object for the scope of a <c>using</c> block; nested guards of one object are counted.</summary>
    public sealed class SuspendUndoRedoGuard : IDisposable
    {
        private static readonly ConditionalWeakTable<IUndoableObject, StrongBox<int>> depths = new ConditionalWeakTable<IUndoableObject, StrongBox<int>>();

        private IUndoableObject obj;

        public SuspendUndoRedoGuard(IUndoableObject obj)
        {
            this.obj = obj;
            lock (depths)
            {
                depths.GetOrCreateValue(obj).Value++;
                obj.IsUndoRedoSuspended = true;
            }
        }

        public void Dispose()
        {
            if (obj == null)
                return;
            lock (depths)
            {
                if (--depths.GetOrCreateValue(obj).Value == 0)
                    obj.IsUndoRedoSuspended = false;
            }
            obj = null;
        }
    }
}
