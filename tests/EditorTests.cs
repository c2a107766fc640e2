/*
 * Tests that drive a CQuaroNex storyboard directly: appending media, inserting text clips,
 * trimming, timing, sorting, decoding checks and thumbnails. Each test builds its own model and
 * its media in a fresh ModelFolder, which Dispose removes afterwards.
 */
using System;
using System.Drawing;
using moviecreatormodel;
using Xunit;

public class EditorTests : IDisposable
{
    /// <summary>
    /// One second is 10,000,000 units, and every position and duration given to or read from the
    /// model uses this unit.
    /// </summary>
    private const long Second = 10000000;
    private readonly ModelFolder m_folder = new ModelFolder();

    public void Dispose()
    {
        m_folder.Dispose();
    }

    /// <summary>
    /// Appends one file and asserts that it succeeded, then returns the new guid so the test can
    /// look the object up later; the out flag is ignored here.
    /// </summary>
    private unsafe Guid Append(CQuaroNex model, string path, eMediaType type)
    {
        Guid guid = Guid.NewGuid();
        bool temp;
        Assert.Equal(eObjMngResultCode.kSucceed, model.AppendStoryBoardObject(path, type, guid, &temp));
        return guid;
    }

    [Fact]
    public unsafe void ImagesMovieAndTextClipMakeTheTimeline()
    {
        var model = new CQuaroNex(null);
        string b = m_folder.File("b.jpg"), a = m_folder.File("a.jpg");
        // Only a's write time is moved back; b keeps the current time, which gives the date sorts
        // below a fixed order.
        System.IO.File.SetLastWriteTimeUtc(a, new DateTime(2020, 1, 1));
        Guid gb = Append(model, b, eMediaType.kImageType);
        Guid ga = Append(model, a, eMediaType.kImageType);
        string m = m_folder.Movie("m.mp4", 20, 1280, 720, 30);
        System.IO.File.SetLastWriteTimeUtc(m, new DateTime(2021, 1, 1));
        Guid gm = Append(model, m, eMediaType.kMovieType);
        Guid gt = Guid.NewGuid();
        var text = new CTextInfo { strText = "Title", color = Color.White, durationDisp = 3 * Second };
        // Index 0 puts the title in front of the three media objects that were appended earlier.
        Assert.True(model.InsertColorBoxObjectWithText(gt, 0, Color.Navy, text, eTextClipKind.kTitleClip));
        Assert.Equal(new[] { gt, gb, ga, gm }, model.GetStoryBoardGuidList());
        Assert.Equal(eMediaType.kMovieType, model.GetMediaTypeByGuid(gm));
        Assert.Equal(eMediaType.kTextClip, model.GetMediaTypeByGuid(gt));
        Assert.Equal("Title", model.GetInitialStringByGuid(gt));
        string clipText = null;
        Color bg = Color.Empty;
        eTextClipKind kind = eTextClipKind.kNone;
        Assert.True(model.GetClipColorInfo(gt, ref clipText, ref bg, ref kind));
        Assert.Equal(Color.Navy.ToArgb(), bg.ToArgb());
        Assert.Equal(eTextClipKind.kTitleClip, kind);
        // Only colour-box clips report colour info, so the image returns false.
        Assert.False(model.GetClipColorInfo(ga, ref clipText, ref bg, ref kind));

        Assert.False(model.IsMovieTrimmed(gm));
        model.SetMovieTrimInOut(gm, 2 * Second, 12 * Second);
        Assert.True(model.IsMovieTrimmed(gm));
        long inPos, outPos;
        model.GetObjectInOutPos(gm, &inPos, &outPos);
        // The in and out points come back exactly as they were set: 2 s and 12 s.
        Assert.Equal(new[] { 2 * Second, 12 * Second }, new[] { inPos, outPos });

        model.TimeSettingChange(eTimeSetting.kNormal, null);
        // Text 3 s, two images of 5 s, the trimmed movie 10 s and the 5 s tail.
        Assert.Equal(28 * Second, model.UpdateTimelineObject());
        // Clip starts are text 0, b 3, a 8 and the movie 13, so 20 s falls in the movie at index
        // 3.
        Assert.Equal(3, model.GetPlayingStoryboardIndex(20 * Second));

        // The title stays first; the rest run oldest to newest by write time: a (2020), m (2021),
        // then b (today). Passing false reverses that order.
        Assert.Equal(new[] { gt, ga, gm, gb }, model.SortStoryBoardObject(true));
        Assert.Equal(new[] { gt, gb, gm, ga }, model.SortStoryBoardObject(false));
        Assert.Equal(a, model.GetMediaPathByGuid(ga));
        // 30 matches the frame rate written into the only movie.
        Assert.Equal(30, model.GetSuitableFrameRate(true));
        Assert.Equal(eMovieSize.eEMSTypeS, model.GetSuitableMovieSize(eMovieSize.eEMSTypeM));
    }

