/*
 * Keys for the global log: GLogKey members are numbered 0 to 6 in declared order, and
 * NmeDialogCount's only member is 100.
 */
namespace telviTo
{
    /// <summary>
    /// グローバルログのキー
    /// </summary>
    public enum GLogKey
    {
        CNT_PLAY4LOG_PLAY_BUTTON_ME,
        CNT_PAUSE_BUTTON_ME,
        CNT_STOP_BUTTON_ME,
        COUNT_SS_PLAY_1,
        COUNT_SS_PLAY_3,
        KeyMeTopPushExport,
        KeyMeExportSettings,
    }

    /// <summary>
    /// ダイアログ表示回数のキー
    /// </summary>
    public enum NmeDialogCount
    {
        DIALOG_RESTORE = 100,
    }
}
