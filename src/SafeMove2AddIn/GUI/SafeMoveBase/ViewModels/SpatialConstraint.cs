/*
 * Defines what a spatial constraint limits: a zone, an axis range, or (for the global case)
 * nothing. Each subclass holds only the view model that bounds it.
 */
using ABB.Robotics.Controllers.MotionDomain;
using ABB.Robotics.Math;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels {
	abstract class SpatialConstraint {
		protected SpatialConstraint() {
		}
	}

	class ZoneSpatialConstraint : SpatialConstraint {
		public ZoneViewModel Zone { get; private set; }

		public ZoneSpatialConstraint(ZoneViewModel zone) {
			Zone = zone;
		}
	}

	class AxisRangeSpatialConstraint : SpatialConstraint {
		public AxesRangeViewModel AxisRange { get; private set; }

		public AxisRangeSpatialConstraint(AxesRangeViewModel axisRange) {
			AxisRange = axisRange;
		}
	}

	/// <summary>
	/// Has no data; it stands for a constraint that applies everywhere.
	/// </summary>
	class GlobalSpatialConstraint :  SpatialConstraint {
		public GlobalSpatialConstraint() {
		}
	}
}
