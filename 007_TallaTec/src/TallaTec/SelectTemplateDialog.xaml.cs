/*
 * Lists the card templates for binding and, on confirmation, returns the chosen template's id
 * through TemplateId with DialogResult true, recording the choice as recent. Update builds the
 * list from an XCardList created with the dialog itself, which is an IComparer<XCard> that
 * compares cards by their recent index, or by title when neither is recent. Restore asks for
 * confirmation, resets the templates and rebuilds the list. Window placement is applied once the
 * handle exists and saved while closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Ui.Models;
using TallaTec.Strings;
using WPFCustomMessageBox;

namespace TallaTec
{
    public partial class SelectTemplateDialog : Window, INotifyPropertyChanged, IComparer<XCard>
    {
        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Wraps a card for binding; IsRecent is evaluated on every read, so it reflects the recent
        /// list at that moment.
        /// </summary>
        public class TemplateAdapter
        {
            public XCard Card { get; set; }
            public bool IsRecent => RecentModel.Instance.IsRecent(Card.Id, "templates");
        }

        public List<TemplateAdapter> Templates
        {
            get => _templates;
            private set
            {
                // Skips the notification when the same list instance is assigned; Update always
                // builds a new list, so each rebuild is announced.
                if (_templates == value) return;
                _templates = value;
                NotifyPropertyChanged(TEMPLATES_PROPERTY);
            }
        }

        /// <summary>
        /// Filled from the user's choice by the list box's two-way SelectedItem binding; TemplateId
        /// stays 0 until a template is confirmed.
        /// </summary>
        public TemplateAdapter SelectedTemplate { get; set; }
        public int TemplateId { get; private set; }

        public const string TEMPLATES_PROPERTY = "Templates";

        private List<TemplateAdapter> _templates;

        public SelectTemplateDialog()
        {
            D.Func();

            InitializeComponent();

            DataContext = this;

            TemplateId = 0;

            Update();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();

            base.OnSourceInitialized(e);

            this.HideMinimizeAndMaximizeButtons();

            // Done here rather than in the constructor because placement needs the window handle,
            // which exists from OnSourceInitialized on.
            WindowPlacement.SetPlacement(this, Properties.Settings.Default.SelectTemplateDialogPlacement);
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        void Update()
        {
            D.Func();

            var cards = new XCardList(DS.Model, MLabelFactory.CreateLabel(DS.Model, -2), this);

            var list = new List<TemplateAdapter>();

            foreach (var card in cards)
            {
                list.Add(new TemplateAdapter {Card = card});
            }

            Templates = list;

            if (Templates.Count > 0)
            {
                SelectedTemplate = Templates[0];
                NotifyPropertyChanged(nameof(SelectedTemplate));
            }
        }

        void OnTemplateSelected()
        {
            D.Func();

            // Without a selection, OK and double-click leave the dialog open.
            if (SelectedTemplate != null)
            {
                TemplateId = SelectedTemplate.Card.Id;
                AddRecentTemplate(SelectedTemplate.Card);
                // Setting DialogResult closes a modal dialog, so the id and recent entry are
                // recorded first.
                DialogResult = true;
            }
        }

        void AddRecentTemplate(XCard template)
        {
            D.Func();

            if (template != null)
            {
                RecentModel.Instance.AddRecent(template.Id, "templates", 5);
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            
            OnTemplateSelected();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnRestoreButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            var result = CustomMessageBox.ShowOKCancel(StringModel.GetString("restore_templates_query"),
                "TallaTec", StringModel.GetString("ok_button"), StringModel.GetString("cancel_button"),
                MessageBoxImage.Question);

            if (result == MessageBoxResult.OK)
            {
                // Update runs after the restore so the list shows the restored templates with the
                // first one selected.
                LabelListModel.Instance.RestoreTemplates();
                Update();
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            D.Func();

            OnTemplateSelected();
        }

        void OnDialogClosing(object sender, CancelEventArgs e)
        {
            D.Func();

            Properties.Settings.Default.SelectTemplateDialogPlacement = WindowPlacement.GetPlacement(this);
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Cards that both have index -1 are ordered by title. Otherwise the indexes are compared
        /// in reverse: with first at 0 and second at 3, 3.CompareTo(0) is positive, so first sorts
        /// after second; with first at -1 and second at 2, 2.CompareTo(-1) is positive, so the card
        /// with an index comes first.
        /// </summary>
        public virtual int Compare(XCard first, XCard second)
        {
            var f = RecentModel.Instance.GetIndex(first.Id, "templates");
            var s = RecentModel.Instance.GetIndex(second.Id, "templates");

            if (s == -1 && f == -1)
            {
                return first.Title.CompareTo(second.Title);
            }

            return s.CompareTo(f);
        }
    }
}
