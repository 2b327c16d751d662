/*
 * Samples a station mechanism's joint values on each tick and keeps a running range of position
 * and speed for each joint. StartRecording finds the mechanism and calls Reset to size and seed
 * the arrays, so RecordTick only records after a successful start. Dispose drops the mechanism, so
 * later ticks do nothing.
 */
using System;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.Recording
{
	internal class MechanismRecorder : IDisposable
	{
		public JointValueRange[] JointRanges { get; private set; }
		public JointValueRange[] JointSpeeds { get; private set; }

		protected MechanismViewModel mechanismVM;
		protected Mechanism mechanism;
		protected Matrix4 invertedTaskFrame;

		private double[] previousJointPositions;
		private bool isFirstMeasurement;

		public MechanismRecorder(MechanismViewModel mechanismVM)
		{
			this.mechanismVM = mechanismVM;
		}

		public virtual bool StartRecording()
		{
			if (!TemporaryGraphicsGenerator.TryGetMechanism(mechanismVM.MechanicalUnitGroup.Controller.SystemId, mechanismVM.MechanicalUnitName,
				out mechanism))
				return false;

			Reset();

			return true;
		}

		public virtual void StopRecording()
		{
		}

		public virtual void RecordTick(double currentTime, double previousTime)
		{
			if (mechanism == null)
				return;

			var jointValues = mechanism.GetJointValues();
			for (int i = 0; i < jointValues.Length; i++)
			{
				if (this.JointRanges[i].Lower > jointValues[i])
					this.JointRanges[i].Lower = jointValues[i];

				if (this.JointRanges[i].Upper < jointValues[i])
					this.JointRanges[i].Upper = jointValues[i];

				// The first tick after Reset has no previous position, so it only stores positions
				// for the next speed calculation.
				if (!isFirstMeasurement)
				{
					// Times are taken as milliseconds: a joint that moves 0.01 rad between ticks
					// at 100 and 120 gives 0.01 / (20 / 1000) = 0.5 per second.
					var speed = Math.Abs(jointValues[i] - previousJointPositions[i]) / ((currentTime - previousTime) / 1000.0); // in radians equals rad/s

					this.JointSpeeds[i].Lower = Math.Min(this.JointSpeeds[i].Lower, speed);
					this.JointSpeeds[i].Upper = Math.Max(this.JointSpeeds[i].Upper, speed);
				}

				previousJointPositions[i] = jointValues[i];
			}

			isFirstMeasurement = false;
		}

		public virtual void Dispose()
		{
			mechanism = null;
			this.JointRanges = null;
			this.JointSpeeds = null;
		}

		protected virtual void Reset()
		{
			if (mechanism == null)
				return;

			isFirstMeasurement = true;
			this.JointSpeeds = new JointValueRange[mechanismVM.JointLimits.Count];
			this.JointRanges = new JointValueRange[mechanismVM.JointLimits.Count];
			this.previousJointPositions = new double[mechanismVM.JointLimits.Count];

			// Entries are stored at the mechanism joint index from GetMechanismJointId, which is
			// the same index RecordTick uses for the GetJointValues array. The view model's joint
			// id is also passed to each range.
			foreach (var i in mechanismVM.JointLimits.Select(j => j.JointId))
			{
				var jointId = mechanismVM.GetMechanismJointId(i);

				this.JointRanges[jointId] = new JointValueRange(i, jointId, Double.MinValue, Double.MaxValue);
				this.JointSpeeds[jointId] = new JointValueRange(i, jointId, Double.MinValue, Double.MaxValue);
			}

			// The task frame is inverted as a rigid transform and kept for derived classes.
			this.invertedTaskFrame = mechanism.Task.Frame;
			this.invertedTaskFrame.InvertRigid();
			this.invertedTaskFrame.CleanRigid();
		}
	}
}
