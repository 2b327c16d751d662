// Stand-in for RobotStudio's SDK: ProjectObject, Project and their change events.
using System;

namespace ABB.Robotics.RobotStudio
{
    public enum ProjectObjectChangeType { Attributes, Changed, Modified, TransformUpdated }

    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);

    public class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            ChangedObject = changedObject;
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; }
        public ProjectObjectChangeType ChangeType { get; }
    }

    public class ProjectObjectPropertyChangedEventArgs : EventArgs { }

    public class ProjectObject
    {
        /// <summary>Raised for every change of any project object.</summary>
        public static event ProjectObjectChangedEventHandler ProjectObjectChanged;

        /// <summary>Raises <see cref="ProjectObjectChanged"/> with the object as sender.</summary>
        public static void RaiseProjectObjectChanged(ProjectObject changedObject, ProjectObjectChangeType changeType) =>
            ProjectObjectChanged?.Invoke(changedObject, new ProjectObjectChangedEventArgs(changedObject, changeType));
    }

    public class Project : ProjectObject
    {
        private static Project activeProject;

        public static event EventHandler ActiveProjectChanged;

        /// <summary>The one undo history of the application.</summary>
        public static UndoContext UndoContext { get; } = new UndoContext();

        /// <summary>The open project (a station); setting another one raises <see cref="ActiveProjectChanged"/>.</summary>
        public static Project ActiveProject
        {
            get => activeProject;
            set
            {
                if (activeProject == value) return;
                activeProject = value;
                ActiveProjectChanged?.Invoke(value, EventArgs.Empty);
            }
        }
    }
}
