/*
 * Combo box editor for the combo-button cell. It owner-draws the items of a List<string>
 * DataSource, and when the user commits a choice it copies the formatted text into the cell's
 * Value and ends the edit at once. The cell is taken from the grid's current cell while items are
 * drawn, and the commit handler then writes to it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace RenteTia.GridCells
{
    public class DataGridViewComboButtonBoxEditingControl : DataGridViewComboBoxEditingControl
    {
        private DataGridViewComboButtonBoxReliableCell Cell;

        public DataGridViewComboButtonBoxEditingControl()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque, true);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (!e.State.HasFlag(DrawItemState.ComboBoxEdit))
            {
                Cell = EditingControlDataGridView.CurrentCell as DataGridViewComboButtonBoxReliableCell;
                var color = e.State.HasFlag(DrawItemState.Focus) ? EditingControlDataGridView.DefaultCellStyle.SelectionBackColor : BackColor;
                using (SolidBrush itemBrush = new SolidBrush(color)) e.Graphics.FillRectangle(itemBrush, e.Bounds);
                string itemText;
                // Drawing falls back to empty text on any failure, such as index -1 or a
                // DataSource that is not a List<string>.
                try { itemText = (DataSource as List<string>)[e.Index]; } catch { itemText = string.Empty; }
                var foreColor = e.State.HasFlag(DrawItemState.Focus) ? EditingControlDataGridView.DefaultCellStyle.SelectionForeColor : ForeColor;
                TextRenderer.DrawText(e.Graphics, itemText, Font, e.Bounds, foreColor, TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            Cell.Value = EditingControlFormattedValue;
            EditingControlDataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            EditingControlDataGridView.EndEdit();
            EditingControlDataGridView.InvalidateCell(Cell);
        }
    }
}
