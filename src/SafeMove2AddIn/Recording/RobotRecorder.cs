/*
 * Extends MechanismRecorder so that each tick also stores the flange pose, the elbow pose and the
 * tick time. Both poses are premultiplied by invertedTaskFrame, so they are expressed relative to
 * the task frame. StartRecording works out the elbow matrix only after the base start succeeds.
 * Reset clears all three lists and re-reads the first flange that RecordTick samples.
 * StopRecording packs the flange and elbow lists into RobotPath.
 * GetMinMaxSpeedForFlangeAttachedPoint then derives speeds from consecutive samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveAlgorithms;

namespace SafeMove2AddIn.Recording
{
	internal class RobotRecorder : MechanismRecorder
	{
		public RobotPath RobotPath { get; private set; }

		private Flange flange;
		private List<Matrix4> flangePath;
		private List<Matrix4> elbowPath;
		private List<double> times;

		private Matrix4 elbowMatrixInJointCoords;
		private JointAttachmentInfo elbowJointAttachment;
		public RobotRecorder(RobotViewModel robot) : base(robot)
		{
			// The three lists grow in step, one entry per recorded tick, so index i refers to the
			// same instant in each list.
			flangePath = new List<Matrix4>(100);
			elbowPath = new List<Matrix4>(100);
			times = new List<double>(100);
			elbowJointAttachment = new ElbowJointAttachmentInfo(robot);
		}

		public override bool StartRecording()
		{
			if (!base.StartRecording())
				return false;

			elbowMatrixInJointCoords = ElbowMatrixCorrection.GetElbowMatrixInJointCoords(mechanism, (RobotViewModel)mechanismVM);
			return true;
		}

		public override void StopRecording()
		{
			RobotPath = new RobotPath(flangePath, elbowPath);
			base.StopRecording();
		}

		public override void RecordTick(double currentTime, double previousTime)
		{
			// Nothing is recorded while no mechanism is set, and the base tick is skipped as well.
			if (mechanism == null)
				return;

			base.RecordTick(currentTime, previousTime);

			this.flangePath.Add(this.invertedTaskFrame * flange.GlobalMatrix);
			this.elbowPath.Add(this.invertedTaskFrame * elbowJointAttachment.GetMatrixInWorldCoordinates(this.mechanism));
			times.Add(currentTime);
		}

		public void GetMinMaxSpeedForFlangeAttachedPoint(Vector3 point, out double maxSpeed, out double minSpeed)
		{
			// At least one sample is required. With exactly one sample the loop does not run, and
			// maxSpeed and minSpeed stay at Double.MinValue and Double.MaxValue.
			if(!flangePath.Any())
				throw new InvalidOperationException("No measuremnts recorded");

			int pointCount = this.flangePath.Count;
			// MultiplyPoint moves the point, given in flange coordinates, into the task frame at
			// the pose of each sample.
			Vector3 prevPoint = this.flangePath.First().MultiplyPoint(point);
			double prevTime = this.times.First();

			maxSpeed = Double.MinValue;
			minSpeed = Double.MaxValue;
			for (int i = 1; i < pointCount; i++)
			{
				var currentPoint = this.flangePath[i].MultiplyPoint(point);
				var movement = currentPoint - prevPoint;
				// Times are divided by 1000, so the result is distance per second when times are
				// in milliseconds. For example, a move of 0.05 between samples 24 ms apart gives
				// 0.05 / 0.024 ≈ 2.08.
				double currSpeed = movement.Length() / ((times[i] - prevTime) / 1000.0);

				maxSpeed = Math.Max(maxSpeed, currSpeed);
				minSpeed = Math.Min(minSpeed, currSpeed);

				prevTime = times[i];
				prevPoint = currentPoint;
			}
		}

		protected override void Reset()
		{
			if (mechanism == null)
				return;

			base.Reset();

			this.flangePath.Clear();
			this.elbowPath.Clear();
			this.times.Clear();
			this.flange = mechanism.GetFlanges().First();
		}
	}
}