    [Fact]
    public unsafe void AppendRejectsWhatTheEngineCannotTake()
    {
        var model = new CQuaroNex(null);
        bool temp;
        // A file of four arbitrary bytes named .mp4 is refused, and so is a path that does not
        // exist.
        Assert.Equal(eObjMngResultCode.kOtherErr, model.AppendStoryBoardObject(m_folder.File("fake.mp4"), eMediaType.kMovieType, Guid.NewGuid(), &temp));
        Assert.Equal(eObjMngResultCode.kOtherErr, model.AppendStoryBoardObject(m_folder.Folder + "/none.jpg", eMediaType.kImageType, Guid.NewGuid(), &temp));
        Guid raw = Guid.NewGuid();
        // The raw image is accepted, the flag comes back true, and from then on the object points
        // at the model's cache path rather than the file it was given.
        Assert.Equal(eObjMngResultCode.kSucceed, model.AppendStoryBoardObject(m_folder.File("r.NEF"), eMediaType.kImageType, raw, &temp));
        Assert.True(temp);
        Assert.Equal(model.MakeCacheFilePath(raw), model.GetMediaPathByGuid(raw));
        // Both refused appends left nothing behind, so only the raw image is stored.
        Assert.Single(model.GetStoryBoardGuidList());

        // The engine has no HEVC decoder.
        Assert.True(model.CanDecode(m_folder.Movie("h264.mp4", 1, 640, 480, 30)));
        Assert.False(model.CanDecode(m_folder.Movie("hevc.mov", 1, 640, 480, 30, "hvc1")));
        Assert.False(model.CanDecode(m_folder.File("p.hif")));
    }

    [Fact]
    public unsafe void ThumbnailsOfMoviesAndImages()
    {
        var model = new CQuaroNex(null);
        Guid gm = Append(model, m_folder.Movie("m.mp4", 5, 1920, 1080, 25), eMediaType.kMovieType);
        int w, h, stride, err;
        // The buffer array is preallocated for the model to fill.
        var data = new CThumbnailsData { buffers = new byte*[7] };
        Assert.Equal(0, model.GetThumbnailsDataPtr(gm, &w, &h, &stride, ref data));

        string image = m_folder.Picture("i.png", 400, 100);
        Assert.True(model.GetThumbnailDataPtr(Guid.Empty, image, &w, &h, &stride, &err) != null);
        // The 400x100 picture shrinks to 160 wide with its aspect ratio kept: 100 * 160 / 400 =
        // 40.
        Assert.Equal(new[] { 160, 40, 0 }, new[] { w, h, err });
        // A 251-character path is expected to fail with a null result and error code -3.
        Assert.True(model.GetThumbnailDataPtr(Guid.Empty, new string('x', 251), &w, &h, &stride, &err) == null);
        Assert.Equal(-3, err);
        model.CleanUpThumbnailData();
    }
}
