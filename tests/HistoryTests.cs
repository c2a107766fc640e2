/*
 * Tests the model's history records end to end. A session is recorded, edited and saved twice, and
 * the saved records are read back, locked and reloaded into a fresh model after one media file is
 * deleted. Deleting a record should also remove its thumbnail file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using moviecreatormodel;
using Xunit;

public class HistoryTests : IDisposable
{
    private const long Second = 10000000;
    private readonly ModelFolder m_folder = new ModelFolder();

    public void Dispose()
    {
        m_folder.Dispose();
    }

    /// <summary>
    /// The history folder sits inside the test folder, so Dispose removes it with everything else.
    /// </summary>
    private string History
    {
        get { return Path.Combine(m_folder.Folder, "history"); }
    }

    [Fact]
    public unsafe void SessionsAreSavedListedLockedRestoredAndDeleted()
    {
        string a = m_folder.File("a.jpg"), b = m_folder.File("b.jpg"), movie = m_folder.Movie("m.mp4", 20, 1280, 720, 30);
        string song = m_folder.File("song.wav");
        CQuaroNex model = m_folder.SetupModel("image=" + a, "movie=" + movie);
        Assert.True(model.InitHistory(History));
        var bgm = new List<CAudioItemData> { new CAudioItemData { path = song, bOn = true, bSample = false } };
        // The initial record takes the song list and a play time of 0; the IsModified check right
        // after passes the same values.
        model.TryToCreateInitialRecord("1.0", bgm, 0);
        Assert.False(model.IsModified("1.0", bgm, 0));

        Guid gm = model.GetStoryBoardGuidList()[1];
        model.SetMovieTrimInOut(gm, 2 * Second, 6 * Second);
        model.TransitionChange(eTransitionStyle.kWipe);
        model.TimeSettingChange(eTimeSetting.kSlow, null);
        model.SetVideosVolume(false);
        Assert.True(model.InsertColorBoxObjectWithText(Guid.NewGuid(), 0, Color.Blue, new CTextInfo { strText = "Hello" }, eTextClipKind.kMessageClip));
        // After the trim, transition, speed, volume and new clip, the model reports a change.
        Assert.True(model.IsModified("1.0", bgm, 19 * Second));
        string thumbnail = "";
        Assert.True(model.SaveLastModel(ref thumbnail));
        Assert.NotEqual("", thumbnail);
        // Writes a real file at the returned thumbnail path, so the later check that deletion
        // removed it means something.
        File.WriteAllBytes(thumbnail, new byte[] { 1 });
        Assert.False(model.IsModified("1.0", bgm, 19 * Second));

        model.SetOutputFilePath(Path.Combine(m_folder.Folder, "out.mp4"));
        string second = "";
        // The second save carries an output path, no audio and 25 s, unlike the first, so the two
        // records can be told apart.
        Assert.True(model.SaveModel("1.0", new List<CAudioItemData>(), 25 * Second, ref second));
        Assert.Equal(2, model.GetRestoreInfoCount());

        // Index 0 is the newest record.
        CRestoreData newest = model.GetRestoreData(0), older = model.GetRestoreData(1);
        Assert.Equal(Path.Combine(m_folder.Folder, "out.mp4"), newest.outputPath);
        Assert.Equal(25 * Second, newest.playTime);
        Assert.Equal("", older.outputPath);
        Assert.Equal(19 * Second, older.playTime);
        Assert.Equal(thumbnail, older.savedThumbnailFilePath);
        Assert.Equal("", newest.savedThumbnailFilePath);
        // The older record's colour is the blue of the message clip at the front of the
        // storyboard.
        Assert.Equal(Color.Blue.ToArgb(), older.colorThumb.ToArgb());
        Assert.Null(model.GetRestoreData(2));

        Assert.True(model.CanLockData(0));
        Assert.True(model.ChangeLockData(0, true));
        Assert.True(model.GetRestoreData(0).lockData);
        // A locked record cannot be deleted.
        Assert.False(model.DeleteRestoreInfo(0));

        File.Delete(a);
        var restored = new CQuaroNex(null);
        Assert.True(restored.InitHistory(History));
        var loadedBgm = new List<CAudioItemData>();
        var errFiles = new List<string>();
        string unused = "";
        // Index 1 loads the older record into a fresh model that shares the same history folder.
        Assert.True(restored.LoadAndSaveModel(1, loadedBgm, errFiles, null, null, 0, ref unused));
        // The deleted image is reported, and the next lines expect it to be left out, which leaves
        // two storyboard entries.
        Assert.Equal(new[] { a }, errFiles);
        List<Guid> guids = restored.GetStoryBoardGuidList();
        Assert.Equal(2, guids.Count);
        Assert.Equal("Hello", restored.GetInitialStringByGuid(guids[0]));
        Assert.Equal(movie, restored.GetMediaPathByGuid(guids[1]));
        long inPos, outPos;
        restored.GetObjectInOutPos(guids[1], &inPos, &outPos);
        Assert.Equal(new[] { 2 * Second, 6 * Second }, new[] { inPos, outPos });
        Assert.Equal(eTransitionStyle.kWipe, restored.GetTransitonStyle());
        Assert.Equal(eTimeSetting.kSlow, restored.GetTimeSetting());
        Assert.False(restored.IsVideoVolumeOn());
        Assert.Single(loadedBgm);
        Assert.Equal(song, loadedBgm[0].path);
        Assert.True(loadedBgm[0].bOn);

        Assert.True(restored.DeleteRestoreInfo(1));
        Assert.Equal(1, restored.GetRestoreInfoCount());
        // Deleting the older record also removed the thumbnail file written for it earlier.
        Assert.False(File.Exists(thumbnail));
        Assert.True(restored.GetRestoreData(0).lockData);
    }
}
