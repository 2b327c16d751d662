/*
 * Supplies the common base for a set of per-joint speed limits of a mechanical unit group, built
 * on the same generic axes base as the range view model but with angular velocity and velocity
 * quantities. It only republishes the base joint collections under speed-limit names and keeps an
 * id fixed at construction.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.GUI.ViewModels;
    using SafeMove2AddIn.GUI.ViewModels.Robot;
    using SafeMove2AddIn.Images;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.UndoRedo;

    internal abstract class AxesSpeedLimitViewModel : AxesViewModelBase<JointSpeedLimitViewModel>
    {
        /// <summary>
        /// Read-only, so the id given to the constructor stays for the object's lifetime.
        /// </summary>
        private readonly int id;

        public override int Id
        {
            get
            {
                return this.id;
            }

            // Assignments to Id are ignored, because the override must supply a setter but the
            // value is fixed.
            set
            {

            }
        }

        public NotificationEnumerable<JointSpeedLimitViewModel> JointSpeedLimits
        {
            get
            {
                return this.joints;
            }
        }

        public JointSeparator<JointSpeedLimitViewModel> SeparatedJointSpeedLimits
        {
            get
            {
                return this.separatedJoints;
            }
        }

        /// <summary>
        /// The base class receives angular velocity for rotating joints and velocity for linear
        /// joints. Unlike the range view model, no Text caption is set here.
        /// </summary>
        public AxesSpeedLimitViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, bool includeRobot, bool includeExternalAxes)
            : base(undoRedoParent, mechanicalUnitGroup, includeRobot, includeExternalAxes, RobotStudio.API.Internal.QuantityEx.AngularVelocity, RobotStudio.API.Internal.QuantityEx.Velocity)
        {
            this.Image = ImageHelper.LoadWPFImage("AxisSpeed.png");
            this.Tag = this;
            this.id = id;
        }
    }
}
