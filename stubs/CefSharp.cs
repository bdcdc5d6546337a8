// Stand-in for CefSharp (CefSharp.Common and CefSharp.WinForms): NuGet serves no CefSharp here and its native
// Chromium does not run under Mono. Only the members this program calls. It renders no page and runs no script:
// the browser shows the address it was given and keeps each script that the program evaluates in its frame, in order.
using System.Collections.Generic;
using System.Windows.Forms;

namespace CefSharp
{
    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }

    [System.Flags]
    public enum CefEventFlags { None = 0, CapsLockOn = 1, ShiftDown = 2, ControlDown = 4, AltDown = 8 }

    public class DraggableRegion { }

    public interface IDragData { IList<string> FileNames { get; } }

    public interface IFrame { void EvaluateScriptAsync(string script); }

    public interface IBrowser
    {
        List<long> GetFrameIdentifiers();
        IFrame GetFrame(long identifier);
    }

    public interface IWebBrowser { }

    public interface IDragHandler
    {
        bool OnDragEnter(IWebBrowser browserControl, IBrowser browser, IDragData dragData, Enums.DragOperationsMask mask);
        void OnDraggableRegionsChanged(IWebBrowser browserControl, IBrowser browser, IList<DraggableRegion> regions);
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public class JavascriptObjectRepository
    {
        public readonly Dictionary<string, object> Objects = new Dictionary<string, object>();
        public void Register(string name, object objectToBind)
        {
            Objects[name] = objectToBind;
        }
    }
}

namespace CefSharp.Enums
{
    [System.Flags]
    public enum DragOperationsMask : uint { None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, Every = uint.MaxValue }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Label, IWebBrowser, IBrowser, IFrame
    {
        public IKeyboardHandler KeyboardHandler;
        public IDragHandler DragHandler;
        public readonly JavascriptObjectRepository JavascriptObjectRepository = new JavascriptObjectRepository();
        public readonly List<string> Scripts = new List<string>();

        public ChromiumWebBrowser(string address)
        {
            Text = address;
        }
        public IBrowser GetBrowser()
        {
            return this;
        }
        public List<long> GetFrameIdentifiers()
        {
            return new List<long> { 1 };
        }
        public IFrame GetFrame(long identifier)
        {
            return this;
        }
        public void EvaluateScriptAsync(string script)
        {
            lock (Scripts)
                Scripts.Add(script);
        }
    }
}
