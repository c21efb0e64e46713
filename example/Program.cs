using System;
using System.Drawing;
using System.Windows.Forms;
using RenteTia.GridCells;

namespace RenteTia.Example
{
    /// <summary>
    /// Does a host's part for GridCtrl: one column of each cell kind, rows with values and option
    /// lists, and the grid's events written to the console.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Form form = new Form { Text = "RenteTia example", ClientSize = new Size(640, 320) };
            GridCtrl grid = new GridCtrl();

            DataGridViewComboButtonBoxReliableCell actionCell = new DataGridViewComboButtonBoxReliableCell();
            actionCell.ButtonShowStrings.Add("Open");
            AddColumn(grid, "Name", new DataGridViewTextBoxReliableCell());
            AddColumn(grid, "Colour", new DataGridViewLazyComboBoxReliableCell());
            AddColumn(grid, "Done", new DataGridViewCheckBoxReliableCell()).HeaderCell = new IconColumnHeaderCell(IconColumnHeaderCellImages.SELECT_ALL);
            AddColumn(grid, "Action", actionCell);

            grid.Grid.ScrollBars = ScrollBars.Horizontal;
            grid.ComboCellCacheEnabled = true;
            grid.EnforceMinimumColumnWidths = true;
            grid.RowSelectedChanged += (sender, row) => Console.WriteLine($"Row {row} selected");
            grid.ComboButtonBoxEvent += (sender, e) => Console.WriteLine($"Button of column {e.colIndex}, row {e.rowIndex} clicked: {e.value}");
            form.Controls.Add(grid);

            // GridCtrl posts its work to the grid's window, so rows and lists wait for the handle.
            form.Shown += (sender, e) =>
            {
                grid.Grid.Rows.Add(20);
                for (int row = 0; row < 5; row++)
                {
                    grid.LazySetCellValue("Name", row, $"Item {row + 1}");
                }
                grid.InvokeSetComboCellOptionList("Colour", 0, "Red=1;Green=2;Blue=3", ';', '=', false, true, "colours");
                grid.LazySetCellValue("Colour", 0, "3");
                for (int row = 0; row < grid.Grid.RowCount; row++)
                {
                    if (row > 0)
                    {
                        grid.InvokeSetValueFromComboCellCache("Colour", row, "colours", false);
                    }
                    grid.InvokeSetComboCellOptionList("Action", row, "Open=Open;Close=Close", ';', '=', false, false);
                }
                grid.LazySetCellValue("Action", 0, "Open");
                grid.LazySetCellValue("Action", 1, "Close");
                grid.Grid["Name", 0].ReadOnly = true;
                grid.ApplyReadOnlyColors("Name", 0, false);
                grid.AutoAddRows = true;
                grid.ChangeSizeAbsolute(form.ClientSize.Width, form.ClientSize.Height);
            };

            Application.Run(form);
        }

        private static DataGridViewColumn AddColumn(GridCtrl grid, string name, DataGridViewCell cell)
        {
            DataGridViewColumn column = new DataGridViewColumn((DataGridViewCell)cell.Clone()) { Name = name, HeaderText = name };
            grid.Grid.Columns.Add(column);
            grid.Grid.RowTemplate.Cells.Add(cell);
            return column;
        }
    }
}
