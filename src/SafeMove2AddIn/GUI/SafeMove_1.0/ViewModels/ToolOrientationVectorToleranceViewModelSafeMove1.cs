/*
 * SafeMove 1 vector tolerance whose Vector setter lets the base store the value and then divides
 * the stored vector by MM_PER_METER, which ToolOrientationViewModel.GetVector multiplies back when
 * it writes the configuration.
 */
using ABB.Robotics.Math;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
  internal class ToolOrientationVectorToleranceViewModelSafeMove1 : ToolOrientationVectorToleranceViewModel
  {
    public override Vector3 Vector
    {
      get { return base.Vector; }
      set 
      {
        base.Vector = value;

        // Acts on the base's stored field after the base setter has run, so the division applies
        // to whatever the base kept.
        vector /= UnitConverter.MM_PER_METER;

        OnPropertyChanged(nameof(Vector));
      }
    }

    public ToolOrientationVectorToleranceViewModelSafeMove1(IUndoableObject undoRedoParent, SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, Vector3 vector, double tolerance, string text) :
      base(undoRedoParent, mechanicalUnitGroup, vector, tolerance, text)
    {
    }
  }
}
