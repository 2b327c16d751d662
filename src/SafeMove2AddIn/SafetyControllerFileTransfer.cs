/*
 * Moves safety configuration files between a local path and the controller's safety configuration
 * folder. It uses the RobApi file transfer when the controller is RC and plain file-system calls
 * otherwise. Every method first needs a RobControllerConnection; without one nothing happens, and
 * FileExists and GetStream return false and null. PutFile and GetFile also need the connection's
 * safety grant; otherwise they show an error box and return. Controller-side paths append the
 * filename directly to SafetyConfigurationBasePath, with no separator inserted.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;

namespace SafeMove2AddIn
{
    internal static class SafetyControllerFileTransfer
    {
        #region API

        /// <summary>
        /// Creates the base folder if it is missing before copying. In the non-RC case an existing
        /// destination file is overwritten.
        /// </summary>
        public static async Task PutFile(SafetyControllerConfigurationViewModel controller, string sourceFullPath, string destinationFilename)
        {
            RobControllerConnection connection;
            if (controller.TryGetRobControllerConnection(out connection))
            {
                if (!connection.HasSafetyGrant())
                {
                    MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_SafetyUserRequired, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                    return;
                }

                if (controller.IsRC)
                {
                    if (!(await connection.FileTransfer.DirectoryExists(controller.SafetyConfigurationBasePath)))
                        await connection.FileTransfer.CreateDirectory(controller.SafetyConfigurationBasePath);

                    await connection.FileTransfer.PutFile(sourceFullPath, controller.SafetyConfigurationBasePath + destinationFilename);
                }
                else
                {
                    if (!System.IO.Directory.Exists(controller.SafetyConfigurationBasePath))
                        System.IO.Directory.CreateDirectory(controller.SafetyConfigurationBasePath);

                    System.IO.File.Copy(sourceFullPath, controller.SafetyConfigurationBasePath + destinationFilename, true);
                }
            }
        }

        /// <summary>
        /// Here sourceFullPath is the local target and destinationFilename the controller-side
        /// name; data flows from the controller folder into sourceFullPath.
        /// </summary>
        public static async Task GetFile(SafetyControllerConfigurationViewModel controller, string sourceFullPath, string destinationFilename)
        {
            RobControllerConnection connection;
            if (controller.TryGetRobControllerConnection(out connection))
            {
                string fileNameController = controller.SafetyConfigurationBasePath + destinationFilename;
                if (!connection.HasSafetyGrant())
                {
                    MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_SafetyUserRequired, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                    return;
                }

                // Existence is checked first, so a missing file gets a translated error naming
                // destinationFilename and no transfer is attempted.
                bool exists = await FileExists(controller, destinationFilename);
                if (!exists)
                {
                    MockableMessageBox.ShowError(String.Format(TranslatableStrings.Instance.ERROR_CouldNotFindFile_Format, destinationFilename), TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                    return;
                }

                if (controller.IsRC)
                {
                    await connection.FileTransfer.GetFile(fileNameController, sourceFullPath);
                }
                else
                {
                    System.IO.File.Copy(fileNameController, sourceFullPath, true);
                }
            }
        }

        public static async Task<bool> FileExists(SafetyControllerConfigurationViewModel controller, string filename)
        {
            RobControllerConnection connection;
            if (controller.TryGetRobControllerConnection(out connection))
            {
                if (controller.IsRC)
                {
                    try
                    {
                        // A WebException from the remote check is reported as the file not
                        // existing.
                        return await connection.FileTransfer.FileExists(controller.SafetyConfigurationBasePath + filename);
                    }
                    catch (WebException)
                    {
                        return false;
                    }

                }
                else
                {
                    return File.Exists(controller.SafetyConfigurationBasePath + filename);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null with no connection. In the non-RC case the file is opened for read and
        /// write and must already exist, and the caller owns the returned stream.
        /// </summary>
        public static async Task<Stream> GetStream(SafetyControllerConfigurationViewModel controller, string filename)
        {
            RobControllerConnection connection;
            if (controller.TryGetRobControllerConnection(out connection))
            {
                if (controller.IsRC)
                {
                    return await connection.FileTransfer.GetStream(controller.SafetyConfigurationBasePath + filename);
                }
                else
                {
                    return new System.IO.FileStream(controller.SafetyConfigurationBasePath + filename, FileMode.Open, FileAccess.ReadWrite);
                }
            }
            return null;
        }

        #endregion
    }
}
