/*
 * Keeps one process-wide list of violations gathered from safety controllers as the controller
 * manager adds them, and tracks which violation is active. The static constructor creates the
 * singleton, which subscribes to the manager's add and remove events. Each added controller's
 * parser violations are copied in and then mirrored through the parser list's Added and Removed
 * events. When an added batch holds a timestamp later than everything already in the list, the
 * newest violation becomes active.
 */
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn
{
    internal class SafeMoveViolations
    {
        private NotificationList<ViolationBase> violations;
        private ViolationBase activeViolation;

        public static SafeMoveViolations Instance { get; private set; }
        public NotificationEnumerable<ViolationBase> Violations { get { return this.violations; } }
        /// <summary>
        /// Starts with an empty handler so the setter can raise it without a null check.
        /// </summary>
        public event EventHandler ActiveViolationChanged = (_, __) => { };
        public ViolationBase ActiveViolation
        {
            get
            {
                return this.activeViolation;
            }
            // Raises ActiveViolationChanged only when a different reference is assigned; setting
            // the same violation again does nothing.
            set
            {
                if (this.activeViolation == value)
                    return;
                this.activeViolation = value;
                this.ActiveViolationChanged(this, EventArgs.Empty);
            }
        }

        static SafeMoveViolations()
        {
            Instance = new SafeMoveViolations();
        }

        private SafeMoveViolations()
        {
            this.violations = new NotificationList<ViolationBase>(int.MaxValue, expandable: true);

            SafetyControllerManager.Instance.Added += (o, a) => this.ControllerAdded(a.Value);
            SafetyControllerManager.Instance.Removed += (o, a) => this.ControllerRemoved(a.Value);
        }

        /// <summary>
        /// A controller without a parser contributed nothing, so there is nothing to remove.
        /// </summary>
        private void ControllerRemoved(SafetyControllerConfigurationViewModel controller)
        {
            if (controller.ElogParser != null)
                this.Remove(controller.ElogParser.Violations);
        }


        /// <summary>
        /// Handlers are attached before the existing violations are copied, so later parser
        /// additions and removals are mirrored into the combined list.
        /// </summary>
        private void ControllerAdded(SafetyControllerConfigurationViewModel controller)
        {
            if (controller.ElogParser != null)
            {
                controller.ElogParser.Violations.Added += (o, a) =>
                {
                    this.AddRange(a.Items);
                };

                controller.ElogParser.Violations.Removed += (o, a) =>
                {
                    this.Remove(a.Items);
                };

                this.AddRange(controller.ElogParser.Violations);
            }
        }

        private void Remove(IEnumerable<ViolationBase> list)
        {
            foreach (var violation in list)
            {
                this.violations.Remove(violation);
            }
        }

        private void AddRange(IEnumerable<ViolationBase> list)
        {
            // Both maxima are taken before AddRange; afterwards myMaxDate would already include
            // the new items. Example: held max T and incoming max T plus five minutes selects the
            // latest, while incoming max T minus an hour leaves the selection alone. An empty side
            // uses DateTime.MinValue.
            DateTime myMaxDate = this.violations.Any() ? this.violations.Max(v => v.Timestamp) : DateTime.MinValue;
            DateTime otherMaxDate = list.Any() ? list.Max(v => v.Timestamp) : DateTime.MinValue;

            this.violations.AddRange(list);

            // Select the new violation if it is "newer".
            if (myMaxDate < otherMaxDate)
            {
                this.SelectLatest();
            }
        }

        /// <summary>
        /// On equal timestamps, First picks the earliest entry in list order.
        /// </summary>
        private void SelectLatest()
        {
            if (!this.violations.Any())
                return;

            DateTime latestViolationTime = this.violations.Max(v => v.Timestamp);
            ViolationBase latest = this.violations.First(v => v.Timestamp == latestViolationTime);
            this.ActiveViolation = latest;
        }
    }
}
