/*
 * Provides a Windows CE grid control that holds no data itself: it asks subscribers through events
 * for block sizes, row heights, column widths and cell contents, always passing one shared
 * GridRequest whose block, row and column indexes are set just before each call. The grid is a 3x3
 * layout of blocks around a scrollable centre block 1,1, measured and placed by ResizeGrid, which
 * must run before anything is drawn because it creates the off-screen bitmaps. Repaint draws dirty
 * cells into that bitmap and copies it to the screen, while OnPaint only copies it. Repaints are
 * batched through ScheduleRepaint and a timer started by StartInvalidate. Taps and long presses
 * hit-test the grid, raise click events and open an in-place button, text box or combo box whose
 * value is written back through events.
 */
#region Using Directives

using System;


using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using Microsoft.WindowsCE;
using Microsoft.WindowsCE.Forms;

using BaseClassesExtensions.CE;

#endregion

namespace Garnovia.Components.Controls
{
	#region Class CEGrid

	public class CEGrid : Control
	{
		#region Class members

		private string name;

		/// <summary>
		/// Backs SlowCPU, which chooses how ScrollX and ScrollY react: reschedule and redraw, or
		/// shift the existing image through a second bitmap.
		/// </summary>
		private bool slowCPU = false;

        /// <summary>
        /// Soft input panel; SetCellText disables it after committing the text box.
        /// </summary>
        private InputPanel inputPanel = new InputPanel();

		/// <summary>
		/// Default format loaded into the shared request before drawing every block except the
		/// centre block 1,1.
		/// </summary>
		private GridFormat headerFormat;

		/// <summary>
		/// Default format loaded into the shared request before drawing the centre block 1,1.
		/// </summary>
		private GridFormat dataFormat;

		/// <summary>
		/// Graphics on memoryBitmap, created in ResizeGrid; while it is null, Repaint and OnPaint
		/// draw nothing and Dispose skips the bitmaps.
		/// </summary>
		private Graphics memoryGraphics;

        /// <summary>
        /// Raised for cells whose format has isOwnerDrawn, after background and border are drawn
        /// and with the clip set to the cell.
        /// </summary>
        public event DrawGridCellRequestHandler OnDrawCell = null;

        /// <summary>
        /// In SlowCPU mode ScrollY repaints the centre-band columns this returns; entries of -1 are
        /// skipped.
        /// </summary>
        public event GridScrollRequestHandler OnGetVerticalScrollColumn = null;

		/// <summary>
		/// While true, invalidate timer ticks return at once without repainting.
		/// </summary>
		protected bool repaintSuspended = false;

		/// <summary>RequestCell
		/// variable for storing a request.
		/// </summary>
		private GridRequest currentRequest = new GridRequest(-1, -1);

		/// <summary>GetNumColumn
		/// Requests the number of columns in a block.
		/// </summary>
        public event GridRequestHandler OnGetColumnCount = null;

		/// <summary>GetNumRow
		/// Requests the number of rows in a block.
		/// </summary>
		public event GridRequestHandler OnGetRowCount = null;

		/// <summary>GetRowHeight
		/// Requests the height of a row.
		/// </summary>
		public event GridRequestHandler OnGetRowHeight = null;

		/// <summary>GetColumnWidth
		/// Request the width of a column.
		/// </summary>
		public event GridRequestHandler OnGetColumnWidth = null;

		/// <summary>RequestCell
		/// Requests a cell for display.
		/// </summary>
		public event GridRequestHandler OnRequestCell = null;

		/// <summary>ContextMenuPopUp
		/// Requests entries on the context menu.
		/// </summary>
		public event GridRequestHandler OnContextMenuPopUp = null;

		/// <summary>CellClick
		/// Sent when a cell i clicked.
		/// </summary>
		public event GridRequestHandler OnCellClick = null;
      
		/// <summary>EditButtonClick
		/// Is sent when cell button i clicked.
		/// </summary>
		public event GridRequestHandler OnEditButtonClick = null;

		/// <summary>SetCellText
		/// Notifies about a text change in a cell.
		/// </summary>
        public event GridRequestHandler OnSetCellText = null;

        /// <summary>
        /// Raised when an open combo box is committed; the request then describes the cell under
        /// the combo box.
        /// </summary>
        public event GridRequestHandler OnSetComboBoxValue = null;

        /// <summary>
        /// Raised after comboBox.Items is cleared, so the handler can fill it for the clicked cell.
        /// </summary>
        public event GridRequestHandler OnInitializeComboBox = null;

		/// <summary>
		/// Indicates whether currently visible cells are selected 
		/// </summary>
		private bool[] selectedRows = new bool[1000];

		/// <summary>
		/// Holds a copy of currentRequest while SetCellText and SetComboBoxValue re-hit-test the
		/// editor's cell, so the request can be put back afterwards.
		/// </summary>
		private GridRequest tempGridRequest = new GridRequest(0,0);

		/// <summary>
		/// Per block row 0..2: [i,0] is the row count and [i,1] the summed pixel height, both
		/// filled by ResizeGrid.
		/// </summary>
		private int[,] blockRowDimesions = new int[3,2];

		/// <summary>
		/// Per block column 0..2: [i,0] is the column count and [i,1] the summed pixel width, both
		/// filled by ResizeGrid.
		/// </summary>
		private int[,] blockColumnDimesions = new int[3,2];

		/// <summary>
		/// Pixel rectangle of each [blockRow, blockColumn] section; the centre band scrolls, the
		/// outer bands and corners stay fixed.
		/// </summary>
		private System.Drawing.Rectangle[,] gridSection = new System.Drawing.Rectangle[3,3];
	
		/// <summary>
		/// One unit equals 20 pixels of horizontal scrolling.
		/// </summary>
		public System.Windows.Forms.HScrollBar hScrollBar;

		/// <summary>
		/// One unit equals 16 pixels of vertical scrolling, scaled by dpiFactorY when drawing.
		/// </summary>
		public System.Windows.Forms.VScrollBar vScrollBar;

		/// <summary>
		/// Ticks every 50 ms but only repaints once 200 ms have passed since the last
		/// StartInvalidate, so bursts of changes cause one redraw.
		/// </summary>
		private System.Windows.Forms.Timer invalidateTimer;

		/// <summary>
		/// Runs 500 ms after MouseDown; if MouseUp has not stopped it by then, the press counts as
		/// a long press and opens the context menu.
		/// </summary>
		private System.Windows.Forms.Timer contextMenuTimer;

		/// <summary>
		/// TickCount at the last StartInvalidate; each call pushes the pending repaint further out.
		/// </summary>
		private int lastInvalidateTick;

		/// <summary>
		/// Context menu whose items are cleared and refilled by the OnContextMenuPopUp handler each
		/// time it pops up.
		/// </summary>
		private System.Windows.Forms.ContextMenu menu;
		
		/// <summary>
		/// Off-screen image of the whole control; Repaint draws into it and OnPaint copies it to
		/// the screen.
		/// </summary>
		private Bitmap memoryBitmap;

		/// <summary>
		/// Scratch image of the same size, used by ScrollX and ScrollY to compose the shifted
		/// picture.
		/// </summary>
		private Bitmap memoryBitmap2;

		/// <summary>
		/// DrawGridSection's copy of the block's starting format; it is reapplied before every cell
		/// so changes a handler makes for one cell do not carry over to the next.
		/// </summary>
		private GridFormat saveFormat = new GridFormat();

		/// <summary>
		/// Up to eight dirty entries of (blockRow, blockColumn, row, column); -1 in any field
		/// matches every value.
		/// </summary>
		private int[,] repaintScheduler = new int[8,4];

