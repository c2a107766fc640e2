using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalnoLor.ViewModel;
using moviecreatormodel;

namespace DalnoLor.MiscUtility
{
    /// <summary>
    /// Helpers the views and view models share: message boxes, position texts, thumbnails.
    /// </summary>
    public static class CNorbelioMiscUtil
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetICMProfile(IntPtr hdc, ref uint size, System.Text.StringBuilder filename);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        public static MessageBoxResult ShowMsgBox(string msgIds, string titleIds, MessageBoxButton button, MessageBoxImage image)
        {
            CQuaroNex model = App.GetAbsoluteModel();
            return ShowCustomTextMsgBox(model.GetString(msgIds).Replace(@"\n", "\n"), titleIds, button, image);
        }

        public static MessageBoxResult ShowCustomTextMsgBox(string text, string titleIds, MessageBoxButton button, MessageBoxImage image)
        {
            string title = App.GetAbsoluteModel().GetString(titleIds);
            Window owner = Application.Current.MainWindow;
            return (owner != null && owner.IsLoaded)
                ? MessageBox.Show(owner, text, title, button, image)
                : MessageBox.Show(text, title, button, image);
        }

        /// <summary>
        /// One message naming every file that was not found.
        /// </summary>
        public static void ShowFileMissingErrorMessages(List<string> missingFiles)
        {
            string format = App.GetAbsoluteModel().GetString("IDS_ERROR_MESSAGE_MISSING_FILE");
            List<string> lines = new List<string>();
            foreach (string path in missingFiles)
            {
                lines.Add(string.Format(format, path));
            }
            ShowCustomTextMsgBox(string.Join(Environment.NewLine, lines), "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// A position in 100 ns units as "mm : ss"; with bHour, an hour or more shows as "h : mm : ss".
        /// </summary>
        public static string PosValueToText(long pos, bool bHour)
        {
            long seconds = Math.Max(0, pos) / 10000000;
            if (bHour && seconds >= 3600)
            {
                return string.Format("{0} : {1:00} : {2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
            }
            return string.Format("{0:00} : {1:00}", seconds / 60, seconds % 60);
        }

        public static string PosValueToText(long pos)
        {
            return PosValueToText(pos, false);
        }

        /// <summary>
        /// Whether the file can be taken: a movie the engine can read, or an existing image. ok tells
        /// whether the engine can decode it (its codec is available); tone is its dynamic range (SDR:
        /// nothing that tells otherwise is read).
        /// </summary>
        public static unsafe bool ValidateMovieOrImagePath(bool isMovie, string path, bool* ok, eToneMode* tone)
        {
            *ok = App.GetAbsoluteModel().CanDecode(path);
            *tone = eToneMode.kSDR;
            if (isMovie)
            {
                return App.GetAbsoluteModel().GetFrameRate(path) > 0;
            }
            return File.Exists(path);
        }

        /// <summary>
        /// A bitmap of a 32-bit BGRA buffer.
        /// </summary>
        public static unsafe BitmapImage MakeThumnailImage(byte* buffer, int width, int height, int stride)
        {
            BitmapSource source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, (IntPtr)buffer, stride * height, stride);
            BitmapImage image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                stream.Position = 0;
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        public static unsafe BitmapSource MakeThumnailImage(IntPtr thumbnail, int thumbSize, int thumbWidth, int thumbHeight)
        {
            return BitmapSource.Create(thumbWidth, thumbHeight, 96, 96, PixelFormats.Bgra32, null, thumbnail, thumbSize, thumbSize / thumbHeight);
        }

        public static BitmapSource MakeSolidColorBitmap(System.Drawing.Color color, int width, int height)
        {
            int stride = width * 4;
            byte[] pixels = new byte[stride * height];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = color.B;
                pixels[i + 1] = color.G;
                pixels[i + 2] = color.R;
                pixels[i + 3] = color.A;
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
        }

        /// <summary>
        /// The folder of the sample music, ending in a separator.
        /// </summary>
        public static string GetSampleBGMPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleMusic") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The largest size of the source's aspect that fits in maxWidth by maxHeight.
        /// </summary>
        public static void CalcKeepAspectShrinkedImageSize(double maxWidth, double maxHeight, double srcWidth, double srcHeight, ref double width, ref double height)
        {
            double scale = Math.Min(maxWidth / srcWidth, maxHeight / srcHeight);
            width = srcWidth * scale;
            height = srcHeight * scale;
        }

        /// <summary>
        /// On a 32-bit system, warns once that the program works best on a 64-bit one; "don't show
        /// again" is saved with the slideshow settings.
        /// </summary>
        public static void TryToShow32bitWarningDialog(Window owner, bool isSlideshow)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return;
            }
            CNorbelioMessageWindowViewModel dialog = new CNorbelioMessageWindowViewModel(owner);
            dialog.ShowDialog("IDS_APPLICATION_NAME", "IDS_WARNING_MESSAGE_32BIT", System.Drawing.SystemIcons.Warning);
            if (dialog.IsNotShowNext)
            {
                using (CNorbelioSlideshowWindowViewModel settings = new CNorbelioSlideshowWindowViewModel())
                {
                    settings.InitializeForOnlyConfig(App.GetAbsoluteModel());
                    if (isSlideshow)
                    {
                        settings.SaveAlertSlideshowWin32();
                    }
                    else
                    {
                        settings.SaveAlertMovieCreateWin32();
                    }
                }
            }
        }

        /// <summary>
        /// The colour profile of the display the window is on; "" when there is none.
        /// </summary>
        public static string GetColorProfilePath(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            IntPtr hdc = GetDC(hwnd);
            try
            {
                uint size = 260;
                System.Text.StringBuilder path = new System.Text.StringBuilder((int)size);
                return GetICMProfile(hdc, ref size, path) ? path.ToString() : string.Empty;
            }
            finally
            {
                ReleaseDC(hwnd, hdc);
            }
        }

        /// <summary>
        /// Widens the combo box to its widest item.
        /// </summary>
        public static void AdjustComboboxWidthToWidestChildItem(ComboBox comboBox)
        {
            double widest = 0;
            foreach (object item in comboBox.Items)
            {
                FrameworkElement element = item as FrameworkElement;
                string text = (item is ComboBoxItem) ? Convert.ToString(((ComboBoxItem)item).Content) : Convert.ToString(item);
                FormattedText formatted = new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight, new Typeface(comboBox.FontFamily, comboBox.FontStyle, comboBox.FontWeight, comboBox.FontStretch),
                    comboBox.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(comboBox).PixelsPerDip);
                widest = Math.Max(widest, formatted.Width);
            }
            // Room for the drop-down arrow and the padding.
            SetComboboxWidth(comboBox, widest + 32);
        }

        public static void SetComboboxWidth(ComboBox comboBox, double width)
        {
            comboBox.Width = width;
        }
    }
}
