/*
 * A control that shows Text in a TextBlock from its template and can highlight both search matches
 * and the digits of a password. A change to any dependency property rebuilds the TextBlock's
 * inlines. If the template is not ready, the rebuild is retried at render time. Search
 * highlighting runs first, through SearchableUtils.Highlight. When password highlighting is on,
 * every resulting Run is then split into digit and non-digit pieces, and each piece keeps the
 * background its search run had.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec
{
    public class PasswordBlock : Control
    {
        /// <summary>
        /// Set when a rebuild could not happen because the template part was not yet available, so
        /// that OnRender tries again.
        /// </summary>
        bool _shouldUpdate;

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                typeof(string),
                typeof(PasswordBlock),
                new UIPropertyMetadata(string.Empty, UpdateControlCallBack));

        public static readonly DependencyProperty SearchHighlightProperty =
            DependencyProperty.Register("SearchHighlight",
                typeof(Brush),
                typeof(PasswordBlock),
                new UIPropertyMetadata(Brushes.Yellow, UpdateControlCallBack));

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText",
                typeof(string),
                typeof(PasswordBlock),
                new UIPropertyMetadata(string.Empty, UpdateControlCallBack));

        public static readonly DependencyProperty PasswordHighlightProperty =
            DependencyProperty.Register("PasswordHighlight",
                typeof(Brush),
                typeof(PasswordBlock),
                new UIPropertyMetadata(Brushes.Black, UpdateControlCallBack));

        public static readonly DependencyProperty IsPasswordHighlightProperty =
            DependencyProperty.Register("IsPasswordHighlight",
                typeof(bool),
                typeof(PasswordBlock),
                new UIPropertyMetadata(false, UpdateControlCallBack));

        static PasswordBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordBlock), new FrameworkPropertyMetadata(typeof(PasswordBlock)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Brush SearchHighlight
        {
            get { return (Brush)GetValue(SearchHighlightProperty); }
            set { SetValue(SearchHighlightProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public Brush PasswordHighlight
        {
            get { return (Brush)GetValue(PasswordHighlightProperty); }
            set { SetValue(PasswordHighlightProperty, value); }
        }

        public bool IsPasswordHighlight
        {
            get { return (bool)GetValue(IsPasswordHighlightProperty); }
            set { SetValue(IsPasswordHighlightProperty, value); }
        }

        /// <summary>
        /// When the text is a password, search matches are shown only if the SearchPasswords
        /// setting allows it.
        /// </summary>
        private bool IsSearchHighlight => !IsPasswordHighlight || Settings.Default.SearchPasswords;

        static void UpdateControlCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBlock = d as PasswordBlock;
            passwordBlock.Update();
            passwordBlock.InvalidateVisual();
        }

        void Update()
        {
            _shouldUpdate = true;
            if (Template != null)
            {
                if (Template.FindName("PART_textBlock", this) is TextBlock textBlock)
                {
                    _shouldUpdate = false;
                    // Empty text clears both the inlines and Text, so no old runs stay behind.
                    if (string.IsNullOrEmpty(Text))
                    {
                        textBlock.Inlines.Clear();
                        textBlock.Text = string.Empty;
                        return;
                    }

                    // When neither kind of highlight applies, plain Text is enough and no runs are
                    // built.
                    if (!IsPasswordHighlight && (!IsSearchHighlight || string.IsNullOrEmpty(SearchText)))
                    {
                        textBlock.Text = Text;
                        return;
                    }

                    textBlock.Inlines.Clear();

                    // With search highlighting off, an empty search text is passed, so that step
                    // only produces the runs that the digit pass then splits.
                    SearchableUtils.Highlight(textBlock.Inlines, Text, IsSearchHighlight ? SearchText : string.Empty, SearchHighlight, Background);

                    if (IsPasswordHighlight)
                    {
                        // Each call returns the run after the pieces it inserted, so the loop
                        // walks every original run once. It stops at the end or at the first
                        // inline that is not a Run.
                        var run = textBlock.Inlines.FirstInline as Run;
                        while (run != null)
                            run = Highlight(textBlock.Inlines, run);
                    }
                }
            }
        }

        /// <summary>
        /// Splits one run at each change between digit and non-digit, inserts the pieces after it
        /// in order and removes it. For example, "ab12c" becomes "ab" in Foreground, "12" in
        /// PasswordHighlight and "c" in Foreground. The method returns the inline that followed the
        /// original run.
        /// </summary>
        private Run Highlight(InlineCollection inlines, Run originalRun)
        {
            var originalText = originalRun.Text;
            var originalBackground = originalRun.Background;

            var current = originalRun;

            if (!string.IsNullOrEmpty(originalText))
            {
                var start = 0;
                var highlight = shouldHighlight(originalText[0]);
                // The loop runs up to Length so that i == Length flushes the last piece. Every
                // piece is therefore at least one character long.
                for (var i = 1; i <= originalText.Length; i++)
                {
                    if (i == originalText.Length
                        || highlight != shouldHighlight(originalText[i]))
                    {
                        var run = GenerateRun(
                            originalText.Substring(start, i - start),
                            highlight ? PasswordHighlight : Foreground,
                            originalBackground);

                        inlines.InsertAfter(current, run);

                        // There are only two kinds of character, so each boundary simply flips the
                        // highlight state.
                        highlight = !highlight;
                        start = i;
                        current = run;
                    }
                }
            }

            // Empty text inserts nothing, so the original run is kept and its next inline is
            // returned.
            if (current != originalRun)
            {
                inlines.Remove(originalRun);
            }


            return current.NextInline as Run;
        }

        private bool shouldHighlight(char c) => char.IsDigit(c);

        /// <summary>
        /// Returns null for empty text, which the split loop never passes because every piece has
        /// at least one character.
        /// </summary>
        private Run GenerateRun(string text, Brush foreground, Brush background) =>
            !string.IsNullOrEmpty(text)
                ? new Run(text) { Foreground = foreground, Background = background }
                : null;

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_shouldUpdate)
                Update();

            base.OnRender(drawingContext);
        }
    }
}
