/*
 * A database's cloud: its state (not configured, signed in, sign-in needed), the account it is
 * signed in with and the revisions of the last sync, kept in the database's config, and the file
 * operations that its CloudDriver carries out. When a database's config names no cloud yet, the
 * state kept by the older single-database settings is taken over (shouldMigrate).
 */
using System;
using System.Windows;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Clouds
{
    public abstract class Cloud
    {
        public const int STATE_UNCONFIGURED = 0;
        public const int STATE_ENABLED = 1;
        public const int STATE_NEED_AUTHENTICATION = 2;

        private const string STATE_SETTING = "cloud_state";
        private const string USER_NAME_SETTING = "cloud_user_name";
        private const string USER_EMAIL_SETTING = "cloud_user_email";
        private const string CLOUD_FILE_REVISION_SETTING = "cloud_file_revision";
        private const string LOCAL_FILE_REVISION_SETTING = "local_file_revision";

        private readonly SyncModel _databaseModel;
        protected CloudDriver _driver;

        public string Name { get; }

        public DatabaseConfig Config => _databaseModel.Config;

        public virtual int State
        {
            get => Config.GetValue(STATE_SETTING, STATE_UNCONFIGURED);
            protected set => Config.SetValue(STATE_SETTING, value);
        }

        public bool IsAuthenticating { get; private set; }

        /// <summary>Signed in once; the sign-in may have been refused since (STATE_NEED_AUTHENTICATION).</summary>
        public bool WasAuthenticated => State != STATE_UNCONFIGURED;

        public bool CanSync => State == STATE_ENABLED;

        public string UserName => Config.GetValue<string>(USER_NAME_SETTING, null);

        public string UserEmail => Config.GetValue<string>(USER_EMAIL_SETTING, null);

        public string CloudFileRevision
        {
            get => Config.GetValue<string>(CLOUD_FILE_REVISION_SETTING, null);
            set => Config.SetValue(CLOUD_FILE_REVISION_SETTING, value);
        }

        public string LocalFileRevision
        {
            get => Config.GetValue<string>(LOCAL_FILE_REVISION_SETTING, null);
            set => Config.SetValue(LOCAL_FILE_REVISION_SETTING, value);
        }

        public virtual string Title => CloudFactory.GetCloudTitle(Name);

        /// <summary>The cloud's name with what tells its variants apart, e.g. the folder in use.</summary>
        public virtual string NameExt => "";

        public virtual string StateText
        {
            get
            {
                switch (State)
                {
                    case STATE_ENABLED:
                        return UserEmail ?? UserName ?? Title;
                    case STATE_NEED_AUTHENTICATION:
                        return StringModel.GetString("authentication_error_state");
                    default:
                        return StringModel.GetString("not_configured_state");
                }
            }
        }

        public virtual string StateColor => CanSync ? ColorUtils.PrimaryText() : ColorUtils.Warning();

        public virtual bool CanReauthenticate => State == STATE_NEED_AUTHENTICATION;

        public virtual string ReauthenticateButton => StringModel.GetString("configure_button");

        public virtual bool ShouldWarnSwitch => false;

        public virtual bool ShouldSwitch => false;

        public virtual string SwitchMessage => null;

        public virtual void IgnoreSwitch()
        {
        }

        /// <summary>The prefix of this cloud's settings in the older single-database settings, e.g. GDrive.</summary>
        protected virtual string OldSettingsPrefix => null;

        protected Cloud(string name, SyncModel databaseModel, bool shouldMigrate)
        {
            D.Func(name);

            Name = name;
            _databaseModel = databaseModel;

            if (shouldMigrate)
            {
                Migrate();
            }
        }

        private void Migrate()
        {
            D.Func();

            var settings = Settings.Default;
            if (OldSettingsPrefix != null)
            {
                State = (int) settings[OldSettingsPrefix + "State"];
                Config.SetValue(USER_NAME_SETTING, (string) settings[OldSettingsPrefix + "UserName"]);
                Config.SetValue(USER_EMAIL_SETTING, (string) settings[OldSettingsPrefix + "UserEmail"]);
            }
            CloudFileRevision = settings.CloudFileRevision;
            LocalFileRevision = settings.LocalFileRevision;
        }

        public void Authenticate(Window window)
        {
            D.Func(Name);

            IsAuthenticating = true;
            _driver?.Authenticate(window);
        }

        public void Reauthenticate(Window window)
        {
            D.Func(Name);

            IsAuthenticating = true;
            _driver?.Reauthenticate(window);
        }

        /// <summary>Signs out: the driver forgets its tokens and the cloud is not configured any more.</summary>
        public void Reset()
        {
            D.Func(Name);

            _driver?.Reset();
            OnDriverAuthenticationReset();
        }

        public void Prepare() => _driver.Prepare();

        public string GetFileRevision(string fileName) => _driver.GetFileRevision(fileName);

        public byte[] DownloadFile(string fileName) => _driver.DownloadFile(fileName);

        public string UploadFile(string fileName, byte[] data, string revision) => _driver.UploadFile(fileName, data, revision);

        public string OverwriteFile(string fileName, byte[] data) => _driver.OverwriteFile(fileName, data);

        public void DeleteFile(string fileName) => _driver.DeleteFile(fileName);

        public void OnDriverAuthenticationCompleted()
        {
            D.Func(Name);

            IsAuthenticating = false;
            State = STATE_ENABLED;
            _databaseModel.OnCloudStateChanged(this);

            if (_driver.TryGetUserInfo(out var userName, out var userEmail))
            {
                Config.SetValue(USER_NAME_SETTING, userName);
                Config.SetValue(USER_EMAIL_SETTING, userEmail);
                _databaseModel.OnUserInfoChanged(this);
            }
        }

        /// <summary>A refused sign-in leaves a signed-in cloud needing a new one.</summary>
        public void OnDriverAuthenticationFailed(Exception ex)
        {
            D.Func(Name);
            D.Error(ex);

            IsAuthenticating = false;
            if (State == STATE_ENABLED)
            {
                State = STATE_NEED_AUTHENTICATION;
            }
            _databaseModel.OnCloudStateChanged(this);
        }

        public void OnDriverAuthenticationReset()
        {
            D.Func(Name);

            State = STATE_UNCONFIGURED;
            Config.Remove(USER_NAME_SETTING);
            Config.Remove(USER_EMAIL_SETTING);
            CloudFileRevision = null;
            LocalFileRevision = null;
            _databaseModel.OnCloudStateChanged(this);
            _databaseModel.OnUserInfoChanged(this);
        }
    }
}
