// Stand-in for RobotStudio's SDK: the station Simulator, driven by the host with Start, Step and Stop.
using System;
using System.ComponentModel;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum SimulationState { Ready, Running, MessageShown, Stopping }

    public static class Simulator
    {
        public static event CancelEventHandler Starting;
        public static event EventHandler Tick;
        public static event EventHandler StateChanged;

        public static SimulationState State { get; private set; } = SimulationState.Ready;

        /// <summary>Simulation time in milliseconds (as the add-in reads it), 0 at start.</summary>
        public static double CurrentTime { get; private set; }

        /// <summary>Raises Starting; unless a handler cancels, resets the time and runs. Returns whether it runs.</summary>
        public static bool Start()
        {
            var e = new CancelEventArgs();
            Starting?.Invoke(null, e);
            if (e.Cancel) return false;
            CurrentTime = 0;
            SetState(SimulationState.Running);
            return true;
        }

        /// <summary>Advances the time by the given milliseconds and raises Tick (the host moves the mechanisms before).</summary>
        public static void Step(double milliseconds)
        {
            CurrentTime += milliseconds;
            Tick?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Ends the simulation: Stopping, then Ready.</summary>
        public static void Stop()
        {
            SetState(SimulationState.Stopping);
            SetState(SimulationState.Ready);
        }

        private static void SetState(SimulationState state)
        {
            State = state;
            StateChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
