using System.Collections.Generic;
using System.Linq;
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

        private static string[] Displays(DataGridViewCell cell)
        {
            return ((List<DisplayValueEntry>)((ILazyComboBoxReliableCell)cell).LazyDataSource).Select(dve => dve.Display).ToArray();
        }

        [Fact]
        public void LogicalSortOrdersNumbersByValue()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add();
                host.Grid.Rows.Add();
                host.Ctrl.SortMethod = GridCtrl.SortMethods.Logical;
                host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Item 10=a;item 2=b;Item 1=c", ';', '=', false, true);
                host.Ctrl.InvokeSetComboCellOptionList("Colour", 1, "a2c=1;a2b=2", ';', '=', false, true);
                host.Pump();
                Assert.Equal(new[] { "Item 1", "item 2", "Item 10" }, Displays(host.Grid["Colour", 0]));
                Assert.Equal(new[] { "a2b", "a2c" }, Displays(host.Grid["Colour", 1]));
            }
        }

        [Fact]
        public void CtrlVPastesTabSeparatedLinesFromTheCurrentCell()
        {
            using (GridHost host = new GridHost(new[] { "A", "B" }, new DataGridViewTextBoxReliableCell(), new DataGridViewTextBoxReliableCell()))
            {
                host.Grid.Rows.Add(2);
                host.Grid.CurrentCell = host.Grid[0, 0];
                Clipboard.SetText("x\ty\r\nz\tw");
                host.Ctrl.UseDefaultPasteHandler(false);
                host.Ctrl.PressKey(Keys.Control | Keys.V);
                Assert.Null(host.Grid[0, 0].Value);

                host.Ctrl.UseDefaultPasteHandler(true);
                Assert.True(host.Ctrl.PressKey(Keys.Control | Keys.V));
                Assert.Equal(new object[] { "x", "y", "z", "w" }, new[] { host.Grid[0, 0].Value, host.Grid[1, 0].Value, host.Grid[0, 1].Value, host.Grid[1, 1].Value });
            }
        }

        [Fact]
        public void PastedDisplayTextGivesALazyComboCellTheEntrysDataValue()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add();
                host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Red=1;Blue=2", ';', '=', false, true);
                host.Pump();
                host.Grid.CurrentCell = host.Grid["Colour", 0];
                Clipboard.SetText("Blue");
                host.Ctrl.PressKey(Keys.Control | Keys.V);
                Assert.Equal("2", host.Grid["Colour", 0].Value);
                Assert.Equal("Blue", host.Grid["Colour", 0].FormattedValue);
            }
        }

        [Fact]
        public void ChangeSizeKeepsTheCustomBarAtTheRightEdgeAndSizesThePanel()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.ScrollBars = ScrollBars.Horizontal;
                host.Grid.Rows.Add(30);
                host.Pump();
                host.Ctrl.ChangeSize(50, -100);
                Assert.Equal(host.Ctrl.Width - 15, host.Ctrl.VScrollBar.Left);
                Assert.Equal(host.Ctrl.Height, host.Ctrl.VScrollBar.Height);
                Assert.Equal(host.Ctrl.Size, host.Ctrl.thePanel.Size);
            }
        }
    }
}
