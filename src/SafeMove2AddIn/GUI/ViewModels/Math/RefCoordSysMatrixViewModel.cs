/*
 * Read-only matrix view mirroring a reference coordinate item's global matrix. It is built with no
 * undo parent, undo name, output item or reference system. It copies GlobalMatrix at creation and
 * again on every GlobalMatrixChanged until Dispose detaches the handler.
 */
using ABB.Robotics.Math;
using System;

namespace SafeMove2AddIn.GUI.ViewModels.Math
{
    class RefCoordSysMatrixViewModel : MatrixViewModel, IDisposable
    {
        protected RefCoordSysItemEx refCoordSysItem;

        public RefCoordSysMatrixViewModel(RefCoordSysItemEx refCoordSysItem) : base(null, refCoordSysItem.GlobalMatrix, null, null, null, true)
        {
            this.refCoordSysItem = refCoordSysItem;
            refCoordSysItem.GlobalMatrixChanged += refCoordSysItem_GlobalMatrixChanged;

            UpdateMatrix();
        }

        protected virtual void refCoordSysItem_GlobalMatrixChanged(object sender, EventArgs e)
        {
            Matrix4 = refCoordSysItem.GlobalMatrix;
        }

        private void UpdateMatrix()
        {
            Matrix4 = refCoordSysItem.GlobalMatrix;
        }

        /// <summary>
        /// Until this runs, the item's event holds a reference to this view model and keeps
        /// updating it.
        /// </summary>
        public void Dispose()
        {
            refCoordSysItem.GlobalMatrixChanged -= refCoordSysItem_GlobalMatrixChanged;
        }
    }
}
