/*
 * Generic factory that accepts objects by view model type and builds an edit behavior only when a
 * tracked geometry can be found for that view model; otherwise it returns null.
 */
using System;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior
{
    internal abstract class EditBehaviorFactoryBase<TViewModel, TGeometry> : IEditBehaviorFactory
        where TViewModel : IVisualGeometryViewModel, System.ComponentModel.INotifyPropertyChanged
        where TGeometry : TrackedSafetyGeometryBase
    {
        protected abstract IEditBehavior CreateEditBehavior(TViewModel viewModel, TGeometry geometry);

        public bool CanEdit(object obj)
        {
            return obj is TViewModel;
        }

        public IEditBehavior CreateEditBehavior(object obj)
        {
            if (!CanEdit(obj))
            {
                return null;
            }

            // An ArgumentException from the lookup or from building the behavior counts as not
            // editable and gives null, as does a view model without a geometry.
            try
            {
                var viewModel = (TViewModel) obj;
                TGeometry geometry;
                if (TrackedSafetyGeometryBase.TryGetGeometry(viewModel, out geometry))
                {
                    return CreateEditBehavior(viewModel, geometry);
                }
            }
            catch (ArgumentException) { }

            return null;
        }
    }
}
