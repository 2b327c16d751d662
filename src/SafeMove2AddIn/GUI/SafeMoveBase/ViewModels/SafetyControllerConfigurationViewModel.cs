/*
 * Holds the configuration tree root for one safety controller: its identity, its connection state
 * and the mechanical unit groups found on it, keyed by drive module. ReadCFGValues looks up the
 * controller by SystemId and rebuilds the groups from the drive modules the motion system reports,
 * calling the derived CreateEmptyMechanicalUnitGroup for each one. It then picks the tree header
 * from the controller type. ControllerRestarted replaces the identity and hands over to the
 * derived ControllerRestartedInternal. Setting IsControllerConnected swaps the tree icon, and
 * Dispose removes and disposes the groups before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;
using SafeMove2AddIn.SafeMove;
using SafeMove2AddIn.Services;
using SafeMove2AddIn.WorkspaceSharing;
using SafeMoveCommon;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.Collections;
using System.Windows.Media;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
	internal abstract class SafetyControllerConfigurationViewModel : VisualGeometryTreeNodeCollectionViewModel<MechanicalUnitGroupViewModel>, IDisposable
	{
		#region Properties
		public Guid SystemId { get; private set; }

		public string SystemName { get; private set; }

		public string ControllerName { get; private set; }

		public bool IsStationVC { get; private set; }

		public bool IsRC { get; private set; }


		public NotificationEnumerable<MechanicalUnitGroupViewModel> MechanicalUnitGroups
		{
			get { return mechanicalUnitGroups; }
		}

		public NumberRange DriveModuleNumbering { get; private set; }

		#endregion

		#region SafeCheck specific properties
		public abstract int ConfigurationMajorVersion { get; }

		public abstract int ConfigurationMinorVersion { get; }

		public abstract int MaximumVerticesInZones { get; }

		public abstract string SafetyConfigurationBasePath { get; }

		public abstract ElogParser ElogParser { get; }

        public bool IsControllerConnected
        {
            get { return isControllerConnected; }
            set
            {
                // Assigning the current value does nothing, so the icon hook and the notification
                // run only on a real change. The hook runs before the notification, so listeners
                // already see the new image.
                if (value == isControllerConnected)
                {
                    return;
                }

                isControllerConnected = value;
                IsControllerConnectedChanged();
                OnPropertyChanged( "IsControllerConnected" );
            }
        }
        #endregion
        #region Commands

        public ElogProvider ElogProvider { get; protected set; }
        #endregion

        #region Construction/Initialization

        protected SafetyControllerConfigurationViewModel( Guid systemId, string systemName, string controllerName, NumberRange driveModuleNumbering )
            : base( null )
        {
            // Both headers are static and shared by all instances; only the first constructor
            // creates them.
            if ( networkHeader == null )
            {
                networkHeader = new WpfTreeHeader( TranslatableStrings.Instance.CAPTION_TreeHeader_Network, 0, null );
            }

            if ( currentStationHeader == null )
            {
                currentStationHeader = new WpfTreeHeader( TranslatableStrings.Instance.CAPTION_TreeHeader_CurrentStation, 1, null );
            }

            DriveModuleNumbering = driveModuleNumbering;

			SystemId = systemId;
			SystemName = systemName;
			ControllerName = controllerName;

			// The set is sized from driveModuleNumbering's Count and Offset, the same range that
			// GetAvailableDriveModules filters to.
			mechanicalUnitGroups = new SafeFunctionSet<MechanicalUnitGroupViewModel>( driveModuleNumbering.Count, driveModuleNumbering.Offset, true );

			// The field is written directly, so IsControllerConnectedChanged does not run from the
			// constructor. The connected icon set below matches this starting state.
			isControllerConnected = true;
			disconnectedControllerImage = ImageHelper.LoadWPFImage( "Controller_16.png", ValleTia.GUISupport.TreeImageOverlay.CancelIcon );
			connectedControllerImage = ImageHelper.LoadWPFImage( "Controller_16.png" );
			Tag = this;
			Image = connectedControllerImage;

			InitializeConfigurationCategory( null, MechanicalUnitGroups );
		}


		/// <summary>
		/// The identity is replaced before the derived refresh runs, so ControllerRestartedInternal
		/// and lookups through SystemId use the new system.
		/// </summary>
		public async Task ControllerRestarted( Guid systemId, string systemName, string controllerName )
		{
			SystemId = systemId;
			SystemName = systemName;
			ControllerName = controllerName;
			await ControllerRestartedInternal();
		}
		#endregion

		#region Public Interface

		/// <summary>
		/// Reads the motion system values from the CFG files and sets the corresponding properties.
		/// The results are only stored in the properties and should not be directly applied to the active station.
		/// </summary>
		protected virtual async Task ReadCFGValues()
		{
			ControllerObjectReference controllerRef;
			// Throws ArgumentException when no controller reference exists for SystemId.
			if (SafetyControllerManager.Instance.TryGetControllerObjectReference( SystemId, out controllerRef ))
			{
				RobControllerConnection connection = controllerRef.RobControllerConnection;

				IEnumerable<int> driveModules = await GetAvailableDriveModules( connection );
				// The groups are cleared and recreated on every read. A drive module for which
				// CreateEmptyMechanicalUnitGroup returns null is skipped, not added.
				mechanicalUnitGroups.Clear();
				foreach (int driveModule in driveModules)
				{
					MechanicalUnitGroupViewModel newMechanicalUnitGroup = await CreateEmptyMechanicalUnitGroup( connection, driveModule );
					if (newMechanicalUnitGroup != null)
					{
						mechanicalUnitGroups.Add( newMechanicalUnitGroup );
					}
				}


				// A remote controller sets IsRC, but only a virtual one changes the header; every
				// other type goes under the network header.
				IsRC = controllerRef.ControllerType == ABB.Robotics.RobotStudio.Controllers.ControllerType.RemoteController;
				IsStationVC = controllerRef.ControllerType == ABB.Robotics.RobotStudio.Controllers.ControllerType.Virtual;

				// First throws when no group was created, so a virtual controller needs at least
				// one drive module in range.
				if (IsStationVC)
				{
					//If we are a station VC, we implicitly want to work with the first MechanicalUnitGroup (in most cases there will be only one!)
					remoteSelectedMechanicalUnitGroup = MechanicalUnitGroups.First();
					Header = currentStationHeader;
				}
				else
				{
					Header = networkHeader;
				}

			}
			else
			{
				throw new ArgumentException( "Could not find Controller, cannot update CFG values" );
			}
		}

		protected async Task<IEnumerable<int>> GetAvailableDriveModules( RobControllerConnection connection )
		{
			RobMechUnitData[] robMechUnitDatas = await connection.Motion.GetMechanicalUnitsData();
			// Raw module numbers are shifted by Offset, kept only below Count + Offset, then
			// deduplicated, because several units can report the same module. For example, with
			// Offset 1 and Count 4, raw modules 0, 0, 1 and 5 become 1, 1, 2 and 6. The filter
			// leaves 1, 1 and 2, and deduplication gives 1 and 2.
			return robMechUnitDatas.Select(( m ) => m.driveModule + DriveModuleNumbering.Offset ).Where(( dm ) => dm < (DriveModuleNumbering.Count + DriveModuleNumbering.Offset)).Distinct();
		}

		#endregion

		#region Private implementation

		public bool TryGetRobControllerConnection(out RobControllerConnection connection)
		{
			return SafetyControllerManager.Instance.TryGetRobControllerConnection(SystemId, out connection);
		}

		protected abstract Task ControllerRestartedInternal();

		/// <summary>
		/// A group with the matching DriveModuleId but of a type other than T gives false, because
		/// the as cast yields null.
		/// </summary>
		public bool TryGetMechanicalUnitGroup<T>( int driveModuleId, out T mechanicalUnitGroup) where T : MechanicalUnitGroupViewModel
		{
			mechanicalUnitGroup = MechanicalUnitGroups.FirstOrDefault( ( m ) => m.DriveModuleId == driveModuleId ) as T;
			return mechanicalUnitGroup != null;
		}


		private static WpfTreeHeader currentStationHeader;
		private static WpfTreeHeader networkHeader;

		private MechanicalUnitGroupViewModel remoteSelectedMechanicalUnitGroup;

		protected abstract Task<MechanicalUnitGroupViewModel> CreateEmptyMechanicalUnitGroup( RobControllerConnection connection, int driveModuleId );

		protected readonly SafeFunctionSet<MechanicalUnitGroupViewModel> mechanicalUnitGroups;


		private bool isControllerConnected;
		private ImageSource disconnectedControllerImage;
		private ImageSource connectedControllerImage;
		/// <summary>
		/// Runs from the IsControllerConnected setter after the field has changed, so
		/// IsControllerConnected already holds the new state here.
		/// </summary>
		protected virtual void IsControllerConnectedChanged()
		{
			if (IsControllerConnected)
			{
				Image = connectedControllerImage;
			}
			else
			{
				Image = disconnectedControllerImage;
			}
		}

        public override void Dispose()
        {
            // Iterates over a copy because groups are removed from the set inside the loop. Each
            // removal and dispose runs with undo recording suspended for that group.
            foreach (MechanicalUnitGroupViewModel mechanicalUnitGroup in MechanicalUnitGroups.ToArray())
            {
                using (new SafeMoveCommon.UndoRedo.SuspendUndoRedoGuard( (mechanicalUnitGroup) ))
                {
                    mechanicalUnitGroups.Remove(mechanicalUnitGroup);
                    mechanicalUnitGroup.Dispose();
                }
            }
            base.Dispose();
        }

		#endregion
    }
}
