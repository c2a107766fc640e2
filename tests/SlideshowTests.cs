/*
 * Tests drive a slideshow view model and check the engine events it reports back. The constructor
 * points MOVIEEDITOR_DATA at a fresh per-test folder and Dispose clears it. Show initializes each
 * view model with OnEngineEvent as its callback. That callback records every event except painting
 * updates as "name value" strings in m_events and sets m_completed when a picture completes, so
 * tests can wait for playback. Each test follows the same order: settings, MakeTimeline, Start,
 * then navigation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using moviecreatormodel;
using Xunit;

public class SlideshowTests : IDisposable
{
    private readonly ModelFolder m_folder = new ModelFolder();
    private readonly List<string> m_events = new List<string>();
    private readonly ManualResetEventSlim m_completed = new ManualResetEventSlim();

    public SlideshowTests()
    {
        Environment.SetEnvironmentVariable("MOVIEEDITOR_DATA", m_folder.Folder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("MOVIEEDITOR_DATA", null);
        m_folder.Dispose();
    }

    /// <summary>
    /// The test thread reads m_events under the same lock, because the engine may still be calling
    /// back while the asserts run.
    /// </summary>
    private bool OnEngineEvent(int notifyCommand, int value)
    {
        lock (m_events)
        {
            // Painting updates are left out so the asserted sequences hold only start, complete
            // and timeline events.
            if (notifyCommand != (int)eEngineEvent.ePaintingUpdated)
                m_events.Add((eEngineEvent)notifyCommand + " " + value);
        }
        if (notifyCommand == (int)eEngineEvent.ePlayPictureComplete)
            m_completed.Set();
        return true;
    }

    private CNorbelioSlideshowWindowViewModel Show(CQuaroNex model)
    {
        var viewModel = new CNorbelioSlideshowWindowViewModel();
        // Initialize must succeed before any other call on the view model.
        Assert.True(viewModel.Initialize(model, OnEngineEvent, IntPtr.Zero));
        return viewModel;
    }

    [Fact]
    public void PicturesAndAMoviePlayInOrderAndLoop()
    {
        // There are four entries: a.jpg, a short movie, gone.jpg (which is never created) and
        // b.jpg.
        var model = new CQuaroNex(m_folder.Config("mode=slideshow", "image=" + m_folder.File("a.jpg"), "movie=" + m_folder.Movie("m.mp4", 1, 640, 480, 30),
            "image=" + m_folder.Folder + "/gone.jpg", "image=" + m_folder.File("b.jpg")));
        var viewModel = Show(model);
        viewModel.SetDuration(10);
        viewModel.SetContinutiy(true);
        Assert.False(viewModel.IsShowIncludeMovieWarning());
        viewModel.SetPlayMovie(true);
        // The picture that is gone is left out; the movie comes after the pictures.
        Assert.True(viewModel.MakeTimeline());
        Assert.Equal(3, viewModel.GetSourceCount());
        Assert.True(viewModel.PreparePreview(new IntPtr(1)));
        Assert.True(viewModel.Start(true));
        // Nothing comes before the first source, so CanPrev is false at the start.
        Assert.False(viewModel.CanPrev());
        Assert.True(viewModel.Next());
        Assert.True(viewModel.Prev());
        Assert.True(viewModel.MoveToNextTimeline(true));
        Assert.True(viewModel.MoveToNextTimeline(true));
        // The events below report this source as index 2, so the position counts from one.
        Assert.Equal("3", viewModel.GetCurrentPosition().ToString());
        Assert.True(viewModel.IsLastTimeline());
        Assert.False(viewModel.CanNext());
        Assert.False(viewModel.Next());
        // The movie plays for its own second, not for the pictures' ten.
        Assert.True(m_completed.Wait(TimeSpan.FromSeconds(5)));
        Assert.True(viewModel.IsContinutiy() && !viewModel.IsElapsedMaxTime());
        Assert.True(viewModel.MoveToTimeline(0, true));
        viewModel.Stop();
        lock (m_events)
        {
            // Trace: Start gives 0, Next gives 1, Prev gives 0, and the two MoveToNextTimeline
            // calls give 1 and 2. The refused Next adds nothing. The movie then completes at 2,
            // and MoveToTimeline(0) loops back to 0.
            Assert.Equal(new[]
            {
                "ePlayPictureStart 0", "ePlayPictureStart 1", "ePlayPictureStart 0", "ePlayPictureStart 1",
                "ePlayPictureStart 2", "ePlayPictureComplete 2", "ePlayPictureStart 0",
            }, m_events);
        }
        viewModel.Dispose();
    }

    [Fact]
    public void SuspendHoldsThePictureThroughNext()
    {
        var viewModel = Show(new CQuaroNex(m_folder.Config("image=" + m_folder.File("a.jpg"), "image=" + m_folder.File("b.jpg"))));
        viewModel.SetDuration(3);
        Assert.True(viewModel.MakeTimeline());
        Assert.True(viewModel.Start(true));
        Assert.True(viewModel.Suspend());
        // A second Suspend while already suspended is refused.
        Assert.False(viewModel.Suspend());
        Assert.True(viewModel.Next());
        // 3.5 s is longer than one 3 s picture, yet nothing completes, so Next does not restart
        // playback while suspended.
        Assert.False(m_completed.Wait(TimeSpan.FromSeconds(3.5)));
        Assert.True(viewModel.Resume());
        Assert.True(m_completed.Wait(TimeSpan.FromSeconds(10)));
        viewModel.FreeEngine();
        // After FreeEngine the view model can no longer start.
        Assert.False(viewModel.Start(true));
        viewModel.Dispose();
    }

    [Fact]
    public void APictureThatIsGoneIsReportedAsATimelineError()
    {
        string gone = m_folder.File("gone.jpg");
        var viewModel = Show(new CQuaroNex(m_folder.Config("image=" + gone)));
        Assert.True(viewModel.MakeTimeline());
        // The file exists when the timeline is built and is deleted only before Start.
        System.IO.File.Delete(gone);
        Assert.True(viewModel.Start(true));
        lock (m_events)
        {
            // Start still returns true, but the only event is the timeline one, and no picture
            // starts.
            Assert.Equal(new[] { "eSetTimeLine 2" }, m_events);
        }
        viewModel.Dispose();
    }
}