		/// <summary>
		/// Number of entries in repaintScheduler; 0 means redraw everything. Repaint resets it.
		/// </summary>
		private int repaintScheduleSize;

		/// <summary>
		/// Vertical scroll value at the last timer repaint, used to move visible editors by the
		/// scroll distance since then.
		/// </summary>
		private int oldVScrollBarValue;

		/// <summary>
		/// Vertical scroll value at the last ValueChanged; the difference to the new value drives
		/// ScrollY.
		/// </summary>
		private int vScrollPrev;

		/// <summary>
		/// Horizontal counterpart of oldVScrollBarValue.
		/// </summary>
		private int oldHScrollBarValue;

		/// <summary>
		/// Horizontal counterpart of vScrollPrev.
		/// </summary>
		private int hScrollPrev;
			
		// Buttons and boxes
		private Button editButton;

		/// <summary>
		/// In-place editor shown over cells whose format has hasTextBox.
		/// </summary>
		private CETextEdit textBox;

		/// <summary>
		/// In-place list shown over cells whose format has hasComboBox; items are bound through
		/// their Text and Value members.
		/// </summary>
		public ComboBox comboBox;
		
		/// <summary>
		/// Copy of the edited cell's format; its dataType decides how textBox_TextChanged validates
		/// each change.
		/// </summary>
		private GridFormat textBoxGridFormat = new GridFormat();

		#endregion

		#region Constructor

		public CEGrid(string name)
		{		
			this.name = name;

			hScrollBar = new HScrollBar();
            
			// Scales by the static dpiFactorY and rounds with +0.5, so the factor must be set
			// before the grid is constructed to take effect here.
			hScrollBar.Height = (int)(hScrollBar.Height * dpiFactorY + 0.5f);

			Controls.Add(hScrollBar);
			hScrollBar.ValueChanged += new System.EventHandler(this.hScrollBar_ValueChanged);

			vScrollBar = new VScrollBar();
			vScrollBar.Width = (int)(vScrollBar.Width * dpiFactorX + 0.5f);

			Controls.Add(vScrollBar);
			vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
            
			this.headerFormat = new GridFormat();
			this.dataFormat = new GridFormat();

			// Darkens each header colour component to 90%, truncated; for example 236*0.9 = 212.4
			// becomes 212.
			float lightFactor = 0.9f;

			headerFormat.backColor = Color.FromArgb((int)(236*lightFactor), (int)(233*lightFactor), (int)(216*lightFactor));
			headerFormat.borderColor = Color.DarkGray;
			headerFormat.horizontalAlignment = HorizontalAlignment.Left;
			headerFormat.verticalAlignment = VerticalAlignment.Middle;
			headerFormat.textColor = Color.Black;

			dataFormat.backColor = Color.White;
			dataFormat.borderColor = Color.DarkGray;
			dataFormat.horizontalAlignment = HorizontalAlignment.Left;
			dataFormat.verticalAlignment = VerticalAlignment.Middle;
			dataFormat.textColor = Color.Black;
            
			invalidateTimer = new System.Windows.Forms.Timer();
			// A short poll interval; the real delay comes from the 200 ms quiet window checked in
			// invalidateTimer_Tick.
			invalidateTimer.Interval = 50;
			invalidateTimer.Tick += new System.EventHandler(this.invalidateTimer_Tick);

			contextMenuTimer = new System.Windows.Forms.Timer();
			contextMenuTimer.Interval = 500;
			contextMenuTimer.Tick += new System.EventHandler(this.contextMenuTimer_Tick);
		
			// Menu popups
			menu = new System.Windows.Forms.ContextMenu();
			// Popup calls ContextMenuPopUp, which clears the items and lets the handler add
			// entries for the current request.
			menu.Popup += new System.EventHandler(this.menu_Popup);

			this.MouseUp += new MouseEventHandler(this.CEGrid_MouseUp);
			this.MouseDown += new MouseEventHandler(this.CEGrid_MouseDown);
			this.MouseMove += new MouseEventHandler(this.CEGrid_MouseMove);
			this.Click += new EventHandler(this.CEGrid_Click);

			// CustomControls
			editButton = new Button();
			editButton.Size = new Size(16,16);
			editButton.Text="...";
			editButton.Visible = false;
			editButton.Click += new EventHandler(this.editButton_Click);
			this.Controls.Add(editButton);

            

			textBox = new CETextEdit();
			textBox.Location = new Point(0,0);
			textBox.Visible = false;
			textBox.OnCancel += new EventHandler(this.textBox_OnCancel);
			textBox.OnOK += new EventHandler(this.textBox_OnOK);
			// With OK hidden, text is committed by tapping elsewhere in the grid (CEGrid_Click) or
			// through the text edit's OnOK; Cancel hides it without committing.
			textBox.okButton.Visible=false;
			textBox.Size = new Size(48,16);
			this.Controls.Add(textBox);
			textBox.cancelButton.Visible= true;
			// Every text change is validated against the edited cell's dataType.
			textBox.textBox.TextChanged += new EventHandler(this.textBox_TextChanged);
			
			comboBox = new ComboBox();
			comboBox.Visible = false;
			// DropDownList lets the user only pick from the items the handler supplies.
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Location = new Point(0,0);
			comboBox.Size = new Size(20,16);
			comboBox.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
			comboBox.DisplayMember = "Text";
			comboBox.ValueMember   = "Value";
			this.Controls.Add(comboBox);
		}

		#endregion

		#region Destructor

