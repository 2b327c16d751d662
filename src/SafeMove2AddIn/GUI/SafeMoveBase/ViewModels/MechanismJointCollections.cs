/*
 * Groups the joints of one mechanism into a rotating set and a linear set, each paired with a
 * QuantityEx. Both sets are built from the same maximum size and joint id offset. The mechanism
 * name and robot flag are stored alongside them, and all members are set only in the constructors.
 */
using RobotStudio.API.Internal;
using SafeMoveCommon.Collections;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Pairs a quantity with a SafeFunctionSet of joint items of type T.
    /// </summary>
    class QuantifiedJointInfo<T> where T: class, ISafeFunctionSetItem, IJointInfo
    {
        public QuantityEx Quantity { get; private set; }
        public SafeFunctionSet<T> Joints { get; private set; }

        public QuantifiedJointInfo(QuantityEx quantity, int maxJoints, int jointIdOffset)
        {
            Joints = new SafeFunctionSet<T>(maxJoints, jointIdOffset);
            Quantity = quantity;
        }

    }

    class MechanismJointCollections<T> where T: class, ISafeFunctionSetItem, IJointInfo
    {
        public string MechanismName { get; private set; }
        public bool IsRobot { get; private set; }

        public QuantifiedJointInfo<T> RotatingJoints { get; private set; }
        public QuantifiedJointInfo<T> LinearJoints { get; private set; }

        public MechanismJointCollections(string mechanismName, bool isRobot, QuantityEx rotatingQuantity, QuantityEx linearQuantity, int maxJoints, int jointIdOffset)
        {
            IsRobot = isRobot;
            MechanismName = mechanismName;

            // Rotating and linear sets receive identical maxJoints and jointIdOffset values.
            RotatingJoints = new QuantifiedJointInfo<T>(rotatingQuantity, maxJoints, jointIdOffset);
            LinearJoints = new QuantifiedJointInfo<T>(linearQuantity, maxJoints, jointIdOffset);
        }

    }
}
