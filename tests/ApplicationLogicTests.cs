/*
 * xUnit tests of ApplicationLogic on the fixed data from TestData.NewApp. xUnit builds a new class
 * instance for each test, so each test starts from fresh data. They cover product and mixture
 * lookup, new IDs, coded values, copying child rows out and saving them back, and settings kept in
 * the config.
 */
using System;
using System.Data;
using System.Linq;
using Garnovia.Components;
using Lantanix.Skifteplan;
using Xunit;

public class ApplicationLogicTests
{
	ApplicationLogic app = TestData.NewApp();

	[Fact]
	public void FindsPlantevernmidlerAndBuildsMixtures()
	{
		// Lookup works by name or by ID, and an unknown name or ID gives null.
		Assert.Equal(2, app.FinnBlanding("Roundup")["ID"]);
		Assert.Equal("Blanding 1", app.FinnBlanding(4)["Middel"]);
		Assert.Null(app.FinnBlanding("Ukjent"));
		Assert.Null(app.FinnBlanding(99));
		Assert.True(app.IsMixture(app.FinnBlanding(4)));
		Assert.False(app.IsMixture(app.FinnBlanding(2)));

		// Adding a mixture component turns product 2 into a mixture, and the new Blanding row
		// takes ID 3.
		app.AddMixtureComponent(app.FinnBlanding(2));
		Assert.True(app.IsMixture(app.FinnBlanding(2)));
		Assert.Equal(3, app.Blanding.Rows[2]["ID"]);

		Assert.Equal(new[] { "Ariane S", "Blanding 1", "Express", "Roundup" }, app.Sprøytemidler.Select(s => s.Text));
		// The list is sorted by name, and the values follow the names: Ariane S 1, Blanding 1 4,
		// Express 3, Roundup 2.
		Assert.Equal(new[] { 1, 4, 3, 2 }, app.Sprøytemidler.Select(s => s.Value));
	}

	[Fact]
	public void NewNotesAndRowsTakeTheNextID()
	{
		DataRow note = app.CreateNewNote(null);
		Assert.Equal(2, note["ID"]);
		Assert.Same(note, app.Notater.Select("ID=2")[0]);
		// New IDs follow the existing ones: the note gets 2, a Sproyt row 4, and an emptied
		// Saamengde starts at 1.
		Assert.Equal(4, app.NextID(app.Sproyt.NewRow()));
		app.Saamengde.Clear();
		Assert.Equal(1, app.NextID(app.Saamengde.NewRow()));
	}

	[Fact]
	public void CodedValuesAndTimesComeFromThePlan()
	{
		StringShort[] metoder = app.GetComboValues("hdgjslr", "Spredemetode");
		Assert.Equal(new short[] { 1, 2, 3 }, metoder.Select(s => s.Value));
		Assert.Equal("Nedfelling", metoder[1].Text);
		Assert.Null(app.GetComboValues("Sproyt", "Middel"));
		Assert.Equal("Nedf", app.ShortNameByValue("hdgjslr", "Spredemetode", "2"));
		// Asked twice, to check that a repeated lookup gives the same short name.
		Assert.Equal("Nedf", app.ShortNameByValue("hdgjslr", "Spredemetode", "2"));
		Assert.Equal("Stripespredning", app.LongNameByValue("hdgjslr", "Spredemetode", "3"));
		// An unknown code gives an empty string, not null.
		Assert.Equal("", app.LongNameByValue("hdgjslr", "Spredemetode", "9"));

		DataRow sproyt = app.Sproyt.Select("ID=1")[0];
		Assert.Equal("Etter spiring", app.FinnTidspunkt(sproyt, "skiftdatSproyt", 3));
		Assert.Equal("", app.FinnTidspunkt(sproyt, "skiftdatSproyt", 7));
		Assert.Equal(new[] { "Vår", "Høst" }, app.GetSkifteTider(app.Skiftetabell.Select("ID=3")[0]).Select(s => s.Text));
		Assert.Equal(2026, app.CurrentYear);
	}

	[Fact]
	public void ChildRecordsAreCopiedAndTheirChangesAreSavedBack()
	{
		DataTable copy = app.GetChildRecords(new[] { 1, 2 }, "Sproyt");
		Assert.Equal(new[] { 1, 2, 3 }, copy.Rows.Cast<DataRow>().Select(r => (int)r["ID"]).OrderBy(i => i));
		Assert.NotSame(app.Sproyt, copy);

		// AcceptChanges marks the copy's rows as unchanged, so only the delete, edit and add below
		// are saved back.
		copy.AcceptChanges();
		copy.Select("ID=3")[0].Delete();
		copy.Select("ID=2")[0]["Mengde"] = 0.5f;
		// Rows.Add fills columns in order, here ID 4 and SkifteID 2.
		copy.Rows.Add(4, 2);
		app.SaveChildRecords(new[] { 1, 2 }, copy);

		Assert.Empty(app.Sproyt.Select("ID=3"));
		Assert.Equal(0.5f, app.Sproyt.Select("ID=2")[0]["Mengde"]);
		Assert.Equal(2, app.Sproyt.Select("ID=4")[0]["SkifteID"]);
		// One row deleted and one added leaves three rows.
		Assert.Equal(3, app.Sproyt.Select().Length);
	}

	[Fact]
	public void SettingsAreKeptInConfigAndChangesMarkTheDatasetDirty()
	{
		Component.Config = new Configuration();
		Assert.False(app.ShowLogAndDatabaseTabs);
		Assert.Equal(2, app.LogLevel);
		app.ShowSkifteOgVekstnavn = true;
		app.LogLevel = 4;
		Assert.Equal("True", Component.Config.GetValue("skifteplan", "ShowSkifteOgVekstnavn"));
		Assert.Equal(4, Component._log.logLevel);
		// _log is static, so the level is set back for the other tests.
		Component._log.logLevel = 1;

		int dirty = 0;
		app.OnDatasetIsDirty += (sender, e) => dirty++;
		app.Skiftetabell.Rows[0]["Navn"] = "Nytt navn";
		// Any edit to a Skiftetabell row raises the event at least once.
		Assert.True(dirty > 0);
	}
}