		protected override void Dispose( bool disposing )
		{
			// The bitmaps are disposed only when memoryGraphics exists, since ResizeGrid creates
			// all three together.
			if (disposing)
			{
				invalidateTimer.Dispose();
				contextMenuTimer.Dispose();
				if (memoryGraphics != null)
				{
					memoryGraphics.Dispose();
					memoryGraphics = null;
					memoryBitmap.Dispose();
					memoryBitmap2.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region ResizeGrid

		/// <summary>
		/// Rebuilds the layout after a resize or data change. It creates or replaces the bitmaps
		/// when the size changed, places the scroll bars, asks the handlers for the counts and
		/// sizes of each block, derives the nine section rectangles and scroll ranges, resizes the
		/// row selection, hides the editors, sizes the buttons from the first row height and
		/// schedules a full repaint.
		/// </summary>
		public void ResizeGrid()
		{
			// Create Memory bitmap
			if (memoryBitmap == null)
			{
				memoryBitmap = new Bitmap(Width, Height);
				memoryBitmap2 = new Bitmap(Width, Height);
			}

			if (memoryBitmap.Width != Width || memoryBitmap.Height != Height)
			{
				memoryBitmap.Dispose();
				memoryBitmap2.Dispose();
				memoryBitmap = new Bitmap(Width, Height);
				memoryBitmap2 = new Bitmap(Width, Height);
			}
			if (memoryGraphics != null)
				memoryGraphics.Dispose();
			memoryGraphics = Graphics.FromImage(memoryBitmap);

			// Get the size of the control.
			hScrollBar.Location = new Point(0, Height - hScrollBar.Height);
			hScrollBar.Size = new Size(Width-vScrollBar.Width, hScrollBar.Height);
			vScrollBar.Location = new Point(Width - vScrollBar.Width, 0);
			vScrollBar.Size = new Size(vScrollBar.Width, Height - hScrollBar.Height);

			// calculate the grid geometry 
			int defRowHeight = -1;

			// Both block indexes are set to i, so handlers must answer row counts and heights from
			// blockRowIndex, and column counts and widths from blockColumnIndex.
			for (int i=0; i<3; i++)
			{
				currentRequest.blockRowIndex = i;
				currentRequest.blockColumnIndex = i;

				this.blockRowDimesions[i,0] = GetRowCount();
				this.blockColumnDimesions[i,0] = GetColumnCount();
				this.blockRowDimesions[i,1] = 0;
				this.blockColumnDimesions[i,1] = 0;

				for (int row=0; row<blockRowDimesions[i,0]; row++)
				{
					currentRequest.rowIndex = row;
					int rowHeight =	GetRowHeight();
					blockRowDimesions[i,1] += rowHeight;

					// Keeps the height of the first row met in any block, used below for button
					// sizes; it stays -1 if no block has rows.
					if (defRowHeight < 0)
						defRowHeight = rowHeight;
				}

				blockColumnDimesions[i,1] = 0;
				for (int column=0; column<blockColumnDimesions[i,0]; column++)
				{
					currentRequest.columnIndex = column;
					blockColumnDimesions[i,1] += GetColumnWidth(); 
				}
			}

			// Bestem grid seksjonene
			gridSection[0,0] = new Rectangle(0, 0, blockColumnDimesions[0,1], blockRowDimesions[0,1]); 
			gridSection[0,2] = new Rectangle(Width-blockColumnDimesions[2,1]-vScrollBar.Width, 0, blockColumnDimesions[2,1], blockRowDimesions[0,1]); 
			gridSection[0,1] = new Rectangle(gridSection[0,0].Right, 0, gridSection[0,2].Left-gridSection[0,0].Width, blockRowDimesions[0,1]);

			// The bottom band sits directly above the horizontal scroll bar; the middle band takes
			// whatever height is left between top and bottom bands.
			gridSection[2,0] = new Rectangle(0, Height-hScrollBar.Height-blockRowDimesions[2,1], gridSection[0,0].Width, blockRowDimesions[2,1]); 
			gridSection[1,0] = new Rectangle(0, gridSection[0,0].Bottom, gridSection[0,0].Width, gridSection[2,0].Top-gridSection[0,0].Height);
			
			gridSection[1,1] = new Rectangle(gridSection[0,1].Left, gridSection[1,0].Top, gridSection[0,1].Width, gridSection[1,0].Height); 
			gridSection[1,2] = new Rectangle(gridSection[0,2].Left, gridSection[1,0].Top, gridSection[0,2].Width, gridSection[1,0].Height); 
			gridSection[2,1] = new Rectangle(gridSection[0,1].Left, gridSection[2,0].Top, gridSection[0,1].Width, gridSection[2,0].Height); 
			gridSection[2,2] = new Rectangle(gridSection[0,2].Left, gridSection[2,0].Top, gridSection[0,2].Width, gridSection[2,0].Height); 

			// beregn scrollbars
			vScrollBar.Maximum = blockRowDimesions[1,0]+8;
			// The horizontal range is counted in 20-pixel steps; a 500-pixel-wide centre band
			// gives a maximum of 25.
			hScrollBar.Maximum = blockColumnDimesions[1,1]/20;

			// Selection flags follow the centre block's row count; flags at indexes present in
			// both old and new arrays are kept.
			if (selectedRows.Length != blockRowDimesions[1,0])
			{
				bool[] oldSelectedRows = this.selectedRows;

				selectedRows = new bool[blockRowDimesions[1,0]];
	        
				int len = System.Math.Min(oldSelectedRows.Length, this.selectedRows.Length);
				for (int i = 0; i < len; i++)
				{
					selectedRows[i] = oldSelectedRows[i];
				}
			}
			
			// Hide controls
			this.HideControls();
			this.editButton.Visible = false;

			// Width is clamped to 16..32 and height to at least 16: a row height of 20 gives
			// 20x20, 40 gives 32x40, and -1 gives 16x16.
			Size buttonSize = new Size(System.Math.Max(16, System.Math.Min(32, defRowHeight)), System.Math.Max(16, defRowHeight));
			this.editButton.Size = buttonSize;
			this.textBox.okButton.Size = buttonSize;
			this.textBox.cancelButton.Size = buttonSize;
			// Puts the cancel button at the right edge of the text box.
			this.textBox.cancelButton.Location = new Point(this.textBox.Bounds.Width-this.textBox.cancelButton.Width,0);

			// A full repaint follows once the quiet window passes, because the schedule list is
			// empty.
			this.StartInvalidate();
			this.oldVScrollBarValue = 0;
			this.vScrollPrev = 0 ;
			this.oldHScrollBarValue= 0;
			this.hScrollPrev= 0;

		}

		#endregion

		#region DrawGridSection
		
		/// <summary>
		/// Draws the dirty cells of one block. Rows and columns are walked from the section origin
		/// minus the scroll offset; cells beyond or before the section, or not on the repaint list,
		/// are skipped but still advance the position. Each drawn cell is clipped to itself, gets a
		/// fresh copy of the block format, is filled by RequestCell and then drawn as owner-drawn,
		/// checkbox or text.
		/// </summary>
		private void DrawGridSection(Graphics g, int blockRow, int blockColumn, int offsetX,  int offsetY)
		{
			currentRequest.blockColumnIndex = blockColumn;
			currentRequest.blockRowIndex	= blockRow;


			// The caller has just loaded the block's default format into the request; it is kept
			// here and restored at the end.
			saveFormat.CopyFrom(this.currentRequest.gridFormat);

			int currentY =  gridSection[blockRow,blockColumn].Top-offsetY;
			for (int currentRow=0; currentRow<blockRowDimesions[blockRow,0]; currentRow++)
			{
				// Rows that start below the section are not drawn, only stepped over.
				if (currentY > gridSection[blockRow, blockColumn].Bottom)
				{
					currentY+=GetRowHeight();
					continue;
				}

				currentRequest.rowIndex = currentRow;
				int rowHeight = GetRowHeight();
				// Rows that end above the section have been scrolled out of view.
				if (currentY+rowHeight < gridSection[blockRow,blockColumn].Top)
				{
					currentY+=GetRowHeight();
					continue;
				}

				int currentX =  gridSection[blockRow,blockColumn].Left-offsetX;
				for (int currentColumn = 0; currentColumn < blockColumnDimesions[blockColumn,0]; currentColumn++)
				{
					if (currentX > gridSection[blockRow,blockColumn].Right)
					{
						currentX+= GetColumnWidth();
						continue;
					}

					currentRequest.columnIndex = currentColumn;
					// Dirty check reads the request's block, row and column, so columnIndex must
					// be set first.
					if (!IsGridCellDirty())
					{
						currentX+= GetColumnWidth();
						continue;
					}

					int columnWidth = GetColumnWidth();

					currentRequest.cellBounds = new Rectangle(currentX, currentY, columnWidth, rowHeight);
					if (currentX+columnWidth < gridSection[blockRow,blockColumn].Left)
					{
						currentX+= GetColumnWidth();
						continue;
					}

					// The clip is one pixel larger than the cell so the right and bottom border
					// lines, which DrawRectangle draws at x+width and y+height, are kept.
					Region gridCellRegion = new System.Drawing.Region(new Rectangle(currentX,currentY,columnWidth+1, rowHeight+1));
					g.Clip = gridCellRegion;
					gridCellRegion.Dispose();

					// Reset so formatting a handler applied to the previous cell does not leak
					// into this one.
					currentRequest.gridFormat.CopyFrom(saveFormat);
					RequestCell();

					Pen penBorder = new Pen(currentRequest.gridFormat.borderColor);
					using (SolidBrush backBrush = new SolidBrush(this.currentRequest.gridFormat.backColor))
						g.FillRectangle(backBrush, currentX, currentY, columnWidth, rowHeight);
					g.DrawRectangle(penBorder, currentX, currentY, columnWidth, rowHeight);

					if (currentRequest.gridFormat.isOwnerDrawn) 
					{
						DrawCell(g);
					} 
					else if (currentRequest.gridFormat.hasCheckBox)
					{
						// Example: a 60x20 cell gives a 16x16 box offset by (44>>1, 4>>1) = (22,
						// 2), centring it; a text of "true" draws it crossed.
						int sizeX = Math.Min(columnWidth, rowHeight)-4;
						Rectangle cellRect = new Rectangle(currentX, currentY, sizeX, sizeX);
						cellRect.Offset((columnWidth-sizeX)>>1, (rowHeight-sizeX)>>1);

						g.DrawRectangle(penBorder, cellRect);
						if (currentRequest.text == "true")
						{
							g.DrawLine(penBorder, cellRect.Left, cellRect.Top, cellRect.Right, cellRect.Bottom);
							g.DrawLine(penBorder, cellRect.Left, cellRect.Bottom, cellRect.Right, cellRect.Top);
						}
					}
					else    // text cell
					{
						RectangleF textRect = this.CalculateTextRect(g, currentX, columnWidth, currentY, rowHeight, this.Font, currentRequest.text, currentRequest.gridFormat.horizontalAlignment, currentRequest.gridFormat.verticalAlignment);
						using (SolidBrush textBrush = new SolidBrush(this.currentRequest.gridFormat.textColor))
							g.DrawString(currentRequest.text, this.Font, textBrush, textRect);
					}

					penBorder.Dispose();
					currentX+= GetColumnWidth();
				}

				currentY+=GetRowHeight();
			}

			// Leaves the request holding the block's default format again.
			currentRequest.gridFormat.CopyFrom(saveFormat);
		}

		#endregion

		#region OnPaint

		/// <summary>
		/// Drawing happens in Repaint; painting only copies the finished buffer, or nothing before
		/// ResizeGrid.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if( memoryGraphics != null )
			{
				e.Graphics.DrawImage(memoryBitmap, 0, 0);            
			}
		}

		#endregion

		#region ScheduleRepaint

		/// <summary>
		/// Adds a dirty entry; -1 in any argument widens it to every block, row or column. On the
		/// eighth call slot 0 is overwritten with an all -1 entry and the size jumps to 9, so every
		/// cell counts as dirty. Further calls before Repaint index past the array; the exception
		/// is caught and they are dropped, which loses nothing since slot 0 already covers
		/// everything.
		/// </summary>
		public void ScheduleRepaint(int blockRow, int blockColumn, int row, int column)
		{
			 try 
			{
				int index = repaintScheduleSize++;

				if (index == 7)      // Hvis for mange forespørsler: tegn alt
				{
					index = 0;
					repaintScheduleSize++;
					blockRow = blockColumn = row = column = -1;
				}

				repaintScheduler[index,0] = blockRow;
				repaintScheduler[index,1] = blockColumn;
				repaintScheduler[index,2] = row;
				repaintScheduler[index,3] = column;

			} 
			catch (Exception) 
			{
			}  
		}

		#endregion

		#region StartInvalidate

		/// <summary>StartInvalidate
		/// Starter faktisk redraw.
		/// </summary>
		public void StartInvalidate()
		{
			// Each call restarts the 200 ms quiet window; the wait cursor set here is cleared by
			// Repaint.
			this.invalidateTimer.Enabled = true;
			this.lastInvalidateTick = System.Environment.TickCount;

			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
		}

		#endregion

		#region IsGridCellDirty

		/// <summary>
		/// Sjekker om en gridcelle er på repaint lista.
		/// </summary>
		/// <returns>true også hvis det ingen entries er på listen.</returns>
		private bool IsGridCellDirty()
		{
			if (repaintScheduleSize == 0)  // Tegn alt
				return true;

			// An entry matches when each of its four fields is -1 or equals the request; for
			// example (-1, 1, -1, 3) marks column 3 of block column 1 in every block row.
			for (int i=0; i<repaintScheduleSize; i++)
			{
				// Tegn hele blokken
				if (repaintScheduler[i,0] == -1 || repaintScheduler[i,0] == currentRequest.blockRowIndex)
				{
					if (repaintScheduler[i,1] == -1 || repaintScheduler[i,1] == currentRequest.blockColumnIndex)
					{
						// Tegn hele kolonnen
						if (repaintScheduler[i,2] == -1 || repaintScheduler[i,2] == currentRequest.rowIndex)
						{	
							// Tegn hele raden
							if (repaintScheduler[i,3] == -1 || repaintScheduler[i,3] == currentRequest.columnIndex)
							{
								// Tegn cellen
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		#endregion

		#region ScrollX
		
		/// <summary>
		/// Scrolls the middle band horizontally by offset pixels; positive moves the picture right.
		/// On a slow CPU only block row 0 is redrawn now. Otherwise the old image is shifted
		/// through memoryBitmap2 and only the uncovered columns are redrawn. Either way
		/// StartInvalidate follows, and because Repaint empties the list, the timer later redraws
		/// everything.
		/// </summary>
		protected void ScrollX(int offset)
		{
			if (this.SlowCPU)
			{
				// CPU istedenfor RAM sparing
				ScheduleRepaint(0, -1, -1, -1);
				Repaint();
				StartInvalidate();
			}
			else
			{
				// RAM istedenfor CPU sparing
				Graphics g = Graphics.FromImage(memoryBitmap);
				Graphics g2 = Graphics.FromImage(this.memoryBitmap2);

				g2.SetClip(new Rectangle(0,0, memoryBitmap.Width, memoryBitmap.Height));
				g.SetClip(new Rectangle(0,0, memoryBitmap.Width, memoryBitmap.Height));

				g2.DrawImage(memoryBitmap, 0, 0);

				// A shift wider than the middle band leaves nothing reusable, so everything is
				// redrawn.
				if (Math.Abs(offset)>gridSection[0,1].Width)  // alt blir uansett ugyldig. Bruk repaint
				{
					ScheduleRepaint(-1, -1, -1, -1);
					Repaint();
					g.Dispose();
					g2.Dispose();
					return;
				}

				// Example: offset -40 with band Left 60 and Width 127 copies source X 100..186 to
				// X 60, leaving X 147..186 to redraw.
				if (offset < 0)    // Scrolling left. I.E CX<0 bildet hopper til høyre. Bildet skal også endres..                                                      
				{
					Rectangle rect = new Rectangle(gridSection[0,1].Left-offset, gridSection[0,1].Top, gridSection[0,1].Width+offset,
						gridSection[0,1].Height+gridSection[1,1].Height+gridSection[2,1].Height);

					g2.DrawImage(memoryBitmap, gridSection[0,1].Left, gridSection[0,1].Top,  rect, GraphicsUnit.Pixel); 

					// 1. Finn de gridCells som skal repaintes.
					GridCellFromPoint(0,1, gridSection[0,1].Right-1, 0);
					int left = currentRequest.columnIndex;
					GridCellFromPoint(0,1, gridSection[0,1].Right+offset,0 );
					int right = currentRequest.columnIndex;

					//2. Marker de cellene for repaintingen
					for (int i=right; i<=left;i++)
					{
						ScheduleRepaint(-1,1,-1,i);
					}
					// Cells are clipped to themselves, not to the section, so the partly visible
					// last column can spill into block column 2; redrawing that block covers the
					// spill.
					ScheduleRepaint(-1,2,-1,-1);
				}
				else
				{
					Rectangle rect = new Rectangle(gridSection[0,1].Left, gridSection[0,1].Top, gridSection[0,1].Width-offset,
						gridSection[0,1].Height+gridSection[1,1].Height+gridSection[2,1].Height);

					g2.DrawImage(memoryBitmap, gridSection[0,1].Left+offset, gridSection[0,1].Top,  rect, GraphicsUnit.Pixel); 

					//1. Finn de gridCells som skal repaintes.
					GridCellFromPoint(0,1, gridSection[0,1].Left,0); 
					int left = currentRequest.columnIndex;
					GridCellFromPoint(0,1, gridSection[0,1].Left+offset-1,0 );
					for (int i=left; i<=currentRequest.columnIndex;i++)
					{
						ScheduleRepaint(-1,1,-1,i);
					}
					// The same spill can happen on the left side, into block column 0.
					ScheduleRepaint(-1, 0, -1, -1);
				}

				// The shifted picture goes back into the buffer before Repaint draws the dirty
				// cells over it.
				g.DrawImage(memoryBitmap2, 0,0);
				g.Dispose();
				g2.Dispose();

				Repaint();
				StartInvalidate();
			}
		}

		#endregion

		#region ScrollY
		
		/// <summary>
		/// Vertical counterpart of ScrollX: the slow path redraws only the centre-band columns
		/// named by OnGetVerticalScrollColumn. The fast path shifts the centre row band across all
		/// three block columns and redraws the uncovered rows. Row indexes are found through the
		/// left band, block 1,0.
		/// </summary>
		protected void ScrollY(int offset)
		{
			if (this.SlowCPU)
			{
				int[] oldColumns = GetVerticalScrollColumn();
				for (int i=0; i<3; i++)
				{
					if (oldColumns[i] > -1)
					{
						ScheduleRepaint(-1, 1, -1, oldColumns[i]);
					}
				}
				Repaint();
				StartInvalidate();
			}
			else
			{
				Graphics g = Graphics.FromImage(memoryBitmap);
				Graphics g2 = Graphics.FromImage(this.memoryBitmap2);

				g2.SetClip(new Rectangle(0,0, memoryBitmap.Width, memoryBitmap.Height));
				g.SetClip(new Rectangle(0,0, memoryBitmap.Width, memoryBitmap.Height));

				g2.DrawImage(memoryBitmap, 0, 0);

				// A shift taller than the centre band leaves nothing reusable, so everything is
				// redrawn.
				if (Math.Abs(offset)>gridSection[1,0].Height)  // alt blir uansett ugyldig. Bruk repaint
				{
					ScheduleRepaint(-1, -1, -1, -1);
					Repaint();
					g.Dispose();
					g2.Dispose();
					return;
				}

				// Negative offset moves the picture up; the rows from Bottom+offset to Bottom are
				// redrawn, and block row 2 is redrawn to cover any spill.
				if (offset < 0)
				{
					Rectangle rect = new Rectangle(gridSection[1,0].Left, gridSection[1,0].Top-offset, 
						gridSection[1,0].Width+gridSection[1,1].Width+gridSection[1,2].Width,
						gridSection[1,0].Height+offset);

					g2.DrawImage(memoryBitmap, gridSection[1,0].Left, gridSection[1,0].Top,  rect, GraphicsUnit.Pixel); 

					// 1. Finn de gridCells som skal repaintes.
					GridCellFromPoint(1,0, 0, gridSection[1,0].Bottom-1 );
					int bottom = currentRequest.rowIndex;
					GridCellFromPoint(1,0, 0, gridSection[1,0].Bottom+offset);
					int top = currentRequest.rowIndex;

					for (int i=top; i<=bottom;i++)
					{
						ScheduleRepaint(1,-1,i,-1);
					}
					ScheduleRepaint(2,-1,-1,-1);
				}
				else
				{
					Rectangle rect = new Rectangle(gridSection[1,0].Left, gridSection[1,0].Top, 
						gridSection[1,0].Width+gridSection[1,1].Width+gridSection[1,2].Width,
						gridSection[1,0].Height-Math.Abs(offset));

					g2.DrawImage(memoryBitmap, gridSection[1,0].Left, gridSection[1,0].Top+offset,  rect, GraphicsUnit.Pixel); 

					//1. Finn de gridCells som skal repaintes.
					GridCellFromPoint(1,0, 0, gridSection[1,0].Top);
					int top = currentRequest.rowIndex;
					GridCellFromPoint(1,0, 0, gridSection[1,0].Top+offset);
					for (int i=top; i<=currentRequest.rowIndex;i++)
					{
						ScheduleRepaint(1,-1,i,-1);
					}
				}

				g.DrawImage(memoryBitmap2, 0,0);
				g.Dispose();
				g2.Dispose();

				Repaint();
				StartInvalidate();
			}
		}

		#endregion

		#region Repaint

		/// <summary>
		/// Draws the scheduled cells into the buffer, or everything when the list is empty. The
		/// centre block goes first and the bands and corners after it, so fixed sections cover any
		/// cell that overflowed from the centre. Scroll offsets apply only along each band's
		/// scrolling axis. The buffer is then copied straight to the screen and the list cleared.
		/// </summary>
		public void Repaint()
		{
			Graphics g = memoryGraphics;
			if (g == null)
				return;
			
			if (repaintScheduleSize == 0)  // Tegn alt
			{
				g.SetClip(this.ClientRectangle);
				g.Clear(Color.White);
			}

			int offsetX = hScrollBar.Value*20;
			// Example: a vertical value of 3 with dpiFactorY 2 gives an offset of 3*16*2 = 96
			// pixels.
			int offsetY = (int)(vScrollBar.Value*16*dpiFactorY);

			currentRequest.gridFormat.CopyFrom(dataFormat);
			DrawGridSection(g, 1, 1, offsetX, offsetY);

			// The format is reloaded before each block so every block starts from its own default.
			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 0, 1, offsetX, 0);

			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 1, 0, 0, offsetY);
			
			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 1, 2, 0, offsetY);

			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 2, 1, offsetX, 0);

			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 0, 0, 0, 0);

			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 0, 2, 0, 0);

			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 2, 0, 0, 0);

			currentRequest.gridFormat.CopyFrom(headerFormat);
			DrawGridSection(g, 2, 2, 0, 0);

			using (Graphics screen = this.CreateGraphics())
				screen.DrawImage(memoryBitmap, 0, 0);

			repaintScheduleSize = 0;

			System.Windows.Forms.Cursor.Current = null;
		}

		#endregion

		#region CalculateTextRect
		/// <summary>
		/// Calculates a text  
		/// </summary>
		private RectangleF CalculateTextRect(Graphics g, float X, float CX, float Y, float CY, Font font, string text, HorizontalAlignment horizAlign, VerticalAlignment vertAlign)
		{
			// Computes the text rectangle for the chosen alignment. Example: Center in a cell 60
			// wide with text 40 wide gives offsetX 10, a rectangle from X+10 and width 50. Text
			// wider than the cell gives a negative offset and starts left of the cell; the cell
			// clip trims it.
			float offsetX = 0;
			float offsetY = 0;

			SizeF textSize = g.MeasureString(text, font);

			if (horizAlign == HorizontalAlignment.Left)
			{
				offsetX = 1;
			}
			else if (horizAlign == HorizontalAlignment.Center)
			{
				offsetX = (CX-textSize.Width)/2;
			}
			else if (horizAlign == HorizontalAlignment.Right)
			{
				offsetX = CX-textSize.Width;
			}

			if (vertAlign == VerticalAlignment.Top)
			{
				offsetY = 1;
			}
			else if (vertAlign == VerticalAlignment.Middle)
			{
				offsetY = (CY-textSize.Height)/2;
			}
			else if (vertAlign == VerticalAlignment.Bottom)
			{
				offsetY = CY-textSize.Height ;
			}

			return new RectangleF( X+offsetX, Y+offsetY, CX-offsetX, CY-offsetY);
		}

		#endregion

		#region Events

		private void vScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			// Example: the value rises from 4 to 6, giving offset (4-6)*16 = -32, so the picture
			// moves up 32 pixels.
			ScrollY((vScrollPrev - vScrollBar.Value)*16);
			vScrollPrev = vScrollBar.Value;

			// Editors are hidden because they would no longer sit over their cell.
			HideControls();
		}

