/*
 * Ties zone view models and their zone geometries to ZoneEditBehavior; the base factory does the
 * type matching and geometry lookup.
 */
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneEditBehaviorFactory : EditBehaviorFactoryBase<ZoneViewModel, ZoneGeometry>
    {
        protected override IEditBehavior CreateEditBehavior(ZoneViewModel viewModel, ZoneGeometry geometry)
        {
            return new ZoneEditBehavior(viewModel, geometry);
        }
    }
}
