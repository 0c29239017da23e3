/*
 * A templated control that shows Text in a TextBlock named PART_textBlock from its template. When
 * IsSearchHighlight is set and SearchText is non-empty, matches of SearchText are highlighted with
 * the SearchHighlight brush. All four dependency properties share one change callback, which
 * rebuilds the TextBlock content and invalidates rendering. If the template part is not yet
 * available, a flag defers the rebuild until the next OnRender.
 */
using TallaTec.Support;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTec
{
    public class SearchableTextBlock : Control
    {
        //
        // Dependency properties
        //
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(SearchableTextBlock), new UIPropertyMetadata(string.Empty, UpdateControlCallBack));
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public static readonly DependencyProperty SearchHighlightProperty = DependencyProperty.Register(
            "SearchHighlight", typeof(Brush), typeof(SearchableTextBlock), new UIPropertyMetadata(Brushes.Yellow, UpdateControlCallBack));
        public Brush SearchHighlight
        {
            get
            {
                return (Brush)GetValue(SearchHighlightProperty);
            }
            set
            {
                SetValue(SearchHighlightProperty, value);
            }
        }

        public static readonly DependencyProperty IsSearchHighlightProperty = DependencyProperty.Register(
            "IsSearchHighlight", typeof(bool), typeof(SearchableTextBlock), new UIPropertyMetadata(true, UpdateControlCallBack));
        public bool IsSearchHighlight
        {
            get
            {
                return (bool)GetValue(IsSearchHighlightProperty);
            }
            set
            {
                SetValue(IsSearchHighlightProperty, value);
            }
        }

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            "SearchText", typeof(string), typeof(SearchableTextBlock), new UIPropertyMetadata(string.Empty, UpdateControlCallBack));
        public string SearchText
        {
            get
            {
                return (string)GetValue(SearchTextProperty);
            }
            set
            {
                SetValue(SearchTextProperty, value);
            }
        }

        //
        // Static constructor
        //
        static SearchableTextBlock()
        {
            // Overriding the default style key makes WPF look up this type's own default style,
            // and that style supplies the template containing PART_textBlock.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchableTextBlock), new FrameworkPropertyMetadata(typeof(SearchableTextBlock)));
        }

        //
        // Processes property changed notifications 
        //
        static void UpdateControlCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchableTextBlock;
            control.Update();
            control.InvalidateVisual();
        }

        //
        // Updates layout 
        //
        void Update()
        {
            // The flag stays true until a template TextBlock is actually found, so a change made
            // before the template is applied is redone during rendering.
            _shouldUpdate = true;
            if (Template != null)
            {
                var textBlock = Template.FindName("PART_textBlock", this) as TextBlock;
                if (textBlock != null)
                {
                    _shouldUpdate = false;
                    if (string.IsNullOrEmpty(Text))
                    {
                        // Both the inlines and Text are cleared, so an empty or null Text leaves
                        // nothing from an earlier highlight.
                        textBlock.Inlines.Clear();
                        textBlock.Text = string.Empty;
                    }
                    else if (!IsSearchHighlight || string.IsNullOrEmpty(SearchText))
                    {
                        // Assigning TextBlock.Text replaces any existing inlines, so highlight
                        // runs from an earlier search are dropped.
                        textBlock.Text = Text;
                    }
                    else
                    {
                        textBlock.Inlines.Clear();
                        // SearchableUtils.Highlight rebuilds the inlines from Text and SearchText,
                        // and it receives both the highlight brush and this control's Background.
                        SearchableUtils.Highlight(textBlock.Inlines, Text, SearchText, SearchHighlight, Background);
                    }
                }
            }
        }

        //
        // Called when the layout needs update
        //
        protected override void OnRender(DrawingContext drawingContext)
        {
            // This catches updates that arrived before the template existed. Once an update has
            // succeeded, rendering does no extra rebuild.
            if (_shouldUpdate)
            {
                Update();
            }
            base.OnRender(drawingContext);
        }

        //
        // Fields
        //
        private bool _shouldUpdate = false;
    }
}
