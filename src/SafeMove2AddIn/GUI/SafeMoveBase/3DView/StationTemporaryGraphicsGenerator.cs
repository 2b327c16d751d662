/*
 * Supplies temporary graphics and mechanisms for a controller that belongs to the active
 * RobotStudio station. TryGetMechanism and Draw read Station.ActiveStation on every call, so no
 * state is kept beyond the SystemId held by the base class, and Dispose has nothing to release.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using Forms = ABB.Robotics.RobotStudio.Stations.Forms;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView
{
    internal class StationTemporaryGraphicsGenerator : TemporaryGraphicsGenerator
    {
        public StationTemporaryGraphicsGenerator(Guid systemId) : base(systemId)
        {
        }
        
        public override bool TryGetMechanism(string mechanicalUnitName, out Mechanism mechanism)
        {
            mechanism = null;
            
            // With no active station there is no mechanism, and the method returns false instead
            // of throwing.
            if (Station.ActiveStation == null)
                return false;

            // Each station controller's SystemId string is parsed as a Guid for the comparison,
            // and the first match is taken.
            var robotController =
                Station.ActiveStation.Irc5Controllers.Where(c => Guid.Parse(c.SystemId) == SystemId).FirstOrDefault();
            if (robotController != null)
            {
                // Unit names are matched with string.Equals, which is ordinal and case-sensitive.
                var mu =
                    robotController.MechanicalUnits.Where(m => m.Name.Equals(mechanicalUnitName)).FirstOrDefault();
                if (mu != null)
                    mechanism = mu.Mechanism;
            }

            // Returns false when either the controller or the named unit is not found.
            return mechanism != null;
        }
        
        public override void Dispose()
        {
        }

        protected override Forms.TemporaryGraphic Draw(Func<Forms.TemporaryGraphicCollection, Forms.TemporaryGraphic> drawFunc)
        {
            // Graphics drawn here go into the active station's shared temporary-graphics
            // collection.
            if (Station.ActiveStation != null)
                return drawFunc.Invoke(Station.ActiveStation.TemporaryGraphics);
            else
                throw new InvalidOperationException("Cannot create temporary graphics, there are no active station");
        }
    }
}