		private void hScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			ScrollX((hScrollPrev - hScrollBar.Value)*20);
			hScrollPrev= hScrollBar.Value;

			HideControls();
		}

		/// <summary>
		/// Hides the editors without committing them, so text typed into a hidden text box is not
		/// written back.
		/// </summary>
		private void HideControls()
		{
			if (this.textBox.Visible)
				this.textBox.Visible = false;

			if (this.editButton.Visible)
				this.editButton.Visible = false;

			if (this.comboBox.Visible)
				this.comboBox.Visible = false;
		}

		#region SlowCPU
		
		public bool SlowCPU
		{
			get
			{
				return slowCPU;
			}

			set
			{
				slowCPU = value;
			}
		}

		#endregion

		#region Suspend and resume repaint
		public void SuspendDrawing()
		{
			this.invalidateTimer.Enabled = false;
			this.repaintSuspended = true;
		}

		public void ResumeDrawing()
		{
			// The next tick repaints at once if the last StartInvalidate is more than 200 ms old.
			this.invalidateTimer.Enabled = true;
			this.repaintSuspended = false;
		}
		#endregion

		/// <summary>
		/// Polls until 200 ms have passed since the last StartInvalidate, then stops itself and
		/// repaints. Visible editors are moved by the scroll change since the previous tick
		/// repaint; for example, the horizontal value going from 2 to 3 moves them 20 pixels left.
		/// </summary>
		private void invalidateTimer_Tick(object sender, System.EventArgs e)
		{
			if (repaintSuspended)
				return;

			if (System.Environment.TickCount-this.lastInvalidateTick<200)
				return;

			invalidateTimer.Enabled = false;

			Repaint();

			if (this.editButton.Visible)
				this.editButton.Location = new Point(editButton.Location.X+(oldHScrollBarValue-hScrollBar.Value)*20, editButton.Location.Y+(oldVScrollBarValue-vScrollBar.Value)*16);

			if (this.textBox.Visible)
				this.textBox.Location = new Point(textBox.Location.X+(oldHScrollBarValue-hScrollBar.Value)*20, textBox.Location.Y+(oldVScrollBarValue-vScrollBar.Value)*16);

			if (this.comboBox.Visible)
				this.comboBox.Location = new Point(comboBox.Location.X+(oldHScrollBarValue-hScrollBar.Value)*20, comboBox.Location.Y+(oldVScrollBarValue-vScrollBar.Value)*16);

			this.oldVScrollBarValue = vScrollBar.Value ;
			this.oldHScrollBarValue= hScrollBar.Value;
		}

