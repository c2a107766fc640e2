/*
 * One row of the music list for one audio file. The constructor reads the file's length from its
 * own bytes, shows the name and length, and hides the remove button for a sample. Listening uses a
 * private MediaPlayer: starting it first tells the owning view model to stop its background music,
 * and a second click or the end of the media stops it again. Removal and on/off changes go to the
 * view model of ParentWindow, or of App.AppMainWindow when ParentWindow isn't set. The length
 * comes from parsing a WAV's RIFF chunks or an MP4's boxes, giving 0 for any layout or read error.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoLor.MiscUtility;

namespace DalnoLor.View
{
    /// <summary>
    /// One row of the music list: on/off, name, length, listen and remove.
    /// </summary>
    public partial class AudioItem : UserControl
    {
        private readonly MediaPlayer player = new MediaPlayer();
        private bool isPlaying;

        /// <summary>
        /// ok is false when the file's length can't be read (not a .wav or .m4a file it understands).
        /// </summary>
        public AudioItem(string path, ref bool ok, bool isSample)
        {
            InitializeComponent();
            FileFullPath = path;
            IsUndeletableSample = isSample;
            // The row is built even when the length is 0; ok only reports it, so the caller
            // decides whether to keep the row.
            LengthValue = ReadLengthSeconds(path);
            ok = LengthValue > 0;
            txtFileName.Text = Path.GetFileName(path);
            // Seconds are scaled by 10,000,000 before PosValueToText, e.g. 3.5 s becomes
            // 35,000,000.
            txtLength.Text = CNorbelioMiscUtil.PosValueToText((long)(LengthValue * 10000000), true);
            // Hidden rather than Collapsed keeps the button's space, so sample rows line up with
            // the others.
            btnRemove.Visibility = isSample ? Visibility.Hidden : Visibility.Visible;
            // Resets the state when playback ends, so the next click on listen plays again instead
            // of stopping.
            player.MediaEnded += (sender, args) => StopPlaying();
        }

        public MainWindow ParentWindow { get; set; }

        public string FileFullPath { get; private set; }

        public bool IsUndeletableSample { get; private set; }

        /// <summary>Length in seconds.</summary>
        public double LengthValue { get; private set; }

        public bool IsAudioSwitchOn
        {
            get { return chkbAudioSwitch.IsChecked == true; }
        }

        public bool IsPlayable()
        {
            // Reads and parses the whole file again, so a file that was changed or deleted since
            // the row was made gives false.
            return File.Exists(FileFullPath) && (ReadLengthSeconds(FileFullPath) > 0);
        }

        /// <summary>
        /// Tells the user the file can't be played and takes it off the list.
        /// </summary>
        public void RemoveFromListWithMsg()
        {
            string message = App.GetAbsoluteModel().GetString("IDS_ERROR_MESSAGE_UNSUPPORTED_FILE") + Environment.NewLine + FileFullPath;
            CNorbelioMiscUtil.ShowCustomTextMsgBox(message, "IDS_AREA_BGM_TITLE", MessageBoxButton.OK, MessageBoxImage.Warning);
            RemoveFromList();
        }

        private void RemoveFromList()
        {
            // Stops playback first so a row taken off the list doesn't keep playing or hold the
            // file.
            StopPlaying();
            MainWindow main = ParentWindow ?? App.AppMainWindow;
            main?.ViewModel.audioCollection.Remove(this);
        }

        public void StopPlaying()
        {
            player.Stop();
            // Close releases the opened file as well as stopping.
            player.Close();
            isPlaying = false;
        }

        private void btnListen_Click(object sender, RoutedEventArgs e)
        {
            // The listen button toggles: a click while playing only stops.
            if (isPlaying)
            {
                StopPlaying();
                return;
            }
            (ParentWindow ?? App.AppMainWindow)?.ViewModel.StopPlayingBgm();
            player.Open(new Uri(FileFullPath));
            player.Play();
            isPlaying = true;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            RemoveFromList();
        }

        private void chkbAudioSwitch_Changed(object sender, RoutedEventArgs e)
        {
            // The check skips changes made while the row loads, so only the user's toggles reach
            // the view model.
            if (IsLoaded)
            {
                (ParentWindow ?? App.AppMainWindow)?.ViewModel.OnChangeAudioOnOffState();
            }
        }

        /// <summary>
        /// The length of a .wav (from its format and data chunks) or .m4a (from its mvhd box); 0 when unknown.
        /// </summary>
        private static double ReadLengthSeconds(string path)
        {
            // ArgumentException also covers ArgumentOutOfRangeException, so a BitConverter or
            // Encoding read past the end of the array in the parsers gives 0 as well.
            try
            {
                byte[] data = File.ReadAllBytes(path);
                string ext = Path.GetExtension(path).ToLowerInvariant();
                // Every extension other than .wav is parsed as MP4; a file of another kind
                // normally has no mvhd box, so it gives 0.
                return (ext == ".wav") ? ReadWaveLength(data) : ReadMp4Length(data);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return 0;
            }
        }

        private static double ReadWaveLength(byte[] data)
        {
            // A RIFF file starts with "RIFF", a 4-byte size and "WAVE", so anything shorter than
            // 12 bytes or with other tags isn't a WAV.
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                return 0;
            int byteRate = 0;
            // Walks the chunks after the header; each has a 4-byte id and a 4-byte little-endian
            // payload size.
            for (int pos = 12; pos + 8 <= data.Length;)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                // The byte rate lies 8 bytes into the fmt payload (pos + 16). The data chunk's
                // size divided by it gives seconds, e.g. 1,764,000 / 176,400 = 10 s. A data chunk
                // that comes before fmt gives 0.
                if (id == "fmt " && pos + 20 <= data.Length)
                    byteRate = BitConverter.ToInt32(data, pos + 16);
                else if (id == "data")
                    return (byteRate > 0) ? (double)size / byteRate : 0;
                // Chunks are padded to an even length, e.g. a size of 5 moves pos on by 8 + 5 + 1
                // = 14.
                pos += 8 + size + (size & 1);
            }
            return 0;
        }

        private static uint ReadUInt32BE(byte[] data, int pos)
        {
            // MP4 box fields are big-endian, so the first byte is the most significant.
            return ((uint)data[pos] << 24) | ((uint)data[pos + 1] << 16) | ((uint)data[pos + 2] << 8) | data[pos + 3];
        }

        private static double ReadMp4Length(byte[] data)
        {
            for (int pos = 0; pos + 8 <= data.Length;)
            {
                // A box's 32-bit size includes its own 8-byte header.
                long size = ReadUInt32BE(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                // moov is a container, so only its header is skipped and the walk goes on into its
                // children, where mvhd lies.
                if (type == "moov")
                {
                    pos += 8;
                    continue;
                }
                if (type == "mvhd" && pos + 32 <= data.Length)
                {
                    // The version byte follows the header. Version 1 has 8-byte creation and
                    // modification times, so the timescale sits at pos + 28, against pos + 20 for
                    // version 0.
                    bool version1 = data[pos + 8] == 1;
                    int timescalePos = pos + 12 + (version1 ? 16 : 8);
                    uint timescale = ReadUInt32BE(data, timescalePos);
                    // The version 1 duration is 64 bits, built from two 32-bit halves; e.g.
                    // timescale 44,100 and duration 441,000 give 10 s.
                    double duration = version1 ? (ReadUInt32BE(data, timescalePos + 4) * 4294967296.0 + ReadUInt32BE(data, timescalePos + 8)) : ReadUInt32BE(data, timescalePos + 4);
                    return (timescale > 0) ? duration / timescale : 0;
                }
                // A size under 8 (0 or 1 among them) is not followed; it would move pos back or
                // not at all, so the walk stops with 0.
                if (size < 8)
                    return 0;
                pos += (int)size;
            }
            return 0;
        }
    }
}
