/*
 * Displays one vault field and lets the user copy, open or inspect its value. When the control
 * loads, it takes a FieldHolder from its DataContext and calls OnStart, which subscribes the
 * holder to shared settings, search and one-time-password events; OnStop on unload removes those
 * subscriptions. CreateHolder picks the holder type: CommonHolder shows the stored value, and
 * OneTimePasswordHolder shows a computed passcode and its countdown phase. Clearing history is not
 * done here; the control raises a bubbling ClearHistory event for an ancestor to handle.
 */
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Models.Totp;
using TallaTec.Support;
using System.ComponentModel;
using TallaTec.Strings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TallaTec.Properties;
using TallaTec.Ui.Models;

namespace TallaTec.Ui
{
    /// <summary>
    /// Interaction logic for ViewCardField.xaml
    /// </summary>
    public partial class ViewCardField : UserControl
    {
        /// <summary>
        /// Set only in OnControlLoaded; stays null if the DataContext is not a FieldHolder, so
        /// every member that reads Field depends on Loaded having run with a holder.
        /// </summary>
        private FieldHolder _holder;

        #region Public Properties

        /// <summary>
        /// Bubbles up the element tree, so any ancestor can handle it by subscribing to
        /// ClearHistory.
        /// </summary>
        public static readonly RoutedEvent ClearHistoryEvent = EventManager.RegisterRoutedEvent(
            "ClearHistory", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewCardField));

        public event RoutedEventHandler ClearHistory
        {
            add { AddHandler(ClearHistoryEvent, value); }
            remove { RemoveHandler(ClearHistoryEvent, value); }
        }


        public XField Field => this._holder.Field;

        public int Index => this._holder.Index;

        private bool HasValue => this.Field != null && this.Field.HasValue;

        #endregion Public Properties

        #region Constructor

        public ViewCardField()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// One-time-password fields get a holder that computes passcodes; every other field gets
        /// CommonHolder, which shows the stored value.
        /// </summary>
        public static FieldHolder CreateHolder(XField field, int index)
        {
            if (field.IsOneTimePassword) return new OneTimePasswordHolder(field, index);
            return new CommonHolder(field, index);
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Loaded can fire again after Unloaded, and each time the holder is read afresh and
        /// resubscribed, so OnStart and OnStop calls stay paired.
        /// </summary>
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            this._holder = DataContext as FieldHolder;
            this._holder?.OnStart();
        }

