/*
 * Shows a small modal choice window and reports the user's pick through actionResult and
 * DialogResult once it closes. Replay, setting and movie-creation buttons set DialogResult to
 * true; the close button, Enter, Escape, a mouse press and losing activation all go through
 * ExitAction and set it to false with eExit. Each explicit handler raises DeactivateGuardFlag
 * before closing, so the deactivation handler cannot afterwards replace the chosen result with
 * eExit.
 */
using System;

namespace DalnoLor.View
{
    /// <summary>
    /// スライドショーウインドウのアクションウインドウクラス
    /// </summary>
    public partial class SlideshowActionWindow : System.Windows.Window
    {
        /// <summary>
        /// 選択された結果
        /// </summary>
        public enum eActionResult
        {
            eReplay,                ///< リプレイ
            eSetting,               ///< 設定
            eCreateMovie,           ///< ムービーファイル
            eExit                   ///< 終了
        }

        /// <summary>
        /// 規定値で非活性化するか
        /// </summary>
        private bool DeactivateGuardFlag = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SlideshowActionWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 選択できます
        /// </summary>
        public eActionResult actionResult
        {
            get;
            private set;
        }

        private void buttonReplay_Click(object sender, EventArgs e)
        {
            this.DeactivateGuardFlag = true;
            this.actionResult = eActionResult.eReplay;
            // WPF allows DialogResult to be set only on a window shown with ShowDialog, and
            // setting it also closes the window.
            this.DialogResult = true;
            this.Close();
        }

        private void buttonSetting_Click(object sender, EventArgs e)
        {
            this.DeactivateGuardFlag = true;
            this.actionResult = eActionResult.eSetting;
            this.DialogResult = true;
            this.Close();
        }

        private void buttonCreateMovie_Click(object sender, EventArgs e)
        {
            this.DeactivateGuardFlag = true;
            this.actionResult = eActionResult.eCreateMovie;
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Shared by every exit path; callers that are user actions set DeactivateGuardFlag first.
        /// </summary>
        private void ExitAction()
        {
            this.actionResult = eActionResult.eExit;
            this.DialogResult = false;
            this.Close();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.DeactivateGuardFlag = true;
            this.ExitAction();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Enter) || (e.Key == System.Windows.Input.Key.Escape))
            {
                this.DeactivateGuardFlag = true;
                this.ExitAction();
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DeactivateGuardFlag = true;
            this.ExitAction();
        }

        /// <summary>
        /// Does nothing once a handler has set the flag, so closing after a button click keeps the
        /// result already chosen.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.DeactivateGuardFlag != true)
            {
                this.ExitAction();
            }
        }
    }
}
