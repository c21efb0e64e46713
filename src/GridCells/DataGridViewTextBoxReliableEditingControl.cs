/*
 * Text box editing control whose message handling passes every message straight to the base class.
 */
using System.Windows.Forms;

namespace RenteTia.GridCells
{
    public class DataGridViewTextBoxReliableEditingControl : DataGridViewTextBoxEditingControl
    {
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }
    }
}
