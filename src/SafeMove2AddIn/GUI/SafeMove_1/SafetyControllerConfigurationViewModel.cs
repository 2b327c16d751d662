/*
 * Builds a SafeMove 1 safety configuration for a connected robot controller and keeps it in step
 * with the controller, with one mechanical unit group per drive module. Creating it first reads
 * controller values: a fresh event log provider, the highest SafeMove version each drive module
 * supports, and the INTERNAL folder path. It then loads each group from its psc_user_<id>.sxml
 * file on the controller, where that file exists. The per-module version map decides whether a
 * group is built with the 1.0 or the 1.1 view model. Loads run with undo/redo suspended and end by
 * clearing the SafeMove undo history.
 */
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.ELog.SafeMove1;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations;
using SafeMoveConfigurations.Versions._1;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Controllers;
using MechanicalUnitGroupViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel;

namespace SafeMove2AddIn.GUI.SafeMove_1
{
	internal class SafetyControllerConfigurationViewModel : SafeMoveBase.ViewModels.SafetyControllerConfigurationViewModel
	{
		public const string remoteSafetyControllerDirectory = "/OPTIONS/PSC";
		public const string configurationFileBaseName = "psc_user_";
		public const string configurationFileExtension = ".sxml";

		/// <summary>
		/// Filled by ReadCFGValues. A drive module missing here is built as MIN_VAL by
		/// CreateEmptyMechanicalUnitGroup and is rejected by IsVersionSupported for every version.
		/// </summary>
		private Dictionary<int, SafeMoveVersion> driveModuleHighestSafeMoveVersionMap;
		/// <summary>
		/// Set only when ReadCFGValues has a connection. While it is null,
		/// SafetyConfigurationBasePath becomes just "/OPTIONS/PSC/", because concatenating null
		/// yields an empty string.
		/// </summary>
		private string internalFolderPath;

		private ELogLogger elogLogger;
		private SafeMove1ELogParser elogParser;

		/// <summary>
		/// Reads controller values before returning, so the version map and paths are ready, but
		/// loads no configuration file.
		/// </summary>
		public static async Task<SafetyControllerConfigurationViewModel> CreateEmptyConfiguration(Guid systemId, string systemName, string controllerName)
		{
			var config = new SafetyControllerConfigurationViewModel(systemId, systemName, controllerName);
			await config.ReadCFGValues();
			return config;
		}

		public static async Task <SafetyControllerConfigurationViewModel> LoadOrCreateConfiguration(ControllerObjectReference controllerObjectReference)
		{
			// LoadConfig fills each group from its controller file where one exists. Groups
			// without a file stay as created.
			var config = await CreateEmptyConfiguration(controllerObjectReference.SystemId, controllerObjectReference.RobControllerConnection.ControllerInfo.SystemName, controllerObjectReference.RobControllerConnection.ControllerInfo.ControllerName);

			await config.LoadConfig();
			return config;
		}

		public override int ConfigurationMajorVersion { get { return 1; } }

		public override int ConfigurationMinorVersion { get { return 0; } }

		public override int MaximumVerticesInZones { get { return 8; } }

		/// <summary>
		/// With INTERNAL set to &lt;internal&gt;, this gives "&lt;internal&gt;/OPTIONS/PSC/", and
		/// drive module 2's file is then "&lt;internal&gt;/OPTIONS/PSC/psc_user_2.sxml".
		/// </summary>
		public override string SafetyConfigurationBasePath { get { return internalFolderPath + remoteSafetyControllerDirectory + "/"; } }

		public override ElogParser ElogParser { get { return elogParser; } }

		protected SafetyControllerConfigurationViewModel(Guid systemId, string systemName, string controllerName)
			: base(systemId, systemName, controllerName, new NumberRange(1, 4))
		{
			Text = systemName;
			driveModuleHighestSafeMoveVersionMap = new Dictionary<int, SafeMoveVersion>();
		}

