/*
 * Pairs shown text with a stored value and gives two orderings by the shown text: default
 * comparison and Windows natural sorting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RenteTia.GridCells
{
    public class DisplayValueEntry : IComparable
    {
        public DisplayValueEntry(string display, string value)
        {
            Display = display;
            DataValue = value;
            LineSeparatorAfter = false;
        }

        public string Display { get; set; }
        public string DataValue { get; set; }
        public bool LineSeparatorAfter { get; set; }

        /// <summary>
        /// Orders by Display using the string's own CompareTo; a null argument sorts first, and a
        /// non-entry argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            DisplayValueEntry other = obj as DisplayValueEntry;
            if (other != null)
            {
                return Display.CompareTo(other.Display);
            }
            else
            {
                throw new ArgumentException("Object is not a DisplayValueEntry");
            }
        }
    }

    public class DisplayValueEntryLogicalComparer : IComparer<DisplayValueEntry>
    {
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int StrCmpLogicalW(string s1, string s2);

        #region Implementation of IComparer<DisplayValueEntry>

        /// <summary>
        /// Uses Windows natural ordering, which compares digit runs by numeric value, so "Item2"
        /// sorts before "Item10". As an explicit interface member it is reached only through
        /// IComparer&lt;DisplayValueEntry&gt;, for example by List.Sort.
        /// </summary>
        int IComparer<DisplayValueEntry>.Compare(DisplayValueEntry value1, DisplayValueEntry value2)
        {
            return StrCmpLogicalW(value1.Display, value2.Display);
        }

        #endregion
    }
}
