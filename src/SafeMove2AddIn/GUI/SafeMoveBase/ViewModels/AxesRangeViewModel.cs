/*
 * Defines the shared view model for a set of joint ranges belonging to one mechanical unit group.
 * The joint list and its separated grouping come from the generic axes base class, created with
 * angle and length quantities. Visibility of geometry and labels is set on every joint at once but
 * read back from the first joint only. Each visibility change raises a property-change
 * notification and then its own event, which is how visual geometry listeners learn about it. The
 * Id setter lets subclasses react to a renumbering through two virtual hooks, run in a fixed
 * order.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.GUI.ViewModels;
    using SafeMove2AddIn.GUI.ViewModels.Robot;
    using SafeMove2AddIn.Images;
    using SafeMoveCommon;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.Geometries;
    using SafeMoveCommon.GUI;
    using SafeMoveCommon.UndoRedo;
    using System;
    using System.Linq;

    internal abstract class AxesRangeViewModel : AxesViewModelBase<JointRangeViewModel>, IVisualGeometryViewModel
    {
        /// <summary>
        /// Backing value for Id. The constructor writes it directly, so ChangeId and UpdateText are
        /// not called for the initial id.
        /// </summary>
        private int id;

        public NotificationEnumerable<JointRangeViewModel> JointRanges
        {
            get
            {
                // Exposes the base class's joint collection under a range-specific name, so it is
                // the same object the base class fills.
                return this.joints;
            }
        }

        public override int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                // ChangeId runs before the field is overwritten, so an override receives both the
                // old id (first argument) and the new one. UpdateText runs afterwards and can read
                // the new Id.
                this.ChangeId(this.id, value);
                this.id = value;
                UpdateText();
            }
        }

        /// <summary>
        /// Empty hook that the Id setter calls after storing the new id. The caption built in the
        /// constructor is not refreshed unless an override does it.
        /// </summary>
        protected virtual void UpdateText()
        {

        }

        /// <summary>
        /// Empty hook that receives the old id first and the requested id second, before Id
        /// changes.
        /// </summary>
        protected virtual void ChangeId(int i, int value)
        {
        }

        /// <summary>
        /// Starts with an empty handler, so the raise methods can invoke the event without a null
        /// check.
        /// </summary>
        public event EventHandler GeometryVisibilityChanged = new EventHandler((o, a) => { });

        public event EventHandler LabelVisibilityChanged = new EventHandler((o, a) => { });

        public bool IsGeometryVisible
        {
            get
            {
                // Only the first joint's flag is read, so a mixed state reports whatever joint one
                // holds. An empty or null list reads as false.
                return this.JointRanges != null && this.JointRanges.Any() && this.JointRanges.First().IsGeometryVisible;
            }

            set
            {
                // A null list skips both the update and the event. An empty list still raises the
                // change although no joint was touched.
                if (this.JointRanges != null)
                {
                    foreach (var joint in this.JointRanges)
                    {
                        joint.IsGeometryVisible = value;
                    }
                    this.RaiseGeometryVisibilityChanged();
                }
            }
        }

        public bool IsLabelVisible
        {
            get
            {
                // Same rule as IsGeometryVisible: the first joint decides, and an empty or null
                // list gives false.
                return this.JointRanges != null && this.JointRanges.Any() && this.JointRanges.First().IsLabelVisible;
            }

            set
            {
                if (this.JointRanges != null)
                {
                    foreach (var joint in this.JointRanges)
                    {
                        joint.IsLabelVisible = value;
                    }
                    this.RaiseLabelVisibilityChanged();
                }
            }
        }

        public void RaiseGeometryVisibilityChanged()
        {
            // The property notification goes out before the event, so event handlers that read
            // IsGeometryVisible see the new value.
            this.OnPropertyChanged(nameof(IsGeometryVisible));
            this.GeometryVisibilityChanged(this, new EventArgs());
        }

        public void RaiseLabelVisibilityChanged()
        {
            // Same order as the geometry variant: the binding notification first, then the event.
            this.OnPropertyChanged(nameof(IsLabelVisible));
            this.LabelVisibilityChanged(this, new EventArgs());

        }

        public JointSeparator<JointRangeViewModel> SeparatedJointRanges
        {
            get
            {
                return this.separatedJoints;
            }
        }

        /// <summary>
        /// The two quantity arguments tell the base class to use angle for rotating joints and
        /// length for linear ones.
        /// </summary>
        protected AxesRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, bool includeRobot, bool includeExternalAxes) :
            base(undoRedoParent, mechanicalUnitGroup, includeRobot, includeExternalAxes, RobotStudio.API.Internal.QuantityEx.Angle, RobotStudio.API.Internal.QuantityEx.Length)
        {
            this.id = id;
            // The caption is the translated ribbon label, a space and the id. With id 3 it reads
            // as that label followed by " 3".
            Text = TranslatableStrings.Instance.CAPTION_Ribbon_AxesRange + " " + id.ToString();
            Tag = this;
            Image = ImageHelper.LoadWPFImage("AxisRange.png");
        }
    }
}
