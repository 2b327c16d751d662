using SafeMove2AddIn.Properties;

namespace SafeMove2AddIn
{
    /// <summary>
    /// Represents a joint value range (start/end).
    /// </summary>
    public class JointValueRange
    {
        /// <summary>
        /// Gets or sets the joint id.
        /// </summary>
        /// <value>The joint id.</value>
        public int JointId { get; set; }

        /// <summary>
        /// Gets or sets the mechanism joint id.
        /// </summary>
        /// <value>The mechanism joint id.</value>
        public int MechanismJointId { get; set; }

        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        /// <value>The lower limit.</value>
        public double Lower { get; set; }

        /// <summary>
        /// Gets or sets the upper limit.
        /// </summary>
        /// <value>The upper limit.</value>
        public double Upper { get; set; }

        /// <summary>
        /// Gets the distance between this <see cref="JointValueRange"/>.
        /// </summary>
        /// <value>The distance.</value>
        public double Distance
        {
            get
            {
                // Nothing here orders the limits, so this is negative whenever Lower exceeds
                // Upper. For example, Lower -30 and Upper 45 give 75. The two-argument constructor
                // leaves both limits at 0, which gives 0.
                return Upper - Lower;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JointValueRange"/> class.
        /// </summary>
        /// <param name="jointId">The joint id.</param>
        /// <param name="mechanismJointId">The mechanism joint id.</param>
        public JointValueRange(int jointId, int mechanismJointId)
            : this(jointId, mechanismJointId, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JointValueRange"/> class.
        /// </summary>
        /// <param name="jointId">The joint id.</param>
        /// <param name="mechanismJointId">The mechanism joint id.</param>
        /// <param name="upper">The upper.</param>
        /// <param name="lower">The lower.</param>
        public JointValueRange(int jointId, int mechanismJointId, double upper, double lower)
        {
            this.MechanismJointId = mechanismJointId;
            this.JointId = jointId;
            // The constructor takes the upper limit before the lower one. Callers must pass them
            // in that order, or Distance comes out negated.
            this.Upper = upper;
            this.Lower = lower;
        }
    }
}
