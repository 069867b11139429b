/*
 * Backs the application settings dialog. Static commands open the dialog, add, rename or delete
 * stored user permissions, open the per-user priority XML folder or the model option folder in the
 * shell, and start or stop the gRPC service. The per-instance reset command asks for confirmation
 * first. It then clears firmware version data, per-user storage and settings on a background
 * thread, deletes the model files, resets help videos and ends the process. The user permission
 * commands read the list from UserLevelMonitor.Current, change a filtered copy and write the whole
 * list back.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.GrpcServices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings
{
    /// <summary>
    /// Static commands are created once, when the type is first used, and every instance shares
    /// them; only ResetSoftwareCommand and MainViewModel belong to an instance.
    /// </summary>
    public class ApplicationSettingsViewModel : ViewModelBase
    {
        #region Public Properties & Commands
        /// <summary>
        /// The per-user roaming application data folder, rebuilt on each read;
        /// ShowPriorityXmlPathCommand creates it when it is missing.
        /// </summary>
        public static string PriorityXmlPath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valrolor", "Valve and Pump Configuration Software", "xml"); } }
        /// <summary>
        /// Rooted at App.CommonApplicationDataPath rather than at the per-user folder used by
        /// PriorityXmlPath.
        /// </summary>
        public static string ModelOptionFilePath { get { return Path.Combine(App.CommonApplicationDataPath, "ModelFiles"); } }
        public ApplicationSettingsViewModel(MainViewModel mainViewModel)
        {
            // A null argument leaves MainViewModel null; the converter passes null for any bound
            // value that is not a MainViewModel.
            if (mainViewModel != null)
            {
                MainViewModel = mainViewModel;
            }

            // Can always execute; the command parameter is the window that owns the confirmation
            // dialog.
            ResetSoftwareCommand = new DelegateCommand<Window>(x => true,
                x =>
                {
                    // Only the Yes button does anything; the No button has no action and is the
                    // cancel button, so dismissing the dialog changes nothing.
                    MessageWindow messageWindow = new MessageWindow(null);
                    messageWindow.DataContext = new MessageWindowViewModel(new LocalizedString(() => Resources.ResetSoftwarewMessage_Title),
                                                                           new LocalizedString(() => Resources.ResetSoftwarewMessage_Message),
                                                                           null,
                                                                           new MessageWindowButton(() =>
                                                                           {
                                                                               // The reset work runs off the UI thread, and the
                                                                               // process exits only from RunWorkerCompleted, after
                                                                               // DoWork has finished.
                                                                               using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                                                                               {
                                                                                   backgroundWorker.DoWork += (s, a) =>
                                                                                   {
                                                                                       FirmwareVersionProvider.Clear();
                                                                                       // Delete per user application data storage
                                                                                       ApplicationDataStorage.Current.DeleteAll();
                                                                                       // Reset per user settings
                                                                                       Valrolor.Common.ApplicationSettings.Clear();
                                                                                       // Save runs right after Clear so the emptied
                                                                                       // settings are written out, and the next start reads
                                                                                       // defaults instead of the earlier values.
                                                                                       Valrolor.Common.ApplicationSettings.Save();

                                                                                       // Delete ModelFiles on AppData
                                                                                       DeleteModelFiles();
                                                                                       HelpVideos.HelpVideosViewModel.ResetSoftware();
                                                                                   };

                                                                                   backgroundWorker.RunWorkerCompleted += (s, a) =>
                                                                                   {
                                                                                       // Runs whether or not DoWork threw, because
                                                                                       // BackgroundWorker reports an exception through the
                                                                                       // completed event's Error property; exit code 0 is
                                                                                       // used either way.
                                                                                       Environment.Exit(0);
                                                                                   };

                                                                                   backgroundWorker.RunWorkerAsync();
                                                                               }
                                                                           },
                                                                           LocalizedString.Yes,
                                                                           isDefaultButton: true, isCancelButton: false),
                                                                           new MessageWindowButton(null,
                                                                           LocalizedString.No,
                                                                           isDefaultButton: false, isCancelButton: true));

                    // Show Message
                    ViewModelBase.ShowDialogWindow(messageWindow, x);
                });
        }

        /// <summary>
        /// Opens the settings window modally over the main window, with the given MainViewModel as
        /// its data context.
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowApplicationSettingOverlayWindowCommand { get; private set; } = new DelegateCommand<MainViewModel>(x =>
        {
            ApplicationSettingsWindow applicationSettingsWindow = new ApplicationSettingsWindow(x);
            ViewModelBase.ShowDialogWindow(applicationSettingsWindow, App.CurrentApp.MainWindow);
        });

        public static DelegateCommand<UserPermission> SaveUserPermissionCommand { get; private set; } = new DelegateCommand<UserPermission>(x =>
        {
            // A permission without a user name is ignored, and nothing is written.
            if(String.IsNullOrEmpty(x.UserName))
            {
                return;
            }

            // Get all of the existing user permissions - filter out invalid permissions
            List<UserPermission> userPemissions = UserLevelMonitor.Current.UserPermissions.Where(y => !String.IsNullOrEmpty(y.UserName)).ToList();

            // Try to find a matching user name
            UserPermission existingUserPermission = userPemissions.FirstOrDefault(y => y.UserName == x.UserName);
            // Matching uses the current name first, then the original name. Example: x has
            // UserName "beta" and OriginalUserName "alpha", and the list holds "alpha" and
            // "gamma". No "beta" exists, so "alpha" is removed and x is added. The list sorts to
            // "beta", "gamma" and is written. OriginalUserName then becomes "beta", so the next
            // save updates that entry in place.
            if (existingUserPermission != null)
            {
                // We have a matching user name so we update the existing user permission
                userPemissions[userPemissions.IndexOf(existingUserPermission)] = x;
            }
            else
            {
                // We don't have an matchiung user name so we now try to find a matching original user name
                UserPermission existingUserPermissionToBeUpdated = userPemissions.FirstOrDefault(y => y.UserName == x.OriginalUserName);
                // If neither name matches, x is added as a new entry.
                if(existingUserPermissionToBeUpdated != null)
                {
                    // We found the original user name so we remove it from the existing user permissions
                    userPemissions.Remove(existingUserPermissionToBeUpdated);
                }

                // Now we add the new user permission
                userPemissions.Add(x);
            }

            // Re-order the user permissions 
            userPemissions = userPemissions.OrderBy(y => y.UserName).ToList();

            // Write back the user permissions - this will persist the change to the stored user permissions
            UserLevelMonitor.Current.WriteUserPermissions(userPemissions);

            // Update the original user permission name
            x.OriginalUserName = x.UserName;
        });

        /// <summary>
        /// Removes at most one entry: the first one with x's current name or, failing that, the
        /// first with its original name. The list is written only when an entry was removed.
        /// Entries with empty names are left out of the written list.
        /// </summary>
        public static DelegateCommand<UserPermission> DeleteUserPermissionCommand { get; private set; } = new DelegateCommand<UserPermission>(x =>
        {
            // Get all of the existing user permissions - filter out invalid permissions
            List<UserPermission> userPemissions = UserLevelMonitor.Current.UserPermissions.Where(y => !String.IsNullOrEmpty(y.UserName)).ToList();

            // Try to find a matching user name - if found remove it from the existing user permissions and write back the existing user permissions
            if(userPemissions.Any(y => y.UserName == x.UserName))
            {
                userPemissions.Remove(userPemissions.First(y => y.UserName == x.UserName));
                UserLevelMonitor.Current.WriteUserPermissions(userPemissions);
            }
            else if(userPemissions.Any(y => y.UserName == x.OriginalUserName))
            {
                // Try to find a matching origianl user name - if found remove it from the existing user permissions and write back the existing user permissions
                userPemissions.Remove(userPemissions.First(y => y.UserName == x.OriginalUserName));
                UserLevelMonitor.Current.WriteUserPermissions(userPemissions);
            }
        });

        /// <summary>
        /// The folder is created when missing so the shell has something to open; if creation
        /// throws, the command does nothing.
        /// </summary>
        public static DelegateCommand ShowPriorityXmlPathCommand { get; private set; } = new DelegateCommand(() => 
        {
            if (!Directory.Exists(PriorityXmlPath))
            {
                try
                {
                    Directory.CreateDirectory(PriorityXmlPath);
                }
                catch (Exception)
                {
                    return;
                }
            }

            // UseShellExecute makes the operating system open the folder path in its file browser
            // instead of starting it as a program.
            Process.Start(new ProcessStartInfo()
            {
                FileName = PriorityXmlPath,
                UseShellExecute = true
            });
        });

        /// <summary>
        /// Same steps as ShowPriorityXmlPathCommand, applied to the model option folder.
        /// </summary>
        public static DelegateCommand ShowModelOptionFilePathCommand { get; private set; } = new DelegateCommand(() =>
        {
            if (!Directory.Exists(ModelOptionFilePath))
            {
                try
                {
                    Directory.CreateDirectory(ModelOptionFilePath);
                }
                catch (Exception)
                {
                    return;
                }
            }

            Process.Start(new ProcessStartInfo()
            {
                FileName = ModelOptionFilePath,
                UseShellExecute = true
            });
        });

        /// <summary>
        /// Start and stop pass opposite flags to the shared GrpcControl.Grpc instance.
        /// </summary>
        public static DelegateCommand StartGrpcServicesCommand { get; private set; } = new DelegateCommand(() =>
        {
            GrpcControl.Grpc.StartGrpcService(false);
        });

        public static DelegateCommand StopGrpcServicesCommand { get; private set; } = new DelegateCommand(() =>
        {
            GrpcControl.Grpc.StopGrpcService(true);
        });

        public DelegateCommand<Window> ResetSoftwareCommand { get; private set; }

        public MainViewModel MainViewModel { get; private set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Deletes the files one at a time and swallows each failure, so one locked file does not
        /// stop the rest.
        /// </summary>
        private void DeleteModelFiles()
        {
            // Built from the machine-wide CommonApplicationData folder directly, not from
            // App.CommonApplicationDataPath as ModelOptionFilePath is.
            string modelFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valrolor", "Valve and Pump Configuration Software", "ModelFiles");
            if(Directory.Exists(modelFilesPath))
            {
                // Only files directly inside the folder are visited; subfolders are not entered.
                foreach (string file in Directory.GetFiles(modelFilesPath))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // Do not handle this exception because we don't mind the error. We just want to delete the files.
                    }
                }
                try
                {
                    // Directory.Delete without the recursive flag fails when anything is left
                    // inside, such as a subfolder or a file that could not be deleted. In that
                    // case the folder stays and the error is swallowed.
                    Directory.Delete(modelFilesPath);
                }
                catch
                {
                    // Do not handle this exception because we don't mind the error. We just want to delete the directory.
                }
            }
        }
        #endregion
    }
}
