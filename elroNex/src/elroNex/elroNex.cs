/*
 * Base for product-specific log wrappers. It holds a product ID and a flag for whether the global
 * log is open. It opens that log once through the native glog_app_open call and closes it on
 * Dispose. Derived classes supply ALogStart and choose the product ID through a constructor. The
 * open flag stops a second native open.
 */
using System;
using System.Runtime.InteropServices;

namespace elroNex
{
    /// <summary>
    /// ALogライブラリ用のソース
    /// </summary>
    public abstract partial class elroNex : IDisposable
    {
        /// <summary>プロダクトID</summary>
        protected int m_iProductId;
        /// <summary>グローバルログ用のファイルオープン状態</summary>
        protected bool m_bGLogOpened;
        /// <summary>
        /// ALog初期化用メソッド
        /// </summary>
        /// <returns></returns>
        public abstract int ALogStart();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="productId">プロダクトID</param>
        public elroNex(int productId)
        {
            m_iProductId = productId;
            // The global log starts closed, and only a successful GLogOpen sets this flag to true.
            m_bGLogOpened = false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public elroNex()
        {
            // Without an argument the product ID is 0, and that is the value GLogOpen will pass to
            // the native call.
            m_iProductId = 0;
            m_bGLogOpened = false;
        }

        /// <summary>
        /// Dispose用のメソッド
        /// </summary>
        private void ReleaseGLog()
        {
            GLogClose();
        }

        /// <summary>
        /// グローバルログファイルのオープン
        /// </summary>
        /// <returns>ALog側の返し値</returns>
        public virtual int GLogOpen()
        {
            int result = 0;
            // Once the log is open, later calls skip the native call and return 0, the same value
            // a successful open gives.
            if (!m_bGLogOpened)
            {
                result = Module1.glog_app_open((uint)m_iProductId);
                // Only a result of 0 counts as success; any other code leaves the flag false, so a
                // later call tries the native open again.
                m_bGLogOpened = (result == 0);
                return result;
            }
            return result;
        }

        /// <summary>
        /// プロダクトIDの取得
        /// </summary>
        public int ProductId
        {
            get { return m_iProductId; }
        }

        /// <summary>
        /// グローバルログの開閉状態を返すプロパティ
        /// </summary>
        public bool IsGLogOpened
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_bGLogOpened; }
        }

        #region IDisposableインターフェースの変則実装
        /// <summary>
        /// Dispose処理(派生クラス用)
        /// </summary>
        /// <param name="disposing">開発者の操作でDisposeメソッドが呼ばれていたらTrue、
        /// デストラクタから呼ばれていたらFalse</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Only the explicit Dispose path closes the global log; with disposing false this
                // method does nothing.
                GLogClose();
            }
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because Dispose(true) has already closed the global log.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
