/*
 * Drives one RobotRecorder, plus one MechanismRecorder for each external axis, from RobotStudio's
 * Simulator events. When a simulation starts, the timing is reset and every recorder is started.
 * Each tick records all recorders, at most once per update interval. A change to Ready or Stopping
 * stops the recorders, marks the recording complete and raises DataRecordingComplete. After that,
 * ticks are ignored until the next start resets the flag. Exceptions thrown by recorders are
 * logged instead of being passed on. Dispose detaches the handlers and drops the recorders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.Recording
{
	internal class SimulationRecorder : IDisposable
	{
		/// <summary>
		/// The empty default handler lets StopRecording raise the event without a null check.
		/// </summary>
		public event EventHandler DataRecordingComplete = (o,a) => {};

		public bool IsRecordingComplete { get; private set; }
		public RobotRecorder RobotRecorder { get; private set; }
		private IEnumerable<MechanismRecorder> ExternalAxesRecorders { get { return externalAxesRecorders; } }

		public MechanicalUnitGroupViewModel MechanicalUnitGroup
		{
			get { return mechanicalUnitGroup; }
		}

		private int updateIntervallInMilliseconds;
		private double lastUpdateTime;
		private double prevSimulationTime;
		private bool isRecording;
		private MechanicalUnitGroupViewModel mechanicalUnitGroup;
		private List<MechanismRecorder> externalAxesRecorders;

		public SimulationRecorder(MechanicalUnitGroupViewModel mechanicalUnitGroup, int updateIntervallInMilliseconds = 0)
		{
			if (mechanicalUnitGroup == null)
				throw new ArgumentNullException("mechanicalUnitGroup");

			this.mechanicalUnitGroup = mechanicalUnitGroup;
			this.RobotRecorder = new RobotRecorder(mechanicalUnitGroup.Robot);
			// One recorder is created for each external axis, in the group's order. GetValueRange
			// later searches them in that same order.
			this.externalAxesRecorders = mechanicalUnitGroup.ExternalAxes.Select(e => new MechanismRecorder(e)).ToList();
			this.updateIntervallInMilliseconds = updateIntervallInMilliseconds;

			Reset();

			Simulator.Starting += SimulationStarting;
			Simulator.Tick += SimulationTick;
			Simulator.StateChanged += SimulationStateChanged;

			// If the simulation is already running or showing a message, the Starting event has
			// already passed, so recording is started here directly.
			if (Simulator.State == SimulationState.Running || Simulator.State == SimulationState.MessageShown)
				SimulationStarting(null, null);
		}

		public void Reset()
		{
			// Starting from Double.MinValue makes the very first tick pass the interval test. For
			// example, with an interval of 100 and ticks at 0, 50 and 120: the tick at 0 is
			// recorded, the tick at 50 is skipped, and the tick at 120 is recorded because 120 - 0
			// > 100.
			lastUpdateTime = Double.MinValue;
			IsRecordingComplete = false;
			prevSimulationTime = 0;
		}

		public void Dispose()
		{
			Simulator.Starting -= SimulationStarting;
			Simulator.Tick -= SimulationTick;
			Simulator.StateChanged -= SimulationStateChanged;

			this.mechanicalUnitGroup = null;
			this.RobotRecorder = null;

			this.externalAxesRecorders.Clear();
			this.externalAxesRecorders = null;
		}

		public JointValueRange GetValueRange(int jointId)
		{
			// The robot's joints are searched first, then each external axis in order. Null is
			// returned when no recorder has the joint.
			JointValueRange jointRange = RobotRecorder.JointRanges.FirstOrDefault(j => j.JointId == jointId);
			if (jointRange == null)
			{
				foreach (var reco in externalAxesRecorders)
				{
					jointRange = reco.JointRanges.FirstOrDefault(j => j.JointId == jointId);
					if (jointRange != null)
						return jointRange;
				}
			}

			return jointRange;
		}

		public void StopRecording()
		{
			// This guard makes repeated Ready or Stopping changes stop the recorders only once. It
			// also means that a start which failed raises no completion event.
			if (!isRecording)
				return;

			try
			{
				this.RobotRecorder.StopRecording();
				foreach (var reco in externalAxesRecorders)
				{
					reco.StopRecording();
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}

			// Even if a recorder throws while stopping, the flags are still updated and
			// DataRecordingComplete is still raised.
			isRecording = false;
			IsRecordingComplete = true;
			this.DataRecordingComplete(this, EventArgs.Empty);
		}

		private void SimulationStateChanged(object sender, EventArgs e)
		{
			if (Simulator.State == SimulationState.Ready || Simulator.State == SimulationState.Stopping)
				StopRecording();
		}

		private void SimulationTick(object sender, EventArgs e)
		{
			if (IsRecordingComplete) return;

			try
			{
				// The comparison is strict, so a tick exactly one interval after the last recorded
				// tick is skipped.
				if (Simulator.CurrentTime - this.lastUpdateTime > this.updateIntervallInMilliseconds)
				{
					this.lastUpdateTime = Simulator.CurrentTime;
					RecordTick();
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex, false);
			}
		}

		private void SimulationStarting(object sender, CancelEventArgs e)
		{
			Reset();
			this.isRecording = true;
			try
			{
				this.RobotRecorder.StartRecording();
				foreach (var reco in externalAxesRecorders)
				{
					reco.StartRecording();
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
				// Clearing the flag after a failed start means a later stop does nothing.
				this.isRecording = false;
			}
		}

		private void RecordTick()
		{
			// Each recorder receives the current time together with the time of the previously
			// recorded tick, which is 0 after Reset. The stored time is updated only after every
			// recorder has been given both values.
			RobotRecorder.RecordTick(Simulator.CurrentTime, this.prevSimulationTime);
			foreach (var reco in externalAxesRecorders)
			{
				reco.RecordTick(Simulator.CurrentTime, this.prevSimulationTime);
			}
			this.prevSimulationTime = Simulator.CurrentTime;
		}
	}
}
