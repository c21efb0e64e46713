/*
 * Combo box editor for grid cells whose list is a List<DisplayValueEntry>. It owner-draws each
 * entry's Display text, and when the list closes on a real choice it writes that entry's DataValue
 * into the current cell's LazyValue and ends the edit. OnDrawItem stores the current cell in a
 * field that OnDropDownClosed writes to, so an item must be drawn before the list closes.
 * AutocompleteSafeCloseDropDown closes the list while OCM_COMMAND messages are dropped, then
 * restores the index and commits by hand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    public class DataGridViewComboBoxReliableEditingControl : DataGridViewComboBoxEditingControl
    {
        const int OCM_COMMAND = 0x2111;

        private DataGridViewComboBoxReliableCell Cell;

        private bool blockSelectionChange = false;

        public DataGridViewComboBoxReliableEditingControl()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque, true);
        }

        /// <summary>
        /// The index is kept across the close, and OnDropDownClosed is called directly because the
        /// messages that would normally lead to it are dropped while the flag is set.
        /// </summary>
        public void AutocompleteSafeCloseDropDown()
        {
            int curIndex = SelectedIndex;
            blockSelectionChange = true;
            DroppedDown = false;
            blockSelectionChange = false;

            SelectedIndex = curIndex;
            OnDropDownClosed(EventArgs.Empty);
        }

        protected override void WndProc(ref Message m)
        {
            if (!blockSelectionChange || m.Msg != OCM_COMMAND)
                base.WndProc(ref m);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (!e.State.HasFlag(DrawItemState.ComboBoxEdit))
            {
                Cell = EditingControlDataGridView.CurrentCell as DataGridViewComboBoxReliableCell;
                var color = e.State.HasFlag(DrawItemState.Focus) ? EditingControlDataGridView.DefaultCellStyle.SelectionBackColor : BackColor;
                using (SolidBrush itemBrush = new SolidBrush(color)) e.Graphics.FillRectangle(itemBrush, e.Bounds);
                string itemText;
                // Any failure, such as index -1 or a DataSource of another type, draws an empty
                // item instead of throwing.
                try { itemText = (DataSource as List<DisplayValueEntry>)[e.Index].Display; } catch { itemText = string.Empty; }
                var foreColor = e.State.HasFlag(DrawItemState.Focus) ? EditingControlDataGridView.DefaultCellStyle.SelectionForeColor : ForeColor;
                TextRenderer.DrawText(e.Graphics, itemText, Font, e.Bounds, foreColor, TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            // SelectedIndex is -1 when user clicks outside the dropdown, so we don't want to change value
            if (SelectedIndex < 0) { return; }
            Cell.LazyValue = (DataSource as List<DisplayValueEntry>)[SelectedIndex].DataValue;
            EditingControlDataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            EditingControlDataGridView.EndEdit();
            EditingControlDataGridView.InvalidateCell(Cell);
        }
    }
}
