/*
 * Violations view model that reads its list and active violation from the SafeMoveViolations
 * singleton. Writes go to the same place, and active-violation changes raised there are passed on
 * as PropertyChanged.
 */
namespace SafeMove2AddIn.GUI.ViewModels
{
    using SafeMove2AddIn.ELog;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.GUI.ViewModels;

    /// <summary>
    /// A DataContext class for violations
    /// </summary>
    internal class SafeMoveViolationsDataContexBase : ViewModelBase
    {
        private static readonly NotificationEnumerable<ViolationBase> emptyList = new NotificationList<ViolationBase>();
        public NotificationEnumerable<ViolationBase> Violations
        {
            get { return SafeMoveViolations.Instance.Violations; }
        }

        public ViolationBase ActiveViolation
        {
            get { return SafeMoveViolations.Instance.ActiveViolation; }
            set { SafeMoveViolations.Instance.ActiveViolation = value; }
        }

        public SafeMoveViolationsDataContexBase()
        {
            // Changes made from anywhere, including this setter, reach bindings through this
            // forwarded notification.
            SafeMoveViolations.Instance.ActiveViolationChanged += (o, a) => { this.RaisePropertyChanged("ActiveViolation"); };
        }
    }
}
