/*
 * Abstract base for SafeMove 1 zones. It holds the tool zone, speed, orientation and axis range
 * view models that derived constructors assign. It passes geometry and label visibility down to
 * the orientation and axis range, and disposes all four. It imports heights and a polygon from
 * RAPID variables named by the subclass prefix.
 */
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.GUI;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
  internal abstract class ZoneViewModel : SafeMoveBase.ViewModels.ZoneViewModel
  {
    /// <summary>
    /// Each zone type supplies the prefix its RAPID variables use.
    /// </summary>
    protected abstract string RAPIDImportVariablePrefix { get; }

    /// <summary>
    /// Assigned by derived constructors; Dispose calls all four without null checks, so every
    /// derived type must set them.
    /// </summary>
    public SafeMoveBase.ViewModels.SafeToolZoneViewModel SafeToolZone { get; protected set; }
    public SafeMoveBase.ViewModels.ToolSpeedLimitViewModel SafeToolSpeed { get; protected set; }
    public ToolOrientationViewModel ToolOrientation { get; protected set; }
    public ZoneAxisRangeViewModel AxesRange { get; protected set; }

    public SafeMoveCommon.GUI.Command ImportPointsFromRAPIDCommand { get; private set; }

    public ZoneViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, double top, double bottom, IEnumerable<Vector2D> points) :
      base(undoRedoParent, mechanicalUnitGroup, id, top, bottom, points, 
        SafeMove_1.ZoneValidator.Instance)
    {
      // With feature level None the command does nothing and can never execute.
      if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.None)
      {
        ImportPointsFromRAPIDCommand = new Command(o => ImportPointsFromRAPID());
      }
      else
      {
        ImportPointsFromRAPIDCommand = new Command(a => { }, a => false);
      }
    }

    /// <summary>
    /// The base is disposed first, then the four child view models.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();

      SafeToolZone.Dispose();
      SafeToolSpeed.Dispose();
      ToolOrientation.Dispose();
      AxesRange.Dispose();
    }

    /// <summary>
    /// Null checks are needed because these properties stay null until the derived constructor
    /// assigns them.
    /// </summary>
    protected override void GeometryVisibleChangedInternal()
    {
      base.GeometryVisibleChangedInternal();

      if (ToolOrientation != null)
        ToolOrientation.IsGeometryVisible = IsGeometryVisible;
      if (AxesRange != null)
        AxesRange.IsGeometryVisible = IsGeometryVisible;
    }

    protected override void LabelVisibilityChangedInternal()
    {
      base.LabelVisibilityChangedInternal();

      if (ToolOrientation != null)
        ToolOrientation.IsLabelVisible = IsLabelVisible;
      if (AxesRange != null)
        AxesRange.IsLabelVisible = IsLabelVisible;
    }

    /// <summary>
    /// Returns true only when the importer leaves errorMessage null or empty; on failure the
    /// message is shown and nothing changes.
    /// </summary>
    public bool ImportPointsFromRAPID()
    {
      double top, bottom;
      SimplePolygon2D shape;
      string errorMessage;
      if (SafeMoveRAPIDImporter.ImportZone(MechanicalUnitGroup, Id, RAPIDImportVariablePrefix, out top, out bottom, out shape, out errorMessage))
      {
        // height of cylinders cannot be zero
        if (Math.Abs(top - bottom) < 1e-5)
        {
          // Values here are in millimetres, so top = bottom = 500 becomes top 1500, bottom 500.
          top += 1000;
        }

        // Lazy query, evaluated only when SetVertices reads it inside the undo action.
        var points = shape.Points.Select(p => new Vector2D(UnitConverter.ConvertMilliMeterToMeter(p.X), UnitConverter.ConvertMilliMeterToMeter(p.Y)));

        //Update undo stack.
        SafeMoveCommon.UndoRedo.UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_ImportZonePoints, () =>
        {
          // Moving up sets the top first, moving down the bottom first, as Translate does.
          double newTop = UnitConverter.ConvertMilliMeterToMeter(top);
          double newBottom = UnitConverter.ConvertMilliMeterToMeter(bottom);
          // With a zone at 0..1 m moved to 2..3 m, Top becomes 3 before Bottom becomes 2; setting
          // Bottom first would briefly put it above Top.
          if (newBottom > Bottom)
          {
            Top = newTop;
            Bottom = newBottom;
          }
          else
          {
            Bottom = newBottom;
            Top = newTop;
          }
          // Vertex changes are made inside the same undo action as the heights, so one undo
          // reverts the whole import.
          SetVertices(points, TranslatableStrings.Instance.UNDO_ImportZonePoints);
        }, false);
      }
      else
      {
        MockableMessageBox.ShowError(errorMessage, TranslatableStrings.Instance.CAPTION_ERROR, System.Windows.MessageBoxButton.OK);
      }

      return string.IsNullOrEmpty(errorMessage);
    }
  }
}
