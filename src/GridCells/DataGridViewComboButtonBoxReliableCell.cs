/*
 * Combo box cell that paints its own dropdown arrow at the right edge and, when its value is
 * listed in ButtonShowStrings, an ellipsis button just left of the arrow. Paint records the cell
 * bounds and both hit rectangles. OnMouseMove tests the mouse against these rectangles to set the
 * hover flags, which decide both the highlight and what a click does. Over the arrow, EditType
 * offers the editing control so the grid opens the dropdown; over a shown button, a click raises
 * ComboButtonBoxEvent instead. Paint must run before mouse events so that the rectangles hold this
 * cell's position.
 */
using RenteTia.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    public class DataGridViewComboButtonBoxReliableCell : DataGridViewComboBoxCell
    {
        public event ComboButtonBoxEventHandler ComboButtonBoxEvent;

        protected static Icon buttonIcon = Resources.ellipses;
        protected static Icon dropdnIcon = Resources.dropdown;
        protected static Icon dropdnIconBlack = Resources.dropdown_black;
        protected Rectangle iconRect = new Rectangle(new Point(0,0), new Size(8, 8));
        public Rectangle buttonRect = new Rectangle(new Point(0, 0), new Size(18, 22));
        public Rectangle dropdownRect = new Rectangle(new Point(0, 0), new Size(18, 22));
        protected bool overDropdown = false;
        protected bool overButton = false;
        protected Rectangle CellBounds;
        private List<string> buttonShowStrings = new List<string>();

        /// <summary>
        /// Returns null unless the mouse is over the arrow, so the grid has no editing control to
        /// open for clicks on the text or the button.
        /// </summary>
        public override Type EditType => overDropdown ? typeof(DataGridViewComboButtonBoxEditingControl) : null;

        public List<string> ButtonShowStrings { get => buttonShowStrings; set => buttonShowStrings = value; }

        /// <summary>
        /// A null Value is compared as an empty string. Example: with ButtonShowStrings {"Custom"},
        /// a Value of "Custom" shows the button.
        /// </summary>
        public bool ShowButton => ButtonShowStrings.Contains((Value ?? string.Empty).ToString());

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds,
            int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue,
            string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            CellBounds = cellBounds;
            // Both rectangles sit right-aligned one pixel inside the cell and are one pixel
            // shorter than it. Example: a cell at X=0 that is 120 wide and 22 high puts the arrow
            // at X=101 and the button at X=83, each 21 high.
            dropdownRect.Location = new Point(CellBounds.Right - dropdownRect.Width - 1, CellBounds.Y);
            dropdownRect.Height = CellBounds.Height - 1;
            buttonRect.Location = new Point(CellBounds.Right - dropdownRect.Width - buttonRect.Width - 1, CellBounds.Y);
            buttonRect.Height = CellBounds.Height - 1;
            var selected = Selected && DataGridView.GetCellCount(DataGridViewElementStates.Selected) > 1;
            Color textColor;
            if (selected) {
                textColor = cellStyle.SelectionForeColor;
                using (SolidBrush backBrush = new SolidBrush(cellStyle.SelectionBackColor)) graphics.FillRectangle(backBrush, CellBounds);
            } else {
                textColor = DataGridView.ForeColor;
                using (SolidBrush backBrush = new SolidBrush(cellStyle.BackColor)) graphics.FillRectangle(backBrush, cellBounds);
            }
            DrawDropDownIcon(graphics, cellStyle, selected);
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            if (ShowButton) {
                // The button is highlighted while hovered or selected, and it gets a black
                // separator line on its left only when not selected.
                var buttonColor = overButton | selected ? cellStyle.SelectionBackColor : cellStyle.BackColor;
                using (SolidBrush buttonBrush = new SolidBrush(buttonColor)) graphics.FillRectangle(buttonBrush, buttonRect);
                if(!selected)
                    graphics.DrawLine(Pens.Black, buttonRect.Location, new Point(buttonRect.X, buttonRect.Bottom));
                graphics.DrawIcon(buttonIcon, new Rectangle(CenterRectInRect(buttonRect, iconRect), iconRect.Size));
            }
            // Narrows the text area so text does not run under the arrow, nor under the button
            // while it shows. Example: a 120 px cell leaves 100 px, or 82 px with the button.
            CellBounds.Width -= (ShowButton ? buttonRect.Width : 0) + dropdownRect.Width + 2;
            TextRenderer.DrawText(graphics, formattedValue.ToString(), DataGridView.Font, CellBounds, textColor, TextFormatFlags.VerticalCenter);
        }

        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            // Mouse coordinates arrive relative to the cell, while Paint stored the rectangles in
            // grid coordinates. Example: a cell at (200,40) that is 120 wide, with the mouse at
            // e.X=105, gives X=305, which lies inside the arrow spanning 301 to 318.
            Point relativeMouse = CellBounds.Location;
            relativeMouse.X += e.X;
            relativeMouse.Y += e.Y;
            var origOverDropdown = overDropdown;
            var origOverButton = overButton;
            // The arrow is tested first, and the button area counts as hovered only while
            // ShowButton is true.
            if (dropdownRect.Contains(relativeMouse))
            {
                overDropdown = true;
                overButton = false;
            }
            else if (buttonRect.Contains(relativeMouse))
            {
                overDropdown = false;
                if(ShowButton)
                    overButton = true;
                else
                    overButton = false;
            }
            else
            {
                overDropdown = false;
                overButton = false;
            }
            // The cell is repainted only when a hover flag changes, not on every mouse move.
            if (origOverButton != overButton || origOverDropdown != overDropdown)
            {
                DataGridView.InvalidateCell(this);
            }
        }

        protected override void OnMouseLeave(int rowIndex)
        {
            base.OnMouseLeave(rowIndex);
            // The cell is repainted only if something was highlighted; then both flags are cleared
            // so no highlight remains.
            if(overButton || overDropdown)
                DataGridView.InvalidateCell(this);
            overButton = false;
            overDropdown = false;
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            // OnClick of button - do what we have to
            if (overButton && ShowButton)
            {
                // When nothing is subscribed, the GridCtrl singleton's handler is attached to this
                // cell and stays attached for later clicks. The event is raised with the grid as
                // sender, plus the column, row, value text and left button. A click outside both
                // areas does nothing, because base.OnClick runs only over the arrow.
                if (ComboButtonBoxEvent == null)
                    ComboButtonBoxEvent += GridCtrl.GetInstance().ComboButtonBoxButtonClicked;
                if (ComboButtonBoxEvent != null)
                    ComboButtonBoxEvent(DataGridView, new ComboButtonBoxEventArgs(e.ColumnIndex, e.RowIndex, Value.ToString(), MouseButtons.Left));
                // don't need to call base because no need to open combobox
            }
            // OnClick of dropdown - behave like a normal combobox
            else if (overDropdown)
            {
                base.OnClick(e);
            }
        }

        /// <summary>
        /// The hover flags are copied so the clone paints the same state. ButtonShowStrings is
        /// assigned by reference, so the clone and this cell share one list.
        /// </summary>
        public override object Clone()
        {
            object result = base.Clone();
            DataGridViewComboButtonBoxReliableCell comboCell = result as DataGridViewComboButtonBoxReliableCell;
            if (comboCell != null)
            {
                comboCell.overDropdown = overDropdown;
                comboCell.overButton = overButton;
                comboCell.ButtonShowStrings = ButtonShowStrings;
            }
            return result;
        }

        private Point CenterRectInRect(Rectangle first, Rectangle second)
        {
            return new Point(first.Left + (first.Width / 2) - (second.Width / 2),
                first.Y + (first.Height / 2) - (second.Height / 2));
        }

        protected void DrawDropDownIcon(Graphics graphics, DataGridViewCellStyle cellStyle, bool selected)
        {
            var ddColor = overDropdown | selected ? cellStyle.SelectionBackColor : cellStyle.BackColor;
            // ARGB values are compared, so a white built from numbers matches Color.White too; on
            // a white back the black arrow icon is used.
            var icon = cellStyle.BackColor.ToArgb() == Color.White.ToArgb() ? dropdnIconBlack : dropdnIcon;
            // throw this before the border is drawn. Otherwise, it might cover it up
            using (SolidBrush ddBrush = new SolidBrush(ddColor)) graphics.FillRectangle(ddBrush, dropdownRect);
            graphics.DrawIcon(icon, new Rectangle(CenterRectInRect(dropdownRect, iconRect), iconRect.Size));
            // A line in the grid color separates the arrow from the text or button to its left.
            using (Pen gridPen = new Pen(DataGridView.GridColor)) graphics.DrawLine(gridPen, dropdownRect.Location, new Point(dropdownRect.Left, dropdownRect.Bottom));
        }
    }
}
