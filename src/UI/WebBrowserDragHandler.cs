/*
 * Passes the file names of a drag entering the browser to an optional OnDragBegin subscriber,
 * whose answer decides whether the drag goes ahead.
 */
using CefSharp;
using System;
using System.Collections.Generic;

namespace VALSANO.UI
{
    public class WebBrowserDragHandler : IDragHandler
    {
        public WebBrowserDragHandler()
        {

        }

        public event OnDragEnterHandler OnDragBegin = null;

        public bool OnDragEnter(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, IDragData dragData, CefSharp.Enums.DragOperationsMask mask)
        {
            string[] files = new string[dragData.FileNames.Count];
            dragData.FileNames.CopyTo(files, 0);

            if (this.OnDragBegin != null)
            {
                // CefSharp treats true as cancelling the drag, so a subscriber that returns true
                // lets the drag proceed. With no subscriber, every drag is cancelled.
                return !this.OnDragBegin(files);
            }
            return true;
        }

        public void OnDraggableRegionsChanged(IWebBrowser browserControl, IBrowser browser, IList<DraggableRegion> regions)
        {
            Console.WriteLine("OnDraggableRegionsChanged");
        }

        public delegate bool OnDragEnterHandler(string[] files);
    }
}
