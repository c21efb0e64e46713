/*
 * Owner-drawn checkbox cell that stores a plain bool and paints a checked or unchecked icon,
 * centered in the cell, in place of the stock glyph. A click flips the value and ends the edit at
 * once, so the grid gets the change without a checkbox editing session. Paint, OnClick and the
 * hidden Value property all work on the bool held in the base Value.
 */
using RenteTia.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    public class DataGridViewCheckBoxReliableCell : DataGridViewCheckBoxCell
    {
        private Rectangle CellBounds = new Rectangle();
        /// <summary>
        /// One 16x16 icon rectangle is reused; Paint only moves it, so the icon keeps its size
        /// whatever the cell size.
        /// </summary>
        public Rectangle rect = new Rectangle(new Point(0, 0), new Size(16, 16));

        public DataGridViewCheckBoxReliableCell() : base()
        {
            this.TrueValue = true;
            this.FalseValue = false;
            this.Value = false;
        }

        /// <summary>
        /// Hides the base Value: a read returns true only when the stored object equals TrueValue,
        /// and any other stored object reads as false.
        /// </summary>
        public new bool Value
        {
            get
            {
                return (base.Value.Equals(TrueValue));
            }

            set
            {
                base.Value = value;
            }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds,
            int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue,
            string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            CellBounds = cellBounds;
            rect.Location = CenterRectInRect(CellBounds, rect);
            // The selection color is used only when this cell is selected and more than one cell
            // is selected, so a lone selected cell paints with its normal back color.
            Color backColor = ((Selected && DataGridView.GetCellCount(DataGridViewElementStates.Selected) > 1) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
            using (SolidBrush backBrush = new SolidBrush(backColor)) graphics.FillRectangle(backBrush, cellBounds);
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            graphics.DrawIcon((Value ? CheckedIcon : UncheckedIcon), rect);
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
            if(!ReadOnly)
            {
                // Switching the grid to EditProgrammatically before EndEdit commits the flipped
                // value at once; the grid's EditMode stays EditProgrammatically afterwards.
                Value = !Value;
                DataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
                DataGridView.EndEdit();
            }
        }

        /// <summary>
        /// Integer halves give the top-left corner. Example: an outer rectangle at (10,20) sized
        /// 101x23 with a 16x16 inner one gives (10+50-8, 20+11-8) = (52,23).
        /// </summary>
        private Point CenterRectInRect(Rectangle outer, Rectangle inner)
        {
            return new Point(outer.Left + (outer.Width / 2) - (inner.Width / 2),
                outer.Y + (outer.Height / 2) - (inner.Height / 2));
        }

        private static Icon CheckedIcon = Resources.checkbox_enabled_checked;
        private static Icon UncheckedIcon = Resources.checkbox_enabled_unchecked;
    }
}
