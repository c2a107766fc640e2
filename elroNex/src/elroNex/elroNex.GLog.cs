/*
 * Wraps Module1's global log calls for the product id in m_iProductId, guarded by m_bGLogOpened:
 * while that flag is false no Module1 call is made, closing returns 0 and the other two methods
 * return false. Closing clears the flag, so a second close returns 0 until the flag is set again.
 */
using System.Runtime.InteropServices;

namespace elroNex
{
    /// <summary>
    /// ALogライブラリ用のソース(グローバルログのクローズ、カウントアップ、値のセット)
    /// </summary>
    public abstract partial class elroNex
    {
        /// <summary>
        /// グローバルログファイルのクローズ
        /// </summary>
        /// <returns>ALog側の返し値</returns>
        public virtual int GLogClose()
        {
            int result = 0;
            if (m_bGLogOpened)
            {
                result = Module1.glog_app_close((uint)m_iProductId);
                m_bGLogOpened = false;
            }
            return result;
        }

        /// <summary>
        /// プロセス単位のカウンター情報機能(カウントアップ用のログ出力)
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="strKey">追加情報</param>
        /// <param name="count">カウント数</param>
        /// <returns>処理結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GLogCountUp(int key, string strKey, int count)
        {
            if (!m_bGLogOpened)
                return false;
            // A null strKey is passed on as an empty string, and only a zero return from Module1
            // counts as success.
            return Module1.glog_count_up((uint)m_iProductId, key, strKey ?? string.Empty, count) == 0;
        }

        /// <summary>
        /// プロセス単位のカウンター情報機能(セット用のログ出力)
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="num">数値</param>
        /// <returns>処理結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GLogSetValueInt(int key, int num)
        {
            if (!m_bGLogOpened)
                return false;
            return Module1.glog_set_value_int((uint)m_iProductId, key, num) == 0;
        }
    }
}
