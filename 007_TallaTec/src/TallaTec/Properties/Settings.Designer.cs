namespace TallaTec.Properties {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Windows;

    using TallaTec.Database;
    using TallaTec.Support;
    using global::Windows.Storage;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed class Settings : ApplicationSettingsBase {
        private ConcurrentDictionary<string, Object> _settings = new ConcurrentDictionary<string, Object>();

        private static Settings defaultInstance = ((Settings)(SettingsBase.Synchronized(new Settings())));

        public Settings() {
        }

        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, CancelEventArgs e) {
        }

        public void Init() {
            D.Func();
            if (!MiscUtils.IsUwp() && !DatabaseUtils.IsPortable) {
                var migrated = SettingsUtils.Migrate();
                if (migrated != null)
                {
                    _settings = new ConcurrentDictionary<string, object>(migrated);
                    Save();
                    return;
                }
            }
            var loaded = SettingsUtils.LoadSettings();
            if (loaded != null)
            {
                _settings = new ConcurrentDictionary<string, object>(loaded);
            }
        }

        public override Object this[String propertyName]
        {
            get
            {
                if (!_settings.ContainsKey(propertyName))
                {
                    var def = GetDefaultValue(propertyName);
                    _settings[propertyName] = def;
                    return def;
                }
                return _settings[propertyName];
            }
            set
            {
                _settings[propertyName] = value;
                base[propertyName] = value;
            }
        }

        public override void Save()
        {
            D.Func();
            base.Save();
            // Each write takes the settings as they are when it runs, one write at a time, so a save
            // that runs late cannot put older values over newer ones.
            Task.Factory.StartNew(() => { lock (defaultInstance) { SettingsUtils.SaveSettings(new Dictionary<string, object>(_settings)); } });
        }

        public object GetDefaultValue(string propertyName)
        {
            return MiscUtils.IsUwp() ? GetDefaultValueUwp(propertyName) : GetDefaultValueWin(propertyName);
        }

        public object GetDefaultValueWin(string propertyName)
        {
            return base[propertyName];
        }

        public object GetDefaultValueUwp(string propertyName)
        {
            var def = GetDefaultValueWin(propertyName);
            try
            {
                object obj = ApplicationData.Current.LocalSettings.Values[propertyName];
                if (obj != null)
                {
                    if (def is DateTime)
                        return DateTime.ParseExact(obj.ToString(), "O",
                            System.Globalization.CultureInfo.InvariantCulture);
                    if (def is GridLength)
                        return new GridLengthConverter().ConvertFromInvariantString(obj.ToString());
                    return obj;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
            return def;
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string MainWindowPlacement {
            get {
                return ((string)(this["MainWindowPlacement"]));
            }
            set {
                this["MainWindowPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SelectTemplateDialogPlacement {
            get {
                return ((string)(this["SelectTemplateDialogPlacement"]));
            }
            set {
                this["SelectTemplateDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SetLabelsDialogPlacement {
            get {
                return ((string)(this["SetLabelsDialogPlacement"]));
            }
            set {
                this["SetLabelsDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("2*")]
        public GridLength LabelListColumnWidth {
            get {
                return ((GridLength)(this["LabelListColumnWidth"]));
            }
            set {
                this["LabelListColumnWidth"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("3*")]
        public GridLength CardListColumnWidth {
            get {
                return ((GridLength)(this["CardListColumnWidth"]));
            }
            set {
                this["CardListColumnWidth"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("4*")]
        public GridLength ViewCardColumnWidth {
            get {
                return ((GridLength)(this["ViewCardColumnWidth"]));
            }
            set {
                this["ViewCardColumnWidth"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string EditCardWindowPlacement {
            get {
                return ((string)(this["EditCardWindowPlacement"]));
            }
            set {
                this["EditCardWindowPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SelectSymbolDialogPlacement2 {
            get {
                return ((string)(this["SelectSymbolDialogPlacement2"]));
            }
            set {
                this["SelectSymbolDialogPlacement2"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string GeneratePasswordDialogPlacement {
            get {
                return ((string)(this["GeneratePasswordDialogPlacement"]));
            }
            set {
                this["GeneratePasswordDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("12")]
        public int PasswordLength {
            get {
                return ((int)(this["PasswordLength"]));
            }
            set {
                this["PasswordLength"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string OrganizeFieldsDialogPlacement {
            get {
                return ((string)(this["OrganizeFieldsDialogPlacement"]));
            }
            set {
                this["OrganizeFieldsDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SelectColorDialogPlacement2 {
            get {
                return ((string)(this["SelectColorDialogPlacement2"]));
            }
            set {
                this["SelectColorDialogPlacement2"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string DatabasePath {
            get {
                return ((string)(this["DatabasePath"]));
            }
            set {
                this["DatabasePath"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string DatabasePathChange {
            get {
                return ((string)(this["DatabasePathChange"]));
            }
            set {
                this["DatabasePathChange"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string LockWindowPlacement2 {
            get {
                return ((string)(this["LockWindowPlacement2"]));
            }
            set {
                this["LockWindowPlacement2"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings {
            get {
                return ((bool)(this["UpgradeSettings"]));
            }
            set {
                this["UpgradeSettings"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int SkyDriveState {
            get {
                return ((int)(this["SkyDriveState"]));
            }
            set {
                this["SkyDriveState"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SkyDriveUserName {
            get {
                return ((string)(this["SkyDriveUserName"]));
            }
            set {
                this["SkyDriveUserName"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool CheckForUpdatesAtStartup {
            get {
                return ((bool)(this["CheckForUpdatesAtStartup"]));
            }
            set {
                this["CheckForUpdatesAtStartup"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("https://api.pwnedpasswords.com/range/")]
        public string CompromisedPasswordsUrl {
            get {
                return ((string)(this["CompromisedPasswordsUrl"]));
            }
            set {
                this["CompromisedPasswordsUrl"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("https://updates.example/TallaTec_Updates.xml")]
        public string UpdatesUrl {
            get {
                return ((string)(this["UpdatesUrl"]));
            }
            set {
                this["UpdatesUrl"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string GAClientId {
            get {
                return ((string)(this["GAClientId"]));
            }
            set {
                this["GAClientId"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastCheckForUpdate {
            get {
                return ((DateTime)(this["LastCheckForUpdate"]));
            }
            set {
                this["LastCheckForUpdate"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string CurrentLanguage {
            get {
                return ((string)(this["CurrentLanguage"]));
            }
            set {
                this["CurrentLanguage"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool MinimizeToTray {
            get {
                return ((bool)(this["MinimizeToTray"]));
            }
            set {
                this["MinimizeToTray"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool WarnImageAttachments {
            get {
                return ((bool)(this["WarnImageAttachments"]));
            }
            set {
                this["WarnImageAttachments"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool WarnAppExit {
            get {
                return ((bool)(this["WarnAppExit"]));
            }
            set {
                this["WarnAppExit"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool LockInBackground {
            get {
                return ((bool)(this["LockInBackground"]));
            }
            set {
                this["LockInBackground"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("1")]
        public int AutoLock {
            get {
                return ((int)(this["AutoLock"]));
            }
            set {
                this["AutoLock"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int EmptyClipboard {
            get {
                return ((int)(this["EmptyClipboard"]));
            }
            set {
                this["EmptyClipboard"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("2")]
        public int PasswordType {
            get {
                return ((int)(this["PasswordType"]));
            }
            set {
                this["PasswordType"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int PasswordAttempts {
            get {
                return ((int)(this["PasswordAttempts"]));
            }
            set {
                this["PasswordAttempts"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int WrongPasswordAttempts {
            get {
                return ((int)(this["WrongPasswordAttempts"]));
            }
            set {
                this["WrongPasswordAttempts"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool UiConfigureCloudSync {
            get {
                return ((bool)(this["UiConfigureCloudSync"]));
            }
            set {
                this["UiConfigureCloudSync"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool UseWebsiteIcons {
            get {
                return ((bool)(this["UseWebsiteIcons"]));
            }
            set {
                this["UseWebsiteIcons"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool LockIfWindowClosed {
            get {
                return ((bool)(this["LockIfWindowClosed"]));
            }
            set {
                this["LockIfWindowClosed"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int FastUnlock {
            get {
                return ((int)(this["FastUnlock"]));
            }
            set {
                this["FastUnlock"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int UpdateStage {
            get {
                return ((int)(this["UpdateStage"]));
            }
            set {
                this["UpdateStage"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string FlowDirection {
            get {
                return ((string)(this["FlowDirection"]));
            }
            set {
                this["FlowDirection"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SkyDriveUserEmail {
            get {
                return ((string)(this["SkyDriveUserEmail"]));
            }
            set {
                this["SkyDriveUserEmail"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool CrashReporting {
            get {
                return ((bool)(this["CrashReporting"]));
            }
            set {
                this["CrashReporting"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool UsageStatistics {
            get {
                return ((bool)(this["UsageStatistics"]));
            }
            set {
                this["UsageStatistics"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool WarnFileAttachments {
            get {
                return ((bool)(this["WarnFileAttachments"]));
            }
            set {
                this["WarnFileAttachments"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("-1")]
        public int LastSelectedTemplate {
            get {
                return ((int)(this["LastSelectedTemplate"]));
            }
            set {
                this["LastSelectedTemplate"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string HistoryDialogPlacement {
            get {
                return ((string)(this["HistoryDialogPlacement"]));
            }
            set {
                this["HistoryDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool DownloadBetaVersions {
            get {
                return ((bool)(this["DownloadBetaVersions"]));
            }
            set {
                this["DownloadBetaVersions"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("-1")]
        public int DefaultLabel {
            get {
                return ((int)(this["DefaultLabel"]));
            }
            set {
                this["DefaultLabel"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("-1")]
        public int LastUsedLabel {
            get {
                return ((int)(this["LastUsedLabel"]));
            }
            set {
                this["LastUsedLabel"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int CardsSubtitle {
            get {
                return ((int)(this["CardsSubtitle"]));
            }
            set {
                this["CardsSubtitle"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool HidePasswords {
            get {
                return ((bool)(this["HidePasswords"]));
            }
            set {
                this["HidePasswords"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("30")]
        public int WarnExpiringCards {
            get {
                return ((int)(this["WarnExpiringCards"]));
            }
            set {
                this["WarnExpiringCards"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string ExpiringCardsHash {
            get {
                return ((string)(this["ExpiringCardsHash"]));
            }
            set {
                this["ExpiringCardsHash"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool SearchAllCards {
            get {
                return ((bool)(this["SearchAllCards"]));
            }
            set {
                this["SearchAllCards"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SetAutofillDialogPlacement {
            get {
                return ((string)(this["SetAutofillDialogPlacement"]));
            }
            set {
                this["SetAutofillDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool ParanoidMode {
            get {
                return ((bool)(this["ParanoidMode"]));
            }
            set {
                this["ParanoidMode"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string LogDialogPlacement {
            get {
                return ((string)(this["LogDialogPlacement"]));
            }
            set {
                this["LogDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int RatedVersion {
            get {
                return ((int)(this["RatedVersion"]));
            }
            set {
                this["RatedVersion"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime FirstStart {
            get {
                return ((DateTime)(this["FirstStart"]));
            }
            set {
                this["FirstStart"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int RerateMonth {
            get {
                return ((int)(this["RerateMonth"]));
            }
            set {
                this["RerateMonth"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool FavoritesAtTop {
            get {
                return ((bool)(this["FavoritesAtTop"]));
            }
            set {
                this["FavoritesAtTop"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool SearchPasswords {
            get {
                return ((bool)(this["SearchPasswords"]));
            }
            set {
                this["SearchPasswords"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int SearchPreview {
            get {
                return ((int)(this["SearchPreview"]));
            }
            set {
                this["SearchPreview"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("10")]
        public int RequirePassword {
            get {
                return ((int)(this["RequirePassword"]));
            }
            set {
                this["RequirePassword"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool Hello {
            get {
                return ((bool)(this["Hello"]));
            }
            set {
                this["Hello"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastPasswordRequest {
            get {
                return ((DateTime)(this["LastPasswordRequest"]));
            }
            set {
                this["LastPasswordRequest"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastMigration {
            get {
                return ((DateTime)(this["LastMigration"]));
            }
            set {
                this["LastMigration"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("1")]
        public int NextMigrationIn {
            get {
                return ((int)(this["NextMigrationIn"]));
            }
            set {
                this["NextMigrationIn"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool DontShowGoWindows10 {
            get {
                return ((bool)(this["DontShowGoWindows10"]));
            }
            set {
                this["DontShowGoWindows10"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime AskAgainAfter2 {
            get {
                return ((DateTime)(this["AskAgainAfter2"]));
            }
            set {
                this["AskAgainAfter2"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int OldNews {
            get {
                return ((int)(this["OldNews"]));
            }
            set {
                this["OldNews"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool AboveAll {
            get {
                return ((bool)(this["AboveAll"]));
            }
            set {
                this["AboveAll"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("30")]
        public int AskPassword {
            get {
                return ((int)(this["AskPassword"]));
            }
            set {
                this["AskPassword"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool HelloForAutofill {
            get {
                return ((bool)(this["HelloForAutofill"]));
            }
            set {
                this["HelloForAutofill"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool AutoStartHello {
            get {
                return ((bool)(this["AutoStartHello"]));
            }
            set {
                this["AutoStartHello"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool LockIfComputerLocked {
            get {
                return ((bool)(this["LockIfComputerLocked"]));
            }
            set {
                this["LockIfComputerLocked"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool ExcludeSimilarCharacters {
            get {
                return ((bool)(this["ExcludeSimilarCharacters"]));
            }
            set {
                this["ExcludeSimilarCharacters"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("@#$&*-+!?%^._:'\\/{}[]=()<>")]
        public string SymbolsAlphabet {
            get {
                return ((string)(this["SymbolsAlphabet"]));
            }
            set {
                this["SymbolsAlphabet"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("@#$&*-+!?%^._:'\\/{}[]=()<>")]
        public string SeparatorAlphabet {
            get {
                return ((string)(this["SeparatorAlphabet"]));
            }
            set {
                this["SeparatorAlphabet"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool ShowCardCount {
            get {
                return ((bool)(this["ShowCardCount"]));
            }
            set {
                this["ShowCardCount"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool ExpiryLabels {
            get {
                return ((bool)(this["ExpiryLabels"]));
            }
            set {
                this["ExpiryLabels"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool SamePasswordsLabel {
            get {
                return ((bool)(this["SamePasswordsLabel"]));
            }
            set {
                this["SamePasswordsLabel"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool WeakPasswordsLabel {
            get {
                return ((bool)(this["WeakPasswordsLabel"]));
            }
            set {
                this["WeakPasswordsLabel"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool SearchByLabels {
            get {
                return ((bool)(this["SearchByLabels"]));
            }
            set {
                this["SearchByLabels"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("title_asc")]
        public string Sorting {
            get {
                return ((string)(this["Sorting"]));
            }
            set {
                this["Sorting"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int BackupInterval {
            get {
                return ((int)(this["BackupInterval"]));
            }
            set {
                this["BackupInterval"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string BackupLocation {
            get {
                return ((string)(this["BackupLocation"]));
            }
            set {
                this["BackupLocation"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastBackupTime {
            get {
                return ((DateTime)(this["LastBackupTime"]));
            }
            set {
                this["LastBackupTime"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool LastBackupFailed {
            get {
                return ((bool)(this["LastBackupFailed"]));
            }
            set {
                this["LastBackupFailed"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool IsSpecialExpanded {
            get {
                return ((bool)(this["IsSpecialExpanded"]));
            }
            set {
                this["IsSpecialExpanded"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool IsLabelsExpanded {
            get {
                return ((bool)(this["IsLabelsExpanded"]));
            }
            set {
                this["IsLabelsExpanded"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool IsTallaTecExpanded {
            get {
                return ((bool)(this["IsTallaTecExpanded"]));
            }
            set {
                this["IsTallaTecExpanded"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool IsSecurityExpanded {
            get {
                return ((bool)(this["IsSecurityExpanded"]));
            }
            set {
                this["IsSecurityExpanded"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SetupTasksToDo {
            get {
                return ((string)(this["SetupTasksToDo"]));
            }
            set {
                this["SetupTasksToDo"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool IsCategoriesExpanded {
            get {
                return ((bool)(this["IsCategoriesExpanded"]));
            }
            set {
                this["IsCategoriesExpanded"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int LockScreenBackground {
            get {
                return ((int)(this["LockScreenBackground"]));
            }
            set {
                this["LockScreenBackground"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int LockScreenText {
            get {
                return ((int)(this["LockScreenText"]));
            }
            set {
                this["LockScreenText"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int LockScreenTexture {
            get {
                return ((int)(this["LockScreenTexture"]));
            }
            set {
                this["LockScreenTexture"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SelectTextureDialogPlacement {
            get {
                return ((string)(this["SelectTextureDialogPlacement"]));
            }
            set {
                this["SelectTextureDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string SelectDatabaseDialogPlacement {
            get {
                return ((string)(this["SelectDatabaseDialogPlacement"]));
            }
            set {
                this["SelectDatabaseDialogPlacement"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool TeachExtraDatabases {
            get {
                return ((bool)(this["TeachExtraDatabases"]));
            }
            set {
                this["TeachExtraDatabases"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string FamilyApiUserInfo {
            get {
                return ((string)(this["FamilyApiUserInfo"]));
            }
            set {
                this["FamilyApiUserInfo"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string PersonalEmail {
            get {
                return ((string)(this["PersonalEmail"]));
            }
            set {
                this["PersonalEmail"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string MsGraphAccountId {
            get {
                return ((string)(this["MsGraphAccountId"]));
            }
            set {
                this["MsGraphAccountId"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string GDriveLocation {
            get {
                return ((string)(this["GDriveLocation"]));
            }
            set {
                this["GDriveLocation"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string CloudName2 {
            get {
                return ((string)(this["CloudName2"]));
            }
            set {
                this["CloudName2"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int LastSyncError {
            get {
                return ((int)(this["LastSyncError"]));
            }
            set {
                this["LastSyncError"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string LastSyncErrorInfo {
            get {
                return ((string)(this["LastSyncErrorInfo"]));
            }
            set {
                this["LastSyncErrorInfo"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastSyncTime {
            get {
                return ((DateTime)(this["LastSyncTime"]));
            }
            set {
                this["LastSyncTime"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastSyncCompletion {
            get {
                return ((DateTime)(this["LastSyncCompletion"]));
            }
            set {
                this["LastSyncCompletion"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string CloudFileRevision {
            get {
                return ((string)(this["CloudFileRevision"]));
            }
            set {
                this["CloudFileRevision"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string LocalFileRevision {
            get {
                return ((string)(this["LocalFileRevision"]));
            }
            set {
                this["LocalFileRevision"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int DropboxState {
            get {
                return ((int)(this["DropboxState"]));
            }
            set {
                this["DropboxState"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string DropboxUserName {
            get {
                return ((string)(this["DropboxUserName"]));
            }
            set {
                this["DropboxUserName"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string DropboxUserEmail {
            get {
                return ((string)(this["DropboxUserEmail"]));
            }
            set {
                this["DropboxUserEmail"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int GDriveState {
            get {
                return ((int)(this["GDriveState"]));
            }
            set {
                this["GDriveState"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string GDriveUserName {
            get {
                return ((string)(this["GDriveUserName"]));
            }
            set {
                this["GDriveUserName"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string GDriveUserEmail {
            get {
                return ((string)(this["GDriveUserEmail"]));
            }
            set {
                this["GDriveUserEmail"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int MsGraphState {
            get {
                return ((int)(this["MsGraphState"]));
            }
            set {
                this["MsGraphState"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string MsGraphUserName {
            get {
                return ((string)(this["MsGraphUserName"]));
            }
            set {
                this["MsGraphUserName"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string MsGraphUserEmail {
            get {
                return ((string)(this["MsGraphUserEmail"]));
            }
            set {
                this["MsGraphUserEmail"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int WebDavState {
            get {
                return ((int)(this["WebDavState"]));
            }
            set {
                this["WebDavState"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string WebDavUserName {
            get {
                return ((string)(this["WebDavUserName"]));
            }
            set {
                this["WebDavUserName"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string WebDavUserEmail {
            get {
                return ((string)(this["WebDavUserEmail"]));
            }
            set {
                this["WebDavUserEmail"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool HasAccess {
            get {
                return ((bool)(this["HasAccess"]));
            }
            set {
                this["HasAccess"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        public DateTime LastHelpUpdate {
            get {
                return ((DateTime)(this["LastHelpUpdate"]));
            }
            set {
                this["LastHelpUpdate"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string HelpJson {
            get {
                return ((string)(this["HelpJson"]));
            }
            set {
                this["HelpJson"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool MigrateGen1 {
            get {
                return ((bool)(this["MigrateGen1"]));
            }
            set {
                this["MigrateGen1"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("")]
        public string DefaultDatabase {
            get {
                return ((string)(this["DefaultDatabase"]));
            }
            set {
                this["DefaultDatabase"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("-1")]
        public int Theme {
            get {
                return ((int)(this["Theme"]));
            }
            set {
                this["Theme"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int SetupTasksVersion {
            get {
                return ((int)(this["SetupTasksVersion"]));
            }
            set {
                this["SetupTasksVersion"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("False")]
        public bool Premium {
            get {
                return ((bool)(this["Premium"]));
            }
            set {
                this["Premium"] = value;
            }
        }
    }
}
