// Stand-in for the native engine's player of the timeline and of the preview object.
// Nothing is rendered: the position advances by the clock while playing. Events go to the
// notify window as the engine's message 0x8001 (wParam the event code, lParam the error code)
// when that window handle is not zero. Play sends EC_DEALING_WITH_SEEK and MEDIA_EVENT_PAUSED (the
// views run their timer and offer Pause), pause and stop send EC_DA_COMPLETE and MEDIA_EVENT_STOPPED
// (they stop the timer and offer Play): these are sent, so a window follows before the call returns.
// The end, reached on the engine's own thread, posts EC_COMPLETE and MEDIA_EVENT_PLAY_FINISHED. A job
// (an export) runs the player faster than the clock and does its work at the end; Stop cancels it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using moviecreatormodel;
using nikonmoviemaker;

internal sealed class TimelineState
{
    public readonly List<long> ClipEnds = new List<long>();
    public readonly object Lock = new object();
    public long Duration;
    public long Position;
    public double FrameRate = 30.0;
    public bool Playing;
    public DateTime PlayStartedAt;
    public long PlayStartPosition;
    public IntPtr NotifyWindow;
    public Timer EndTimer;
    public double Rate = 1.0;
    /// <summary>Runs when play reaches the end (the encoder writes its output there); returns the error code to post.</summary>
    public Func<uint> OnFinished;
}

internal unsafe partial class Module1
{
    internal const uint WM_ENGINE_EVENT = 0x8001;

    [DllImport("user32.dll")]
    private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    internal static CNorbelioTimelineObject* CreateTimelineObject()
    {
        return (CNorbelioTimelineObject*)NewObject(new TimelineState());
    }

    private static TimelineState Player(CNorbelioElementObject* pElement)
    {
        return StateOf<TimelineState>(pElement);
    }

    private static void PostEngineEvent(TimelineState player, int eventCode, uint errorCode = 0)
    {
        if (player.NotifyWindow != IntPtr.Zero)
            PostMessage(player.NotifyWindow, WM_ENGINE_EVENT, (IntPtr)eventCode, (IntPtr)(int)errorCode);
    }

    private static void SendEngineEvents(TimelineState player, int eventCode, int mediaEvent)
    {
        if (player.NotifyWindow == IntPtr.Zero)
            return;
        SendMessage(player.NotifyWindow, WM_ENGINE_EVENT, (IntPtr)eventCode, IntPtr.Zero);
        SendMessage(player.NotifyWindow, WM_ENGINE_EVENT, (IntPtr)mediaEvent, IntPtr.Zero);
    }

