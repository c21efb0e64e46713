using System;
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    /// <summary>
    /// Combo cell that GridCtrl swaps in for a lazy combo cell when editing starts; the lazy
    /// properties reach its DataSource and Value.
    /// </summary>
    public class DataGridViewComboBoxReliableCell : DataGridViewComboBoxCell, ILazyComboBoxReliableCell
    {
        public override Type EditType => typeof(DataGridViewComboBoxReliableEditingControl);

        public object LazyDataSource { get => DataSource; set => DataSource = value; }

        public object LazyValue { get => Value; set => Value = value; }
    }
}