		#endregion

		#region GridCellFromPoint
		
		/// <summary>
		/// Hit-tests one section: if the point lies in it, its cells are walked with the section's
		/// scroll offsets until one contains the point. On a hit the request is filled by
		/// RequestCell and cellBounds is set. On a miss row and column become -1; block indexes may
		/// already have been changed if the point fell inside the section.
		/// </summary>
		private bool GridCellFromPoint(int blockRow, int blockColumn, int pointX, int pointY)
		{
			Rectangle r = new Rectangle(pointX, pointY, 1, 1);
			if (gridSection[blockRow,blockColumn].IntersectsWith(r))
			{
				currentRequest.blockRowIndex		= blockRow;
				currentRequest.blockColumnIndex	= blockColumn;

				int offsetX = 0;
				int offsetY = 0;

				if (blockRow == 1)
					offsetY = (int)(vScrollBar.Value*16*dpiFactorY+0.5f);
	        
				if (blockColumn == 1)
					offsetX = hScrollBar.Value*20;

				int currentY = gridSection[blockRow,blockColumn].Top-offsetY;
				for (int currentRow=0; currentRow<blockRowDimesions[blockRow,0]; currentRow++)
				{
					int currentX =  gridSection[blockRow,blockColumn].Left-offsetX;
					for (int currentColumn = 0; currentColumn < blockColumnDimesions[blockColumn,0]; currentColumn++)
					{
						currentRequest.columnIndex = currentColumn;
						currentRequest.rowIndex = currentRow;

						Rectangle test = new Rectangle(currentX, currentY, GetColumnWidth(), GetRowHeight());
						if (test.IntersectsWith(r))
						{
							RequestCell();
							currentRequest.cellBounds = test;
							return true;
						}
						currentX+= GetColumnWidth();
					}
					currentY+=GetRowHeight();
				}
			}
			currentRequest.columnIndex = -1;
			currentRequest.rowIndex = -1;

			return false;
		}

