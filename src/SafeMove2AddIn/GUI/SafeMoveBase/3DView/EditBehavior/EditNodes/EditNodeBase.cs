/*
 * Base for pickable handles in the 3D view that edit a geometry view model. Each node owns one
 * temporary graphic, a normal and a selected color, and an optional text label. The constructor
 * subscribes the abstract ViewModel_PropertyChanged to the view model and Dispose removes it, so a
 * node keeps reacting to view model changes until it is disposed. Selection swaps the graphic
 * color and shows or hides the label. An edit behavior calls BeginEdit, PerformResize and EndEdit
 * around a drag. Static helpers convert points between world coordinates and the task frame of the
 * mechanism.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.Math;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    /// <summary>
    /// TViewModel is limited to MechanicalUnitGroupPartGeometryWpfTreeNode because the base
    /// constructor reads its MechanicalUnitGroup and AssociatedMechanism.
    /// </summary>
    abstract class EditNodeBase<TViewModel> : SafetyGeometryBase where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        private TViewModel viewModel;

        protected Color OriginalColor { get; private set; }
        protected Color SelectedColor { get; private set; }
        public TViewModel ViewModel { get { return viewModel; } }
        /// <summary>
        /// The one handle shape, which subclasses assign in CreateTemporaryGraphics;
        /// TemporaryGraphics reports it and ContainsGraphic matches against it when a graphic is
        /// picked.
        /// </summary>
        protected TemporaryGraphic Graphic { get; set; }

        /// <summary>
        /// Becomes true at the start of Dispose, before the view model handler is removed and base
        /// disposal runs.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        public abstract bool CanBeRemoved { get; }
        public abstract string UndoName { get; }
        public abstract string RemoveUndoRedoName { get; }

        public EditNodeBase(TViewModel viewModel, System.Drawing.Color color, System.Drawing.Color selectedColor, JointAttachmentInfo attachedToJoint) :
            base(viewModel.MechanicalUnitGroup, viewModel.AssociatedMechanism, viewModel, attachedToJoint)
        {
            OriginalColor = color;
            SelectedColor = selectedColor;
            this.viewModel = viewModel;
            // This subscription lasts until Dispose, which removes the same handler.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }
        public abstract void PerformResize(System.Drawing.Point lastMousePos, AxisToMove axisToMove);
        public abstract bool Remove();
        public override void Dispose()
        {
            IsDisposed = true;
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.Dispose();
        }

        public virtual void Selected()
        {
            // Either graphic may be absent, for example after its delete method cleared it, so
            // each is checked before use.
            if (Graphic != null) Graphic.Color = SelectedColor;
            if (LabelGraphic != null) LabelGraphic.Visible = true;
        }

        public virtual void Deselected()
        {
            if (Graphic != null) Graphic.Color = OriginalColor;
            if (LabelGraphic != null) LabelGraphic.Visible = false;
        }

        public virtual void BeginEdit() { }
        public virtual void EndEdit() { }

        protected abstract void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e);

        /// <summary>
        /// Replaces any earlier label, because the old one is deleted before the new text is drawn.
        /// With error set, the text is drawn at size 18 in NCSColors.SafetyRed on white; otherwise
        /// the generator defaults apply. Both steps run through the dispatcher's
        /// RunActionInMainThread.
        /// </summary>
        protected void DrawLabel(Vector3 start, string text, bool error = false)
        {
            Application.Current.Dispatcher.RunActionInMainThread(new Action(() =>
            {
                DeleteLabelGraphics();

                if (error)
                    LabelGraphic = TemporaryGraphicsGenerator.DrawText(start, text, 18, NCSColors.SafetyRed, NCSColors.White);
                else
                    LabelGraphic = TemporaryGraphicsGenerator.DrawText(start, text);
            }),true);
        }

        /// <summary>
        /// The 2D point plus z is read as a point in the task frame of the mechanism and mapped to
        /// world by that frame matrix. Example: with a frame shifted by (1, 0, 0) and no rotation,
        /// v = (0.2, 0.3) and z = 0.5 give (1.2, 0.3, 0.5).
        /// </summary>
        public static Vector3 TaskFramePointToWorld(Mechanism robotMechanism, Vector2D v, double z)
        {
            if (robotMechanism == null)
            {
                throw new ArgumentNullException("robotMechanism");
            }

            Matrix4 taskFrame = robotMechanism.Task.Frame;

            Vector3 vWorld = taskFrame.MultiplyPoint(new Vector3(v.X, v.Y, z));
            return vWorld;
        }

        /// <summary>
        /// Transform a point from world to taskframe
        /// </summary>
        public static Vector3 WorldPointToTaskFrame(Mechanism robotMechanism, Vector3 p)
        {
            // InvertRigid inverts the frame on the assumption that it holds only rotation and
            // translation, and CleanRigid then tidies the result before it maps the world point.
            Matrix4 taskFrameInverse = robotMechanism.Task.Frame;
            taskFrameInverse.InvertRigid();
            taskFrameInverse.CleanRigid();

            return taskFrameInverse.MultiplyPoint(p);
        }

        /// <summary>
        /// The instance overloads use the node's own Mechanism.
        /// </summary>
        protected Vector3 TaskFramePointToWorld(Vector2D v, double z)
        {
            return TaskFramePointToWorld(Mechanism, v, z);
        }

        protected Vector3 WorldPointToTaskFrame(Vector3 p)
        {
            return WorldPointToTaskFrame(Mechanism, p);
        }

        /// <summary>
        /// Clearing the reference after Delete lets Selected, Deselected and DrawLabel skip a label
        /// that no longer exists.
        /// </summary>
        protected void DeleteLabelGraphics()
        {
            if (LabelGraphic != null)
            {
                Application.Current.Dispatcher.RunActionInMainThread(new Action(() =>
                {
                    LabelGraphic.Delete();
                    LabelGraphic = null;
                }),true);
            }
        }

        /// <summary>
        /// Always a one-element array holding Graphic, which may be null.
        /// </summary>
        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get { return new TemporaryGraphic[] { Graphic }; }
        }

        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            return Graphic == graphic;
        }

        /// <summary>
        /// Nulling Graphic after Delete lets the selection methods and the subclass positioning
        /// code skip a graphic that is gone.
        /// </summary>
        protected override void DeleteTemporaryGraphics()
        {
            if (Graphic != null)
            {
                Graphic.Delete();
                Graphic = null;
            }
        }

        /// <summary>
        /// Subclasses call this after building Graphic to make it pickable; if no graphic was
        /// built, it does nothing.
        /// </summary>
        protected override void CreateTemporaryGraphics()
        {
            if (Graphic != null) { Graphic.Pickable = true; }
        }
    }
}
