/*
 * Tool orientation for SafeMove 1 zones: an enable flag plus X and Z vector tolerances, converted
 * between the configuration format (degrees, vectors scaled by MM_PER_METER) and the view model
 * (radians). A new zone gets a disabled orientation; data read from monitored (MToolOrient) or
 * supervised (ToolOrient) configurations gives an enabled one. Both writers return null while
 * disabled, so a zone written out has no orientation unless IsEnabled is true. Geometry visibility
 * is kept tied to IsEnabled by a handler on GeometryVisibilityChanged.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.UndoRedo;
using System;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
  internal class ToolOrientationViewModel : SafeMoveBase.ViewModels.ToolOrientationViewModel
  {
    /// <summary>
    /// Marked undoable so that Backup in the setter can record and restore it.
    /// </summary>
    [RobotStudio.API.Core.Undoable]
    private bool isEnabled = false;
    public bool IsEnabled
    {
      get { return isEnabled; }

      set
      {
        // Backup runs before the assignment so that undo captures the old value.
        Backup(TranslatableStrings.Instance.UNDO_Edit_IsEnabled);
        isEnabled = value;
        // Enabling shows the orientation geometry and disabling hides it.
        IsGeometryVisible = value;
        OnPropertyChanged(nameof(IsEnabled));
      }
    }

    /// <summary>
    /// The owning zone, set by Initialize.
    /// </summary>
    public ZoneViewModel Zone { get; private set; }

    /// <summary>
    /// Creates a Safe Supervised Tool Orientation, not active
    /// </summary>
    /// <param name="mechanicalUnitGroup"></param>
    /// <param name="zone"></param>
    public ToolOrientationViewModel(ZoneViewModel zone, MechanicalUnitGroupViewModel mechanicalUnitGroup) :
      base(zone, mechanicalUnitGroup)
    {
      // Tolerances stay at the base defaults; only the enable flag differs from the data
      // constructors.
      Initialize(zone, false);
    }

    /// <summary>
    /// Creates a Supervised Safe Tool Orientation from monitored data.
    /// </summary>
    /// <param name="zone"></param>
    /// <param name="mechanicalUnitGroup"></param>
    /// <param name="toolOrientation"></param>
    public ToolOrientationViewModel(ZoneViewModel zone, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.MToolOrient toolOrientation) :
      base(zone, mechanicalUnitGroup,
        new Vector3(toolOrientation.MVect_X.X, toolOrientation.MVect_X.Y, toolOrientation.MVect_X.Z),
        new Vector3(toolOrientation.MVect_Z.X, toolOrientation.MVect_Z.Y, toolOrientation.MVect_Z.Z),
        UnitConverter.ConvertDegreesToRadians(toolOrientation.Tol_X), UnitConverter.ConvertDegreesToRadians(toolOrientation.Tol_Z))
    {
      // Tolerances arrive in degrees and are stored in radians; Tol_X 90 gives π/2.
      Initialize(zone, true);
    }

    /// <summary>
    /// Creates a Supervised Safe Tool Orientation from supervised data.
    /// </summary>
    /// <param name="mechanicalUnitGroup"></param>
    /// <param name="toolOrientation"></param>
    public ToolOrientationViewModel(ZoneViewModel zone, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.ToolOrient toolOrientation) :
      base(zone, mechanicalUnitGroup, 
        new Vector3(toolOrientation.Vect_X.X, toolOrientation.Vect_X.Y, toolOrientation.Vect_X.Z),
        new Vector3(toolOrientation.Vect_Z.X, toolOrientation.Vect_Z.Y, toolOrientation.Vect_Z.Z),
        UnitConverter.ConvertDegreesToRadians(toolOrientation.Tol_X), UnitConverter.ConvertDegreesToRadians(toolOrientation.Tol_Z))
    {
      Initialize(zone, true);
    }

    /// <summary>
    /// Creates the vector tolerances of the tool orientation.
    /// </summary>
    protected override void CreateVectorTolerances(SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, ref Vector3 vectorX, ref Vector3 vectorZ, double toleranceX, double toleranceZ)
    {
      // Overrides the base creation hook so both tolerances use the SafeMove 1 subclass; the ref
      // vectors are passed on unchanged.
      VectorToleranceX = new ToolOrientationVectorToleranceViewModelSafeMove1(this, mechanicalUnitGroup, vectorX, toleranceX, TranslatableStrings.Instance.CAPTION_TreeNode_VectorX);
      VectorToleranceZ = new ToolOrientationVectorToleranceViewModelSafeMove1(this, mechanicalUnitGroup, vectorZ, toleranceZ, TranslatableStrings.Instance.CAPTION_TreeNode_VectorZ);
    }

    /// <summary>
    /// Tolerances go back from radians to degrees, so π/2 is written as 90.
    /// </summary>
    internal SafeMoveConfigurations.Versions._1.MToolOrient GetMonitoredDataModel()
    {
      if (IsEnabled)
      {
        return new SafeMoveConfigurations.Versions._1.MToolOrient()
        {
          MVect_X = GetVector(VectorToleranceX.Vector),
          MVect_Z = GetVector(VectorToleranceZ.Vector),
          Tol_X = UnitConverter.ConvertRadiansToDegrees(VectorToleranceX.Tolerance),
          Tol_Z = UnitConverter.ConvertRadiansToDegrees(VectorToleranceZ.Tolerance)
        };
      }
      else
      {
        return null;
      }
    }

    internal SafeMoveConfigurations.Versions._1.ToolOrient GetSupervisedDataModel()
    {
      if (IsEnabled)
      {
        return new SafeMoveConfigurations.Versions._1.ToolOrient()
        {
          Vect_X = GetVector(VectorToleranceX.Vector),
          Vect_Z = GetVector(VectorToleranceZ.Vector),
          Tol_X = UnitConverter.ConvertRadiansToDegrees(VectorToleranceX.Tolerance),
          Tol_Z = UnitConverter.ConvertRadiansToDegrees(VectorToleranceZ.Tolerance)
        };
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Multiplies each component by MM_PER_METER, undoing the division done in the SafeMove 1
    /// vector tolerance setter.
    /// </summary>
    private SafeMoveConfigurations.Versions._1.Vector GetVector(Vector3 v)
    {
      return new SafeMoveConfigurations.Versions._1.Vector()
      {
        X = v.x * UnitConverter.MM_PER_METER,
        Y = v.y * UnitConverter.MM_PER_METER,
        Z = v.z * UnitConverter.MM_PER_METER
      };
    }

    /// <summary>
    /// Sets IsEnabled under a SuspendUndoRedoGuard so construction leaves no undo entry, and
    /// attaches the visibility handler only afterwards, so the handler does not see that first
    /// change.
    /// </summary>
    private void Initialize(ZoneViewModel zone, bool isEnabled)
    {
      Zone = zone;

      Text = TranslatableStrings.Instance.CAPTION_ToolOrientation;

      using (new SuspendUndoRedoGuard(this))
      {
        IsEnabled = isEnabled;
      }

      GeometryVisibilityChanged += ToolOrientationViewModel_GeometryVisibilityChanged;
    }

    /// <summary>
    /// Re-entry guard: the handler sets IsGeometryVisible, which raises the same event again.
    /// </summary>
    bool isUpdatingIsGeometryVisible = false;
    private void ToolOrientationViewModel_GeometryVisibilityChanged(object sender, EventArgs e)
    {
      if (isUpdatingIsGeometryVisible)
        return;

      try
      {
        isUpdatingIsGeometryVisible = true;

        // Geometry may be visible only while enabled; if the parent zone turns visibility on for a
        // disabled orientation, this turns it back off.
        bool newValue = IsEnabled && IsGeometryVisible;
        if (IsGeometryVisible != newValue)
        {
          IsGeometryVisible = newValue;
        }
      }
      finally
      {
        // Cleared in finally so that an exception from the setter does not leave the handler
        // blocked.
        isUpdatingIsGeometryVisible = false;
      }
    }
  }
}
