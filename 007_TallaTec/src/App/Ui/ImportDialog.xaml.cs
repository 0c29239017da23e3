/*
 * Lookless control that rebuilds a RichTextBox document whenever its text, search text or
 * highlight brush changes. All three dependency properties share one change callback. It locates
 * the box by name in the applied template, and when no template is present yet, it marks the
 * document stale so the next render retries.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed class HighlightTextBlock2 : Control
    {
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string, so the first rebuild gives an empty paragraph rather than
        /// failing on null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(StringTable.ano(-30532123), typeof(string), typeof(HighlightTextBlock2), new UIPropertyMetadata(string.Empty, OnDisplayChanged));

        public System.Windows.Media.Brush SearchHighlight
        {
            get => (System.Windows.Media.Brush)GetValue(SearchHighlightProperty);
            set => SetValue(SearchHighlightProperty, value);
        }

        /// <summary>
        /// Yellow unless a style or binding supplies another brush, and changing it triggers a
        /// rebuild just like the text does.
        /// </summary>
        public static readonly DependencyProperty SearchHighlightProperty = DependencyProperty.Register(StringTable.ano(-30447304), typeof(System.Windows.Media.Brush), typeof(HighlightTextBlock2), new UIPropertyMetadata(System.Windows.Media.Brushes.Yellow, OnDisplayChanged));

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(StringTable.ano(-30447346), typeof(string), typeof(HighlightTextBlock2), new UIPropertyMetadata(string.Empty, OnDisplayChanged));

        static HighlightTextBlock2()
        {
            // Makes WPF look up the theme style keyed by this type, which is where the template
            // containing the named RichTextBox must come from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightTextBlock2), new FrameworkPropertyMetadata(typeof(HighlightTextBlock2)));
        }

        private static void OnDisplayChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HighlightTextBlock2 control = sender as HighlightTextBlock2;
            // The cast cannot yield null, since the callback is registered only on properties
            // owned by this type.
            control.UpdateDocument();
            control.InvalidateVisual();
        }

        private bool needsUpdate;

        private void UpdateDocument()
        {
            // Stays true when there is no template or the named part is missing, so OnRender tries
            // again later.
            needsUpdate = true;
            if (Template != null)
            {
                System.Windows.Controls.RichTextBox richTextBox = Template.FindName(StringTable.ano(-30442790), this) as System.Windows.Controls.RichTextBox;
                if (richTextBox != null)
                {
                    needsUpdate = false;
                    // Old blocks are cleared on every rebuild so results never pile up; one fresh
                    // paragraph replaces them.
                    richTextBox.Document.Blocks.Clear();
                    System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
                    if (!string.IsNullOrEmpty(Text))
                    {
                        // Skipped for null or empty Text; the highlighting pass gets both brushes,
                        // presumably so unmatched runs use the control's own background.
                        HighlightRenderer.bud(paragraph.Inlines, Text, SearchText, SearchHighlight, Background);
                    }
                    richTextBox.Document.Blocks.Add(paragraph);
                }
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            // Covers property changes that arrived before the template was applied, for example
            // values set in XAML ahead of loading.
            if (needsUpdate)
                UpdateDocument();
            base.OnRender(drawingContext);
        }
    }
}
