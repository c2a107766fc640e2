// Stand-in for the native usage-log library (ALog) that elroNex calls through Module1.
// The real library is not available; this one appends each open, count-up, value and close
// as a tab-separated line to a log file: the file named by the ALOG_FILE environment
// variable, or alog_<productId>.log in the temporary folder. 0 means success, 1 a write error.
using System;
using System.IO;

internal static partial class Module1
{
    internal static int glog_app_open(uint productId)
    {
        return AppendLogLine(productId, "open");
    }

    internal static int glog_app_close(uint productId)
    {
        return AppendLogLine(productId, "close");
    }

    internal static int glog_count_up(uint productId, int key, string strKey, int count)
    {
        return AppendLogLine(productId, "countup\t" + key + "\t" + strKey + "\t" + count);
    }

    internal static int glog_set_value_int(uint productId, int key, int num)
    {
        return AppendLogLine(productId, "value\t" + key + "\t" + num);
    }

    private static int AppendLogLine(uint productId, string line)
    {
        string path = Environment.GetEnvironmentVariable("ALOG_FILE");
        if (string.IsNullOrEmpty(path))
            path = Path.Combine(Path.GetTempPath(), "alog_" + productId + ".log");
        try
        {
            File.AppendAllText(path, productId + "\t" + line + Environment.NewLine);
            return 0;
        }
        catch (IOException)
        {
            return 1;
        }
        catch (UnauthorizedAccessException)
        {
            return 1;
        }
    }
}
