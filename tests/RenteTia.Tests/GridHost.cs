using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RenteTia.GridCells;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenteTia.Tests
{
    /// <summary>
    /// GridCtrl with its protected key handling reachable from the tests.
    /// </summary>
    public class KeyGridCtrl : GridCtrl
    {
        public bool PressKey(Keys keyData)
        {
            Message msg = new Message();
            return ProcessCmdKey(ref msg, keyData);
        }
    }

    /// <summary>
    /// Does a host's part: a shown form holding a GridCtrl with one column for each cell given,
    /// named by the matching name, and Grid.RowTemplate holding one such cell per column.
    /// </summary>
    public sealed class GridHost : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly KeyGridCtrl Ctrl = new KeyGridCtrl();

        public GridHost(string[] names, params DataGridViewCell[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                Ctrl.Grid.Columns.Add(new DataGridViewColumn((DataGridViewCell)cells[i].Clone()) { Name = names[i], HeaderText = names[i] });
                Ctrl.Grid.RowTemplate.Cells.Add(cells[i]);
            }
            Form.Controls.Add(Ctrl);
            Form.Show();
            Pump();
        }

        public DataGridView Grid => Ctrl.Grid;

        public void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Calls a protected or private method of a control or item, as its own input handling
        /// does: an On... method, or the handler that GridCtrl wires to a grid event.
        /// </summary>
        public static void Raise(object target, string method, params object[] args)
        {
            Type[] argTypes = args.Select(arg => arg.GetType()).ToArray();
            for (Type type = target.GetType(); ; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, argTypes, null);
                if (info != null)
                {
                    info.Invoke(target, args);
                    return;
                }
            }
        }

        public static string[] Displays(DataGridViewCell cell)
        {
            return ((List<DisplayValueEntry>)((ILazyComboBoxReliableCell)cell).LazyDataSource).Select(dve => dve.Display).ToArray();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }
}
