using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    /// <summary>
    /// Cheap cell that looks like a combo cell until the user edits it, when GridCtrl swaps it for
    /// a DataGridViewComboBoxReliableCell. It keeps its option list without binding it, holds a
    /// DataValue as its Value and shows the Display text of the entry with that DataValue.
    /// </summary>
    public class DataGridViewLazyComboBoxReliableCell : DataGridViewTextBoxCell, ILazyComboBoxReliableCell
    {
        public object LazyDataSource { get; set; }

        public object LazyValue { get => Value; set => Value = value; }

        /// <summary>
        /// Handed on to the combo cell at the swap; the default is the combo cell's own.
        /// </summary>
        public int MaxDropDownItems { get; set; } = 8;

        /// <summary>
        /// A value that is in no entry of the list shows as empty, as a combo cell would.
        /// </summary>
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            DisplayValueEntry entry = null;
            if (LazyDataSource is List<DisplayValueEntry> dveList)
            {
                entry = dveList.Find(dve => dve.DataValue == (value ?? string.Empty).ToString());
            }
            return entry == null ? string.Empty : entry.Display;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds,
            int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue,
            string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);
            // The arrow takes a square of the row's height at the right edge, the room that
            // ForceColumnWidths leaves for it.
            int side = cellBounds.Height - 2;
            ControlPaint.DrawComboButton(graphics, new Rectangle(cellBounds.Right - side - 2, cellBounds.Y + 1, side, side), ButtonState.Flat);
        }

        public override object Clone()
        {
            DataGridViewLazyComboBoxReliableCell cell = base.Clone() as DataGridViewLazyComboBoxReliableCell;
            cell.LazyDataSource = LazyDataSource;
            cell.MaxDropDownItems = MaxDropDownItems;
            return cell;
        }
    }
}
