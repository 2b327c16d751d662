/*
 * Snapshot of a zone's vertices and height limits, plus an undo change that swaps that snapshot
 * with the zone's current state.
 */
using System.Collections.Generic;
using System.Linq;
using RobotStudio.API.Core;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Math;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.Zone
{
    internal class ZoneBackup
    {
        public double Top { get; private set; }

        public double Bottom { get; private set; }

        public IEnumerable<Vector2D> Points { get; private set; } 

        public ZoneBackup(ZoneViewModel zoneViewModel)
        {
            // Built into a list now, so the snapshot holds the vertices as they are at
            // construction and does not read them again later.
            Points = new List<Vector2D>(zoneViewModel.Vertices.Select(v => v.Vector2D));
            Top = zoneViewModel.Top;
            Bottom = zoneViewModel.Bottom;
        }
    }

    internal class ZoneUndoChange : IUndoChange
    {
        private ZoneViewModel zone;
        private ZoneBackup zoneBackup;

        public ZoneUndoChange(ZoneViewModel zone, ZoneBackup zoneBackup)
        {
            this.zone = zone;
            this.zoneBackup = zoneBackup;
        }

        public void OnCloseDeltaState() { }

        public void OnReopenDeltaState() { }

        public void Redo()
        {
            Roll();
        }

        public void Undo()
        {
            Roll();
        }

        // Swap zone properties
        private void Roll()
        {
            using (new SuspendUndoRedoGuard(zone))
            {
                // The current state is saved before the backup is applied and then becomes the new
                // backup. Undo and Redo are therefore the same swap and alternate correctly.
                var newZoneBackup = new ZoneBackup(zone);
                // Top and bottom are restored together through one vector, top first.
                zone.TopBottomVector = new Vector2D(zoneBackup.Top, zoneBackup.Bottom);
                // Inside the guard and with an empty undo name, restoring the vertices adds no
                // further undo entry.
                zone.SetVertices(zoneBackup.Points, string.Empty);
                zoneBackup = newZoneBackup;
            }
        }
    }
}
