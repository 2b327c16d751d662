/*
 * View models that link safety functions to a fixed bank of numbered input (activation) and output
 * (violation) signals. SignalsBaseViewModel builds the bank once. Each SignalBaseViewModel tracks
 * which functions use it and whether its slots are taken, while each SignalConnectionBaseViewModel
 * holds one function's chosen signal id as undoable state. After Add, a signal listens to each
 * connection's PropertyChanged and re-runs UpdateConnections, so the signal's function set follows
 * the ids the connections hold. Small undoable view models also hold an on/off activation flag and
 * a violation's stop mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

using SafeMove2AddIn.GUI.SafeMove_1._0;
using SafeMove2AddIn.GUI.SafeMoveBase;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Activation;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveCommon.GUI.ViewModels;

using RobotStudio.API.Undo;
using RobotStudio.API.Core;

using ABB.Robotics.RobotStudio;

using SafeMoveConfigurations.Versions._1;
using SafeMoveCommon.UndoRedo;


namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation {
	/// <summary>
	/// A numbered signal with a fixed slot count; ordering uses SignalId alone.
	/// </summary>
	internal abstract class SignalBaseViewModel<TSafetyFunctionInfo> : ViewModelBase, IComparable<SignalBaseViewModel<TSafetyFunctionInfo>>, ISignalBase {
		public int SignalId { get; private set; }

		public string Description { get; protected set; }
		public string LongDescription { get; protected set; }

		/// <summary>
		/// A set, so connecting the same function twice never takes a second slot.
		/// </summary>
		private HashSet<TSafetyFunctionInfo> connectedFunctions;
		/// <summary>
		/// Set when a function connects with occupiesAllSlots, which makes IsFull true at any
		/// count; any successful disconnect clears it.
		/// </summary>
		private bool functionOccupiesAllSlots = false;

		public bool HasFunctions { get { return connectedFunctions.Any(); } }

		private int numberOfSlots;
		public bool IsFull {
			get {
				// Example: with the default 5 slots, 5 functions make it full, and one all-slot
				// function makes it full at count 1.
				return functionOccupiesAllSlots || connectedFunctions.Count >= numberOfSlots;
			}
		}

		public IEnumerable<TSafetyFunctionInfo> ConnectedFunctions { get { return connectedFunctions; } }

		public SignalBaseViewModel(int signalId, int numberOfSlots = 5) {
			this.numberOfSlots = numberOfSlots;
			SignalId = signalId;
			connectedFunctions = new HashSet<TSafetyFunctionInfo>();
			// Called here so Description and LongDescription hold the bare signal text before any
			// connection.
			UpdateDescription();
		}

		public int CompareTo(SignalBaseViewModel<TSafetyFunctionInfo> other) {
			return SignalId.CompareTo(other.SignalId);
		}

		public override string ToString() {
			return LongDescription;
		}


		/// <summary>
		/// Returns true without change if the function is already connected. It throws instead of
		/// returning false when there is no room, so callers check IsFull first. An all-slot
		/// request is refused whenever any function is present, even if slots remain.
		/// </summary>
		protected bool ConnectFunction(TSafetyFunctionInfo function, bool occupiesAllSlots = false) {
			if(connectedFunctions.Contains(function)) {
				return true;
			}

			bool isSignalAlreadyOccupied = IsFull || occupiesAllSlots && HasFunctions;

			if(isSignalAlreadyOccupied) {
				throw new InvalidOperationException("Signal is full");
			}

			// The guards above passed, so a true value here means the signal was empty.
			functionOccupiesAllSlots = occupiesAllSlots;

			bool connected = connectedFunctions.Add(function);

			if(connected) {
				// Subscribes so a change inside the function refreshes this signal's text;
				// DisconnectFunction removes the same handler.
				if(function is INotifyPropertyChanged) {
					((INotifyPropertyChanged)function).PropertyChanged += SafetyFunctionInfo_PropertyChanged;
				}

				UpdateDescription();
				RaisePropertyChanged("HasFunctions");
				RaisePropertyChanged("IsFull");
				return true;
			}
			else {
				return false;
			}
		}

		protected bool DisconnectFunction(TSafetyFunctionInfo function) {
			bool disconnected = connectedFunctions.Remove(function);

			if(disconnected) {
				// Any removal frees an all-slot claim; with several normal functions the flag was
				// already false.
				functionOccupiesAllSlots = false;
				if(function is INotifyPropertyChanged) {
					((INotifyPropertyChanged)function).PropertyChanged -= SafetyFunctionInfo_PropertyChanged;
				}
				UpdateDescription();
				RaisePropertyChanged("HasFunctions");
				RaisePropertyChanged("IsFull");
			}

			return disconnected;
		}

		/// <summary>
		/// Joins the connected functions' ToString values in set order. Example: signal 3 holding A
		/// and B, not full, gives Description "&lt;InputSignal&gt; 3 (A, B)" and LongDescription
		/// "&lt;InputSignal&gt; 3: A, B", with the translated words in place.
		/// </summary>
		protected void UpdateDescription() {
			if(HasFunctions) {
				// This local shadows the field, hence this. on the right side.
				string connectedFunctions = string.Join(", ", this.connectedFunctions);
				if(IsFull) {
					Description = TranslatableStrings.Instance.InputSignalFull + " " + TranslatableStrings.Instance.InputSignal + " " + SignalId + " (" + connectedFunctions + ")";
					LongDescription = TranslatableStrings.Instance.InputSignal + " " + SignalId + ": " + connectedFunctions + " " + TranslatableStrings.Instance.InputSignalFull;
				}
				else {
					Description = TranslatableStrings.Instance.InputSignal + " " + SignalId + " (" + connectedFunctions + ")";
					LongDescription = TranslatableStrings.Instance.InputSignal + " " + SignalId + ": " + connectedFunctions;
				}
			}
			else {
				LongDescription = Description = TranslatableStrings.Instance.InputSignal + " " + SignalId;
			}

			RaisePropertyChanged("Description");
			RaisePropertyChanged("LongDescription");
		}

		/// <summary>
		/// Undoes Add: drops each connection's function and stops listening to it.
		/// </summary>
		protected void Remove(IEnumerable<SignalConnectionBaseViewModel<TSafetyFunctionInfo>> list) {
			foreach(SignalConnectionBaseViewModel<TSafetyFunctionInfo> signalActivationViewModel in list) {
				DisconnectFunction(signalActivationViewModel.SafetyFunctionInfo);
				signalActivationViewModel.PropertyChanged -= SignalConnectionBase_PropertyChanged;
			}
		}

		/// <summary>
		/// Syncs each connection's current id first, then listens so later changes move its
		/// function in or out of this signal.
		/// </summary>
		protected void Add(IEnumerable<SignalConnectionBaseViewModel<TSafetyFunctionInfo>> list) {
			foreach(SignalConnectionBaseViewModel<TSafetyFunctionInfo> signalActivationViewModel in list) {
				UpdateConnections(signalActivationViewModel);
				signalActivationViewModel.PropertyChanged += SignalConnectionBase_PropertyChanged;
			}
		}

		/// <summary>
		/// Runs on any property change of the connection, not just SignalId. A matching id
		/// connects, which does nothing if already connected; any other id disconnects, which does
		/// nothing if not connected. ConnectFunction throws when this signal is full.
		/// </summary>
		protected void UpdateConnections(SignalConnectionBaseViewModel<TSafetyFunctionInfo> signalActivationViewModel) {
			if(signalActivationViewModel.SignalId == SignalId) {
				ConnectFunction(signalActivationViewModel.SafetyFunctionInfo);
			} else {
				DisconnectFunction(signalActivationViewModel.SafetyFunctionInfo);
			}
		}

		void SignalConnectionBase_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			SignalConnectionBaseViewModel<TSafetyFunctionInfo> signalConnectionBaseViewModel = sender as SignalConnectionBaseViewModel<TSafetyFunctionInfo>;

			if(signalConnectionBaseViewModel == null) {
				return;
			}

			UpdateConnections(signalConnectionBaseViewModel);
		}

		void SafetyFunctionInfo_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			UpdateDescription();
		}


	}

	/// <summary>
	/// One safety function's choice of signal. Only signalId is undoable, and Signal resolves it
	/// through the subclass's SignalsCollection on every read.
	/// </summary>
	internal abstract class SignalConnectionBaseViewModel<TSafetyFunctionInfo> : UndoableViewModelBase, ISignalConnectionBase {

		[Undoable]
		int signalId;

		protected TSafetyFunctionInfo safetyFunctionInfo;
		public TSafetyFunctionInfo SafetyFunctionInfo { get { return safetyFunctionInfo; } }

		public abstract SignalsBaseViewModel<TSafetyFunctionInfo> SignalsCollection { get; }

		/// <summary>
		/// Marks "no signal"; no id in the shown banks equals it, so GetSignal returns null for it.
		/// </summary>
		public static readonly int NO_SIGNAL = -1;

		public int SignalId {
			get {
				return signalId;
			}
			// Equal values return early with no undo step or event. Backup is taken before the
			// write so undo restores the old id. Signal is raised too because it is derived from
			// the id.
			protected set {
				if(signalId == value) {
					return;
				}

				Backup(TranslatableStrings.Instance.UNDO_Edit_InputSignalId);

				signalId = value;

				RaisePropertyChanged("SignalId");
				RaisePropertyChanged("Signal");
			}
		}

		public SignalBaseViewModel<TSafetyFunctionInfo> Signal {
			get {
				if(SignalsCollection == null) {
					return null;
				}

				return SignalsCollection.GetSignal(SignalId);
			}
			// Null clears to NO_SIGNAL. TrySetSignal also returns false after redirecting to
			// another signal, so that case throws here even though SignalId already holds the
			// other signal's id.
			set {
				if(value == null) {
					SignalId = NO_SIGNAL;
					return;
				}

				if(!TrySetSignal(value)) {
					throw new ArgumentException("Unable to set signal");
				}
			}
		}

		protected SignalConnectionBaseViewModel(IUndoableObject undoRedoParent, TSafetyFunctionInfo safeFunctionInfo) : base(undoRedoParent) {
			this.safetyFunctionInfo = safeFunctionInfo;

			// The field starts at 0, so this assignment goes through the setter and its Backup
			// while undo/redo is suspended by the guard.
			using(new SuspendUndoRedoGuard(this)) {
				SignalId = NO_SIGNAL;
			}
		}

		/// <summary>
		/// False when there is no collection; an unknown id resolves to null and so also gives
		/// false.
		/// </summary>
		public bool TrySetSignal(int signalId) {
			if(SignalsCollection == null) {
				return false;
			}

			return TrySetSignal(SignalsCollection.GetSignal(signalId));
		}

		/// <summary>
		/// Returns true when already on that signal or after a clean set, including a non-full
		/// signal, which is taken without calling IsSignalCompatible. It returns false for null,
		/// for a full target while a signal is already held, when no free compatible signal exists,
		/// and after a redirect. Example: a connection with no signal asks for full signal 2 while
		/// signal 4 is the first free compatible one; a warning is logged, SignalId becomes 4, and
		/// the result is false.
		/// </summary>
		public bool TrySetSignal(SignalBaseViewModel<TSafetyFunctionInfo> signal) {
			if(signal == Signal) {
				return true;
			}

			if(signal == null) {
				return false;
			}

			bool bCleanSet = true;

			if(signal.IsFull) {
				if(Signal != null) {
					return false;
				}

				SignalBaseViewModel<TSafetyFunctionInfo> clone = GetFirstCompatibleSignal(SignalsCollection);

				if(clone == null) {
					return false;
				}

				Logger.AddMessage(new LogMessage(String.Format(TranslatableStrings.Instance.WARNING_SignalFullSwitchingToAnother_Format, safetyFunctionInfo.ToString(), signal.SignalId, clone.SignalId), AddinMainClass.LoggerCategory, LogMessageSeverity.Warning));
				signal = clone;
				bCleanSet = false;
			}

			SignalId = signal.SignalId;
			return bCleanSet;
		}

		public bool IsSignalCompatible(ISignalBase signal) {
			return signal is SignalBaseViewModel<TSafetyFunctionInfo> && IsSignalCompatible((SignalBaseViewModel<TSafetyFunctionInfo>)signal);
		}

		public abstract bool IsSignalCompatible(SignalBaseViewModel<TSafetyFunctionInfo> signal);

		protected virtual SignalBaseViewModel<TSafetyFunctionInfo> GetFirstCompatibleSignal(SignalsBaseViewModel<TSafetyFunctionInfo> signalsCollection) {
			foreach(var s in signalsCollection.Signals) {
				if(s.IsFull || !IsSignalCompatible(s)) {
					continue;
				}

				return s;
			}

			return null;
		}
	}

	/// <summary>
	/// The bank of signals for one mechanical unit group, created once and never resized.
	/// </summary>
	internal abstract class SignalsBaseViewModel<TSafetyFunctionInfo> : ViewModelBase {

		List<SignalBaseViewModel<TSafetyFunctionInfo>> signals;
		protected MechanicalUnitGroupViewModel mechanicalUnitGroup;

		protected abstract SignalBaseViewModel<TSafetyFunctionInfo> CreateSignal(int signalId);

		public IEnumerable<SignalBaseViewModel<TSafetyFunctionInfo>> Signals { get { return signals; } }
		public event EventHandler SignalChanged = delegate { };

		public SignalsBaseViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int numSignals, int signalIdOffset) {
			this.mechanicalUnitGroup = mechanicalUnitGroup;

			signals = new List<SignalBaseViewModel<TSafetyFunctionInfo>>();

			// Ids run from signalIdOffset to numSignals + signalIdOffset - 1; the shown subclasses
			// pass 8 and 1, giving ids 1 to 8.
			for(int i = signalIdOffset; i < numSignals + signalIdOffset; i++) {
				int signalId = i;

				// CreateSignal is called from the base constructor before any subclass constructor
				// body runs; it can use mechanicalUnitGroup only because that field is assigned
				// first.
				var signal = CreateSignal(signalId);
				signals.Add(signal);
				// Any property change on any signal is forwarded as a single SignalChanged with no
				// detail.
				signal.PropertyChanged += (o, a) => SignalChanged(this, EventArgs.Empty);
			}
		}

		public virtual SignalBaseViewModel<TSafetyFunctionInfo> GetSignal(int signalId) {
			return Signals.FirstOrDefault(s => s.SignalId == signalId);
		}
	}

	internal class ActivationSignalsViewModel : SignalsBaseViewModel<SafetyFunctionInfo> {
		public ActivationSignalsViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup) : base(mechanicalUnitGroup, 8, 1) {

		}

		protected override SignalBaseViewModel<SafetyFunctionInfo> CreateSignal(int signalId) {
			// Each activation signal gets 5 slots.
			return new ActivationSignalViewModel(mechanicalUnitGroup, signalId, 5);
		}
	}

	internal class ViolationSignalsViewModel : SignalsBaseViewModel<SafetyFunctionInfo> {
		public ViolationSignalsViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup) : base(mechanicalUnitGroup, 8, 1) {

		}

		protected override SignalBaseViewModel<SafetyFunctionInfo> CreateSignal(int signalId) {
			return new ViolationSignalViewModel(mechanicalUnitGroup, signalId, 5);
		}
	}

	internal class ActivationSignalConnectionViewModel : SignalConnectionBaseViewModel<SafetyFunctionInfo> {

		MechanicalUnitGroupViewModel mechanicalUnitGroup;

		/// <summary>
		/// Looked up through the group on every access rather than cached.
		/// </summary>
		public override SignalsBaseViewModel<SafetyFunctionInfo> SignalsCollection { get { return mechanicalUnitGroup.ActivationSignals; } }

		/// <summary>
		/// With useFirstCompatibleSignal, takes the lowest free compatible id. If there is none,
		/// TrySetSignal(null) matches the current null Signal, returns true, and the id stays
		/// NO_SIGNAL.
		/// </summary>
		public ActivationSignalConnectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safeFunctionInfo, bool useFirstCompatibleSignal = true) : base(undoRedoParent, safeFunctionInfo) {
			this.mechanicalUnitGroup = mechanicalUnitGroup;

			if(useFirstCompatibleSignal) {
				TrySetSignal(GetFirstCompatibleSignal(SignalsCollection));
			}
		}

		/// <summary>
		/// An unknown id resolves to null and leaves NO_SIGNAL; a full signal triggers the redirect
		/// in TrySetSignal.
		/// </summary>
		public ActivationSignalConnectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safeFunctionInfo, int signalId) : this(undoRedoParent, mechanicalUnitGroup, safeFunctionInfo, mechanicalUnitGroup.ActivationSignals.GetSignal(signalId)) { }

		protected ActivationSignalConnectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safeFunctionInfo, SignalBaseViewModel<SafetyFunctionInfo> signal) : base(undoRedoParent, safeFunctionInfo) {
			this.mechanicalUnitGroup = mechanicalUnitGroup;
			TrySetSignal(signal);
		}

		/// <summary>
		/// SST and STS functions may not share a signal; every other pairing is allowed. Example:
		/// an SST function is incompatible with a signal already holding any STS function.
		/// </summary>
		public override bool IsSignalCompatible(SignalBaseViewModel<SafetyFunctionInfo> signal) {
			if((safetyFunctionInfo.Type == SafetyFunctionType.SST && signal.ConnectedFunctions.Any(s => s.Type == SafetyFunctionType.STS)) ||
				(safetyFunctionInfo.Type == SafetyFunctionType.STS && signal.ConnectedFunctions.Any(s => s.Type == SafetyFunctionType.SST))) {
				return false;
			}

			return true;
		}
	}

	internal class OnOffActivationViewModel : UndoableViewModelBase {

		[Undoable]
		bool isOn;

		public bool IsOn {
			get {
				return isOn;
			}
			set {
				// Backup runs on every set, even when the value does not change; the constructor
				// writes the field directly, so no undo step is recorded there.
				Backup(TranslatableStrings.Instance.UNDO_Edit_OnOff);
				isOn = value;
				RaisePropertyChanged("IsOn");
			}
		}

		public OnOffActivationViewModel(IUndoableObject undoRedoParent, bool isOn) : base(undoRedoParent) {
			this.isOn = isOn;
		}
	}

	internal class ViolationSignalConnectionViewModel : SignalConnectionBaseViewModel<SafetyFunctionInfo> {

		MechanicalUnitGroupViewModel mechanicalUnitGroup;

		/// <summary>
		/// Violation connections use the group's output bank instead of the activation bank.
		/// </summary>
		public override SignalsBaseViewModel<SafetyFunctionInfo> SignalsCollection { get { return mechanicalUnitGroup.OutputSignals; } }

		public ViolationSignalConnectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safeFunctionInfo, bool useFirstCompatibleSignal = true) : base(undoRedoParent, safeFunctionInfo) {
			this.mechanicalUnitGroup = mechanicalUnitGroup;

			if(useFirstCompatibleSignal) {
				TrySetSignal(GetFirstCompatibleSignal(SignalsCollection));
			}
		}

		public ViolationSignalConnectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safeFunctionInfo, int signalId) : this(undoRedoParent, mechanicalUnitGroup, safeFunctionInfo, mechanicalUnitGroup.OutputSignals.GetSignal(signalId)) { }

		public ViolationSignalConnectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafetyFunctionInfo safeFunctionInfo, SignalBaseViewModel<SafetyFunctionInfo> signal) : base(undoRedoParent, safeFunctionInfo) {
			this.mechanicalUnitGroup = mechanicalUnitGroup;
			TrySetSignal(signal);
		}

		public override bool IsSignalCompatible(SignalBaseViewModel<SafetyFunctionInfo> signal) {
			// A signal is compatible only if it is empty or all of its functions share this
			// function's Type, so each output signal carries one function type.
			return !signal.ConnectedFunctions.Any() || signal.ConnectedFunctions.All(s => s.Type == safetyFunctionInfo.Type);
		}
	}

	internal class StopViolationViewModel : UndoableViewModelBase {

		[Undoable]
		StopModeType stopMode;

		public StopModeType StopMode {
			get {
				return stopMode;
			}
			set {
				Backup(TranslatableStrings.Instance.UNDO_Edit_StopMode);
				stopMode = value;
				RaisePropertyChanged("StopMode");
			}
		}

		public ObservableCollection<StopModeType> StopModes { get; private set; }

		public StopViolationViewModel(IUndoableObject undoRedoParent, StopModeType stopMode = StopModeType.PROTECTIVE) : base(undoRedoParent) {
			this.stopMode = stopMode;

			// Lists every StopModeType value for a picker.
			StopModes = new ObservableCollection<StopModeType>(Enum.GetValues(typeof(StopModeType)).Cast<StopModeType>());
		}

		/// <summary>
		/// An unparsable string falls back to NONE, while the other constructor defaults to
		/// PROTECTIVE.
		/// </summary>
		public StopViolationViewModel(IUndoableObject undoRedoParent, string stopMode) : this(undoRedoParent, TryParseStopMode(stopMode, StopModeType.NONE)) {
		}

		/// <summary>
		/// Enum.TryParse here is case-sensitive and also accepts numeric strings, even for
		/// undefined values; a null or unmatched string returns defaultStopMode.
		/// </summary>
		public static StopModeType TryParseStopMode(string str, StopModeType defaultStopMode) {
			StopModeType type;

			if(Enum.TryParse(str, out type)) {
				return type;
			}

			return defaultStopMode;
		}

		public void Dispose() {

		}
	}
}
