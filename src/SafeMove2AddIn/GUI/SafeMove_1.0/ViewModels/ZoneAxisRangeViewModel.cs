/*
 * External axis ranges for SafeMove 1 zones. The constructors fill joint ranges from monitored
 * (MRange) or supervised (Range) arrays, and the base builds further joints through CreateJoint.
 * Both writers keep only enabled joints and convert their SI limits with
 * SafeMoveToSIUnitsConverter.
 */
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.UndoRedo;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
  internal class ZoneAxisRangeViewModel : SafeMoveBase.ViewModels.AxesRangeViewModel
  {
    public ZoneAxisRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup)
      : base(undoRedoParent, mechanicalUnitGroup, -1, false, true)
    {
      Text = TranslatableStrings.Instance.CAPTION_ExternalAxesRanges;
    }

    public ZoneAxisRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.MRange[] axesRange)
      : this(undoRedoParent, mechanicalUnitGroup)
    {
      // A null array leaves the joints the base constructor set up.
      if (axesRange != null)
      {
        UpdateJoints(axesRange.Select(r => new JointRangeViewModel(this, mechanicalUnitGroup, r)));
        return;
      }
    }

    public ZoneAxisRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.Range[] axesRange)
      : this(undoRedoParent, mechanicalUnitGroup)
    {
      if (axesRange != null)
      {
        UpdateJoints(axesRange.Select(r => new JointRangeViewModel(this, mechanicalUnitGroup, r)));
        return;
      }
    }

    /// <summary>
    /// Factory hook the base calls, so that joints it creates are the SafeMove 1
    /// JointRangeViewModel.
    /// </summary>
    protected override SafeMoveBase.ViewModels.JointRangeViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
    {
      return new JointRangeViewModel(this, MechanicalUnitGroup, jointId, lowerLimit, upperLimit, allowInside, isEnabled);
    }

    /// <summary>
    /// Disabled joints are left out, so with every joint disabled the result is an empty array, not
    /// null.
    /// </summary>
    internal SafeMoveConfigurations.Versions._1.MRange[] GetMonitoredDataModel()
    {
      return JointRanges.Where(j => j.IsEnabled).Select(j => new SafeMoveConfigurations.Versions._1.MRange()
      {
        JointID = j.JointId,
        LowerLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, j.JointId, j.LowerLimit, true),
        UpperLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, j.JointId, j.UpperLimit, true)
      }).ToArray();
    }

    /// <summary>
    /// Same filter and conversion as GetMonitoredDataModel, but producing supervised Range entries.
    /// </summary>
    internal SafeMoveConfigurations.Versions._1.Range[] GetSupervisedDataModel()
    {
      return JointRanges.Where(j => j.IsEnabled).Select(j => new SafeMoveConfigurations.Versions._1.Range()
      {
        JointID = j.JointId,
        LowerLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, j.JointId, j.LowerLimit, true),
        UpperLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, j.JointId, j.UpperLimit, true)
      }).ToArray();
    }
  }
}
