/*
 * Tests the preview side of CQuaroNex. It covers timeline playback and seeking, frame stepping in
 * the single-movie preview, and the text-editing round trip for title and image clips. The timing
 * checks sleep for real time and allow wide margins.
 */
using System;
using System.Drawing;
using System.Threading;
using moviecreatormodel;
using Xunit;

public class PreviewTests : IDisposable
{
    private const long Second = 10000000;
    private readonly ModelFolder m_folder = new ModelFolder();

    public void Dispose()
    {
        m_folder.Dispose();
    }

    [Fact]
    public void TimelinePlayPauseSeekAndStopMoveThePosition()
    {
        CQuaroNex model = m_folder.SetupModel("image=" + m_folder.File("a.jpg"), "image=" + m_folder.File("b.jpg"));
        // Two 5 s images plus the 5 s tail give 15 s.
        Assert.Equal(15 * Second, model.UpdateTimelineObject());
        Assert.Equal(15 * Second, model.GetDuration(eTargetObject.kTimeline));
        model.SetSeek(eTargetObject.kTimeline, 5 * Second);
        model.Play(eTargetObject.kTimeline);
        Thread.Sleep(300);
        model.Pause(eTargetObject.kTimeline);
        long paused = model.GetSeek(eTargetObject.kTimeline);
        // After 300 ms of play from 5 s, the position must lie between 5.2 s and 7 s.
        Assert.InRange(paused, 5 * Second + 2000000, 5 * Second + 20000000);
        Thread.Sleep(100);
        // Once paused, the position stays the same for the next 100 ms.
        Assert.Equal(paused, model.GetSeek(eTargetObject.kTimeline));
        model.SetSeek(eTargetObject.kTimeline, 99 * Second);
        // A seek past the end is clamped to the 15 s duration.
        Assert.Equal(15 * Second, model.GetSeek(eTargetObject.kTimeline));
        model.Stop(eTargetObject.kTimeline);
        Assert.Equal(0, model.GetSeek(eTargetObject.kTimeline));
        // Stopping the timeline leaves the preview at 0 as well.
        Assert.Equal(0, model.GetSeek(eTargetObject.kPreview));
    }

    [Fact]
    public unsafe void TrimPreviewStepsOneFrameAndPlaysToTheEnd()
    {
        var model = new CQuaroNex(null);
        string movie = m_folder.Movie("m.mp4", 1, 640, 480, 25);
        model.LoadToPreviewObject(movie);
        Assert.Equal(25, model.GetFrameRate(movie));
        Assert.Equal(Second, model.GetDuration(eTargetObject.kPreview));
        model.Next(eTargetObject.kPreview);
        model.Next(eTargetObject.kPreview);
        // Each step moves one frame of 1/25 s. Two steps give 800,000 units, and one step back
        // gives 400,000.
        Assert.Equal(2 * Second / 25, model.GetSeek(eTargetObject.kPreview));
        model.Prev(eTargetObject.kPreview);
        Assert.Equal(Second / 25, model.GetSeek(eTargetObject.kPreview));
        model.Start(eTargetObject.kPreview);
        Thread.Sleep(1500);
        // After 1.5 s the 1 s preview rests at its end instead of wrapping around.
        Assert.Equal(Second, model.GetSeek(eTargetObject.kPreview));
    }

    [Fact]
    public unsafe void EditingATitleClipChangesItOnlyOnOk()
    {
        var model = new CQuaroNex(null);
        Guid title = Guid.NewGuid();
        var info = new CTextInfo { strText = "Title", color = Color.White, durationDisp = 5 * Second };
        Assert.True(model.InsertColorBoxObjectWithText(title, 0, Color.Black, info, eTextClipKind.kTitleClip));

        // The first pass ends with FinishEditText(false, …), which discards the edit, so the
        // second pass must still load "Title" and black. Only the second pass commits.
        for (int pass = 0; pass < 2; pass++)
        {
            bool isBgClip = false;
            model.LoadToPreviewObjectForText(title, "", &isBgClip);
            Assert.True(isBgClip);
            CTextInfo existing = default(CTextInfo);
            model.GetExistingTextInfo(ref existing);
            Assert.Equal("Title", existing.strText);
            Assert.Equal(Color.Black.ToArgb(), model.GetExistingBgColor().ToArgb());
            model.UpdatePreviewObjectWithText("The End", eTextPos.kTail, eTextPos.kCenter, null, Color.Yellow, eTextDispRange.kEntire, 0, Color.Red);
            CTextInfo edited = default(CTextInfo);
            model.GetNewTextInfo(ref edited);
            Assert.Equal("The End", edited.strText);
            Assert.Equal(eTextPos.kTail, edited.posVert);
            // With the entire range chosen, the duration stays the clip's 5 s instead of taking
            // the 0 that was passed in.
            Assert.Equal(5 * Second, edited.durationDisp);
            model.FinishEditText(pass == 1, true);
        }
        string text = null;
        Color bg = Color.Empty;
        eTextClipKind kind = eTextClipKind.kNone;
        Assert.True(model.GetClipColorInfo(title, ref text, ref bg, ref kind));
        Assert.Equal("The End", text);
        Assert.Equal(Color.Red.ToArgb(), bg.ToArgb());
        Assert.Equal(eTextClipKind.kTitleClip, kind);
        // The committed edit carries a red background and still counts as a title clip.
        Assert.True(model.IsFontSpecified(title));
    }

    [Fact]
    public unsafe void ImageTextRangeIsTimedFromTheClip()
    {
        CQuaroNex model = m_folder.SetupModel("image=" + m_folder.File("a.jpg"));
        Guid image = model.GetStoryBoardGuidList()[0];
        bool isBgClip = true;
        model.LoadToPreviewObjectForText(image, "", &isBgClip);
        // An image clip is not a background clip.
        Assert.False(isBgClip);
        model.UpdatePreviewObjectWithText("Hi", eTextPos.kHead, eTextPos.kHead, null, Color.White, eTextDispRange.kEnding, 2 * Second, Color.Transparent);
        CTextInfo edited = default(CTextInfo);
        model.GetNewTextInfo(ref edited);
        Assert.Equal(eTextDispRange.kEnding, edited.rangeDisp);
        // With the ending range, the 2 s that was passed in becomes the text's display duration.
        Assert.Equal(2 * Second, edited.durationDisp);
        model.FinishEditText(true, false);
        Assert.Equal("Hi", model.GetInitialStringByGuid(image));
    }
}
