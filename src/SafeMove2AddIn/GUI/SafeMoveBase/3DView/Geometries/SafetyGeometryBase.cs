/*
 * Draws a safety geometry as temporary graphics in the 3D view and ties its visibility and label
 * to a view model, a mechanism and optionally a parent geometry. View-model changes, the global
 * label switch, selection changes, graphic window events and project events all lead to
 * DrawGraphic. DrawGraphic queues one coalesced redraw on the main thread that deletes and
 * recreates the graphics, attaches them to a flange, base or joint link, then redraws child
 * geometries. A child is hidden whenever its parent is hidden, and its label text is listed under
 * the parent's. A static set shared by all instances records which geometries are editable.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal abstract class SafetyGeometryBase : IDisposable
    {
        /// <summary>
        /// Shared by all instances; membership is the IsEditable flag, and Dispose removes the
        /// instance.
        /// </summary>
        private static HashSet<SafetyGeometryBase> editableGeometries;

        /// <summary>
        /// Global switch for all labels; instances follow it through the static
        /// LabelsEnabledChanged event.
        /// </summary>
        private static bool isLabelsEnabled;
        private bool isLabelVisible;

        private Mechanism mechanism;
        private bool disposed;

        /// <summary>
        /// Child geometries that are redrawn after this one and whose labels are listed under this
        /// label.
        /// </summary>
        private HashSet<SafetyGeometryBase> attachedGeometries;
        private bool isGeometryVisible;

        public event EventHandler IsGeometryVisibleChanged = (o, a) => { };
        private SafetyGeometryBase attachedToGeometry;
        /// <summary>
        /// Holds 0 or 1 and is swapped atomically so only one redraw is queued at a time; see
        /// DrawGraphic.
        /// </summary>
        private int isRedrawPending;
        private JointAttachmentInfo attachedToJoint;
        private IVisualGeometryViewModel viewModel;

        protected abstract IEnumerable<TemporaryGraphic> TemporaryGraphics { get; }

        public abstract bool ContainsGraphic(TemporaryGraphic graphic);

        protected abstract void DeleteTemporaryGraphics();

        protected abstract void CreateTemporaryGraphics();

        public static IEnumerable<SafetyGeometryBase> EditableGeometries => editableGeometries;

        static SafetyGeometryBase()
        {
            editableGeometries = new HashSet<SafetyGeometryBase>();
        }

        public SafetyGeometryBase(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedSafetyMechanism, IVisualGeometryViewModel viewModel, JointAttachmentInfo attachedToJoint)
        {
            if (attachedToJoint is null)
            {
                throw new ArgumentNullException(nameof(AttachedToJoint));
            }

            this.attachedToJoint = attachedToJoint;

            // Initial visibility is copied from the view model; later changes arrive through the
            // two handlers subscribed at the end.
            isGeometryVisible = viewModel.IsGeometryVisible;
            isLabelVisible = viewModel.IsLabelVisible;
            attachedGeometries = new HashSet<SafetyGeometryBase>();
            MechanicalUnitGroup = mechanicalUnitGroup;
            AssociatedSafetyMechanism = associatedSafetyMechanism;
            LabelsEnabledChanged += SafetyGeometryBase_LabelsEnabledChanged;

            // Generator chosen by the controller's system id; its window-opened event triggers a
            // redraw and its window-closed event deletes the graphics.
            this.TemporaryGraphicsGenerator = GUI.SafeMoveBase._3DView.TemporaryGraphicsGenerator.Factory.GetTemporaryGraphicsGenerator(mechanicalUnitGroup.Controller.SystemId);
            TemporaryGraphicsGenerator.GraphicWindowOpened += TemporaryGraphicsGenerator_GraphicWindowOpened;
            TemporaryGraphicsGenerator.GraphicWindowClosed += TemporaryGraphicsGenerator_GraphicWindowClosed;

            ABB.Robotics.RobotStudio.ProjectObject.ProjectObjectChanged += RsTask_ProjectObjectChanged;
            SafeMoveSelection.SelectionChanged += Selection_SelectionChanged;

            this.viewModel = viewModel;
            viewModel.GeometryVisibilityChanged += viewModel_GeometryVisibilityChanged;
            viewModel.LabelVisibilityChanged += viewModel_LabelVisibilityChanged;
        }

        public IVisualGeometryViewModel ViewModel => viewModel;

        public TemporaryGraphicsGenerator TemporaryGraphicsGenerator { get; private set; }

        private static event EventHandler LabelsEnabledChanged = (o, a) => { };

        /// <summary>
        /// Setting the same value raises nothing; a change makes every instance redraw through
        /// LabelsEnabledChanged.
        /// </summary>
        public static bool IsLabelsEnabled
        {
            get => isLabelsEnabled;
            set
            {
                if (isLabelsEnabled != value)
                {
                    isLabelsEnabled = value;
                    LabelsEnabledChanged(null, EventArgs.Empty);
                }
            }
        }

        public bool IsGeometryVisible
        {
            get
            {
                // Visibility is inherited down the attachment chain: a child is hidden whenever
                // any ancestor is hidden, regardless of its own flag.
                if (!(attachedToGeometry is null) && !attachedToGeometry.IsGeometryVisible)
                {
                    return false;
                }
                return isGeometryVisible;
            }
            set
            {
                if (isGeometryVisible == value)
                {
                    return;
                }
                isGeometryVisible = value;
                DrawGraphic();
            }
        }

        public bool IsLabelVisible
        {
            get
            {
                // The global switch overrides everything, then a hidden ancestor label hides this
                // one; the own flag counts only after both checks pass.
                if (!IsLabelsEnabled)
                {
                    return false;
                }
                if (!(attachedToGeometry is null) && !attachedToGeometry.IsLabelVisible)
                {
                    return false;
                }
                return isLabelVisible;
            }
            set
            {
                if (isLabelVisible == value)
                {
                    return;
                }
                isLabelVisible = value;
                DrawGraphic();
            }
        }

        public bool HasMechanism => !(Mechanism is null);

        public Mechanism Mechanism
        {
            get
            {
                // Looked up lazily by the associated mechanical unit name, and looked up again
                // whenever the cached mechanism has no Parent.
                if (mechanism is null || mechanism.Parent is null)
                {
                    var prevMechanism = mechanism;

                    if (TemporaryGraphicsGenerator.TryGetMechanism(AssociatedSafetyMechanism.MechanicalUnitName, out mechanism))
                    {
                        // Raised on every successful lookup, even when the same mechanism is found
                        // again. On failure it is raised only if a mechanism was cached before.
                        MechanismChanged();
                    }
                    else
                    {
                        mechanism = null;

                        if (!(prevMechanism is null))
                        {
                            MechanismChanged();
                        }
                    }
                }

                return mechanism;
            }
        }

        public bool IsEditable
        {
            get
            {
                return editableGeometries.Contains(this);
            }
            set
            {
                // The set ignores duplicates, but IsEditableChanged is raised on every assignment,
                // even one that changes nothing.
                if (value)
                {
                    editableGeometries.Add(this);
                }
                else
                {
                    editableGeometries.Remove(this);
                }

                IsEditableChanged();
            }
        }

        public JointAttachmentInfo AttachedToJoint
        {
            get => attachedToJoint;
            set
            {
                attachedToJoint = value;
                DrawGraphic();
            }
        }

        protected TemporaryGraphic LabelGraphic { get; set; }

        protected Vector3 LabelPosition { get; set; }

        protected string Label { get; set; }

        protected MechanicalUnitGroupViewModel MechanicalUnitGroup { get; private set; }

        protected MechanismViewModel AssociatedSafetyMechanism { get; private set; }

        protected SafetyGeometryBase AttachedToGeometry
        {
            get { return attachedToGeometry; }
            private set { attachedToGeometry = value; }
        }

        protected IEnumerable<SafetyGeometryBase> AttachedGeometries => attachedGeometries;

        protected GraphicComponent AttachedToGraphicComponent { get; private set; }

        public void AttachGeometry(SafetyGeometryBase geometry)
        {
            // A null geometry or one already attached is ignored. Otherwise the child records this
            // as its parent and this geometry redraws, which also redraws its children.
            if (!(geometry is null) &&
                attachedGeometries.Add(geometry))
            {
                geometry.AttachedToGeometry = this;
                DrawGraphic();
            }
        }

        public void DetachGeometry(SafetyGeometryBase geometry, bool drawGraphic = true)
        {
            if (!(geometry is null) &&
                attachedGeometries.Remove(geometry))
            {
                geometry.AttachedToGeometry = null;
                // Passing false lets Dispose detach all children without queuing a redraw on a
                // geometry being torn down.
                if (drawGraphic)
                {
                    DrawGraphic();
                }
            }
        }

        protected virtual void IsEditableChanged() { }

        protected virtual void MechanismChanged() { }

        protected virtual void AttachedToGraphicComponentChanged() { }

        protected virtual void AfterDraw() { }

        public virtual void Dispose()
        {
            try
            {
                editableGeometries.Remove(this);
                editableGeometries.Remove(this);

                LabelsEnabledChanged -= SafetyGeometryBase_LabelsEnabledChanged;
                this.TemporaryGraphicsGenerator.GraphicWindowOpened -= TemporaryGraphicsGenerator_GraphicWindowOpened;
                this.TemporaryGraphicsGenerator.GraphicWindowClosed -= TemporaryGraphicsGenerator_GraphicWindowClosed;
                SafeMoveSelection.SelectionChanged -= Selection_SelectionChanged;
                ABB.Robotics.RobotStudio.ProjectObject.ProjectObjectChanged -= RsTask_ProjectObjectChanged;
                viewModel.GeometryVisibilityChanged -= viewModel_GeometryVisibilityChanged;
                viewModel.LabelVisibilityChanged -= viewModel_LabelVisibilityChanged;

                DeleteLabelGraphic();
                DeleteTemporaryGraphics();

                // Iterates over a copy because DetachGeometry removes from the set.
                foreach (var geometry in attachedGeometries.ToList())
                {
                    DetachGeometry(geometry, false);
                }
            }
            finally
            {
                // Set in finally so queued redraws and event handlers see the instance as disposed
                // even if cleanup throws.
                disposed = true;
            }

            attachedGeometries.Clear();
            attachedGeometries = null;

            // Detaching from the parent redraws the parent, so its label no longer lists this
            // geometry.
            if (!(attachedToGeometry is null))
            {
                attachedToGeometry.DetachGeometry(this);
            }
        }

        private void viewModel_LabelVisibilityChanged(object sender, EventArgs e)
        {
            IsLabelVisible = viewModel.IsLabelVisible;
        }

        private void viewModel_GeometryVisibilityChanged(object sender, EventArgs e)
        {
            IsGeometryVisible = viewModel.IsGeometryVisible;
        }

        private void Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (disposed)
            {
                return;
            }

            // Only a selection change involving this geometry's own view model redraws it.
            if (e.PreviousSelectedObject == viewModel ||
                e.NewSelectedObject == viewModel)
            {
                DrawGraphic();
            }
        }

        private void TemporaryGraphicsGenerator_GraphicWindowClosed(object sender, EventArgs e)
        {
            DeleteTemporaryGraphics();
        }

        private void TemporaryGraphicsGenerator_GraphicWindowOpened(object sender, EventArgs e)
        {
            DrawGraphic();
        }

        private void RsTask_ProjectObjectChanged(object sender, ABB.Robotics.RobotStudio.ProjectObjectChangedEventArgs e)
        {
            // Redraws only when the modified project object is the task of this geometry's
            // mechanism.
            if (disposed ||
                e.ChangeType != ABB.Robotics.RobotStudio.ProjectObjectChangeType.Modified ||
                !HasMechanism ||
                Mechanism.Task != e.ChangedObject)
            {
                return;
            }

            DrawGraphic();
        }

        protected void CreateLabelGraphic()
        {
            // Recreates the label only when a graphic control is active and Label is non-empty.
            // Child labels follow a separator line: Label "Zone" with one child labelled "Tool"
            // gives the lines Zone, --- and Tool.
            DeleteLabelGraphic();
            if (GraphicControl.ActiveGraphicControl != null &&
                !string.IsNullOrEmpty(Label))
            {
                StringBuilder labelBuilder = new StringBuilder();

                labelBuilder.AppendLine(Label);

                if (attachedGeometries.Any())
                {
                    labelBuilder.AppendLine("---");

                    foreach (SafetyGeometryBase geometry in attachedGeometries)
                    {
                        labelBuilder.AppendLine(geometry.Label);

                    }
                }

                LabelGraphic = TemporaryGraphicsGenerator.DrawText(LabelPosition, labelBuilder.ToString());
                // The graphic is created even when the label is hidden, only with Visible set to
                // false.
                LabelGraphic.Visible = IsLabelVisible;
            }
        }

        protected void DeleteLabelGraphic()
        {
            if (!(LabelGraphic is null))
            {
                LabelGraphic.Delete();
            }

            LabelGraphic = null;
        }

        protected void DrawGraphic()
        {
            if (disposed)
            {
                throw new InvalidOperationException();
            }

            // Coalesces requests: the first caller sets the flag to 1 and queues the redraw, and
            // later callers see 1 and return until the queued action resets it. Several changes in
            // a row therefore cause one redraw.
            if (Interlocked.Exchange(ref isRedrawPending, 1) == 0)
            {
                Application.Current.Dispatcher.RunActionInMainThread(() =>
                {
                    // The geometry may be disposed between queuing and running.
                    if (disposed)
                    {
                        return;
                    }

                    // Old graphics are removed in every case, so a geometry that became hidden or
                    // lost its mechanism ends with nothing drawn.
                    DeleteTemporaryGraphics();
                    DeleteLabelGraphic();

                    if (IsGeometryVisible &&
                        HasMechanism)
                    {
                        // The label is created before the temporary graphics so AttachToJoint can
                        // position and attach it together with them.
                        CreateLabelGraphic();
                        CreateTemporaryGraphics();
                        AttachToJoint();
                    }

                    // The flag is cleared before children are redrawn, so a request raised from
                    // here on queues a fresh redraw instead of being dropped.
                    Interlocked.Exchange(ref isRedrawPending, 0);

                    foreach (SafetyGeometryBase geometry in attachedGeometries)
                    {
                        geometry.DrawGraphic();
                    }

                    if (IsGeometryVisible &&
                        HasMechanism)
                    {
                        AfterDraw();
                    }

                }, true, false);
            }
        }

        protected Matrix4 GetInverseTaskMatrix()
        {
            // Returns identity when no mechanism is found; otherwise returns the task frame
            // inverted as a rigid transform.
            if (!HasMechanism)
            {
                return Matrix4.Identity;
            }

            Matrix4 matrix = Mechanism.Task.Frame;
            matrix.InvertRigid();
            matrix.CleanRigid();

            return matrix;
        }

        private void AttachToJoint()
        {
            // None leaves the graphics where they were drawn. Flange takes precedence over base,
            // and otherwise a joint link is used.
            if (AttachedToJoint == JointAttachmentInfo.None)
            {
                return;
            }

            if (AttachedToJoint.AttachToFlange)
            {
                AttachToFlange(TemporaryGraphics);
                return;
            }

            if (AttachedToJoint.AttachToBase)
            {
                AttachToBase(TemporaryGraphics);
                return;
            }

            AttachToJoint(TemporaryGraphics, AttachedToJoint.JointId);
        }

        private void AttachToFlange(IEnumerable<TemporaryGraphic> graphics)
        {
            var flanges = Mechanism.GetFlanges();
            // Without a flange the graphics stay unattached; with several flanges only the first
            // is used.
            if (flanges is null || flanges.Length == 0)
            {
                return;
            }

            var flange = flanges.FirstOrDefault();
            AttachToGraphic(graphics, flange.Link);
        }

        private void AttachToBase(IEnumerable<TemporaryGraphic> graphics)
        {
            GraphicComponent graphicComponent;
            // The base is the parent link of joint 0; if that lookup fails, nothing is attached.
            if (!Mechanism.GetParentLink(0, out graphicComponent))
            {
                return;
            }

            AttachToGraphic(graphics, graphicComponent);
        }

        private void AttachToJoint(IEnumerable<TemporaryGraphic> graphics, int jointId)
        {
            GraphicComponent graphicComponent;
            // The link is chosen by the attachment info's LinkMechanismJointId.
            if (!Mechanism.GetParentLink(AttachedToJoint.LinkMechanismJointId, out graphicComponent))
            {
                return;
            }

            AttachToGraphic(graphics, graphicComponent);
        }

        private void AttachToGraphic(IEnumerable<TemporaryGraphic> graphics, GraphicComponent attachToGraphic)
        {
            // Offset from the attachment info, expressed in the link's coordinates.
            var graphicOffset = AttachedToJoint.GetOffsetMatrixInLinkCoords(mechanism);

            foreach (TemporaryGraphic graphic in graphics.Where(g => !(g is null)))
            {
                // Premultiplying places the offset in front of each graphic's own transform, so
                // the graphic is positioned relative to the link it is attached to.
                graphic.Matrix = graphicOffset * graphic.Matrix;
                graphic.Attach(attachToGraphic);
            }

            if (!(LabelGraphic is null))
            {
                // The label keeps the offset's rotation, but its translation becomes LabelPosition
                // mapped through the full offset, placing the text at that point in link
                // coordinates.
                var labelOffset = graphicOffset;
                labelOffset.Translation = labelOffset.MultiplyPoint(LabelPosition);
                LabelGraphic.Matrix = labelOffset;
                LabelGraphic.Attach(attachToGraphic);
            }

            // Recorded after attaching so AttachedToGraphicComponentChanged sees the new
            // component.
            AttachedToGraphicComponent = attachToGraphic;
            AttachedToGraphicComponentChanged();
        }

        private void SafetyGeometryBase_LabelsEnabledChanged(object sender, EventArgs e)
        {
            DrawGraphic();
        }
    }
}
