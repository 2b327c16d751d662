/*
 * Holds the fixed configured bounds of one joint, identified by an id that starts at 1. Bounds
 * given in reverse order are swapped, so LowerBound never exceeds UpperBound.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using System;
    using SafeMoveCommon.UndoRedo;

    internal abstract class JointLimitViewModel
    {
        public int JointId { get; private set; }
        public double UpperBound { get; private set; }
        public double LowerBound { get; private set; }

        /// <summary>
        /// Example: jointId 1 with upper -90 and lower 90 ends with UpperBound 90 and LowerBound
        /// -90. A jointId of 0 or less throws ArgumentException.
        /// </summary>
        public JointLimitViewModel(int jointId, double upperBound, double lowerBound)
        {
            if (jointId <= 0)
            {
                throw new ArgumentException("JointId starts at 1, was: " + jointId);
            }

            this.JointId = jointId;
            this.UpperBound = upperBound;
            this.LowerBound = lowerBound;

            if (lowerBound > upperBound)
            {
                this.UpperBound = lowerBound;
                this.LowerBound = upperBound;
            }
        }
    }
}