        /// <summary>
        /// Unsubscribing here matters because the holder is attached to events on shared singleton
        /// instances, which would otherwise keep it referenced and notified after the control is
        /// gone.
        /// </summary>
        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            this._holder?.OnStop();
        }

        private void CopyToClipboard()
        {
            D.Func();
            if (!HasValue) return;
            // Copies the holder's ClipboardValue, not the displayed text, so a formatted card
            // number or a split passcode is copied without the added formatting.
            ClipboardModel.Instance.CopyToClipboard(this._holder.ClipboardValue, true);
            var toast = GetClipboardToast();
            if (toast != null)
            {
                ((Storyboard) FindResource("ToastAnimationStoryboard")).Begin(toast);
            }
        }

        /// <summary>
        /// Walks up the visual parents and asks each FrameworkElement to resolve the name in its
        /// name scope; the nearest ancestor that defines the toast wins, and reaching the root
        /// returns null, so no animation plays.
        /// </summary>
        private FrameworkElement GetClipboardToast()
        {
            DependencyObject current = this;
            while (true)
            {
                current = VisualTreeHelper.GetParent(current);
                if (current == null) return null;
                if (current is FrameworkElement element)
                {
                    var toast = element.FindName("_clipboardToast");
                    if (toast != null) return (FrameworkElement) toast;
                }
            }
        }

        #endregion Instance Methods

        #region Event Handlers

        private void OnValueMouseDown(object sender, MouseButtonEventArgs e)
        {
            D.Func();
            if (e.ChangedButton != MouseButton.Left) return;
            CopyToClipboard();
        }

        private void OnComposeButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (!HasValue) return;
            // A bare address gets the mailto: prefix; a value that already starts with it is
            // passed through unchanged.
            MiscUtils.OpenUrl(this.Field.Value.StartsWith(("mailto:")) ? this.Field.Value : "mailto:" + this.Field.Value);
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (!HasValue) return;
            MiscUtils.OpenUrl(MiscUtils.NormalizeUrl(this.Field.Value));
        }

        private void OnCopyTextCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            CopyToClipboard();
        }

        private void OnShowPasswordButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
        }

        private void OnHidePasswordButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
        }
        private void OnHistoryButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            D.Func();
            // The dialog is modal and owned by the window containing this control, so ShouldClear
            // is read only after the user closes it.
            var dialog = new HistoryDialog {Values = this.Field.History, Prompt = this.Field.Name, Owner = Window.GetWindow(this)};
            dialog.ShowDialog();
            if (dialog.ShouldClear)
            {
                RaiseEvent(new RoutedEventArgs(ClearHistoryEvent));
            }
        }

        #endregion Event Handlers


        #region Holder Definition

        public abstract class FieldHolder : INotifyPropertyChanged
        {
            public const string DISPLAY_VALUE_PROPERTY = "DisplayValue";
            /// <summary>
            /// The string matches the property name below, so bindings to SouldShowPassword refresh
            /// when this is raised.
            /// </summary>
            public const string SHOULD_SHOW_PASSWORD_PROPERTY = "SouldShowPassword";
            private bool _souldShowPassword;
            public const string SERACH_QUERY_PROPERTY = "SearchQuery";
            public const string PHASE_PROPERTY = "Phase";
            private double _phase;

            public FieldHolder(XField field, int index)
            {
                this.Field = field;
                Index = index;
                // The initial visibility is the inverse of the HidePasswords setting;
                // OnSettingsChanged keeps it in sync afterward.
                this._souldShowPassword = !Settings.Default.HidePasswords;
            }

            public XField Field { get; set; }

            public int Index { get; set; }

            public bool SouldShowPassword
            {
                get => this._souldShowPassword;

                set
                {
                    // Setting the same value raises no notification, so bindings are not refreshed
                    // needlessly.
                    if (this._souldShowPassword == value) return;
                    this._souldShowPassword = value;
                    NotifyPropertyChanged(SHOULD_SHOW_PASSWORD_PROPERTY);
                }
            }

            /// <summary>
            /// The base rule offers history only for hidden fields that have history; the
            /// one-time-password holder drops the hidden requirement.
            /// </summary>
            public virtual bool ShouldShouwHistory => this.Field.IsHidden && this.Field.HasHistory;

            /// <summary>
            /// Read straight from the shared card list model; OnSearchQueryUpdated re-raises the
            /// change so bindings read it again.
            /// </summary>
            public string SearchQuery => CardListModel.Instance.SearchQuery;

            public virtual bool HasCountdownIndicator => false;

            public double Phase
            {
                get => this._phase;

                set
                {
                    // Countdown ticks often repeat the same phase, and this check skips redundant
                    // notifications.
                    if (_phase == value) return;
                    this._phase = value;
                    NotifyPropertyChanged(PHASE_PROPERTY);
                }
            }

            public abstract string DisplayValue { get; }
            public abstract string ClipboardValue { get; }

            #region Events

            /// <summary>
            /// Every subscription made here must be removed in OnStop; overrides call the base
            /// first and add their own pairs.
            /// </summary>
            public virtual void OnStart()
            {
                Settings.Default.PropertyChanged += OnSettingsChanged;
                CardListModel.Instance.SearchQueryUpdated += OnSearchQueryUpdated;
            }

            public virtual void OnStop()
            {
                Settings.Default.PropertyChanged -= OnSettingsChanged;
                CardListModel.Instance.SearchQueryUpdated -= OnSearchQueryUpdated;
            }

            #endregion Events

            #region Event Handlers

            private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                // Other settings are ignored; only HidePasswords changes the visibility state.
                if (e.PropertyName == "HidePasswords")
                {
                    SouldShowPassword = !Settings.Default.HidePasswords;
                }
            }

            private void OnSearchQueryUpdated()
            {
                NotifyPropertyChanged(SERACH_QUERY_PROPERTY);
            }

            #endregion Event Handlers

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            #region Implementation

            protected void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion Implementation
        }

        public class CommonHolder : FieldHolder
        {
            public CommonHolder(XField field, int index) : base(field, index)
            {
            }

            public override string DisplayValue
            {
                get
                {
                    // Card-number formatting applies only when the field has a value and its
                    // autofill hint is "cc-number"; every other field shows the raw value.
                    if (this.Field.HasValue && this.Field.Autofill == "cc-number") return MiscUtils.FormatCreditCardNumber(this.Field.Value);
                    return this.Field.Value;
                }
            }

            public override string ClipboardValue => this.Field.Value;
        }

        public class OneTimePasswordHolder : FieldHolder
        {
            private readonly OneTimePasswordModel.SecretKey _secretKey;

            public OneTimePasswordHolder(XField field, int index) : base(field, index)
            {
                // The key is parsed once from the stored value. A null result means no passcode
                // can be produced: the display shows the invalid-value text, ClipboardValue is
                // null and the countdown indicator is hidden.
                this._secretKey = OneTimePasswordModel.Instance.GetSecretKey(this.Field.Value);
            }

            public override string DisplayValue
            {
                get
                {
                    string v = null;
                    if (this._secretKey != null)
                    {
                        v = OneTimePasswordModel.Instance.GetPasscode(this._secretKey);
                    }

                    if (!string.IsNullOrEmpty(v))
                    {
                        if (!MiscUtils.IsRtl())
                        {
                            // Splits the code at half its length with a space, for example
                            // "123456" becomes "123 456" and a five-digit "12345" becomes "12
                            // 345", and wraps the text in Unicode directional formatting
                            // characters for left-to-right layouts.
                            return string.Format("\u202A\u202A\u202A{0} {1}\u202C\u202C", v.Substring(0, v.Length/2),
                                v.Substring(v.Length/2));
                        }
                        // In right-to-left layouts the code is shown unsplit and unwrapped.
                        return v;
                    }
                    return StringModel.GetString("invalid_value_text");
                }
            }

            public override string ClipboardValue
            {
                get
                {
                    if (this._secretKey != null)
                    {
                        // Calls GetPasscode again rather than reusing the displayed text, so the
                        // copy contains no space or directional characters.
                        return OneTimePasswordModel.Instance.GetPasscode(this._secretKey);
                    }
                    return null;
                }
            }

            public override bool HasCountdownIndicator => this._secretKey != null;

            public override bool ShouldShouwHistory => this.Field.HasHistory;

            #region Events

            public override void OnStart()
            {
                base.OnStart();
                OneTimePasswordModel.Instance.Countdown += OnCountdown;
                OneTimePasswordModel.Instance.CounterChanged += OnCounterChanged;
            }

            private void OnCountdown(double phase)
            {
                Phase = phase;
            }

            private void OnCounterChanged()
            {
                // Raising DisplayValue makes bindings call the getter again, which computes a new
                // passcode from the same secret key.
                NotifyPropertyChanged(DISPLAY_VALUE_PROPERTY);
            }

            /// <summary>
            /// Removes the base subscriptions and both one-time-password subscriptions, matching
            /// everything OnStart added.
            /// </summary>
            public override void OnStop()
            {
                base.OnStop();
                OneTimePasswordModel.Instance.Countdown -= OnCountdown;
                OneTimePasswordModel.Instance.CounterChanged -= OnCounterChanged;
            }

            #endregion Events
        }
        #endregion Holder Definition
    }
}
