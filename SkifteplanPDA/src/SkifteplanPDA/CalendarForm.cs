/*
 * A month picker dialog. Year and the month combo choose a month, and GenerateCalendarData fills
 * six-row tables with week numbers and day numbers starting at the Monday on or before the 1st.
 * grid.ResizeGrid then makes the grid pull counts, sizes and cell text back through the grid_On
 * handlers. Clicking a day sets SelectedDate, which moves Year and Month to that date and
 * regenerates so the highlight follows. The two menu items end the dialog through DialogResult,
 * and SelectedDate holds the choice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Garnovia.Components.Controls;

namespace SkifteplanPDA
{
	public class CalendarForm : System.Windows.Forms.Form
	{
		public NumericUpDown Year;
		private ComboBox MonthCombo;
		private CEGrid grid;
		/// <summary>
		/// One row per shown week; column 0 holds the week number and columns 1 to 7 hold Monday to
		/// Sunday, so cell lookups add 1 to the grid's column index; the two bool tables share this
		/// layout.
		/// </summary>
		private string[,] calendarData = new string[6, 8];
		private bool[,] isCurrentMonth = new bool[6, 8];
		private bool[,] isDateSelected = new bool[6, 8];
		/// <summary>
		/// One past the last row whose Monday lies in the shown month, so 4 to 6 once data is
		/// generated; it is 6 for a 31-day month starting on a Sunday.
		/// </summary>
		private int weekCount;
		private int month = 1;
		private MainMenu mainMenu1;
		private Timer invalidateTimer;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private Panel panel1;
		private Button button3;
		private Button button2;
		private Button button1;
		/// <summary>
		/// MinValue means no date is chosen yet, and it never matches a shown day.
		/// </summary>
		private DateTime selectedDate = DateTime.MinValue;

		public int Month
		{
			get { return month; }
			// Value must be 1 to 12 to index the combo's items. The grid is null while the
			// constructor and designer first set this, so regeneration waits until it exists.
			// Every assignment regenerates, even to the same month, which is what refreshes the
			// selection highlight.
			set
			{
				month = value;
				MonthCombo.SelectedIndex = value - 1;
				if (grid != null)
				{
					GenerateCalendarData();
					grid.ResizeGrid();
				}
			}
		}

		public DateTime SelectedDate
		{
			get { return selectedDate; }
			// Setting Year.Value first regenerates through Year_ValueChanged with the old month;
			// assigning Month then regenerates again with both parts right. A year outside the
			// control's 1965 to 2099 range is dropped by the catch, leaving the shown year.
			set
			{
				selectedDate = value;
				if (value != DateTime.MinValue)
				{
					try
					{
						Year.Value = selectedDate.Year;
					}
					catch (Exception) { }
					Month = selectedDate.Month;
				}
				else
				{
					// Clearing the selection returns to today's month, keeping the year unchanged
					// if it is out of range.
					if (DateTime.Now.Year >= Year.Minimum && DateTime.Now.Year <= Year.Maximum)
						Year.Value = DateTime.Now.Year;
					Month = DateTime.Now.Month;
				}
			}
		}

		public CalendarForm()
		{
			InitializeComponent();
			Year.Value = DateTime.Now.Year;
			Month = DateTime.Now.Month;

			grid = new CEGrid("komponent");
			grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// Margins are scaled by the DPI factors and rounded by adding 0.5 before truncation;
			// at factor 2 the width loses 20 pixels.
			grid.Size = new Size(
				this.Bounds.Width - (int)((10f * GridHandler.dpiFactorX) + 0.5f),
				this.Bounds.Height - (int)((100f * GridHandler.dpiFactorY) + 0.5f));
			grid.Location = new Point(
				(int)((5f * GridHandler.dpiFactorX) + 0.5f),
				(int)((40f * GridHandler.dpiFactorY) + 0.5f));
			grid.Visible = true;
			grid.vScrollBar.Visible = false;
			grid.hScrollBar.Visible = false;
			grid.Resize += new EventHandler(grid_Resize);
			this.Controls.Add(grid);
			grid.OnCellClick += new GridRequestHandler(grid_OnCellClick);
			grid.OnGetColumnCount += new GridRequestHandler(grid_OnGetColumnCount);
			grid.OnGetColumnWidth += new GridRequestHandler(grid_OnGetColumnWidth);
			grid.OnGetRowCount += new GridRequestHandler(grid_OnGetRowCount);
			grid.OnGetRowHeight += new GridRequestHandler(grid_OnGetRowHeight);
			grid.OnRequestCell += new GridRequestHandler(grid_OnRequestCell);

			// The handlers must be attached before this, since ResizeGrid asks them for counts and
			// sizes.
			GenerateCalendarData();
			grid.ResizeGrid();
		}

		private void grid_Resize(object sender, EventArgs e)
		{
			grid.ResizeGrid();
		}
		
		/// <summary>
		/// Steps forward past a Friday, Saturday or Sunday 1 January to the next Monday, otherwise
		/// back to the Monday on or before it, so week 1 holds the year's first Thursday. A
		/// Thursday 1 January gives Monday 29 December of the year before.
		/// </summary>
		private DateTime Week1Date(int year)
		{
			DateTime date = new DateTime(year, 1, 1);
			while (date.DayOfWeek == DayOfWeek.Friday ||
				date.DayOfWeek == DayOfWeek.Saturday ||
				date.DayOfWeek == DayOfWeek.Sunday)
				date = date.AddDays(1);

			while (date.DayOfWeek != DayOfWeek.Monday)
				date = date.AddDays(-1);
			return date;
		}
		
		private int WeekNumber(DateTime date)
		{
			// Whole weeks since that Monday, truncated, plus one; 10 days after it gives 10/7 + 1
			// = 2.
			TimeSpan days = date - Week1Date(date.Year);
			int number = (int)((days.TotalDays) / 7 + 1);
			// From 29 December on, the date is reported as week 1.
			if (date.Month == 12 && date.Day >= 29)
				number = 1;
			return number;
		}

		/// <summary>
		/// Monday shown in row 0; cell clicks count days forward from it.
		/// </summary>
		DateTime firstDate;

		private void GenerateCalendarData()
		{
			DateTime firstDay = new DateTime((int)Year.Value, Month, 1);
			DateTime currentDate = firstDay;
			while (currentDate.DayOfWeek != DayOfWeek.Monday)
				currentDate = currentDate.AddDays(-1);
			firstDate = currentDate;
			weekCount = 0;
			for (int row = 0; row < 6; row++)
			{
				calendarData[row, 0] = WeekNumber(currentDate).ToString();
				// Only a row's Monday is tested, and rows with in-month Mondays follow one
				// another, so weekCount ends at the last of them.
				if (currentDate.Month == firstDay.Month)
					weekCount = row + 1;
				for (int col = 0; col < 7; col++)
				{
					isCurrentMonth[row, col + 1] = (currentDate.Month == firstDay.Month);
					calendarData[row, col + 1] = currentDate.Day.ToString();
					// Compares the date part only, as text, so any time of day on SelectedDate is
					// ignored.
					if (currentDate.ToString("yyyyMMdd") == SelectedDate.ToString("yyyyMMdd"))
					{
						isDateSelected[row, col + 1] = true;
					}
					else
					{
						isDateSelected[row, col + 1] = false;
					}
					currentDate = currentDate.AddDays(1);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer
		private void InitializeComponent()
		{
			this.MonthCombo = new System.Windows.Forms.ComboBox();
			this.Year = new System.Windows.Forms.NumericUpDown();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.invalidateTimer = new System.Windows.Forms.Timer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// MonthCombo
			// 
			this.MonthCombo.Items.Add("Januar");
			this.MonthCombo.Items.Add("Februar");
			this.MonthCombo.Items.Add("Mars");
			this.MonthCombo.Items.Add("April");
			this.MonthCombo.Items.Add("Mai");
			this.MonthCombo.Items.Add("Juni");
			this.MonthCombo.Items.Add("Juli");
			this.MonthCombo.Items.Add("August");
			this.MonthCombo.Items.Add("September");
			this.MonthCombo.Items.Add("Oktober");
			this.MonthCombo.Items.Add("November");
			this.MonthCombo.Items.Add("Desember");
			this.MonthCombo.Location = new System.Drawing.Point(16, 8);
			this.MonthCombo.Name = "MonthCombo";
			this.MonthCombo.Size = new System.Drawing.Size(88, 22);
			this.MonthCombo.TabIndex = 3;
			this.MonthCombo.SelectedIndexChanged += new System.EventHandler(this.MonthCombo_SelectedIndexChanged);
			// 
			// Year
			// 
			this.Year.Location = new System.Drawing.Point(112, 8);
			this.Year.Maximum = new decimal(new int[] {
            2099,
            0,
            0,
            0});
			this.Year.Minimum = new decimal(new int[] {
            1965,
            0,
            0,
            0});
			this.Year.Name = "Year";
			this.Year.Size = new System.Drawing.Size(72, 22);
			this.Year.TabIndex = 2;
			this.Year.Value = new decimal(new int[] {
            1965,
            0,
            0,
            0});
			this.Year.ValueChanged += new System.EventHandler(this.Year_ValueChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Fullført";
			this.menuItem1.Click += new System.EventHandler(this.OK_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Avbryt";
			this.menuItem2.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// invalidateTimer
			// 
			this.invalidateTimer.Interval = 200;
			this.invalidateTimer.Tick += new System.EventHandler(this.invalidateTimer_Tick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.button3);
			this.panel1.Controls.Add(this.button2);
			this.panel1.Controls.Add(this.button1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 226);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 42);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(46, 1);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(33, 33);
			this.button3.TabIndex = 9;
			this.button3.Text = "O";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(85, 1);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(33, 33);
			this.button2.TabIndex = 8;
			this.button2.Text = ">";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(9, 1);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(31, 33);
			this.button1.TabIndex = 7;
			this.button1.Text = "<";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// CalendarForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.Year);
			this.Controls.Add(this.MonthCombo);
			this.Menu = this.mainMenu1;
			this.Name = "CalendarForm";
			this.Text = "SkifteplanPDA dato";
			this.Load += new System.EventHandler(this.CalendarForm_Load);
			this.Resize += new System.EventHandler(this.CalendarForm_Resize);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		private int grid_OnCellClick(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockColumnIndex == 1 && gridRequest.blockRowIndex == 1)
			{
				// Day cells are counted from firstDate; row 2, column 3 is 17 days on. A grey cell
				// selects a date in another month, and SelectedDate then moves Month and possibly
				// Year to it.
				int days = gridRequest.rowIndex * 7 + gridRequest.columnIndex;
				SelectedDate = firstDate.AddDays(days);
			}
			return 0;
		}

		private int grid_OnGetColumnCount(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockColumnIndex == 0)
				return 1;
			else if (gridRequest.blockColumnIndex == 1)
				return 7;
			return 0;
		}

		private int grid_OnGetColumnWidth(object sender, GridRequest gridRequest)
		{
			// The week-number column is a fixed 26 pixels; the seven day columns share the rest,
			// and integer division drops the remainder (204 / 7 = 29, 1 pixel left).
			if (gridRequest.blockColumnIndex == 0)
				return 26;
			return (grid.Width - 26) / 7;
		}

		private int grid_OnGetRowCount(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 0)
				return 1;
			else if (gridRequest.blockRowIndex == 1)
				return weekCount;
			return 0;
		}

		private int grid_OnGetRowHeight(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 0)
				return 20;
			// weekCount is at least 4 after generation, so the divisor is never zero.
			return (grid.Height - 20) / weekCount;
		}

		private int grid_OnRequestCell(object sender, GridRequest gridRequest)
		{
			gridRequest.gridFormat.horizontalAlignment = HorizontalAlignment.Center;
			gridRequest.gridFormat.verticalAlignment = VerticalAlignment.Middle;

			if (gridRequest.blockColumnIndex == 0 && gridRequest.blockRowIndex == 0)
			{
				gridRequest.text = "Uke";
			}
			else if (gridRequest.blockColumnIndex == 1 && gridRequest.blockRowIndex == 0)
			{
				switch (gridRequest.columnIndex)
				{
				case 0: gridRequest.text = "Man"; break;
				case 1: gridRequest.text = "Tir"; break;
				case 2: gridRequest.text = "Ons"; break;
				case 3: gridRequest.text = "Tor"; break;
				case 4: gridRequest.text = "Fre"; break;
				case 5:
					gridRequest.text = "Lør";
					gridRequest.gridFormat.textColor = Color.FromArgb(0x00, 0x00, 0xff);
					break;
				case 6:
					gridRequest.text = "Søn";
					gridRequest.gridFormat.textColor = Color.FromArgb(0xff, 0x00, 0x00);
					break;
				}
			}
			else if (gridRequest.blockColumnIndex == 0 && gridRequest.blockRowIndex == 1)
			{
				gridRequest.text = calendarData[gridRequest.rowIndex, 0];
			}
			else if (gridRequest.blockColumnIndex == 1 && gridRequest.blockRowIndex == 1)
			{
				gridRequest.text = calendarData[gridRequest.rowIndex, gridRequest.columnIndex + 1];
				if (!isCurrentMonth[gridRequest.rowIndex, gridRequest.columnIndex + 1])
					gridRequest.gridFormat.backColor = Color.LightGray;
				if (gridRequest.columnIndex == 5)
				{
					gridRequest.gridFormat.textColor = Color.FromArgb(0x00, 0x00, 0xff);
				}
				else if (gridRequest.columnIndex == 6)
				{
					gridRequest.gridFormat.textColor = Color.FromArgb(0xff, 0x00, 0x00);
				}
				// Checked last so the selection colours replace both the grey background and the
				// weekend text colour.
				if (isDateSelected[gridRequest.rowIndex, gridRequest.columnIndex + 1])
				{
					gridRequest.gridFormat.backColor = Color.Blue;
					gridRequest.gridFormat.textColor = Color.LightGray;
				}
			}
			return 0;
		}

		private void MonthCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Month = MonthCombo.SelectedIndex + 1;
		}

		private void Year_ValueChanged(object sender, System.EventArgs e)
		{
			// Null while InitializeComponent sets Year's initial value.
			if (grid != null)
			{
				GenerateCalendarData();
				grid.ResizeGrid();
			}
		}

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void OK_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void CalendarForm_Load(object sender, EventArgs e)
		{
			// Clear the wait cursor
			Cursor.Current = null;
		}

		private void invalidateTimer_Tick(object sender, EventArgs e)
		{
			// Stops itself first, so each enabling gives one repaint after the 200 ms interval.
			invalidateTimer.Enabled = false;
			grid.Repaint();
		}

		private void CalendarForm_Resize(object sender, EventArgs e)
		{
		}

        private void button1_Click(object sender, EventArgs e)
        {
            // The arrows stop at January and December and never change the year.
            if (Month > 1)
            {
                Month--;
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Only the month moves to today's; Year keeps its shown value.
            Month = DateTime.Now.Month;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (Month < 12)
            {
                Month++;
            }
        }
    }
}
