// Stand-in for the native engine's encoder. It encodes nothing: an export writes a plain text
// file describing what the real encoder would render (the settings, then each clip with its
// source, in and out points, text and transition, then the music). The job runs on the timeline
// player (Player.cs), faster than the clock, so progress and completion are posted as for play.
// Write errors of the file system come back as the engine's error codes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using moviecreatormodel;
using nikonmoviemaker;

internal unsafe partial class Module1
{
    /// <summary>How many times faster than the clock the stand-in encoder goes through the timeline.</summary>
    internal const double EncodeRate = 50.0;

    private const int ERROR_HANDLE_DISK_FULL = 39;
    private const int ERROR_DISK_FULL = 112;
    private const int ERROR_FILE_TOO_LARGE = 223;

    /// <summary>Writes an output file; 0 or the error code of the file system's failure.</summary>
    internal static uint WriteOutputFile(string strPath, IEnumerable<string> lines)
    {
        try
        {
            File.WriteAllLines(strPath, lines, Encoding.UTF8);
            return (uint)eMediaInterfaceErrorCode.S_OK;
        }
        catch (OutOfMemoryException)
        {
            return (uint)eMediaInterfaceErrorCode.E_OUTOFMEMORY;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            switch (e.HResult & 0xFFFF)
            {
            case ERROR_DISK_FULL:
            case ERROR_HANDLE_DISK_FULL:
                return (uint)eMediaInterfaceErrorCode.ERROR_DEST_SPACEFULL;
            case ERROR_FILE_TOO_LARGE:
                return (uint)eMediaInterfaceErrorCode.ERROR_DEST_FAT32_LIMITATION;
            default:
                return (uint)eMediaInterfaceErrorCode.ERROR_FILE_SPACEFULL;
            }
        }
    }

    /// <summary>Copies a file as it is (a quick convert keeps the streams); 0 or an error code.</summary>
    internal static uint CopyOutputFile(string strSource, string strPath)
    {
        try
        {
            File.Copy(strSource, strPath, true);
            return (uint)eMediaInterfaceErrorCode.S_OK;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return ((e.HResult & 0xFFFF) == ERROR_DISK_FULL) ? (uint)eMediaInterfaceErrorCode.ERROR_DEST_SPACEFULL : (uint)eMediaInterfaceErrorCode.ERROR_FILE_SPACEFULL;
        }
    }

    private static string Seconds(long n100ns)
    {
        return (n100ns / 10000000.0).ToString("0.###", CultureInfo.InvariantCulture);
    }

    /// <summary>One line a clip of the storyboard as it is laid on the timeline.</summary>
    internal static List<string> DescribeStoryBoard(CNorbelioObjectManager* pMgr)
    {
        ObjectManagerState state = Manager(pMgr);
        List<string> lines = new List<string>();
        long start = 0;
        for (int i = 0; i < state.StoryBoard.Count; i++)
        {
            StoryBoardObjectState obj = StoryBoardObject((CNorbelioStoryBoardObject*)state.StoryBoard[i]);
            long length = ClipLength(state, obj);
            StringBuilder line = new StringBuilder();
            line.AppendFormat(CultureInfo.InvariantCulture, "clip {0}: start={1} length={2}", i + 1, Seconds(start), Seconds(length));
            switch (obj.Kind)
            {
            case StoryBoardKind.Movie:
                line.AppendFormat(CultureInfo.InvariantCulture, " movie=\"{0}\" in={1} out={2}", obj.Path, Seconds(obj.TrimIn), Seconds(obj.TrimOut));
                break;
            case StoryBoardKind.Image:
                line.AppendFormat(CultureInfo.InvariantCulture, " image=\"{0}\"", obj.Path);
                break;
            default:
                line.AppendFormat(CultureInfo.InvariantCulture, " color=#{0:X8}", obj.Color);
                break;
            }
            if (obj.Text != null)
                line.AppendFormat(CultureInfo.InvariantCulture, " text=\"{0}\" textStart={1} textEnd={2}", obj.Text.Text, Seconds(obj.Text.Start), Seconds(obj.Text.End));
            if (obj.KenBurns != null)
                line.AppendFormat(CultureInfo.InvariantCulture, " kenburns={0}", string.Join(",", obj.KenBurns));
            line.Append(obj.TransitionEnabled
                ? string.Format(CultureInfo.InvariantCulture, " transition={0} {1}", obj.TransitionType, Seconds(obj.TransitionDuration))
                : " transition=none");
            lines.Add(line.ToString());
            start += length;
        }
        foreach (string bgm in state.Bgm)
            lines.Add("bgm=\"" + bgm + "\"");
        return lines;
    }
}