    /// <summary>Runs the player to the end at the given rate, then calls onFinished (a job such as an encode).</summary>
    internal static void RunPlayerJob(CNorbelioElementObject* pElement, IntPtr hNotify, double rate, Func<uint> onFinished)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
        {
            HaltPlayer(player);
            player.Position = 0;
            player.Rate = rate;
            player.OnFinished = onFinished;
        }
        Play(pElement, hNotify);
    }

    /// <summary>Gives the player a new source length and frame rate; it stops there.</summary>
    internal static void SetPlayerSource(TimelineState player, long nDuration, double dFrameRate)
    {
        lock (player.Lock)
        {
            HaltPlayer(player);
            player.Duration = nDuration;
            player.FrameRate = dFrameRate > 0 ? dFrameRate : 30.0;
            player.Position = Math.Min(player.Position, nDuration);
        }
    }

    internal static void LoadPlayer(CNorbelioElementObject* pElement, long nDuration, double dFrameRate)
    {
        TimelineState player = Player(pElement);
        SetPlayerSource(player, nDuration, dFrameRate);
        player.Position = 0;
    }

    private static long CurrentPosition(TimelineState player)
    {
        if (!player.Playing)
            return player.Position;
        long elapsed = (long)((DateTime.UtcNow - player.PlayStartedAt).Ticks * player.Rate);
        return Math.Min(player.Duration, player.PlayStartPosition + elapsed);
    }

    private static void HaltPlayer(TimelineState player)
    {
        player.Position = CurrentPosition(player);
        player.Playing = false;
        player.EndTimer?.Dispose();
        player.EndTimer = null;
    }

    internal static long GetDuration(CNorbelioElementObject* pElement)
    {
        return Player(pElement).Duration;
    }

    internal static long GetPosition(CNorbelioElementObject* pElement)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
            return CurrentPosition(player);
    }

    internal static void SetPosition(CNorbelioElementObject* pElement, long nPos)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
        {
            bool playing = player.Playing;
            HaltPlayer(player);
            player.Position = Math.Max(0, Math.Min(nPos, player.Duration));
            if (playing)
                Play(pElement, player.NotifyWindow);
        }
    }

    internal static double GetFrameRate(CNorbelioElementObject* pElement)
    {
        return Player(pElement).FrameRate;
    }

    /// <summary>Plays from the current position; at the end the position stays there.</summary>
    internal static void Play(CNorbelioElementObject* pElement, IntPtr hNotify)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
        {
            HaltPlayer(player);
            player.NotifyWindow = hNotify;
            // At the end there is nothing to play, but a job still finishes.
            if (player.Position >= player.Duration && player.OnFinished == null)
                return;
            player.Playing = true;
            player.PlayStartedAt = DateTime.UtcNow;
            player.PlayStartPosition = player.Position;
            long remaining = (long)((player.Duration - player.Position) / TimeSpan.TicksPerMillisecond / player.Rate);
            player.EndTimer = new Timer(state =>
            {
                TimelineState target = (TimelineState)state;
                Func<uint> onFinished;
                lock (target.Lock)
                {
                    if (!target.Playing)
                        return;
                    HaltPlayer(target);
                    target.Position = target.Duration;
                    onFinished = target.OnFinished;
                    target.OnFinished = null;
                    target.Rate = 1.0;
                }
                uint error = (onFinished == null) ? 0 : onFinished();
                PostEngineEvent(target, (int)eEventCode.EC_COMPLETE, error);
                PostEngineEvent(target, (int)MediaEventType.MEDIA_EVENT_PLAY_FINISHED);
            }, player, remaining, Timeout.Infinite);
        }
        SendEngineEvents(player, (int)eEventCode.EC_DEALING_WITH_SEEK, (int)MediaEventType.MEDIA_EVENT_PAUSED);
    }

    internal static void Pause(CNorbelioElementObject* pElement)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
            HaltPlayer(player);
        SendEngineEvents(player, (int)eEventCode.EC_DA_COMPLETE, (int)MediaEventType.MEDIA_EVENT_STOPPED);
    }

    /// <summary>Stops and goes back to the head.</summary>
    internal static void Stop(CNorbelioElementObject* pElement)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
        {
            HaltPlayer(player);
            player.Position = 0;
            player.OnFinished = null;
            player.Rate = 1.0;
        }
        SendEngineEvents(player, (int)eEventCode.EC_DA_COMPLETE, (int)MediaEventType.MEDIA_EVENT_STOPPED);
    }

    /// <summary>One frame forward (step 1) or back (step -1), paused.</summary>
    internal static void StepFrame(CNorbelioElementObject* pElement, int step)
    {
        TimelineState player = Player(pElement);
        lock (player.Lock)
        {
            HaltPlayer(player);
            long frame = (long)Math.Round(TimeSpan.TicksPerSecond / player.FrameRate);
            player.Position = Math.Max(0, Math.Min(player.Duration, player.Position + step * frame));
        }
    }

    /// <summary>Tells the notify window that the media opened without error.</summary>
    internal static void PostMediaInitDone(CNorbelioElementObject* pElement)
    {
        PostEngineEvent(Player(pElement), (int)eEventCode.EC_MEDIA_INIT_DONE, (uint)eMediaInterfaceErrorCode.S_OK);
    }
}
