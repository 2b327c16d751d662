/*
 * Models a zone as a 2D polygon of vertices extruded between a bottom and a top height, and keeps
 * a validated polygon, a validity flag and an error text in step with every vertex edit. Vertex
 * changes arrive through collection and per-vertex events, and each one rebuilds the polygon
 * unless a batch update is running. Batch operations instead call UpdatePolygon and raise
 * VertexChanged once at the end, and the public edits run inside undo actions. Static context-menu
 * handlers open translate, vertex-reduction and expand/contract actions for the selected zone. A
 * nested matrix view model follows VertexChanged to keep its translation at the zone's center.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using ABB.Robotics.RobotStudio.Environment;

using ABB.Robotics.Math;

using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Events;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;

using RobotStudio.API.Core;

using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Actions;

using ABB.Robotics.RobotStudio;
using SafeMove2AddIn.GUI.ViewModels.Math;

using SafeMoveCommon.GUI;
using SafeMove2AddIn.GUI;
using SafeMove2AddIn.GUI.ViewModels;

using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal abstract class ZoneViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode, ISafeFunctionSetItem, IUndoableCollectionItem, IFreehandEditable, IHasLocalMatrix
    {
        /// <summary>
        /// Refreshes the reduce-vertices and expand/contract buttons; when no zone is found from
        /// the selection, e.Enabled is not set at all.
        /// </summary>
        static void isValidZone_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            var zone = TreeNodeHelper.GetParentOfType<ZoneViewModel>(SafeMoveSelection.SelectedObject);
            if (zone == null)
                return;

            e.Enabled = zone.IsValidZone && zone.Polygon != null;
        }

        #region Commands on context menu
        /// <summary>
        /// Adds cut, copy, paste and delete, a separator, then translate, reduce-vertices and
        /// expand/contract buttons; only the last two are wired to the validity check, which
        /// enables them for a valid zone with a polygon.
        /// </summary>
        protected static void BuildContextMenu(CommandBarContextPopup contextPopup)
        {
            ContextMenuCreator.CreateCutCopyPasteButtons(contextPopup);
            ContextMenuCreator.CreateDeleteButton(contextPopup);
            contextPopup.Controls.Add(new CommandBarSeparator());

            var translateZoneButton = new CommandBarButton("btnZoneTranslate", TranslatableStrings.Instance.CONTEXT_ZONE_Translate)
            {
                DefaultEnabled = false,
                Image = ImageHelper.LoadImage("Position_16.png"),
                LargeImage = ImageHelper.LoadImage("Position_32.png")
            };
            translateZoneButton.ExecuteCommand += btnZoneTranslate_ExecuteCommand;

            contextPopup.Controls.Add(translateZoneButton);

            var reduceVerticesButton = new CommandBarButton("btnZoneReduceVertices", TranslatableStrings.Instance.CONTEXT_ZONE_ReduceVertices)
            {
                DefaultEnabled = false,
                Image = ImageHelper.LoadImage("ReducedNumberofVertices_16.png"),
                LargeImage = ImageHelper.LoadImage("ReducedNumberofVertices_32.png")
            };
            reduceVerticesButton.ExecuteCommand += btnZoneReduceVertices_ExecuteCommand;
            reduceVerticesButton.UpdateCommandUI += isValidZone_UpdateCommandUI;

            contextPopup.Controls.Add(reduceVerticesButton);

            var expandContractButton = new CommandBarButton("btnZoneExpandContract", TranslatableStrings.Instance.CONTEXT_ZONE_ExpandContract)
            {
                DefaultEnabled = false,
                Image = ImageHelper.LoadImage("ExpandContract_16.png"),
                LargeImage = ImageHelper.LoadImage("ExpandContract_32.png")
            };
            expandContractButton.ExecuteCommand += btnZoneExpandContract_ExecuteCommand;
            expandContractButton.UpdateCommandUI += isValidZone_UpdateCommandUI;

            contextPopup.Controls.Add(expandContractButton);
        }

        /// <summary>
        /// Each of these handlers resolves the zone from the current selection through
        /// TreeNodeHelper and hands a new action view model to the shared action tool window;
        /// nothing happens when no zone is found.
        /// </summary>
        private static void btnZoneExpandContract_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var zone = TreeNodeHelper.GetParentOfType<ZoneViewModel>(SafeMoveSelection.SelectedObject);
            if (zone == null)
                return;

            SafeMoveActionToolWindowDataContext.Instance.CurrentActionViewModel = new ZoneExpandContractActionViewModel(zone);
        }

        private static void btnZoneReduceVertices_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var zone = TreeNodeHelper.GetParentOfType<ZoneViewModel>(SafeMoveSelection.SelectedObject);
            if (zone == null)
                return;

            SafeMoveActionToolWindowDataContext.Instance.CurrentActionViewModel = new ZoneVertexReductionActionViewModel(zone);
        }

        private static void btnZoneTranslate_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var zone = TreeNodeHelper.GetParentOfType<ZoneViewModel>(SafeMoveSelection.SelectedObject);
            if (zone == null)
                return;

            SafeMoveActionToolWindowDataContext.Instance.CurrentActionViewModel = new ZoneTranslateActionViewModel(zone);
        }
        #endregion

        [Undoable]
        double top;
        [Undoable]
        double bottom;

        int id;

        readonly IZoneValidator zoneValidator;

        /// <summary>
        /// Set by PerformBatchUpdate; while it is true, the collection and per-vertex handlers skip
        /// UpdatePolygon, so a bulk edit recomputes the polygon once instead of once per vertex.
        /// </summary>
        bool performingBatchUpdate;

        bool isValidZone;

        string zoneConfigurationError;

        public ZoneVertexList Vertices
        {
            get;
            private set;
        }

        public Command<ZoneVertex> DeleteVertexCommand
        {
            get;
            private set;
        }

        public Command<ZoneVertex> InsertVertexAfterCommand
        {
            get;
            private set;
        }

        public int Id
        {
            get { return id; }
            set
            {
                // ChangeId receives the old and new id before the field changes; UpdateText runs
                // afterwards and reads the new id.
                ChangeId(id, value);

                id = value;
                UpdateText();
            }
        }

        public double Top
        {
            get { return top; }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_Top);
                // Top is kept at least minHeight above Bottom: with Bottom 1.0, setting Top to 0.5
                // stores 1.1. Backup runs before the value changes.
                top = SafeMoveCommon.Utilities.LimitValue(Bottom + minHeight, double.MaxValue, value);
                OnPropertyChanged("Top");
                OnPropertyChanged("Height");

                if (!isUpdatingTopBottomVector)
                    OnPropertyChanged("TopBottomVector");
            }
        }

        public double Bottom
        {
            get { return bottom; }
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_Bottom);
                // Mirror of Top: Bottom is kept at most minHeight below Top, e.g. with Top 2.0,
                // setting Bottom to 3.0 stores 1.9.
                bottom = SafeMoveCommon.Utilities.LimitValue(double.MinValue, Top - minHeight, value);
                OnPropertyChanged("Bottom");
                OnPropertyChanged("Height");

                if (!isUpdatingTopBottomVector)
                    OnPropertyChanged("TopBottomVector");
            }
        }

        /// <summary>
        /// True while TopBottomVector assigns both heights, so Top and Bottom don't each raise a
        /// TopBottomVector change and the setter raises a single one at the end.
        /// </summary>
        bool isUpdatingTopBottomVector;

        const double minHeight = 0.1;

        public double Height
        {
            // Abs keeps Height non-negative whatever order the two values are in.
            get { return Math.Abs(Top - Bottom); }
        }

        /// <summary>
        /// Non-null only when the vertices form a simple polygon that the validator accepts; Expand
        /// and the context menu test it together with IsValidZone.
        /// </summary>
        public SimplePolygon2D Polygon
        {
            get;
            private set;
        }

        public bool IsValidZone
        {
            get { return isValidZone; }
            private set
            {
                isValidZone = value;
                OnPropertyChanged("IsValidZone");
            }
        }

        public string ZoneConfigurationError
        {
            get { return zoneConfigurationError; }
            private set
            {
                // Holds the validator's message or the not-a-simple-polygon text; the setter also
                // calls UpdateImage so derived classes can reflect the error.
                zoneConfigurationError = value;
                OnPropertyChanged("ZoneConfigurationError");
                UpdateImage();
            }
        }

        public IZoneValidator ZoneValidator
        {
            get { return zoneValidator; }
        }

        [Browsable(false)]
        public Vector2D TopBottomVector
        {
            get
            {
                return new Vector2D(Top, Bottom);
            }
            set
            {
                try
                {
                    isUpdatingTopBottomVector = true;
                    // The bottom field is written first so that Top's clamp uses the new bottom.
                    // Example: top 5, bottom 4, new vector (2, 1); without this line Top would
                    // clamp to 4.1, but with it Top becomes 2, and then the Bottom setter stores 1
                    // and records its backup. X is top and Y is bottom.
                    bottom = value.Y;
                    Top = value.X;
                    Bottom = value.Y;

                    OnPropertyChanged("TopBottomVector");
                }
                finally
                {
                    isUpdatingTopBottomVector = false;
                }
            }
        }

        public System.Collections.Specialized.INotifyCollectionChanged ContainingCollection
        {
            get;
            set;
        }

        readonly ZoneLocalMatrixViewModel localMatrix;

        /// <summary>
        /// Returns a snapshot array of the vertex coordinates in list order.
        /// </summary>
        public Vector2D[] GetVector2DVertices()
        {
            return Vertices.Select(v => v.Vector2D).ToArray();
        }

        public MatrixViewModel LocalMatrix
        {
            get { return localMatrix; }
        }

        public ZoneLocalMatrixViewModel ZoneLocalMatrix
        {
            get { return localMatrix; }
        }

        public RefCoordSysEx FreehandMoveRefCoordSystems
        {
            get;
            private set;
        }

        public RefCoordSysEx FreehandRotateRefCoordSystems
        {
            get;
            private set;
        }

        public RefCoordSysEx FreehandResizeRefCoordSystems
        {
            get;
            private set;
        }

        protected ZoneViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup,
            int id, double top, double bottom, IEnumerable<Vector2D> points, IZoneValidator zoneValidator)
            : base(undoRedoParent, mechanicalUnitGroup)
        {
            this.id = id;
            // Max and Min put the heights in order if they were passed swapped; the fields are
            // written directly, so the setters' minHeight clamp does not apply here.
            this.top = Math.Max(top, bottom);
            this.bottom = Math.Min(top, bottom);

            this.zoneValidator = zoneValidator;

            // The list receives the controller's maximum vertex count. The handlers are attached
            // before SetVertices so that vertices added by it get ValuesChanged listeners.
            Vertices = new ZoneVertexList(this, mechanicalUnitGroup.Controller.MaximumVerticesInZones);
            Vertices.Added += Vertices_Added;
            Vertices.CollectionChanged += Vertices_CollectionChanged;

            // The initial vertices are loaded inside SuspendUndoRedoGuard.
            using (new SuspendUndoRedoGuard(this))
            {
                SetVertices(points);
            }

            Tag = this;
            Text = id.ToString();

            UpdateImage();

            DeleteVertexCommand = new Command<ZoneVertex>(DeleteVertex, CanDeleteVertex);
            InsertVertexAfterCommand = new Command<ZoneVertex>(InsertVertexAfter, (v) => CanInsertVertex());

            FreehandMoveRefCoordSystems = new ToolRefCoordSysEx();
            FreehandResizeRefCoordSystems = new LocalOnlyRefCoordSysEx();
            FreehandRotateRefCoordSystems = new LocalOnlyRefCoordSysEx();

            // Created last because its constructor subscribes to VertexChanged and calls
            // GetCenter3D at once, which needs the vertices and polygon already set.
            localMatrix = new ZoneLocalMatrixViewModel(this);
        }

        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check, including
        /// during construction before the local matrix subscribes.
        /// </summary>
        public event EventHandler<SetEventArgs<ZoneVertex>> VertexChanged = delegate { };

        public void SetVertices(IEnumerable<Vector2D> points, string undoName)
        {
            UndoRedoHelper.PerformActionWithUndo(undoName, () =>
            {
                SetVertices(points);
                return;
            });
        }

        /// <summary>
        /// Replaces selected vertices in one undo step. Indices and new vertices are paired by
        /// position, must have equal length, and each index must lie in [0, Count). Listeners
        /// receive only the changed vertices.
        /// </summary>
        public void SetVertices(IEnumerable<int> indices, IEnumerable<Vector2D> newVertices, string undoName)
        {
            UndoRedoHelper.PerformActionWithUndo(undoName, () =>
            {
                var indicesArray = indices.ToArray();
                var newVerticesArray = newVertices.ToArray();

                if (indicesArray.Length != newVerticesArray.Length)
                    throw new ArgumentException("The indices and new vertices lists must contain the same number of items");

                if (indices.Any(i => i < 0 || i >= Vertices.Count))
                    throw new ArgumentException("Indices out of range, the indices must be in the range [0, NumVerticesInZone)");

                var updatedVertices = new List<ZoneVertex>();
                PerformBatchUpdate(() =>
                {
                    for (int counter = 0; counter < indicesArray.Length; counter++)
                    {
                        // Inside the batch the vertex setters don't each rebuild the polygon;
                        // UpdatePolygon runs once below.
                        Vertices[indicesArray[counter]].Vector2D = newVerticesArray[counter];
                        updatedVertices.Add(Vertices[indicesArray[counter]]);
                    }
                });

                UpdatePolygon();

                VertexChanged(this, new SetEventArgs<ZoneVertex>(updatedVertices));
            });
        }

        public void Translate(Vector3 translation, string undoName)
        {
            UndoRedoHelper.PerformActionWithUndo(undoName, () =>
            {
                PerformBatchUpdate(() =>
                {
                    var translation2D = new Vector2D(translation.x, translation.y);
                    // Zero X and Y offsets skip the vertex loop entirely.
                    if (translation2D.X != 0 || translation2D.Y != 0)
                        foreach (var v in Vertices)
                        {
                            v.Vector2D += translation2D;
                        }
                    if (translation.z != 0)
                    {
                        // The order avoids the clamps: when moving up, Top goes first so Bottom's
                        // upper limit is already raised; when moving down, Bottom goes first.
                        // Example: top 2, bottom 1, z = +3 gives Top 5 then Bottom 4, whereas
                        // moving Bottom first would clamp it to 1.9.
                        if (translation.z > 0)
                        {
                            Top += translation.z;
                            Bottom += translation.z;
                        }
                        else
                        {
                            Bottom += translation.z;
                            Top += translation.z;
                        }
                    }
                });

                UpdatePolygon();

                VertexChanged(this, new SetEventArgs<ZoneVertex>(Vertices));
            });
        }

        public Vector2D GetCentroid()
        {
            // If the polygon is valid, return the polygon centroid
            if (Polygon != null)
                return Polygon.Centroid;

            // Otherwise return the arbitrary point location
            else if (Vertices.Any())
                return Vertices[0].Vector2D;

            // Unless there is no points
            else
                return new Vector2D();
        }

        public Vector3 GetCenter3D()
        {
            var centroid = GetCentroid();
            // Z is the midpoint of the height range: bottom 1 and top 3 give 2. X and Y come from
            // GetCentroid, so a zone without a valid polygon is centred on its first vertex.
            return new Vector3(centroid.X, centroid.Y, Bottom + Height / 2);
        }

        public bool Expand(double amount)
        {
            // Callers must check IsValidZone and Polygon first. The expanded polygon is validated
            // before anything changes; a valid result is applied as one undo step and returns
            // true, otherwise the zone is untouched and false is returned.
            if (!IsValidZone || Polygon == null)
                throw new InvalidOperationException("Cannot expand a invalid zone");

            var expandedPolygon = new SimplePolygon2D(Polygon.Expand(amount));

            string error;
            if (ZoneValidator.Validate(expandedPolygon, out error) == SafeMoveCommon.ValidationStatus.Valid)
            {
                SetVertices(expandedPolygon.Points, TranslatableStrings.Instance.UNDO_ZoneExpandContract);
                return true;
            }

            return false;
        }

        private void InsertVertexAfter(ZoneVertex v)
        {
            SafeMoveCommon.UndoRedo.UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_InsertVertex, () =>
            {
                var vindex = Vertices.IndexOf(v);
                // A vertex that is not in the list is ignored.
                if (vindex >= 0)
                {
                    // The modulo wraps to the first vertex, so inserting after the last vertex
                    // splits the closing edge.
                    var nextIndex = (vindex + 1) % Vertices.Count;
                    var next = Vertices[nextIndex];

                    var connectingLine = new Line2D(v.Vector2D, next.Vector2D);
                    var centerOfLine = connectingLine.Start + connectingLine.Direction * (connectingLine.Length / 2);
                    // The new vertex sits at the edge midpoint, pushed 0.001 along the edge's
                    // counter-clockwise normal: v (0,0) and next (2,0) give a point 0.001 away
                    // from (1,0) rather than on the edge.
                    var newPoint = centerOfLine + connectingLine.CounterClockwiseNormal * 1e-3;

                    Vertices.Insert(vindex + 1, new ZoneVertex(this, newPoint));
                }
            });
        }

        private bool CanInsertVertex()
        {
            // Insertion is offered only while the count is below the controller's vertex limit.
            return Vertices.Count < MechanicalUnitGroup.Controller.MaximumVerticesInZones;
        }

        private bool CanDeleteVertex(ZoneVertex v)
        {
            // At least 5 vertices are required, so a deletion leaves 4 or more.
            return Vertices.Count >= 5;
        }

        private void DeleteVertex(ZoneVertex v)
        {
            SafeMoveCommon.UndoRedo.UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_DeleteZoneVertex, () =>
            {
                Vertices.Remove(v);
            });
        }

        protected abstract void UpdateText();

        protected abstract void ChangeId(int id, int value);

        protected virtual void UpdateImage()
        {
        }

        private void SetVertices(IEnumerable<Vector2D> points)
        {
            // Reuses existing vertex objects in place, appends new ones when there are more
            // points, and trims surplus vertices from the end. Example: 6 vertices and 4 points;
            // indices 0 to 3 are overwritten, then RemoveAt(4) runs twice. The polygon and
            // VertexChanged are updated once, after the batch.
            PerformBatchUpdate(() =>
            {
                Vector2D[] v = points.ToArray();
                var currentVerticesCount = Vertices.Count;
                for (int n = 0; n < v.Length; n++)
                {
                    if (n >= currentVerticesCount)
                        Vertices.Add(new ZoneVertex(this, v[n]));
                    else
                        Vertices[n].Vector2D = v[n];
                }

                if (currentVerticesCount > v.Length)
                    for (int counter = 0; counter < currentVerticesCount - v.Length; counter++)
                        Vertices.RemoveAt(v.Length);
            });

            UpdatePolygon();

            VertexChanged(this, new SetEventArgs<ZoneVertex>(Vertices));
        }

        private void PerformBatchUpdate(Action action)
        {
            try
            {
                performingBatchUpdate = true;

                action();
            }
            finally
            {
                performingBatchUpdate = false;
            }
        }

        void Vertices_Added(object sender, ListEventArgs<ZoneVertex> e)
        {
            // Added attaches ValuesChanged listeners to every vertex entering the list, including
            // those added during batch updates.
            AddVertexListeners(e.Items);
        }

        void Vertices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (performingBatchUpdate == false)
            {
                UpdatePolygon();
                // Delete availability depends on the vertex count, so the command is refreshed
                // after each add or remove outside a batch.
                DeleteVertexCommand.Update(null);
            }
        }

        void VertexValuesChanged(object sender, EventArgs e)
        {
            if (performingBatchUpdate == false)
            {
                UpdatePolygon();
                // A single vertex edit notifies listeners with just that vertex.
                VertexChanged(this, new SetEventArgs<ZoneVertex>((ZoneVertex)sender));
            }
        }

        private void UpdatePolygon()
        {
            // A non-simple outline gets the fixed error text. A simple one is validated and kept
            // only when Valid, and the validator's error string is stored in both outcomes.
            var vertices = Vertices.Select(p => p.Vector2D).ToList();

            if (SimplePolygon2D.IsSimplePolygon(vertices))
            {
                // Update the local polygon
                var poly = new SimplePolygon2D(vertices);

                // Validate polygon
                string error;
                var status = ZoneValidator.Validate(poly, out error);
                // The assignment inside the condition both stores IsValidZone and decides whether
                // the polygon is kept.
                if (IsValidZone = status == SafeMoveCommon.ValidationStatus.Valid)
                    Polygon = poly;
                else
                    Polygon = null;

                ZoneConfigurationError = error;
            }
            else
            {
                Polygon = null;
                IsValidZone = false;
                ZoneConfigurationError = TranslatableStrings.Instance.ERROR_InvalidZone_NotASimplePolygon;
            }
        }

        private void AddVertexListeners(IEnumerable<ZoneVertex> vertices)
        {
            foreach (var v in vertices)
            {
                v.ValuesChanged += VertexValuesChanged;
            }
        }

        /// <summary>
        /// Keeps a matrix positioned at the zone's 3D center in world coordinates: GetCenter3D is
        /// mapped through the task frame's global matrix. It is refreshed on every VertexChanged
        /// and once at construction.
        /// </summary>
        internal class ZoneLocalMatrixViewModel : RefCoordSysMatrixViewModel
        {
            private ZoneViewModel zone;

            public ZoneLocalMatrixViewModel(ZoneViewModel zone) : base(zone.MechanicalUnitGroup.TaskFrameRefCoordSys)
            {
                this.zone = zone;
                this.zone.VertexChanged += zone_VertexChanged;
                zone_VertexChanged(null, null);
            }

            private void zone_VertexChanged(object sender, SetEventArgs<ZoneVertex> e)
            {
                UpdateMatrix();
            }

            protected override void refCoordSysItem_GlobalMatrixChanged(object sender, EventArgs e)
            {
                // When the reference frame moves, its orientation is kept and only the translation
                // is replaced with the mapped zone center.
                var matrix = refCoordSysItem.GlobalMatrix;
                matrix.Translation = zone.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix.MultiplyPoint(zone.GetCenter3D());
                Matrix4 = matrix;
            }

            /// <summary>
            /// Used to suppress local matrix updating when the zone changes to more
            /// efficiently update it
            /// </summary>
            bool suspendMatrixUpdate;
            /// <summary>
            /// While the action runs, UpdateMatrix does nothing, and the matrix is not refreshed
            /// when the action ends.
            /// </summary>
            public void PerformActionWithMatrixUpdateSuspended(Action action)
            {
                try
                {
                    suspendMatrixUpdate = true;

                    action();
                }
                finally
                {
                    suspendMatrixUpdate = false;
                }
            }

            public void UpdateMatrix()
            {
                if (suspendMatrixUpdate == false)
                {
                    var zoneCenter = zone.MechanicalUnitGroup.TaskFrameRefCoordSys.GlobalMatrix.MultiplyPoint(zone.GetCenter3D());

                    this.Translation.Vector3 = zoneCenter;
                }
            }
        }
    }
}
