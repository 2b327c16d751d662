/*
 * Reads the RAPID tooldata constants of the robot's task from a connected controller and turns
 * each into a TCP matrix. Each entry can then copy its frame into a ToolViewModel as one undoable
 * step. A declaration is parsed by removing the brackets and splitting on commas into 19 fields:
 * robhold, then tool frame position and quaternion, then load data.
 */
using SafeMoveCommon.GUI;
using SafeMoveCommon.UndoRedo;
using RobotSymbolType = RobotStudio.Services.RobApi.RobSymbolType;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using System.ComponentModel;
using System.Globalization;
using ABB.Robotics.RobotStudio.Environment;
using System.Runtime.CompilerServices;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels {
	class ToolDataViewModel {
		public string Name { get; private set; }
		public Command LoadToolDataCommand { get; private set; }

		public Matrix4 TCPMatrix { get; private set; }
		static readonly char[] _separator = new char[] { ',' };
		static readonly CultureInfo _cultureInfo = CultureInfo.InvariantCulture;

		public ToolDataViewModel(string name, Matrix4 tcpMatrix) {
			Name = name;
			TCPMatrix = tcpMatrix;
			LoadToolDataCommand = new Command(this.LoadToolData);
		}

		private void LoadToolData(object obj) {
			var tool = obj as ToolViewModel;
			if (tool == null) {
				return;
			}

			// Position, orientation and description change together, so one undo restores all
			// three.
			UndoRedoHelper.PerformActionWithUndo(TranslatableStrings.Instance.UNDO_LoadToolData,
				() => {
					tool.TCP.Vector3 = TCPMatrix.Translation;
					tool.Orientation.Quaternion = TCPMatrix.Quaternion;

					// Only an empty or whitespace description is replaced, so text entered by the
					// user is kept.
					if (String.IsNullOrWhiteSpace(tool.Description))
						tool.Description = this.Name;
				}
			);
		}

		public override string ToString() {
			return this.Name;
		}

		public static async Task<IEnumerable<ToolDataViewModel>> GetTools(MechanicalUnitGroupViewModel mechanicalUnitGroup) {
			List<ToolDataViewModel> toolDataList = new List<ToolDataViewModel>();

			RobControllerConnection robConnection;
			// With no controller connection the list is empty.
			if (mechanicalUnitGroup.Controller.TryGetRobControllerConnection(out robConnection)) {
				var toolSearchProperties = new RobSymbolSearchProperties {
					GlobalVisibility = true,
					Recursive = true,
					DataType = "tooldata",
					SymbolTypes = RobotSymbolType.Constant,
					Url = @"/RAPID/" + mechanicalUnitGroup.Robot.TaskName + "/",
					SearchMethod = RobSymbolSearchMethod.Default
				};

				var tools = await robConnection.Rapid.SearchSymbols(toolSearchProperties);
				foreach (var tool in tools) {
					// Get the value of the toolData symbol
					string toolDataContent = await robConnection.RobData.TryGetValue(tool.Url);
					var toolDataValues = ToolDataDeclToArray(toolDataContent);
					// Skips only tools whose robhold field parses as false. A declaration that
					// cannot be parsed is still listed, and its matrix falls back to Identity.
					if (toolDataValues != null && toolDataValues[0] is bool && !((bool)toolDataValues[0])) {
						continue;
					} else {
						var toolMatrix = ToolDataDeclToMatrix(toolDataContent);
						var toolDataViewModel = new ToolDataViewModel(tool.Name, toolMatrix);
						toolDataList.Add(toolDataViewModel);
					}
				}
			}

			return toolDataList;
		}

		/// <summary>
		/// Removes every bracket and splits on commas; for "[TRUE,[[0,0,100],[1,0,0,0]],...]" the
		/// fields start TRUE,0,0,100,1,0,0,0.
		/// </summary>
		static string[] GetInitialExpressionElements(string expression, int numberElements) {
			string trim = expression.Replace("[", "").Replace("]", "");
			string[] elements = trim.Split(_separator, StringSplitOptions.None);
			return elements;
		}

		static Matrix4 ToolDataDeclToMatrix(string decl) {
			object[] element = ToolDataDeclToArray(decl);
			if (element != null) {
				// Fields 1 to 3 are the position, divided by 1000 (100 becomes 0.1); fields 4 to 7
				// are the quaternion.
				var t = new Matrix4(new Vector3((double)element[1] / 1000.0, (double)element[2] / 1000.0, (double)element[3] / 1000.0),
					new Quaternion((double)element[4], (double)element[5], (double)element[6], (double)element[7]));
				t.CleanRigid();
				// A NaN result gives Identity instead.
				return t.IsNaN ? Matrix4.Identity : t;
			}
			return Matrix4.Identity;
		}

		/// <summary>
		/// Converts the string representation of a ToolData declaration into an array.
		/// </summary>
		/// <param name="decl">The ToolData declaration as returned from the robot</param>
		/// <returns>Array containing the elements of the ToolData declaration or null if error</returns>
		static object[] ToolDataDeclToArray(string decl) {
			string[] values = GetInitialExpressionElements(decl, 19);

			// Fewer than 19 fields returns null; any fields past the 19th are ignored.
			if (values.Length < 19) {
				return null;
			}

			object[] toolData = new object[19];
			for (int i = 0; i < toolData.Length; i++) {
				// the robhold is at position 0 and expects a bool (true or false)
				if (i == 0) {
					bool robhold;
					// bool.TryParse ignores case, so the RAPID TRUE and FALSE are accepted.
					if (!bool.TryParse(values[i], out robhold)) {
						return null;
					}
					toolData[i] = robhold;
				} else {
					double num;
					// Parses with the invariant culture, because the values always use '.' as the
					// decimal point; a NaN value rejects the whole declaration.
					if (!double.TryParse(values[i], NumberStyles.Float, _cultureInfo, out num) || double.IsNaN(num)) {
						return null;
					}
					toolData[i] = num;
				}
			}

			return toolData;
		}

		// A trick to get a useful TCP matrix for tool0 without having to bother to create a ToolDataTypeInternal
		public static ToolDataViewModel Tool0 = new ToolDataViewModel("tool0", Matrix4.Identity);
	}
}
