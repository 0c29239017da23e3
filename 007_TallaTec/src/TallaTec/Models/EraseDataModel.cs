/*
 * Erases the application's stored data held by the database, autofill, options and other models,
 * then shuts the running WPF application down. A single lazily created instance exposes EraseData.
 * It either queues an EraseTask on the database service or runs the same erase steps at once on
 * the caller's thread. The steps run in a fixed order, and completion then asks the application to
 * shut down through AsyncUtils.
 */
using System;
using System.Windows;
using TallaTec.Autofill;
using TallaTec.Database;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class EraseDataModel
    {
        #region Singleton

        private static readonly Lazy<EraseDataModel> LAZY =
            new Lazy<EraseDataModel>(() => new EraseDataModel());

        public static EraseDataModel Instance => LAZY.Value;

        private EraseDataModel()
        {
            D.Func();
        }

        #endregion

        /// <summary>
        /// When async is true, this returns before anything is erased; the erasing and the shutdown
        /// happen later, when the database service runs the task.
        /// </summary>
        public void EraseData(bool async)
        {
            D.Func();

            if (async)
            {
                DatabaseService.Instance.PostTask(new EraseTask());
            }
            else
            {
                EraseTask.Erase();
            }
        }

        private static void OnEraseDataCompleted()
        {
            D.Func();

            // Skipped when there is no current WPF Application, so erasing still finishes, just
            // without a shutdown.
            if (Application.Current != null)
            {
                AsyncUtils.Call(() => { Application.Current.Shutdown(); });
            }
        }

        #region Nested Classes

        private class EraseTask : DatabaseService.Task
        {
            public override int RemoveDuplicatesStrategy => 2;

            public EraseTask()
            {
                D.Func();

                What = 1;
            }

            public override void Run()
            {
                D.Func();

                Erase();
            }

            public static void Erase()
            {
                D.Func();

                // A step that fails is logged, and the steps after it still run.
                foreach (var erase in new Action[]
                {
                    () => DatabaseManager.Instance.EraseData(),
                    () => WebsiteIconModel.Instance.EraseData(),

                    () => UnlockModel.EraseData(),
                    () => AutofillService.Instance.EraseData(),
                    () => LogModel.Instance.EraseData(),
                    () => RecentModel.Instance.EraseData(),
                    () => PasswordGenerator.Instance.EraseData(),
                    () => CompromisedPasswordsModel.Instance.EraseData(),
                    () => SetupModel.Instance.EraseData(),
                    () => OptionsModel.Instance.EraseData()
                })
                {
                    try
                    {
                        erase();
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }

                // Reached even if every step threw, because each failure is caught above.
                OnEraseDataCompleted();
            }
        }

        #endregion
    }
}
