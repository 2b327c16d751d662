/*
 * Lets the user reduce a zone's polygon to at most MaxVertices corners. The command is enabled
 * while a zone is set. Running it shows an error box for an invalid zone or one without a polygon.
 * Otherwise it passes MaxVertices and the zone's validator to the polygon's reduction method and
 * applies any result to the zone with an undo caption.
 */
using System.Windows;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveAlgorithms;
using SafeMoveCommon.GUI;
using SafeMoveCommon.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Actions
{
    internal class ZoneVertexReductionActionViewModel : ZoneActionBase
    {
        private int _maxVertices;
        public Command ReduceVerticesCommand { get; private set; }
        /// <summary>
        /// Bound to the UI; setting it raises PropertyChanged even when the value does not change.
        /// </summary>
        public int MaxVertices { get { return _maxVertices; } set { _maxVertices = value; RaisePropertyChanged("MaxVertices"); } }

        private readonly IZoneValidator _validator;

        public ZoneVertexReductionActionViewModel(ZoneViewModel zone) : base(zone, TranslatableStrings.Instance.CAPTION_Action_ZoneVertexReductionFormat)
        {
            _validator = zone.ZoneValidator;
            // Starts at the zone's current vertex count, so the first request equals the existing
            // count.
            MaxVertices = zone.Vertices.Count;
            ReduceVerticesCommand = new Command(ReduceVertices, CanReduceVertices);
        }
        
        private bool CanReduceVertices(object obj)
        {
            return Zone != null;
        }

        private void ReduceVertices(object obj)
        {
            // A zone that is invalid or has no polygon is left unchanged after the error is shown.
            if (Zone.IsValidZone == false || Zone.Polygon == null)
            {
                MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_UnableToReduceNumberOfVerticesForAnInvalidZone, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                return;
            }

            Polygon2D reducedPoly;
            // On success the reduced points replace the zone's vertices; on failure a message box
            // is shown and the zone stays as it was.
            if (Zone.Polygon.TryReduceVertexCount_MinimalAreaIncrease(MaxVertices, out reducedPoly, _validator))
            {
                Zone.SetVertices(reducedPoly.Points, TranslatableStrings.Instance.UNDO_ReduceZoneVertices);
            }
            else
            {
                MockableMessageBox.Show(TranslatableStrings.Instance.ERROR_UnableToReduceNumberOfVertices, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

    }
}
