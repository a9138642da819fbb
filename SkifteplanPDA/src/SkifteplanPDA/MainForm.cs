/*
 * Main window with one tab for the Skifter grid and one tab per detail grid handler. When
 * app.ShowLogAndDatabaseTabs is set, it also has a log tab and a tab that shows any table of the
 * dataset. The rows selected in the Skifter tab are passed to every detail handler as
 * SelectedParentRows. A timer calls app.Execute every Garnovia.Interval.Insert milliseconds, and
 * the app answers through two events: OnFileUpdated reloads the plan, and OnDatasetIsDirty marks
 * the title with "*". The Lagre menu saves the plan to folder, as does closing with unsaved
 * changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Lantanix.Skifteplan;
using Garnovia.Components.Controls;

namespace SkifteplanPDA
{
	public class MainForm : System.Windows.Forms.Form
	{
		private ApplicationLogic app;
		private string folder;
		private bool dirty;
		private MainMenu mainMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private TabControl tabControl1;
		private Timer timer1;
		private SkifteGridHandler skifteHandler;
		private SkifteplanDetailGridHandler[] detailHandlers;
		private CalendarForm calendarForm;
		/// <summary>
		/// Starts as an empty array, not null, so the handlers get a valid array before anything is
		/// chosen.
		/// </summary>
		private DataRow[] selectedSkifter = new DataRow[0];
		private ListBox logListBox;
		private ComboBox tableComboBox;
		private DataGrid dataGrid1;

		public MainForm(ApplicationLogic app, string folder)
		{
			this.app = app;
			this.folder = folder;
			InitializeComponent();

			skifteHandler = new SkifteGridHandler(app, AddGrid("Skifter"));
			skifteHandler.OnSelectionChanged += new EventHandler(skifteHandler_OnSelectionChanged);

			// The four LagerGridHandlers differ only in table, store table, foreign key and
			// titles. Husdyrgjødsel alone has Spredemetode, and Arbeid has no Mengde.
			detailHandlers = new SkifteplanDetailGridHandler[] {
				new SproytGridHandler(app, AddGrid("Sprøyting")),
				new LagerGridHandler(app, AddGrid("Gjødsling"), app.MineralGjødsel, "gjodsel", "GjodselID", new string[] { "Skifte", "Dato", "Gjødsel", "Mengde", "Notat" }),
				new LagerGridHandler(app, AddGrid("Kalking"), app.Kalker, "kalk", "KalkID", new string[] { "Skifte", "Dato", "Kalk", "Mengde", "Notat" }),
				new LagerGridHandler(app, AddGrid("Husdyrgjødsel"), app.HusdyrGjødsel, "hdlager", "HDLagerID", new string[] { "Skifte", "Dato", "Lager", "Mengde", "Spredemetode", "Notat" }),
				new LagerGridHandler(app, AddGrid("Arbeid"), app.Arbeid, "jordarb", "ArbeidID", new string[] { "Skifte", "Dato", "Arbeid", "Notat" })
			};
			foreach (SkifteplanDetailGridHandler handler in detailHandlers)
			{
				handler.SelectedParentRows = selectedSkifter;
				// All detail tabs call the same handler, so they share one calendar.
				handler.OnRequestCalendarDialog += new EventHandler(handler_OnRequestCalendarDialog);
			}

			if (app.ShowLogAndDatabaseTabs)
			{
				logListBox = new ListBox();
				logListBox.Dock = DockStyle.Fill;
				AddTab("Logg").Controls.Add(logListBox);
				// Subscribed only here, since log_OnLog writes to logListBox, which exists only
				// when these tabs are shown.
				Garnovia.Components.Component._log.OnLog += new Garnovia.Components.LogEventHandler(log_OnLog);

				dataGrid1 = new DataGrid();
				dataGrid1.Dock = DockStyle.Fill;
				tableComboBox = new ComboBox();
				tableComboBox.Dock = DockStyle.Top;
				tableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				tableComboBox.Items.AddRange(app.TableNames);
				tableComboBox.SelectedIndexChanged += new EventHandler(tableComboBox_SelectedIndexChanged);
				TabPage page = AddTab("Database");
				page.Controls.Add(dataGrid1);
				// The Fill grid is added before the Top combo box. WinForms docks the later-added
				// control first, so the grid takes the space below the combo box.
				page.Controls.Add(tableComboBox);
			}

			// The events are wired before the timer starts, so notices raised on the first tick
			// are handled.
			app.OnDatasetIsDirty += new EventHandler(app_OnDatasetIsDirty);
			app.OnFileUpdated += new EventHandler(app_OnFileUpdated);
			timer1.Enabled = true;
		}

		/// <summary>
		/// Skiftene som er valgt i fanen Skifter
		/// </summary>
		public DataRow[] SelectedSkifter
		{
			get { return selectedSkifter; }
		}

		/// <summary>
		/// Legger til en fane med et CEGrid som fyller den
		/// </summary>
		private CEGrid AddGrid(string title)
		{
			TabPage page = AddTab(title);
			CEGrid grid = new CEGrid(title);
			// Sized to the tab area at once, so the grid has a size before docking lays it out.
			grid.Size = tabControl1.DisplayRectangle.Size;
			grid.Dock = DockStyle.Fill;
			grid.Resize += new EventHandler(grid_Resize);
			page.Controls.Add(grid);
			return grid;
		}

		private TabPage AddTab(string title)
		{
			TabPage page = new TabPage(title);
			tabControl1.TabPages.Add(page);
			return page;
		}

		#region Windows Form Designer
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.timer1 = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Lagre";
			this.menuItem1.Click += new System.EventHandler(this.Lagre_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Oppdater";
			this.menuItem2.Click += new System.EventHandler(this.Oppdater_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			// 
			// timer1
			// 
			this.timer1.Interval = Garnovia.Interval.Insert;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.tabControl1);
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "SkifteplanPDA";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void grid_Resize(object sender, EventArgs e)
		{
			((CEGrid)sender).ResizeGrid();
		}

		private void SetDirty(bool value)
		{
			dirty = value;
			// The "*" in the title is the only sign of unsaved changes.
			this.Text = dirty ? "SkifteplanPDA *" : "SkifteplanPDA";
		}

		/// <summary>
		/// Tegner gridene på nytt etter at planen er lest inn
		/// </summary>
		private void RefreshGrids()
		{
			skifteHandler.Resize();
			skifteHandler.Refresh();
			// Called directly because the reloaded Skifter rows replace the old ones, and the
			// detail tabs must get the new selection before they refresh.
			skifteHandler_OnSelectionChanged(this, EventArgs.Empty);
			foreach (SkifteplanDetailGridHandler handler in detailHandlers)
				handler.Refresh();
		}

		private void skifteHandler_OnSelectionChanged(object sender, EventArgs e)
		{
			selectedSkifter = skifteHandler.SelectedRows;
			foreach (SkifteplanDetailGridHandler handler in detailHandlers)
				handler.SelectedParentRows = selectedSkifter;
		}

		/// <summary>
		/// Alle fanene deler én kalender
		/// </summary>
		private void handler_OnRequestCalendarDialog(object sender, EventArgs e)
		{
			// Created on first request and reused after that.
			if (calendarForm == null)
				calendarForm = new CalendarForm();
			((GridHandler)sender).Calendar = calendarForm;
		}

		private void log_OnLog(DateTime time, int level, string componentname, string message)
		{
			logListBox.Items.Add(string.Format("{0:HH:mm:ss} {1} {2} {3}", time, level, componentname, message));
			// Scrolls so the newest line is visible.
			logListBox.TopIndex = logListBox.Items.Count - 1;
		}

		private void tableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			dataGrid1.DataSource = app.InternalDataSet.Tables[(string)tableComboBox.SelectedItem];
		}

		private void app_OnDatasetIsDirty(object sender, EventArgs e)
		{
			SetDirty(true);
		}

		private void app_OnFileUpdated(object sender, EventArgs e)
		{
			// Ulagrede endringer forkastes bare når brukeren sier ja
			timer1.Enabled = false;
			// Without unsaved changes the plan loads without a question; otherwise the user is
			// asked, with No as the default button. The timer was stopped above so that ticks do
			// not run app.Execute while the box is open.
			bool load = !dirty || MessageBox.Show("Skifteplanen er endret utenfra. Vil du lese den inn? Endringer som ikke er lagret, går tapt.", "Ny skifteplan", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
			timer1.Enabled = true;
			if (!load)
				return;
			app.Load(folder);
			SetDirty(false);
			// Same order as Oppdater_Click: load, clear the mark, redraw.
			RefreshGrids();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			app.Execute();
		}

		private void Lagre_Click(object sender, EventArgs e)
		{
			app.Save(folder);
			// After saving, the trigger is given the plan file's path, as it is after a load in
			// Oppdater_Click.
			app.UpdateFileTrigger(Path.Combine(folder, "skifteplan.xml"));
			SetDirty(false);
		}

		private void Oppdater_Click(object sender, EventArgs e)
		{
			app.Load(folder);
			app.UpdateFileTrigger(Path.Combine(folder, "skifteplan.xml"));
			SetDirty(false);
			RefreshGrids();
		}

		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			// The timer is stopped first, so no reload question comes up while closing; unsaved
			// changes are saved without asking.
			timer1.Enabled = false;
			if (dirty)
				Lagre_Click(this, EventArgs.Empty);
		}
	}
}
