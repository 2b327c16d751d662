/*
 * Linear drag handle that translates a whole zone along a given direction. It is built on the
 * freehand linear editing base rather than the zone base, so it subscribes to vertex and list
 * changes itself. Each move step translates the zone while its local matrix updates are suspended,
 * and EndEdit refreshes the matrix once the drag is over. The handle is drawn at the zone's 3D
 * centre mapped into world space and oriented by the current reference coordinate system. It is
 * repositioned on height, vertex list or vertex changes.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.GraphicGenerators;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Math;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.Events;
using SafeMove2AddIn.GUI.Extensions;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneMoveNode : FreehandLinearEditNodeBase<ZoneViewModel>
    {
        public override string UndoName { get { return TranslatableStrings.Instance.UNDO_ZoneMove; } }

        /// <summary>
        /// World transform of the task frame, or identity when the mechanical unit group has none,
        /// in which case positions pass through unchanged.
        /// </summary>
        private Matrix4 LocalMatrixInWorldCoords
        {
            get
            {
                if (ViewModel.MechanicalUnitGroup.TaskFrameRefCoordSys == null)
                {
                    return Matrix4.Identity;
                }
                return ViewModel.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix;
            }
        }

        public ZoneMoveNode(ZoneViewModel viewModel, Color color, Color selectedColor, Vector3 direction)
            : base(viewModel, color, selectedColor, JointAttachmentInfo.None, direction)
        {
            ViewModel.Vertices.CollectionChanged += Points_CollectionChanged;
            ViewModel.VertexChanged += Zone_VertexChanged;
            DrawGraphic();
        }

        public override void Dispose()
        {
            base.Dispose();
            ViewModel.Vertices.CollectionChanged -= Points_CollectionChanged;
            ViewModel.VertexChanged -= Zone_VertexChanged;
        }

        public override void EndEdit()
        {
            base.EndEdit();
            // Recomputes the zone's local matrix once, after its updates were held back during the
            // drag.
            ViewModel.ZoneLocalMatrix.UpdateMatrix();
        }

        protected override void PerformMove(double diff, Vector3 directionInLocalCoords)
        {
            // The translation runs while matrix updates are suspended, so each mouse step does not
            // rebuild the local matrix; EndEdit does that once at the end.
            ViewModel.ZoneLocalMatrix.PerformActionWithMatrixUpdateSuspended(() =>
            {
                ViewModel.Translate(directionInLocalCoords * diff, UndoName);
            });
        }

        protected override Vector3 GetPosition()
        {
            return ViewModel.GetCenter3D();
        }

        /// <summary>
        /// Returns the zone's own local matrix, not LocalMatrixInWorldCoords, which is used only
        /// for placing the graphic.
        /// </summary>
        protected override Matrix4 GetLocalMatrixInWorldCoordinates()
        {
            return ViewModel.LocalMatrix.Matrix4;
        }

        protected override void PositionGraphic()
        {
            if (Graphic == null)
            {
                return;
            }

            // Rotation comes from the current reference coordinate system, or identity if none is
            // set; only the translation is taken from the zone centre.
            Matrix4 rotationMatrix = Matrix4.Identity;
            if (FreehandEditViewModel.CurrentRefCoordSys.Current != null)
            {
                rotationMatrix = FreehandEditViewModel.CurrentRefCoordSys.Current.GlobalMatrix;
            }

            Vector3 translationPosition = LocalMatrixInWorldCoords.MultiplyPoint(GetPosition());
            rotationMatrix.Translation = translationPosition;
            Graphic.Matrix = rotationMatrix;
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (e.PropertyName.Equals("Top") || e.PropertyName.Equals("Bottom"))
            {
                PositionGraphic();
            }
        }

        private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsDisposed)
            {
                PositionGraphic();
            }
        }

        private void Zone_VertexChanged(object sender, SetEventArgs<ZoneVertex> e)
        {
            if (!IsDisposed)
            {
                PositionGraphic();
            }
        }
    }
}
