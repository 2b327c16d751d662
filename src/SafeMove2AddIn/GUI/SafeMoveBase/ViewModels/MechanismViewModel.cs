/*
 * Abstract base for one mechanism in a unit group. Its ordered list of joint limits defines the
 * mechanism-local joint indices. The lookups map a group-wide joint id to that index or to the
 * neighbouring joint ids. Try variants return false with -1, and the plain variants throw
 * ArgumentException. ReadCFGValues clears the validators and reads the task name from the
 * controller, logging RobApiException. Subclasses supply the configuration type, the mechanism
 * type and the rotating-joint test.
 */
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.Services.RobApi;
using System;
using SafeMoveCommon;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using ABB.Robotics.RobotStudio.Diagnostics;
using SafeMoveCommon.Collections;
using System.Threading.Tasks;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal abstract class MechanismViewModel : MechanicalUnitGroupPartWpfTreeNode
    {
        public abstract string CFGType { get; }

        public abstract RobMechUnitType MechanismType { get; }

        /// <summary>
        /// JointSeparator uses this test to choose between the rotating and linear collections for
        /// a joint.
        /// </summary>
        public abstract bool IsRotatingJoint(int jointId);

        private bool isSupervised;

        protected ParameterValidator errors;
        protected ParameterValidator warnings;

        /// <summary>
        /// The list order is significant: the index and neighbour lookups all rely on position in
        /// this list.
        /// </summary>
        protected NotificationList<JointLimitViewModel> jointLimits;
        public NotificationEnumerable<JointLimitViewModel> JointLimits
        {
            get
            {
                return jointLimits;
            }
        }

        public string Name
        {
            get;
            private set;
        }

        public string TaskName { get; private set; }

        public string MechanicalUnitName { get; private set; }

        public bool IsSupervised
        {
            get
            {
                return isSupervised;
            }
            set
            {
                isSupervised = value;
                this.OnPropertyChanged("IsSupervised");
            }
        }

        public IParameterValidator Errors
        {
            get { return this.errors; }
        }

        public IParameterValidator Warnings
        {
            get { return this.warnings; }
        }

        /// <summary>
        /// The group serves as both the undo parent and the owner. Every new mechanism starts out
        /// supervised, with empty validators.
        /// </summary>
        protected MechanismViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, string name, string mechanicalUnitName) : base(mechanicalUnitGroup, mechanicalUnitGroup)
        {
            MechanicalUnitName = mechanicalUnitName;
            Name = name;
            jointLimits = new NotificationList<JointLimitViewModel>(Int32.MaxValue, true);
            isSupervised = true;
            errors = new ParameterValidator();
            warnings = new ParameterValidator();                    
        }

        /// <summary>
        /// Linear scan over the limits. With JointIds 7, 8 and 9, jointId 8 yields index 1, and
        /// jointId 4 yields false with -1.
        /// </summary>
        public bool TryGetMechanismJointId(int jointId, out int mechanismJointId)
        {
            for (int i = 0; i < jointLimits.Count; i++)
            {
                if (jointId == jointLimits[i].JointId)
                {
                    mechanismJointId = i;
                    return true;
                }
            }
            mechanismJointId = -1;
            return false;
        }

        public int GetMechanismJointId(int jointId)
        {
            int mechanismJointId;
            if (!TryGetMechanismJointId(jointId, out mechanismJointId))
            {
                throw new ArgumentException("Unable to calculate compact joint id for joint " + jointId);
            }
            return mechanismJointId;
        }

        /// <summary>
        /// The scan starts at index 1, so the first joint has no previous joint. With JointIds 7, 8
        /// and 9, jointId 8 gives 7, while jointId 7 gives false.
        /// </summary>
        public bool TryGetPreviousJointId(int jointId, out int previousJointId)
        {
            for (int i = 1; i < jointLimits.Count; i++)
            {
                if (jointId == jointLimits[i].JointId)
                {
                    previousJointId = jointLimits[i - 1].JointId;
                    return true;
                }
            }
            previousJointId = -1;
            return false;
        }

        public int GetPreviousJointId(int jointId)
        {
            int previousJointId;
            if (!TryGetPreviousJointId(jointId, out previousJointId))
            {
                throw new ArgumentException("Unable to calculate previous joint id for joint " + jointId);
            }
            return previousJointId;
        }

        /// <summary>
        /// The scan stops before the last entry, so the last joint has no next joint. With JointIds
        /// 7, 8 and 9, jointId 8 gives 9, while jointId 9 gives false.
        /// </summary>
        public bool TryGetNextJointId(int jointId, out int nextJointId)
        {
            for (int i = 0; i < jointLimits.Count - 1; i++)
            {
                if (jointId == jointLimits[i].JointId)
                {
                    nextJointId = jointLimits[i + 1].JointId;
                    return true;
                }
            }
            nextJointId = -1;
            return false;
        }

        public int GetNextJointId(int jointId)
        {
            int nextJointId;
            if (!TryGetNextJointId(jointId, out nextJointId))
            {
                throw new ArgumentException("Unable to calculate next joint id for joint " + jointId);
            }
            return nextJointId;
        }

        /// <summary>
        /// The messages are cleared before the await. If the controller call fails, the validators
        /// stay empty and TaskName keeps its old value. Only RobApiException is caught; any other
        /// exception faults the returned task.
        /// </summary>
        protected virtual async Task ReadCFGValues(RobControllerConnection connection)
        {
            try
            {
                this.errors.ClearMessages();
                this.warnings.ClearMessages();
                this.TaskName = await connection.Motion.GetTask(this.MechanicalUnitName);
            }

            catch (RobApiException ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }
    }
}
