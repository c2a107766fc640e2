/*
 * Shows a path shortened in the middle with "..." so that its measured width fits the control, and
 * puts the full path in the tooltip. A PathText change sets a flag and fits the text to the
 * current ActualWidth. Later size changes fit it again, and a width change forces the fit.
 */
using System; 
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoLor.CustomControl
{
    /// <summary>テキストブロック</summary>
    public class PathTextBlock : TextBlock
    {
		/// <summary>
		/// Keeps (length - 3) / 2 characters from each end around "...", so the result is at most
		/// length characters. For example, a 20-character path with length 11 keeps 4 + 3 + 4 = 11
		/// characters. Below length 3 only "..." remains.
		/// </summary>
		private static string TruncatePath(string path, int length)
        {
            int p1 = path.Length;
            int l1 = Math.Max(0, (length - 3) / 2);
            int l2 = p1 - l1;
            string f1 = path.Remove(l1, l2);
            string f2 = path.Remove(0, l2);
            return f1 + "..." + f2;
        }

        /// <summary>
        /// The change callback marks the text for refitting, shows the full new value as the
        /// tooltip and fits it to ActualWidth, which can still be zero before the first layout.
        /// </summary>
        public static readonly DependencyProperty PathTextProperty = DependencyProperty.Register
        (
            "PathText",
            typeof(string),
            typeof(PathTextBlock),
            new UIPropertyMetadata
            (
                null,
                new PropertyChangedCallback
                (
                    ( DependencyObject dp, DependencyPropertyChangedEventArgs e ) =>
                    {
                        (dp as PathTextBlock).ResizePathText = true;
                        (dp as PathTextBlock).ToolTip        = e.NewValue;
                        (dp as PathTextBlock).ShowTruncatedPath((dp as PathTextBlock).ActualWidth, false);
                        (dp as PathTextBlock).InvalidateVisual();
                    }
                )
            )
        );

        public String PathText 
        {
            get { return (string)this.GetValue(PathTextProperty); }

            set { SetValue(PathTextProperty, value);
                // Bindings set the property without going through this setter; the change
                // callback fits their text to the current width.
                ShowTruncatedPath(ActualWidth, false); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // A zero width is skipped, so fitting waits for a real width.
            if (sizeInfo.NewSize.Width > 0)
            {
                ShowTruncatedPath(sizeInfo.NewSize.Width, sizeInfo.WidthChanged);
            }
        }

        /// <summary>
        /// Set by a PathText change and cleared once Text is written, so size changes that keep the
        /// same width do not refit.
        /// </summary>
        bool ResizePathText = true;

        protected void ShowTruncatedPath(double width, bool bForce)
        {
            if( ResizePathText || bForce )
            {
                var text = PathText;

                if (text != null)
                {
                    for (int length = text.Length; length > 0; length--)
                    {
                        if (MeasureString(text) <= width)
                        {
                            break;
                        }

                        // Each try shortens the full PathText, not the previous try, to one fewer
                        // character than the last.
                        text = TruncatePath(PathText, length);
                    }

                    if (string.IsNullOrEmpty(text))
                    {
                        text = string.Empty;
                    }

                    Text = text;
                    ResizePathText = false;
                }
            }
        }

        private double MeasureString(string text)
        {
            var formattedText = new FormattedText
            (
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily.Source),
                FontSize,
                Foreground
            );
            return formattedText.WidthIncludingTrailingWhitespace;
        }

    }

}
