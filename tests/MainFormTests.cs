/*
 * Starts the main form on a fresh data folder and checks skifte selection in the grid and the
 * redraw after scrolling. It also checks saving through the menu and on close, and the reload of
 * the plan file when it changes while the form runs. Pump runs the message loop in short steps so
 * that the form's timer can fire.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garnovia.Components.Controls;
using SkifteplanPDA;
using Xunit;

public class MainFormTests
{
	string folder = TestData.NewFolder();

	static int[] Ids(DataRow[] rows)
	{
		return rows.Select(r => (int)r["ID"]).ToArray();
	}

	/// <summary>
	/// Lets the form's timer run until done() or the seconds have passed
	/// </summary>
	static void Pump(Func<bool> done, int seconds)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		// Stops when done returns true or the deadline passes, so a condition that is never met
		// only costs the time given.
		while (!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(20);
		}
	}

	[Fact]
	public void ATapOnASkifteTogglesItsSelection()
	{
		MainForm form = Program.Start(folder);
		CEGrid grid = TestData.Find<CEGrid>(TestData.Find<TabPage>(form, "Skifter"));

		TestData.Tap(grid, 1, 0);
		TestData.Tap(grid, 3, 0);
		// Taps on rows 1 and 3 select skifter 2 and 4, and a second tap on row 1 removes skifte 2
		// again.
		Assert.Equal(new[] { 2, 4 }, Ids(form.SelectedSkifter));
		Assert.True(grid.IsRowSelected(1));

		TestData.Tap(grid, 1, 0);
		Assert.Equal(new[] { 4 }, Ids(form.SelectedSkifter));

		List<int> drawnRows = new List<int>();
		grid.OnRequestCell += (sender, request) => { if (request.blockRowIndex == 1 && request.blockColumnIndex == 1) drawnRows.Add(request.rowIndex); return 0; };
		// Scrolling away and back must ask again for row 1 of the data block.
		grid.vScrollBar.Value = 2;
		drawnRows.Clear();
		grid.vScrollBar.Value = 1;
		Assert.Contains(1, drawnRows);
	}

	[Fact]
	public void LagreAndClosingWriteThePlanAndANewPlanIsLoadedWhileRunning()
	{
		string file = Path.Combine(folder, "skifteplan.xml");
		MainForm form = Program.Start(folder);
		CEGrid grid = TestData.Find<CEGrid>(TestData.Find<TabPage>(form, "Skifter"));
		TestData.Tap(grid, 0, 0);
		form.SelectedSkifter[0]["Navn"] = "Lagret";
		// Menu item 0 writes the plan to skifteplan.xml.
		form.Menu.MenuItems[0].PerformClick();
		Assert.Contains("Lagret", File.ReadAllText(file));

		form.Show();
		Pump(() => false, 3);
		File.WriteAllText(file, File.ReadAllText(file).Replace("Lagret", "Ny plan"));
		// Moving the write time forward lets the running form notice the changed file and load the
		// new plan.
		File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
		Pump(() => form.SelectedSkifter[0]["Navn"].ToString() == "Ny plan", 10);
		Assert.Equal("Ny plan", form.SelectedSkifter[0]["Navn"]);

		form.SelectedSkifter[0]["Navn"] = "Lagret ved lukking";
		bool asked = false;
		// After an unsaved edit, a changed file brings up a modal question. Answering No keeps the
		// edit, and closing the form then writes it to the file.
		TestData.Answer<Form>(box => { asked = true; box.DialogResult = DialogResult.No; });
		File.SetLastWriteTime(file, DateTime.Now.AddMinutes(2));
		Pump(() => asked, 10);
		Pump(() => false, 1);
		form.Close();
		Assert.Contains("Lagret ved lukking", File.ReadAllText(file));
	}
}
