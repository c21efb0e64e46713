/*
 * Wraps a DataGridView in a user control that adds a custom vertical scrollbar, wrap-around
 * keyboard navigation, right-click menus, clipboard paste, an automatic trailing row, and combo
 * cells whose option lists load lazily and can be shared through a keyed cache. Editing runs
 * through GridEditMode. The grid starts in EditProgrammatically. A left click, Tab, Enter or F2
 * switches it to EditOnEnter, while Escape, header clicks and modifier clicks switch it back, and
 * SetLockoutUser blocks the user edit modes. The Invoke* methods post most of their grid changes
 * through BeginInvoke so they run on the grid's thread, or run them synchronously when asked. Row
 * additions and removals renumber row headers, reapply read-only styling and re-decide whether the
 * scrollbar shows, and ForceColumnWidths keeps column minimum widths in step with cell text while
 * EnforceMinimumColumnWidths is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using RenteTia.CustomScrollBar.ScrollBar;
using RenteTia.GridCells;
using System.Text;
using RenteTia.Utility;

namespace RenteTia
{
    public partial class GridCtrl : UserControl
    {
        /// <summary>
        /// SizeBuffer is the pixel padding added to every measured text width. ScrollbarSpace is
        /// taken off the grid width when the custom scrollbar is shown. VScrollBarWidth places that
        /// scrollbar back from the right edge of the width passed to ShowScrollbar.
        /// </summary>
        private const int SizeBuffer = 15, ScrollbarSpace = 20, VScrollBarWidth = 15;

        /// <summary>
        /// Windows message numbers. WndProc looks for WM_PARENTNOTIFY, which child windows send to
        /// their parent, and compares its WParam with the three button-down messages.
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x0201,
                  WM_RBUTTONDOWN = 0x0204,
                  WM_MBUTTONDOWN = 0x0207,
                  WM_PARENTNOTIFY = 0x0210;

        /// <summary>
        /// Selects how InvokeSetComboCellOptionList sorts an option list when asked to:
        /// Alphanumeric uses the default List.Sort ordering of DisplayValueEntry, and Logical uses
        /// DisplayValueEntryLogicalComparer.
        /// </summary>
        public enum SortMethods
        {
            Alphanumeric = 0,
            Logical = 1
        }

        /// <summary>
        /// Names of the DisplayValueEntry properties bound as DisplayMember and ValueMember on the
        /// combo cell created when a lazy cell wakes up. Renaming those properties needs these
        /// strings changed too.
        /// </summary>
        const string DisplayMemberValue = "Display";
        const string ValueMemberValue = "DataValue";

        public SortMethods SortMethod { get; set; }
        /// <summary>
        /// Keyed cache of parsed combo option lists. Null means caching is off.
        /// ComboCellCacheEnabled creates and drops it, and every cache method checks it first,
        /// except SetCacheValuesNull.
        /// </summary>
        private CacheService<string, FutureItem<List<DisplayValueEntry>>> comboCellCache;

        /// <summary>
        /// The cell menu serves data cells and the top left corner, and the row menu serves row
        /// headers. The constructor fills both from the default item lists that
        /// InitializeComponents builds.
        /// </summary>
        public ContextMenuStrip cellContextMenu = new ContextMenuStrip();
        ContextMenuStrip rowContextMenu = new ContextMenuStrip();
        ContextMenuStrip columnContextMenu = new ContextMenuStrip();

        /// <summary>
        /// ContextMenuProcessing later finds the Cut, Paste and Delete items by their text, so
        /// changing those labels in InitializeComponents stops the enabling and relabeling from
        /// working.
        /// </summary>
        List<ToolStripItem> defaultCellContextItems = new List<ToolStripItem>();
        List<ToolStripItem> defaultRowContextItems = new List<ToolStripItem>();
        List<ToolStripItem> defaultColumnContextItems = new List<ToolStripItem>();

        /// <summary>
        /// Colors applied by ApplyReadOnlyColors. The property setters below keep the selection
        /// colors equal to the normal ones.
        /// </summary>
        CellColors readOnlyCellColors = new CellColors();

        /// <summary>
        /// lockoutUserEdits blocks the user edit modes in GridEditMode and makes GridBeginEdit and
        /// ApplyChange do nothing. defaultPasteHandler gates both Ctrl+V and the Paste menu item.
        /// </summary>
        bool lockoutUserEdits = false, defaultPasteHandler = true;
        /// <summary>
        /// autoAddRows keeps an empty row at the bottom. A maximum of -1 means no limit.
        /// autoAddRowsMaxed stops CellEndEditEvent from adding rows until a row removal or a raised
        /// maximum clears it.
        /// </summary>
        bool autoAddRows = false;
        int autoAddRowsMaximum = -1;
        bool autoAddRowsMaxed = false;
        /// <summary>
        /// When set, column minimum widths follow cell text through ForceColumnWidths and
        /// CellValueChangedEvent.
        /// </summary>
        bool enforceMinColWidths = false;

        /// <summary>
        /// Set while a lazy combo cell swap has been posted but has not yet run, so
        /// CellBeginEditEvent does not start a second swap.
        /// </summary>
        bool lazyFlag = false;
        /// <summary>
        /// Row last reported through RowSelectedChanged. It starts at -1, so the first row that
        /// becomes current is always reported.
        /// </summary>
        int lastSelectedRow = -1;
        /// <summary>
        /// contextMenuVisible is cleared by SetContextMenuVisibility to suppress every right-click
        /// menu. selectRowWithRightClick backs SelectRowWithRightClick.
        /// </summary>
        bool contextMenuVisible = true;
        bool selectRowWithRightClick = false;
        /// <summary>
        /// Assigned by each newly constructed control, so GetInstance returns the most recently
        /// built one.
        /// </summary>
        static GridCtrl instance;

        public GridCtrl()
        {
            // InitializeComponents must run first. It creates Grid and the scrollbar and fills the
            // default item lists that the loops below copy into the menus.
            InitializeComponents();

            comboCellCache = null;
            SortMethod = SortMethods.Alphanumeric;

            // Set through the properties rather than the fields so the selection colors get the
            // same values.
            ReadOnlyCellBackgroundColor = Color.LightGray;
            ReadOnlyCellTextColor = Color.Gray;

            foreach (ToolStripItem item in defaultCellContextItems)
            {
                cellContextMenu.Items.Add(item);
            }
            foreach (ToolStripItem item in defaultRowContextItems)
            {
                rowContextMenu.Items.Add(item);
            }
            instance = this;
            // With no rows yet, UpdateScrollbar only invalidates the scrollbar.
            UpdateScrollbar();
        }

        /// <summary>
        /// Returns the last constructed control and builds one only if none exists yet.
        /// Constructing a control anywhere else replaces what this returns.
        /// </summary>
        public static GridCtrl GetInstance()
        {
            if (instance == null)
                instance = new GridCtrl();
            return instance;
        }

        /// <summary>
        /// Raised by SelectionChangedEvent with the grid as sender and the new row index, once for
        /// each change of current row.
        /// </summary>
        public event DataGridViewRowSelectionChangedHandler RowSelectedChanged;
        
        #region Public Properties
        /// <summary>
        /// Turning this on adds a trailing row if the grid is empty or its last visible row has
        /// content. If the row count has already reached a non-negative maximum, only the maxed
        /// flag is set instead. Turning it off removes the last row only if every cell in it is
        /// empty. Both row changes are posted, so Rows.Count is still unchanged when the setter
        /// returns.
        /// </summary>
        public bool AutoAddRows
        {
            get { return autoAddRows; }
            set
            {
                autoAddRows = value;

                if (value)
                {
                    if (AutoAddRowsMaximum < 0 || Grid.Rows.Count < AutoAddRowsMaximum)
                    {
                        AddNewRowIfLastNotEmpty();
                    }
                    else
                    {
                        autoAddRowsMaxed = true;
                    }
                }
                else
                {
                    RemoveLastRowIfEmpty();
                }
            }
        }

        /// <summary>
        /// Only matters while AutoAddRows is on, and a negative value means no limit. Each
        /// transition adds or removes at most one trailing row. For example, going from -1 to 5
        /// with 7 rows removes the last row if it is empty and marks the grid maxed. Going from 5
        /// to 8 with 5 rows adds a row if the last one has content and clears the flag.
        /// </summary>
        public int AutoAddRowsMaximum
        {
            get { return autoAddRowsMaximum; }
            set
            {
                int oldMaximum = autoAddRowsMaximum;
                autoAddRowsMaximum = value;

                if (AutoAddRows)
                {
                    if (oldMaximum < 0 && value >= 0)
                    {
                        if (Grid.Rows.Count > value)
                        {
                            RemoveLastRowIfEmpty();
                            autoAddRowsMaxed = true;
                        }
                    }
                    else if (oldMaximum >= 0 && value < 0)
                    {
                        // The limit is lifted, and the flag is cleared even when no row ends up
                        // being added.
                        AddNewRowIfLastNotEmpty();
                        autoAddRowsMaxed = false;
                    }
                    else if (oldMaximum >= 0 && value < oldMaximum)
                    {
                        if (Grid.Rows.Count > value)
                        {
                            RemoveLastRowIfEmpty();
                            autoAddRowsMaxed = true;
                        }
                    }
                    else if (oldMaximum >= 0 && value > oldMaximum)
                    {
                        if (Grid.Rows.Count < value)
                        {
                            AddNewRowIfLastNotEmpty();
                            autoAddRowsMaxed = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabling while already on keeps the existing cache. Disabling drops the cache with every
        /// entry, so enabling again starts empty.
        /// </summary>
        public bool ComboCellCacheEnabled
        {
            get { return comboCellCache != null; }
            set
            {
                if (value && comboCellCache == null)
                {
                    comboCellCache = new CacheService<string, FutureItem<List<DisplayValueEntry>>>();
                }
                else if (!value)
                {
                    comboCellCache = null;
                }
            }
        }

        /// <summary>
        /// Reads -1 while the cache is off, and a value set at that time is ignored, so enable the
        /// cache before sizing it. The value is handed straight to PreferredCacheCap.
        /// </summary>
        public int ComboCellCacheSize
        {
            get { return ComboCellCacheEnabled ? comboCellCache.PreferredCacheCap : -1; }
            set
            {
                if (ComboCellCacheEnabled)
                {
                    comboCellCache.PreferredCacheCap = value;
                }
            }
        }

        /// <summary>
        /// Backs both the normal and the selected background of read-only cells, so selecting one
        /// does not change its look. It only affects cells that ApplyReadOnlyColors styles
        /// afterwards, because styles are cloned onto cells.
        /// </summary>
        public Color ReadOnlyCellBackgroundColor
        {
            get { return readOnlyCellColors.backColor; }
            set
            {
                readOnlyCellColors.backColor = value;
                readOnlyCellColors.backSelColor = value;
            }
        }

        public Color ReadOnlyCellTextColor
        {
            get { return readOnlyCellColors.foreColor; }
            set
            {
                readOnlyCellColors.foreColor = value;
                readOnlyCellColors.foreSelColor = value;
            }
        }

        /// <summary>
        /// The four user edit modes are applied only while edits are not locked out; otherwise they
        /// are dropped without error. EditProgrammatically is always applied. Most mode changes in
        /// this class go through here so that the lockout is respected.
        /// </summary>
        public DataGridViewEditMode GridEditMode
        {
            get { return Grid.EditMode; }
            set
            {
                switch (value)
                {
                    case DataGridViewEditMode.EditOnEnter:
                    case DataGridViewEditMode.EditOnF2:
                    case DataGridViewEditMode.EditOnKeystroke:
                    case DataGridViewEditMode.EditOnKeystrokeOrF2:
                        if (!lockoutUserEdits)
                        {
                            Grid.EditMode = value;
                        }
                        break;

                    case DataGridViewEditMode.EditProgrammatically:
                        Grid.EditMode = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Turning this on sizes every visible column at once through ForceColumnWidths. Turning it
        /// off resets every column to the MinimumWidth of a new DataGridViewColumn rather than
        /// restoring earlier values.
        /// </summary>
        public bool EnforceMinimumColumnWidths
        {
            get { return enforceMinColWidths; }
            set
            {
                enforceMinColWidths = value;

                if (value)
                {
                    // Force a resize based on all existing values
                    ForceColumnWidths(EnforceMinimumColumnHeaderWidths);
                }
                else
                {
                    DataGridViewColumn dgvc = new DataGridViewColumn();

                    int minValue = dgvc.MinimumWidth;
                    foreach (DataGridViewColumn col in Grid.Columns)
                    {
                        col.MinimumWidth = minValue;
                    }
                }
            }
        }

        /// <summary>
        /// Read each time ForceColumnWidths runs; when true, header text counts toward a column's
        /// minimum width. Setting it alone does not resize any column.
        /// </summary>
        public bool EnforceMinimumColumnHeaderWidths { get; set; }
        #endregion


        #region Public Methods
        /// <summary>
        /// Does nothing under lockout. Application.DoEvents processes pending messages before
        /// returning, so posted BeginInvoke work may run before the caller continues.
        /// </summary>
        public void GridBeginEdit(bool selectAll)
        {
            if (!lockoutUserEdits)
            {
                Grid.BeginEdit(selectAll);
                // Prevent mouse and keyboard messages from being enqueued before dropdown boxes are triggered
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Forces EditProgrammatically directly on Grid, bypassing the GridEditMode property, and
        /// then commits the current edit.
        /// </summary>
        public void GridEndEdit()
        {
            Grid.EditMode = DataGridViewEditMode.EditProgrammatically;
            Grid.EndEdit();
            // Prevent mouse and keyboard messages from being enqueued before dropdown boxes are triggered
            Application.DoEvents();
        }

        /// <summary>
        /// Unlike the parameterless overload, this leaves the edit mode unchanged.
        /// </summary>
        public void GridEndEdit(DataGridViewDataErrorContexts errorContexts)
        {
            Grid.EndEdit(errorContexts);
            // Prevent mouse and keyboard messages from being enqueued before dropdown boxes are triggered
            Application.DoEvents();
        }

        /// <summary>
        /// Width and height are deltas from the grid's current size, not the control's. For
        /// example, a 360x230 grid given ChangeSize(40, 0) makes the control and panel 400x230, and
        /// the grid 380x230 if the scrollbar is needed. Passing zero for both does nothing. Column
        /// widths are re-enforced afterwards when enforcement is on.
        /// </summary>
        public void ChangeSize(int width, int height)
        {
            if (width != 0 || height != 0)
            {
                int widthGrid = Grid.Size.Width;
                int heightGrid = Grid.Size.Height;
                
                this.Size = new Size(widthGrid + width, heightGrid + height);
                thePanel.Size = this.Size;
                if (ShowScrollbar(widthGrid + width, heightGrid + height)) width -= ScrollbarSpace;

                Grid.Size = new Size(widthGrid + width, heightGrid + height);
                if (EnforceMinimumColumnWidths)
                {
                    ForceColumnWidths(EnforceMinimumColumnHeaderWidths);
                }
            }
        }

        /// <summary>
        /// Sets the control, panel and grid to an absolute size, narrowing only the grid by
        /// ScrollbarSpace when the scrollbar shows. Returns the sum of enforced minimum column
        /// widths. It returns 0 when enforcement is off, and also when either dimension is not
        /// positive, in which case nothing is resized.
        /// </summary>
        public int ChangeSizeAbsolute(int width, int height)
        {
            int totalColWidths = 0;
            if (width > 0 && height > 0)
            {
                this.Size = new Size(width, height);
                thePanel.Size = new Size(width, height);
                if (ShowScrollbar(width, height)) width -= ScrollbarSpace;
                Grid.Size = new Size(width, height);
                
                if (EnforceMinimumColumnWidths)
                {
                    totalColWidths = ForceColumnWidths(EnforceMinimumColumnHeaderWidths);
                }
            }

            return totalColWidths;
        }

        /// <summary>
        /// Returns the summed minimum widths of the visible columns, recomputing and applying them
        /// as a side effect. Returns 0 when enforcement is off.
        /// </summary>
        public int CalculateMinGridWidth()
        {
            int totalColWidths = 0;
            if (EnforceMinimumColumnWidths)
            {
                totalColWidths = ForceColumnWidths(EnforceMinimumColumnHeaderWidths);
            }

            return totalColWidths;
        }

        /// <summary>
        /// Out-of-range column numbers are ignored; otherwise the call is forwarded by column name.
        /// </summary>
        public void ApplyChange(int colNum, int rowNum)
        {
            if (Grid.Columns.Count > colNum && colNum >= 0)
            {
                ApplyChange(Grid.Columns[colNum].Name, rowNum);
            }
        }

        /// <summary>
        /// Acts only when the target cell is the current cell. A posted step clears CurrentCell and
        /// sets it again, so the grid leaves and re-enters the cell and picks up its new state. The
        /// bounds check inside runs after the post because rows or columns may be gone by then.
        /// Nothing happens under lockout or for a negative row.
        /// </summary>
        public void ApplyChange(string colKey, int rowNum)
        {
            if (!lockoutUserEdits)
            {
                if (rowNum >= 0)
                {
                    DataGridViewCell cell = Grid.Rows[rowNum].Cells[colKey];

                    Point currPoint = Grid.CurrentCellAddress;
                    // Simulated edit of current cell
                    if (currPoint.X == cell.ColumnIndex && currPoint.Y == cell.RowIndex)
                    {
                        Grid.BeginInvoke((MethodInvoker)(() =>
                        {
                            Grid.CurrentCell = null;
                            if (Grid.Rows.Count > currPoint.Y && Grid.Columns.Count > currPoint.X)
                            {
                                Grid.CurrentCell = Grid[currPoint.X, currPoint.Y];
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// The whole update is posted, and a row at or beyond the row count when it runs is
        /// skipped. The style is cloned and assigned back so only this cell changes. Read-only
        /// cells get the read-only colors and an italic form of their own font or the grid's
        /// default font. Other cells have their colors and font cleared so they inherit from column
        /// and grid styles again. With updateCell, ApplyChange then refreshes the cell if it is
        /// current.
        /// </summary>
        public void ApplyReadOnlyColors(string colKey, int rowNum, bool updateCell)
        {
            Grid.BeginInvoke((MethodInvoker)(() => {
                if (!(rowNum < Grid.Rows.Count)) return;
                DataGridViewCell cell = Grid.Rows[rowNum].Cells[colKey];

                DataGridViewCellStyle style = cell.Style.Clone();
                if (cell.ReadOnly == true)
                {
                    style.BackColor = readOnlyCellColors.backColor;
                    style.ForeColor = readOnlyCellColors.foreColor;
                    style.SelectionBackColor = readOnlyCellColors.backSelColor;
                    style.SelectionForeColor = readOnlyCellColors.foreSelColor;
                    Font tmpFont = style.Font == null ? Grid.DefaultCellStyle.Font : style.Font;
                    style.Font = tmpFont.Style == FontStyle.Italic ? tmpFont : new Font(tmpFont, FontStyle.Italic);
                }
                else
                {
                    style.BackColor = Color.Empty;
                    style.ForeColor = Color.Empty;
                    style.SelectionBackColor = Color.Empty;
                    style.SelectionForeColor = Color.Empty;
                    style.Font = null;
                }
                cell.Style = style;

                if (updateCell)
                {
                    ApplyChange(colKey, rowNum);
                }
            }));
        }

        /// <summary>
        /// The add is posted. Grid.Update repaints at once only when the new row is on screen.
        /// RowsAddedEvent runs as part of the add.
        /// </summary>
        public void InvokeAddRow(DataGridViewRow row)
        {
            Grid.BeginInvoke((MethodInvoker)(() => {
                Grid.Rows.Add(row);
                if (row.Displayed)
                {
                    Grid.Update();
                }
            }));
        }

        /// <summary>
        /// Synchronous removal happens on the caller's thread with no bounds check. The posted
        /// removal is skipped if the index is no longer below RowCount when it runs.
        /// </summary>
        public void InvokeDeleteRow(int rowIndex, bool synchronous)
        {
            if (synchronous)
            {
                Grid.Rows.RemoveAt(rowIndex);
            }
            else
            {
                Grid.BeginInvoke((MethodInvoker)(() => {
                    if (rowIndex < Grid.RowCount)
                    {
                        Grid.Rows.RemoveAt(rowIndex);
                    }
                }));
            }
        }

        /// <summary>
        /// Parses cellOptionString into display/value pairs and hands them to the cell, sorting and
        /// caching them if asked. Entries are split on delimiter and each entry on pairDelimiter.
        /// The first part, passed through EncodeUTF8, becomes Display, and the second becomes
        /// DataValue. For example, "Red=1;Blue=2" with ';' and '=' yields Red/1 and Blue/2. Returns
        /// false if any entry lacks pairDelimiter, and in that case touches neither the cache nor
        /// the cell.
        /// </summary>
        public bool InvokeSetComboCellOptionList(string colKey, int rowIndex, string cellOptionString, char delimiter, char pairDelimiter, bool insertEmpty, bool sort, string cacheKey = null, bool synchronous = false)
        {
            List<DisplayValueEntry> displayList = new List<DisplayValueEntry>();
            // Only the whole string is trimmed; spaces around individual entries remain part of
            // their display and value text.
            string[] displayValueEntries = cellOptionString.Trim().Split(delimiter);

            int optionCount = displayValueEntries.Length;

            bool noEntryErrors = false;

            if (optionCount > 0)
            {
                noEntryErrors = true;

                // A single entry with an empty display part, such as "=x", resets the cell to a
                // fresh clone of the column's template lazy cell and leaves the list empty. Split
                // always returns at least one element, so an empty option string also lands here
                // and fails for lack of a pair delimiter.
                if (optionCount == 1)
                {
                    string[] dvePair = displayValueEntries[0].Split(pairDelimiter);
                    if (dvePair.Length > 1)
                    {
                        if (string.IsNullOrEmpty(dvePair[0]))
                        {
                            int colIndex = Grid.Columns[colKey].Index;
                            if (Grid.RowTemplate.Cells[colIndex] is DataGridViewLazyComboBoxReliableCell cellTemplate)
                            {
                                DataGridViewCell cloneCell = cellTemplate.Clone() as DataGridViewLazyComboBoxReliableCell;
                                if (synchronous)
                                {
                                    Grid.Invoke((MethodInvoker)(() => {
                                        Grid.Rows[rowIndex].Cells[colKey] = cloneCell;
                                    }));
                                }
                                else
                                {
                                    Grid.BeginInvoke((MethodInvoker)(() => {
                                        Grid.Rows[rowIndex].Cells[colKey] = cloneCell;
                                    }));
                                }
                            }
                            
                        }
                        else
                        {
                            displayList.Add(new DisplayValueEntry(EncodeUTF8(dvePair[0]), dvePair[1]));
                        }
                        
                    }
                    else
                    {
                        noEntryErrors = false;
                    }
                }
                else
                {
                    for (int i = 0; i < optionCount; ++i)
                    {
                        string[] dvePair = displayValueEntries[i].Split(pairDelimiter);
                        if (dvePair.Length > 1 )
                        {
                            displayList.Add(new DisplayValueEntry(EncodeUTF8(dvePair[0]), dvePair[1]));
                        }
                        else
                        {
                            noEntryErrors = false;
                            break;
                        }
                    }
                }
            }

            if (noEntryErrors)
            {
                if (sort)
                {
                    if (this.SortMethod == SortMethods.Alphanumeric)
                        displayList.Sort();
                    else if (this.SortMethod == SortMethods.Logical)
                        displayList.Sort(new DisplayValueEntryLogicalComparer());
                }
                // The cache holds its own copy of displayList. An existing entry is filled only
                // while its FutureIsHere is false; otherwise its list stays as it is. A missing
                // key gets a new filled entry.
                if(!string.IsNullOrEmpty(cacheKey) && ComboCellCacheEnabled)
                {
                    FutureItem<List<DisplayValueEntry>> currentItem;
                    if((currentItem = comboCellCache.FetchFromCache(cacheKey)) != null )
                    {
                        if(!currentItem.FutureIsHere)
                        {
                            currentItem.Value = new List<DisplayValueEntry>(displayList);
                        }
                    }
                    else
                    {
                        currentItem = new FutureItem<List<DisplayValueEntry>>();
                        currentItem.Value = new List<DisplayValueEntry>(displayList);
                        comboCellCache.AddToCache(cacheKey, currentItem, true);
                    }
                }

                // With synchronous, the update runs through Invoke before the method returns. In
                // that case a cell of neither combo type, or an empty list, makes the result
                // false. When posted, that assignment happens after the return, so the result
                // stays as already computed. Either way, a row at or beyond RowCount is skipped.
                if (synchronous)
                {
                    Grid.Invoke((MethodInvoker)(() => {
                        if (rowIndex < Grid.RowCount)
                        {

                            // Lazy combo cells take the full entry list, and insertEmpty first
                            // sets their value to empty. Combo button box cells receive only the
                            // DataValue strings.
                            if (Grid.Rows[rowIndex].Cells[colKey] is ILazyComboBoxReliableCell comboCell && displayList.Count > 0)
                            {
                                if (insertEmpty)
                                {
                                    comboCell.LazyValue = string.Empty;
                                }
                                comboCell.LazyDataSource = displayList;
                            }
                            else if (Grid.Rows[rowIndex].Cells[colKey] is DataGridViewComboButtonBoxReliableCell comboButtonBoxCell && displayList.Count > 0)
                            {
                                List<string> dataValues = new List<string>();
                                foreach (DisplayValueEntry dve in displayList)
                                {
                                    dataValues.Add(dve.DataValue);
                                }
                                comboButtonBoxCell.DataSource = dataValues;
                            }
                            else
                            {
                                noEntryErrors = false;
                            }
                        }
                    }));
                }
                else
                {
                    Grid.BeginInvoke((MethodInvoker)(() => {
                        if (rowIndex < Grid.RowCount)
                        {
                            
                            if (Grid.Rows[rowIndex].Cells[colKey] is ILazyComboBoxReliableCell comboCell && displayList.Count > 0)
                            {
                                if (insertEmpty)
                                {
                                    comboCell.LazyValue = string.Empty;
                                }
                                comboCell.LazyDataSource = displayList;
                            }
                            else if (Grid.Rows[rowIndex].Cells[colKey] is DataGridViewComboButtonBoxReliableCell comboButtonBoxCell && displayList.Count > 0)
                            {
                                List<string> dataValues = new List<string>();
                                foreach (DisplayValueEntry dve in displayList)
                                {
                                    dataValues.Add(dve.DataValue);
                                }
                                comboButtonBoxCell.DataSource = dataValues;

                            }
                            else
                            {
                                noEntryErrors = false;
                            }
                        }
                    }));
                }
            }

            return noEntryErrors;
        }

        /// <summary>
        /// Returns false while the cache is off.
        /// </summary>
        public bool ItemInComboCellCache(string cacheKey)
        {
            return ComboCellCacheEnabled ? comboCellCache.ItemInCache(cacheKey) : false;
        }

        /// <summary>
        /// Registers cacheKey with an empty placeholder entry, which InvokeSetComboCellOptionList
        /// later fills under the same key. Returns whatever AddToCache reports, and false when
        /// caching is off.
        /// </summary>
        public bool NotifyComboCellCacheOfFutureIntent(string cacheKey)
        {
            bool newItemAdded = false;
            if (ComboCellCacheEnabled)
            {
                newItemAdded = comboCellCache.AddToCache(cacheKey, new FutureItem<List<DisplayValueEntry>>(), false);
            }

            return newItemAdded;
        }

        /// <summary>
        /// Leaves a pending entry's Value null, so InvokeSetValueFromComboCellCache reports
        /// CellValueEmpty for that key. Entries whose FutureIsHere is true are left alone.
        /// </summary>
        public void NotifyComboCellCacheOfEmptyValue(string cacheKey)
        {
            if (ComboCellCacheEnabled)
            {
                FutureItem<List<DisplayValueEntry>> cachedItem = comboCellCache.FetchFromCache(cacheKey);
                if (cachedItem != null)
                {
                    if (!cachedItem.FutureIsHere)
                    {
                        cachedItem.Value = null;
                    }
                }
            }
        }

        /// <summary>
        /// Clears a pending entry's value and then removes the key whenever it exists, so later
        /// lookups miss and the key can be registered again.
        /// </summary>
        public void NotifyComboCellCacheOfBrokenIntent(string cacheKey)
        {
            if (ComboCellCacheEnabled)
            {
                FutureItem<List<DisplayValueEntry>> cachedItem = comboCellCache.FetchFromCache(cacheKey);
                if (cachedItem != null)
                {
                    if (!cachedItem.FutureIsHere)
                    {
                        cachedItem.Value = null;
                    }
                    comboCellCache.RemoveFromCache(cacheKey);
                }
            }
        }

        /// <summary>
        /// Detaches CellValueChangedEvent from the grid, which stops column widths from following
        /// edits, and then removes every cache key. It reads the cache directly, so caching must be
        /// enabled. Nothing here attaches the handler again.
        /// </summary>
        public void SetCacheValuesNull()
        {
            Grid.CellValueChanged -= CellValueChangedEvent;
            List<string> cacheKeys = comboCellCache.GetKeys();
            foreach (string cacheKey in cacheKeys)
            {
                NotifyComboCellCacheOfBrokenIntent(cacheKey);
            }
        }

        /// <summary>
        /// Copies a cached list into a lazy combo cell on the calling thread; only the reset to an
        /// empty value is posted. Returns CellValueSet when a lazy combo cell was filled. Returns
        /// CellValueEmpty when the key exists but holds no list, which includes a placeholder that
        /// has not been filled yet. Otherwise returns CellValueNotSet, for example on a missing
        /// key, an out-of-range row or another cell type.
        /// </summary>
        public CellResult InvokeSetValueFromComboCellCache(string colKey, int rowIndex, string cacheKey, bool insertEmpty)
        {
            List<DisplayValueEntry> cachedList;
            CellResult cellResult = CellResult.CellValueNotSet;
            if (!string.IsNullOrEmpty(cacheKey) && ComboCellCacheEnabled)
            {
                FutureItem<List<DisplayValueEntry>> cachedItem = comboCellCache.FetchFromCache(cacheKey);
                if (cachedItem != null)
                {
                    if(cachedItem.Value != null)
                    {
                        cachedList = new List<DisplayValueEntry>(cachedItem.Value);
                        if (rowIndex < Grid.RowCount)
                        {
                            if (Grid.Rows[rowIndex].Cells[colKey] is ILazyComboBoxReliableCell comboCell)
                            {
                                comboCell.LazyDataSource = cachedList;
                                cellResult = CellResult.CellValueSet;
                                DebugAsyncLogger.WriteLine($"Populated row {rowIndex}, column '{colKey}' with cached item (key - '{cacheKey}')");
                                Grid.BeginInvoke((MethodInvoker)(() => {
                                    if (insertEmpty)
                                    {
                                        comboCell.LazyValue = string.Empty;
                                    }
                                }));
                            }
                        }
                    }
                    else
                    {
                        cellResult = CellResult.CellValueEmpty;
                    }
                }
            }

            return cellResult;
        }

        /// <summary>
        /// Encodes the string with Encoding.Default and decodes those bytes as UTF-8. Where the
        /// default encoding is UTF-8, the text comes back unchanged.
        /// </summary>
        public string EncodeUTF8(string defaultString )
        {
            return Encoding.UTF8.GetString(Encoding.Default.GetBytes(defaultString));
        }

        /// <summary>
        /// Moves the current cell, then asks for EditOnEnter through GridEditMode, which drops the
        /// request under lockout. An InvalidOperationException from the grid reaches the caller.
        /// </summary>
        public void SetCurrentCell(string colKey, int rowIndex)
        {
            try
            {
                Grid.CurrentCell = Grid.Rows[rowIndex].Cells[colKey];
                GridEditMode = DataGridViewEditMode.EditOnEnter;
            }
            catch (InvalidOperationException e) { throw e; }
        }

        /// <summary>
        /// The field is set before the mode change so that GridEditMode applies the matching rule.
        /// Locking forces EditProgrammatically, and unlocking switches to EditOnEnter at once.
        /// </summary>
        public void SetLockoutUser(bool isLockedOut)
        {
            lockoutUserEdits = isLockedOut;
            if (isLockedOut)
            {
                GridEditMode = DataGridViewEditMode.EditProgrammatically;
            }
            else
            {
                GridEditMode = DataGridViewEditMode.EditOnEnter;
            }
        }

        /// <summary>
        /// Read by ContextMenuProcessing on each right click; it does not affect a menu that is
        /// already open.
        /// </summary>
        public void SetContextMenuVisibility(bool canBeVisible)
        {
            contextMenuVisible = canBeVisible;
        }

        /// <summary>
        /// Controls both the Ctrl+V handling in ProcessCmdKey and the Paste context menu item.
        /// </summary>
        public void UseDefaultPasteHandler(bool useHandler)
        {
            defaultPasteHandler = useHandler;
        }

        public bool isDefaultPasteEnabled()
        {
            return defaultPasteHandler;
        }
        #endregion


        #region Injected Events
        /// <summary>
        /// A mouse button press in a child window arrives here as WM_PARENTNOTIFY and gives the
        /// grid keyboard focus before normal processing continues.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PARENTNOTIFY)
            {
                int lo = m.WParam.ToInt32();
                switch (lo)
                {
                    case WM_LBUTTONDOWN:
                    case WM_RBUTTONDOWN:
                    case WM_MBUTTONDOWN:
                        Grid.Focus();
                        break;
                }
            }
            base.WndProc(ref m);
        }
        #endregion
        #region Locally Defined Events
        /// <summary>
        /// When set, a right click on a row header makes that row's first cell current before the
        /// row menu opens.
        /// </summary>
        public bool SelectRowWithRightClick
        {
            get { return selectRowWithRightClick; }
            set { selectRowWithRightClick = value; }
        }

        /// <summary>
        /// Tab and the arrow keys are matched on KeyCode alone, so Shift+Tab and modified arrows
        /// reach their helpers. Enter, F2, Escape and Delete must arrive without modifiers. A
        /// helper returning true consumes the key; otherwise it goes on to base processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool returnVal = false;
            if ((keyData & Keys.KeyCode) == Keys.Tab)
            {
                returnVal = TabKeyProcessing(keyData);
            }
            else if ((keyData & Keys.KeyCode) == Keys.Up || (keyData & Keys.KeyCode) == Keys.Down)
            {
                returnVal = VerticalArrowKeyProcessing(keyData);
            }
            else if ((keyData & Keys.KeyCode) == Keys.Left || (keyData & Keys.KeyCode) == Keys.Right)
            {
                returnVal = HorizontalArrowKeyProcessing(keyData);
            }
            else if (keyData == Keys.Return || keyData == Keys.F2)
            {
                returnVal = EnterF2KeyProcessing(keyData);
            }
            else if (keyData == Keys.Escape)
            {
                returnVal = EscapeKeyProcessing(keyData);
            }
            else if (keyData == Keys.Delete)
            {
                returnVal = DeleteKeyProcessing(keyData);
            }
            else if (keyData == (Keys.Control | Keys.V) && !(Grid.EditingControl is TextBox) && isDefaultPasteEnabled())
            {
                // Grid-level paste runs only when no TextBox editor is active, which leaves text
                // editors their own Ctrl+V.
                Paste();
                returnVal = true;
            }

            return returnVal || base.ProcessCmdKey(ref msg, keyData);
        }

        public event ComboButtonBoxEventHandler ComboButtonBoxEvent;

        /// <summary>
        /// Posts ComboButtonBoxEvent to the grid's thread with the original sender and arguments,
        /// so subscribers run after the current message has been handled.
        /// </summary>
        public void ComboButtonBoxButtonClicked(object sender, ComboButtonBoxEventArgs e)
        {
            if (ComboButtonBoxEvent != null)
            {
                Grid.BeginInvoke(ComboButtonBoxEvent, new object[] { sender, e });
            }
        }

        /// <summary>
        /// Only left and right clicks are handled. With exactly Shift or exactly Control held,
        /// editing ends and nothing else happens. Otherwise a left click on a header ends editing,
        /// and a left click on a cell switches to EditOnEnter and begins an edit. A right click
        /// moves the current row if SelectRowWithRightClick allows it, then goes to
        /// ContextMenuProcessing.
        /// </summary>
        private void MouseDownEvent(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right || e.Button == MouseButtons.Left)
            {
                bool mouseLeftClick = e.Button == MouseButtons.Left;
                if ((ModifierKeys != Keys.Shift) && (ModifierKeys != Keys.Control))
                {
                    if (e.ColumnIndex == -1 || e.RowIndex == -1)
                    {
                        if (mouseLeftClick)
                        {
                            GridEditMode = DataGridViewEditMode.EditProgrammatically;
                            GridEndEdit();
                        }
                        else
                        {
                            if (e.RowIndex != -1 && SelectRowWithRightClick)
                            {
                                Grid.CurrentCell = Grid.Rows[e.RowIndex].Cells[0];
                            }
                        }
                    }
                    else
                    {
                        if (mouseLeftClick)
                        {
                            // An edit already running in EditOnEnter is left alone. Otherwise, if
                            // no cell is current yet, the clicked cell becomes current so that
                            // BeginEdit has a target.
                            if (GridEditMode != DataGridViewEditMode.EditOnEnter)
                            {
                                if (Grid.CurrentCell == null)
                                {
                                    Grid.CurrentCell = Grid[e.ColumnIndex, e.RowIndex];
                                }
                                GridEditMode = DataGridViewEditMode.EditOnEnter;
                                GridBeginEdit(true);
                            }
                        }
                    }

                    if (!mouseLeftClick)
                    {
                        ContextMenuProcessing(e.ColumnIndex, e.RowIndex, e.X, e.Y);
                    }
                }
                else
                {
                    GridEditMode = DataGridViewEditMode.EditProgrammatically;
                    GridEndEdit();
                }
            }
        }

        /// <summary>
        /// Any data error blanks the failing cell instead of letting the grid raise an exception or
        /// show its error dialog.
        /// </summary>
        private void DataErrorEvent(object sender, DataGridViewDataErrorEventArgs e)
        {
            LazySetCellValue(Grid[e.ColumnIndex, e.RowIndex], string.Empty);
            e.ThrowException = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Gives every editing control an empty ContextMenu so the editor's default menu does not
        /// appear. For the combo cell, it widens the dropdown to fit the widest non-blank Display
        /// text. For example, a longest entry measuring 120 pixels gives 135, and the dropdown is
        /// never made narrower than it already is. The combo editor then becomes a list-only,
        /// owner-drawn dropdown with suggestion autocomplete.
        /// </summary>
        private void EditControlShowEvent(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            e.Control.ContextMenu = new ContextMenu();
            if (Grid.CurrentCell is DataGridViewComboBoxReliableCell comboBoxCell)
            {
                Graphics cboxGraphics = Grid.CreateGraphics();

                Font fontToUse = comboBoxCell.Style != null && comboBoxCell.Style.Font != null ? comboBoxCell.Style.Font : Grid.DefaultCellStyle.Font;

                int maxEntryStringWidth = 0;
                if (comboBoxCell.LazyDataSource is List<DisplayValueEntry> dveList)
                {
                    foreach (DisplayValueEntry dve in dveList)
                    {
                        if (!string.IsNullOrWhiteSpace(dve.Display))
                        {
                            maxEntryStringWidth = Math.Max(maxEntryStringWidth, (int)cboxGraphics.MeasureString(dve.Display, fontToUse).Width + SizeBuffer);
                        }
                    }
                    comboBoxCell.DropDownWidth = Math.Max(comboBoxCell.DropDownWidth, maxEntryStringWidth);
                }
                cboxGraphics.Dispose();

                if (Grid.EditingControl is DataGridViewComboBoxReliableEditingControl comboBoxControl)
                {
                    comboBoxControl.DropDownStyle = ComboBoxStyle.DropDownList;
                    comboBoxControl.AutoCompleteSource = AutoCompleteSource.ListItems;
                    comboBoxControl.AutoCompleteMode = AutoCompleteMode.Suggest;
                    comboBoxControl.DrawMode = DrawMode.OwnerDrawFixed;
                    // Removing the handler before adding it keeps exactly one DrawItem
                    // subscription, because the grid reuses its editing control across cells.
                    comboBoxControl.DrawItem -= ComboBoxDrawItemEvent;
                    comboBoxControl.DrawItem += ComboBoxDrawItemEvent;
                    AddEventHandlerComboBoxDropdownClosed(comboBoxControl);
                }
            }
        }

        /// <summary>
        /// Captures the cell's value when the editor appears. On each dropdown close, it writes the
        /// chosen entry's DataValue if that differs from the captured value, then refocuses the
        /// grid. sendVal is updated after a write, so choosing the same entry again writes nothing.
        /// Each close also subscribes a one-shot CurrentCellChanged handler that detaches the close
        /// handler and itself, so a reused editor stops writing once the current cell moves.
        /// </summary>
        private void AddEventHandlerComboBoxDropdownClosed(DataGridViewComboBoxReliableEditingControl cbox)
        {
            if (cbox != null)
            {
                string sendVal = Grid.CurrentCell.Value  as string;
                if ( sendVal == null )
                {
                    sendVal = string.Empty;
                }
                EventHandler handler = null;
                handler = (objSender, args) =>
                {
                    if (Grid.CurrentCell.IsInEditMode && Grid.CurrentCell is DataGridViewComboBoxReliableCell)
                    {
                        DisplayValueEntry dve = (Grid.EditingControl as DataGridViewComboBoxReliableEditingControl).SelectedItem as DisplayValueEntry;
                        if (dve != null)
                        {
                            if (dve.DataValue != sendVal)
                            {
                                sendVal = dve.DataValue;
                                LazySetCellValue(Grid.CurrentCell, dve.DataValue);
                                Grid.Focus();
                            }
                        }
                    }

                    EventHandler destructHandler = null;
                    destructHandler = (destSender, destArgs) =>
                    {
                        cbox.DropDownClosed -= handler;
                        Grid.CurrentCellChanged -= destructHandler;
                    };
                    Grid.CurrentCellChanged += destructHandler;
                };
                cbox.DropDownClosed += handler;
            }
        }

        /// <summary>
        /// Draws each entry of a DisplayValueEntry list. Entries flagged LineSeparatorAfter get a
        /// dashed line along their bottom edge, but only while the list is open. While open, every
        /// entry's text is drawn. While closed, only an entry whose Display equals the current
        /// cell's formatted value is drawn. Indexes outside the list draw nothing.
        /// </summary>
        private void ComboBoxDrawItemEvent(object sender, DrawItemEventArgs e)
        {
            if (sender is ComboBox combo)
            {
                if (combo.DataSource is List<DisplayValueEntry> dveList)
                {
                    if (e.Index >= 0 && e.Index < dveList.Count)
                    {
                        DisplayValueEntry dve = dveList[e.Index];
                        e.DrawBackground();

                        if (combo.DroppedDown && dve.LineSeparatorAfter)
                        {
                            using (Pen linePen = new Pen(Color.Black, 1))
                            {
                                linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                                e.Graphics.DrawLine(linePen, new Point(e.Bounds.Left, e.Bounds.Bottom - 1), new Point(e.Bounds.Right, e.Bounds.Bottom - 1));
                            }
                        }
                        string itemText = "";
                        if ((Grid.CurrentCell.FormattedValue != null && Grid.CurrentCell.FormattedValue.ToString() == dve.Display) || combo.DroppedDown)
                        {
                            itemText = dve.Display;
                        }
                        TextRenderer.DrawText(e.Graphics, itemText, combo.Font, e.Bounds, combo.ForeColor, TextFormatFlags.Default);

                        e.DrawFocusRectangle();
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers row headers from the first new row to the end, since an insert shifts every
        /// later row, and posts read-only styling for every cell from there on. Resizing to the
        /// panel width then decides again whether the scrollbar is needed.
        /// </summary>
        private void RowsAddedEvent(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (int i = e.RowIndex; i < Grid.Rows.Count; i++)
            {
                Grid.Rows[i].HeaderCell.Value = (i + 1).ToString();
                for (int j = 0; j < Grid.Rows[i].Cells.Count; j++)
                {
                    ApplyReadOnlyColors(Grid.Columns[j].Name, i, false);
                }
            }

            ChangeSizeAbsolute(thePanel.Width, Grid.Height);
        }

        /// <summary>
        /// Row numbers are rewritten from the first removed index onward. With auto rows on, an
        /// emptied grid gets a row back. Below a positive maximum, a trailing row is restored
        /// instead, so an emptied grid gets only one.
        /// </summary>
        private void RowsRemovedEvent(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            for (int i = e.RowIndex; i < Grid.Rows.Count; i++)
            {
                Grid.Rows[i].HeaderCell.Value = (i + 1).ToString();
            }

            if (AutoAddRows)
            {
                if (Grid.Rows.Count == 0 && AutoAddRowsMaximum <= 0)
                {
                    AddNewRowIfLastNotEmpty();
                }
                if (Grid.Rows.Count < AutoAddRowsMaximum)
                {
                    AddNewRowIfLastNotEmpty();
                    autoAddRowsMaxed = false;
                }
            }

            // When no scrollbar is needed, the grid widens back to the panel width, reclaiming the
            // ScrollbarSpace it gave up earlier.
            if (!ShowScrollbar(Grid.Width, Grid.Height))
            {
                if (Grid.Size.Width < thePanel.Size.Width)
                    Grid.Size = new Size(thePanel.Width, Grid.Height);
            }
        }

        /// <summary>
        /// While enforcement is on, keeps a column's minimum width in step with its widest cell
        /// text. Text is measured in the cell's own font or the grid default, plus SizeBuffer, plus
        /// the row height for lazy combo cells. A wider value raises the minimum at once, and a
        /// narrower one rescans the column. For example, with a minimum of 100, a new value
        /// measuring 75 and a widest other cell measuring 85, the minimum becomes 85. The rescan
        /// measures cell text only, not the header.
        /// </summary>
        private void CellValueChangedEvent(object sender, DataGridViewCellEventArgs e)
        {
            if (EnforceMinimumColumnWidths && e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                DataGridViewCell dgvCell = Grid[e.ColumnIndex, e.RowIndex];
                if (dgvCell != null)
                {
                    Font fontToUse = dgvCell.Style.Font != null ? dgvCell.Style.Font : Grid.DefaultCellStyle.Font;

                    int buffer = SizeBuffer;
                    if (dgvCell is ILazyComboBoxReliableCell)
                    {
                        buffer += Grid.Rows[e.RowIndex].Height;
                    }

                    string cellText = (dgvCell.EditedFormattedValue ?? string.Empty).ToString();
                    int width = TextRenderer.MeasureText(cellText, fontToUse).Width + buffer;
                    int minWidth = Grid.Columns[e.ColumnIndex].MinimumWidth;

                    if (width > minWidth)
                    {
                        Grid.Columns[e.ColumnIndex].MinimumWidth = width;
                    }
                    else if (width < minWidth) // See if I have caused the width to shed an extra couple of pixels.  If so, recalculate
                    {
                        foreach (DataGridViewRow row in Grid.Rows)
                        {
                            dgvCell = Grid[e.ColumnIndex, row.Index];
                            if (dgvCell != null && dgvCell.Value != null && dgvCell.EditedFormattedValue.ToString() != string.Empty)
                            {
                                width = Math.Max(width, TextRenderer.MeasureText(dgvCell.EditedFormattedValue.ToString(), fontToUse).Width + buffer);
                            }
                        }

                        if (width != minWidth)
                        {
                            Grid.Columns[e.ColumnIndex].MinimumWidth = width;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While AutoAddRows is on, a non-empty edit of the last row adds a new row at once. A
        /// positive maximum caps the count: with a maximum of 5, editing the fourth row adds a
        /// fifth. An edit on the fifth row then sets autoAddRowsMaxed, and this handler adds
        /// nothing until the flag is cleared. A maximum of 0 or below adds rows without limit here.
        /// </summary>
        private void CellEndEditEvent(object sender, DataGridViewCellEventArgs e)
        {
            if (!autoAddRowsMaxed)
            {
                if (AutoAddRows)
                {
                    if (e.RowIndex >= 0 && e.RowIndex == Grid.Rows.Count - 1)
                    {
                        if (e.ColumnIndex >= 0)
                        {
                            if (Grid[e.ColumnIndex, e.RowIndex].Value != null && Grid[e.ColumnIndex, e.RowIndex].Value.ToString() != "")
                            {
                                if (AutoAddRowsMaximum > 0)
                                {
                                    if (Grid.Rows.Count < AutoAddRowsMaximum)
                                    {
                                        Grid.Rows.Add();
                                        UpdateScrollbar();
                                    }
                                    else
                                    {
                                        autoAddRowsMaxed = true;
                                    }
                                }
                                else
                                {
                                    Grid.Rows.Add();
                                    UpdateScrollbar();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A lazy combo cell is swapped for a real combo cell the first time an edit starts on it.
        /// The edit is cancelled, and a DataGridViewComboBoxReliableCell is built from the template
        /// cell's alignment and font plus the lazy cell's item limit, data source and value. A
        /// posted step then installs that cell, makes it current and begins the edit. lazyFlag
        /// stays set until the posted step runs.
        /// </summary>
        private void CellBeginEditEvent(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (!lazyFlag && Grid[e.ColumnIndex, e.RowIndex] is DataGridViewLazyComboBoxReliableCell lazyCell)
            {
                object cellVal = lazyCell.LazyValue;
                string cellValString = cellVal == null ? string.Empty : cellVal.ToString();

                DataGridViewCell templateCell = Grid.RowTemplate.Cells[e.ColumnIndex];
                DataGridViewContentAlignment alignment = templateCell.Style.Alignment;
                Font font = templateCell.Style.Font;

                DataGridViewComboBoxReliableCell comboCell = new DataGridViewComboBoxReliableCell();
                comboCell.Style.Alignment = alignment;
                comboCell.Style.Font = font;
                comboCell.DisplayMember = DisplayMemberValue;
                comboCell.ValueMember = ValueMemberValue;
                comboCell.MaxDropDownItems = lazyCell.MaxDropDownItems;

                LazySetCellValue(comboCell, string.Empty);
                comboCell.LazyDataSource = lazyCell.LazyDataSource;
                comboCell.LazyValue = cellValString;
                lazyFlag = true;
                e.Cancel = true;
                Grid.BeginInvoke((MethodInvoker)(() => {
                    Grid[e.ColumnIndex, e.RowIndex] = comboCell;
                    Grid.CurrentCell = Grid[e.ColumnIndex, e.RowIndex];
                    GridBeginEdit(true);
                    lazyFlag = false;
                    DebugAsyncLogger.WriteLine($"Woke up lazy cell at {e.ColumnIndex}, {e.RowIndex}");
                }));
            }
        }

        /// <summary>
        /// Reports only row changes: moving between cells in one row, or clearing the current cell,
        /// raises nothing. Because lastSelectedRow is kept after the current cell is cleared,
        /// returning to that same row is not reported.
        /// </summary>
        private void SelectionChangedEvent(object sender, EventArgs e)
        {
            DataGridViewCell selectedCell = Grid.CurrentCell;
            if ( selectedCell != null )
            {
                int currentRow = Grid.CurrentCell.RowIndex;
                if (currentRow != -1)
                {
                    if (currentRow != lastSelectedRow)
                    {
                        lastSelectedRow = currentRow;
                        DataGridViewRowSelectionChangedHandler handler = RowSelectedChanged;
                        if (handler != null)
                        {
                            handler(Grid, Grid.CurrentCell.RowIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undo, Cut, Paste and the text branch of Clear act only on the text box editor; with
        /// another editor or none, they do nothing.
        /// </summary>
        private void ContextUndo(object sender, MouseEventArgs e)
        {
            if (Grid.EditingControl is DataGridViewTextBoxReliableEditingControl tbox)
            {
                tbox.Undo();

            }
        }

        private void ContextCut(object sender, MouseEventArgs e)
        {
            if (Grid.EditingControl is DataGridViewTextBoxReliableEditingControl tbox)
            {
                tbox.Cut();
            }
        }

        /// <summary>
        /// Outside a text editor, copies the grid's selection, or the current cell's text when the
        /// grid offers no clipboard content. The Text format is rewritten to end in a single line
        /// break: "a\tb\t" becomes "a\tb\r\n", and text already ending in "\r\n" is kept. Passing
        /// true keeps the data on the clipboard after the application exits.
        /// </summary>
        public void ContextCopy(object sender, MouseEventArgs e)
        {
            if (Grid.EditingControl is DataGridViewTextBoxReliableEditingControl tbox)
            {
                tbox.Copy();
            }
            else
            {
                DataObject dob = Grid.GetClipboardContent();
                if (dob == null)
                {
                    if (Grid.CurrentCell != null && ((string)Grid.CurrentCell.FormattedValue).Length > 0)
                    {
                        dob = new DataObject();
                        dob.SetText((string)Grid.CurrentCell.FormattedValue);
                    }
                }
                if (dob != null)
                {
                    string content = dob.GetText();
                    if (!content.EndsWith("\r\n"))
                    {
                        while (content.EndsWith("\t"))
                            content = content.Substring(0, content.Length - 1);
                        if (!content.EndsWith("\r\n"))
                        {
                            content += "\r\n";
                            dob.SetText(content, TextDataFormat.Text);
                        }
                    }
                    Clipboard.SetDataObject(dob, true);
                }
                else if (Grid.CurrentCell != null)
                {
                    Clipboard.SetDataObject(Grid.CurrentCell.FormattedValue, true);
                }
            }
        }

        /// <summary>
        /// Pastes only into an active text box editor. Multi-cell paste into the grid is reached
        /// through Ctrl+V in ProcessCmdKey.
        /// </summary>
        public void ContextPaste(object sender, MouseEventArgs e)
        {
            if (isDefaultPasteEnabled())
            {
                if (Grid.EditingControl is DataGridViewTextBoxReliableEditingControl tbox)
                {
                    tbox.Paste();
                }
            }
        }

        /// <summary>
        /// Lazy combo cells hold their value in LazyValue rather than Value. Most value writes in
        /// this class go through here so they reach the right property.
        /// </summary>
        public void LazySetCellValue(DataGridViewCell cell, object value)
        {
            if (cell is ILazyComboBoxReliableCell c)
            {
                c.LazyValue = value;
            }
            else
            {
                cell.Value = value;
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored without error.
        /// </summary>
        public void LazySetCellValue(int colIndex, int rowIndex, object value)
        {
            if (colIndex >= 0 && rowIndex >= 0 && colIndex < Grid.ColumnCount && rowIndex < Grid.RowCount)
            {
                LazySetCellValue(Grid[colIndex, rowIndex], value);
            }
        }

        /// <summary>
        /// Unknown column names are ignored, and the row index is checked by the index overload.
        /// </summary>
        public void LazySetCellValue(string colName, int rowIndex, object value)
        {
            if (Grid.Columns.Contains(colName))
            {
                int columnIndex = Grid.Columns[colName].Index;
                LazySetCellValue(columnIndex, rowIndex, value);
            }
        }

        /// <summary>
        /// Takes the row before the column. The cell must be a text box cell, or the cast throws.
        /// </summary>
        public void SetCellMaxInputLength(int row, int col, int len)
        {
            ((DataGridViewTextBoxCell)Grid.Rows[row].Cells[col]).MaxInputLength = len;
        }

        private void ContextOptions(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// In EditProgrammatically, every selected cell is blanked. In an edit mode, only the
        /// current cell is blanked, and the edit then ends, which also returns the grid to
        /// EditProgrammatically.
        /// </summary>
        private void ContextClear(object sender, MouseEventArgs e)
        {
            if (Grid.EditingControl is DataGridViewTextBoxReliableEditingControl tbox)
            {
                tbox.Text = string.Empty;
            }
            else
            {
                if (Grid.EditMode == DataGridViewEditMode.EditProgrammatically)
                {
                    foreach (DataGridViewRow row in Grid.Rows)
                    {
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            if (cell.Selected)
                            {
                                LazySetCellValue(cell, string.Empty);
                            }
                        }
                    }
                }
                else
                {
                    if (Grid.CurrentCell != null)
                    {
                        LazySetCellValue(Grid.CurrentCell, string.Empty);
                        GridEndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Collects the rows first and removes them afterwards, so rows are not removed from
        /// Grid.Rows while it is being enumerated. A row qualifies if any of its cells is selected;
        /// the Delete key, by contrast, needs the whole row selected. Each removal fires
        /// RowsRemovedEvent, which may add an auto row back.
        /// </summary>
        private void ContextDelete(object sender, MouseEventArgs e)
        {
            List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in Grid.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.Selected)
                    {
                        rowsToRemove.Add(row);
                        break;
                    }
                }
            }

            foreach (DataGridViewRow row in rowsToRemove)
            {
                if (Grid.Rows.Count > 0 && row.Index != Grid.NewRowIndex)
                {
                    Grid.Rows.Remove(row);
                    UpdateScrollbar();
                }
            }
        }

        #endregion

        #region Private Help Methods
        /// <summary>
        /// Closes an open combo list first and switches the grid to EditOnEnter, so the cell that
        /// Tab reaches opens its editor. Returns true only when this method wrapped the current
        /// cell itself.
        /// </summary>
        private bool TabKeyProcessing(Keys keyData)
        {
            bool handled = false;
            bool shiftPressed = (keyData & Keys.Shift) == Keys.Shift;

            if (Grid.EditingControl != null)
            {
                if (Grid.EditingControl is DataGridViewComboBoxReliableEditingControl cboxControl && cboxControl.DroppedDown)
                {
                    cboxControl.AutocompleteSafeCloseDropDown();
                }
            }

            if (GridEditMode != DataGridViewEditMode.EditOnEnter)
            {
                GridEditMode = DataGridViewEditMode.EditOnEnter;
            }

            Point currCell = Grid.CurrentCellAddress;

            if (shiftPressed)
            {
                if (currCell.X == MinimumVisibleColNum() && currCell.Y == MinimumVisibleRowNum()) // Move to the bottom right most cell
                {
                    Grid.CurrentCell = Grid[MaximumVisibleColNum(), MaximumVisibleRowNum()];
                    handled = true;
                }
            }
            else
            {
                // Forward Tab from the last visible cell wraps to the first displayed cell, as
                // Shift+Tab from the first wraps to the last, and consumes the key. In every other
                // case the grid's own Tab handling moves the cell.
                if (currCell.X == MaximumVisibleColNum() && currCell.Y == MaximumVisibleRowNum()) // Move to the upper left most cell
                {
                    Grid.CurrentCell = Grid.FirstDisplayedCell;
                    handled = true;
                }
            }

            return handled;
        }

        /// <summary>
        /// In EditOnEnter on a combo cell, Up or Down opens a closed list and returns false, so the
        /// key still goes on to further processing. Otherwise, Up on the first visible row wraps to
        /// the last visible row in the same column, and Down wraps the other way. All other moves
        /// are left to the grid.
        /// </summary>
        private bool VerticalArrowKeyProcessing(Keys keyData)
        {
            bool handled = false;

            if (GridEditMode == DataGridViewEditMode.EditOnEnter && Grid.CurrentCell is DataGridViewComboBoxReliableCell)
            {
                if (Grid.EditingControl is DataGridViewComboBoxReliableEditingControl cboxControl)
                {
                    if (!cboxControl.DroppedDown)
                    {
                        cboxControl.DroppedDown = true;
                    }
                }
            }
            else
            {
                if ((keyData & Keys.KeyCode) == Keys.Up)
                {
                    if (Grid.CurrentCell.RowIndex == MinimumVisibleRowNum())
                    {
                        Grid.CurrentCell = Grid[Grid.CurrentCell.ColumnIndex, MaximumVisibleRowNum()];
                        handled = true;
                    }
                }
                else
                {
                    if (Grid.CurrentCell.RowIndex == MaximumVisibleRowNum())
                    {
                        Grid.CurrentCell = Grid[Grid.CurrentCell.ColumnIndex, MinimumVisibleRowNum()];
                        handled = true;
                    }
                }
            }
            return handled;
        }

        /// <summary>
        /// Closes an open combo list first. Then Left wraps from the first visible column to the
        /// last and Right from the last to the first, staying in the same row.
        /// </summary>
        private bool HorizontalArrowKeyProcessing(Keys keyData)
        {
            bool handled = false;

            if (Grid.EditingControl != null)
            {
                if (Grid.EditingControl is DataGridViewComboBoxReliableEditingControl cboxControl && cboxControl.DroppedDown)
                {
                    cboxControl.AutocompleteSafeCloseDropDown();
                }
            }

            if ((keyData & Keys.KeyCode) == Keys.Left)
            {
                if (Grid.CurrentCell.ColumnIndex == MinimumVisibleColNum())
                {
                    Grid.CurrentCell = Grid[MaximumVisibleColNum(), Grid.CurrentCell.RowIndex];
                    handled = true;
                }
            }
            else
            {
                if (Grid.CurrentCell.ColumnIndex == MaximumVisibleColNum())
                {
                    Grid.CurrentCell = Grid[MinimumVisibleColNum(), Grid.CurrentCell.RowIndex];
                    handled = true;
                }
            }
            return handled;
        }

        /// <summary>
        /// Outside EditOnEnter, Enter and F2 switch to EditOnEnter, unless edits are locked out,
        /// and start an edit. The key is consumed even when the lockout stops anything from
        /// happening. Inside EditOnEnter, F2 is passed on while Enter is always consumed, so Enter
        /// never moves down a row as the grid does by default.
        /// </summary>
        private bool EnterF2KeyProcessing(Keys keyData)
        {
            bool handled = false;
            if (GridEditMode != DataGridViewEditMode.EditOnEnter)
            {
                if (!lockoutUserEdits)
                {
                    GridEditMode = DataGridViewEditMode.EditOnEnter;
                }
                GridBeginEdit(true);
                handled = true;
            }
            else
            {
                if (keyData == Keys.Return)
                {
                    handled = true;
                    // In a combo editor, the first Enter opens the list. A second Enter closes it
                    // and moves one column to the right, unless the cell is in the last column.
                    if (Grid.CurrentCell.IsInEditMode && Grid.CurrentCell is DataGridViewComboBoxReliableCell)
                    {
                        DataGridViewComboBoxReliableEditingControl dvce = Grid.EditingControl as DataGridViewComboBoxReliableEditingControl;
                        if (dvce.DroppedDown)
                        {
                            dvce.AutocompleteSafeCloseDropDown();
                            if (Grid.CurrentCell.ColumnIndex + 1 < Grid.ColumnCount)
                            {
                                Grid.CurrentCell = Grid.Rows[Grid.CurrentCell.RowIndex].Cells[Grid.CurrentCell.ColumnIndex + 1];
                            }
                        }
                        else
                        {
                            dvce.DroppedDown = true;
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// When in EditOnEnter, ends editing and returns to EditProgrammatically. Always returns
        /// false, so the grid also processes Escape itself.
        /// </summary>
        private bool EscapeKeyProcessing(Keys keyData)
        {
            bool handled = false;
            if (GridEditMode == DataGridViewEditMode.EditOnEnter)
            {
                GridEditMode = DataGridViewEditMode.EditProgrammatically;
                GridEndEdit();
            }
            return handled;
        }

        /// <summary>
        /// In EditProgrammatically, rows with every cell selected are removed first, then every
        /// remaining selected cell is blanked, and the key is consumed. While editing, only a
        /// non-text editor such as a combo has its cell cleared and its edit ended. In text
        /// editors, Delete is left to delete characters.
        /// </summary>
        private bool DeleteKeyProcessing(Keys keyData)
        {
            bool handled = false;
            if (GridEditMode == DataGridViewEditMode.EditProgrammatically)
            {
                handled = true;
                List<DataGridViewRow> deleteList = new List<DataGridViewRow>();
                for (int r = 0; r < Grid.Rows.Count; ++r)
                {
                    if (RowIsSelected(r))
                    {
                        deleteList.Add(Grid.Rows[r]);
                    }
                }
                if (deleteList.Count > 0)
                {
                    foreach (DataGridViewRow row in deleteList)
                    {
                        Grid.Rows.Remove(row);
                        UpdateScrollbar();
                    }
                }

                foreach (DataGridViewRow row in Grid.Rows)
                {
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        if (cell.Selected)
                        {
                            LazySetCellValue(cell, string.Empty);
                        }
                    }
                }
            }
            else
            {
                if (Grid.EditingControl != null)
                {
                    if (!(Grid.EditingControl is DataGridViewTextBoxEditingControl || Grid.EditingControl is DataGridViewTextBoxReliableEditingControl))
                    {
                        if (Grid.CurrentCell != null)
                        {
                            LazySetCellValue(Grid.CurrentCell, string.Empty);
                            GridEndEdit();
                            handled = true;
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Picks a menu by where the right click landed. The top left corner and data cells get the
        /// cell menu, row headers get the row menu, and column headers get none. Mouse positions
        /// arrive relative to the clicked cell, so the cell's display rectangle is added to place
        /// the menu in grid coordinates.
        /// </summary>
        private void ContextMenuProcessing(int colIndex, int rowIndex, int mouseRelX, int mouseRelY)
        {
            if (contextMenuVisible)
            {
                if (colIndex == -1)
                {
                    if (rowIndex == -1) // top left corner cell
                    {
                        // Cut and Paste are disabled after the menu is shown. They stay disabled
                        // until a right click on a data cell finds a text editor active.
                        cellContextMenu.Show(Grid, new Point(mouseRelX, mouseRelY));
                        for (int i = 0; i < cellContextMenu.Items.Count; ++i)
                        {
                            string itemText = cellContextMenu.Items[i].Text;
                            if (itemText == "Paste" || itemText == "Cut")
                            {
                                cellContextMenu.Items[i].Enabled = false;
                            }
                        }
                    }
                    else // row header clicked
                    {
                        // Checks whether the selected cells span more than one row, only to label
                        // the item "Delete Row" or "Delete Rows"; ContextDelete behaves the same
                        // either way.
                        bool multiRowDelete = false;
                        for (int i = 0, currentRow = 0; i < Grid.SelectedCells.Count; ++i)
                        {
                            if (i == 0)
                            {
                                currentRow = Grid.SelectedCells[i].RowIndex;
                            }
                            else
                            {
                                if (Grid.SelectedCells[i].RowIndex != currentRow)
                                {
                                    multiRowDelete = true;
                                    break;
                                }
                            }
                        }
                        for (int i = 0; i < rowContextMenu.Items.Count; ++i)
                        {
                            string itemText = rowContextMenu.Items[i].Text;
                            if (itemText.StartsWith("Delete"))
                            {
                                if (multiRowDelete)
                                {
                                    rowContextMenu.Items[i].Text = "Delete Rows";
                                }
                                else
                                {
                                    rowContextMenu.Items[i].Text = "Delete Row";
                                }
                            }
                        }

                        Rectangle displayCell = Grid.GetCellDisplayRectangle(0, rowIndex, false);
                        rowContextMenu.Show(Grid, new Point(mouseRelX, displayCell.Y + mouseRelY));
                    }
                }
                else if (rowIndex == -1) // column header
                {
                }
                else
                {
                    // Cut and Paste are enabled only while a text box editor is active.
                    // HideSelection is cleared so the editor's selected text stays highlighted
                    // while the menu has focus.
                    DataGridViewTextBoxReliableEditingControl textCtrl = Grid.EditingControl as DataGridViewTextBoxReliableEditingControl;
                    bool disablePasteCut = true;
                    if (textCtrl != null)
                    {
                        textCtrl.HideSelection = false;
                        disablePasteCut = false;
                    }

                    for(int i = 0; i < cellContextMenu.Items.Count; ++i)
                    {
                        string itemText = cellContextMenu.Items[i].Text;
                        if (itemText == "Paste" || itemText == "Cut")
                        {
                            cellContextMenu.Items[i].Enabled = !disablePasteCut;
                        }
                    }
 
                    Rectangle displayCell = Grid.GetCellDisplayRectangle(colIndex, rowIndex, false);
                    cellContextMenu.Show(Grid, new Point(displayCell.X + mouseRelX, displayCell.Y + mouseRelY));
                }
            }
        }

        private void Paste()
        {
            // The anchor is the topmost selected row, and its column is only lowered by cells on
            // or above the running top row.
            int anchorCol = Grid.CurrentCell.ColumnIndex;
            int anchorRow = Grid.CurrentCell.RowIndex;

            // For example, suppose the current cell is column 2, row 3, and SelectedCells yields
            // (column 4, row 1) and then (column 1, row 3). The first cell moves the anchor to row
            // 1 but keeps column 2. The second lies below row 1 and is ignored, so the anchor is
            // (2, 1). The result therefore depends on the order of SelectedCells.
            if (Grid.SelectedCells.Count > 1)
            {
                foreach (DataGridViewCell cell in Grid.SelectedCells)
                {
                    if (cell.RowIndex <= anchorRow)
                    {
                        anchorRow = cell.RowIndex;
                        if (cell.ColumnIndex < anchorCol)
                        {
                            anchorCol = cell.ColumnIndex;
                        }
                    }
                }
            }

            string[] lineSeparator = new string[] { "\r\n" };
            string[] cellSeparator = new string[] { "\t" };
            List<List<string>> cells = new List<List<string>>();

            IDataObject iData = Clipboard.GetDataObject();
            string pasteString = (string)(iData.GetData(DataFormats.Text));
            // Lines split on "\r\n" and cells on tabs, keeping empty pieces, so "a\t\tb" gives
            // three cells with an empty one in the middle.
            string[] lines = pasteString.Split(lineSeparator, StringSplitOptions.None);
            int maxCols = 0;
            for (int i = 0; i < lines.Length; ++i)
            {
                cells.Add(new List<string>(Grid.ColumnCount));
                cells[i].AddRange(lines[i].Split(cellSeparator, StringSplitOptions.None));

                if (cells[i].Count > maxCols)
                {
                    maxCols = cells[i].Count;
                }
            }

            // Rows are appended until the grid has cells.Count + anchorRow + 1 rows. For example,
            // three pasted lines at anchor row 2 in a 3-row grid add rows 3 to 5. Clipboard text
            // ending in "\r\n" yields a trailing empty line.
            for (int i = Grid.RowCount; i <= cells.Count + anchorRow; i++)
            {
                // Each added row clones RowTemplate so it carries the column cell types, and each
                // add triggers RowsAddedEvent.
                DataGridViewRow dvRow = Grid.RowTemplate.Clone() as DataGridViewRow;
                Grid.Rows.Add(dvRow);
            }

            for (int rIndex = 0; rIndex < cells.Count; ++rIndex)
            {
                // Values beyond the last column are dropped. Lazy combo cells only accept text
                // equal to one of their Display entries, and take that entry's DataValue. Other
                // cell types apart from text cells are skipped.
                for (int cIndex = 0; cIndex + anchorCol < Grid.Rows[anchorRow + rIndex].Cells.Count; ++cIndex)
                {
                    if (rIndex == cells.Count || cIndex == cells[rIndex].Count) { break; }

                    string str = cells[rIndex][cIndex];
                    DataGridViewCell cell = Grid.Rows[anchorRow + rIndex].Cells[anchorCol + cIndex];

                    if (cell is ILazyComboBoxReliableCell lazyComboBoxReliableCell)
                    {
                        if (str != null)
                        {
                            if (lazyComboBoxReliableCell.LazyDataSource is List<DisplayValueEntry> dveList)
                            {
                                foreach (DisplayValueEntry dve in dveList)
                                {
                                    if (dve.Display.Equals(str))
                                    {
                                        lazyComboBoxReliableCell.LazyValue = dve.DataValue;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (cell is DataGridViewTextBoxReliableCell tbCell)
                    {
                        tbCell.Value = str;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a row when the grid is empty or any cell of the last visible row holds non-empty
        /// text. If rows exist but none is visible, nothing is added. The add is posted, so a
        /// second call made before it runs still sees the old row count.
        /// </summary>
        private void AddNewRowIfLastNotEmpty()
        {
            bool addRow = false;

            if (Grid.Rows.Count == 0)
            {
                addRow = true;
            }

            if (!addRow)
            {
                if (MaximumVisibleRowNum() >= 0)
                {
                    foreach (DataGridViewCell cell in Grid.Rows[MaximumVisibleRowNum()].Cells)
                    {
                        addRow |= cell.Value != null && cell.Value.ToString() != "";

                        if (addRow)
                        {
                            break;
                        }
                    }
                }
            }
            
            if (addRow)
            {
                Grid.BeginInvoke((MethodInvoker)(() => {
                    Grid.Rows.Add();
                    UpdateScrollbar();
                }));
            }
        }

        /// <summary>
        /// Sets each visible column's MinimumWidth to the widest of its header text, when enforced,
        /// and its cell contents, each measured plus SizeBuffer with 2 pixels as the floor. Returns
        /// the sum over visible columns; hidden columns keep their minimum and add nothing. For
        /// example, a header measuring 45 and a widest cell measuring 50 give 65. Fonts come from
        /// the cell's own style or the grid default.
        /// </summary>
        private int ForceColumnWidths(bool enforceHeaderWidth)
        {
            int totalColWidths = 0;
            foreach (DataGridViewColumn col in Grid.Columns)
            {
                Font fontToUse = Grid.DefaultCellStyle.Font;

                int minWidth = 2;
                if (col.Visible)
                {
                    DataGridViewCell colCell = null;
                    if (enforceHeaderWidth)
                    {
                        colCell = col.HeaderCell;
                        if (colCell != null && colCell.Value != null && colCell.Value.ToString() != string.Empty)
                        {
                            Font tmpFont = colCell.Style.Font == null ? fontToUse : colCell.Style.Font;

                            minWidth = TextRenderer.MeasureText(colCell.FormattedValue.ToString(), tmpFont).Width + SizeBuffer; // Adding some buffer for other row painter borders and margins
                        }
                    }

                    foreach (DataGridViewRow row in Grid.Rows)
                    {
                        colCell = Grid[col.Index, row.Index];
                        // The first check box cell sets the width to twice its height, unless the
                        // header is wider, and ends the row scan for that column.
                        if (colCell is DataGridViewCheckBoxCell) // Known check box metric that fills at least the height of a row cell
                        {
                            minWidth = Math.Max(minWidth, colCell.Size.Height * 2);
                            break; // Found known layout that will never change...
                        }
                        else if (colCell is DataGridViewComboButtonBoxReliableCell comboButtonBoxCell)
                        {
                            // Combo button box cells reserve room for their dropdown area and,
                            // when shown, their button, and they are measured even when their text
                            // is empty.
                            Font tmpFont = colCell.Style.Font == null ? fontToUse : colCell.Style.Font;

                            int buffer = SizeBuffer;
                            buffer += comboButtonBoxCell.dropdownRect.Width;
                            if (comboButtonBoxCell.ShowButton)
                            {
                                buffer += comboButtonBoxCell.buttonRect.Width;
                            }

                            minWidth = Math.Max(minWidth, TextRenderer.MeasureText(colCell.FormattedValue.ToString(), tmpFont).Width + buffer);

                        }
                        else if (colCell != null && colCell.Value != null && colCell.FormattedValue.ToString() != string.Empty)
                        {
                            Font tmpFont = colCell.Style.Font == null ? fontToUse : colCell.Style.Font;

                            int buffer = SizeBuffer;
                            // Lazy combo cells add the row height on top of SizeBuffer, the same
                            // padding CellValueChangedEvent uses, so both paths produce the same
                            // widths.
                            if (colCell is ILazyComboBoxReliableCell)
                            {
                                buffer += row.Height;
                            }

                            minWidth = Math.Max(minWidth, TextRenderer.MeasureText(colCell.FormattedValue.ToString(), tmpFont).Width + buffer); // Adding some buffer for other row painter borders and margins
                        }
                    }

                    col.MinimumWidth = minWidth;
                    totalColWidths += minWidth;
                }
            }

            return totalColWidths;
        }

        /// <summary>
        /// Removes at most one row, and only when every cell of the last visible row is null or
        /// empty text. The removal is posted, and when it runs it takes whichever row is then last
        /// visible, without checking it again.
        /// </summary>
        private void RemoveLastRowIfEmpty()
        {
            if (Grid.Rows.Count > 0)
            {
                bool deleteRow = true;
                if (MaximumVisibleRowNum() >= 0)
                {
                    foreach (DataGridViewCell cell in Grid.Rows[MaximumVisibleRowNum()].Cells)
                    {
                        deleteRow &= cell.Value == null || cell.Value.ToString() == "";
                        if (!deleteRow)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    deleteRow = false;
                }

                if (deleteRow)
                {
                    Grid.BeginInvoke((MethodInvoker)(() => {
                        if (MaximumVisibleRowNum() >= 0)
                        {
                            Grid.Rows.RemoveAt(MaximumVisibleRowNum());
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Returns -1 when no row is visible; callers check for this before indexing.
        /// </summary>
        private int MaximumVisibleRowNum()
        {
            return Grid.Rows.GetLastRow(DataGridViewElementStates.Visible);
        }

        private int MinimumVisibleRowNum()
        {
            return Grid.Rows.GetFirstRow(DataGridViewElementStates.Visible);
        }

        /// <summary>
        /// GetLastColumn and GetFirstColumn return null when no column is visible, so these helpers
        /// need at least one visible column.
        /// </summary>
        private int MaximumVisibleColNum()
        {
            return Grid.Columns.GetLastColumn(DataGridViewElementStates.Visible, DataGridViewElementStates.None).Index;
        }

        private int MinimumVisibleColNum()
        {
            return Grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible).Index;
        }

        /// <summary>
        /// True only if every cell of the row is selected. An index out of range, or a row with no
        /// cells, also counts as selected because the result starts as true.
        /// </summary>
        private bool RowIsSelected(int row)
        {
            bool selected = true;
            if (row < Grid.Rows.Count && row >= 0)
            {
                foreach (DataGridViewCell cell in Grid.Rows[row].Cells)
                {
                    selected &= cell.Selected;
                }
            }

            return selected;
        }

        /// <summary>
        /// The custom bar is used only when the grid's own vertical scrollbar is off. It shows when
        /// the rows, all taken as tall as the first, exceed the given height less one row. At 22
        /// pixels per row and a height of 230 the limit is 208, so 10 rows (220) show it and 9 rows
        /// (198) hide it. It is placed against the right edge of the given width at full height.
        /// With no rows, its visibility is left as it was.
        /// </summary>
        private bool ShowScrollbar(int width, int height)
        {
            bool scrollbarVisible = false;
            if (Grid.ScrollBars != ScrollBars.Both && Grid.ScrollBars != ScrollBars.Vertical)
            {
                if (Grid.Rows.Count > 0)
                {
                    int rowHeight = Grid.Rows[0].Height;

                    if ((Grid.Rows.Count * rowHeight) > (height - rowHeight))
                    {
                        VScrollBar.Show();
                        scrollbarVisible = true;
                        VScrollBar.Location = new Point(width - VScrollBarWidth, 0);
                        VScrollBar.Size = new Size(VScrollBar.Size.Width, height);
                        UpdateScrollbar();
                    }
                    else
                    {
                        VScrollBar.Hide();
                    }
                }
            }
            else VScrollBar.Hide();
            return scrollbarVisible;
        }

        /// <summary>
        /// Passes the total height of visible rows, the row count and the grid's pixel scroll
        /// offset to the custom bar. The update is skipped when the visible rows have no height,
        /// but the bar is always repainted.
        /// </summary>
        private void UpdateScrollbar()
        {
            if (Grid.Rows.GetRowsHeight(DataGridViewElementStates.Visible) > 0)
            {
                VScrollBar.Update(Grid.Rows.GetRowsHeight(DataGridViewElementStates.Visible), Grid.RowCount, Grid.VerticalScrollingOffset);
            }
            VScrollBar.Invalidate();
        }

        /// <summary>
        /// Turns the bar's pixel value into a row count using the first row's height. It then steps
        /// that many visible rows past the first unfrozen visible row and makes that row the top
        /// one. For example, a value of 70 with 22-pixel rows steps 3 rows. An empty grid, or
        /// stepping past the last row, fails inside the try, and the failure is only printed to
        /// debug output.
        /// </summary>
        private void GridScrollbar_Scroll(object sender, EventArgs e)
        {
            try
            {
                Grid.AutoScrollOffset = new Point(0, VScrollBar.Value);
                int rowHeight = Grid.Rows[0].Height;
                int deltaRows = VScrollBar.Value / rowHeight;
                int firstRow = Grid.Rows.GetFirstRow(DataGridViewElementStates.Visible, DataGridViewElementStates.Frozen);

                if (VScrollBar.Value != 0)
                {
                    for (int i = 0; i < deltaRows; i++)
                    {
                        firstRow = Grid.Rows.GetNextRow(firstRow, DataGridViewElementStates.Visible);
                    }
                }

                Grid.FirstDisplayedScrollingRowIndex = firstRow;
            }
            catch (Exception ex) { Debug.Print($"{ex.Message}, {ex.StackTrace}, {ex.TargetSite}"); }
        }

        /// <summary>
        /// Mirrors the grid's own scrolling onto the custom bar as a pixel offset. Any exception
        /// from the assignment is only printed to debug output.
        /// </summary>
        private void Grid_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                VScrollBar.Value = Grid.VerticalScrollingOffset;
            }
            catch (Exception ex) { Debug.Print($"{ex.Message}, {ex.StackTrace}, {ex.TargetSite}"); }
        }

        /// <summary>
        /// Only while the custom bar is visible, each wheel event moves the top row using the
        /// system scroll-lines setting. Traced with 3 lines: wheel up from top row 10 picks the
        /// visible row before 7, normally 6, and wheel down picks the visible row after 13,
        /// normally 14. Near the top, the start is held at 1, so the result is row 0. Past the end
        /// the index is -1, and the resulting exception is printed to debug output.
        /// </summary>
        private void Grid_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                if (VScrollBar.Visible)
                {
                    int currentIndex = Grid.FirstDisplayedScrollingRowIndex;
                    int scrollLines = SystemInformation.MouseWheelScrollLines;

                    if (e.Delta > 0)
                        Grid.FirstDisplayedScrollingRowIndex = Grid.Rows.GetPreviousRow(Math.Max(1, currentIndex - scrollLines), DataGridViewElementStates.Visible);
                    else if (e.Delta < 0)
                        Grid.FirstDisplayedScrollingRowIndex = Grid.Rows.GetNextRow(currentIndex + scrollLines, DataGridViewElementStates.Visible);
                }
            }
            catch (Exception ex) { Debug.Print($"{ex.Message}, {ex.StackTrace}, {ex.TargetSite}"); }
        }
        #endregion
    }
}
