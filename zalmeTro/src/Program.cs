using System;
using System.Globalization;
using System.Windows.Forms;
using zalmeTro.Core;
using quavaRen;

namespace zalmeTro
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Set only by the culture and root switches, so a run whose arguments are only
            // "-uninstall" or unknown switches exits after handling them instead of opening the
            // main window.
            var cultureSet = false;
            GuiStrings.Culture = CultureInfo.CurrentCulture;

            if (args.Length > 0)
            {
                foreach (var arg in args)
                {
                    if (arg == "-uninstall")
                        CmdUninstall();
                    else if (arg == "-svSE")
                        cultureSet = CmdSetCulture("sv-SE");
                    else if (arg == "-enUS")
                        cultureSet = CmdSetCulture("en-US");
                    else if (arg.StartsWith("-root:"))
                        cultureSet = CmdSetRoot(arg);

                    else
                        MessageBox.Show(string.Format(GuiStrings.AppInvalidArgument, arg), "zalmeTro");
                }

                // A later argument overwrites this flag but never resets it to false, so one
                // culture or root switch anywhere in the list is enough to continue.
                if (!cultureSet)
                    return;
            }

            // Some exception objects are not Exception instances, so those are logged through
            // ToString instead of with a stack trace.
            AppDomain.CurrentDomain.UnhandledException +=
                (sender, e) =>
                {
                    var ex = e.ExceptionObject as Exception;
                    if (ex != null)
                        Log.Msg(string.Concat(ex, Environment.NewLine, ex.StackTrace));
                    else
                        Log.Msg(e.ExceptionObject.ToString());
                };

            // Exceptions on the UI thread reach this handler rather than the domain handler, and
            // after logging the application keeps running.
            Application.ThreadException +=
                (sender, e) =>
                {
                    Log.Msg(string.Concat(e.Exception, Environment.NewLine, e.Exception.StackTrace));
                };

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The first run goes through the wizard before the main form appears; stray-file
            // cleaning only happens once the library path has been saved.
            if (!Settings.Instance.HasRunWizard)
            {
                var settingsWizardManager = new SettingsWizardManager();
                settingsWizardManager.Start(null);
            }
            else
            {
                var strayFiles = new LibMan.StrayFiles(Settings.Instance.LibraryPath);
                strayFiles.Clean();
            }

            Application.Run(new PodForm());
        }

        static bool CmdSetRoot(string arg)
        {
            // Every "-root:" occurrence is removed, so "-root:C:\data" gives "C:\data".
            Settings.SessionAppFolder = arg.Replace("-root:", "");
            return true;
        }

        static bool CmdSetCulture(string cultureName)
        {
            GuiStrings.Culture = CultureInfo.GetCultureInfo(cultureName);
            return true;
        }

        static void CmdUninstall()
        {
            // The folder is read before the settings instance is cleared, because the path is
            // needed afterwards for the delete and the error message.
            var pathToDelete = Settings.Instance.AppFolder;
            Settings.Instance = null;

            if (MessageBox.Show(
                    GuiStrings.UninstallConfirmDelete,
                    GuiStrings.UninstallConfirmDeleteCaption,
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                try
                {
                    Log.Msg("Deleting media library.");
                    DirectoryOperations.Instance.Delete(pathToDelete);
                }
                catch (Exception ex)
                {
                    Log.Msg(ex.ToString());

                    MessageBox.Show(
                        "zalmeTro failed to remove its data." +
                            "\n\nIf you want to do it manually you can delete this folder:\n" +
                            pathToDelete, GuiStrings.UninstallConfirmDeleteCaption);
                }
            }
        }
    }
}
