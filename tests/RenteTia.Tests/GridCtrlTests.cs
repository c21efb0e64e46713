using System;
using System.Collections.Generic;
using System.Drawing;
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
                Assert.Equal(new[] { "Item 1", "item 2", "Item 10" }, GridHost.Displays(host.Grid["Colour", 0]));
                Assert.Equal(new[] { "a2b", "a2c" }, GridHost.Displays(host.Grid["Colour", 1]));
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

        private static string[] Column(GridHost host, int col)
        {
            return host.Grid.Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells[col].Value).ToArray();
        }

        [Fact]
        public void RowsAreNumberedFromOneAndRenumberedAfterARemoval()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add(3);
                host.Grid.Rows.RemoveAt(0);
                Assert.Equal(new object[] { "1", "2" }, host.Grid.Rows.Cast<DataGridViewRow>().Select(row => row.HeaderCell.Value));
            }
        }

        [Fact]
        public void ChangeSizeAbsoluteMakesRoomForTheCustomBarOnlyWhenRowsOverflow()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.ScrollBars = ScrollBars.Horizontal;
                host.Grid.Rows.Add(30);
                host.Ctrl.ChangeSizeAbsolute(500, 300);
                Assert.Equal(new Size(500, 300), host.Ctrl.Size);
                Assert.Equal(new Size(500, 300), host.Ctrl.thePanel.Size);
                Assert.Equal(480, host.Grid.Width);
                Assert.True(host.Ctrl.VScrollBar.Visible);
                Assert.Equal(485, host.Ctrl.VScrollBar.Left);

                while (host.Grid.RowCount > 2)
                {
                    host.Grid.Rows.RemoveAt(0);
                }
                host.Ctrl.ChangeSizeAbsolute(500, 300);
                Assert.False(host.Ctrl.VScrollBar.Visible);
                Assert.Equal(500, host.Grid.Width);
            }
        }

        [Fact]
        public void MinimumColumnWidthsFollowTheWidestValue()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add(2);
                host.Grid[0, 0].Value = "a rather long value";
                host.Grid[0, 1].Value = "x";
                host.Ctrl.EnforceMinimumColumnWidths = true;
                Font font = host.Grid.DefaultCellStyle.Font;
                int longWidth = TextRenderer.MeasureText("a rather long value", font).Width + 15;
                Assert.Equal(longWidth, host.Grid.Columns[0].MinimumWidth);
                Assert.Equal(longWidth + host.Grid.Columns[1].MinimumWidth, host.Ctrl.CalculateMinGridWidth());
                host.Grid.Columns[1].Visible = false;
                Assert.Equal(longWidth, host.Ctrl.CalculateMinGridWidth());

                host.Grid[0, 0].Value = "xx";
                Assert.Equal(TextRenderer.MeasureText("xx", font).Width + 15, host.Grid.Columns[0].MinimumWidth);
            }
        }

        [Fact]
        public void ClickingTheCustomBarScrollsTheGridWithinItsRange()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.ScrollBars = ScrollBars.Horizontal;
                host.Grid.Rows.Add(30);
                host.Pump();
                var bar = host.Ctrl.VScrollBar;
                GridHost.Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, bar.Height - 2, 0));
                Assert.True(host.Grid.FirstDisplayedScrollingRowIndex > 0);

                int maximum = host.Grid.Rows.GetRowsHeight(DataGridViewElementStates.Visible) - bar.Height;
                for (int i = 0; i < 20; i++)
                {
                    GridHost.Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, bar.Height - bar.Width - 2, 0));
                    Assert.InRange(bar.Value, 0, maximum);
                }
                Assert.True(host.Grid.FirstDisplayedScrollingRowIndex > 5);
            }
        }

        [Fact]
        public void AutoAddRowsKeepsOneEmptyRowUpToTheMaximum()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.EditMode = DataGridViewEditMode.EditOnEnter;
                host.Ctrl.AutoAddRowsMaximum = 2;
                host.Ctrl.AutoAddRows = true;
                host.Pump();
                Assert.Equal(1, host.Grid.RowCount);

                for (int row = 0; row < 2; row++)
                {
                    host.Grid.CurrentCell = host.Grid[0, row];
                    host.Grid.BeginEdit(false);
                    host.Grid.EditingControl.Text = "v";
                    host.Grid.EndEdit();
                }
                Assert.Equal(2, host.Grid.RowCount);

                host.Grid[0, 1].Value = null;
                host.Ctrl.AutoAddRowsMaximum = 1;
                host.Pump();
                Assert.Equal(1, host.Grid.RowCount);

                host.Grid.Rows.Add();
                host.Ctrl.AutoAddRows = false;
                host.Pump();
                Assert.Equal(1, host.Grid.RowCount);
            }
        }

        [Fact]
        public void LockoutKeepsEditsProgrammaticAndSetCurrentCellOpensEditing()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add(2);
                host.Ctrl.SetLockoutUser(true);
                host.Ctrl.GridEditMode = DataGridViewEditMode.EditOnKeystroke;
                Assert.Equal(DataGridViewEditMode.EditProgrammatically, host.Ctrl.GridEditMode);
                host.Grid.CurrentCell = host.Grid[0, 0];
                host.Ctrl.GridBeginEdit(true);
                Assert.False(host.Grid.IsCurrentCellInEditMode);

                host.Ctrl.SetLockoutUser(false);
                Assert.Equal(DataGridViewEditMode.EditOnEnter, host.Ctrl.GridEditMode);

                host.Ctrl.GridEditMode = DataGridViewEditMode.EditProgrammatically;
                host.Ctrl.SetCurrentCell("Name", 1);
                Assert.Equal(new Point(0, 1), host.Grid.CurrentCellAddress);
                Assert.Equal(DataGridViewEditMode.EditOnEnter, host.Ctrl.GridEditMode);
            }
        }

        [Fact]
        public void DeleteRemovesFullySelectedRowsAndClearsOtherSelectedCells()
        {
            using (GridHost host = new GridHost(new[] { "A", "B" }, new DataGridViewTextBoxReliableCell(), new DataGridViewTextBoxReliableCell()))
            {
                host.Grid.Rows.Add("a", "b");
                host.Grid.Rows.Add("c", "d");
                host.Grid.CurrentCell = host.Grid[1, 1];
                host.Grid.MultiSelect = true;
                host.Grid.ClearSelection();
                host.Grid[0, 0].Selected = true;
                host.Grid[1, 0].Selected = true;
                host.Grid[1, 1].Selected = true;
                Assert.True(host.Ctrl.PressKey(Keys.Delete));
                Assert.Equal(new[] { "c" }, Column(host, 0));
                Assert.Equal(new[] { "" }, Column(host, 1));
            }
        }

        [Fact]
        public void EnterStartsAnEditAndEscapeEndsIt()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add();
                host.Grid.CurrentCell = host.Grid[0, 0];
                Assert.True(host.Ctrl.PressKey(Keys.Return));
                Assert.True(host.Grid.IsCurrentCellInEditMode);
                host.Ctrl.PressKey(Keys.Escape);
                Assert.False(host.Grid.IsCurrentCellInEditMode);
                Assert.Equal(DataGridViewEditMode.EditProgrammatically, host.Ctrl.GridEditMode);
            }
        }

        [Fact]
        public void UpAndDownWrapBetweenTheFirstAndLastRows()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add(3);
                host.Grid.CurrentCell = host.Grid[0, 0];
                Assert.True(host.Ctrl.PressKey(Keys.Up));
                Assert.Equal(2, host.Grid.CurrentCellAddress.Y);
                Assert.True(host.Ctrl.PressKey(Keys.Down));
                Assert.Equal(0, host.Grid.CurrentCellAddress.Y);
            }
        }

        private static void RightClickRowHeader(GridHost host, int row)
        {
            GridHost.Raise(host.Ctrl, "MouseDownEvent", host.Grid, new DataGridViewCellMouseEventArgs(-1, row, 5, 5, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
        }

        [Fact]
        public void RowHeaderMenuNamesAndDeletesTheSelectedRows()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add("a");
                host.Grid.Rows.Add("b");
                host.Grid.Rows.Add("c");
                ContextMenuStrip menu = (ContextMenuStrip)typeof(GridCtrl).GetField("rowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(host.Ctrl);
                host.Grid.MultiSelect = true;
                host.Grid.ClearSelection();
                host.Grid[0, 0].Selected = true;
                RightClickRowHeader(host, 0);
                Assert.Equal("Delete Row", menu.Items[0].Text);
                menu.Close();

                host.Grid[1, 2].Selected = true;
                RightClickRowHeader(host, 0);
                Assert.Equal("Delete Rows", menu.Items[0].Text);
                GridHost.Raise(menu.Items[0], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                menu.Close();
                Assert.Equal(new[] { "b" }, Column(host, 0));

                host.Ctrl.SetContextMenuVisibility(false);
                host.Pump();
                RightClickRowHeader(host, 0);
                Assert.False(menu.Visible);
            }
        }

        [Fact]
        public void ContextCopyEndsTheTextWithANewLineInPlaceOfTrailingTabs()
        {
            using (GridHost host = new GridHost(new[] { "A", "B" }, new DataGridViewTextBoxReliableCell(), new DataGridViewTextBoxReliableCell()))
            {
                host.Grid.Rows.Add("abc", "");
                host.Grid.MultiSelect = true;
                host.Grid.ClearSelection();
                host.Grid[0, 0].Selected = true;
                host.Grid[1, 0].Selected = true;
                host.Ctrl.ContextCopy(null, null);
                Assert.Equal("abc\r\n", Clipboard.GetText());
            }
        }

        [Fact]
        public void LazySetCellValueSetsByNameOrIndexAndIgnoresUnknownCells()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add();
                host.Ctrl.LazySetCellValue("Colour", 0, "2");
                host.Ctrl.LazySetCellValue(0, 0, "text");
                host.Ctrl.LazySetCellValue("Missing", 0, "x");
                host.Ctrl.LazySetCellValue(0, 1, "x");
                host.Ctrl.LazySetCellValue(2, 0, "x");
                Assert.Equal("2", ((ILazyComboBoxReliableCell)host.Grid[1, 0]).LazyValue);
                Assert.Equal("text", host.Grid[0, 0].Value);
                Assert.Equal(1, host.Grid.RowCount);

                GridHost.Raise(host.Grid, "OnDataError", false, new DataGridViewDataErrorEventArgs(new FormatException(), 0, 0, DataGridViewDataErrorContexts.Display));
                Assert.Equal("", host.Grid[0, 0].Value);
            }
        }

        [Fact]
        public void InvokeAddRowAndInvokeDeleteRowChangeTheRows()
        {
            using (GridHost host = TextAndColour())
            {
                host.Ctrl.InvokeAddRow((DataGridViewRow)host.Grid.RowTemplate.Clone());
                host.Ctrl.InvokeAddRow((DataGridViewRow)host.Grid.RowTemplate.Clone());
                host.Pump();
                Assert.Equal(2, host.Grid.RowCount);
                host.Ctrl.InvokeDeleteRow(0, true);
                Assert.Equal(1, host.Grid.RowCount);
                host.Ctrl.InvokeDeleteRow(0, false);
                host.Ctrl.InvokeDeleteRow(5, false);
                host.Pump();
                Assert.Equal(0, host.Grid.RowCount);
            }
        }

        [Fact]
        public void RowSelectedChangedFiresOnlyWhenTheRowChanges()
        {
            using (GridHost host = TextAndColour())
            {
                host.Grid.Rows.Add(2);
                host.Grid.CurrentCell = host.Grid[0, 0];
                List<int> rows = new List<int>();
                host.Ctrl.RowSelectedChanged += (sender, row) => rows.Add(row);
                host.Grid.CurrentCell = host.Grid[1, 0];
                host.Grid.CurrentCell = host.Grid[0, 1];
                host.Grid.CurrentCell = host.Grid[1, 1];
                Assert.Equal(new[] { 1 }, rows);
            }
        }
    }
}
