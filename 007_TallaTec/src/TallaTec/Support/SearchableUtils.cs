/*
 * Builds highlighted inline text. The search string is split into words, each word is located once
 * ignoring accents and case, and the hits become sorted, merged ranges. Walking those ranges left
 * to right then emits plain runs for the gaps and highlighted runs for the matches; the nested
 * Range type supplies the ordering and the merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TallaTec.Support
{
    public class SearchableUtils
    {
        private static char[] WHITESPACE_CHARS = new char[] {' ', '\r', '\n', '\t'};

        /// <summary>The form the searchable controls call: matches on searchBackground, the rest on background, both in the text's own colour.</summary>
        public static void Highlight(InlineCollection inlines, string text, string searchText, Brush searchBackground, Brush background) =>
            Highlight(inlines, text, searchText, null, searchBackground, null, background);

        public static void Highlight(InlineCollection inlines, string text, string searchText,
            Brush searchForeground, Brush searchBackground, Brush foreground, Brush background)
        {
            // With no search text the whole text becomes one plain run, or nothing at all when the
            // text is empty.
            if (string.IsNullOrEmpty(searchText))
            {
                var regularRun = GenerateRun(text, foreground, background);
                if (regularRun != null)
                {
                    inlines.Add(regularRun);
                }
                return;
            }

            var texts = searchText.Split(WHITESPACE_CHARS, StringSplitOptions.RemoveEmptyEntries);

            var ranges = new List<Range>();
            for (int i = 0; i < texts.Length; i++)
            {
                // Only the first occurrence of each word is highlighted; a word that is absent
                // adds no range.
                var index = text.EasyIndexOf(texts[i]);
                if (index >= 0)
                {
                    var range = new Range(index, texts[i].Length);
                    ranges.Add(range);
                }
            }

            ranges.Sort();
            // Merges from the back, so each merged range lands at i-1 and is compared with its
            // left neighbour next. Example: for (0,5),(3,4),(10,2), the pair (3,4),(10,2) stays
            // apart, then (0,5) and (3,4) join into (0,7), leaving (0,7),(10,2).
            for (int i = ranges.Count - 1; i > 0; i--)
            {
                var join = ranges[i - 1].Join(ranges[i]);
                if (join != null)
                {
                    ranges.Insert(i - 1, join);
                    ranges.RemoveRange(i, 2);
                }
            }


            // pos marks the end of the text already emitted; because the merged ranges are sorted
            // and disjoint, each Start is at or after pos.
            int pos = 0;
            for (int i = 0; i < ranges.Count; i++)
            {
                if (pos < ranges[i].Start)
                {
                    var regularRun = GenerateRun(text.Substring(pos, ranges[i].Start - pos), foreground, background);
                    inlines.Add(regularRun);
                }

                var searchRun = GenerateRun(text.Substring(ranges[i].Start, ranges[i].Length), searchForeground,
                    searchBackground);
                inlines.Add(searchRun);
                pos = ranges[i].End;
            }

            // Emits whatever follows the last match, or the whole text when no word was found.
            if (pos < text.Length)
            {
                var regularRun = GenerateRun(text.Substring(pos), foreground, background);
                inlines.Add(regularRun);
            }
        }

        /// <summary>
        /// Returns null for empty text; a null brush leaves that property unset, so the run keeps
        /// the inherited colour.
        /// </summary>
        private static Run GenerateRun(string text, Brush foreground, Brush background)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var run = new Run(text);
                if (background != null)
                {
                    run.Background = background;
                }

                if (foreground != null)
                {
                    run.Foreground = foreground;
                }

                return run;
            }

            return null;
        }

        public class Range : IComparable
        {
            public int Start { get; set; }
            public int Length { get; set; }
            public int End => Start + Length;

            public Range(int start, int length)
            {
                Start = start;
                Length = length;
            }

            /// <summary>
            /// Orders the two ranges by CompareTo. It returns the earlier range when that range
            /// contains the later one, a span from the earlier start to the later end when they
            /// overlap or touch (for example, (0,3) and (3,2) give (0,5)), and null when a gap
            /// separates them.
            /// </summary>
            public Range Join(Range another)
            {
                Range first, second;
                if (CompareTo(another) < 0)
                {
                    first = this;
                    second = another;
                }
                else
                {
                    first = another;
                    second = this;
                }

                if (first.Start <= second.Start && second.End <= first.End)
                {
                    return first;
                }

                if (first.End >= second.Start && first.End <= second.End)
                {
                    return new Range(first.Start, second.End - first.Start);
                }

                return null;
            }

            /// <summary>
            /// Sorts by Start, then by Length when the starts are equal; null sorts before every
            /// Range, and an argument that is not a Range throws ArgumentException.
            /// </summary>
            public int CompareTo(object another)
            {
                if (another == null)
                {
                    return 1;
                }

                if (another is Range range)
                {
                    if (Start == range.Start)
                    {
                        return Length - range.Length;
                    }
                    else
                    {
                        return Start - range.Start;
                    }
                }

                throw new ArgumentException("Object is not a Range");
            }

            public override string ToString()
            {
                return "(" + Start + "," + End + "):" + Length;
            }
        }
    }
}
