/*
 * Base for reference frames tied to a named mechanism shown in a controller's temporary graphics.
 * Initialize looks up the graphics generator for the system, listens for window open and close and
 * for project object changes, and when the mechanism is found subscribes to its joint value
 * changes. Each of these paths ends in the abstract UpdateMatrix, which a subclass implements by
 * setting globalMatrix and raising GlobalMatrixChanged. Reset undoes the subscriptions and is
 * called before every Initialize and by Dispose.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using System;

namespace SafeMove2AddIn
{
    public abstract class MechanismAttachedRefCoordSystemItem : RefCoordSysItemEx
    {
        private string mechanicalUnitName;
        private TemporaryGraphicsGenerator tempGrafGen;

        protected Mechanism mechanism;
        /// <summary>
        /// Result of the last UpdateMatrix; GlobalMatrix returns it unchanged and Initialize sets
        /// it back to identity.
        /// </summary>
        protected Matrix4 globalMatrix;

        public override Matrix4 GlobalMatrix
        {
            get
            {
                return globalMatrix;
            }
        }

        public MechanismAttachedRefCoordSystemItem(string text) :
            base(text)
        {
        }

        public override void Dispose()
        {
            Reset();
        }

        protected void Initialize(Guid systemId, string mechanicalUnitName)
        {
            // Resetting first means repeated Initialize calls, as when a selection changes, do not
            // stack duplicate handlers.
            Reset();
            this.mechanicalUnitName = mechanicalUnitName;
            globalMatrix = Matrix4.Identity;
            tempGrafGen = TemporaryGraphicsGenerator.Factory.GetTemporaryGraphicsGenerator(systemId);
            ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
            tempGrafGen.GraphicWindowClosed += new EventHandler(tempGrafGen_GraphicWindowClosed);
            tempGrafGen.GraphicWindowOpened += new EventHandler(tempGrafGen_GraphicWindowOpened);
            // Attaches immediately in case the window is already open, instead of waiting for the
            // Opened event.
            tempGrafGen_GraphicWindowOpened(null, null);
        }

        protected virtual void Reset()
        {
            ProjectObject.ProjectObjectChanged -= new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);

            if (tempGrafGen != null)
            {
                tempGrafGen.GraphicWindowClosed -= new EventHandler(tempGrafGen_GraphicWindowClosed);
                tempGrafGen.GraphicWindowOpened -= new EventHandler(tempGrafGen_GraphicWindowOpened);
                tempGrafGen_GraphicWindowClosed(null, null);
            }
            tempGrafGen = null;
            mechanism = null;
            mechanicalUnitName = null;
        }

        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (e.ChangedObject == mechanism && e.ChangeType == ProjectObjectChangeType.Attributes)
            {
                UpdateMatrix();
            }
        }

        private void tempGrafGen_GraphicWindowOpened(object sender, EventArgs e)
        {
            // The out argument overwrites the mechanism field whether or not the lookup succeeds.
            if (tempGrafGen.TryGetMechanism(mechanicalUnitName, out mechanism))
            {
                mechanism.JointValuesChanged += new EventHandler(mechanism_JointValuesChanged);
                mechanism_JointValuesChanged(null, null);
            }
        }

        private void tempGrafGen_GraphicWindowClosed(object sender, EventArgs e)
        {
            if (mechanism != null)
            {
                mechanism.JointValuesChanged -= new EventHandler(mechanism_JointValuesChanged);
            }
        }

        void mechanism_JointValuesChanged(object sender, EventArgs e)
        {
            // Exceptions from a subclass's UpdateMatrix are logged rather than thrown back into
            // the mechanism's event.
            try
            {
                if (mechanism != null)
                {
                    UpdateMatrix();
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        protected abstract void UpdateMatrix();
    }
}