		/// <summary>
		/// Captures each group's current data model before ReadCFGValues and reapplies it
		/// afterwards without forced replacement. A group is therefore rebuilt only when the
		/// captured data's version differs from the group's version.
		/// </summary>
		protected override async Task ControllerRestartedInternal()
		{
			Dictionary<int, Seal> driveModuleToSealDict = new Dictionary<int, Seal>();
			foreach (MechanicalUnitGroupViewModel mechanicalUnitGroup in MechanicalUnitGroups)
			{
				// Add throws if two groups share a drive module id.
				driveModuleToSealDict.Add(mechanicalUnitGroup.DriveModuleId, mechanicalUnitGroup.GetDataModel(mechanicalUnitGroup.ReportPin));
			}

			await ReadCFGValues();

			// ToArray is needed because reloading can replace entries in MechanicalUnitGroups
			// while the loop runs.
			foreach (MechanicalUnitGroupViewModel mechanicalUnitGroup in MechanicalUnitGroups.ToArray())
			{
				// Throws KeyNotFoundException if re-reading produced a group for a drive module
				// that had no group before the restart.
				var seal = driveModuleToSealDict[mechanicalUnitGroup.DriveModuleId];
				await LoadConfigForMechanicalUnitGroup(mechanicalUnitGroup.DriveModuleId, seal, false);
			}
		}

