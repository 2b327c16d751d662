using ABB.Robotics.RobotStudio.Diagnostics;
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.ELog.SafeMove1;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1._0.Views;
using SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries.Violations;
using SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups;
using SafeMove2AddIn.GUI.SafeMove_1.ToolWindow;
using SafeMove2AddIn.GUI.SafeMove_2;
using SafeMove2AddIn.GUI.SafeMove_2._0.Views;
using SafeMove2AddIn.GUI.SafeMove_2.RibbonGroups;
using SafeMove2AddIn.GUI.SafeMove_2.ToolWindow;
using SafeMove2AddIn.GUI.SafeMove_2.Views;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.Collections.Generic;

namespace SafeMove2AddIn.GUI.SafeMove_1._3DView
{
    /// <summary>
    /// <para>
    /// Singleton class that mangages visualization of violations in 3D graphics
    /// </para>
    /// <para>
    /// Wraps SafeMoveViolations, that is violations
    /// </para>
    /// </summary>

    internal class SafeMove1ViolationVisualizationManager : VisualizationManager<SafetyControllerConfigurationViewModel>
    {


        #region Private Fields

        /// <summary>
        /// The one violation currently drawn, or null when none is shown.
        /// </summary>
        private ViolationBase lastVisualizedViolation;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// <para>
        /// Gets an instance of SafeMove1ViolationVisualizationManager. It is the only way
        /// to access members of SafeMove1ViolationVisualizationManager
        /// </para>
        /// </summary>

        public static SafeMove1ViolationVisualizationManager Instance { get; private set; }
        #endregion Public Properties
        #region Public Constructors
        /// <summary>
        /// The single instance is built on first access and subscribes to ActiveViolationChanged
        /// for the life of the process.
        /// </summary>
        static SafeMove1ViolationVisualizationManager() { Instance = new SafeMove1ViolationVisualizationManager(); }
        private SafeMove1ViolationVisualizationManager()
        {
            // Subscribers
            SafeMoveViolations.Instance.ActiveViolationChanged += (o, a) => { VisualizeViolation(SafeMoveViolations.Instance.ActiveViolation); };

        }
        #endregion Public Constructors
        #region Internal Methods
        /// <summary>
        /// Group changes are ignored because violations are drawn only when the active violation
        /// changes.
        /// </summary>
        protected override void MechanicalUnitGroups_Removed(IEnumerable<SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel> items) { }
        protected override void MechanicalUnitGroups_Added(IEnumerable<SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel> items) { }
        /// <summary>
        /// This function Adds/Removes the 3d object (for violation) if this violation type is corrently implemented for this safety controller.
        /// </summary>
        /// <param name="violation"> Violation that is going to be discussed </param>
        private void VisualizeViolation(ViolationBase violation)
        {
            // Only null-reference and cast failures are logged here; any other exception reaches
            // whoever raised ActiveViolationChanged.
            try
            {
                _0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup;
                if (lastVisualizedViolation != null)
                {
                    // The previous violation is removed before any early return, so a null or
                    // unresolvable violation still clears the old graphics and at most one
                    // violation is drawn at a time.
                    base.ViewModelRemoved(new List<ViolationBase> { lastVisualizedViolation });
                    lastVisualizedViolation = null;
                }

                if (violation == null)
                    return;

                SafetyControllerConfigurationViewModel controller;
                // An unknown system or drive module draws nothing; the previous violation has
                // already been removed.
                if (!SafetyControllerManager.Instance.TryGetController(violation.SystemId, out controller))
                    return;

                if (!controller.TryGetMechanicalUnitGroup(violation.DriveModuleId, out mechanicalUnitGroup))
                    return;

                //-- STZ
                if (violation is STZViolation)
                {
                    // Before adding a new violation object, we need to delete the previous one
                    lastVisualizedViolation = violation;
                    // The violation is recorded before ViewModelAdded runs, so the next call tries
                    // to remove it even if creating the geometry fails.
                    ViewModelAdded(new List<ViolationBase> { violation }, (m) => new STZViolationGeometry(mechanicalUnitGroup, mechanicalUnitGroup.Robot, (STZViolation)violation));
                }
                //-- SAR
                else if (violation is SARViolation)
                {
                    // If this JointID does not exist in the current mechanism/robot, then we have a mix ups
                    MechanismViewModel mechanism;
                    // A SAR violation whose JointId has no mechanism in this group is not drawn
                    // and leaves nothing recorded for removal.
                    if (mechanicalUnitGroup.TryGetMechanism(((SARViolation)violation).JointId, out mechanism))
                    {
                        // Before adding a new violation object, we need to delete the previous one
                        lastVisualizedViolation = violation;
                        ViewModelAdded(new List<ViolationBase> { violation }, (m) => new SARViolationGeometry(mechanicalUnitGroup, mechanism, (SARViolation)violation));
                    }
                }
            }
            catch (NullReferenceException ex) { ApplicationLogger.LogException(ex); }
            catch (InvalidCastException ex) { ApplicationLogger.LogException(ex); }
        }
        #endregion Internal Methods
    }
}
