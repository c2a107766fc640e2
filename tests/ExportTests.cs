/*
 * Tests export and convert through CQuaroNex. Each test reads back the text file the model writes
 * in place of real media, checking clip timing, transitions, cancellation and the outputs of
 * config-driven conversion and joining. Writing runs in the background after the call returns, so
 * every check first waits for the file to appear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using moviecreatormodel;
using Xunit;

public class ExportTests : IDisposable
{
    private const long Second = 10000000;
    private readonly ModelFolder m_folder = new ModelFolder();

    public void Dispose()
    {
        m_folder.Dispose();
    }

    /// <summary>
    /// Polls every 50 ms, at most 100 times (about 5 s), for the file to appear. The extra 100 ms
    /// gives the writer time to finish before the file is read.
    /// </summary>
    private static void WaitForFile(string path)
    {
        for (int i = 0; i < 100 && !File.Exists(path); i++)
            Thread.Sleep(50);
        Thread.Sleep(100);
    }

    /// <summary>
    /// Exports with one fixed set of MP4/H.264/AAC settings and returns the lines written. The
    /// final true argument shows up as fadeout=True in the header line.
    /// </summary>
    internal static string[] ExportLines(CQuaroNex model, string path)
    {
        Assert.True(model.ExportFile(path, eExportFormatType.eFormatMP4, eExportCodecType.eH264, eExportCodecType.eAAC, 1280, 720, 30, 8000000, 2, 48000, 16, true));
        WaitForFile(path);
        return File.ReadAllLines(path);
    }

    [Fact]
    public void ExportDescribesTheStoryboardAsItStands()
    {
        string a = m_folder.File("a.jpg"), movie = m_folder.Movie("m.mp4", 20, 1280, 720, 30), song = m_folder.File("s.wav");
        CQuaroNex model = m_folder.SetupModel("image=" + a, "movie=" + movie);
        Guid gm = model.GetStoryBoardGuidList()[1];
        // Trims the movie to 2 to 6 s, so it plays for 4 s.
        model.SetMovieTrimInOut(gm, 2 * Second, 6 * Second);
        // Index 2 puts the red text clip after the image and the movie.
        Assert.True(model.InsertColorBoxObjectWithText(Guid.NewGuid(), 2, Color.Red, new CTextInfo { strText = "End", durationDisp = 3 * Second }, eTextClipKind.kTitleClipBgColor));
        Assert.True(model.AppendAudioObject(song));
        model.TransitionChange(eTransitionStyle.kFadeinFadeout);
        model.KenBurnsChange(true);
        model.ReplaceCachedStoryboardToOriginal(new List<string> { "", "", "" }, true);

        string[] lines = ExportLines(model, Path.Combine(m_folder.Folder, "out.mp4"));
        // Starts add up clip by clip: image 0+5, movie 5+4, text 9+3, black tail 12+5, for 17 s in
        // all. Only the first clip has no transition.
        Assert.Equal(new[]
        {
            "format=eFormatMP4 video=eH264 1280x720 30fps 8000000bps audio=eAAC 2ch 48000Hz 16bit fadeout=True",
            "duration=17 style=1 videoVolume=on volume=on",
            "clip 1: start=0 length=5 image=\"" + a + "\" kenburns=0.4,0.4,1.5,0.5,0.5,1 transition=none",
            "clip 2: start=5 length=4 movie=\"" + movie + "\" in=2 out=6 transition=kFade 1",
            "clip 3: start=9 length=3 color=#FFFF0000 text=\"End\" textStart=0 textEnd=3 transition=kFade 1",
            "clip 4: start=12 length=5 color=#FF000000 transition=kFade 1",
            "bgm=\"" + song + "\"",
        }, lines);
    }

    [Fact]
    public void EachStyleGivesItsTransition()
    {
        // Two images give exactly two clips, so clips[1] is the first one that carries a
        // transition.
        CQuaroNex model = m_folder.SetupModel("image=" + m_folder.File("a.jpg"), "image=" + m_folder.File("b.jpg"));
        var expected = new Dictionary<eTransitionStyle, string>
        {
            { eTransitionStyle.kTransitionStandard, "transition=kCut 1" },
            { eTransitionStyle.kWipe, "transition=kWipe 1" },
            { eTransitionStyle.kTimeLapse, "transition=none" },
        };
        int n = 0;
        foreach (var style in expected)
        {
            model.TransitionChange(style.Key);
            // Each pass writes to its own file name, so WaitForFile cannot pick up the output of
            // an earlier pass.
            string[] clips = ExportLines(model, Path.Combine(m_folder.Folder, "out" + n++ + ".mp4")).Where(l => l.StartsWith("clip")).ToArray();
            Assert.EndsWith("transition=none", clips[0]);
            Assert.EndsWith(style.Value, clips[1]);
        }
        model.TransitionChange(eTransitionStyle.kRandom);
        string[] random = ExportLines(model, Path.Combine(m_folder.Folder, "random.mp4")).Where(l => l.StartsWith("clip")).ToArray();
        // Random style may pick any of the three transitions, so the pattern accepts each of them.
        Assert.Matches("transition=k(Cut|Fade|Wipe) 1$", random[1]);
    }

    [Fact]
    public void CancelStopsTheExport()
    {
        // Twenty images at the slow setting make an export long enough to still be running when it
        // is cancelled.
        CQuaroNex model = m_folder.SetupModel(Enumerable.Range(0, 20).Select(i => "image=" + m_folder.File(i + ".jpg")).ToArray());
        model.TimeSettingChange(eTimeSetting.kSlow, null);
        string path = Path.Combine(m_folder.Folder, "out.mp4");
        Assert.True(model.ExportFile(path, eExportFormatType.eFormatMP4, eExportCodecType.eH264, eExportCodecType.eAAC, 640, 480, 30, 1000000, 2, 48000, 16, false));
        Thread.Sleep(200);
        // A seek strictly inside the timeline shows the export is under way rather than unstarted
        // or already done.
        Assert.InRange(model.GetSeek(eTargetObject.kTimeline), 1, model.GetDuration(eTargetObject.kTimeline) - 1);
        model.Stop(eTargetObject.kTimeline);
        // Waits one fiftieth of the timeline's length, converted to milliseconds, plus 300 ms, so
        // a run that had not been stopped would have had time to write the file.
        Thread.Sleep((int)(model.GetDuration(eTargetObject.kTimeline) / Second * 1000 / 50) + 300);
        Assert.False(File.Exists(path));
        // A model with no config and no storyboard refuses to export.
        Assert.False(new CQuaroNex(null).ExportFile(path, eExportFormatType.eFormatMP4, eExportCodecType.eH264, eExportCodecType.eAAC, 640, 480, 30, 1000000, 2, 48000, 16, false));
    }

    [Fact]
    public void ConfigMoviesAreConvertedAndConnected()
    {
        string m1 = m_folder.Movie("one.mp4", 2, 640, 480, 30), m2 = m_folder.Movie("two.mov", 3, 640, 480, 30);
        string other = m_folder.File("three.avi"), gone = Path.Combine(m_folder.Folder, "gone.mp4");
        string outFolder = Directory.CreateDirectory(Path.Combine(m_folder.Folder, "out")).FullName;
        // The config lists a good movie, a missing one, an edited movie and a four-byte .avi, in
        // that order.
        var model = new CQuaroNex(m_folder.Config("mode=convert", "movie=" + m1, "movie=" + gone, "edited_movie=" + m2, "movie=" + other));

        bool isDoneError;
        Assert.True(model.IsGOPConvetError(out isDoneError));
        Assert.True(isDoneError);
        // Only the path that does not exist is listed as missing.
        Assert.Equal(new[] { gone }, model.GetMissingFileInConfigList());
        model.ClearMissingFileInConfigList();

        // Quick convert is given the name without an extension; each copy keeps its source's.
        Assert.True(model.QuickConvertFile(outFolder, "VIDEO_0101", false));
        // Only the two real movies, one.mp4 and two.mov, count as play-time entries.
        Assert.Equal(2, model.GetPlayTimeListCount());
        WaitForFile(Path.Combine(outFolder, "VIDEO_0101_2.mov"));
        // The second output is a byte-for-byte copy of two.mov. It keeps the .mov extension and
        // takes the _2 suffix.
        Assert.Equal(File.ReadAllBytes(m2), File.ReadAllBytes(Path.Combine(outFolder, "VIDEO_0101_2.mov")));
        Assert.True(File.Exists(Path.Combine(outFolder, "VIDEO_0101.mp4")));
        // Exactly two files exist, so nothing was written for the missing file or the .avi.
        Assert.Equal(2, Directory.GetFiles(outFolder).Length);

        Assert.True(model.DetailConvertFile(outFolder, "clip.mov", eExportFormatType.eFormatMOV, eExportCodecType.eH264, eExportCodecType.ePCM, 640, 480, 30, 1000000, 2, 48000, 16, false));
        WaitForFile(Path.Combine(outFolder, "clip_2.mov"));
        // The second line of the detail output names the source and its 3 s length.
        Assert.Equal("source=\"" + m2 + "\" length=3", File.ReadAllLines(Path.Combine(outFolder, "clip_2.mov"))[1]);
        Assert.True(File.Exists(Path.Combine(outFolder, "clip.mov")));

        string joined = Path.Combine(outFolder, "joined.mp4");
        Assert.True(model.QuickConnectFile(joined));
        WaitForFile(joined);
        // Sources are joined back to back: one.mp4 covers 0 to 2 s and two.mov covers 2 to 5 s.
        Assert.Equal(new[] { "connect duration=5", "source=\"" + m1 + "\" start=0 length=2", "source=\"" + m2 + "\" start=2 length=3" }, File.ReadAllLines(joined));
    }
}
