/*
 * Renders a string into a named TextBlock inside the control's template, and can split it into
 * inlines that mark occurrences of a search string with a brush. All four dependency properties
 * share one change callback, so a change to the text, search text, brush or highlight switch
 * rebuilds the content and invalidates the visual. When the template or its TextBlock is not
 * available yet, a pending flag defers the rebuild until the next render pass.
 */
namespace App.Ui {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using TallaTec;
    
    
    public sealed class HighlightTextBlock : System.Windows.Controls.Control {
        
        public static readonly System.Windows.DependencyProperty TextProperty;
        
        public static readonly System.Windows.DependencyProperty SearchHighlightProperty;

        public static readonly System.Windows.DependencyProperty IsSearchHighlightProperty;

        public static readonly System.Windows.DependencyProperty SearchTextProperty;

        /// <summary>
        /// Set at the start of every rebuild attempt and cleared only once the template's TextBlock
        /// is found, so OnRender knows a rebuild is still owed.
        /// </summary>
        private bool needsUpdate;
        
        /// <summary>
        /// Registers the properties with defaults of empty text and search text, a yellow highlight
        /// brush and highlighting on, and points the default style key at this type so the template
        /// styled for it is applied.
        /// </summary>
        static HighlightTextBlock() {
            TextProperty = System.Windows.DependencyProperty.Register(StringTable.ano(-30532123), typeof(string), typeof(HighlightTextBlock), new System.Windows.UIPropertyMetadata(string.Empty, new System.Windows.PropertyChangedCallback(OnPropertyChanged)));
            SearchHighlightProperty = System.Windows.DependencyProperty.Register(StringTable.ano(-30447304), typeof(System.Windows.Media.Brush), typeof(HighlightTextBlock), new System.Windows.UIPropertyMetadata(System.Windows.Media.Brushes.Yellow, new System.Windows.PropertyChangedCallback(OnPropertyChanged)));
            IsSearchHighlightProperty = System.Windows.DependencyProperty.Register(StringTable.ano(-30442814), typeof(bool), typeof(HighlightTextBlock), new System.Windows.UIPropertyMetadata(true, new System.Windows.PropertyChangedCallback(OnPropertyChanged)));
            SearchTextProperty = System.Windows.DependencyProperty.Register(StringTable.ano(-30447346), typeof(string), typeof(HighlightTextBlock), new System.Windows.UIPropertyMetadata(string.Empty, new System.Windows.PropertyChangedCallback(OnPropertyChanged)));
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightTextBlock), new System.Windows.FrameworkPropertyMetadata(typeof(HighlightTextBlock)));
        }
        
        public string Text {
            get {
                return ((string)(this.GetValue(TextProperty)));
            }
            set {
                this.SetValue(TextProperty, value);
            }
        }
        
        public System.Windows.Media.Brush SearchHighlight {
            get {
                return ((System.Windows.Media.Brush)(this.GetValue(SearchHighlightProperty)));
            }
            set {
                this.SetValue(SearchHighlightProperty, value);
            }
        }
        
        public bool IsSearchHighlight {
            get {
                return ((bool)(this.GetValue(IsSearchHighlightProperty)));
            }
            set {
                this.SetValue(IsSearchHighlightProperty, value);
            }
        }
        
        public string SearchText {
            get {
                return ((string)(this.GetValue(SearchTextProperty)));
            }
            set {
                this.SetValue(SearchTextProperty, value);
            }
        }
        
        /// <summary>
        /// Shared callback for all four properties: it rebuilds at once, then invalidates the
        /// visual so OnRender can retry if the template was not ready.
        /// </summary>
        private static void OnPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            HighlightTextBlock control = (sender as HighlightTextBlock);
            control.UpdateText();
            control.InvalidateVisual();
        }
        
        /// <summary>
        /// Once the TextBlock is found there are three outcomes. Null or empty Text clears both the
        /// inlines and the text. If highlighting is off or the search string is null or empty, the
        /// text is shown unchanged. Otherwise the inlines are cleared and HighlightRenderer
        /// rebuilds them from the text, search text, highlight brush and the control's background.
        /// For example, with IsSearchHighlight true but SearchText "", the plain text path is
        /// taken.
        /// </summary>
        private void UpdateText() {
            this.needsUpdate = true;
            if ((this.Template != null)) {
                System.Windows.Controls.TextBlock textBlock = (this.Template.FindName(StringTable.ano(-30447277), this) as System.Windows.Controls.TextBlock);
                if ((textBlock != null)) {
                    this.needsUpdate = false;
                    if (string.IsNullOrEmpty(this.Text)) {
                        textBlock.Inlines.Clear();
                        textBlock.Text = string.Empty;
                    }
                    else {
                        if (((this.IsSearchHighlight == false) 
                                    || ((this.SearchText == null) 
                                    || (this.SearchText.Length == 0)))) {
                            textBlock.Text = this.Text;
                        }
                        else {
                            textBlock.Inlines.Clear();
                            HighlightRenderer.bud(textBlock.Inlines, this.Text, this.SearchText, this.SearchHighlight, this.Background);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a rebuild that was deferred while the template or TextBlock was missing, before
        /// the base rendering runs.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
            if (this.needsUpdate) {
                this.UpdateText();
            }
            base.OnRender(drawingContext);
        }
    }
}
