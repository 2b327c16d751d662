/*
 * Represents a SafeMove 1.1 tool: the base tool data plus up to eight extra monitoring points,
 * held as undoable point view models. Points come from a stored Flange_Super_Pose, from the RAPID
 * importer or from the add command. Every one of them goes through AddPoint, which enforces the
 * limit. Handlers on the AdditionalPoints list mirror each add and remove into the inherited
 * points collection and refresh whether the add command is enabled. GetDataModel writes the points
 * back in millimeters, and the tool's display text comes from a four-entry id table.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using ABB.Robotics.Math;
    using ValleTia.GUISupport;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.GUI;
    using SafeMoveCommon.UndoRedo;
    using SafeMoveConfigurations.Versions._1;
    using SafeMove2AddIn.GUI.Translation;

    /// <summary>
    /// Class for tool handling in SafeMove 1.1.
    /// </summary>
    internal class ToolViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.ToolViewModel
    {
        #region Construction

        /// <summary>
        /// Constructor for creating a new tool.
        /// </summary>
        public ToolViewModel(SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id)
            : base(mechanicalUnitGroup, id, Quaternion.Identity, new Vector3())
        {
            // A new tool starts with no additional points. Initialize still has to run, because it
            // creates the commands and the point list.
            Initialize(mechanicalUnitGroup, new Vector3[0]);
        }

        /// <summary>
        /// Constructor for creating a tool from a data model.
        /// </summary>
        public ToolViewModel(SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, Flange_Super_Pose fsp)
            : this(mechanicalUnitGroup, int.Parse(fsp.ToolID), fsp)
        {
        }

        /// <summary>
        /// Constructor for creating a tool with the provided ID from a data module.
        /// </summary>
        public ToolViewModel(SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, Flange_Super_Pose fsp)
            : base(mechanicalUnitGroup, id, ParseQuaternion(fsp), ParseVector3(fsp))
        {
            // Stored coordinates are in millimeters and become meters here. A null Pos array gives
            // a tool with no extra points, and points past the eighth are dropped by AddPoint.
            List<Vector3> internalPoints = new List<Vector3>();

            if (fsp.Pos != null)
            {
                internalPoints.AddRange(fsp.Pos.Select(p =>
                                                       new Vector3(
                                                                   UnitConverter.ConvertMilliMeterToMeter(p.Pos_X),
                                                                   UnitConverter.ConvertMilliMeterToMeter(p.Pos_Y),
                                                                   UnitConverter.ConvertMilliMeterToMeter(p.Pos_Z))));
            }

            Initialize(mechanicalUnitGroup, internalPoints);
        }

        #endregion

        #region Properties

        public UndoableNotificationList<PointGeometryViewModel> AdditionalPoints { get; private set; }

        public Command AddAdditionalPointCommand { get; private set; }

        public Command RemovePointCommand { get; private set; }

        public Command ImportPointsFromRAPIDCommand { get; private set; }

        #endregion


        /// <summary>
        /// Asks the RAPID importer for this tool's points. On success, it replaces all additional
        /// points in a single undo step; on failure, it shows the importer's message.
        /// </summary>
        public bool ImportPointsFromRAPID()
        {
            List<Vector3> newPoints;

            string message;
            if (SafeMoveRAPIDImporter.ImportTool(MechanicalUnitGroup, Id, out newPoints, out message))
            {
                UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_ImportToolPoints,
                                                     () =>
                                                         {
                                                             AdditionalPoints.Clear();

                                                             foreach (Vector3 p in newPoints)
                                                             {
                                                                 // The importer's values are treated as millimeters
                                                                 // and converted to meters. If 10 points are
                                                                 // imported, only the first 8 are kept, because
                                                                 // AddPoint skips the rest.
                                                                 AddPoint(new Vector3(
                                                                          UnitConverter.ConvertMilliMeterToMeter(p.x),
                                                                          UnitConverter.ConvertMilliMeterToMeter(p.y),
                                                                          UnitConverter.ConvertMilliMeterToMeter(p.z)));
                                                             }
                                                         }
                    );
            }
            else
            {
                MockableMessageBox.ShowError(message, TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK);
            }

            // The result depends only on the message: it is true when the importer leaves message
            // null or empty, whatever ImportTool returned.
            return string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Get all tool ids in the allowed range not already used. (will not include the tool's own id)
        /// </summary>
        public IEnumerable<int> AvailableIds
        {
            // With Offset 1 and Count 4 the candidates are 1 to 4. If tools 1 and 3 exist and this
            // tool is 3, the result is 2, 3, 4. The query is lazy, so it reflects the tool list at
            // the time it is enumerated.
            get
            {
                var currently_used = ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).Tools.Items.Select(tool => tool.Id);
                return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.ToolNumbering.Offset,
                                 MechanicalUnitGroup.NumberingSystem.ToolNumbering.Count)
                                 .Where(x => !currently_used.Contains(x) || x == this.Id);
            }
        }

        #region ToolViewModel Overrides

        internal override SafeMoveConfigurations.Versions._1.Flange_Super_Pose GetDataModel()
        {
            // Starts from the 1.0 data model and adds the points section plus the id as text.
            var dataModel = base.GetDataModel();

            var internalPoints = new Pos[AdditionalPoints.Count];

            for (int i = 0; i < internalPoints.Length; i++)
            {
                // Point ids here run from 1, so three points get 1, 2, 3. Coordinates are
                // converted back to millimeters.
                internalPoints[i] = new Pos()
                {
                    Pos_X = UnitConverter.ConvertMeterToMilliMeter(AdditionalPoints[i].Position.X),
                    Pos_Y = UnitConverter.ConvertMeterToMilliMeter(AdditionalPoints[i].Position.Y),
                    Pos_Z = UnitConverter.ConvertMeterToMilliMeter(AdditionalPoints[i].Position.Z),
                    PosID = i + 1
                };
            }

            dataModel.PosCount = AdditionalPoints.Count;
            // The count is flagged as set only for a non-empty list. With zero points the flag is
            // false and Pos is an empty array.
            dataModel.PosCountSpecified = AdditionalPoints.Count > 0;
            dataModel.Pos = internalPoints;
            dataModel.ToolID = Id.ToString();

            return dataModel;
        }

        #endregion

        #region Private Methods

        private void Initialize(SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, IEnumerable<Vector3> points)
        {
            // Adding is disabled once eight points exist. The remove command ignores a parameter
            // that is not a PointGeometryViewModel.
            AddAdditionalPointCommand = new Command(o => AddPoint(new Vector3()), o => CanAddPoint());
            RemovePointCommand = new Command(o => RemovePoint(o as PointGeometryViewModel));

            // Import from RAPID is executable only outside the Release feature level. In Release
            // the command still exists but can never execute, so the property is never null.
            if (AppConfiguration.FeatureLevel != FeatureLevel.Release)
            {
                ImportPointsFromRAPIDCommand = new Command(o => ImportPointsFromRAPID());
            }
            else
            {
                ImportPointsFromRAPIDCommand = new Command(o => { }, o => false);
            }

            AdditionalPoints = new UndoableNotificationList<PointGeometryViewModel>(this);

            AdditionalPoints.Added += (o, a) =>
                                      {
                                          // Mirrors new items into the inherited points
                                          // collection, then re-evaluates whether more points can
                                          // be added.
                                          this.points.AddRange(a.Items);
                                          AddAdditionalPointCommand.Update();
                                      };

            AdditionalPoints.Removed += (o, a) =>
                                        {
                                            foreach (var i in a.Items)
                                            {
                                                this.points.Remove(i);
                                            }

                                            AddAdditionalPointCommand.Update();
                                        };

            // Points are added only after the handlers are wired, so each one also reaches the
            // inherited points collection.
            foreach (var p in points)
            {
                AddPoint(p);
            }

            UpdateText();
        }

        protected override void UpdateText()
        {
            // Id indexes a four-entry table, so only ids 0 to 3 give a caption; for example, id 2
            // shows "10". Any other id throws IndexOutOfRangeException.
            Text = $"{TranslatableStrings.Instance.CAPTION_TreeNode_Tool} {idToStringTable[Id]}";
        }

        /// <summary>
        /// Asks the group's tool list to move this tool from its current Id to value.
        /// </summary>
        protected override void ChangeId(int i, int value)
        {
            ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).Tools.Items.ChangeId(this.Id, value);
        }

        private void RemovePoint(PointGeometryViewModel point)
        {
            if (point == null)
            {
                return;
            }

            // The removal is wrapped so it can be undone. The Removed handler then drops the point
            // from the inherited collection.
            UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_DeleteToolPoint,
                                                 () => AdditionalPoints.Remove(point));
        }

        private bool CanAddPoint()
        {
            // SafeMove 1.0 does not support more than 8 monitoring points.
            return AdditionalPoints.Count < 8;
        }

        private void AddPoint(Vector3 p)
        {
            if (CanAddPoint())
            {
                // Each point is attached to the flange of the associated mechanism and named by
                // its index at insertion, so the first point is named "0". Once eight points
                // exist, the call does nothing.
                AdditionalPoints.Add(new PointGeometryViewModel(this, MechanicalUnitGroup, JointAttachmentInfo.Flange(AssociatedMechanism), p,
                    AdditionalPoints.Count.ToString()));
            }
        }

        private static readonly string[] idToStringTable = { "00", "01", "10", "11" };

        /// <summary>
        /// Uses the same lookup as the caption, so ids outside 0 to 3 throw.
        /// </summary>
        public static string GetToolName(int id)
        {
            return idToStringTable[id];
        }

        #endregion
    }
}
