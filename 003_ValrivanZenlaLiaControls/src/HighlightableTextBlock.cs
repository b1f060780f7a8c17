/*
 * Colors one span of a TextBlock's text. Setting HighlightRange runs the Highlight callback, which
 * turns the range's character offsets into text positions and applies HighlightedForeground to
 * them. Setting it back to null repaints the whole content with DefaultForeground.
 * DefaultForeground and HighlightedForeground are only read inside that callback, so changing
 * either one alone does not recolor text already shown.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace Valrivan.ZenlaLia.Controls
{
    public class HighlightableTextBlock : TextBlock
    {
        /// <summary>
        /// The default of null means no highlight, and every change of the value runs Highlight.
        /// </summary>
        public static readonly DependencyProperty HighlightRangeProperty = DependencyProperty.Register(
                    "HighlightRange",
                    typeof(System.Drawing.CharacterRange?),
                    typeof(HighlightableTextBlock),
                    new PropertyMetadata(
                        null,
                        new PropertyChangedCallback(Highlight)
                    )
                );

        public System.Drawing.CharacterRange? HighlightRange
        {
            get { return (System.Drawing.CharacterRange?)GetValue(HighlightRangeProperty); }
            set { SetValue(HighlightRangeProperty, value); }
        }

        public static readonly DependencyProperty DefaultForegroundProperty = DependencyProperty.Register(
              "DefaultForeground",
              typeof(Brush),
              typeof(HighlightableTextBlock),
              new PropertyMetadata(Brushes.Black)
          );

        public Brush DefaultForeground
        {
            get { return (Brush)GetValue(DefaultForegroundProperty); }
            set { SetValue(DefaultForegroundProperty, value); }
        }

        public static readonly DependencyProperty HighlightedForegroundProperty = DependencyProperty.Register(
              "HighlightedForeground",
              typeof(Brush),
              typeof(HighlightableTextBlock),
             new PropertyMetadata(Brushes.Red)
          );

        public Brush HighlightedForeground
        {
            get { return (Brush)GetValue(HighlightedForegroundProperty); }
            set { SetValue(HighlightedForegroundProperty, value); }
        }

        private static void Highlight(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var range = e.NewValue as System.Drawing.CharacterRange?;

            // A null value clears instead of highlighting, resetting every run in the content to
            // DefaultForeground.
            if (range == null)
            {
                var c = d as HighlightableTextBlock;
                TextRange tr = new TextRange(c.ContentStart, c.ContentEnd);
                tr.ApplyPropertyValue(TextBlock.ForegroundProperty, c.DefaultForeground);
                return;
            }
            var r = d as HighlightableTextBlock;

            // For First = 2 and Length = 3, the two positions are taken at offsets 3 and 6 from
            // ContentStart.
            var start = r.ContentStart.GetPositionAtOffset(range.Value.First + 1); // 注意+1，根据 TextElement.ContentStart 的文档解释，这里需要 +1
            var end = r.ContentStart.GetPositionAtOffset(range.Value.First + range.Value.Length + 1); // 注意+1，根据 TextElement.ContentStart 的文档解释，这里需要 +1

            // GetPositionAtOffset returns null when the offset lies past the end of the content,
            // so a range running beyond the text is not applied.
            if (start != null && end != null)
            {
                TextRange tr = new TextRange(start, end);
                tr.ApplyPropertyValue(TextBlock.ForegroundProperty, r.HighlightedForeground);
            }
        }

    }
}
