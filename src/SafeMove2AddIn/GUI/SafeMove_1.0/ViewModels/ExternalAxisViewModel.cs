/*
 * Adapts the shared external-axis, joint-limit and joint-speed view models to the version 1
 * SafeMove configuration model. CreateEmptyExternalAxis builds an axis and reads its controller
 * configuration through ReadCFGValues, which creates each joint with CreateJoint and clears the
 * base frame rotation. PostReadCFGValues turns supervision off for units with more than one joint.
 * GetDataModel exports the current state as a Single record, converting metres to millimetres and
 * SI joint values to SafeMove units. LoadConfig compares a loaded record with the controller-read
 * values through the shared warnings collection and passes per-joint data to matching joints.
 */
using ABB.Robotics;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Model;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.VirtualController;
using RobotStudio.UI.Controller;
using SafeMove2AddIn.GUI.ISySDevices;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMoveBase;
using SafeMove2AddIn.GUI.SafeMoveBase.Extensions;
using SafeMove2AddIn.GUI.SafeMoveBase.GalaUtilities;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.Views;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.UI;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GUI = SafeMove2AddIn.GUI;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class ExternalAxisViewModel : GUI.SafeMoveBase.ViewModels.ExternalAxisViewModel
    {
        //Powered by ISys but should not be exposed to the users.
        internal static async Task<GUI.SafeMoveBase.ViewModels.ExternalAxisViewModel> CreateEmptyExternalAxis(
            RobControllerConnection connection, MechanicalUnitGroupViewModel mechanicalUnitGroupViewModel, string name, string mechanicalUnitName, int jointIdStart)
        {
            var externalAxis = new ExternalAxisViewModel(mechanicalUnitGroupViewModel, name, mechanicalUnitName);
            var success = await externalAxis.ReadCFGValues(connection, jointIdStart);

            // Callers get null rather than a partly read axis when reading the controller
            // configuration fails.
            if (!success)
            {
                return null;
            }
            return externalAxis;
        }

        public bool IsMultiAxis => NoOfAxes > 1; 

        public ExternalAxisViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, string name, string mechanicalUnitName) 
            : base(mechanicalUnitGroup, name, mechanicalUnitName)
        {
        }

        internal override void PostReadCFGValues()
        {
            base.PostReadCFGValues();

            // Only a single-joint unit may stay supervised: with two or more joints this forces
            // IsSupervised to false, and with one joint it keeps the current value.
            this.IsSupervised = !IsMultiAxis && IsSupervised;
        }

        internal SafeMoveConfigurations.Versions._1.Single GetDataModel()
        {
            // Single_Baseframe stays null unless the axis is coordinated with the robot.
            SafeMoveConfigurations.Versions._1.Single_Baseframe singleBaseFrame = null;
            if (IsCoordinatedWithRobot)
            {
                // Orientation is always written as the identity quaternion (1, 0, 0, 0), so only
                // the translation of BaseFrame is exported; ReadCFGValues zeroes the rotation to
                // match.
                singleBaseFrame = new SafeMoveConfigurations.Versions._1.Single_Baseframe
                {
                    Orient_U0 = 1,
                    Orient_U1 = 0,
                    Orient_U2 = 0,
                    Orient_U3 = 0,
                    Pos_X = BaseFrame.Matrix4.Translation.x.ConvertMeterToMilliMeter(),
                    Pos_Y = BaseFrame.Matrix4.Translation.y.ConvertMeterToMilliMeter(),
                    Pos_Z = BaseFrame.Matrix4.Translation.z.ConvertMeterToMilliMeter()
                };
            }
            return new SafeMoveConfigurations.Versions._1.Single
            {
                NoOfAxis = Joints.Count,
                Single_Baseframe = singleBaseFrame,
                SingleName = Name,
                Type = GetTypeString(),
                Joint = Joints.Cast<JointViewModel>().Select(j => j.GetDataModel()).ToArray(),
                Joint_Limits = new SafeMoveConfigurations.Versions._1.Joint_Limits
                {
                    Joint_Limit = JointLimits.Select(j => new SafeMoveConfigurations.Versions._1.Joint_Limit
                    {
                        JointID = j.JointId,
                        Lower_Bound = MechanicalUnitGroup.ConvertSIJointValueToSafeMove(j.JointId, j.LowerBound),
                        Upper_Bound = MechanicalUnitGroup.ConvertSIJointValueToSafeMove(j.JointId, j.UpperBound)
                    }).ToArray()
                }
            };
        }

        internal void LoadConfig(SafeMoveConfigurations.Versions._1.Single single)
        {
            if (single == null)
            {
                return;
            }

            // A Single record in the loaded configuration marks the axis supervised, whatever
            // value IsSupervised had before.
            this.IsSupervised = true;

            // The loaded axis count is only compared, never assigned; a mismatch becomes a warning
            // and NoOfAxes keeps the controller value.
            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_NumberOfAxes, this.NoOfAxes, single.NoOfAxis);

            // With no base frame in the record, the comparison uses the identity matrix, meaning
            // zero translation and no rotation.
            var baseframe = ABB.Robotics.Math.Matrix4.Identity;
            if (single.Single_Baseframe != null)
            {
                baseframe = new Matrix4(
                    new Vector3(
                        single.Single_Baseframe.Pos_X.ConvertMilliMeterToMeter(),
                        single.Single_Baseframe.Pos_Y.ConvertMilliMeterToMeter(),
                        single.Single_Baseframe.Pos_Z.ConvertMilliMeterToMeter()),
                    new Quaternion(
                        single.Single_Baseframe.Orient_U0,
                        single.Single_Baseframe.Orient_U1,
                        single.Single_Baseframe.Orient_U2,
                        single.Single_Baseframe.Orient_U3));
            }

            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_Baseframe, BaseFrame.Matrix4, baseframe);
            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_ExternalAxisType, this.GetTypeString(), single.Type);

            // single.Joint must not be null here. Record joints whose JointID matches no joint of
            // this axis are skipped without a warning, as are joints that are not the version 1
            // type.
            foreach (SafeMoveConfigurations.Versions._1.Joint joint in single.Joint)
            {
                if (Joints.FirstOrDefault(jl => jl.JointId == joint.JointID) is JointViewModel jointViewModel)
                {
                    jointViewModel.LoadConfig(joint);
                }
            }
        }

        protected override async Task<bool> ReadCFGValues(RobControllerConnection connection, int jointIdStart)
        {
            var success = await base.ReadCFGValues(connection, jointIdStart);

            if (success)
            {
                // After a successful read the Euler ZYX rotation is reset to zero, so the base
                // frame matches the identity orientation that GetDataModel exports.
                BaseFrame.EulerZYX.Vector3 = new Vector3();
                return true;
            }

            return false;
        }

        protected async override Task<SafeMoveBase.ViewModels.JointViewModel> CreateJoint(SafeMoveBase.ViewModels.JointLimitViewModel jointLimit)
        {
            // The joint shares the axis's errors and warnings collections, so its own load
            // mismatches appear alongside the axis's.
            var joint = new JointViewModel(
                MechanicalUnitGroup, this, jointLimit, errors, warnings);
            await joint.ReadCFGValues();

            return joint;
        }

        private string GetTypeString()
        {
            // The type follows the first joint only: a rotating joint gives FREE_ROT, anything
            // else gives TRACK. First throws InvalidOperationException when Joints is empty.
            return IsRotatingJoint(Joints.First().JointId) ? "FREE_ROT" : "TRACK";
        }
    }


    class JointLimitViewModel : GUI.SafeMoveBase.ViewModels.JointLimitViewModel
    {
        public JointLimitViewModel(int jointId, double lowerBound, double upperBound) 
            : base(jointId, lowerBound, upperBound)
        {
        }
    }

    class JointSpeedLimitViewModel : GUI.SafeMoveBase.ViewModels.JointSpeedLimitViewModel
    {
        public JointSpeedLimitViewModel(GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double maxSpeed)
            : base(mechanicalUnitGroup, jointId, maxSpeed, false)
        {
        }

        /// <summary>
        /// Supervision is compared without regard to case, so "Enabled" or "ENABLED" turns it on,
        /// while any other text leaves it off; a null Supervision string throws before the base
        /// constructor runs. MaxSpeed is converted from SafeMove units to SI.
        /// </summary>
        public JointSpeedLimitViewModel(GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.JointSpeed jointSpeed)
            : base(mechanicalUnitGroup, jointSpeed.JointID, mechanicalUnitGroup.ConvertSafeMoveJointSpeedToSI(jointSpeed.JointID, jointSpeed.MaxSpeed), jointSpeed.Supervision.Equals("enabled", StringComparison.InvariantCultureIgnoreCase))
        {
        }

        /// <summary>
        /// Supervision is written back in lower case, so a record read as "ENABLED" is saved as
        /// "enabled", and the speed is converted from SI back to SafeMove units.
        /// </summary>
        internal SafeMoveConfigurations.Versions._1.JointSpeed GetDataModel() => new SafeMoveConfigurations.Versions._1.JointSpeed
        { JointID = JointId, MaxSpeed = MechanicalUnitGroup.ConvertSIJointSpeedToSafeMove(JointId, MaxSpeed, true), Supervision = IsEnabled ? "enabled" : "disabled" };
    }
}
