using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Garnovia.Components;
using Garnovia.Components.Controls;
using Lantanix.Skifteplan;
using SkifteplanPDA;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Data folders with the shipped schema and sample plan, and the components' static log and settings
/// </summary>
static class TestData
{
	public static string NewFolder()
	{
		// Only the first call creates the log and settings. Every later test shares them.
		if (Component._log == null)
		{
			Component.Config = new Configuration();
			Component._log = new Log(Path.Combine(Path.GetTempPath(), "skifteplan-tests.log"), 1);
		}
		// A random folder gives each test its own copy of the plan, so saving in one test leaves
		// the others unchanged.
		string folder = Path.Combine(Path.GetTempPath(), "Skifteplan " + Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		foreach (string file in new[] { "SkifteplanDataSet.xsd", "skifteplan.xml" })
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
		return folder;
	}

	public static ApplicationLogic NewApp(out string folder)
	{
		folder = NewFolder();
		ApplicationLogic app = new ApplicationLogic("skifteplan", folder);
		app.ReadSchema();
		app.Load(folder);
		return app;
	}

	public static ApplicationLogic NewApp()
	{
		string folder;
		return NewApp(out folder);
	}

	/// <summary>
	/// A tap on the grid, as the mouse gives it: MouseDown, then Click
	/// </summary>
	static void TapAt(CEGrid grid, int x, int y)
	{
		Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		Invoke(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		Invoke(grid, "OnClick", EventArgs.Empty);
	}

	public static void Invoke(Control control, string method, EventArgs e)
	{
		// These handlers are protected on Control and are reached by reflection.
		typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
	}

	/// <summary>
	/// The grid of a tab, brought to the front of the main form, made larger so that every column is in view
	/// </summary>
	public static CEGrid Grid(MainForm form, string tab)
	{
		form.ClientSize = new System.Drawing.Size(1000, 400);
		form.Show();
		TabPage page = Find<TabPage>(form, tab);
		Find<TabControl>(form).SelectedTab = page;
		return Find<CEGrid>(page);
	}

	/// <summary>
	/// The handler that the main form joined to the grid
	/// </summary>
	public static GridHandler Handler(CEGrid grid)
	{
		// Target of a multicast delegate is that of its last subscriber. This holds only while the
		// form's handler was added last.
		Delegate requestCell = (Delegate)typeof(CEGrid).GetField("OnRequestCell", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
		return (GridHandler)requestCell.Target;
	}

	public static ApplicationLogic App(CEGrid grid)
	{
		return (ApplicationLogic)typeof(GridHandler).GetField("app", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Handler(grid));
	}

	static int Ask(CEGrid grid, string request, GridRequest gridRequest)
	{
		// Calls the handler's private method directly, without drawing the grid.
		return (int)typeof(GridHandler).GetMethod(request, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Handler(grid), new object[] { grid, gridRequest });
	}

	public static int RowCount(CEGrid grid)
	{
		// Block 1,1 is the data area, as in the grid's cell requests.
		return Ask(grid, "OnGetRowCount", new GridRequest(1, 1));
	}

	public static int ColumnCount(CEGrid grid)
	{
		return Ask(grid, "OnGetColumnCount", new GridRequest(1, 1));
	}

	/// <summary>
	/// The text that the handler gives a data cell
	/// </summary>
	public static string Text(CEGrid grid, int row, int column)
	{
		GridRequest gridRequest = new GridRequest(1, 1, row, column);
		Ask(grid, "OnRequestCell", gridRequest);
		return gridRequest.text;
	}

	/// <summary>
	/// A tap on a data cell
	/// </summary>
	public static void Tap(CEGrid grid, int row, int column)
	{
		// x starts after the header column, block column 0, and adds the widths of the data
		// columns before the target.
		int x = Ask(grid, "OnGetColumnWidth", new GridRequest(0, 0, 0, 0));
		for (int i = 0; i < column; i++)
			x += Ask(grid, "OnGetColumnWidth", new GridRequest(0, 1, 0, i));
		TapAt(grid, x + 5, 16 + row * 16 + 8);
	}

	/// <summary>
	/// Opens the grid's context menu on the current cell and clicks an item
	/// </summary>
	public static void Menu(CEGrid grid, string item)
	{
		// The menu is built for the current cell, so tap that cell first.
		grid.ContextMenuPopUp();
		ContextMenu menu = (ContextMenu)typeof(CEGrid).GetField("menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
		foreach (MenuItem menuItem in menu.MenuItems)
			if (menuItem.Text == item)
				menuItem.PerformClick();
	}

	/// <summary>
	/// Answers the next dialog that is shown, as its user would
	/// </summary>
	public static void Answer<T>(Action<T> answer) where T : Form
	{
		// Call this before the action that shows the dialog. ShowDialog blocks, and the timer
		// still ticks in the dialog's message loop.
		Timer timer = new Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			foreach (Form form in Application.OpenForms)
			{
				// Requiring Modal keeps the main form from matching. The timer stops at the first
				// match, so only one dialog is answered.
				if (form is T && form.Modal)
				{
					timer.Stop();
					answer((T)form);
					return;
				}
			}
		};
		timer.Start();
	}

	public static T Find<T>(Control parent, string text = null) where T : Control
	{
		foreach (Control c in parent.Controls)
		{
			// Depth first in control order, returning the first match, or null when none is found.
			if (c is T && (text == null || c.Text == text))
				return (T)c;
			T found = Find<T>(c, text);
			if (found != null)
				return found;
		}
		return null;
	}
}
