/*
 * Text box cell that always uses DataGridViewTextBoxReliableEditingControl as its editor in place
 * of the stock one.
 */
using System;
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    public class DataGridViewTextBoxReliableCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get
            {
                return (typeof(DataGridViewTextBoxReliableEditingControl));
            }
        }
    }
}
