// Stand-in for the native engine's XML record manager (saved editing sessions).
// Each record is one XML file "record_<n>.xml" in the history folder, its root element holding
// a "locked" and a "created" attribute; index 0 is the newest. At most MaxRecordCount records
// are kept: saving past that drops the oldest unlocked one, and a locked record is never dropped.
// Result codes below 4096 are success.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using nikonxml;

internal sealed class RecordManagerState
{
    public string Folder;
}

internal sealed class RecordState
{
    public string FilePath;
    public XElement Root;

    public bool Locked
    {
        get { return (string)Root.Attribute("locked") == "true"; }
        set { Root.SetAttributeValue("locked", value ? "true" : "false"); }
    }
}

internal unsafe partial class Module1
{
    internal const int MaxRecordCount = 10;
    internal const uint RecordSucceed = 0;
    internal const uint RecordNotFound = 4107;
    internal const uint RecordLocked = 4108;
    internal const uint RecordWriteError = 4109;

    internal static CNorbelioRecordManager* CreateRecordManager(string strFolder)
    {
        try
        {
            Directory.CreateDirectory(strFolder);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            return null;
        }
        return (CNorbelioRecordManager*)NewObject(new RecordManagerState { Folder = strFolder });
    }

    /// <summary>The record files, newest first.</summary>
    private static List<string> RecordFiles(CNorbelioRecordManager* h)
    {
        string folder = StateOf<RecordManagerState>(h).Folder;
        return Directory.GetFiles(folder, "record_*.xml")
            .OrderByDescending(path => path, StringComparer.Ordinal)
            .ToList();
    }

    internal static string GetRecordFolder(CNorbelioRecordManager* h)
    {
        return StateOf<RecordManagerState>(h).Folder;
    }

    private static bool IsLockedRecordFile(string file)
    {
        return new RecordState { FilePath = file, Root = XElement.Load(file) }.Locked;
    }

    internal static int GetRecordCount(CNorbelioRecordManager* h)
    {
        return RecordFiles(h).Count;
    }

    internal static CNorbelioRecordRoot* fwy(CNorbelioRecordManager* h, int index)
    {
        List<string> files = RecordFiles(h);
        if (index < 0 || index >= files.Count)
            return null;
        try
        {
            return (CNorbelioRecordRoot*)NewObject(new RecordState { FilePath = files[index], Root = XElement.Load(files[index]) });
        }
        catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
        {
            return null;
        }
    }

    internal static CNorbelioRecordRoot* GetRecordAt(CNorbelioRecordManager* h, int index)
    {
        return fwy(h, index);
    }

    internal static RecordState Record(CNorbelioRecordRoot* pRecord)
    {
        return StateOf<RecordState>(pRecord);
    }

    internal static void ReleaseRecord(CNorbelioRecordManager* h, CNorbelioRecordRoot* pRecord)
    {
        delete(pRecord, MinimumObjectSize);
    }

    /// <summary>Writes the lock flag to the record's file; the record is then released.</summary>
    internal static uint fur(CNorbelioRecordRoot* pRecord, bool bLock)
    {
        RecordState record = Record(pRecord);
        uint result = RecordSucceed;
        try
        {
            record.Locked = bLock;
            record.Root.Save(record.FilePath);
        }
        catch (IOException)
        {
            result = RecordWriteError;
        }
        delete(pRecord, MinimumObjectSize);
        return result;
    }

    /// <summary>A record can always be unlocked; it can be locked while one record stays unlocked for the next save.</summary>
    internal static bool CanLockRecordAt(CNorbelioRecordManager* h, int index)
    {
        CNorbelioRecordRoot* pRecord = fwy(h, index);
        if (pRecord == null)
            return false;
        bool locked = Record(pRecord).Locked;
        ReleaseRecord(h, pRecord);
        if (locked)
            return true;
        return RecordFiles(h).Count(IsLockedRecordFile) < MaxRecordCount - 1;
    }

    internal static uint DeleteRecordAt(CNorbelioRecordManager* h, bool bDeleteFiles, int index)
    {
        CNorbelioRecordRoot* pRecord = fwy(h, index);
        if (pRecord == null)
            return RecordNotFound;
        RecordState record = Record(pRecord);
        ReleaseRecord(h, pRecord);
        if (record.Locked)
            return RecordLocked;
        try
        {
            if (bDeleteFiles)
            {
                string thumbnail = (string)record.Root.Attribute("thumbnail");
                if (!string.IsNullOrEmpty(thumbnail))
                    File.Delete(thumbnail);
            }
            File.Delete(record.FilePath);
        }
        catch (IOException)
        {
            return RecordWriteError;
        }
        return RecordSucceed;
    }

    /// <summary>Saves a new record as the newest; past the limit the oldest unlocked one is dropped.</summary>
    internal static uint AddRecord(CNorbelioRecordManager* h, XElement root)
    {
        string folder = StateOf<RecordManagerState>(h).Folder;
        if (root.Attribute("locked") == null)
            root.SetAttributeValue("locked", "false");
        root.SetAttributeValue("created", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
        List<string> files = RecordFiles(h);
        while (files.Count >= MaxRecordCount)
        {
            int oldestUnlocked = files.FindLastIndex(file => !IsLockedRecordFile(file));
            if (oldestUnlocked < 0)
                return RecordLocked;
            if (DeleteRecordAt(h, true, oldestUnlocked) != RecordSucceed)
                return RecordWriteError;
            files = RecordFiles(h);
        }
        try
        {
            // The name carries the saving time, so the names sort newest first.
            long ticks = DateTime.UtcNow.Ticks;
            string path;
            while (File.Exists(path = Path.Combine(folder, "record_" + ticks.ToString("D20", CultureInfo.InvariantCulture) + ".xml")))
                ticks++;
            root.Save(path);
        }
        catch (IOException)
        {
            return RecordWriteError;
        }
        return RecordSucceed;
    }
}
