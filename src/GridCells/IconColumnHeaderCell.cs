/*
 * Column header cell that can show a centered icon in place of its text. The enum chooses between
 * no icon and a select-all icon that all instances share.
 */
using System.Drawing;
using System.Windows.Forms;
using RenteTia.Properties;

namespace RenteTia.GridCells
{
    public enum IconColumnHeaderCellImages
    {
        NO_IMAGE,
        SELECT_ALL
    }

    public class IconColumnHeaderCell : DataGridViewColumnHeaderCell
    {
        public Icon Image { get; set; }

        public IconColumnHeaderCell(IconColumnHeaderCellImages imageType)
            : base()
        {
            // Any value other than SELECT_ALL leaves Image null, so the header paints normally.
            if (imageType == IconColumnHeaderCellImages.SELECT_ALL)
            {
                Image = selectAllIcon;
            }
            else
            {
                Image = null;
            }
        }

        private Point CenterRectInRect(Rectangle outer, Rectangle inner)
        {
            return new Point(outer.Left + (outer.Width / 2) - (inner.Width / 2),
                outer.Y + (outer.Height / 2) - (inner.Height / 2));
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, 
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, 
            DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Only the header row, index -1, with an image is custom painted; everything else uses
            // the default header painting.
            if(rowIndex != -1 || Image == null)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                    errorText, cellStyle, advancedBorderStyle, paintParts);
            }
            else
            {
                Rectangle rect = new Rectangle(new Point(0, 0), new Size(16, 16));
                // Example: a header at (0,0) sized 100x24 places the 16x16 icon at (50-8, 12-8) =
                // (42,4).
                rect.Location = CenterRectInRect(cellBounds, rect);
                // The selection color is used only when this cell is selected along with at least
                // one other cell.
                Color backColor = ((Selected && DataGridView.GetCellCount(DataGridViewElementStates.Selected) > 1) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                using (SolidBrush backBrush = new SolidBrush(backColor)) graphics.FillRectangle(backBrush, cellBounds);
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                graphics.DrawIcon(Image, rect);
            }
        }

        protected static Icon selectAllIcon = Resources.select_all_icon;
    }
}
