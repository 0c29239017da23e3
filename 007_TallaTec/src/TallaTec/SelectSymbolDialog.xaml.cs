/*
 * Lets the user pick a symbol from tabs, one per symbol group, and hands it back through Symbol
 * when DialogResult is true. The constructor stores the current symbol before Populate, so
 * Populate can open the tab containing it and preselect it there; every other tab preselects its
 * first symbol. DataContext is set after Populate because Tabs and SelectedTab raise no change
 * notifications, so the bindings must find them already filled. Color is stored and not read here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TallaTec.Models;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class SelectSymbolDialog : Window
    {
        public class Tab
        {
            /// <summary>
            /// Each tab keeps its own SelectedSymbol, so switching tabs keeps each tab's choice,
            /// and confirming returns the one on the current tab.
            /// </summary>
            public List<string> Symbols { get; set; }
            public string Group { get; set; }
            public string SelectedSymbol { get; set; }
        }

        public List<Tab> Tabs { get; set; }
        public string Color { get; set; }
        public string Symbol { get; set; }
        public Tab SelectedTab { get; set; }

        public SelectSymbolDialog(string symbol, string color)
        {
            D.Func();

            Symbol = symbol;
            Color = color;

            InitializeComponent();

            Populate();

            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();

            base.OnSourceInitialized(e);

            this.HideMinimizeAndMaximizeButtons();

            WindowPlacement.SetPlacement(this, Properties.Settings.Default.SelectSymbolDialogPlacement2);
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        void Populate()
        {
            D.Func();

            Tabs = new List<Tab>();

            foreach (var group in SymbolModel.Instance.Groups)
            {
                var tab = new Tab
                {
                     Group = StringModel.GetString(group + "_group"), Symbols = SymbolModel.Instance.GetNames(group)
                };

                // If several groups contain the symbol, the last of them becomes SelectedTab,
                // though each of them preselects it.
                if (tab.Symbols.Contains(Symbol))
                {
                    SelectedTab = tab;
                    tab.SelectedSymbol = Symbol;
                }
                else if (tab.Symbols.Count > 0)
                {
                    tab.SelectedSymbol = tab.Symbols[0];
                }

                Tabs.Add(tab);
            }

            if (SelectedTab == null)
            {
                SelectedTab = Tabs[0];
            }
        }

        void OnSymbolSelected()
        {
            D.Func();

            Symbol = SelectedTab.SelectedSymbol;

            DialogResult = true;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();

            OnSymbolSelected();
         }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Double-click is wired on each list item, so double-clicking empty list space does not
        /// confirm.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            D.Func();

            OnSymbolSelected();
        }

        void OnDialogClosing(object sender, CancelEventArgs e)
        {
            D.Func();

            Properties.Settings.Default.SelectSymbolDialogPlacement2 = WindowPlacement.GetPlacement(this);
        }
    }
}
