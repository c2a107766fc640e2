/*
 * Defines the callbacks a playback view model receives for media events and host resize, plus a
 * COM-typed delegate for the player control's play-state change.
 */
using System.Runtime.InteropServices;


namespace DalnoLor.View
{
    /// <summary>
    /// 動画再生を取り扱うViewModelのインタフェースクラス
    /// </summary>
    public interface IEventListenable
    {
        void OnMediaEvent(int eventCode, uint errorCode);
        void OnSizeChangedChildFormsHost(int newWidth, int newHeight);
    }
}
namespace WMPLib
{
    [TypeIdentifier("6bf52a50-394a-11d3-b153-00c04f79faa6", "WMPLib._WMPOCXEvents_PlayStateChangeEventHandler")]
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler([In] int NewState);
}
