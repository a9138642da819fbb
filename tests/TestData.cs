using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Garnovia.Components;
using Garnovia.Components.Controls;
using Lantanix.Skifteplan;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Data folders with the shipped schema and sample plan, and the components' static log and settings
/// </summary>
static class TestData
{
	public static string NewFolder()
	{
		if (Component._log == null)
		{
			Component.Config = new Configuration();
			Component._log = new Log(Path.Combine(Path.GetTempPath(), "skifteplan-tests.log"), 1);
		}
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
	public static void Tap(CEGrid grid, int x, int y)
	{
		Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		Invoke(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		Invoke(grid, "OnClick", EventArgs.Empty);
	}

	static void Invoke(Control control, string method, EventArgs e)
	{
		typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
	}

	public static T Find<T>(Control parent, string text = null) where T : Control
	{
		foreach (Control c in parent.Controls)
		{
			if (c is T && (text == null || c.Text == text))
				return (T)c;
			T found = Find<T>(c, text);
			if (found != null)
				return found;
		}
		return null;
	}
}
