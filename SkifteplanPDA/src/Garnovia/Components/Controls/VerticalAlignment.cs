/*
 * Vertical placement choices for cell text; CalendarForm centres its cells with Middle.
 */
namespace Garnovia.Components.Controls
{
    public enum VerticalAlignment
    {
        Top, Middle, Bottom
    }
}
