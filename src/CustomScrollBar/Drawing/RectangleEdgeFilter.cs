/*
 * Bit values naming a rectangle's four corners, which combine with OR; All is the OR of all four.
 */
namespace RenteTia.CustomScrollBar.Drawing
{
    public enum RectangleEdgeFilter
    {
        None        = 0x00,
        TopLeft     = 0x01,
        TopRight    = 0x02,
        BottomLeft  = 0x04,
        BottomRight = 0x08,
        All         = 0x0F
    }
}
