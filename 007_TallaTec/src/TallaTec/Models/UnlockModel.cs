/*
 * Unlocking the program: it tells the models when the user has unlocked (Unlocked), counts wrong
 * master passwords through SelfEraseModel, and keeps the main database's password in the
 * PasswordStore when it may be opened without typing it: by Windows Hello (kept with no key, DPAPI
 * alone) or by fast unlock from the browser extension (kept under the first characters of the
 * password, which the extension asks for). Neither serves once Settings.RequirePassword days have
 * passed since the whole password was last typed (Settings.LastPasswordRequest).
 */
using System;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class UnlockModel
    {
        /// <summary>How many first characters of the master password each fast unlock mode asks for; mode 0 is off.</summary>
        public static readonly int[] FAST_UNLOCK_LENGTHS = {0, 4, 6, 8};

        public static UnlockModel Instance { get; } = new UnlockModel();

        public event Action Unlocked;

        private UnlockModel() { }

        /// <summary>The user unlocked, at the lock window or from the browser extension.</summary>
        public void OnUnlocked(bool fromLockWindow)
        {
            D.Func(fromLockWindow);

            SelfEraseModel.Instance.OnUnlocked();
            NotifyUtils.Sync(Unlocked);
        }

        /// <summary>True when the data was erased because of too many wrong passwords.</summary>
        public static bool OnWrongPasswordAttempt()
        {
            return SelfEraseModel.Instance.OnWrongPasswordAttempt();
        }

        private static bool IsHelloOn => MiscUtils.IsUwp() && (Settings.Default.Hello || Settings.Default.HelloForAutofill);

        private static int FastUnlockLength
        {
            get
            {
                var mode = Settings.Default.FastUnlock;
                return mode > 0 && mode < FAST_UNLOCK_LENGTHS.Length ? FAST_UNLOCK_LENGTHS[mode] : 0;
            }
        }

        /// <summary>
        /// The key the main database's password is kept under: none with Windows Hello, else the
        /// fast unlock characters, else the password itself.
        /// </summary>
        public static ProtectedString GetPasswordStoreKey(ProtectedString password)
        {
            if (IsHelloOn)
            {
                return null;
            }

            var length = FastUnlockLength;
            if (ProtectedString.IsNullOrEmpty(password) || length == 0 || password.Length < length)
            {
                return password;
            }

            return ProtectedString.FromString(password.GetString().Substring(0, length));
        }

        /// <summary>
        /// Keeps the main database's password as the settings ask, or erases it when neither Windows
        /// Hello nor fast unlock is on.
        /// </summary>
        public static void SavePassword()
        {
            D.Func();

            var databaseModel = DatabaseManager.MainDatabaseModel;
            var password = databaseModel.Password;
            if (!ProtectedString.IsNullOrEmpty(password) && (IsHelloOn || FastUnlockLength > 0))
            {
                PasswordStore.SavePassword(GetPasswordStoreKey(password), password, databaseModel.Name);
            }
            else
            {
                PasswordStore.EraseData(databaseModel.Name);
            }
        }

        /// <summary>The whole master password was typed, at the lock window or in the extension.</summary>
        public static void OnPasswordEntered()
        {
            Settings.Default.LastPasswordRequest = DateTime.Now;
            Settings.Default.Save();
        }

        /// <summary>True once RequirePassword days have passed since the whole password was last typed.</summary>
        public static bool IsPasswordRequired => DateTime.Now >= Settings.Default.LastPasswordRequest.AddDays(Settings.Default.RequirePassword);

        public static bool CanFastUnlock()
        {
            return !IsHelloOn && FastUnlockLength > 0 && !IsPasswordRequired && PasswordStore.HasPassword(DatabaseManager.MAIN_DATABASE_NAME);
        }

        /// <summary>The master password for the first characters the extension sent, or null.</summary>
        public static ProtectedString FastUnlock(ProtectedString characters)
        {
            D.Func();

            if (!CanFastUnlock() || ProtectedString.IsNullOrEmpty(characters) || characters.Length != FastUnlockLength)
            {
                return null;
            }

            return PasswordStore.LoadPassword(characters, DatabaseManager.MAIN_DATABASE_NAME);
        }

        public static void EraseData()
        {
            PasswordStore.EraseData(DatabaseManager.MAIN_DATABASE_NAME);
        }
    }
}
