using System;
using System.Windows.Forms;

namespace RenteTia
{
	partial class GridCtrl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public System.Windows.Forms.DataGridView Grid;
		public System.Windows.Forms.Panel thePanel;
		public RenteTia.CustomScrollBar.ScrollBar.CustomScrollbar VScrollBar;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponents()
		{
            this.Grid = new System.Windows.Forms.DataGridView();
            this.VScrollBar = new RenteTia.CustomScrollBar.ScrollBar.CustomScrollbar();
            this.thePanel = new System.Windows.Forms.Panel();
            typeof(System.Windows.Forms.DataGridView).InvokeMember("DoubleBuffered",
                                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty,
                                        null, this.Grid, new object[] { true });

			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
			((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            this.SuspendLayout();
			// 
			// Grid
			// 
			this.Grid.AllowUserToAddRows = false;
			this.Grid.AllowUserToDeleteRows = false;
			this.Grid.AllowUserToResizeColumns = true;
			this.Grid.AllowUserToResizeRows = false;
			this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.Grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.Grid.ColumnHeadersDefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Grid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.Grid.Location = new System.Drawing.Point(0, 0);
			this.Grid.MultiSelect = false;
			this.Grid.Name = "Grid";
			this.Grid.Size = new System.Drawing.Size(377, 230);
			this.Grid.TabIndex = 0;
            this.Grid.EnableHeadersVisualStyles = false;
            this.Grid.RowHeadersVisible = false;
            this.Grid.AutoGenerateColumns = false;
            this.Grid.ShowEditingIcon = false;
            this.Grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.Grid.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.Grid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.MouseDownEvent);
            this.Grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.DataErrorEvent);
            this.Grid.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.EditControlShowEvent);
            this.Grid.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.RowsAddedEvent);
            this.Grid.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.RowsRemovedEvent);
            this.Grid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.CellValueChangedEvent);
            this.Grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.CellEndEditEvent);
            this.Grid.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.CellBeginEditEvent);
            this.Grid.CurrentCellChanged += new EventHandler(this.SelectionChangedEvent);
            this.Grid.Scroll += new ScrollEventHandler(this.Grid_Scroll);
            this.Grid.MouseWheel += new MouseEventHandler(this.Grid_MouseWheel);

            this.VScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            this.VScrollBar.Width = 40;
            this.VScrollBar.ChannelColor = System.Drawing.Color.FromArgb(61, 78, 83);
            this.VScrollBar.DownArrowImage = global::RenteTia.Properties.Resources.downarrow;
            this.VScrollBar.Location = new System.Drawing.Point(7, 13);
            this.VScrollBar.MinimumSize = new System.Drawing.Size(10, 92);
            this.VScrollBar.Name = "GridScroller";
            this.VScrollBar.Size = new System.Drawing.Size(10, 457);
            this.VScrollBar.TabIndex = 24;
            this.VScrollBar.UpArrowImage = global::RenteTia.Properties.Resources.uparrow;
            this.VScrollBar.Value = 0;
            this.VScrollBar.Visible = true;
            this.VScrollBar.Scroll += new System.EventHandler(this.GridScrollbar_Scroll);
            this.thePanel.Controls.Add(this.Grid);
            this.thePanel.Controls.Add(this.VScrollBar);
			// 
			// GridCtrl
			// 
            this.thePanel.Size = new System.Drawing.Size(300, 300);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.thePanel);
            this.Name = "GridCtrl";
			this.Size = new System.Drawing.Size(377, 230);
			((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
			this.ResumeLayout(false);
            ToolStripMenuItem undoToolStripMenuItem = new ToolStripMenuItem("Undo");
            undoToolStripMenuItem.MouseDown += this.ContextUndo;
            defaultCellContextItems.Add(undoToolStripMenuItem);
            defaultCellContextItems.Add(new ToolStripSeparator());
			ToolStripMenuItem cutToolStripMenuItem = new ToolStripMenuItem("Cut");
            cutToolStripMenuItem.MouseDown += this.ContextCut;
            defaultCellContextItems.Add(cutToolStripMenuItem);
            ToolStripMenuItem copyToolStripMenuItem = new ToolStripMenuItem("Copy");
            copyToolStripMenuItem.MouseDown += this.ContextCopy;
            defaultCellContextItems.Add(copyToolStripMenuItem);
            ToolStripMenuItem pasteToolStripMenuItem = new ToolStripMenuItem("Paste");
            pasteToolStripMenuItem.MouseDown += this.ContextPaste;
            defaultCellContextItems.Add(pasteToolStripMenuItem);
            defaultCellContextItems.Add(new ToolStripSeparator());
            ToolStripMenuItem optionsToolStripMenuItem = new ToolStripMenuItem("Options");
            optionsToolStripMenuItem.MouseDown += this.ContextOptions;
            optionsToolStripMenuItem.Enabled = false;
            defaultCellContextItems.Add(optionsToolStripMenuItem);
            defaultCellContextItems.Add(new ToolStripSeparator());
            ToolStripMenuItem clearToolStripMenuItem = new ToolStripMenuItem("Clear");
            clearToolStripMenuItem.MouseDown += this.ContextClear;
            clearToolStripMenuItem.Enabled = false;
            defaultCellContextItems.Add(clearToolStripMenuItem);

            ToolStripMenuItem deleteRowToolStripMenuItem = new ToolStripMenuItem("Delete Row");
            deleteRowToolStripMenuItem.MouseDown += this.ContextDelete;
            defaultRowContextItems.Add(deleteRowToolStripMenuItem);
		}

		#endregion
	}
}
