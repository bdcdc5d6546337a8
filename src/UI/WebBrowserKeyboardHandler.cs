/*
 * Turns CefSharp key events into WinForms Keys values and lets an optional OnKeyDown subscriber
 * claim them before the page sees them.
 */
using System.Windows.Forms;

namespace VALSANO.UI
{
    public class WebBrowserKeyboardHandler : CefSharp.IKeyboardHandler
    {
        public WebBrowserKeyboardHandler()
        {

        }

        public event OnKeyDownHandler OnKeyDown = null;

        public bool OnKeyEvent(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.KeyType type, int windowsKeyCode, int nativeKeyCode, CefSharp.CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        public bool OnPreKeyEvent(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.KeyType type, int windowsKeyCode, int nativeKeyCode, CefSharp.CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            bool res = false;
            if (this.OnKeyDown != null)
            {
                // The Windows virtual-key code maps directly onto Keys, and modifier flags are
                // ORed in. Ctrl+S becomes Keys.S | Keys.Control, and pressing Ctrl alone gives
                // Keys.ControlKey | Keys.Control.
                Keys keys = (Keys)windowsKeyCode;
                if (modifiers.HasFlag(CefSharp.CefEventFlags.ControlDown))
                {
                    keys = keys | Keys.Control;
                }
                if (modifiers.HasFlag(CefSharp.CefEventFlags.AltDown))
                {
                    keys = keys | Keys.Alt;
                }
                if (modifiers.HasFlag(CefSharp.CefEventFlags.ShiftDown))
                {
                    keys = keys | Keys.Shift;
                }
                // Only raw key-down events reach the subscriber. A true result marks the event as
                // handled and flags it as a shortcut; OnKeyEvent itself handles nothing.
                if (type == CefSharp.KeyType.RawKeyDown)
                {
                    res = this.OnKeyDown(keys);
                    isKeyboardShortcut = res;
                }
            }
            return res;
        }

        public delegate bool OnKeyDownHandler(Keys keys);
    }
}
