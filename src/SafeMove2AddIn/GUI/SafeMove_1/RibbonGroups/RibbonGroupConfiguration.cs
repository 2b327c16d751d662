/*
 * Builds the SafeMove 1.0 configuration ribbon group and carries out its file and controller
 * actions for the currently selected mechanical unit group. The inherited base class calls the
 * overridden Save, Open, Restore, Read, Write and ResetToFactorySettings methods. Each one works
 * on a MechanicalUnitGroupViewModel and its Controller. Most controller paths follow the same
 * order: transfer or load a configuration for the group's DriveModuleId, offer a controller
 * restart, then call SelectMechanicalUnit. Writing first renders an XSL report stamped with a
 * random pin, and the file is transferred only if the user accepts that report.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.Extensions;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.Windows;
using SafeMove2AddIn.Images;
using SafeMoveCommon.GUI;
using SafeMoveConfigurations.Versions._1;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Xsl;
using Options = ABB.Robotics.RobotStudio.Options;

namespace SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups
{
    /// <summary>
    /// Ribbon group specialised for the SafeMove 1.0 view model; the generic base supplies the
    /// shared dialogs (openFileDialog), the popupFileConfiguration menu and helpers such as
    /// RestartControllerWithQuestion and SelectMechanicalUnit.
    /// </summary>
    internal class RibbonGroupConfiguration : SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups.RibbonGroupConfiguration<SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel>
    {
        public RibbonGroupConfiguration(RibbonTab ribbonTab) : base(ribbonTab) { }

        #region Initialization

        /// <summary>
        /// Adds a "New" popup with one button per supported version to the inherited file popup;
        /// each button's ExecuteCommand passes its own SafeMoveVersion to CreateNewConfiguration.
        /// </summary>
        protected override void InitializeInternal()
        {
            //List all SafeMove configuration versions that SafeMove 1.0 Safety Apps supports in correct order (from highest version to lowest)

            CommandBarButton createNewSafeMoveConfigurationVersion10 = new CommandBarButton("btnNewSafeMove10Configuration",
                string.Format(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_Version_Format, "1.0"))
            {
                DefaultEnabled = true,
                Image = ImageHelper.LoadImage("NewSafetyConfiguration_16.png"),
                LargeImage = ImageHelper.LoadImage("NewSafetyConfiguration_32.png")
            };
            // The 1.0 button reuses the base-class check on the active group's type, while the 1.1
            // button below uses its own drive-module version check.
            createNewSafeMoveConfigurationVersion10.UpdateCommandUI += new UpdateCommandUIEventHandler(IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI);
            createNewSafeMoveConfigurationVersion10.ExecuteCommand += (o, a) => CreateNewConfiguration(SafeMoveVersion.SafeMove10);


            CommandBarButton createNewSafeMoveConfigurationVersion11 = new CommandBarButton("btnNewSafeMove11Configuration",
                string.Format(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_Version_Format, "1.1"))
            {
                DefaultEnabled = true,
                Image = ImageHelper.LoadImage("NewSafetyConfiguration_16.png"),
                LargeImage = ImageHelper.LoadImage("NewSafetyConfiguration_32.png")
            };
            createNewSafeMoveConfigurationVersion11.UpdateCommandUI += new UpdateCommandUIEventHandler(DriveModuleSupportsVersion1_1_UpdateCommandUI);
            createNewSafeMoveConfigurationVersion11.ExecuteCommand += (o, a) => CreateNewConfiguration(SafeMoveVersion.SafeMove11);

            CommandBarPopup popupNewConfiguration = new CommandBarPopup("btnNewConfiguration", SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_New)
            {
                Enabled = CommandBarPopupEnableMode.Default,
                Image = ImageHelper.LoadImage("NewSafetyConfiguration_16.png"),
                LargeImage = ImageHelper.LoadImage("NewSafetyConfiguration_32.png")
            };

            // The 1.1 button is added before 1.0 so the popup lists versions from highest to
            // lowest, as the comment at the top of this method requires.
            popupNewConfiguration.Controls.Add(createNewSafeMoveConfigurationVersion11);
            popupNewConfiguration.Controls.Add(createNewSafeMoveConfigurationVersion10);

            popupFileConfiguration.Controls.Add(popupNewConfiguration);
        }

        #endregion Initialization

        #region Implementation of abstract inherited methods

        /// <summary>
        /// Returns the view model's own result, so a false from SaveToFile reaches the base class
        /// unchanged.
        /// </summary>
        protected override bool SaveConfiguration(MechanicalUnitGroupViewModel mechanicalUnitGroup, string filename)
        {
            return mechanicalUnitGroup.SaveToFile(filename);
        }

        /// <summary>
        /// Loads a configuration file into the controller for the group's drive module, then
        /// selects that unit; the three caught exception types each map to their own localized
        /// error message, and any other exception propagates to the caller.
        /// </summary>
        protected override async Task OpenConfiguration(MechanicalUnitGroupViewModel mechanicalUnitGroup, string filename)
        {
            try
            {
                // The path passed here is read from the shared openFileDialog, not from the
                // filename parameter.
                await mechanicalUnitGroup.Controller.LoadConfigForMechanicalUnitGroup(mechanicalUnitGroup.DriveModuleId, openFileDialog.FileName);
                SelectMechanicalUnit(mechanicalUnitGroup.Controller, mechanicalUnitGroup.DriveModuleId);
            }
            catch (IOException ioe)
            {
                ApplicationLogger.LogException(ioe);
                MockableMessageBox.Show(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_FailedToOpenFile, SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR,
                    MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (NotSupportedException nse)
            {
                ApplicationLogger.LogException(nse);
                MockableMessageBox.Show(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_VersionNotSupported, SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR,
                    MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (InvalidOperationException vioe)
            {
                ApplicationLogger.LogException(vioe);
                MockableMessageBox.Show(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_UnableToGetControllerConnection, SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR,
                    MessageBoxButton.OK, MessageBoxImage.None);
            }
        }
        /// <summary>
        /// Lets the user pick a psc_user_N.sxml file, shows its read-back checksum for
        /// confirmation, then copies it to the controller as the group's safety configuration file.
        /// </summary>
        protected override async Task RestoreConfiguration(MechanicalUnitGroupViewModel mechanicalUnitGroup, RobControllerConnection connection)
        {
            // These settings are applied to the shared openFileDialog each time, so they replace
            // any filter or default name a previous action left on it.
            openFileDialog.DefaultExt = "*.sxml";
            openFileDialog.FileName = "psc_user_*.sxml";
            openFileDialog.Filter = "SXML files(*.sxml)|*.sxml";

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // "psc_user_" is 9 characters long, so index 9 is the character right after the
                // prefix; "psc_user_2.sxml" passes, "psc_user_5.sxml" does not. Any name that
                // passes both the prefix and the suffix test is at least 14 characters long, so
                // index 9 always exists.
                if (openFileDialog.SafeFileName.StartsWith("psc_user_", StringComparison.InvariantCultureIgnoreCase) &&
                    openFileDialog.SafeFileName.EndsWith(".sxml", StringComparison.InvariantCultureIgnoreCase) &&
                    ((openFileDialog.SafeFileName[9] == '1') || (openFileDialog.SafeFileName[9] == '2') ||
                     (openFileDialog.SafeFileName[9] == '3') || (openFileDialog.SafeFileName[9] == '4')))
                {
                    try
                    {
                        using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                        {
                            // The file is only parsed here to read the seal; the transfer below
                            // uses the file path, not this stream.
                            Seal seal = Seal.Deserialize(fs);
                            string chckSum = seal.CheckSumReadBack;
                            // An empty read-back checksum ends the restore silently, without a
                            // question or an error.
                            if (!chckSum.Equals(string.Empty))
                            {
                                MessageBoxResult restoreConfigResult = MockableMessageBox.ShowQuestion(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.MESSAGE_Question_RestoreConfigNumericSignature +
                                        Environment.NewLine + Environment.NewLine + chckSum,
                                        SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_Ribbon_RestoreConfiguration, MessageBoxButton.YesNo);

                                // The order matters: the file is placed on the controller, the
                                // controller configuration is reloaded for the drive module, a
                                // restart is offered, and only then is the unit selected again.
                                if (restoreConfigResult == MessageBoxResult.Yes)
                                {
                                    string safetyConfigurationFile = mechanicalUnitGroup.GetSafetyConfigurationFilename();
                                    await SafetyControllerFileTransfer.PutFile(mechanicalUnitGroup.Controller, openFileDialog.FileName, safetyConfigurationFile);
                                    await mechanicalUnitGroup.Controller.LoadControllerConfigForMechanicalUnitGroup(mechanicalUnitGroup.DriveModuleId);
                                    await RestartControllerWithQuestion(connection);
                                    SelectMechanicalUnit(mechanicalUnitGroup.Controller, mechanicalUnitGroup.DriveModuleId);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure from parsing, transfer, loading or restart is only logged;
                        // the user sees no message on this path.
                        ApplicationLogger.LogException(e);
                    }
                }
                else
                {
                    // Shown when the chosen file name does not match the psc_user_N.sxml pattern
                    // with N from 1 to 4.
                    MockableMessageBox.ShowError(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_IncorrectSafetyFilename, SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Reloads the configuration from the controller for the group's drive module, with no file
        /// transfer; any exception is logged and swallowed.
        /// </summary>
        protected override async Task ReadConfig(MechanicalUnitGroupViewModel mechanicalUnitGroup)
        {
            try
            {
                await mechanicalUnitGroup.Controller.LoadControllerConfigForMechanicalUnitGroup(mechanicalUnitGroup.DriveModuleId);
                SelectMechanicalUnit(mechanicalUnitGroup.Controller, mechanicalUnitGroup.DriveModuleId);
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }

        }

        /// <summary>
        /// Writes the group as XML to a temp file with a fresh pin and shows the rendered report.
        /// Only if the report dialog returns true is the pin stored on the view model, the file
        /// sent to the controller and a restart offered.
        /// </summary>
        protected override async Task WriteConfig(MechanicalUnitGroupViewModel mechanicalUnitGroup, RobControllerConnection connection)
        {
            try
            {
                string tempFile = Path.GetTempFileName();
                string safetyConfigurationFile = mechanicalUnitGroup.GetSafetyConfigurationFilename();

                uint pin = GeneratePin();
                // The same pin is embedded in the XML here and stamped into the report stylesheet
                // inside ShowReport, so the user sees the value that was written.
                mechanicalUnitGroup.WriteXMLToFile(tempFile, (int)pin);

                if (ShowReport(tempFile, pin))
                {
                    mechanicalUnitGroup.ReportPin = pin;
                    await SafetyControllerFileTransfer.PutFile(mechanicalUnitGroup.Controller, tempFile, safetyConfigurationFile);
                    await RestartControllerWithQuestion(connection);
                }
                // Reached whether or not the user accepted the report, so a declined report still
                // removes the temp file; an exception thrown earlier skips this line.
                File.Delete(tempFile);
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Generates a 4-digit pin code to be used as a safety verification code on the SafeMove report.
        /// </summary>
        private uint GeneratePin()
        {
            // Random.Next excludes its upper bound, so the value lies between 1000 and 9998; a new
            // Random is created on each call.
            Random rand = new Random();
            return (uint)rand.Next(1000, 9999);
        }

        /// <summary>
        /// Copies the FactorySettings.xml shipped beside the add-in assembly to the controller as
        /// the group's safety configuration. It then runs the same reload, restart-question and
        /// select sequence as a restore.
        /// </summary>
        protected override async Task ResetToFactorySettings(MechanicalUnitGroupViewModel mechanicalUnitGroup, RobControllerConnection connection)
        {
            try
            {
                // The path is built from the executing assembly's folder, so the Versions\1 folder
                // must be deployed next to the DLL.
                string sourceFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Versions\\1\\FactorySettings.xml");
                string safetyConfigurationFile = mechanicalUnitGroup.GetSafetyConfigurationFilename();

                await SafetyControllerFileTransfer.PutFile(mechanicalUnitGroup.Controller, sourceFile, safetyConfigurationFile);
                await mechanicalUnitGroup.Controller.LoadControllerConfigForMechanicalUnitGroup(mechanicalUnitGroup.DriveModuleId);
                await RestartControllerWithQuestion(connection);
                SelectMechanicalUnit(mechanicalUnitGroup.Controller, mechanicalUnitGroup.DriveModuleId);
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
        }

        #endregion Implementation of abstract inherited methods

        #region Private methods

        /// <summary>
        /// Enables the 1.1 button only when a group is selected and its controller reports SafeMove
        /// 1.1 support for that drive module.
        /// </summary>
        private void DriveModuleSupportsVersion1_1_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Starts disabled so the button stays off when nothing is selected.
            e.Enabled = false;
            var selectedMechanicalUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;

            if (selectedMechanicalUnitGroup != null)
            {
                e.Enabled = selectedMechanicalUnitGroup.Controller.IsVersionSupported(SafeMoveVersion.SafeMove11, selectedMechanicalUnitGroup.DriveModuleId);
            }
        }
        /// <summary>
        /// Runs from a ribbon click through async void, so exceptions other than the two caught
        /// types are not handled here. The selection is read at click time, and with no selected
        /// group nothing happens.
        /// </summary>
        private async void CreateNewConfiguration(SafeMoveVersion version)
        {
            MechanicalUnitGroupViewModel mechanicalUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
            if (mechanicalUnitGroup != null)
            {
                try
                {
                    // NotSupportedException is reported as the drive module not supporting the
                    // version, and InvalidOperationException as the controller not being found.
                    await mechanicalUnitGroup.Controller.ReplaceOrCreateEmptyConfiguration(version, mechanicalUnitGroup.DriveModuleId);
                    SelectMechanicalUnit(mechanicalUnitGroup.Controller, mechanicalUnitGroup.DriveModuleId);
                }
                catch (NotSupportedException nse)
                {
                    ApplicationLogger.LogException(nse);
                    MockableMessageBox.ShowError(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_DriveModuleDoesNotSupportVersion, SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                }
                catch (InvalidOperationException vioe)
                {
                    ApplicationLogger.LogException(vioe);
                    MockableMessageBox.ShowError(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_CouldNotFindController, SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Renders the configuration XML through a language-specific XSL stylesheet stamped with
        /// the pin and shows the HTML in a modal SafeMoveReportWindow. Returns the dialog result,
        /// or false when the stylesheet is missing, the dialog gives null, or any step throws.
        /// </summary>
        public static bool ShowReport(string xmlFileName, uint pin)
        {
            // the input xml
            using (FileStream fs = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read))
            using (TextReader reader = new StreamReader(fs))
            {
                // the compiled XSL transform
                XslCompiledTransform transform = new XslCompiledTransform();

                // The stylesheets sit in Versions\1\xsl under the assembly's folder, alongside the
                // factory settings file.
                string folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Versions\\1\\xsl");
                // The two-letter code from the RobotStudio language option picks the file; for a
                // German setting this gives "SafeMoveStyleSheet.de.xsl".
                string cultureSpecificFile = CultureInfo.GetCultureInfo(Options.Language).TwoLetterISOLanguageName;
                string styleSheetPath = Path.Combine(folderPath, "SafeMoveStyleSheet." + cultureSpecificFile + ".xsl");

                // If no translated stylesheet exists, the neutral SafeMoveStyleSheet.xsl is used
                // instead.
                if(!File.Exists(styleSheetPath))
                {
                    styleSheetPath = Path.Combine(folderPath, "SafeMoveStyleSheet.xsl");
                }

                if(!File.Exists(styleSheetPath))
                {
                    MockableMessageBox.Show(string.Format(SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.ERROR_CouldNotFindFile_Format, "SafeMoveStyleSheet"),
                        SafeMove2AddIn.GUI.Translation.TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK, MessageBoxImage.None);
                    // When even the neutral stylesheet is missing, the user is told and the report
                    // counts as not accepted, so WriteConfig sends nothing.
                    return false;
                }

                string styleSheetFileContent = File.ReadAllText(styleSheetPath);
                // Every "XXXX" in the stylesheet text is replaced by the pin, so pin 4821 makes
                // each placeholder read 4821 in the rendered report.
                styleSheetFileContent = styleSheetFileContent.Replace("XXXX", pin.ToString());

                // The edited stylesheet is written to a temp file because transform.Load is given
                // a file path here.
                string temp = Path.GetTempFileName();
                try
                {
                    File.WriteAllText(temp, styleSheetFileContent);

                    transform.Load(temp);

                    using (MemoryStream outStream = new MemoryStream())
                    using (XmlReader r = XmlReader.Create(reader))
                    {
                        // The transform writes into memory; the position is reset to 0 so the
                        // reader below starts at the beginning of the generated HTML.
                        transform.Transform(r, null, outStream);
                        outStream.Position = 0;

                        using (StreamReader html = new StreamReader(outStream))
                        {
                            var w = new SafeMoveReportWindow(html.ReadToEnd()) { };
                            // A null dialog result counts as false.
                            return w.ShowDialog() ?? false;
                        }
                    }
                }
#pragma warning disable CA1031
                catch { }
#pragma warning restore CA1031
                finally
                {
                    // Runs after a return inside the try as well, so the temp stylesheet is
                    // deleted on every path once it has been created.
                    File.Delete(temp);
                }
            }
            // Reached only when the empty catch swallowed an exception, so any failure while
            // rendering the report is treated as a declined report.
            return false;
        }
        #endregion Private methods
    }
}
