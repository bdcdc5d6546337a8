// Stand-in for the COM interop assembly Microsoft.mshtml (Internet Explorer's document model), which Mono lacks:
// only the event object that JavaScript.OnMousewheel reads.
namespace mshtml
{
    public interface IHTMLEventObj
    {
        bool ctrlKey { get; }
        bool cancelBubble { get; set; }
        object returnValue { get; set; }
    }
}
