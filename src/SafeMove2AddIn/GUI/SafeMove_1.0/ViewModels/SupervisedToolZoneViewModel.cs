/*
 * View model for one supervised tool zone: a polygon of vertices with top and bottom heights, plus
 * a tool speed limit, an allow-inside flag, external axis ranges, a tool orientation and an
 * activation signal. The public constructors either take defaults or read a SafeMove 1 Zone,
 * converting millimetres to metres and ordering vertices by PosID. They all chain into the
 * protected constructor, which builds the sub-view models in a fixed order. GetDataModel turns the
 * same state back into a Zone in millimetres.
 */
using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;
using SafeMoveConfigurations.Versions._1;
using System.Windows.Media;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
  internal class SupervisedToolZoneViewModel : ZoneViewModel
  {
    /// <summary>
    /// Shared by every instance and loaded once, by the first constructor that finds them null.
    /// </summary>
    static private ImageSource imageNormal;
    static private ImageSource imageError;

    /// <summary>
    /// Runs once per type and registers the node's context menu under the class name.
    /// </summary>
    static SupervisedToolZoneViewModel()
    {
      //Build the context menu of the node
      BuildContextMenu(ABB.Robotics.RobotStudio.Environment.UIEnvironment.GetContextMenu(typeof(SupervisedToolZoneViewModel).Name));
    }

    /// <summary>
    /// ZoneViewModel.ImportPointsFromRAPID passes this prefix to the RAPID importer to find this
    /// zone's variables.
    /// </summary>
    protected override string RAPIDImportVariablePrefix { get { return "pSTZ_Set_"; } }

    //IDs not used for any SafeMove zones.
    public IEnumerable<int> AvailableIds
    {
      // Counts Count ids up from the numbering Offset and drops ids held by other supervised tool
      // zones of the group, but keeps this zone's own Id so it stays selectable; with Offset 1,
      // Count 4 and zones 1 and 3 where this is 3, the result is 2, 3, 4.
      get { return Enumerable.Range(MechanicalUnitGroup.NumberingSystem.ZoneNumbering.Offset, MechanicalUnitGroup.NumberingSystem.ZoneNumbering.Count).Where(x => ! ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SupervisedToolZones.Zones.Select(zone => zone.Id).Contains(x) || x == Id); }
    }

    public ActivationSignalConnectionViewModel ActivationFunction { get; protected set; }

    /// <summary>
    /// The undo-redo parent passed to the base is the group's SupervisedToolZones collection, not
    /// the group itself.
    /// </summary>
    protected SupervisedToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, double top, double bottom, IEnumerable<Vector2D> points, double maxSpeed, bool allowInside, Range[] zoneAxisRange, ToolOrient toolOrientation)
      : base(mechanicalUnitGroup.SupervisedToolZones, mechanicalUnitGroup, id, top, bottom, points)
    {
      if (imageNormal == null)
      {
        imageNormal = ImageHelper.LoadWPFImage("SafeToolZone_16.png");
        imageError = ImageHelper.LoadWPFImage("SafeToolZone_16.png", ValleTia.GUISupport.TreeImageOverlay.CycleErrorOverlay16);
      }

      SafeToolZone = new SafeToolZoneViewModel(this, mechanicalUnitGroup, this, allowInside, null);
      SafeToolSpeed = new SafeToolSpeedViewModel(this, mechanicalUnitGroup, this, maxSpeed, null, false);
      AxesRange = new ZoneAxisRangeViewModel(this, mechanicalUnitGroup, zoneAxisRange);

      // A null orientation gives a disabled orientation node; orientation data from the file gives
      // an enabled one.
      if (toolOrientation == null)
      {
        ToolOrientation = new ToolOrientationViewModel(this, mechanicalUnitGroup);
      }
      else
      {
        ToolOrientation = new ToolOrientationViewModel(this, mechanicalUnitGroup, toolOrientation);
      }

      // Only ToolOrientation and AxesRange become tree children; SafeToolZone and SafeToolSpeed do
      // not.
      Children.Add(ToolOrientation);
      Children.Add(AxesRange);

      UpdateText();
      UpdateImage();

      // Must follow UpdateText, because the SafetyFunctionInfo takes the current Text.
      ActivationFunction = new ActivationSignalConnectionViewModel(this, mechanicalUnitGroup, new SafetyFunctionInfo(SafetyFunctionType.STZ, id, Text), true);
    }

    protected override void UpdateText()
    {
      Text = TranslatableStrings.Instance.SHORT_SafeToolZone + " " + Id;
    }

    protected override void ChangeId(int id, int value)
    {
      ((MechanicalUnitGroupViewModel)MechanicalUnitGroup).SupervisedToolZones.Zones.ChangeId(id, value);
    }

    /// <summary>
    /// Defaults for a new zone: max speed 250, allow inside, no axis ranges and a disabled
    /// orientation.
    /// </summary>
    public SupervisedToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, double top, double bottom, IEnumerable<Vector2D> points) :
      this(mechanicalUnitGroup, id, top, bottom, points, 250, true, new Range[] { }, null)
    {
    }

    /// <summary>
    /// Heights and vertex coordinates come from the file in millimetres and are converted to
    /// metres; vertices are sorted by PosID so the polygon order does not depend on array order.
    /// </summary>
    public SupervisedToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, Zone zone) :
      this(mechanicalUnitGroup, id, UnitConverter.ConvertMilliMeterToMeter(zone.Dimension_Z.Pos_Z_upper),
                            UnitConverter.ConvertMilliMeterToMeter(zone.Dimension_Z.Pos_Z_lower),
                            zone.Pos.OrderBy(p => p.PosID).Select(p => new Vector2D(UnitConverter.ConvertMilliMeterToMeter(p.Pos_X), UnitConverter.ConvertMilliMeterToMeter(p.Pos_Y))),
                            zone.MaxSpeed, zone.AllowInside, zone.Range, zone.ToolOrient)
    {
      // The signal is set with undo suspended so that loading a zone leaves no undo entry.
      using (new SuspendUndoRedoGuard(ActivationFunction))
      {
        ActivationFunction.TrySetSignal(zone.Input_ID);
      }
    }

    /// <summary>
    /// Uses the zone's own ZoneID as the id.
    /// </summary>
    public SupervisedToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, Zone zone) :
      this(mechanicalUnitGroup, zone.ZoneID, zone)
    {
      using (new SuspendUndoRedoGuard(ActivationFunction))
      {
        ActivationFunction.TrySetSignal(zone.Input_ID);
      }
    }

    /// <summary>
    /// Vertex i becomes PosID i + 1 with X and Y converted to millimetres, in the order Vertices
    /// holds them, which the Zone constructor reproduces by sorting on PosID. ToolOrient is null
    /// when the orientation is disabled, and Range holds only enabled joints.
    /// </summary>
    internal virtual Zone GetDataModel()
    {
      ZonePos[] positions = new ZonePos[Vertices.Count];
      for (int i = 0; i < Vertices.Count; i++)
      {
        positions[i] = new ZonePos() { Pos_X = UnitConverter.ConvertMeterToMilliMeter(Vertices[i].X), Pos_Y = UnitConverter.ConvertMeterToMilliMeter(Vertices[i].Y), PosID = i + 1 };
      }

      //BrakeEarly is not used in the zones of the Safe Tool

      return new Zone()
      {
        BrakeEarly = null,
        AllowInside = SafeToolZone.AllowInside,
        IncludeElbow = false,
        IncludeElbowSpecified = false,
        MaxSpeed = SafeMoveToSIUnitsConverter.ConvertSISpeedToSafeMove(SafeToolSpeed.MaxSpeed),
        Dimension_Z = new Dimension_Z { Pos_Z_lower = UnitConverter.ConvertMeterToMilliMeter(Bottom), Pos_Z_upper = UnitConverter.ConvertMeterToMilliMeter(Top) },
        VertexCount = Vertices.Count,
        Pos = positions,
        Range = AxesRange.GetSupervisedDataModel(),
        ZoneID = Id,
        ToolOrient = ToolOrientation.GetSupervisedDataModel(),
        Input_ID = ActivationFunction.Signal.SignalId
      };
    }

    /// <summary>
    /// Swaps the tree icon to the error overlay whenever IsValidZone is false.
    /// </summary>
    protected override void UpdateImage()
    {
      if (IsValidZone)
      {
        Image = imageNormal;
      }
      else
      {
        Image = imageError;
      }
    }
  }
}
