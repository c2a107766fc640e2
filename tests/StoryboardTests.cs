/*
 * Tests exercise the storyboard of the movie model. They build it from a config, rearrange it in
 * place and check the timeline lengths that follow from time, transition and Ken Burns settings.
 * Paths maps the storyboard's guid order back to media paths, so each step can be checked as a
 * list of files. UpdateTimelineObject is called after changes and returns the total length in the
 * units of Second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using moviecreatormodel;
using Xunit;

public class StoryboardTests : IDisposable
{
    /// <summary>
    /// Ten million units per second, the same 100 ns tick that TimeSpan uses.
    /// </summary>
    private const long Second = 10000000;
    private readonly ModelFolder m_folder = new ModelFolder();

    public void Dispose()
    {
        m_folder.Dispose();
    }

    private static List<string> Paths(CQuaroNex model)
    {
        return model.GetStoryBoardGuidList().Select(model.GetMediaPathByGuid).ToList();
    }

    [Fact]
    public unsafe void StoryboardFromConfigIsRearrangedInStep()
    {
        string a = m_folder.File("a.jpg"), b = m_folder.File("b.jpg"), c = m_folder.File("c.jpg");
        string missing = System.IO.Path.Combine(m_folder.Folder, "missing.jpg");
        CQuaroNex model = new CQuaroNex(m_folder.Config("mode=movie", "image=" + a, "image=" + missing, "image=" + b, "image=" + c));
        bool over = true;
        var orgPaths = new List<string>();
        // The flag is passed by pointer and comes back false. orgPaths receives one entry per
        // picture that was found.
        Assert.True(model.SetupTimelineFromConfigForPreview(false, &over, orgPaths));
        Assert.False(over);
        // The missing picture is reported separately and is left out of the storyboard.
        Assert.Equal(new[] { missing }, model.GetMissingFileInConfigList());
        Assert.Equal(new[] { a, b, c }, Paths(model));
        Assert.Equal(3, orgPaths.Count);

        // Trace: from a, b, c, the item at 0 is moved to index 3, which counts the list before
        // removal, giving b, c, a.
        model.MoveStoryboardObject(0, 3);
        Assert.Equal(new[] { b, c, a }, Paths(model));
        Guid copy = Guid.NewGuid();
        // The copy of item 0 is inserted at index 1 with the caller's guid, giving b, b, c, a.
        Assert.Equal(eObjMngResultCode.kSucceed, model.CopyStoryboardObject(0, 1, copy));
        Assert.Equal(copy, model.GetStoryBoardGuidList()[1]);
        Assert.Equal(new[] { b, b, c, a }, Paths(model));
        // A source index past the end fails and leaves all four items in place.
        Assert.NotEqual(eObjMngResultCode.kSucceed, model.CopyStoryboardObject(7, 1, Guid.NewGuid()));
        Assert.Equal(4, model.GetStoryBoardGuidList().Count);

        // Index 2 is c, so removing it leaves b, b, a. A guid that is not in the storyboard
        // returns false.
        Assert.True(model.DeleteStoryBoardObject(model.GetStoryBoardGuidList()[2]));
        Assert.False(model.DeleteStoryBoardObject(Guid.NewGuid()));
        Assert.Equal(new[] { b, b, a }, Paths(model));
        Assert.True(model.DeleteStoryBoardObjects(model.GetStoryBoardGuidList().Take(2).ToList()));
        Assert.Equal(new[] { a }, Paths(model));

        // One image of 5 s and the 5 s tail colour box, which is not a storyboard item.
        Assert.Equal(10 * Second, model.UpdateTimelineObject());
        // Only the image counts as a play time entry, not the tail box.
        Assert.Equal(1, model.GetPlayTimeListCount());
        model.Dispose();
    }

    [Fact]
    public void HeadSeekFollowsTheTimeline()
    {
        CQuaroNex model = m_folder.SetupModel("image=" + m_folder.File("a.jpg"), "image=" + m_folder.File("b.jpg"), "image=" + m_folder.File("c.jpg"));
        // The timeline must be updated before seeking by storyboard index.
        model.UpdateTimelineObject();
        Assert.True(model.SeekToStoryboardHeadPosition(2));
        // Each picture lasts 5 s, so the third one (index 2) starts at 2 × 5 s.
        Assert.Equal(10 * Second, model.GetSeek(eTargetObject.kTimeline));
        // Index 3 is past the last picture, so the seek fails and the position stays at 10 s.
        Assert.False(model.SeekToStoryboardHeadPosition(3));
        Assert.Equal(10 * Second, model.GetSeek(eTargetObject.kTimeline));
    }

    [Fact]
    public unsafe void TimeSettingsSetTheImageLengths()
    {
        CQuaroNex model = m_folder.SetupModel("image=" + m_folder.File("a.jpg"), "image=" + m_folder.File("b.jpg"));
        Guid second = model.GetStoryBoardGuidList()[1];
        var textInfo = new List<CImageTextDurationInfo> { new CImageTextDurationInfo { keyGuid = second, range = eTextDispRange.kEnding, duration = 7 * Second } };
        model.TimeSettingChange(eTimeSetting.kFast, textInfo);
        // kFast makes the first picture 3 s. The text setting stretches the second to 7 s, and the
        // 5 s tail follows.
        Assert.Equal(3 * Second + 7 * Second + 5 * Second, model.UpdateTimelineObject());

        // A style change as the editor makes it: the style, then the time setting of its kind. The
        // pictures then last the starting 0.5 s, shown twice.
        model.TransitionChange(eTransitionStyle.kTimeLapse);
        model.TimeSettingChange(eTimeSetting.kRepeat2, null);
        // Two pictures, each shown twice for 0.5 s, plus the 5 s tail, gives 7 s.
        Assert.Equal(2 * 2 * 5000000 + 5 * Second, model.UpdateTimelineObject());

        model.SetBgmTotalDuration(4 * Second);
        long duration;
        uint loops;
        // The outputs are written through pointers. For a 4 s BGM, the expected result is 2 s and
        // 4 loops.
        model.GetDurationAndLoopCountForAdjustBgm(&duration, &loops);
        Assert.Equal(2 * Second, duration);
        Assert.Equal(4u, loops);
    }

    [Fact]
    public void KenBurnsPansEachPictureByItsShape()
    {
        CQuaroNex model = m_folder.SetupModel("image=" + m_folder.Picture("tall.png", 300, 800), "image=" + m_folder.Picture("wide.png", 800, 300));
        model.KenBurnsChange(true);
        string[] clips = ExportTests.ExportLines(model, System.IO.Path.Combine(m_folder.Folder, "out.mp4")).Where(l => l.StartsWith("clip")).ToArray();
        // The tall 300×800 and wide 800×300 pictures get different pan values in their exported
        // clip lines.
        Assert.Contains(" kenburns=0.5,0.25,1,0.5,0.75,1 ", clips[0]);
        Assert.Contains(" kenburns=0.6,0.4,1.5,0.5,0.5,1 ", clips[1]);
    }
}
