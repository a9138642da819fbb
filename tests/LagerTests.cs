/*
 * Runs the main form on a copy of the sample plan and checks that the Gjødsling, Kalking,
 * Husdyrgjødsel and Arbeid tabs edit their rows through the same grid steps. Each case selects
 * skifte 1 and 3, adds rows and joins them into one line, then sets date, lager, amount and note
 * through the grid's editors. It checks the table behind the grid and deletes the line again. The
 * last test checks the Spredemetode combo on Husdyrgjødsel.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BaseClassesExtensions.CE;
using Garnovia.Components.Controls;
using Lantanix.Skifteplan;
using SkifteplanPDA;
using Xunit;

public class LagerTests : IDisposable
{
	MainForm form = Program.Start(TestData.NewFolder());

	public void Dispose()
	{
		form.Hide();
	}

	/// <summary>
	/// The tab's grid with skifte 1 and 3 selected
	/// </summary>
	CEGrid Tab(string tab)
	{
		CEGrid skifter = TestData.Grid(form, "Skifter");
		TestData.Tap(skifter, 0, 0);
		TestData.Tap(skifter, 2, 0);
		return TestData.Grid(form, tab);
	}

	/// <summary>
	/// Each case gives the tab, its data table, the column pointing into its lager, the lager names
	/// shown before and after the change, and the note column. Only cases whose note is in column 4
	/// have a Mengde column 3.
	/// </summary>
	[Theory]
	[InlineData("Gjødsling", "gjodslr", "GjodselID", "Fullgjødsel 22-3-10", "OPTI-KAS", 4)]
	[InlineData("Kalking", "kalker", "KalkID", "Dolomitt", "Kalksteinsmjøl", 4)]
	[InlineData("Husdyrgjødsel", "hdgjslr", "HDLagerID", "Gjødselkjeller", "Gjødseltank", 5)]
	[InlineData("Arbeid", "arbop", "ArbeidID", "Pløying", "Harving", 3)]
	public void EachTabEditsItsRowsThroughItsLager(string tab, string table, string lagerKey, string lager, string otherLager, int notat)
	{
		CEGrid grid = Tab(tab);
		ApplicationLogic app = TestData.App(grid);
		Assert.Equal(1, TestData.RowCount(grid));
		Assert.Equal(lager, TestData.Text(grid, 0, 2));

		TestData.Tap(grid, 0, 0);
		// Ny rad adds a row on each selected skifte and Spesifisert joins them into one line, so a
		// single edit reaches both rows.
		TestData.Menu(grid, "Ny rad");
		TestData.Menu(grid, "Spesifisert");
		Assert.Equal(2, TestData.RowCount(grid));
		int line = Enumerable.Range(0, 2).Single(i => TestData.Text(grid, i, 0) == "2 skifter, 2 rader");

		TestData.Tap(grid, line, 1);
		// The answer is queued before EditButtonClick opens the modal calendar, because the timer
		// must answer it from inside the dialog's loop.
		TestData.Answer<CalendarForm>(calendar => { calendar.SelectedDate = new DateTime(2026, 8, 14); calendar.Menu.MenuItems[0].PerformClick(); });
		grid.EditButtonClick();
		TestData.Tap(grid, line, 2);
		// Index 1 picks the other lager, whose key is 2 in every case.
		grid.comboBox.SelectedIndex = 1;
		if (notat == 4)
		{
			TestData.Tap(grid, line, 3);
			TestData.Find<CETextEdit>(grid).textBox.Text = "120";
		}
		TestData.Tap(grid, line, notat);
		TestData.Answer<Notatblokk>(notatblokk => { notatblokk.Controls["NotatText"].Text = "Delt notat"; notatblokk.Menu.MenuItems[0].PerformClick(); });
		grid.EditButtonClick();

		// Dates show as day and month, so 14 August reads 14.08.
		Assert.Equal(new[] { "14.08", otherLager, "Delt notat" }, new[] { 1, 2, notat }.Select(column => TestData.Text(grid, line, column)));
		// The note is found by its text, and both rows of the joined line must point to it.
		DataRow[] rows = app.InternalDataSet.Tables[table].Select("NotaterID = " + app.Notater.Select("Data = 'Delt notat'")[0]["ID"]);
		Assert.Equal(2, rows.Length);
		Assert.All(rows, row => Assert.Equal(2, row[lagerKey]));
		if (notat == 4)
			Assert.All(rows, row => Assert.Equal(120f, row["Mengde"]));

		TestData.Answer<Form>(box => box.DialogResult = DialogResult.Yes);
		TestData.Menu(grid, "Slett rad");
		Assert.Equal(1, TestData.RowCount(grid));
	}

	[Fact]
	public void SpredemetodeIsChosenFromItsCodedValues()
	{
		CEGrid grid = Tab("Husdyrgjødsel");
		Assert.Equal("Nedfelling", TestData.Text(grid, 0, 4));
		TestData.Tap(grid, 0, 4);
		Assert.Equal(new[] { "Breispredning", "Nedfelling", "Stripespredning" }, grid.comboBox.Items.Cast<Garnovia.Components.StringShort>().Select(s => s.Text));
		grid.comboBox.SelectedIndex = 2;
		Assert.Equal("Stripespredning", TestData.Text(grid, 0, 4));
	}
}
