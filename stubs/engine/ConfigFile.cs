// Stand-in for the native engine's config reader (CNorbelioConfigFile).
// The config is a plain text file, one "key=value" a line: "mode=" movie, slideshow, convert or
// connect; "image=", "movie=" and "edited_movie=" each name one source file, in order. Blank
// lines and lines starting with '#' are skipped.
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class ConfigFileState
{
    public string Mode = string.Empty;
    public readonly List<KeyValuePair<CNorbelioSourceItem.eSourceType, string>> Sources =
        new List<KeyValuePair<CNorbelioSourceItem.eSourceType, string>>();
}

internal unsafe partial class Module1
{
    /// <summary>Reads the config file; null when it can't be read.</summary>
    internal static CNorbelioConfigFile* ReadConfigFile(string strPath)
    {
        ConfigFileState config = new ConfigFileState();
        string[] lines;
        try
        {
            lines = File.ReadAllLines(strPath);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            return null;
        }
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            int sep = line.IndexOf('=');
            if (line.Length == 0 || line[0] == '#' || sep < 0)
                continue;
            string key = line.Substring(0, sep).Trim().ToLowerInvariant();
            string value = line.Substring(sep + 1).Trim();
            switch (key)
            {
            case "mode":
                config.Mode = value.ToLowerInvariant();
                break;
            case "image":
                config.Sources.Add(new KeyValuePair<CNorbelioSourceItem.eSourceType, string>(CNorbelioSourceItem.eSourceType.kIMAGE, value));
                break;
            case "movie":
                config.Sources.Add(new KeyValuePair<CNorbelioSourceItem.eSourceType, string>(CNorbelioSourceItem.eSourceType.kMOVIE, value));
                break;
            case "edited_movie":
                config.Sources.Add(new KeyValuePair<CNorbelioSourceItem.eSourceType, string>(CNorbelioSourceItem.eSourceType.kEDITED_MOVIE, value));
                break;
            }
        }
        return (CNorbelioConfigFile*)NewObject(config);
    }

    internal static ConfigFileState ConfigFile(CNorbelioConfigFile* pConfig)
    {
        return StateOf<ConfigFileState>(pConfig);
    }

    private static uint CountSources(CNorbelioConfigFile* pConfig, bool bMovies)
    {
        uint count = 0;
        foreach (var source in ConfigFile(pConfig).Sources)
        {
            if ((source.Key != CNorbelioSourceItem.eSourceType.kIMAGE) == bMovies)
                count++;
        }
        return count;
    }

    internal static uint GetMovieCount(CNorbelioConfigFile* pConfig)
    {
        return CountSources(pConfig, true);
    }

    internal static uint GetImageCount(CNorbelioConfigFile* pConfig)
    {
        return CountSources(pConfig, false);
    }

    internal static void RemoveSourceItems(CNorbelioConfigFile* pConfig, CNorbelioSourceItem.eSourceType type)
    {
        ConfigFile(pConfig).Sources.RemoveAll(source => source.Key == type);
    }
}
