/*
 * One undoable 2D vertex of a zone polygon. The Vector2D setter rejects NaN, records an undo step,
 * replaces the point, notifies X, Y and Vector2D, and raises ValuesChanged. SetValues goes through
 * that same setter. After an undo or redo, every property is re-notified and ValuesChanged is
 * raised again, so listeners react the same way as to a direct edit.
 */
using System;
using System.Collections.Specialized;
using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Vertex in polygon for a zone.
    /// </summary>
    internal class ZoneVertex : UndoableViewModelBase, IUndoableCollectionItem
    {
        /// <summary>
        /// Marked Undoable so that Backup includes the coordinates in the undo step.
        /// </summary>
        [Undoable]
        private Vector2D vertex;

        #region External properties

        public double X
        {
            get
            {
                return vertex.X;
            }
        }

        public double Y
        {
            get
            {
                return vertex.Y;
            }
        }

        public Vector2D Vector2D
        {
            get
            {
                return vertex;
            }
            set
            {
                // Only NaN is rejected; infinities pass this check.
                if (double.IsNaN(value.X) || double.IsNaN(value.Y))
                {
                    throw new ArgumentException("Parameters can not be NaN");
                }
                // The backup is taken before assignment, so the undo step holds the previous
                // point.
                this.Backup(TranslatableStrings.Instance.UNDO_Edit_ZoneVertex);
                this.vertex = value;
                this.RaisePropertyChanged("X");
                this.RaisePropertyChanged("Y");
                this.RaisePropertyChanged("Vector2D");

                RaiseValueChanged();
            }
        }
        #endregion

        private ZoneViewModel zone;
        public ZoneViewModel Zone
        {
            get
            {
                return zone;
            }
        }

        private int vertexNumber;
        public int VertexNumber
        {
            get
            {
                return this.vertexNumber;
            }
            // Unlike Vector2D, this setter takes no undo backup, yet it still raises
            // ValuesChanged.
            set
            {
                this.vertexNumber = value;
                this.RaisePropertyChanged("VertexNumber");
                RaiseValueChanged();
            }
        }


        public INotifyCollectionChanged ContainingCollection
        {
            get;
            set;
        }

        public ZoneVertex(ZoneViewModel zone)
            : this(zone, new Vector2D())
        {
        }

        public event EventHandler ValuesChanged = delegate { };
        /// <summary>
        /// The zone is passed to the base as the undo parent, so suspending undo on the zone also
        /// suspends it for this vertex.
        /// </summary>
        public ZoneVertex(ZoneViewModel zone, Vector2D vertex)
            : base(zone)
        {
            this.vertex = vertex;
            this.zone = zone;
        }

        /// <summary>
        /// Goes through the Vector2D setter, so the NaN check, the undo step and all notifications
        /// apply.
        /// </summary>
        public void SetValues(double x, double y)
        {
            this.Vector2D = new Vector2D(x, y);
        }

        protected void RaiseValueChanged()
        {
            this.ValuesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// ValuesChanged is raised after the property notifications, so listeners read the restored
        /// coordinates.
        /// </summary>
        public override void OnUndoRedo()
        {
            base.OnUndoRedo();
            RaiseValueChanged();
        }
    }
}
