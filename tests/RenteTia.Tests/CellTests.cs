using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenteTia.GridCells;
using RenteTia.Utility;
using Xunit;

namespace RenteTia.Tests
{
    public class CellTests
    {
        private static GridHost ColourAndAction()
        {
            return new GridHost(new[] { "Colour", "Action" }, new DataGridViewLazyComboBoxReliableCell(), new DataGridViewComboButtonBoxReliableCell());
        }

        [Fact]
        public void OptionListsAreSortedForLazyCellsAndGiveComboButtonCellsTheDataValues()
        {
            using (GridHost host = ColourAndAction())
            {
                host.Grid.Rows.Add();
                Assert.True(host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Red=1;Blue=2", ';', '=', false, true));
                Assert.True(host.Ctrl.InvokeSetComboCellOptionList("Action", 0, "Red=1;Blue=2", ';', '=', false, false));
                host.Pump();
                Assert.Equal(new[] { "Blue", "Red" }, GridHost.Displays(host.Grid[0, 0]));
                Assert.Equal(new List<string> { "1", "2" }, ((DataGridViewComboBoxCell)host.Grid[1, 0]).DataSource);
            }
        }

        [Fact]
        public void AnEntryWithoutAPairIsRefusedAndInsertEmptyClearsTheValue()
        {
            using (GridHost host = ColourAndAction())
            {
                host.Grid.Rows.Add();
                host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Red=1;Blue=2", ';', '=', false, true);
                host.Ctrl.LazySetCellValue("Colour", 0, "2");
                Assert.False(host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Red;Blue=2", ';', '=', false, true));
                host.Pump();
                Assert.Equal(new[] { "Blue", "Red" }, GridHost.Displays(host.Grid[0, 0]));
                Assert.Equal("2", host.Grid[0, 0].Value);

                host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Green=3", ';', '=', true, true);
                host.Pump();
                Assert.Equal(new[] { "Green" }, GridHost.Displays(host.Grid[0, 0]));
                Assert.Equal("", host.Grid[0, 0].Value);
            }
        }

        [Fact]
        public void ACachedOptionListIsGivenToAnotherRow()
        {
            using (GridHost host = ColourAndAction())
            {
                host.Grid.Rows.Add(2);
                host.Ctrl.ComboCellCacheEnabled = true;
                Assert.True(host.Ctrl.NotifyComboCellCacheOfFutureIntent("colours"));
                Assert.False(host.Ctrl.NotifyComboCellCacheOfFutureIntent("colours"));
                host.Ctrl.InvokeSetComboCellOptionList("Colour", 0, "Red=1;Blue=2", ';', '=', false, true, "colours");
                Assert.Equal(CellResult.CellValueSet, host.Ctrl.InvokeSetValueFromComboCellCache("Colour", 1, "colours", false));
                host.Pump();
                Assert.Equal(new[] { "Blue", "Red" }, GridHost.Displays(host.Grid[0, 1]));
            }
        }

        [Fact]
        public void TheCacheDropsLeastRecentlyUsedBrokenAndClearedKeys()
        {
            using (GridHost host = ColourAndAction())
            {
                host.Grid.Rows.Add();
                host.Ctrl.ComboCellCacheEnabled = true;
                foreach (string key in new[] { "a", "b", "c" })
                {
                    host.Ctrl.NotifyComboCellCacheOfFutureIntent(key);
                }
                host.Ctrl.NotifyComboCellCacheOfEmptyValue("a");
                Assert.Equal(CellResult.CellValueEmpty, host.Ctrl.InvokeSetValueFromComboCellCache("Colour", 0, "a", false));
                host.Ctrl.ComboCellCacheSize = 2;
                Assert.Equal(new[] { true, false, true }, new[] { "a", "b", "c" }.Select(host.Ctrl.ItemInComboCellCache));

                host.Ctrl.NotifyComboCellCacheOfBrokenIntent("c");
                Assert.False(host.Ctrl.ItemInComboCellCache("c"));
                host.Ctrl.SetCacheValuesNull();
                Assert.False(host.Ctrl.ItemInComboCellCache("a"));

                host.Ctrl.NotifyComboCellCacheOfFutureIntent("a");
                host.Ctrl.ComboCellCacheEnabled = false;
                Assert.Equal(CellResult.CellValueNotSet, host.Ctrl.InvokeSetValueFromComboCellCache("Colour", 0, "a", false));
                Assert.Equal(-1, host.Ctrl.ComboCellCacheSize);
            }
        }

        [Fact]
        public void ACheckBoxClickFlipsAnEditableCellOnly()
        {
            using (GridHost host = new GridHost(new[] { "Done" }, new DataGridViewCheckBoxReliableCell()))
            {
                host.Grid.Rows.Add(2);
                host.Grid[0, 1].ReadOnly = true;
                host.Grid.EditMode = DataGridViewEditMode.EditOnEnter;
                GridHost.Raise(host.Grid, "OnCellClick", new DataGridViewCellEventArgs(0, 0));
                GridHost.Raise(host.Grid, "OnCellClick", new DataGridViewCellEventArgs(0, 1));
                Assert.True(((DataGridViewCheckBoxReliableCell)host.Grid[0, 0]).Value);
                Assert.False(((DataGridViewCheckBoxReliableCell)host.Grid[0, 1]).Value);
                Assert.Equal(DataGridViewEditMode.EditProgrammatically, host.Grid.EditMode);
            }
        }

        [Fact]
        public void AClickOnTheButtonOfAListedValueRaisesComboButtonBoxEvent()
        {
            using (GridHost host = ColourAndAction())
            {
                host.Grid.Rows.Add(2);
                host.Ctrl.InvokeSetComboCellOptionList("Action", 0, "Open=Open;Close=Close", ';', '=', false, false);
                host.Ctrl.InvokeSetComboCellOptionList("Action", 1, "Open=Open;Close=Close", ';', '=', false, false);
                host.Pump();
                DataGridViewComboButtonBoxReliableCell listed = (DataGridViewComboButtonBoxReliableCell)host.Grid[1, 0];
                listed.ButtonShowStrings.Add("Open");
                listed.Value = "Open";
                host.Grid[1, 1].Value = "Close";
                host.Form.Refresh();
                host.Pump();
                Assert.True(listed.ShowButton);
                Assert.False(((DataGridViewComboButtonBoxReliableCell)host.Grid[1, 1]).ShowButton);

                List<ComboButtonBoxEventArgs> clicks = new List<ComboButtonBoxEventArgs>();
                host.Ctrl.ComboButtonBoxEvent += (sender, e) => clicks.Add(e);
                for (int row = 0; row < 2; row++)
                {
                    int x = host.Grid[1, row].Size.Width - 30;
                    GridHost.Raise(host.Grid, "OnCellMouseMove", new DataGridViewCellMouseEventArgs(1, row, x, 5, new MouseEventArgs(MouseButtons.None, 0, x, 5, 0)));
                    GridHost.Raise(host.Grid, "OnCellClick", new DataGridViewCellEventArgs(1, row));
                }
                host.Pump();
                Assert.Equal(new[] { "1 0 Open" }, clicks.Select(e => $"{e.colIndex} {e.rowIndex} {e.value}"));
            }
        }

        [Fact]
        public void ApplyReadOnlyColorsStylesReadOnlyCellsAndResetsEditableOnes()
        {
            using (GridHost host = ColourAndAction())
            {
                host.Grid.Rows.Add();
                host.Grid[0, 0].ReadOnly = true;
                host.Ctrl.ApplyReadOnlyColors("Colour", 0, false);
                host.Pump();
                DataGridViewCellStyle style = host.Grid[0, 0].Style;
                Assert.Equal(host.Ctrl.ReadOnlyCellBackgroundColor, style.BackColor);
                Assert.Equal(host.Ctrl.ReadOnlyCellTextColor, style.ForeColor);
                Assert.True(style.Font.Italic);

                host.Grid[0, 0].ReadOnly = false;
                host.Ctrl.ApplyReadOnlyColors("Colour", 0, false);
                host.Pump();
                Assert.Equal(Color.Empty, host.Grid[0, 0].Style.BackColor);
                Assert.Equal(Color.Empty, host.Grid[0, 0].Style.ForeColor);
            }
        }

        [Fact]
        public void DisplayValueEntriesSortByDisplayAndCompareOnlyWithEachOther()
        {
            List<DisplayValueEntry> entries = new List<DisplayValueEntry> { new DisplayValueEntry("b", "1"), new DisplayValueEntry("a", "2") };
            entries.Sort();
            Assert.Equal(new[] { "a", "b" }, entries.Select(dve => dve.Display));
            Assert.Equal(1, entries[0].CompareTo(null));
            Assert.Throws<ArgumentException>(() => entries[0].CompareTo("a"));
        }
    }
}