		#endregion

		#region GridCellFromPoint
		
		/// <summary>
		/// Tries the nine sections at the last recorded pointer position and stops at the first
		/// hit, thanks to the short-circuiting &amp;&amp;.
		/// </summary>
		private bool GridCellFromPoint()
		{
			if ( !GridCellFromPoint(0, 0, pointX, pointY) && 					
				!GridCellFromPoint(0, 2, pointX, pointY) && 
				!GridCellFromPoint(2, 0, pointX, pointY) && 
				!GridCellFromPoint(2, 2, pointX, pointY) && 
				!GridCellFromPoint(0, 1, pointX, pointY) && 
				!GridCellFromPoint(1, 0, pointX, pointY) && 
				!GridCellFromPoint(1, 1, pointX, pointY) &&
				!GridCellFromPoint(2, 1, pointX, pointY) &&
				!GridCellFromPoint(1, 2, pointX, pointY) )
				return false;

			return true;
		}
		#endregion

		private void menu_Popup(object sender, System.EventArgs e)
		{
			ContextMenuPopUp();
		}

		/// <summary>
		/// Last pointer position; Click carries no coordinates, so CEGrid_Click and the long-press
		/// timer read these.
		/// </summary>
		private int pointX;

		private int pointY;
	
		private void CEGrid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pointX = e.X;
			pointY = e.Y;

