/*
 * Runs a slideshow as a queue of commands, where every action is posted through PostMessage onto
 * this window's Dispatcher and later run by OnSlideshowEvent, which hands it to one Do* method.
 * Engine callbacks, the control bar's eMessage requests and the window's own handlers all enter
 * the same way. Loading initializes the view model with the engine callback and this window's
 * handle and posts eSetting. The settings dialog then posts ePlayStart or eExit, playback reacts
 * to start and complete events, and completion shows an action dialog that can replay, reopen
 * settings, hand off to movie creation or exit. Shared state is viewModel, the lazily created
 * previewWindow and the screen rectangle taken at construction, and every failure shows the error
 * box and posts eExit.
 */
using telviTo;
using moviecreatormodel;
using DalnoLor.MiscUtility;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Collections.Generic;
// Forms提供

namespace DalnoLor.View
{
  /// <summary>
  /// スライドショーのメインウィンドウ
  /// </summary>
  public partial class SlideshowMainWindow : System.Windows.Window
  {
    /// <summary>
    /// Four sequential int fields in the layout of the native rectangle that GetWindowRect fills.
    /// </summary>
    private struct RECT
    {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }

    // スライドショー用のインスタンスが格納された 
    public CNorbelioSlideshowWindowViewModel viewModel { get; private set; }
    /// <summary>
    /// Created on the first ePlayStart and reused on replay; DestoryChildWindow closes it and sets
    /// it to null, so the next play start creates a new one.
    /// </summary>
    private SlideshowWindow previewWindow;

    // スライドショーのRect指定に使用する
    public System.Drawing.Rectangle slideshowRect;
    // スライドショー画面のスクリーン
    private System.Windows.Forms.Screen slideshowScreen;

    public SlideshowMainWindow()
    {
      InitializeComponent();

      // The slideshow screen is the one under the mouse cursor at construction time; its Bounds
      // are in Windows Forms device pixels, which is why the placement helpers scale them by
      // CalcRatioForDpi.
      slideshowScreen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
      slideshowRect = slideshowScreen.Bounds;
    }

    /// <summary>
    /// ウインドウが読み込まれたら実行する
    /// </summary>
    private void SlideshowMainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // Placement is done here rather than in the constructor because CalcRatioForDpi needs this
      // window's HWND, which exists once the window is loaded.
      SetLocationToSlideshowScreenCenter(this);

      viewModel = new CNorbelioSlideshowWindowViewModel();
      // Initialize receives the engine callback and this window's HWND; the Handle property
      // returns zero if there is no HwndSource yet.
      if (viewModel.Initialize(App.GetAbsoluteModel(),
        new SlideshowEngineDelegate(OnEngineEvent),
        Handle))
      {
        // The settings dialog is opened through the dispatcher queue instead of directly, so the
        // Loaded handler returns before the modal dialog runs.
        PostMessage(this, (int) eSlideshowCommand.eSetting);
      }
      else
      {
        // 不明なエラーが発生した場合
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);


        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
    }

    /// <summary>
    /// ウインドウが閉じられたら実行する
    /// </summary>
    private void SlideshowMainWindow_Closed(object sender, EventArgs e)
    {
      // Runs on every close path, whether from DoExit, DoCreateMovie or the user closing the
      // window, and assumes Loaded has assigned viewModel.
      viewModel.Uninitialize();
    }

    /// <summary>
    /// Lets the settings dialog know it is being shown for the first time; it is cleared as soon as
    /// the first dialog is built, so reopening settings from the action dialog passes false.
    /// </summary>
    private bool _isFirstTime = true;

