/*
 * Forwards two window messages received by the hosted Win32 content to an IEventListenable owner:
 * a private media event message and WM_SIZE. Handled is never set here, so the base host still
 * processes every message, and with no owner set messages go straight to it.
 */
namespace DalnoLor.View
{
    using System;
    using System.Windows.Forms.Integration;


    public class EventHandlerFormsHost : WindowsFormsHost
    {
        public IEventListenable ParentListenableWnd { get; set; }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (ParentListenableWnd == null)
            {
                return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            }

            if (msg == 0x8001) //WM_APP+1:EVENTPARAM WparamEventInfo, LparamEventCode
            {
                ParentListenableWnd.OnMediaEvent((int)wParam, (uint)((int)lParam));
            }
            else if (msg == 0x05) //WM_SIZE:WPARAM fwSizeType, LPARAM(client width = LOWORD(LPARAM), client height = HIWORD(LPARAM))
            {
                // For example, lParam 0x01E00280 gives a width of 0x280 (640) and a height of
                // 0x1E0 (480).
                ParentListenableWnd.OnSizeChangedChildFormsHost((int)lParam & 0xFFFF, ((int)lParam) >> 16);
            }

            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }
    }
}
