// Stand-in for RobotStudio's SDK: the global selection and the Options class.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ABB.Robotics.RobotStudio
{
    public enum SelectionReason { Unknown, Gui, Local, Other, Selection }

    public class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(object selectionObject) { SelectionObject = selectionObject; }

        public object SelectionObject { get; }
    }

    /// <summary>The objects selected in the station, in selection order.</summary>
    public class SelectionContainer : IEnumerable<object>
    {
        private readonly List<object> items = new List<object>();

        public event EventHandler<SelectionEventArgs> ObjectAdded;

        public void Add(object o)
        {
            items.Add(o);
            ObjectAdded?.Invoke(this, new SelectionEventArgs(o));
        }

        public void Clear() => items.Clear();

        public IEnumerator<object> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Selection
    {
        public static SelectionContainer SelectedObjects { get; } = new SelectionContainer();
    }

    public static class Options
    {
        /// <summary>The user interface language as a culture name.</summary>
        public static string Language { get; set; } = "en";
    }
}