    [DllImport("user32.dll")]
    private static extern int GetWindowRect(IntPtr hwnd, ref RECT lpRect);
    /// <summary>
    /// 設定ダイアログを起動する
    /// </summary>
    private unsafe void DoSetting()
    {
      // プレビュー中なら止める
      viewModel?.Stop();
      // Reopening settings after a run leaves no preview window, so the next DoPlayStart creates
      // it again and calls PreparePreview on the new handle.
      DestoryChildWindow();

      // 設定ダイアログを作って開く。
      SlideshowSettingWindow dlg = new SlideshowSettingWindow(viewModel, _isFirstTime);
      _isFirstTime = false;

      // Stays true unless a saved position exists and that position still lands on some screen.
      bool defaultPos = true;



      // 前回に最後に起動していた場所を取得する
      int posX, posY;
      // GetSettingWindowPos writes through pointers, which is why the method is unsafe; the saved
      // point is the dialog's center, not its top-left corner.
      if (viewModel.GetSettingWindowPos(&posX, &posY))
      {
        // そのポジションにダイアログの中心が来るように場所を設定する
        double left = posX - (dlg.Width / 2);
        double top = posY - (dlg.Height / 2);
        dlg.Left = left;
        dlg.Top = top;



        // Only the two top corners are tested: a saved center of (500,400) with a 400x300 dialog
        // gives left 300, top 250 and right 700, and the position is kept if (300,250) or
        // (700,250) lies in any screen's working area.
        int left2 = (int)left;
        int right2 = (int)(left + dlg.Width);
        int top2 = (int)top;


        foreach (System.Windows.Forms.Screen scr in System.Windows.Forms.Screen.AllScreens)
        {
          if (scr.WorkingArea.Contains(left2, top2) || scr.WorkingArea.Contains(right2, top2))
          {
            defaultPos = false;
            break;
          }
        }
      }

      if (defaultPos)
      {
        // 画面外にダイアログがいって操作できなくなるのを防ぐために
        // ダイアログが初期位置におまかせしておく
        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }

      int eventCode = (int)eSlideshowCommand.eSetting;
      // OKが押されたら再生を開始する
      if (dlg.ShowDialog() == true)
      {
        eventCode = (int)eSlideshowCommand.ePlayStart;
      }
      else
      {
        eventCode = (int)eSlideshowCommand.eExit;
      }

      // ポジションを保存する
      posX = (int)(dlg.Left + (dlg.Width / 2));
      // The center is recomputed from where the dialog ended up, so a dialog the user moved is
      // remembered, on OK and on cancel alike.
      posY = (int)(dlg.Top + ( dlg.Height / 2));
      viewModel.SetSettingWindowPos(posX, posY);

      // OK saves the whole configuration, while cancel saves only the dialog position before
      // exiting.
      if (eventCode == (int)eSlideshowCommand.ePlayStart)
      {
        viewModel.SaveConfig();
      }
      else
      {
        viewModel.SaveSettingPos();
      }
      PostMessage(this, eventCode);
    }

    // 再生と停止のコマンドをプレビューウインドウに渡す
    private void DoChangeState()
    {
      // Reached through the engine's ePaintingUpdated event; does nothing before the preview
      // window exists.
      if (previewWindow != null)
      {
        previewWindow.UpdateState(true);
      }
    }
    
