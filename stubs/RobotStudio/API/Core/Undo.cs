// Stand-in for RobotStudio's SDK: IUndoChange, UndoManager and UndoableAttribute of RobotStudio.API.Core.
using System;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.API.Core
{
    /// <summary>One recorded change of an undo step.</summary>
    public interface IUndoChange
    {
        void Undo();
        void Redo();
        void OnCloseDeltaState();
        void OnReopenDeltaState();
    }

    public static class UndoManager
    {
        /// <summary>Adds the change to Project.UndoContext's open step; with no open step it records a step of its own.</summary>
        public static void AddChange(IUndoChange change) => Project.UndoContext.AddChange(change);
    }

    /// <summary>Marks a field or property whose value is part of the undo history.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class UndoableAttribute : Attribute { }
}
