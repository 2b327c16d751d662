/*
 * Reacts to a change of the active safety violation by finding the matching controller and
 * mechanical unit group, then selecting the offending configuration object and showing its
 * geometry. One instance is created by the static constructor. Its private constructor subscribes
 * to SafeMoveViolations and reads the current ActiveViolation on each notification.
 * ActiveViolationChanged resolves the controller by system id and then the group by drive module
 * id, and stops quietly on a null violation or a failed lookup. It then dispatches on the concrete
 * violation type to one of the SetVisibilityByError overloads.
 */
using ABB.Robotics.RobotStudio;
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.ELog.SafeMove1;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMoveCommon;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1
{
    class SafeMoveViolationsHandler
    {
        /// <summary>
        /// Assigned once by the static constructor; since that runs when the type is first used, no
        /// violation events are handled before something touches this class.
        /// </summary>
        public static SafeMoveViolationsHandler Instance { get; private set; }

        static SafeMoveViolationsHandler()
        {
            Instance = new SafeMoveViolationsHandler();
        }

        private SafeMoveViolationsHandler()
        {
            // The event arguments are ignored; the violation is read from the singleton when the
            // event fires.
            SafeMoveViolations.Instance.ActiveViolationChanged += (o, a) => ActiveViolationChanged(SafeMoveViolations.Instance.ActiveViolation);
        }

        void ActiveViolationChanged(ViolationBase violation)
        {
            if (violation == null)
                return;

            SafetyControllerConfigurationViewModel safetyController;
            if (!SafetyControllerManager.Instance.TryGetController(violation.SystemId, out safetyController))
                return;

            MechanicalUnitGroupViewModel mechanicalUnitGroup;
            if (!safetyController.TryGetMechanicalUnitGroup(violation.DriveModuleId, out mechanicalUnitGroup))
                return;

            // Zone and axis-range violations hide all of the group's geometry first, so only the
            // items the overload turns back on stay visible.
            if (violation is STZViolation || violation is SARViolation)
            {
                mechanicalUnitGroup.IsGeometryVisible = false;
                if (violation is STZViolation)
                    SetVisibilityByError(mechanicalUnitGroup, (STZViolation)violation);
                else if (violation is SARViolation)
                    SetVisibilityByError(mechanicalUnitGroup, (SARViolation)violation);
            }
            else if (violation is SSTViolation)
            {
                // Standstill, axes-speed and tool-speed violations only change selection and leave
                // geometry visibility as it is.
                SetVisibilityByError(mechanicalUnitGroup, (SSTViolation)violation);
            }
            else if (violation is SASViolation)
            {
                // The group's single global axes speed object is selected; nothing from the
                // violation beyond its group is used.
                SetVisibilityByError(mechanicalUnitGroup, (SASViolation)violation);
            }
            else if (violation is STSViolation)
            {
                SetVisibilityByError(mechanicalUnitGroup, (STSViolation)violation);
            }
        }

        void SetVisibilityByError(MechanicalUnitGroupViewModel mechanicalUnitGroup, SSTViolation violation)
        {
            // If no standstill has the violation's id, nothing is selected and the previous
            // selection stays.
            var selectedObject = mechanicalUnitGroup.SupervisedStandstills.SupervisedStandstills.FirstOrDefault(z => z.Id == violation.StandstillId);
            if (selectedObject != null)
                SafeMoveSelection.SetSelection(selectedObject, SelectionReason.Unknown);
        }

        void SetVisibilityByError(MechanicalUnitGroupViewModel mechanicalUnitGroup, SASViolation violation)
        {
            SafeMoveSelection.SetSelection(mechanicalUnitGroup.GlobalSafeAxesSpeed, SelectionReason.Unknown);
        }

        void SetVisibilityByError(MechanicalUnitGroupViewModel mechanicalUnitGroup, STSViolation violation)
        {
            SafeMoveSelection.SetSelection(mechanicalUnitGroup.GlobalSafeToolSpeed, SelectionReason.Unknown);
        }

        void SetVisibilityByError(MechanicalUnitGroupViewModel mechanicalUnitGroup, STZViolation violation)
        {
            // The zone, the tool and the robot are handled separately, so the tool and robot are
            // shown even when no zone matches ZoneId.
            var selectedObject = mechanicalUnitGroup.SupervisedToolZones.Zones.FirstOrDefault(z => z.Id == violation.ZoneId);
            if (selectedObject != null)
            {
                selectedObject.IsGeometryVisible = true;
                SafeMoveSelection.SetSelection(selectedObject, SelectionReason.Unknown);
            }
            var selectedTool = mechanicalUnitGroup.Tools.Items.FirstOrDefault(t => t.Id == violation.ToolId);
            if (selectedTool != null)
                selectedTool.IsGeometryVisible = true;
            // The robot is always made visible again, because the caller hid the whole group.
            mechanicalUnitGroup.Robot.IsGeometryVisible = true;
        }

        void SetVisibilityByError(MechanicalUnitGroupViewModel mechanicalUnitGroup, SARViolation violation)
        {
            // Only the matching axes range is shown and selected; an unknown id leaves the group
            // fully hidden.
            var selectedObject = mechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.FirstOrDefault(a => a.Id == violation.AxesRangeId);
            if (selectedObject != null)
            {
                selectedObject.IsGeometryVisible = true;
                SafeMoveSelection.SetSelection(selectedObject, SelectionReason.Unknown);
            }
        }
    }
}