    private void DoPlayStart()
    {
      App.IfasNMEALogWrapper.GLogCountUp(GLogKey.COUNT_SS_PLAY_1, "", 1);

      bool result = true;
      // The timeline is rebuilt on every play start, including a replay chosen in the action
      // dialog.
      if (!viewModel.MakeTimeline())
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int)eSlideshowCommand.eExit);
        return;
      }

      // スライドショープレビューウインドウを作って表示する
      if (previewWindow == null)
      {
        // The preview window is created and bound to the engine through PreparePreview only once;
        // a replay reuses both, and result stays true so only Start is retried.
        previewWindow = new SlideshowWindow(this);
        previewWindow.Show();
        result = viewModel.PreparePreview(previewWindow.Handle);
      }

      if (result)
      {
        result = viewModel.Start(true);
      }
      // Either a failed PreparePreview or a failed Start ends the slideshow after the error box.
      if (!result)
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
    }

    private void DoPlayStarted()
    {
      if (previewWindow != null)
      {
        previewWindow.UpdateState(true);
      }
    }

    private void DoPlayComplete()
    {
      // 最後のタイムラインだったら。
      if (viewModel.IsLastTimeline())
      {
        // 連続再生で、最大再生時間が経過していなかったら、先頭のタイムラインに戻る
        if (viewModel.IsContinutiy() && !viewModel.IsElapsedMaxTime())
        {
          viewModel.TryToUpdateRunTimeTransition();

          if (!viewModel.MoveToTimeline(0, true))
          {
            CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
            PostMessage(this, (int) eSlideshowCommand.eExit);
          }
        }
        else
        {
          // 再生完了
          int eventCode = (int) eSlideshowCommand.eComplete;
          // With continuous play and the maximum time elapsed, the loop branch is skipped and
          // eExit is posted instead of eComplete, so the action dialog is never shown.
          if (viewModel.IsElapsedMaxTime())
          {
            // 最大再生時間が経過した場合は終了する
            eventCode = (int) eSlideshowCommand.eExit;
          }
          PostMessage(this, eventCode);
        }
      }
      else
      {
        if (previewWindow != null)
        {
          // The preview state is refreshed and queued dispatcher work is drained before moving to
          // the next timeline.
          previewWindow.UpdateState(true);
          DoEvents();
        }
        // 次のタイムラインへ移動する
        if (!viewModel.MoveToNextTimeline(true))
        {
          CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
          PostMessage(this, (int) eSlideshowCommand.eExit);
        }
      }

    }

    private void DoPlaySuspend()
    {
      if (!viewModel.Suspend())
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
    }

    private void DoPlayResume()
    {
      if (!viewModel.Resume())
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
    }

    private void DoPlayPrev()
    {
      // ここで、タイマーを止める
      // タイマーが動いていると、つぎのムービーに飛んで、再生開始の瞬間に止められたりする事があった。
      if (previewWindow != null)
      {
        // UpdateState(false) followed by DoEvents lets that state change take effect before Prev
        // is asked to move.
        previewWindow.UpdateState(false);
        DoEvents();
      }
      
      if (!viewModel.Prev())
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
    }

    private void DoPlayNext()
    {
      // ここで、タイマーを止める
      // タイマーが動いていると、つぎのムービーに飛んで、再生開始の瞬間に止められたりする事があった。
      if (previewWindow != null)
      {
        // Same sequence as DoPlayPrev: the preview state is updated to false and the queue drained
        // before Next moves on.
        previewWindow.UpdateState(false);
        DoEvents();
      }

      if (!viewModel.Next())
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
    }

    public void DoEvents()
    {
      // Pushes a nested dispatcher frame and queues ExitFrames at Background priority, so all work
      // queued at higher priority runs first and then the frame ends; commands posted by
      // PostMessage run at Normal priority, so one of them can run inside this call.
      DispatcherFrame frame = new DispatcherFrame();
      Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
      Dispatcher.PushFrame(frame);
    }

    // DoEvents用の処理
    public object ExitFrames(object f)
    {
      ((DispatcherFrame)f).Continue = false; 
      return null;
    }

    /// <summary>
    /// On success the preview is refreshed so it reflects the new volume state; on failure the
    /// slideshow exits.
    /// </summary>
    private void DoVolumeChanged()
    {
      if (!viewModel.VolumeChange())
      {
        CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
        PostMessage(this, (int) eSlideshowCommand.eExit);
      }
      else
      {
        if (previewWindow != null)
        {
          previewWindow.UpdateState(true);
        }
      }
    }

    /// <summary>
    /// The control bar's eHasFocus request arrives here and restarts the preview window's timer.
    /// </summary>
    private void DoResetTimer()
    {
      if (previewWindow != null)
      {
        previewWindow.RestartTimer();
      }
    }

    private void DoCompleted()
    {
      // スライドショーを終了する
      if (previewWindow != null)
      {
        previewWindow.EndSlideshow();
      }

      // Cancelling the action dialog, or choosing eExit, leaves this as eExit.
      int eventCode = (int)eSlideshowCommand.eExit;
      SlideshowActionWindow dlgAction = new SlideshowActionWindow();

      // The action dialog is sized to cover the whole slideshow screen and set topmost.
      SetLocationToOverSlideshowScreen(dlgAction);

      if (dlgAction.ShowDialog() == true)
      {
        switch (dlgAction.actionResult)
        {
          case SlideshowActionWindow.eActionResult.eReplay:
            eventCode = (int) eSlideshowCommand.ePlayStart;
            break;
          case SlideshowActionWindow.eActionResult.eSetting:
            eventCode = (int) eSlideshowCommand.eSetting;
            break;
          case SlideshowActionWindow.eActionResult.eCreateMovie:
            eventCode = (int)eSlideshowCommand.eCreateMovie;
            break;
          case SlideshowActionWindow.eActionResult.eExit:
            break;
        }
      }
      PostMessage(this, eventCode);
    }

    private void DoCreateMovie()
    {
      App.IfasNMEALogWrapper.GLogCountUp(GLogKey.COUNT_SS_PLAY_3, "", 1);

      if (viewModel != null)
      {
        // 動画生成をお膳立てする
        CQuaroNex absModel = App.GetAbsoluteModel();
        if (absModel != null)
        {
          // The executing assembly's version string is passed along with an empty BGM list.
          Version ver = Assembly.GetExecutingAssembly().GetName().Version;

          List<CAudioItemData> bgmList = new List<CAudioItemData>();
          absModel.TryToCreateInitialRecord(ver.ToString(), bgmList, 1L);

          // The movie is removed from the configuration when the slideshow is not playing movies,
          // and the BGM path is copied only when BGM is on; style and time settings are always
          // copied.
          if (!viewModel.IsPlayMovie())
          {
            absModel.RemoveMovieFromConfigFile();
          }

          if (viewModel.IsPlayBGM())
          {
            absModel.SetBgmPathFromSlideShow(viewModel.GetBGMPath());
          }
          absModel.SetTransitionStyleFromSlideShow(viewModel.GetStyle());

          absModel.SetTimeSettingFromSlideShow(viewModel.GetTimeSetting());
        }
        viewModel.Uninitialize();
      }

      DestoryChildWindow();

      // OSが32bit版であればメッセージを表示する
      CNorbelioMiscUtil.TryToShow32bitWarningDialog(this, false);

      // 動画生成
      App.AppMainWindow = new MainWindow(true);
      App.AppMainWindow.Show();
      Close();
    }

    /// <summary>
    /// エンジンでエラーが発生した場合
    /// </summary>
    private void DoEngineError()
    {
      CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_EXPORT_SETTING_ERROR", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
      // Calls DoExit directly rather than posting eExit, so shutdown follows the message box at
      // once.
      DoExit();
    }

    /// <summary>
    /// リソースエラーが発生した場合
    /// </summary>
    private void DoOutOfResource()
    {
      CNorbelioMiscUtil.ShowMsgBox("IDS_ERROR_MESSAGE_OUT_OF_RESOURCE", "IDS_APPLICATION_NAME", MessageBoxButton.OK, MessageBoxImage.Error);
      DoExit();
    }

    /// <summary>
    /// スライドショーを終了
    /// </summary>
    private void DoExit()
    {
      if (viewModel != null)
      {
        // Frees the engine before closing; Closed then calls Uninitialize.
        viewModel.FreeEngine();
      }
      DestoryChildWindow();
      Close();
    }

    // スライドショー用のウインドウ(SlideshowWindow)を破棄
    private void DestoryChildWindow()
    {
      if (previewWindow != null)
      {
        previewWindow.Close();
        previewWindow = null;
      }
    }

    /// <summary>
    /// Translates engine events into posted commands without handling them, so the work always runs
    /// on this window's dispatcher thread; it returns true for every event, and unlisted events are
    /// ignored.
    /// </summary>
    private bool OnEngineEvent(int notifyCommand, int value)
    {
      switch ((eEngineEvent)notifyCommand)
      {
        case eEngineEvent.ePlayPictureStart:
          PostMessage(this, (int) eSlideshowCommand.ePlayStarted);
          break;
        case eEngineEvent.ePlayPictureComplete:
          PostMessage(this, (int) eSlideshowCommand.ePlayComplete);
          break;
        case eEngineEvent.eSetTimeLine:
          // eSetTimeLine always ends playback: a value of 4098 shows the out-of-resource message,
          // and any other value shows the generic error.
          if (value == 4098)
          {
            PostMessage(this, (int) eSlideshowCommand.eOutOfResource);
          }
          else
          {
            PostMessage(this, (int) eSlideshowCommand.eEngineError);
          }
          break;
        case eEngineEvent.ePaintingUpdated:
          PostMessage(this, (int) eSlideshowCommand.eChangeState);
          break;
      }
      return true;
    }

    #region スライドショーウインドウからのイベントを別スレッドから受け取るための関数
    private void OnSlideshowEvent(object sender, int eventCode)
    {
      // Every command funnels through here; codes not listed fall to default and are ignored.
      switch ((eSlideshowCommand)eventCode)
      {
        case eSlideshowCommand.eSetting:
          DoSetting();
          break;
        case eSlideshowCommand.eChangeState:
          DoChangeState();
          break;
        case eSlideshowCommand.ePlayStart:
          DoPlayStart();
          break;
        case eSlideshowCommand.ePlayStarted:
          DoPlayStarted();
          break;
        case eSlideshowCommand.ePlayComplete:
          DoPlayComplete();
          break;
        case eSlideshowCommand.ePlaySuspend:
          DoPlaySuspend();
          break;
        case eSlideshowCommand.ePlayResumt:
          DoPlayResume();
          break;
        case eSlideshowCommand.ePlayNext:
          DoPlayNext();
          break;
        case eSlideshowCommand.ePlayPrev:
          DoPlayPrev();
          break;
        case eSlideshowCommand.eVolumeChange:
          DoVolumeChanged();
          break;
        case eSlideshowCommand.eTimerReset:
          DoResetTimer();
          break;
        case eSlideshowCommand.eComplete:
          DoCompleted();
          break;
        case eSlideshowCommand.eCreateMovie:
          DoCreateMovie();
          break;
        case eSlideshowCommand.eEngineError:
          DoEngineError();
          break;
        case eSlideshowCommand.eOutOfResource:
          DoOutOfResource();
          break;
        case eSlideshowCommand.eExit:
          DoExit();
          break;
        default:
          break;
      }
    }

    public void PostMessage(object sender, int eventCode)
    {
      // BeginInvoke queues the command at Normal priority and returns immediately, so a handler
      // never runs inside its caller, commands run in posting order, and any thread can post.
      this.Dispatcher.BeginInvoke(new SlideshowEventDelegate(OnSlideshowEvent), new object[] { sender, eventCode });
    }

    /// <summary>
    /// 操作パネルからの要求
    /// </summary>
    public enum eMessage
    {
      eSetting,
      eCreateMovie,
      ePrev,
      eNext,
      ePlay,
      ePause,
      eMute,
      eExit,
      eHasFocus,
    }

    /// <summary>
    /// Posts the control bar's request as the slideshow command it stands for.
    /// </summary>
    public void PostMessage(object sender, eMessage message)
    {
      eSlideshowCommand command;
      switch (message)
      {
        case eMessage.eSetting:
          command = eSlideshowCommand.eSetting;
          break;
        case eMessage.eCreateMovie:
          command = eSlideshowCommand.eCreateMovie;
          break;
        case eMessage.ePrev:
          command = eSlideshowCommand.ePlayPrev;
          break;
        case eMessage.eNext:
          command = eSlideshowCommand.ePlayNext;
          break;
        case eMessage.ePlay:
          // Play maps to resume, so it continues a suspended show rather than rebuilding the
          // timeline.
          command = eSlideshowCommand.ePlayResumt;
          break;
        case eMessage.ePause:
          command = eSlideshowCommand.ePlaySuspend;
          break;
        case eMessage.eMute:
          command = eSlideshowCommand.eVolumeChange;
          break;
        case eMessage.eHasFocus:
          command = eSlideshowCommand.eTimerReset;
          break;
        default:
          // eExit and any value not listed both become eExit.
          command = eSlideshowCommand.eExit;
          break;
      }
      PostMessage(sender, (int)command);
    }
    #endregion // スライドショーウインドウからのイベントを別スレッドから受け取るための関数

    #region 専用の定義
    // スライドショー画面の中央にウインドウを配置する
    private void SetLocationToSlideshowScreenCenter(System.Windows.Window window)
    {


      // The ratio 96/DpiX turns device pixels into WPF units: at 144 DPI a 2880x1620 screen at
      // (0,0) becomes 1920x1080 with center (960,540), and a 400x300 window is placed at
      // (760,390).
      double fRatio = CalcRatioForDpi();

      System.Drawing.Rectangle rectWork = new System.Drawing.Rectangle();
      // ここは、WindowsFormの値に倍率をつけた値のを使っているので、正しいX値にしてあげる。
      rectWork.X = (int)(slideshowRect.X * fRatio);
      rectWork.Y = (int)(slideshowRect.Y * fRatio);

      // 上の値と別の方法でとれる値に、倍率をつけているので、倍率をつけてあげる。
      rectWork.Width = (int)(slideshowRect.Width * fRatio);
      rectWork.Height = (int)(slideshowRect.Height * fRatio);

      // center value
      double x = rectWork.X + (rectWork.Width / 2);
      double y = rectWork.Y + (rectWork.Height / 2);
      x -= window.Width / 2;
      y -= window.Height / 2;

      window.Left = x;
      window.Top = y;

    }
    private void SetLocationToOverSlideshowScreen(System.Windows.Window window)
    {
      double fRatio = CalcRatioForDpi();
      // Same scaling as the centering helper, but the window is stretched over the entire
      // slideshow screen and kept topmost.
      window.Left = slideshowRect.X * fRatio;
      window.Top = slideshowRect.Y * fRatio;
      window.Width = slideshowRect.Width * fRatio;
      window.Height = slideshowRect.Height * fRatio;
      window.Topmost = true;

    }
    /// <summary>
    /// DPIに応じた倍率を計算する
    /// </summary>
    private double CalcRatioForDpi()
    {
      WindowInteropHelper interopHelper = new WindowInteropHelper(this);

      // Graphicsで物理ピクセル数を取得できる
      using (System.Drawing.Graphics sysGraph = System.Drawing.Graphics.FromHwnd(interopHelper.Handle))
      {
        // DpiX of this window's HWND: 96 gives 1.0 and 120 gives 0.8.
        return 96.0 / sysGraph.DpiX;
      }
    }
    #endregion // 専用の定義

    /// <summary>
    /// ウインドウハンドルを取得する
    /// </summary>
    public IntPtr Handle
    {
      get
      {
        // Before the window has an HwndSource, such as before it is shown, this returns zero.
        HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
        if (source != null)
        {
          return source.Handle;
        }
        return new IntPtr(0);
      }
    }
  }
}
