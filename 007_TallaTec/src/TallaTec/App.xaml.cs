/*
 * The program's start. It loads the settings, starts the databases, password scoring, the autofill
 * listener, locking and the premium and subscription checks, and opens the first window through
 * WindowModel (automatic backups start on unlock); on exit it stops them. /auto-start (given by AutoStart at logon) opens the lock window minimized.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using TallaTec.Autofill;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Subscription;

namespace TallaTec
{
    public partial class App : Application
    {
        public const string AUTO_START_ARGUMENT = "/auto-start";

        protected override void OnStartup(StartupEventArgs e)
        {
            D.Func();
            base.OnStartup(e);
            DispatcherUnhandledException += OnDispatcherUnhandledException;

            Settings.Default.Init();
            DatabaseManager.Instance.Init();
            PasswordStrengthModel.Instance.Init();
            AutofillService.Instance.Start();
            LockModel.Instance.Start();
            PremiumModel.Instance.Check();
            AccessModel.Instance.Init();
            FamilyModel.Instance.Init();

            WindowModel.Instance.Start(e.Args.Contains(AUTO_START_ARGUMENT));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            D.Func();
            LockModel.Instance.Stop();
            AutofillService.Instance.Stop();
            AnalyticsModel.OnExit();
            DatabaseService.Instance.Terminate();
            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            D.Error(e.Exception);
            if (Settings.Default.CrashReporting)
            {
                new CrashReportDialog(e.Exception).ShowDialog();
            }
        }

        public static void ExitApp()
        {
            D.Func();
            Current.Shutdown();
        }
    }
}
