/*
 * Tests the TimeForm and Notatblokk dialogs directly, without showing them, by pressing their menu
 * items: item 0 completes and item 1 leaves without saving. The Notatblokk tests run on a fresh
 * copy of the sample plan and check which Notater row each Sproyt row points to.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Lantanix.Skifteplan;
using SkifteplanPDA;
using Xunit;

public class DialogTests
{
	[Fact]
	public void TimeFormGivesTheTimeWhenFullført()
	{
		TimeForm form = new TimeForm();
		form.Hour = 14;
		form.Minute = 35;
		form.Menu.MenuItems[0].PerformClick();

		Assert.Equal(DialogResult.OK, form.DialogResult);
		Assert.Equal(14, form.Hour);
		Assert.Equal(35, form.Minute);
	}

	static DataRowPlaceHolder PlaceHolder(ApplicationLogic app, params int[] ids)
	{
		DataRowPlaceHolder row = new DataRowPlaceHolder();
		foreach (int id in ids)
			row.Add(app.Sproyt.Select("ID=" + id)[0]);
		return row;
	}

	static void Write(Notatblokk notatblokk, string text, int menuItem)
	{
		notatblokk.Controls["NotatText"].Text = text;
		notatblokk.Menu.MenuItems[menuItem].PerformClick();
	}

	[Fact]
	public void NotatblokkMakesOneNoteForAllRowsOnlyWhenFullført()
	{
		ApplicationLogic app = TestData.NewApp();
		DataRowPlaceHolder rows = PlaceHolder(app, 2, 3);

		// Menu item 1 leaves the rows without a note and adds nothing to Notater, which keeps its
		// single existing row.
		Write(new Notatblokk(app, rows, "notaterSproyt", "NotaterID"), "avbrutt", 1);
		Assert.Equal(DBNull.Value, rows.dataRows[0]["NotaterID"]);
		Assert.Equal(1, app.Notater.Rows.Count);

		Notatblokk notatblokk = new Notatblokk(app, rows, "notaterSproyt", "NotaterID");
		Write(notatblokk, "Ugras i kanten", 0);
		Assert.Equal(DialogResult.OK, notatblokk.DialogResult);
		// Both rows point to the same new note, ID 2.
		Assert.Equal(2, rows.dataRows[0]["NotaterID"]);
		Assert.Equal(2, rows.dataRows[1]["NotaterID"]);
		Assert.Equal("Ugras i kanten", app.Notater.Select("ID=2")[0]["Data"]);
	}

	[Fact]
	public void NotatblokkEditsTheExistingNote()
	{
		ApplicationLogic app = TestData.NewApp();
		DataRowPlaceHolder row = PlaceHolder(app, 1);
		Notatblokk notatblokk = new Notatblokk(app, row, "notaterSproyt", "NotaterID");
		// Sproyt row 1 already has a note, which the dialog shows, and completing it overwrites
		// that note instead of adding one.
		Assert.Equal("Sprøytet i vindstille vær", notatblokk.Controls["NotatText"].Text);

		Write(notatblokk, "Sprøytet i regn", 0);
		Assert.Equal(1, app.Notater.Rows.Count);
		Assert.Equal("Sprøytet i regn", app.Notater.Rows[0]["Data"]);
	}
}
