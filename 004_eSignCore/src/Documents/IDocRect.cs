/*
 * Describes a rectangle on one document page, together with that page's size, and maps it to
 * device coordinates.
 */
using System.Drawing;

namespace eSign.Core.Documents
{
    public interface IDocRect
    {
        RealCordRect Rect {get;}
        int Page {get;}
        float PageWidth { get; }
        float PageHeight { get; }


        RectangleF GetDeviceCordinalRect();
    }
}
