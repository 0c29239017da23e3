using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace App.Ui
{
    public sealed class CardView : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        private PropertyChangedEventHandler propertyChanged;
        private Card card;
        internal Grid CardPanel;
        private bool contentLoaded;

        public CardView()
        {
            Log.aty([]);
            InitializeComponent();
            DataContext = this;
            AddHandler(FieldValueView.ClearHistoryEvent, new RoutedEventHandler(OnClearHistory));
            UpdateCard();
        }

        public Card Card
        {
            get
            {
                return card;
            }

            private set
            {
                card = value;
                OnPropertyChanged(StringTable.ano(-30515138));
                OnPropertyChanged(StringTable.ano(-30455237));
                OnPropertyChanged(StringTable.ano(-30455279));
            }
        }

        public bool HasSamePassword
        {
            get
            {
                if (Card != null)
                {
                    return NotificationService.awr().awr(Card);
                }

                return false;
            }
        }

        public bool HasCompromisedPassword
        {
            get
            {
                if (Card != null)
                {
                    return CompromiseChecker.bli().bli(Card);
                }

                return false;
            }
        }

        public string SearchQuery
        {
            get
            {
                return CardService.caf().SearchQuery;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            CardRepository.bfr().bfr(new Action(OnCardChanged));
            CardService.caf().caj(new Action(OnSearchQueryChanged));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            CardRepository.bfr().bfs(new Action(OnCardChanged));
            CardService.caf().cak(new Action(OnSearchQueryChanged));
        }

        private void OnSearchQueryChanged()
        {
            OnPropertyChanged(StringTable.ano(-30525487));
        }

        private void UpdateCard()
        {
            Log.aty([]);
            Card = CardRepository.bfr().Card;
        }

        private void OnCardChanged()
        {
            Log.aty([]);
            UpdateCard();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void l1lilliIililI(object sender, MouseButtonEventArgs e)
        {
            Log.aty([]);
            if (e.ChangedButton == MouseButton.Left)
            {
                CopyToClipboard(Card.Title);
            }
        }

        private void CopyToClipboard(string text)
        {
            Log.aty([]);
            if (!string.IsNullOrEmpty(text))
            {
                ClipboardService.cmd().cmd(text, true);
                ((Storyboard)FindResource(StringTable.ano(-30525456))).Begin(CardPanel);
            }
        }

        private void OnStarClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            CardService.caf().caf(Card.Id, !Card.HasStar);
        }

        private void OnAutofillClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            CardService.caf().cag(Card.Id, !Card.Autofill.HasValue || !Card.Autofill.Value);
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            Button button = sender as Button;
            if (button != null)
            {
                if (!Card.IsDeleted)
                {
                    ContextMenu contextMenu = FindResource(StringTable.ano(-30538295)) as ContextMenu;
                    contextMenu.PlacementTarget = button;
                    contextMenu.Placement = PlacementMode.Bottom;
                    contextMenu.IsOpen = true;
                    e.Handled = true;
                }
            }
        }

        private void OnClearHistory(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            FieldValueView fieldValueView = e.OriginalSource as FieldValueView;
            if (fieldValueView != null)
            {
                CardService.caf().caf(Card.Id, fieldValueView.CurrentIndex());
            }
        }

        private void OnWebsiteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Log.aty([]);
            CardService.caf().eqq(Card.Id);
        }

        private void OnChangeSymbolExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Log.aty([]);
            SymbolPickerDialog symbolPicker = new SymbolPickerDialog(Card.Symbol, Card.Color);
            symbolPicker.Owner = Window.GetWindow(this);
            bool? flag = symbolPicker.ShowDialog();
            if (flag.GetValueOrDefault() == true && flag.HasValue)
            {
                CardService.caf().cag(Card.Id, symbolPicker.Symbol);
            }
        }

        private void OnChangeColorExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Log.aty([]);
            ColorPickerWindow colorPicker = new ColorPickerWindow();
            colorPicker.Symbol = Card.Symbol;
            colorPicker.Color = Card.Color;
            colorPicker.Owner = Window.GetWindow(this);
            bool? flag = colorPicker.ShowDialog();
            if (flag.GetValueOrDefault() == true && flag.HasValue)
            {
                CardService.caf().caf(Card.Id, colorPicker.Color);
            }
        }

        private void OnChangeLabelsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Log.aty([]);
            LabelPickerWindow labelPicker = new LabelPickerWindow(Card.emw());
            labelPicker.Owner = Window.GetWindow(this);
            bool? flag = labelPicker.ShowDialog();
            if (flag.GetValueOrDefault() == true && flag.HasValue)
            {
                CardService.caf().caf(Card.Id, labelPicker.eue());
            }
        }

        private void OnSetImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Log.aty([]);
            byte[] array = FilePicker.afv();
            if (array != null)
            {
                CardService.caf().caf(Card.Id, array);
            }
        }

        private void CanExecuteWebsiteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Card != null && !string.IsNullOrEmpty(Card.emy()))
            {
                e.CanExecute = true;
            }
        }

        private void CanEditCard(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Card != null && !Card.IsDeleted)
            {
                e.CanExecute = true;
            }
        }

        private void OnFirstWarningClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            MessageBox.Show(Localizer.btb(StringTable.ano(-30455188)), Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnSecondWarningClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            MessageBox.Show(Localizer.btb(StringTable.ano(-30455215)), Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnSamePasswordWarningClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            List<string> list = new List<string>(NotificationService.awr().ekp(Card));
            if (list != null)
            {
                string text = Localizer.btb(StringTable.ano(-30454867)) + StringTable.ano(-30513011);
                list.Sort();
                foreach (string title in list)
                {
                    text = text + StringTable.ano(-30513011) + title;
                }

                MessageBox.Show(text, Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void OnThirdWarningClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            MessageBox.Show(string.Format(StringTable.ano(-30524261), (object)Localizer.btb(StringTable.ano(-30454904)), Card.emu()), Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnFourthWarningClick(object sender, RoutedEventArgs e)
        {
            Log.aty([]);
            MessageBox.Show(Localizer.btb(StringTable.ano(-30454812)), Localizer.btb(StringTable.ano(-30537318)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.ano(-30454847), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((CardView)target).Loaded += OnLoaded;
                    ((CardView)target).Unloaded += OnUnloaded;
                    break;
                case 2:
                    ((CommandBinding)target).Executed += OnWebsiteCommandExecuted;
                    ((CommandBinding)target).CanExecute += CanExecuteWebsiteCommand;
                    break;
                case 3:
                    ((CommandBinding)target).Executed += OnChangeSymbolExecuted;
                    break;
                case 4:
                    ((CommandBinding)target).Executed += OnChangeColorExecuted;
                    break;
                case 5:
                    ((CommandBinding)target).Executed += OnSetImageExecuted;
                    break;
                case 6:
                    ((CommandBinding)target).Executed += OnChangeLabelsExecuted;
                    ((CommandBinding)target).CanExecute += CanEditCard;
                    break;
                case 7:
                    ((ToggleButton)target).Click += OnStarClick;
                    break;
                case 8:
                    ((Button)target).Click += OnMenuButtonClick;
                    break;
                case 9:
                    ((Button)target).Click += OnFirstWarningClick;
                    break;
                case 10:
                    ((Button)target).Click += OnSecondWarningClick;
                    break;
                case 11:
                    ((Button)target).Click += OnSamePasswordWarningClick;
                    break;
                case 12:
                    ((Button)target).Click += OnThirdWarningClick;
                    break;
                case 13:
                    ((Button)target).Click += OnFourthWarningClick;
                    break;
                case 14:
                    ((CheckBox)target).Click += OnAutofillClick;
                    break;
                case 15:
                    CardPanel = (Grid)target;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }

            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
        }
    }
}
