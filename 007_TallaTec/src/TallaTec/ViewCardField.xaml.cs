/*
 * Shows one field of a stored entry as a UserControl whose DataContext is a FieldHolder picked by
 * CreateHolder: a CommonHolder shows the raw value, and a OneTimePasswordHolder shows a live
 * passcode. On Loaded the control takes the holder from its DataContext and calls OnStart, which
 * subscribes to settings and search events and, for one-time codes, to countdown events. Unloaded
 * calls OnStop to drop those subscriptions. The holder raises PropertyChanged so that bindings
 * refresh the shown value, the show-password toggle and the countdown phase. Clicks and the Copy
 * command copy the holder's ClipboardValue and animate a notice found on an ancestor, while the
 * history dialog can raise a bubbling ClearHistory event for an ancestor to act on.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Totp;

namespace TallaTec
{
    public partial class ViewCardField : UserControl
    {
        /// <summary>
        /// Holds the per-field state and notifications, and subclasses supply DisplayValue and
        /// ClipboardValue. OnStart and OnStop must be called in pairs, because the subscribed
        /// events keep a reference to each holder.
        /// </summary>
        public abstract class FieldHolder : INotifyPropertyChanged
        {
            public const string DISPLAY_VALUE_PROPERTY = "DisplayValue";
            /// <summary>
            /// The string must equal the property name SouldShowPassword exactly, since WPF matches
            /// the notification by name against the toggle's binding.
            /// </summary>
            public const string SHOULD_SHOW_PASSWORD_PROPERTY = "SouldShowPassword";
            public event PropertyChangedEventHandler PropertyChanged;

            private bool _souldShowPassword;

            public const string SERACH_QUERY_PROPERTY = "SearchQuery";

            public FieldHolder(XField field, int index)
            {
                Field = field;
                Index = index;
                // Starts from the global setting, and OnSettingsChanged overwrites any per-field
                // toggle whenever HidePasswords changes.
                _souldShowPassword = !Settings.Default.HidePasswords;
            }

            public XField Field { get; set; }

            public int Index { get; set; }

            public const string PHASE_PROPERTY = "Phase";

            public abstract string DisplayValue { get; }

            public abstract string ClipboardValue { get; }

            public virtual void OnStart()
            {
                Settings.Default.PropertyChanged += OnSettingsChanged;
                CardListModel.Instance.SearchQueryUpdated += OnSearchQueryUpdated;
            }

            /// <summary>
            /// Mirrors OnStart. Without these removals, the settings object and list model keep
            /// referencing the holder and keep calling it after the control unloads.
            /// </summary>
            public virtual void OnStop()
            {
                Settings.Default.PropertyChanged -= OnSettingsChanged;
                CardListModel.Instance.SearchQueryUpdated -= OnSearchQueryUpdated;
            }

            public bool SouldShowPassword
            {
                get => _souldShowPassword;

                // Notifies only on a real change, so a two-way binding writing back the same value
                // raises no extra event.
                set
                {
                    if (_souldShowPassword != value)
                    {
                        _souldShowPassword = value;
                        NotifyPropertyChanged(SHOULD_SHOW_PASSWORD_PROPERTY);
                    }
                }
            }

            /// <summary>
            /// Plain fields offer history only when hidden and with history, and the one-time
            /// holder drops the hidden condition.
            /// </summary>
            public virtual bool ShouldShouwHistory =>
                Field.IsHidden && Field.HasHistory;

            public string SearchQuery => CardListModel.Instance.SearchQuery;

            public virtual bool HasCountdownIndicator => false;

            private double _phase;

            public double Phase
            {
                get => _phase;

                set
                {
                    // Countdown updates can arrive often, and equal values are skipped so that
                    // bindings are not refreshed for nothing.
                    if (_phase != value)
                    {
                        _phase = value;
                        NotifyPropertyChanged(PHASE_PROPERTY);
                    }
                }
            }

            private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                // Changes to any other setting are ignored here.
                if (e.PropertyName == "HidePasswords")
                {
                    SouldShowPassword = !Settings.Default.HidePasswords;
                }
            }

            private void OnSearchQueryUpdated()
            {
                // SearchQuery reads the model on every get, so this notification makes bindings
                // re-read the current query.
                NotifyPropertyChanged(SERACH_QUERY_PROPERTY);
            }

            protected void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public class CommonHolder : FieldHolder
        {
            public CommonHolder(XField field, int index) : base(field, index)
            {
            }

            public override string DisplayValue => Field.Value;

            public override string ClipboardValue => Field.Value;
        }

        public class OneTimePasswordHolder : FieldHolder
        {
            /// <summary>
            /// Parsed once from Field.Value. A null key makes DisplayValue show the invalid text,
            /// ClipboardValue return null and HasCountdownIndicator false.
            /// </summary>
            private OneTimePasswordModel.SecretKey _secretKey;

            public OneTimePasswordHolder(XField field, int index)
                : base(field, index)
            {
                _secretKey = OneTimePasswordModel.Instance.GetSecretKey(Field.Value);
            }

            public override string DisplayValue
            {
                // Recomputed on every read, so OnCounterChanged only has to notify and the binding
                // fetches the new code.
                get
                {
                    string output = null;
                    if (_secretKey != null)
                    {
                        output = OneTimePasswordModel.Instance.GetPasscode(_secretKey);
                    }

                    if (!string.IsNullOrEmpty(output))
                    {
                        // In left-to-right layouts the code is split in half with a space and
                        // wrapped in Unicode directional marks: "123456" gives Substring(0,3)
                        // "123" and Substring(3) "456", shown as "123 456", while "1234567" splits
                        // as "123 4567". Right-to-left layouts get the unsplit code.
                        if (!MiscUtils.IsRtl())
                        {
                            return string.Format(CultureInfo.CurrentCulture,
                                "\u202A\u202A\u202A{0} {1}\u202C\u202C",
                                output.Substring(0, output.Length / 2),
                                output.Substring(output.Length / 2));
                        }

                        return output;
                    }

                    // Reached when there is no key or the passcode came back null or empty.
                    return StringModel.GetString("invalid_value_text");
                }
            }

            /// <summary>
            /// Returns the bare passcode rather than the spaced display text, so the pasted code
            /// has no space or directional marks.
            /// </summary>
            public override string ClipboardValue
            {
                get
                {
                    if (_secretKey != null)
                    {
                        return OneTimePasswordModel.Instance.GetPasscode(_secretKey);
                    }

                    return null;
                }
            }

            public override bool HasCountdownIndicator => _secretKey != null;

            public override bool ShouldShouwHistory => Field.HasHistory;

            /// <summary>
            /// Adds the countdown subscriptions on top of the base ones, and OnStop removes the
            /// same pairs.
            /// </summary>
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
                // change display value
                NotifyPropertyChanged(DISPLAY_VALUE_PROPERTY);
            }

            public override void OnStop()
            {
                base.OnStop();
                OneTimePasswordModel.Instance.Countdown -= OnCountdown;
                OneTimePasswordModel.Instance.CounterChanged -= OnCounterChanged;
            }
        }

        /// <summary>
        /// Assigned only in OnControlLoaded, and Field, Index and copying all read through it, so
        /// the DataContext must be a FieldHolder before those are used.
        /// </summary>
        private FieldHolder _holder;

        public XField Field => _holder.Field;

        public int Index => _holder.Index;

        /// <summary>
        /// The event bubbles from this control up through its ancestors, and this control never
        /// changes the history itself.
        /// </summary>
        public static readonly RoutedEvent ClearHistoryEvent =
            EventManager.RegisterRoutedEvent("ClearHistory", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(ViewCardField));

        public event RoutedEventHandler ClearHistory
        {
            add => AddHandler(ClearHistoryEvent, value);
            remove => RemoveHandler(ClearHistoryEvent, value);
        }

        private bool HasValue => Field != null && Field.HasValue;

        public ViewCardField()
        {
            InitializeComponent();
        }

        public static FieldHolder CreateHolder(XField field, int index)
        {
            // One-time password fields get the passcode holder, and every other field shows its
            // plain value.
            if (field.IsOneTimePassword) return new OneTimePasswordHolder(field, index);
            return new CommonHolder(field, index);
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must already be set when Loaded fires, and a DataContext that is not
            // a FieldHolder leaves _holder null and skips OnStart.
            _holder = DataContext as FieldHolder;
            _holder?.OnStart();
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            _holder?.OnStop();
        }

        private void CopyToClipboard()
        {
            D.Func();
            if (HasValue)
            {
                // Copies ClipboardValue rather than Field.Value, so a one-time field puts its
                // current code on the clipboard.
                ClipboardModel.Instance.CopyToClipboard(_holder.ClipboardValue, true);

                var toast = GetClipboardToast();
                if (toast != null)
                {
                    // FindResource throws when the key is not found in this control, its ancestors
                    // or the application, so the storyboard must be defined in one of them.
                    var storyboard = (Storyboard) FindResource("ToastAnimationStoryboard");
                    storyboard.Begin(toast);
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree and asks each FrameworkElement's name scope for
        /// "_clipboardToast", where the first match wins. Reaching the root returns null, and the
        /// copy then happens without a notice.
        /// </summary>
        private FrameworkElement GetClipboardToast()
        {
            DependencyObject parent = this;
            while (true)
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent == null) return null;

                if (parent is FrameworkElement frameworkElement)
                {
                    var toast = frameworkElement.FindName("_clipboardToast");
                    if (toast != null) return (FrameworkElement) toast;
                }
            }
        }

        private void OnValueMouseDown(object sender, MouseButtonEventArgs e)
        {
            D.Func();
            // Only the left button copies, and other buttons are ignored.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            CopyToClipboard();
        }

        private void OnComposeButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (HasValue)
            {
                // Adds the prefix unless it is already present, so "x" opens "mailto:x" and
                // "mailto:x" stays as it is.
                MiscUtils.OpenUrl(Field.Value.StartsWith("mailto:") ? Field.Value : "mailto:" + Field.Value);
            }
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            if (HasValue)
            {
                MiscUtils.OpenUrl(MiscUtils.NormalizeUrl(Field.Value));
            }
        }

        /// <summary>
        /// Bound to ApplicationCommands.Copy in the XAML, so the standard copy gesture inside the
        /// control takes the same path as a click.
        /// </summary>
        private void OnCopyTextCommand(object sender, ExecutedRoutedEventArgs e)
        {
            D.Func();
            CopyToClipboard();
        }

        /// <summary>
        /// The toggle's IsChecked binding is two-way by default, so SouldShowPassword changes
        /// through the binding rather than in this handler or the next one.
        /// </summary>
        private void OnShowPasswordButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
        }

        private void OnHidePasswordButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
        }

        private void OnHistoryButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // The dialog receives the field's history and name, and its Owner ties it to the
            // hosting window.
            var dialog = new HistoryDialog
            {
                Values = Field.History,
                Prompt = Field.Name,
                Owner = Window.GetWindow(this),
            };
            dialog.ShowDialog();
            // ShowDialog blocks until the dialog closes, so ShouldClear holds the user's choice,
            // and an ancestor handling ClearHistory does the clearing.
            if (dialog.ShouldClear)
            {
                RaiseEvent(new RoutedEventArgs(ClearHistoryEvent));
            }
        }
    }
}