		protected override async Task ReadCFGValues()
		{
			if (TryGetRobControllerConnection(out RobControllerConnection connection))
			{
				// Disposes the old logger and provider before creating new ones, so repeated calls
				// after restarts do not keep earlier instances alive.
				elogLogger?.Dispose();
				ElogProvider?.Dispose();
				ElogProvider = await ElogProvider.Create(connection, 2, 450u, 494u);
				elogLogger = new ELogLogger(ElogProvider);

				IEnumerable<int> installedDriveModules = await GetAvailableDriveModules(connection);
				foreach (int driveModuleId in installedDriveModules)
				{
					// Entries for installed modules are overwritten. Entries for modules no longer
					// reported keep their earlier value.
					driveModuleHighestSafeMoveVersionMap[driveModuleId] = await GetHighestSafeMoveVersion(connection, driveModuleId);
				}

				internalFolderPath = await connection.GetEnvironmentVariable("INTERNAL");
			}

			// Runs after the version map is updated, and CreateEmptyMechanicalUnitGroup reads that
			// map.
			await base.ReadCFGValues();

			// Without a connection on the first call there is no provider, so elogParser and
			// ElogParser stay null.
			if (ElogProvider != null)
			{
				elogParser?.Dispose();
				elogParser = new SafeMove1ELogParser(ElogProvider, this);
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			elogLogger?.Dispose();

			ElogProvider?.Dispose();

			// Only the parser reference is cleared; the logger and provider fields keep their
			// disposed instances.
			if (elogParser != null)
			{
				elogParser.Dispose();
				elogParser = null;
			}
		}

		public string GetSafetyConfigurationFilename(int driveModuleId)
		{
			// For example, drive module 3 gives "psc_user_3.sxml".
			return $"{configurationFileBaseName}{driveModuleId}{configurationFileExtension}";
		}

		public string GetSafetyConfigurationFullPath(int driveModuleId)
		{
			return SafetyConfigurationBasePath + GetSafetyConfigurationFilename(driveModuleId);
		}

		/// <summary>
		/// Returns true when the controller file differs from the in-memory model, and also when
		/// reading or comparing throws. Returns false when there is no connection or the two match.
		/// </summary>
		public async Task<bool> HasChanges(MechanicalUnitGroupViewModel mechanicalUnitGroup)
		{
			if (TryGetRobControllerConnection(out RobControllerConnection connection))
			{
				try
				{
					var seal = await ReadConfiguration(mechanicalUnitGroup.DriveModuleId, connection);

					if (!ConfigurationComparer.AreEqual(mechanicalUnitGroup.GetDataModel(mechanicalUnitGroup.ReportPin), seal))
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogException(ex);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Stores a new empty group of the requested version under the drive module, replacing any
		/// existing one. MIN_VAL builds the 1.0 view model; any other version builds the 1.1 one.
		/// </summary>
		internal async Task ReplaceOrCreateEmptyConfiguration(SafeMoveVersion version, int driveModuleId)
		{
			if (!IsVersionSupported(version, driveModuleId))
			{
				throw new NotSupportedException($"Cannot create a configuration with version {version} for drive module {driveModuleId} that format is not supported");
			}

			if (!TryGetRobControllerConnection(out RobControllerConnection connection))
			{
				throw new InvalidOperationException("Could not connect to robot controller");
			}

			MechanicalUnitGroupViewModel mechanicalUnitGroup = (version == SafeMoveVersion.MIN_VAL) ?
				await MechanicalUnitGroupViewModel.CreateEmptyMechanicalUnitGroup(connection, this, driveModuleId) :
				await SafeMove_1._1.ViewModels.MechanicalUnitGroupViewModel.CreateEmptyMechanicalUnitGroup(connection, this, driveModuleId);

			mechanicalUnitGroups[driveModuleId] = mechanicalUnitGroup;
		}

		/// <summary>
		/// An unknown drive module defaults to MIN_VAL and so gets the 1.0 view model.
		/// </summary>
		protected override async Task<SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel> CreateEmptyMechanicalUnitGroup(RobControllerConnection connection, int driveModuleId)
		{
			SafeMoveVersion version;
			if (!driveModuleHighestSafeMoveVersionMap.TryGetValue(driveModuleId, out version))
			{
				version = SafeMoveVersion.MIN_VAL;
			}

			return (version == SafeMoveVersion.MIN_VAL) ?
				await MechanicalUnitGroupViewModel.CreateEmptyMechanicalUnitGroup(connection, this, driveModuleId) :
				await SafeMove_1._1.ViewModels.MechanicalUnitGroupViewModel.CreateEmptyMechanicalUnitGroup(connection, this, driveModuleId);
		}

		/// <summary>
		/// A module whose highest version is MAX_VAL accepts both versions, and one whose highest
		/// is MIN_VAL accepts only MIN_VAL. A module absent from the map accepts none.
		/// </summary>
		internal bool IsVersionSupported(SafeMoveVersion version, int driveModuleId)
		{
			if (driveModuleHighestSafeMoveVersionMap.TryGetValue(driveModuleId, out SafeMoveVersion highestSafeMoveVersion))
			{
				return (version == SafeMoveVersion.MIN_VAL) || (highestSafeMoveVersion != SafeMoveVersion.MIN_VAL);
			}

			return false;
		}

		/// <summary>
		/// Always replaces the group with a fresh one before loading. The FileStream constructor
		/// throws if the local file does not exist.
		/// </summary>
		internal async Task LoadConfigForMechanicalUnitGroup(int driveModuleId, string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				var seal = Seal.Deserialize(stream);

				await LoadConfigForMechanicalUnitGroup(driveModuleId, seal, true);
			}
		}

		internal async Task LoadControllerConfigForMechanicalUnitGroup(int driveModuleId)
		{
			if (!TryGetRobControllerConnection(out RobControllerConnection connection))
			{
				throw new ArgumentException("Could not connect to controller: " + SystemId);
			}

			await LoadControllerConfigForMechanicalUnitGroup(driveModuleId, connection);
		}

		/// <summary>
		/// With alwaysReplace, the group is recreated empty before loading, so no earlier values
		/// survive. Otherwise the existing group is reused unless the file's version differs from
		/// it.
		/// </summary>
		private async Task LoadConfigForMechanicalUnitGroup(int driveModuleId, Seal seal, bool alwaysReplace)
		{
			MechanicalUnitGroupViewModel mechanicalUnitGroup = MechanicalUnitGroups.FirstOrDefault(m => m.DriveModuleId == driveModuleId) as MechanicalUnitGroupViewModel;
			if (mechanicalUnitGroup == null)
			{
				throw new ArgumentException($"There is no mechanical unit group with drive module id {driveModuleId}");
			}

			// A PSC_ConfigVersion of "1.0.0" maps to MIN_VAL; any other string, including null,
			// maps to MAX_VAL.
			var configurationVersionFromFile = ConvertVersionStringToEnum(seal.SafetyControllerUserData.PSC_ConfigVersion);

			if (alwaysReplace || configurationVersionFromFile != mechanicalUnitGroup.Version)
			{
				await ReplaceOrCreateEmptyConfiguration(configurationVersionFromFile, mechanicalUnitGroup.DriveModuleId);
				// Looked up again because ReplaceOrCreateEmptyConfiguration stored a new object
				// for this drive module.
				mechanicalUnitGroup = MechanicalUnitGroups.FirstOrDefault(m => m.DriveModuleId == driveModuleId) as MechanicalUnitGroupViewModel;
			}

			// Suspending undo/redo keeps the bulk load from being recorded as user edits.
			using (new SuspendUndoRedoGuard(mechanicalUnitGroup))
			{
				mechanicalUnitGroup.LoadConfig(seal);
			}

			UndoRedoHelper.ClearSafeMoveUndos();
		}

		/// <summary>
		/// Errors are logged and swallowed. When no file exists the group is left unchanged.
		/// </summary>
		private async Task LoadControllerConfigForMechanicalUnitGroup(int driveModuleId, RobControllerConnection connection)
		{
			try
			{
				Seal seal = await ReadConfiguration(driveModuleId, connection);

				if (seal != null)
				{
					await LoadConfigForMechanicalUnitGroup(driveModuleId, seal, true);
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Returns null when the controller has no configuration file for the drive module.
		/// </summary>
		private async Task<Seal> ReadConfiguration(int driveModuleId, RobControllerConnection connection)
		{
			string configurationFilename = GetSafetyConfigurationFilename(driveModuleId);

			if (await SafetyControllerFileTransfer.FileExists(this, configurationFilename))
			{
				using (Stream stream = await SafetyControllerFileTransfer.GetStream(this, configurationFilename))
				{
					return Seal.Deserialize(stream);
				}
			}

			return null;
		}

		private async Task LoadConfig()
		{

			if (!TryGetRobControllerConnection(out RobControllerConnection connection))
			{
				throw new ArgumentException("Could not connect to controller: " + SystemId);
			}

			try
			{
				// ToArray is needed because each load replaces the group in the collection.
				foreach (MechanicalUnitGroupViewModel mechanicalUnitGroup in MechanicalUnitGroups.ToArray())
				{
					await LoadControllerConfigForMechanicalUnitGroup(mechanicalUnitGroup.DriveModuleId, connection);
				}
			}
			catch(Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Checks in order: RobotWare 5 below minor version 13 gives MIN_VAL; a Virtual or Physical
		/// controller type gives MAX_VAL; otherwise the safety controller's software version and
		/// revision are read from the controller's device data.
		/// </summary>
		private async Task<SafeMoveVersion> GetHighestSafeMoveVersion(RobControllerConnection connection, int driveModuleId)
		{
			if ((connection.ControllerInfo.RobotWareVersion.Major == 5) && (connection.ControllerInfo.RobotWareVersion.Minor < 13))
			{
				return SafeMoveVersion.MIN_VAL;
			}

			switch (connection.ControllerInfo.Type)
			{
				case RobCtrlType.Virtual:
				case RobCtrlType.Physical:
					return SafeMoveVersion.MAX_VAL;
			}

			try
			{
				string psc = string.Empty;
				string pscPath = string.Empty;
				string pscVerUrl = string.Empty;
				string pscRevUrl = string.Empty;
				string psc_SW_Ver = string.Empty;
				string psc_SW_Rev = string.Empty;
				int DriveSystemId = driveModuleId;

				psc += "/DEVICES/HW_DEVICES/CONTROLLER/";
				// For drive module 1:
				// ".../DRIVE_SYSTEM1/CPU_AND_MEM_DRV1/SAFETY_CONTROLLER_1/PROPERTY_PSC1_SW_",
				// followed by VER or REV.
				pscPath = string.Format("{0}DRIVE_SYSTEM{1}/CPU_AND_MEM_DRV{1}/SAFETY_CONTROLLER_{1}/PROPERTY_PSC{1}_SW_", psc, DriveSystemId);
				pscVerUrl = pscPath + "VER";
				pscRevUrl = pscPath + "REV";
				psc_SW_Ver = await connection.RobData.GetValue(pscVerUrl);
				psc_SW_Rev = await connection.RobData.GetValue(pscRevUrl);

				// Version 0 with revision 235 gives MAX_VAL, version 0 with revision 234 gives
				// MIN_VAL, and version 1 with any revision gives MAX_VAL.
				if ((int.Parse(psc_SW_Ver) == 0 && int.Parse(psc_SW_Rev) >= 235) || (int.Parse(psc_SW_Ver) > 0))
				{
					return SafeMoveVersion.MAX_VAL;
				}
				else
				{
					return SafeMoveVersion.MIN_VAL;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a non-numeric value that int.Parse rejects, gives
				// MAX_VAL.
				ApplicationLogger.LogException(ex, false);

				return SafeMoveVersion.MAX_VAL;
			}
		}

		private SafeMoveVersion ConvertVersionStringToEnum(string versionString)
		{
			if (versionString != null && versionString.Equals("1.0.0"))
			{
				return SafeMoveVersion.MIN_VAL;
			}

			return SafeMoveVersion.MAX_VAL;
		}
	}
}
