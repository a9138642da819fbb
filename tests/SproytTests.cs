/*
 * Drives the Sprøyting tab of the main form on a fresh copy of the sample plan with skifte 1 and 2
 * selected. Cells are edited through taps, combo boxes, text edits and answered dialogs. The tests
 * check both the grid's text and the Sproyt rows behind it. Each test gets its own form, built in
 * the constructor and hidden in Dispose, and Row reads a Sproyt row by ID straight from the
 * application data.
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

public class SproytTests : IDisposable
{
	MainForm form;
	CEGrid grid;
	ApplicationLogic app;

	/// <summary>
	/// The main form on the sample plan with skifte 1 and 2 selected, and the Sprøyting tab's grid
	/// </summary>
	public SproytTests()
	{
		form = Program.Start(TestData.NewFolder());
		CEGrid skifter = TestData.Grid(form, "Skifter");
		TestData.Tap(skifter, 0, 0);
		TestData.Tap(skifter, 1, 0);
		grid = TestData.Grid(form, "Sprøyting");
		app = TestData.App(grid);
	}

	public void Dispose()
	{
		form.Hide();
	}

	DataRow Row(int id)
	{
		return app.Sproyt.Select("ID=" + id)[0];
	}

	[Fact]
	public void ShowsTheRowsOfTheSelectedSkifter()
	{
		// Skifte 1 and 2 give three lines. The first shows skifte, date, time, timing, middel,
		// dose, unit, an empty pest cell and a note cut to 20 characters followed by an ellipsis.
		Assert.Equal(3, TestData.RowCount(grid));
		Assert.Equal(new[] { "Nordjordet", "20.05", "10.30", "Etter spiring", "Ariane S", "0.20", "l", "", "Sprøytet i vindstill..." },
			Enumerable.Range(0, 9).Select(column => TestData.Text(grid, 0, column)));
	}

	[Fact]
	public void NyRadSpesifisertAndSlettRadWorkOnTheMarkedLine()
	{
		TestData.Tap(grid, 0, 0);
		// Ny rad adds one row for each of the two selected skifter, so three lines become five.
		// Spesifisert then joins the two new rows into one line.
		TestData.Menu(grid, "Ny rad");
		Assert.Equal(5, TestData.RowCount(grid));

		TestData.Menu(grid, "Spesifisert");
		Assert.Equal(4, TestData.RowCount(grid));
		int merged = Enumerable.Range(0, 4).Single(line => TestData.Text(grid, line, 0) == "2 skifter, 2 rader");

		TestData.Tap(grid, merged, 0);
		TestData.Answer<Form>(box => box.DialogResult = DialogResult.Yes);
		// Deleting the joined line removes both its rows, leaving three in Sproyt.
		TestData.Menu(grid, "Slett rad");
		Assert.Equal(3, TestData.RowCount(grid));
		Assert.Equal(3, app.Sproyt.Select().Length);
	}

	[Fact]
	public void DatoAndKlokkeAreKeptWithTheirFlags()
	{
		TestData.Tap(grid, 2, 2);
		// Setting only the time gives DatoType 2 and leaves the date cell empty. Adding a date
		// then gives DatoType 3, and Dato keeps the 07.45 time.
		TestData.Answer<TimeForm>(form => { form.Hour = 7; form.Minute = 45; form.Menu.MenuItems[0].PerformClick(); });
		grid.EditButtonClick();
		Assert.Equal(2, Row(3)["DatoType"]);
		Assert.Equal("", TestData.Text(grid, 2, 1));
		Assert.Equal("07.45", TestData.Text(grid, 2, 2));

		TestData.Tap(grid, 2, 1);
		TestData.Answer<CalendarForm>(form => { form.SelectedDate = new DateTime(2026, 6, 3); form.Menu.MenuItems[0].PerformClick(); });
		grid.EditButtonClick();
		Assert.Equal(3, Row(3)["DatoType"]);
		Assert.Equal(new DateTime(2026, 6, 3, 7, 45, 0), Row(3)["Dato"]);
		Assert.Equal("03.06", TestData.Text(grid, 2, 1));
	}

	[Fact]
	public void TidspunktIsChosenFromTheSkiftesTimes()
	{
		TestData.Tap(grid, 2, 3);
		// The combo lists the skifte's timings, and index 1 stores Tidspunkt 2 as a short.
		Assert.Equal(new[] { "Før såing", "Ved såing", "Etter spiring" }, grid.comboBox.Items.Cast<Garnovia.Components.StringShort>().Select(s => s.Text));
		grid.comboBox.SelectedIndex = 1;
		Assert.Equal((short)2, Row(3)["Tidspunkt"]);
		Assert.Equal("Ved såing", TestData.Text(grid, 2, 3));
	}

	[Fact]
	public void MiddelFromTheComboBringsItsDoseAndUnit()
	{
		TestData.Tap(grid, 1, 4);
		// Index 3 is Roundup, MiddelID 2, and its dose 0.30 and unit l are copied into the row.
		grid.comboBox.SelectedIndex = 3;
		Assert.Equal(2, Row(2)["MiddelID"]);
		Assert.Equal(new[] { "Roundup", "0.30", "l" }, new[] { 4, 5, 6 }.Select(column => TestData.Text(grid, 1, column)));
	}

	[Fact]
	public void MiddelFromBlandingDialogTakesItsIdAndMengde()
	{
		TestData.Tap(grid, 1, 4);
		TestData.Answer<BlandingDialog>(dialog =>
		{
			ListBox list = TestData.Find<ListBox>(dialog);
			list.SelectedIndex = 1;
			dialog.Menu.MenuItems[0].PerformClick();
		});
		grid.EditButtonClick();
		TestData.Tap(grid, 0, 0);
		Assert.Equal(4, Row(2)["MiddelID"]);
		// Choosing the dialog's second entry gives MiddelID 4 and a Mengde of 1.0.
		Assert.Equal(1.0f, Row(2)["Mengde"]);
		Assert.Equal("Blanding 1", TestData.Text(grid, 1, 4));

		// For a row with no MiddelID, completing the dialog without a choice keeps MiddelID empty.
		Row(3)["MiddelID"] = DBNull.Value;
		TestData.Tap(grid, 2, 4);
		TestData.Answer<BlandingDialog>(dialog => dialog.Menu.MenuItems[0].PerformClick());
		grid.EditButtonClick();
		Assert.Equal(DBNull.Value, Row(3)["MiddelID"]);
	}

	[Fact]
	public void MengdeIsTypedAndALetterIsRefused()
	{
		TestData.Tap(grid, 1, 5);
		TextBox text = TestData.Find<CETextEdit>(grid).textBox;
		Assert.Equal("0.20", text.Text);
		text.Text = "0.45";
		// A text with a letter is refused, so the box keeps 0.45. The value reaches Mengde only
		// when a tap moves to another cell.
		text.Text = "0.45x";
		Assert.Equal("0.45", text.Text);
		TestData.Tap(grid, 1, 0);
		Assert.Equal(0.45f, Row(2)["Mengde"]);
	}

	[Fact]
	public void SkadegjørerAndNotatAreWrittenInNotatblokk()
	{
		TestData.Tap(grid, 1, 7);
		TestData.Answer<Notatblokk>(notatblokk => { notatblokk.Controls["NotatText"].Text = "Bladlus på bladene i nord"; notatblokk.Menu.MenuItems[0].PerformClick(); });
		grid.EditButtonClick();
		TestData.Tap(grid, 1, 8);
		TestData.Answer<Notatblokk>(notatblokk => { notatblokk.Controls["NotatText"].Text = "Vindstille"; notatblokk.Menu.MenuItems[0].PerformClick(); });
		grid.EditButtonClick();

		Assert.Equal("Bladlus på bladene i...", TestData.Text(grid, 1, 7));
		Assert.Equal("Vindstille", TestData.Text(grid, 1, 8));
		// The note's text is kept in the parent Notater row, reached through the notaterSproyt
		// relation.
		Assert.Equal("Vindstille", Row(2).GetParentRow("notaterSproyt")["Data"]);
	}
}
