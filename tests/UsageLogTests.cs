/*
 * Tests check the lines the usage logger writes to a file. The constructor names a unique
 * temporary file through ALOG_FILE, and Dispose clears the variable and deletes the file. Logging
 * works only between a successful ALogStart and Dispose. Each call outside that window returns
 * false and writes nothing. Each line starts with the same prefix and a tab, followed by the
 * action and its tab-separated fields.
 */
using System;
using System.IO;
using telviTo;
using Xunit;

public class UsageLogTests : IDisposable
{
    private readonly string m_strLogPath = Path.Combine(Path.GetTempPath(), "alog_test_" + Guid.NewGuid() + ".log");

    public UsageLogTests()
    {
        Environment.SetEnvironmentVariable("ALOG_FILE", m_strLogPath);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("ALOG_FILE", null);
        File.Delete(m_strLogPath);
    }

    private string[] LogLines()
    {
        // When nothing was ever opened, the file is absent and the result is empty.
        return File.Exists(m_strLogPath) ? File.ReadAllLines(m_strLogPath) : new string[0];
    }

    [Fact]
    public void StartCountSetAndDisposeAreLogged()
    {
        using (var log = new NMEALogWrapper())
        {
            Assert.Equal(0, log.ALogStart());
            Assert.True(log.GLogCountUp(GLogKey.CNT_STOP_BUTTON_ME, "", 1));
            Assert.True(log.GLogCountUp(GLogKey.KeyMeTopPushExport));
            Assert.True(log.GLogCountUp(NmeDialogCount.DIALOG_RESTORE, "x", 2));
            Assert.True(log.GLogSetValueInt(GLogKey.KeyMeExportSettings, NMEALogWrapper.CreateSettingQuick));
        }
        // Count-up lines hold key, label and amount. The value line holds key and number, and
        // CreateSettingQuick is written as 4.
        Assert.Equal(new[]
        {
            "1030\topen",
            "1030\tcountup\t" + (int)GLogKey.CNT_STOP_BUTTON_ME + "\t\t1",
            "1030\tcountup\t" + (int)GLogKey.KeyMeTopPushExport + "\t\t1",
            "1030\tcountup\t" + (int)NmeDialogCount.DIALOG_RESTORE + "\tx\t2",
            "1030\tvalue\t" + (int)GLogKey.KeyMeExportSettings + "\t4",
            "1030\tclose",
        }, LogLines());
    }

    [Fact]
    public void NothingIsLoggedBeforeStartOrAfterDispose()
    {
        var log = new NMEALogWrapper();
        Assert.False(log.GLogCountUp(GLogKey.CNT_STOP_BUTTON_ME, "", 1));
        Assert.False(log.GLogSetValueInt(GLogKey.KeyMeExportSettings, 1));
        log.ALogStart();
        // A second start while open writes no second open line.
        log.ALogStart();
        Assert.True(log.IsGLogOpened);
        log.Dispose();
        Assert.False(log.IsGLogOpened);
        Assert.False(log.GLogCountUp(GLogKey.CNT_STOP_BUTTON_ME, "", 1));
        // A second Dispose writes no second close line.
        log.Dispose();
        Assert.Equal(new[] { "1030\topen", "1030\tclose" }, LogLines());
    }

    [Fact]
    public void FailedOpenLeavesLogClosedAndIsRetried()
    {
        // The log path is a file that was never created, so a path below it cannot be opened.
        Environment.SetEnvironmentVariable("ALOG_FILE", Path.Combine(m_strLogPath, "missing", "x.log"));
        var log = new NMEALogWrapper();
        // A failed open returns nonzero and leaves the log closed, so a later start can retry with
        // a good path.
        Assert.NotEqual(0, log.ALogStart());
        Assert.False(log.IsGLogOpened);
        Environment.SetEnvironmentVariable("ALOG_FILE", m_strLogPath);
        Assert.Equal(0, log.ALogStart());
        Assert.True(log.IsGLogOpened);
    }
}