			contextMenuTimer.Enabled = true;
		}

		private void CEGrid_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pointX = e.X;
			pointY = e.Y;
		}

		private void CEGrid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pointX = e.X;
			pointY = e.Y;

			// Stopping the timer here keeps a short tap from opening the context menu.
			contextMenuTimer.Enabled = false;
		}

		/// <summary>
		/// Handles a long press: the pressed cell is clicked, and in the centre band its row
		/// becomes the only selected row and block row 1 is redrawn. Showing the menu raises Popup,
		/// so the handler fills it using the request for the pressed cell. On a miss RequestCell
		/// just clears the flags, since the indexes are -1.
		/// </summary>
		private void contextMenuTimer_Tick(object sender, System.EventArgs e)
		{
			contextMenuTimer.Enabled = false;

			if (GridCellFromPoint())
			{
				RequestCell();
				CellClick();

				if (currentRequest.blockRowIndex == 1)
				{
					ClearRowSelection();
					SelectRow(currentRequest.rowIndex);
					ScheduleRepaint(1,-1, -1, -1);
					StartInvalidate();
				}
			}
			else
			{
				RequestCell();
			}
			menu.Show(this, new Point(pointX, pointY));
		}

		public void SetCurSel(int row, int column)
		{
			this.currentCellRow = row ;
			this.currentCellColumn = column;
		}

		/// <summary>
		/// X holds the column and Y the row.
		/// </summary>
		public Point CurrentCell
		{
			get
			{
				return new Point(this.currentCellColumn, this.currentCellRow);
			}
			set
			{
				this.SetCurSel(value.Y, value.X);
			}
		}

		public bool IsCellSelected
		{
			get
			{
				return this.currentCellRow != -1;
			}
		}

		private int currentCellRow;
		private int currentCellColumn;
		#region Row selections

		/// <summary>
		/// The selection methods index selectedRows, which ResizeGrid sizes to the centre block's
		/// row count; negative indexes are ignored.
		/// </summary>
		public void ClearRowSelection()
		{
			for (int i=0; i<selectedRows.Length; i++)
			{
				selectedRows[i] = false;
			}
		}

		public void SelectAllRows()
		{
			for (int i=0; i<selectedRows.Length; i++)
			{
				selectedRows[i] = true;
			}
		}

		public void SelectRow(int rowIndex)
		{
			if (rowIndex >= 0)
			{
				selectedRows[rowIndex] = true;
			}
		}

		public void DeselectRow(int rowIndex)
		{
			if (rowIndex >= 0)
			{
				selectedRows[rowIndex] = false;
			}
		}

		public bool IsRowSelected(int rowIndex)
		{
			return ((rowIndex >= 0) && selectedRows[rowIndex]);
		}

		public void ToggleRowSelection(int rowIndex)
		{
			if (rowIndex >= 0)
			{
				selectedRows[rowIndex] = !selectedRows[rowIndex];
			}
		}

		/// <summary>
		/// Counts the selected rows first, then fills an array of that size in ascending order;
		/// flags F,T,F,T give {1, 3}.
		/// </summary>
		public int[] SelectedRowIndexes
		{
			get
			{
				int noOfSelectedRows = 0;
				for (int i = 0; i < selectedRows.Length; i++)
				{
					if (selectedRows[i])
					{
						noOfSelectedRows++;
					}
				}

				int[] indexes = new int[noOfSelectedRows];
				int current = 0;
				for (int i = 0; i < selectedRows.Length; i++)
				{
					if (selectedRows[i])
					{
						indexes[current++] = i;
					}
				}

				return indexes;
			}
		}


		#endregion

		#region CEGrid_Click
		
		/// <summary>
		/// Handles a tap on a cell. Any open text box or combo box is committed first, using the
		/// editor's own position to find its cell and then restoring the request. The editors
		/// requested by the tapped cell's format are opened over its bounds. A checkbox cell flips
		/// "false" to "true" and any other text to "false". A tap outside every cell commits and
		/// hides the open editors.
		/// </summary>
		private void CEGrid_Click(object sender, System.EventArgs e)
		{
			if ( GridCellFromPoint() ) 
			{
				RequestCell();
				CellClick();

				if (currentRequest.gridFormat.hasEditButton) 
				{
					// The edit button sits at the top-right corner of the cell.
					editButton.Location = new Point(currentRequest.cellBounds.Right-editButton.Width, currentRequest.cellBounds.Top);
					editButton.Visible  = true;
				}
				else
				{
					editButton.Visible  = false;
				}

				if (textBox.Visible) 
				{
					SetCellText();
				}

				if (comboBox.Visible) 
				{
					SetComboBoxValue();
				}

				if (currentRequest.gridFormat.hasTextBox) 
				{
					textBox.Location = new Point(currentRequest.cellBounds.Left, currentRequest.cellBounds.Top);
					this.textBoxGridFormat.CopyFrom(currentRequest.gridFormat);

					textBox.Size     = new Size(currentRequest.cellBounds.Width, currentRequest.cellBounds.Height);
					textBox.textBox.TextAlign = currentRequest.gridFormat.horizontalAlignment;
					textBox.textBox.Text = currentRequest.text;
					textBox.textBox.Focus();
					textBox.textBox.SelectAll();
					textBox.Visible = true;
				}

				if (currentRequest.gridFormat.hasComboBox) 
				{
					comboBox.Location = new Point(currentRequest.cellBounds.Left, currentRequest.cellBounds.Top);
					comboBox.Size     = new Size(currentRequest.cellBounds.Width, currentRequest.cellBounds.Height);
					comboBox.Items.Clear();
					// The combo box is still hidden while the handler fills it, so
					// comboBox_SelectedIndexChanged ignores those changes.
					InitializeComboBox();
					comboBox.Visible  = true;
				}

				if (currentRequest.gridFormat.hasCheckBox) 
				{
					SetCellText((currentRequest.text == "false")? "true":"false");
				}
                

				StartInvalidate();
			}
			else
			{
				if (textBox.Visible) 
				{
					SetCellText();
					textBox.Visible = false;
				}

				if (comboBox.Visible) 
				{
					SetComboBoxValue();
					comboBox.Visible = false;
				}

				if (editButton.Visible)
				{
					editButton.Visible = false;
				}

				StartInvalidate();
			}
		}

		#endregion

		private void editButton_Click(object sender, System.EventArgs e)
		{
			EditButtonClick();
		}

		#region textBox events
		
		/// <summary>
		/// Cancel hides the editor without calling SetCellText.
		/// </summary>
		private void textBox_OnCancel(object sender, EventArgs e)
		{
			textBox.Visible=false;
		}

		private void textBox_OnOK(object sender, EventArgs e)
		{
			SetCellText();
		}

		/// <summary>
		/// Static and shared by all grids: used for scroll bar sizes at construction and for
		/// vertical pixel offsets.
		/// </summary>
		public static float dpiFactorX = 1;

		public static float dpiFactorY = 1;

		#endregion

		#region DrawCell
		public void DrawCell(Graphics g)
		{
			if (OnDrawCell != null) 
			{
				OnDrawCell(this, currentRequest, g);
			}
		}

		#endregion

		#region OnScrollRequest
		/// <summary>
		/// Without a handler, three -1 entries are returned, so the slow ScrollY path schedules
		/// nothing.
		/// </summary>
		public int[] GetVerticalScrollColumn()
		{
			if (OnGetVerticalScrollColumn != null) 
			{
				return OnGetVerticalScrollColumn();
			}

			return new int[]{-1, -1, -1};
		}

		#endregion

		#region OnGetColumnCount
		/// <summary>
		/// These getters read block, row and column from currentRequest, so callers set those
		/// first; without a handler they return 0, leaving blocks empty or zero-sized.
		/// </summary>
		public int GetColumnCount()
		{
			if (OnGetColumnCount != null) 
			{
				return OnGetColumnCount(this, currentRequest);
			}

			return 0;
		}

		#endregion

		#region OnGetRowCount
		public int GetRowCount()
		{
			if (OnGetRowCount != null) 
			{
				return OnGetRowCount(this, currentRequest);
			}

			return 0;
		}

		#endregion

		#region OnGetRowHeight

		public int GetRowHeight()
		{
			if (OnGetRowHeight != null) 
			{
				return OnGetRowHeight(this, currentRequest);
			}

			return 0;
		}

		#endregion

		#region OnGetColumnWidth
		public int GetColumnWidth()
		{
			if (OnGetColumnWidth != null) 
			{
				return OnGetColumnWidth(this, currentRequest);
			}

			return 0;
		}

		#endregion

		#region OnRequestCell
		/// <summary>
		/// Sets isCurrentCell and isRowSelected only for the centre block, then lets the handler
		/// fill text and format. Requests with a -1 row or column reach no handler. The result is
		/// always 0.
		/// </summary>
		public int RequestCell()
		{
			// Variabel set to value true if the cell is the current cell selected
			currentRequest.isCurrentCell = false;
			currentRequest.isRowSelected = false;

			if (currentRequest.columnIndex == -1 || currentRequest.rowIndex == -1)
			{
				return 0;
			}

			if (currentRequest.blockRowIndex == 1 && currentRequest.blockColumnIndex == 1)
			{
				if (currentRequest.rowIndex == currentCellRow && 
					currentRequest.columnIndex == currentCellColumn)
				{
					currentRequest.isCurrentCell = true;
				}

				currentRequest.isRowSelected = IsRowSelected(currentRequest.rowIndex);
			}

			if (OnRequestCell != null) 
			{
				OnRequestCell(this, currentRequest);
			}

			return 0;
		}

		#endregion

		#region OnContextMenuPopUp
		
		/// <summary>
		/// Items are cleared each time, and the menu travels in the request so the handler can add
		/// entries.
		/// </summary>
		public void ContextMenuPopUp()
		{
			this.menu.MenuItems.Clear();
			currentRequest.contextMenu = menu;

			if (OnContextMenuPopUp != null) 
			{
				OnContextMenuPopUp(this, currentRequest);
			}

		}

		#endregion
			
		#region OnCellClick
		
		public void CellClick()
		{
			if (OnCellClick != null) 
			{
				OnCellClick(this, currentRequest);
			}
		}

		#endregion

		#region OnEditButtonClick
		
		/// <summary>
		/// The point used is the button's top-left corner, which lies inside the cell it was placed
		/// on in CEGrid_Click.
		/// </summary>
		public void EditButtonClick()
		{
			// Fake et punkt i knappen
			if (OnEditButtonClick != null) 
			{
				GridCellFromPoint(1,1,editButton.Location.X,editButton.Location.Y);
				RequestCell();
				OnEditButtonClick(this, currentRequest);
			}
		}

		#endregion

		#region OnSetCellText
		
		/// <summary>
		/// Commits the text box. The request is saved, the cell under the box's top-left corner
		/// (placed at the cell's Left, Top) is looked up, and its text is replaced with the typed
		/// text. Float cells get the culture's decimal separator. The cell is scheduled for redraw
		/// and the request restored. Without a handler nothing happens, and the box stays visible.
		/// </summary>
		public void SetCellText()
		{
			if (OnSetCellText != null) 
			{
				tempGridRequest.CopyFrom(currentRequest);
 
				GridCellFromPoint(1,1,textBox.Location.X,textBox.Location.Y);
				RequestCell();

				currentRequest.text = textBox.textBox.Text;
				if (currentRequest.gridFormat.dataType == typeof(float)) 
				{
					currentRequest.text = ConvertDecimalSeparator(textBox.textBox.Text);
				}
				OnSetCellText(this, currentRequest);
				textBox.Visible=false;

				//Hide Pocket PC sip
				this.inputPanel.Enabled = false;
				ScheduleRepaint(1,1,currentRequest.rowIndex,currentRequest.columnIndex);

				currentRequest.CopyFrom(tempGridRequest);

			}
		}

		/// <summary>
		/// Uses the request as it stands, so it applies to the cell last hit-tested, as in the
		/// checkbox toggle.
		/// </summary>
		public void SetCellText(string text)
		{
			if (OnSetCellText != null) 
			{
				currentRequest.text = text;
				OnSetCellText(this, currentRequest);
				ScheduleRepaint(1,1,currentRequest.rowIndex,currentRequest.columnIndex);
			}
		}

		#endregion

		#region OnSetComboBoxValue
		/// <summary>
		/// Same save, look up and restore pattern as SetCellText, using the combo box's top-left
		/// corner to find its cell.
		/// </summary>
		public void SetComboBoxValue()
		{
			if (OnSetComboBoxValue != null) 
			{
				tempGridRequest.CopyFrom(currentRequest);
				
				GridCellFromPoint(1,1,comboBox.Location.X,comboBox.Location.Y);
				RequestCell();
				OnSetComboBoxValue(this, currentRequest);
				comboBox.Visible=false;

				ScheduleRepaint(1,1,currentRequest.rowIndex,currentRequest.columnIndex);

				currentRequest.CopyFrom(tempGridRequest);
			}
		}

		#endregion

		#region InitializeComboBox

		public void InitializeComboBox()
		{
			if (OnInitializeComboBox != null) 
			{
				OnInitializeComboBox(this, currentRequest);
			}
		}

		#endregion

		#region SelectedIndexChanged
		
		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores changes while hidden, which covers the clearing and filling done before the
			// box is shown.
			if (!comboBox.Visible) 
				return;

			this.SetComboBoxValue();
			StartInvalidate();
				
		}

		#endregion

		#region Convert decimal separator

		/// <summary>ConvertDecimalSeparator
		/// Det skal alltid regnes med '.', og det kan forekomme når '#' skal brukes i skift tabellen.
		/// </summary>
		/// <param name="text">the string</param>
		/// <returns>a modified string.</returns>
		public string ConvertDecimalSeparator(string text)
		{
			// Rewrites the text to the current culture's separator: with "," as separator "3.5"
			// becomes "3,5", with "." as separator "3,5" becomes "3.5", and any other separator
			// leaves the text unchanged.
			string retVal = "";
			string decSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			if (decSep == ",")
			{
				retVal = text.Replace(".", ",");
			} else if (decSep == ".")
			{
				retVal = text.Replace(",", ".");
			} else
			{
				retVal = text;
			}

			return retVal;
		}

		#endregion

		/// <summary>
		/// Validates each change against the edited cell's dataType by parsing it. A failed parse
		/// calls RestoreContent, and SaveContent runs after every check. Empty text and string
		/// cells are not checked. Any dataType other than string, float, int or short throws.
		/// </summary>
		private void textBox_TextChanged(object sender, EventArgs e)
		{
			if (this.textBox.textBox.Text != "" && this.textBoxGridFormat.dataType != typeof(string))
			{
				if (this.textBoxGridFormat.dataType == typeof(float))
				{
					try 
					{
						float.Parse(ConvertDecimalSeparator(textBox.textBox.Text));
					} 
					catch (Exception) 
					{
						textBox.RestoreContent();
					}  
				}
				else if (this.textBoxGridFormat.dataType == typeof(int))
				{
					try 
					{
						int.Parse(textBox.textBox.Text);
					} 
					catch (Exception) 
					{
						textBox.RestoreContent();
					}  
				}
				else if (this.textBoxGridFormat.dataType == typeof(short))
				{
					try 
					{
						short.Parse(textBox.textBox.Text);
					} 
					catch (Exception) 
					{
						textBox.RestoreContent();
					}  
				}
				else
				{
					throw new Exception("dataformat dekkes ikke av denne funksjonen");
				}
			}

			textBox.SaveContent();
		}

	}

	#endregion
}
