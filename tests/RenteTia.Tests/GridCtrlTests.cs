using System.Windows.Forms;
using RenteTia.GridCells;
using Xunit;

namespace RenteTia.Tests
{
    public class GridCtrlTests
    {
        private static GridHost TextAndColour()
        {
            return new GridHost(new[] { "Name", "Colour" }, new DataGridViewTextBoxReliableCell(), new DataGridViewLazyComboBoxReliableCell());
        }

        [Fact]
        public void LazyComboCellShowsTheDisplayOfItsValue()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add();
                Assert.True(host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Red=1;Blue=2", ';', '=', false, true));
                host.Ctrl.LazySetCellValue("Colour", 0, "2");
                host.Pump();
                Assert.Equal("Blue", host.Grid["Colour", 0].FormattedValue);
            }
        }
    }
}
