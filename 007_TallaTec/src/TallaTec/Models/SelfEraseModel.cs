/*
 * Counts wrong unlock passwords in the persisted settings and erases the vault's data once that
 * count passes the configured limit; a successful unlock resets the count to zero.
 */
using System;
using TallaTec.Properties;

namespace TallaTec.Models
{
    public class SelfEraseModel
    {
        private static SelfEraseModel _instance;
        public static SelfEraseModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SelfEraseModel();

                return _instance;
            }
        }

        private SelfEraseModel() { }

        public void OnUnlocked()
        {
            D.Func();

            var settings = Settings.Default;

            settings.WrongPasswordAttempts = 0;
            settings.Save();
        }

        /// <summary>
        /// Returns true only when the data was erased. With a limit of 3, the fourth wrong attempt
        /// in a row erases, and a limit of 0 turns erasing off.
        /// </summary>
        public bool OnWrongPasswordAttempt()
        {
            D.Func();

            var settings = Settings.Default;

            // The count is saved before the check, so it survives an app restart between attempts.
            settings.WrongPasswordAttempts++;
            settings.Save();

            if (settings.PasswordAttempts != 0 &&
                settings.WrongPasswordAttempts > settings.PasswordAttempts)
            {
                // erase
                EraseDataModel.Instance.EraseData(false);

                return true;
            }

            return false;
        }
    }
}
