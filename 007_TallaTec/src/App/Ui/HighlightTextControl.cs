/*
 * Shows Text inside a TextBlock taken from the control's template, with SearchText matches painted
 * in SearchHighlight and, in password mode, runs of digits recolored with PasswordHighlight. Every
 * dependency property change goes through ToUpdate, which rebuilds the TextBlock's inlines and
 * asks WPF to redraw. If the template or its named TextBlock is not there yet, Update leaves
 * m_isDirty set and OnRender calls it again later. In password mode, HighlightRenderer first
 * builds the search runs, and then each run is split into digit and non-digit pieces.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.Ui
{
	/// <summary>
	/// Label that highlights the search text wherever it is found in Text
	/// </summary>
	public sealed class HighlightTextControl : Control
	{
		/// <summary>
		/// Stays true while Update has not found the templated TextBlock; OnRender keeps calling
		/// Update until it is found.
		/// </summary>
		bool m_isDirty;

		public HighlightTextControl() : base()
		{
		}

		static HighlightTextControl()
		{
			// Makes WPF look up this control's default style, and so its template, by this type;
			// without it the template holding the named TextBlock would not be applied.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightTextControl),
					 new FrameworkPropertyMetadata(typeof(HighlightTextControl)));
		}

		/// <summary>
		/// Each property is registered with the ToUpdate callback, so any change to text, search
		/// text, brushes or mode rebuilds the inlines.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(HighlightTextControl),
				new UIPropertyMetadata(string.Empty, ToUpdate));

		public static readonly DependencyProperty SearchHighlightProperty =
			DependencyProperty.Register("SearchHighlight", typeof(Brush), typeof(HighlightTextControl),
				new UIPropertyMetadata(Brushes.Yellow, ToUpdate));

		public static readonly DependencyProperty SearchTextProperty =
			DependencyProperty.Register("SearchText", typeof(string), typeof(HighlightTextControl),
				new UIPropertyMetadata(string.Empty, ToUpdate));

		public static readonly DependencyProperty PasswordHighlightProperty =
			DependencyProperty.Register("PasswordHighlight", typeof(Brush), typeof(HighlightTextControl),
				new UIPropertyMetadata(Brushes.Black, ToUpdate));

		public static readonly DependencyProperty IsPasswordHighlightDependencyProperty =
			DependencyProperty.Register("IsPasswordHighlight", typeof(bool), typeof(HighlightTextControl),
				new UIPropertyMetadata(false, ToUpdate));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue( TextProperty, value); }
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
			get { return (bool)GetValue(IsPasswordHighlightDependencyProperty); }
			set { SetValue(IsPasswordHighlightDependencyProperty, value); }
		}

		private bool _HighlightSearch()
		{
			// Normal text always gets search highlighting; password text gets it only when the
			// SearchPasswords application setting is on.
			return !IsPasswordHighlight || TallaTec.Properties.Settings.Default.SearchPasswords;
		}

		private static void ToUpdate(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var label = obj as HighlightTextControl;
			label.Update();
			label.InvalidateVisual();
		}

		void Update()
		{
			m_isDirty = true;

			if (Template != null)
			{
				// Finds the TextBlock by its template name; a null result leaves the control dirty
				// for a later retry.
				var text = (Template.FindName(StringTable.Get(-30447277), this)) as TextBlock;
				if (text != null)
				{
					m_isDirty = false;

					// Empty or null Text clears both the inline runs and the plain Text.
					if (string.IsNullOrEmpty(Text))
					{
						text.Inlines.Clear();
						text.Text = string.Empty;
						return;
					}

					// No special text formatting is needed, just use the Text
					if (!IsPasswordHighlight)
					{
						// Fast path for normal text with no search to show: plain Text, no runs.
						if (!_HighlightSearch() || string.IsNullOrEmpty(SearchText))
						{
							text.Text = Text;
							return;
						}
					}

					text.Inlines.Clear();

					// For a password with search highlighting off, an empty search string is
					// passed in place of SearchText, so the inlines are still rebuilt before the
					// digit pass below.
					HighlightRenderer.AddMatchesToInlines(text.Inlines, Text, _HighlightSearch() ? SearchText : string.Empty,
						SearchHighlight, Background);

					// Highlight digits
					if (IsPasswordHighlight)
					{
						// Walks the runs one by one; _HighlightStars returns the inline that
						// follows the pieces it inserted, so new runs are never split twice, and
						// the walk stops at the first inline that is not a Run.
						var run = text.Inlines.FirstInline as Run;
						while (run != null)
						{
							run = _HighlightStars(text.Inlines, run);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces one run with pieces that alternate between digits and other characters, all
		/// keeping the run's background. For example, "ab12c" becomes "ab" (Foreground), "12"
		/// (PasswordHighlight) and "c" (Foreground), and the original run is removed.
		/// </summary>
		Run _HighlightStars(InlineCollection inlines, Run run)
		{
			var runText = run.Text;
			var current = run;
			var background = run.Background;

			if (!string.IsNullOrEmpty(runText))
			{
				int iSegmentStart = 0;
				int iSegmentEnd = 1;

				bool star = _IsStar(runText[0]);
				// The loop goes up to Length itself, so the last piece is written out when
				// iSegmentEnd reaches the end of the text.
				for (; iSegmentEnd <= runText.Length; iSegmentEnd++)
				{
					if (iSegmentEnd == runText.Length || star != _IsStar(runText[iSegmentEnd]))
					{
						// Inserting a new run
						var newRun = _createRun(
							runText.Substring(iSegmentStart, iSegmentEnd - iSegmentStart),
							star ? PasswordHighlight : Foreground,
							background);

						inlines.InsertAfter(current, newRun);

						// A boundary always means the character class changed, so flipping the
						// flag matches the next piece.
						star = !star;
						iSegmentStart = iSegmentEnd;
						current = newRun;
					}
				}
			}

			// For an empty run nothing was inserted, so the original run is kept and the walk
			// moves past it.
			if (current != run)
			{
				inlines.Remove(run);
			}

			return current.NextInline as Run;
		}

		bool _IsStar(char c)
		{
			// Decimal digits are the characters that get the password highlight.
			return char.IsDigit(c);
		}

		Run _createRun( string text, Brush foreground, Brush background )
		{
			if (!string.IsNullOrEmpty(text))
			{
				return new Run(text)
				{
					Foreground = foreground,
					Background = background
				};
			}

			return null;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Placed here since Template is not available earlier
			if (m_isDirty)
			{
				Update();
			}

			base.OnRender(drawingContext);
		}
	}
}
