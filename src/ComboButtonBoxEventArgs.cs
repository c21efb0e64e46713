/*
 * Carries a column index, a row index, a string value and the mouse buttons as event data, all set
 * by the constructor.
 */
using System;
using System.Windows.Forms;

namespace RenteTia
{
    public class ComboButtonBoxEventArgs : EventArgs {
        public ComboButtonBoxEventArgs(int colIndex, int rowIndex,string value, MouseButtons mouseButtons) {
            this.colIndex=colIndex;
            this.rowIndex=rowIndex;
            this.value=value;
            this.mouseButtons=mouseButtons;
        }

        /// <summary>
        /// The protected setters mean that only this class or a subclass can change these values
        /// after construction.
        /// </summary>
        public int colIndex { get; protected set; }
        public int rowIndex { get; protected set; }
        public string value { get; protected set; }
        public MouseButtons mouseButtons { get; protected set; }
    }
}
