/*
 * Shared types: a struct holding a cell's normal and selected back and fore colors, and two event
 * delegate signatures.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenteTia
{
    public struct CellColors
    {
        public Color backColor;
        public Color foreColor;
        public Color backSelColor;
        public Color foreSelColor;
    }

    public delegate void DataGridViewRowSelectionChangedHandler(object sender, int rowSelected);

    public delegate void ComboButtonBoxEventHandler(object sender, ComboButtonBoxEventArgs e);
}
