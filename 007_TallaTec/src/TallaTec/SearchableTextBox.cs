/*
 * A control that shows its Text in a RichTextBox from its template and highlights matches of
 * SearchText. A change to any of the three dependency properties rebuilds the document.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using TallaTec.Support;

namespace TallaTec
{
    public class SearchableTextBox : Control
    {
        /// <summary>
        /// Set when a rebuild could not happen because the template or its part was not yet
        /// available, so that OnRender tries again.
        /// </summary>
        bool _shouldUpdate;

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                typeof(string),
                typeof(SearchableTextBox),
                new UIPropertyMetadata(string.Empty, UpdateControlCallBack));

        public static readonly DependencyProperty SearchHighlightProperty =
            DependencyProperty.Register("SearchHighlight",
                typeof(Brush),
                typeof(SearchableTextBox),
                new UIPropertyMetadata(Brushes.Yellow, UpdateControlCallBack));

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText",
                typeof(string),
                typeof(SearchableTextBox),
                new UIPropertyMetadata(string.Empty, UpdateControlCallBack));

        static SearchableTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchableTextBox), new FrameworkPropertyMetadata(typeof(SearchableTextBox)));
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

        /// <summary>
        /// Rebuilds right away, then invalidates the visual so that OnRender runs and retries if
        /// this rebuild found no template.
        /// </summary>
        static void UpdateControlCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var searchableTextBox = d as SearchableTextBox;
            searchableTextBox.Update();
            searchableTextBox.InvalidateVisual();
        }

        void Update()
        {
            // The flag is set first and cleared only after the template part is found, so a call
            // made before the template is applied is repeated at the next render.
            _shouldUpdate = true;
            if (Template != null)
            {
                if (Template.FindName("PART_textBox", this) is RichTextBox textBox)
                {
                    _shouldUpdate = false;
                    // The document is always replaced with one new paragraph, so earlier highlight
                    // runs never stay behind.
                    textBox.Document.Blocks.Clear();
                    var paragraph = new Paragraph();
                    // Empty or null Text leaves the paragraph empty. Otherwise
                    // SearchableUtils.Highlight fills it, using the search text, the
                    // SearchHighlight brush and the control's own Background.
                    if (!string.IsNullOrEmpty(Text))
                        SearchableUtils.Highlight(paragraph.Inlines, Text, SearchText, SearchHighlight, Background);
                    textBox.Document.Blocks.Add(paragraph);
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_shouldUpdate)
                Update();

            base.OnRender(drawingContext);
        }
    }
}
