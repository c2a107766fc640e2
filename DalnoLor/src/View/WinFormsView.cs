namespace DalnoLor.View
{
    //slideshowの状態通知に使う列挙子と構造体
    public enum eSlideshowCommand : int
    {
        /// <summary>
        /// The numeric order matters for code that passes these as an int eventCode through
        /// SlideshowEventDelegate; append new members at the end.
        /// </summary>
        eSetting,           // 設定変更
        ePlayStart,         // 再生開始
        ePlayStarted,       // 再生開始完了
        ePlayComplete,      // 再生完了
        ePlaySuspend,       // 再生一時停止
        ePlayResumt,        // 再生再開
        ePlayNext,          // 再生次へ
        ePlayPrev,          // 再生前へ
        eChangeState,       // 作成途中で再生状態の変更
        eVolumeChange,      // ボリュームが変化
        eTimerReset,        // タイマーリセット
        eComplete,          // 作成完了
        eCreateMovie,       // 動画作成中
        eEngineError,       // エンジンエラー発生
        eOutOfResource,     // リソース枯渇
        eExit,              // 終了
    };
    /// <summary>
    /// eventCode carries an eSlideshowCommand value cast to int.
    /// </summary>
    public delegate void SlideshowEventDelegate(object sender, int eventCode);

    //動画作成種別
    public enum eExportType : int
    {
        /// <summary>
        /// Explicit zero bases keep the stored or interop integer values stable.
        /// </summary>
        eExportConvert = 0,
        eExportConnect,
        eExportCreate,
    }

    //動画作成時の動作種別
    public enum eOperationType : int
    {
        eOperationSkip = 0,
        eOperationCopy,
    }
}
