/*
 * Builds the shared model from the config path given as the first command-line argument, or from
 * null when there is none. It then starts the log wrapper, creates the registry handler and opens
 * one window chosen by the model's start mode. The static properties hold state that every window
 * reads: the model, the editor window, and the text, colour and export choices the user last made.
 * On exit the log wrapper and the model are disposed, each only if it was created.
 */
using System;
using System.Windows;
using DalnoLor.MiscUtility;
using DalnoLor.View;
using moviecreatormodel;
using telviTo;

namespace DalnoLor
{
    /// <summary>
    /// The start: reads the config named on the command line and opens the window its mode asks for.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set once in Application_Startup, so GetAbsoluteModel returns null until startup has run.
        /// </summary>
        private static CQuaroNex s_model;

        public static CQuaroNex GetAbsoluteModel()
        {
            return s_model;
        }

        public static NMEALogWrapper IfasNMEALogWrapper { get; private set; }

        public static CNorbelioRegistryHandler RegistryHandler { get; private set; }

        /// <summary>
        /// Only the default start mode assigns this here, so in slideshow, convert and connect
        /// modes it is null unless something else sets it; AudioItem reaches it only with
        /// null-conditional calls.
        /// </summary>
        public static MainWindow AppMainWindow { get; set; }

        /// <summary>The font of a text when the user specifies none.</summary>
        public static System.Drawing.Font CommonDefautFont { get; } = new System.Drawing.Font("Arial", 36F);

        /// <summary>
        /// The last choices are kept here for the next text clip and export; the background colours
        /// start black and the three font flags start false.
        /// </summary>
        public static System.Drawing.Color StoredBgColorForTitleEnding { get; set; } = System.Drawing.Color.Black;
        public static System.Drawing.Color StoredBgColorForMessage { get; set; } = System.Drawing.Color.Black;
        public static CTextInfo StoredTextInfoForTitleEnding { get; set; } = DefaultTextInfo();
        public static CTextInfo StoredTextInfoForMessage { get; set; } = DefaultTextInfo();
        public static CTextInfo StoredTextInfoForOthers { get; set; } = DefaultTextInfo();
        public static bool IsTitleEndingFontSpecified { get; set; }
        public static bool IsMessageClipFontSpecified { get; set; }
        public static bool IsOtherClipFontSpecified { get; set; }

        /// <summary>A text until the user gives one: the default font, white, centred, over the whole clip.</summary>
        private static CTextInfo DefaultTextInfo()
        {
            // Each call builds a new object, so the three stored text infos start out separate and
            // changing one leaves the others as they are.
            return new CTextInfo { strText = string.Empty, font = CommonDefautFont, color = System.Drawing.Color.White,
                posHorz = eTextPos.kCenter, posVert = eTextPos.kCenter, rangeDisp = eTextDispRange.kEntire };
        }

        /// <summary>
        /// The export combo indexes start at 0 (the first entry), and the destination starts at the
        /// user's Videos folder with an empty file name.
        /// </summary>
        public static int StoredExportStyleIndex { get; set; }
        public static int StoredExportFormatIndex { get; set; }
        public static int StoredExportSizeIndex { get; set; }
        public static int StoredExportFramerateIndex { get; set; }
        public static string StoredExportDestFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        public static string StoredExportFileName { get; set; } = string.Empty;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The model has to exist first because the switch below reads its start mode; with no
            // arguments it is built from null.
            s_model = new CQuaroNex((e.Args.Length > 0) ? e.Args[0] : null);
            IfasNMEALogWrapper = new NMEALogWrapper();
            // Logging starts right after the wrapper is built, before any window opens.
            IfasNMEALogWrapper.ALogStart();
            RegistryHandler = new CNorbelioRegistryHandler();

            // Any mode other than the three listed, including an empty or unknown one, opens the
            // full editor.
            switch (s_model.GetStartMode())
            {
                case "slideshow":
                    new SlideshowMainWindow().Show();
                    break;
                case "convert":
                    ShowExportWindow(eExportType.eExportConvert);
                    break;
                case "connect":
                    ShowExportWindow(eExportType.eExportConnect);
                    break;
                default:
                    // false tells the editor it wasn't opened from a slideshow, so its
                    // Window_Loaded skips the slideshow restore.
                    AppMainWindow = new MainWindow(false);
                    AppMainWindow.Show();
                    break;
            }
        }

        /// <summary>
        /// Quick convert and connect: the export window alone, which releases its source files when it closes.
        /// </summary>
        private static void ShowExportWindow(eExportType exportType)
        {
            ExportWindow window = new ExportWindow(exportType);
            // The window is disposed when it closes, which releases its source files; with no
            // editor open, closing it ends the run of windows this start opened.
            window.Closed += (sender, args) => window.Dispose();
            window.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Null-conditional, so exit still works if startup ended before these were assigned.
            IfasNMEALogWrapper?.Dispose();
            s_model?.Dispose();
        }
    }
}
