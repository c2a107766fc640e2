/*
 * Binds the generic logging base to product ID 1030 and gives it typed entry points. ALogStart
 * opens the global log. The GLogCountUp overloads and GLogSetValueInt turn GLogKey or
 * NmeDialogCount values into the int keys the base methods take. A set of static constants names
 * the launch-source codes 0 to 4. Dispose closes the global log through the base class.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace telviTo
{
    /// <summary>
    /// NMEALog用のクラス
    /// </summary>
    public class NMEALogWrapper : elroNex.elroNex
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NMEALogWrapper()
            : base(1030)
        {

        }

        /// <summary>
        /// Dispose用のメソッド
        /// </summary>
        private void ReleaseResources() { }

        /// <summary>
        /// ALog初期化(グローバルログのオープン)
        /// </summary>
        /// <returns>ALog側の返し値</returns>
        public override int ALogStart()
        {
            // Opening is delegated to the base, so calling this twice makes one native open, and
            // the second call simply returns 0.
            return GLogOpen();
        }

        /// <summary>
        /// プロセス単位のカウンター情報機能(カウントアップ用のログ出力)
        /// </summary>
        /// <param name="glogKey">GLogKey</param>
        /// <param name="strKey">追加情報</param>
        /// <param name="count">カウント数</param>
        /// <returns>処理結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GLogCountUp(GLogKey glogKey, string strKey, int count)
        {
            // The enum is reduced to its numeric value; strKey carries extra detail alongside the
            // key, and count goes through unchanged.
            return base.GLogCountUp((int)glogKey, strKey, count);
        }

        /// <summary>
        /// プロセス単位のカウンター情報機能(1回のカウントアップ)
        /// </summary>
        /// <param name="glogKey">GLogKey</param>
        /// <returns>処理結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GLogCountUp(GLogKey glogKey)
        {
            // Shorthand for a single increment with no extra detail, passing an empty string and a
            // count of 1.
            return GLogCountUp(glogKey, "", 1);
        }

        /// <summary>
        /// ダイアログ表示回数のカウントアップ
        /// </summary>
        /// <param name="dialogKey">NmeDialogCount</param>
        /// <param name="strKey">追加情報</param>
        /// <param name="count">カウント数</param>
        /// <returns>処理結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GLogCountUp(NmeDialogCount dialogKey, string strKey, int count)
        {
            // Dialog counters go through the same base method as GLogKey counters, so only their
            // numeric values set them apart.
            return base.GLogCountUp((int)dialogKey, strKey, count);
        }

        /// <summary>
        /// プロセス単位のカウンター情報機能(セット用のログ出力)
        /// </summary>
        /// <param name="glogKey">GLogKey</param>
        /// <param name="num">数値</param>
        /// <returns>ALogから受け取った戻り値</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GLogSetValueInt(GLogKey glogKey, int num)
        {
            // Sets a value rather than adding to it, again passing the key as its int value.
            return base.GLogSetValueInt((int)glogKey, num);
        }

        /// <summary>
        /// 起動フラグの設定定数取得(このソフトに登録なし)
        /// </summary>
        public static int CreateSettingPC
        {
            // Launch-source constants give one fixed number per source named in the summaries: 0
            // here, then 1 to 4 for the properties below.
            get { return 0; }
        }

        /// <summary>
        /// 起動フラグの設定定数取得(Youtubeからの起動)
        /// </summary>
        public static int CreateSettingYoutube
        {
            get { return 1; }
        }

        /// <summary>
        /// 起動フラグの設定定数取得(webサービス起動)
        /// </summary>
        public static int CreateSettingWebService
        {
            get { return 2; }
        }

        /// <summary>
        /// 起動フラグの設定定数取得(詳細画面起動)
        /// </summary>
        public static int CreateSettingDetail
        {
            get { return 3; }
        }

        /// <summary>
        /// 起動フラグの設定定数取得(クイック起動)
        /// </summary>
        public static int CreateSettingQuick
        {
            get { return 4; }
        }

        /// <summary>
        /// Dispose処理(派生クラス用)
        /// </summary>
        /// <param name="disposing">開発者の操作でDisposeメソッドが呼ばれていたらTrue、
        /// デストラクタから呼ばれていたらFalse</param>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally block runs before the return completes. With disposing true,
                // base.Dispose(true) closes the global log and the call after the if is skipped.
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }

            // Reached only when disposing is false; the base then does nothing, so the global log
            // is left as it is.
            base.Dispose(false);
        }
    }
}
