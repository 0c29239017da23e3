namespace App.Ui {
	public sealed partial class SettingsPanel: System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
		private System.Collections.Generic.Dictionary<string,string> languageCultures;
		private System.Collections.Generic.List<int> labelIds;
		private bool settingsHooked;
		private System.Collections.Generic.List<string> languages;
		private string selectedLanguage;
		private System.Collections.Generic.List<string> warnExpiringCards;
		private int warnExpiringIndex;
		private System.Collections.Generic.List<string> labelNames;
		private int selectedLabelIndex;
		private bool featureOn;
		private bool contentLoaded;
		private static string[] refreshSettingNames= new string[] { StringTable.Get(-30446807), StringTable.Get(-30446848), StringTable.Get(-30446821), StringTable.Get(-30446740), StringTable.Get(-30446780), StringTable.Get(-30446758), StringTable.Get(-30446418), StringTable.Get(-30446462), StringTable.Get(-30446439), StringTable.Get(-30446355), StringTable.Get(-30446400) };
		public SettingsPanel () {
			Log.Trace(System.Array.Empty<object>());
			featureOn=IsRestricted && Preferences.IsFeatureEnabled();
			InitLanguages();
			InitWarnExpiringCards();
			InitLabels();
			this.DataContext=this;
			InitializeComponent();
		}
		public System.Collections.Generic.List<string> Languages {
			get {
				return languages;
			}
			private set {
				languages=value;
			}
		}
		public string SelectedLanguage {
			get {
				return selectedLanguage;
			}
			set {
				if (selectedLanguage!=value) {
					selectedLanguage=value;
					string culture;
					if (languageCultures.TryGetValue(value, out culture)) {
						TallaTec.Properties.Settings.Default.CurrentLanguage=culture;
						TallaTec.Properties.Settings.Default.Save();
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Delegate) (HandlerCache.cachedRefresh ?? (HandlerCache.cachedRefresh=new System.Action(HandlerCache.Instance.OnLanguageChanged))));
					}
				}
			}
		}
		public System.Collections.Generic.List<string> WarnExpiringCards {
			get {
				return warnExpiringCards;
			}
			private set {
				warnExpiringCards=value;
			}
		}
		public int WarnExpiringIndex {
			get {
				return warnExpiringIndex;
			}
			set {
				if (warnExpiringIndex!=value) {
					warnExpiringIndex=value;
					if (value>=0) {
						TallaTec.Properties.Settings.Default.WarnExpiringCards=warnExpiringIndex*15;
						TallaTec.Properties.Settings.Default.Save();
					}
				}
			}
		}
		public System.Collections.Generic.List<string> LabelNames {
			get {
				return labelNames;
			}
			private set {
				labelNames=value;
			}
		}
		public int SelectedLabelIndex {
			get {
				return selectedLabelIndex;
			}
			set {
				if (selectedLabelIndex!=value) {
					selectedLabelIndex=value;
					if (value>=0 && value<labelIds.Count) {
						TallaTec.Properties.Settings.Default.DefaultLabel=labelIds[value];
						TallaTec.Properties.Settings.Default.Save();
					}
				}
			}
		}
		public bool IsRestricted {
			get {
				return !Licensing.Instance().IsUnlocked();
			}
		}
		public bool IsFeatureOn {
			get {
				return featureOn;
			}
			set {
				if (featureOn!=value) {
					Preferences.SetFeatureEnabled(value);
					featureOn=Preferences.IsFeatureEnabled();
				}
			}
		}
		private void OnLoaded (object sender, System.Windows.RoutedEventArgs e) {
			Log.Trace(new object[] { this });
			if (!settingsHooked) {
				TallaTec.Properties.Settings.Default.PropertyChanged+=new System.ComponentModel.PropertyChangedEventHandler(OnSettingChanged);
				settingsHooked=true;
			}
		}
		private void OnUnloaded (object sender, System.Windows.RoutedEventArgs e) {
			Log.Trace(new object[] { this });
			TallaTec.Properties.Settings.Default.PropertyChanged-=new System.ComponentModel.PropertyChangedEventHandler(OnSettingChanged);
			settingsHooked=false;
		}
		private void OnSettingChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			Log.Trace(new object[] { e.PropertyName });
			if (System.Array.IndexOf<string>(refreshSettingNames, e.PropertyName)>=0) {
				AppHost.Instance().Refresh();
			}
		}
		private void InitLanguages () {
			Log.Trace(System.Array.Empty<object>());
			languageCultures=new System.Collections.Generic.Dictionary<string,string>();
			Languages=new System.Collections.Generic.List<string>();
			string name;
			foreach (string culture in Localizer.Instance().Languages) {
				name=GetDisplayName(culture);
				if (!languageCultures.ContainsKey(name)) {
					languageCultures.Add(name, culture);
					Languages.Add(name);
				}
			}
			Languages.Sort();
			name=string.Format(StringTable.Get(-30446378), Localizer.GetText(StringTable.Get(-30446554)), GetDisplayName(System.Threading.Thread.CurrentThread.CurrentUICulture.Name));
			languageCultures.Add(name, System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
			Languages.Insert(0, name);
			foreach (string key in languageCultures.Keys) {
				if (languageCultures[key]==TallaTec.Properties.Settings.Default.CurrentLanguage) {
					selectedLanguage=key;
					return;
				}
			}
		}
		private void InitWarnExpiringCards () {
			Log.Trace(System.Array.Empty<object>());
			WarnExpiringCards=new System.Collections.Generic.List<string>();
			WarnExpiringCards.Add(Localizer.GetText(StringTable.Get(-30524020)));
			for (int i=1; i<=6; i++) {
				WarnExpiringCards.Add(string.Format(StringTable.Get(-30524261), i*15, Localizer.GetText(StringTable.Get(-30524001))));
			}
			warnExpiringIndex=TallaTec.Properties.Settings.Default.WarnExpiringCards/15;
			if (warnExpiringIndex<0 || warnExpiringIndex>=WarnExpiringCards.Count) {
				warnExpiringIndex=2;
			}
		}
		private void InitLabels () {
			Log.Trace(System.Array.Empty<object>());
			labelIds=new System.Collections.Generic.List<int>();
			LabelNames=new System.Collections.Generic.List<string>();
			labelIds.Add(0);
			LabelNames.Add(Localizer.GetText(StringTable.Get(-30446589)));
			foreach (AccountEntry label in new LabelSource()) {
				labelIds.Add(label.Id);
				LabelNames.Add(label.Name);
			}
			int index=labelIds.FindIndex(HandlerCache.cachedPredicate ?? (HandlerCache.cachedPredicate=new System.Predicate<int>(HandlerCache.Instance.MatchesDefaultLabel)));
			selectedLabelIndex=index!=-1 ? index : 0;
		}
		private static string GetDisplayName (string culture) {
			try {
				return new System.Globalization.CultureInfo(culture).DisplayName;
			} catch (System.Exception) {
				return culture;
			}
		}
		private void OnClearIconsClick (object sender, System.Windows.RoutedEventArgs e) {
			Log.Trace(System.Array.Empty<object>());
			TallaTec.Models.WebsiteIconModel.Instance().ClearCache();
			AppHost.Instance().Refresh();
			System.Windows.MessageBox.Show(Localizer.GetText(StringTable.Get(-30446570)), StringTable.Get(-30529754), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
		}
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent () {
			if (contentLoaded) {
				return;
			}
			contentLoaded=true;
			System.Uri location= new System.Uri(StringTable.Get(-30446478), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, location);
		}
		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void System.Windows.Markup.IComponentConnector.Connect (int connectionId, object target) {
			switch (connectionId) {
			  case 1: ((SettingsPanel) target).Loaded+=new System.Windows.RoutedEventHandler(OnLoaded);
				((SettingsPanel) target).Unloaded+=new System.Windows.RoutedEventHandler(OnUnloaded);  break;
			  case 2: ((System.Windows.Controls.Button) target).Click+=new System.Windows.RoutedEventHandler(OnClearIconsClick);  break;
			  default: contentLoaded=true;  break;
			};
		}
		[System.Serializable]
		private sealed partial class HandlerCache {
			public static System.Action cachedRefresh;
			public static System.Predicate<int> cachedPredicate;
			public static readonly HandlerCache Instance= new HandlerCache();
		}
	}
}
