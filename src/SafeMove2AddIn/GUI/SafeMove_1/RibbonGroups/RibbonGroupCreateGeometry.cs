/*
 * Builds the ribbon commands for creating SafeMove items in the selected mechanical unit group:
 * tool and zone imports from RAPID, box or selection-wrapping zones, axes ranges and standstills,
 * each in a supervised and a monitored form. Every button pairs an UpdateCommandUI handler with an
 * ExecuteCommand lambda. The handler enables the button from the current group selection, and for
 * imports also from the feature level. The lambda calls one of the private creators, which read
 * the selected group at click time, reserve a free id, add the new item inside an undoable action
 * and then select it. Imports do not create a second item when the slot is already filled; they
 * refresh that item's points from RAPID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.Zones;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.GUI;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups
{
    /// <summary>
    /// Specializes the shared create-geometry ribbon group with this view-model type and adds the
    /// tool, zone, axes-range and standstill commands.
    /// </summary>
    internal class RibbonGroupCreateGeometry : SafeMoveBase.RibbonGroups.RibbonGroupCreateGeometry<MechanicalUnitGroupViewModel>
    {
        /// <summary>
        /// Hands the base class the group's id string, its translated caption and the zone
        /// validator.
        /// </summary>
        public RibbonGroupCreateGeometry(RibbonTab ribbonTab)
            : base(ribbonTab, "SafeMove1_CreateGeometryTabGroup", TranslatableStrings.Instance.CAPTION_Ribbon_Create, ZoneValidator.Instance)
        {}

        /// <summary>
        /// Adds controls in a fixed order: the zone popup, then axes range, then standstill go into
        /// ribbonGroup. The tool-import popup is nested in popupCreateTool instead.
        /// </summary>
        protected override void AddRibbonButtons(RibbonGroup ribbonGroup)
        {
            #region Tool import of version 1 SafeMove

            CommandBarPopup popupImportTool = new CommandBarPopup("popupImportTool", TranslatableStrings.Instance.CAPTION_Ribbon_ImportFromRapid);
            popupImportTool.Enabled = CommandBarPopupEnableMode.Always;
            popupImportTool.Image = ImageHelper.LoadImage("Import_16.png");
            popupImportTool.LargeImage = ImageHelper.LoadImage("Import_32.png");

            // One import button per tool slot, ids 0 to 3; the same range is used by the
            // import-all button below.
            for (var i = 0; i < 4; ++i)
            {
                // A C# for loop shares one variable across all iterations, so each lambda needs
                // its own copy. Without it, every button would see i after the loop ended (4) and
                // index past the last slot.
                var toolId = i;
                var buttonTool = new CommandBarButton("btnImportTool_" + i, string.Format(TranslatableStrings.Instance.CAPTION_Ribbon_ImportTool_Format, _1.ViewModels.ToolViewModel.GetToolName(toolId)));
                buttonTool.DefaultEnabled = true;
                buttonTool.Image = ImageHelper.LoadImage("Import_16.png");
                buttonTool.LargeImage = ImageHelper.LoadImage("Import_32.png");
                // The per-tool buttons and the import-all button share one enable rule: the
                // feature level must not be NONE, the selected group must be of the version type,
                // and the tool set must accept another tool.
                buttonTool.UpdateCommandUI += ImportToolUpdateCommandUI;
                buttonTool.ExecuteCommand += (o, a) => ImportTool(toolId);
                popupImportTool.Controls.Add(buttonTool);
            }

            var buttonImportAllTools = new CommandBarButton("btnImportAllTools", TranslatableStrings.Instance.CAPTION_Ribbon_ImportFromRapid_all);
            buttonImportAllTools.DefaultEnabled = true;
            buttonImportAllTools.Image = ImageHelper.LoadImage("Import_16.png");
            buttonImportAllTools.LargeImage = ImageHelper.LoadImage("Import_32.png");
            buttonImportAllTools.UpdateCommandUI += ImportToolUpdateCommandUI;
            // Imports slots 0 to 3 one after another. Each newly created tool is added in its own
            // undo step, and the last one imported successfully ends up selected.
            buttonImportAllTools.ExecuteCommand += (o, a) =>
                {
                    for (var i = 0; i < 4; ++i)
                    {
                        var toolId = i;
                        ImportTool(toolId);
                    }
                };
            popupImportTool.Controls.Add(buttonImportAllTools);

            // Placed under popupCreateTool rather than ribbonGroup, so tool import sits beside the
            // tool creation commands.
            popupCreateTool.Controls.Add(popupImportTool);

            #endregion

            #region Zone

            var popupCreateZone = new CommandBarPopup("popupCreateZone", TranslatableStrings.Instance.CAPTION_Ribbon_Zone);
            popupCreateZone.Enabled = CommandBarPopupEnableMode.Always;
            popupCreateZone.Image = ImageHelper.LoadImage("ToolZone_16.png");
            popupCreateZone.LargeImage = ImageHelper.LoadImage("ToolZone.png");
            ribbonGroup.Controls.Add(popupCreateZone);
            {
                var buttonCreateZoneBox = new CommandBarButton("btnSafeMoveCreateBoxSTZ", TranslatableStrings.Instance.CAPTION_Ribbon_SupervisedZone);
                buttonCreateZoneBox.DefaultEnabled = true;
                buttonCreateZoneBox.LargeImage = ImageHelper.LoadImage("SafeToolZone.png");
                buttonCreateZoneBox.Image = ImageHelper.LoadImage("SafeToolZone_16.png");
                // Box creation needs only a group of valid type; no scene selection is involved.
                buttonCreateZoneBox.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
                buttonCreateZoneBox.ExecuteCommand += (o, a) => CreateBoxZone(true);
                popupCreateZone.Controls.Add(buttonCreateZoneBox);
            }
            {
                var buttonCreateZoneEncapsulated = new CommandBarButton("btnSafeMoveCreateZoneEncapsulateSTZ", TranslatableStrings.Instance.CAPTION_Ribbon_WrappedSTZ);
                buttonCreateZoneEncapsulated.DefaultEnabled = true;
                buttonCreateZoneEncapsulated.LargeImage = ImageHelper.LoadImage("Encapsulate.png");
                // Enabled only while something is selected in the scene, matching the early return
                // in EncapsulateObjectsWithZone.
                buttonCreateZoneEncapsulated.UpdateCommandUI += (o, a) => a.Enabled = IsActiveMechanicalUnitGroupOfValidType() && Selection.SelectedObjects.Any();
                buttonCreateZoneEncapsulated.ExecuteCommand += (o, a) => EncapsulateObjectsWithZone(true);
                popupCreateZone.Controls.Add(buttonCreateZoneEncapsulated);
            }
            // Separators split the popup into supervised entries above and monitored entries
            // below; the import popup follows the same split.
            popupCreateZone.Controls.Add(new CommandBarSeparator());
            {
                var buttonCreateZoneBox = new CommandBarButton("btnSafeMoveCreateBoxMTZ", ""/* Filled below */);
                buttonCreateZoneBox.DefaultEnabled = true;
                buttonCreateZoneBox.LargeImage = ImageHelper.LoadImage("ToolZone.png");
                buttonCreateZoneBox.Image = ImageHelper.LoadImage("ToolZone_16.png");
                buttonCreateZoneBox.Caption = TranslatableStrings.Instance.CAPTION_Ribbon_MonitoredZone;
                buttonCreateZoneBox.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
                buttonCreateZoneBox.ExecuteCommand += (o, a) => CreateBoxZone(false);
                popupCreateZone.Controls.Add(buttonCreateZoneBox);
            }
            {
                var buttonCreateZoneEncapsulated = new CommandBarButton("btnSafeMoveCreateZoneEncapsulateMTZ", TranslatableStrings.Instance.CAPTION_Ribbon_WrappedMTZ);
                buttonCreateZoneEncapsulated.DefaultEnabled = true;
                buttonCreateZoneEncapsulated.LargeImage = ImageHelper.LoadImage("Encapsulate.png");
                buttonCreateZoneEncapsulated.UpdateCommandUI += (o, a) => a.Enabled = IsActiveMechanicalUnitGroupOfValidType() && Selection.SelectedObjects.Any();
                buttonCreateZoneEncapsulated.ExecuteCommand += (o, a) => EncapsulateObjectsWithZone(false);
                popupCreateZone.Controls.Add(buttonCreateZoneEncapsulated);
            }

            popupCreateZone.Controls.Add(new CommandBarSeparator());
            {
                // Import submenu: eight supervised zone buttons and a supervised import-all, a
                // separator, then the same for monitored zones.
                var popupImport = new CommandBarPopup("popupImportFromRapid", TranslatableStrings.Instance.CAPTION_Ribbon_ImportFromRapid);
                popupImport.Enabled = CommandBarPopupEnableMode.Always;
                popupImport.Image = ImageHelper.LoadImage("Import_16.png");
                popupImport.LargeImage = ImageHelper.LoadImage("Import_32.png");

                popupCreateZone.Controls.Add(popupImport);

                CreateImportZoneFromRapidButtons(popupImport, true);
                CreateImportAllZonesFromRapidButton(popupImport, true);
                popupImport.Controls.Add(new CommandBarSeparator());
                CreateImportZoneFromRapidButtons(popupImport, false);
                CreateImportAllZonesFromRapidButton(popupImport, false);
            }

            #endregion

            #region Axes range

            // Supervised and monitored axes ranges share one enable rule and differ only in the
            // flag passed to CreateAxesRange.
            var buttonCreateSupervisedAxisRange = new CommandBarButton("btnCreateSupervisedAxisRange", TranslatableStrings.Instance.CAPTION_Ribbon_SafeAxisRange);
            buttonCreateSupervisedAxisRange.DefaultEnabled = true;
            buttonCreateSupervisedAxisRange.Image = ImageHelper.LoadImage("SafeAxisRange_16.png");
            buttonCreateSupervisedAxisRange.LargeImage = ImageHelper.LoadImage("SafeAxisRange.png");
            buttonCreateSupervisedAxisRange.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            buttonCreateSupervisedAxisRange.ExecuteCommand += (o, a) => CreateAxesRange(true);

            var buttonCreateMonitoredAxisRange = new CommandBarButton("btnCreateMonitoredAxisRange", TranslatableStrings.Instance.CAPTION_Ribbon_MonitorAxisRange);
            buttonCreateMonitoredAxisRange.DefaultEnabled = true;
            buttonCreateMonitoredAxisRange.LargeImage = ImageHelper.LoadImage("AxisRange.png");
            buttonCreateMonitoredAxisRange.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            buttonCreateMonitoredAxisRange.ExecuteCommand += (o, a) => CreateAxesRange(false);

            var popupCreateAxesRange = new CommandBarPopup("popupCreateAxesRange", TranslatableStrings.Instance.CAPTION_Ribbon_AxesRange);
            popupCreateAxesRange.Enabled = CommandBarPopupEnableMode.Always;
            popupCreateAxesRange.Image = ImageHelper.LoadImage("AxisRange.png");
            popupCreateAxesRange.Controls.Add(buttonCreateSupervisedAxisRange);
            popupCreateAxesRange.Controls.Add(buttonCreateMonitoredAxisRange);
            ribbonGroup.Controls.Add(popupCreateAxesRange);

            #endregion

            #region Standstill

            // The standstill pair mirrors the axes-range pair: same enable rule, and the flag
            // chooses which collection receives the item.
            var buttonCreateSupervisedStandstill = new CommandBarButton("btnCreateSupervisedStandstill", TranslatableStrings.Instance.CAPTION_Ribbon_SafeStandStill);
            buttonCreateSupervisedStandstill.DefaultEnabled = true;
            buttonCreateSupervisedStandstill.LargeImage = ImageHelper.LoadImage("Standstill.png");
            buttonCreateSupervisedStandstill.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            buttonCreateSupervisedStandstill.ExecuteCommand += (o, a) => CreateStandstill(true);

            var buttonCreateMonitoredStandstill = new CommandBarButton("btnCreateMonitoredStandstill", TranslatableStrings.Instance.CAPTION_Ribbon_MonitorStandStill);
            buttonCreateMonitoredStandstill.DefaultEnabled = true;
            buttonCreateMonitoredStandstill.LargeImage = ImageHelper.LoadImage("Standstill.png");
            buttonCreateMonitoredStandstill.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            buttonCreateMonitoredStandstill.ExecuteCommand += (o, a) => CreateStandstill(false);

            var popupCreateStandstill = new CommandBarPopup("popupCreateStandstill", TranslatableStrings.Instance.CAPTION_Ribbon_Standstill);
            popupCreateStandstill.Enabled = CommandBarPopupEnableMode.Always;
            popupCreateStandstill.Image = ImageHelper.LoadImage("Standstill.png");
            popupCreateStandstill.Controls.Add(buttonCreateSupervisedStandstill);
            popupCreateStandstill.Controls.Add(buttonCreateMonitoredStandstill);
            ribbonGroup.Controls.Add(popupCreateStandstill);

            #endregion
        }

        /// <summary>
        /// Adds one button that imports zone ids 1 to 8 of the given kind. These are the same ids
        /// as the single buttons, so a filled slot is refreshed and an empty one is created.
        /// </summary>
        private void CreateImportAllZonesFromRapidButton(CommandBarPopup popupBtn, bool isSupervised)
        {
            // The short zone name goes into the command id as well as the caption, so the
            // supervised and monitored import-all buttons get distinct ids.
            string shortZoneName = isSupervised ? TranslatableStrings.Instance.SHORT_SafeToolZone : TranslatableStrings.Instance.SHORT_MonitoredToolZone;
            var buttonImportAllToolZones = new CommandBarButton("btnImportAllZonesFromRapid_" + shortZoneName, string.Format(TranslatableStrings.Instance.CAPTION_Ribbon_ImportFromRapid_all_Format, shortZoneName));
            buttonImportAllToolZones.DefaultEnabled = true;
            buttonImportAllToolZones.Image = ImageHelper.LoadImage("Import_16.png");
            buttonImportAllToolZones.LargeImage = ImageHelper.LoadImage("Import_32.png");
            buttonImportAllToolZones.UpdateCommandUI += ImportZoneUpdateCommandUI;
            // Each ImportZone call for an empty slot runs its own undoable action, so one click
            // can produce up to eight undo entries.
            buttonImportAllToolZones.ExecuteCommand += (o, a) => { for (int i = 1; i <= 8; ++i) ImportZone(i, isSupervised); };
            popupBtn.Controls.Add(buttonImportAllToolZones);
        }

        /// <summary>
        /// Adds eight buttons with 1-based zone ids. For example, iteration i = 2 gives zone 3,
        /// command id "btnImportZoneFromRapid_" + short name + "3", and caption short name + " 3".
        /// </summary>
        private void CreateImportZoneFromRapidButtons(CommandBarPopup popupBtn, bool isSupervised)
        {
            for (int i = 0; i < 8; ++i)
            {
                // Copied per iteration so each lambda keeps its own zone id instead of the shared
                // loop variable.
                int zoneId = i + 1;
                string shortZoneName = isSupervised ? TranslatableStrings.Instance.SHORT_SafeToolZone : TranslatableStrings.Instance.SHORT_MonitoredToolZone;
                CommandBarButton buttonImport = new CommandBarButton("btnImportZoneFromRapid_" + shortZoneName + zoneId, shortZoneName + " " + zoneId);
                buttonImport.DefaultEnabled = true;
                buttonImport.Image = ImageHelper.LoadImage("Import_16.png");
                buttonImport.LargeImage = ImageHelper.LoadImage("Import_32.png");
                buttonImport.UpdateCommandUI += ImportZoneUpdateCommandUI;
                buttonImport.ExecuteCommand += (o, a) => ImportZone(zoneId, isSupervised);
                popupBtn.Controls.Add(buttonImport);
            }
        }

        /// <summary>
        /// The `as` cast yields null for any other group type, so encapsulating a tool is disabled
        /// unless the version-specific group is selected and it can take another tool.
        /// </summary>
        protected override void EncapsulateTool_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup as _1.ViewModels.MechanicalUnitGroupViewModel;
            e.Enabled = mug != null && CanAddTool();
        }

        /// <summary>
        /// Rejects feature level NONE first, then lets the version check set Enabled, then narrows
        /// it by CanAddTool. As a result, import stays disabled when the tool set is full, even for
        /// a slot that already holds a tool.
        /// </summary>
        private void ImportToolUpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            if (AppConfiguration.FeatureLevel == FeatureLevel.NONE)
            {
                e.Enabled = false;
                return;
            }

            IsActiveMechanicalUnitGroupVersion_1_1_UpdateCommandUI(sender, e);

            // ANDs with the value just written by the version check, so both conditions must hold.
            e.Enabled = e.Enabled && CanAddTool();
        }

        /// <summary>
        /// Returns false when no group is selected; otherwise the group's tool set decides.
        /// </summary>
        protected override bool CanAddTool()
        {
            if (MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup == null)
            {
                return false;
            }

            return MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup.Tools.CanAddTool();
        }

        /// <summary>
        /// Does nothing unless the selected group is the version-specific type. A filled slot is
        /// refreshed in place, outside any undo action and without changing the selection. An empty
        /// slot gets a new tool that is added only if its RAPID import succeeds.
        /// </summary>
        private void ImportTool(int toolId)
        {
            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup as _1.ViewModels.MechanicalUnitGroupViewModel;

            if (mug == null)
            {
                return;
            }

            // The cast also turns an item of another type into null, so such a slot follows the
            // create path and is overwritten by the assignment below.
            var existingTool = mug.Tools.Items[toolId] as _1.ViewModels.ToolViewModel;

            if (existingTool != null)
            {
                existingTool.ImportPointsFromRAPID();
                return;
            }

            var tool = new _1.ViewModels.ToolViewModel(mug, toolId);
            // The failed tool was never put into the collection, so returning here leaves the
            // model untouched.
            if (!tool.ImportPointsFromRAPID())
            {
                return;
            }

            // Only the slot assignment runs inside the undo action; the import already happened on
            // the detached tool. The undo name shows the 0-based slot id.
            UndoRedoHelper.PerformActionWithUndo(string.Format(TranslatableStrings.Instance.UNDO_ImportToolFormat, toolId), () => mug.Tools.Items[toolId] = tool);

            SafeMoveSelection.SetSelection(tool);
        }

        /// <summary>
        /// Unlike tool import, zone import does not check for free capacity; it needs only the
        /// feature level and a group of valid type.
        /// </summary>
        private void ImportZoneUpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            if (AppConfiguration.FeatureLevel == FeatureLevel.NONE)
            {
                e.Enabled = false;
                return;
            }

            e.Enabled = IsActiveMechanicalUnitGroupOfValidType();
        }

        /// <summary>
        /// Returns at once on an empty selection. Otherwise the base helper computes top, bottom
        /// and an outline polygon for the selected objects, and nothing is created when that helper
        /// fails.
        /// </summary>
        private void EncapsulateObjectsWithZone(bool isSupervised)
        {
            if (!Selection.SelectedObjects.Any())
            {
                return;
            }

            double top;
            double bottom;
            SimplePolygon2D points;

            var undoName = isSupervised ? TranslatableStrings.Instance.UNDO_SupervisedZoneEncapsulate
                                     : TranslatableStrings.Instance.UNDO_MonitoredZoneEncapsulate;

            if (TryEncapsulateSelectedObjects(out top, out bottom, out points))
            {
                CreateAndAddZone(top, bottom, points.Points, isSupervised, undoName);
            }
        }

        /// <summary>
        /// Creates a default prism: a 2 by 2 square with one corner at the origin, bottom 0 and top
        /// 2.
        /// </summary>
        private void CreateBoxZone(bool isSupervised)
        {
            var points = new List<Vector2D> 
            { 
                new Vector2D(0, 0),
                new Vector2D(2, 0),
                new Vector2D(2, 2),
                new Vector2D(0, 2),
            };

            var undoName = isSupervised ? TranslatableStrings.Instance.UNDO_SupervisedBox
                                     : TranslatableStrings.Instance.UNDO_MonitoredBox;

            CreateAndAddZone(2, 0, points, isSupervised, undoName);
        }

        /// <summary>
        /// Shared path for both box and encapsulated zones. It re-reads the selected group,
        /// reserves the next free id in the chosen set, builds the zone through the group's
        /// factory, adds it in one undo step and selects it.
        /// </summary>
        private void CreateAndAddZone(double top, double bottom, IEnumerable<Vector2D> points, bool isSupervised, string undoName)
        {
            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;

            if (mug == null)
            {
                return;
            }

            if (isSupervised)
            {
                int id;
                // When the set is full, TryGetAvailableId has already shown the limit message, so
                // the zone is simply not created.
                if (TryGetAvailableId(mug.SupervisedToolZones.Zones, TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_SupervisedZones, out id))
                {
                    // The zone is built outside the undo action; only the Add is recorded, so undo
                    // removes it from the set.
                    var zone = mug.SafeMoveConfigurationFactory.CreateSupervisedToolZone(id, top, bottom, points);
                    UndoRedoHelper.PerformActionWithUndo(undoName, () => mug.SupervisedToolZones.Zones.Add(zone));
                    SafeMoveSelection.SetSelection(zone);
                }
            }
            else
            {
                int id;
                if (TryGetAvailableId(mug.MonitoredToolZones.Zones, TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_MonitoredZones, out id))
                { 
                    var zone = mug.SafeMoveConfigurationFactory.CreateMonitoredToolZone(id, top, bottom, points);
                    UndoRedoHelper.PerformActionWithUndo(undoName, () => mug.MonitoredToolZones.Zones.Add(zone));
                    SafeMoveSelection.SetSelection(zone);
                }
            }
        }

        /// <summary>
        /// Wraps the set's own id search. On failure it formats the caller's item name into the
        /// shared "maximum reached" message, shows it and returns false, leaving id as the inner
        /// call set it.
        /// </summary>
        private bool TryGetAvailableId<T>(UndoableSafeFunctionSet<T> set, string type, out int id) where T : class, ISafeFunctionSetItem, IUndoableCollectionItem
        {
            if (set.TryGetAvailableId(out id)) return true;

            MockableMessageBox.Show(string.Format(TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_Format, type));
            return false;
        }

        /// <summary>
        /// Imports zone slot zoneId (1 to 8) of the chosen kind. A filled slot has its points
        /// refreshed outside any undo action. An empty slot gets a new zone that starts as a 10 by
        /// 10 square, bottom 0 and top 100, before RAPID points are loaded.
        /// </summary>
        private void ImportZone(int zoneId, bool isSupervised)
        {
            var defPoints = new[]
            {
                new Vector2D(0, 0),
                new Vector2D(10, 0),
                new Vector2D(10, 10),
                new Vector2D(0, 10)
            };

            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;

            if (mug == null)
            {
                return;
            }

            ZoneViewModel existingZone;
            if (isSupervised)
            {
                existingZone = mug.SupervisedToolZones.Zones[zoneId];
            }
            else
            {
                existingZone = mug.MonitoredToolZones.Zones[zoneId];
            }

            // A refreshed zone keeps its object and is not reselected; only newly created zones
            // become the selection.
            if (existingZone != null)
            {
                existingZone.ImportPointsFromRAPID();
            }
            else
            {
                if (isSupervised)
                {
                    // Creation, import and assignment all run inside the undo action. If the
                    // import fails, the slot and the selection are left unchanged.
                    UndoRedoHelper.PerformActionWithUndo(string.Format(TranslatableStrings.Instance.UNDO_ImportSupervisedZoneFormat, zoneId), () =>
                        {
                            var zone = mug.SafeMoveConfigurationFactory.CreateSupervisedToolZone(zoneId, 100, 0, defPoints);
                            if (zone.ImportPointsFromRAPID())
                            {
                                mug.SupervisedToolZones.Zones[zoneId] = zone;
                                SafeMoveSelection.SetSelection(zone);
                            }
                        });
                }
                else
                {
                    // Same flow as the supervised branch, but using the monitored set and its own
                    // undo text.
                    UndoRedoHelper.PerformActionWithUndo(string.Format(TranslatableStrings.Instance.UNDO_ImportMonitoredZone, zoneId), () =>
                    {
                        var zone = mug.SafeMoveConfigurationFactory.CreateMonitoredToolZone(zoneId, 100, 0, defPoints);
                        if (zone.ImportPointsFromRAPID())
                        {
                            mug.MonitoredToolZones.Zones[zoneId] = zone;
                            SafeMoveSelection.SetSelection(zone);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Enabled only when the selected group casts to the version-specific type; a null or
        /// different group disables the command.
        /// </summary>
        private void IsActiveMechanicalUnitGroupVersion_1_1_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup as _1.ViewModels.MechanicalUnitGroupViewModel;
            e.Enabled = mug != null;
        }

        /// <summary>
        /// Same reserve-create-add-select sequence as CreateAndAddZone, using the group's
        /// axes-range sets and factory methods with only the id.
        /// </summary>
        private void CreateAxesRange(bool isSupervised)
        {
            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;

            if (mug == null)
            {
                return;
            }

            if (isSupervised)
            {
                int id;
                if (TryGetAvailableId(mug.SupervisedAxesRanges.AxesRanges, TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_SupervisedAxesRanges, out id))
                {
                    var axesRange = mug.SafeMoveConfigurationFactory.CreateSupervisedAxesRange(id);
                    // Creation happens before the undo action, so undo and redo only remove and
                    // re-add the same axes-range object.
                    UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_NewSupervisedAxesRange, () => mug.SupervisedAxesRanges.AxesRanges.Add(axesRange));
                    SafeMoveSelection.SetSelection(axesRange);
                }
            }
            else
            {
                int id;
                if (TryGetAvailableId(mug.MonitoredAxesRanges.AxesRanges, TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_MonitoredAxesRanges, out id))
                {
                    var axesRange = mug.SafeMoveConfigurationFactory.CreateMonitoredAxesRange(id);
                    UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_NewMonitoredAxesRange, () => mug.MonitoredAxesRanges.AxesRanges.Add(axesRange));
                    SafeMoveSelection.SetSelection(axesRange);
                }
            }
        }

        /// <summary>
        /// Follows the axes-range pattern, but builds the standstill view models directly with the
        /// group and the reserved id instead of going through the factory.
        /// </summary>
        private void CreateStandstill(bool isSupervised)
        {
            var mug = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;

            if (mug == null)
            {
                return;
            }

            if (isSupervised)
            {
                int id;
                if (TryGetAvailableId(mug.SupervisedStandstills.SupervisedStandstills, TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_SupervisedStandstills, out id))
                {
                    var standstill = new SupervisedStandstillViewModel(mug, id);
                    // Only the Add is undoable; the standstill is selected right after it is
                    // added.
                    UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_NewSupervisedStandstill, () => mug.SupervisedStandstills.SupervisedStandstills.Add(standstill));
                    SafeMoveSelection.SetSelection(standstill);
                }
            }
            else
            {
                int id;
                if (TryGetAvailableId(mug.MonitoredStandstills.MonitoredStandstills, TranslatableStrings.Instance.MESSAGE_MaximumNumberOfXReached_MonitoredStandstills, out id))
                {
                    var standstill = new MonitoredStandstillViewModel(mug, id);
                    // Monitored standstills use their own set, so their ids and limit are counted
                    // separately from supervised ones.
                    UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_NewMonitoredStandstill, () => mug.MonitoredStandstills.MonitoredStandstills.Add(standstill));
                    SafeMoveSelection.SetSelection(standstill);
                }
            }
        }
    }
}
