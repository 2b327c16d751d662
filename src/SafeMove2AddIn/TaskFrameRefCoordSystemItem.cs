/*
 * Reference frame at the task frame of a mechanical unit group's robot, read from the robot
 * mechanism in the controller's temporary graphics. The mechanism is looked up lazily in
 * GlobalMatrix and cleared when the graphics window closes, so each reopen causes a fresh lookup.
 * Window open and close events, and attribute changes to the mechanism's task, only raise
 * GlobalMatrixChanged; the matrix itself is computed on read.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using System;

namespace SafeMove2AddIn
{
    class TaskFrameRefCoordSystemItem : RefCoordSysItemEx
    {
        private TemporaryGraphicsGenerator temporaryGraphicsGenerator;

        protected MechanicalUnitGroupViewModel mechanicalUnitGroup;
        protected Mechanism mechanism;
        protected Matrix4 globalMatrix;

        public override Matrix4 GlobalMatrix
        {
            get
            {
                // Resolves the mechanism on demand by the robot's unit name; the out argument
                // overwrites the field even when the lookup fails.
                if (mechanism == null &&
                    mechanicalUnitGroup != null &&
                    mechanicalUnitGroup.Robot != null)
                {
                    temporaryGraphicsGenerator.TryGetMechanism(mechanicalUnitGroup.Robot.MechanicalUnitName, out mechanism);
                }

                if (mechanism != null &&
                    mechanism.Task != null)
                {
                    return mechanism.Task.Frame;
                }

                // Identity is returned when there is no group, robot, mechanism or task.
                return Matrix4.Identity;
            }
        }

        protected TaskFrameRefCoordSystemItem() :
            base(TranslatableStrings.Instance.NAME_TaskFrame)
        {
            // This subscription lives from construction to Dispose, unlike the window handlers,
            // which Initialize replaces.
            ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
        }

        public TaskFrameRefCoordSystemItem(MechanicalUnitGroupViewModel mechanicalUnitGroup) :
            this()
        {
            Initialize(mechanicalUnitGroup);
        }

        public override void Dispose()
        {
            Reset();
            ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
        }

        void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (mechanism == null)
                return;

            if (e.ChangedObject == mechanism.Task && e.ChangeType == ProjectObjectChangeType.Attributes)
            {
                RaiseGlobalMatrixChanged();
            }
        }

        /// <summary>
        /// Detaches from the current generator and runs the close handler, which clears the
        /// mechanism and notifies listeners; the generator reference itself is kept.
        /// </summary>
        private void Reset()
        {
            if (temporaryGraphicsGenerator != null)
            {
                temporaryGraphicsGenerator.GraphicWindowClosed -= new EventHandler(temporaryGraphicsGenerator_GraphicWindowClosed);
                temporaryGraphicsGenerator.GraphicWindowOpened -= new EventHandler(temporaryGraphicsGenerator_GraphicWindowOpened);
                temporaryGraphicsGenerator_GraphicWindowClosed(null, null);
            }
        }

        protected void Initialize(MechanicalUnitGroupViewModel mechanicalUnitGroup)
        {
            Reset();
            this.mechanicalUnitGroup = mechanicalUnitGroup;

            // With a null group the item stays unbound and GlobalMatrix returns identity.
            if (mechanicalUnitGroup == null)
                return;

            temporaryGraphicsGenerator = TemporaryGraphicsGenerator.Factory.GetTemporaryGraphicsGenerator(mechanicalUnitGroup.Controller.SystemId);
            temporaryGraphicsGenerator.GraphicWindowClosed += new EventHandler(temporaryGraphicsGenerator_GraphicWindowClosed);
            temporaryGraphicsGenerator.GraphicWindowOpened += new EventHandler(temporaryGraphicsGenerator_GraphicWindowOpened);
            // Notifies listeners at once so they read the matrix for the new group.
            temporaryGraphicsGenerator_GraphicWindowOpened(null, null);
        }

        void temporaryGraphicsGenerator_GraphicWindowClosed(object sender, EventArgs e)
        {
            // Clearing the mechanism forces GlobalMatrix to look it up again on the next read.
            mechanism = null;
            RaiseGlobalMatrixChanged();
        }

        void temporaryGraphicsGenerator_GraphicWindowOpened(object sender, EventArgs e)
        {
            RaiseGlobalMatrixChanged();
        }
    }
}
