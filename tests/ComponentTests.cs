/*
 * Tests the Component base class through a small subclass with one table. It covers how REF
 * references are stored in a row and resolved back to it, how primary keys are numbered under a
 * global prefix, and how State and Source are set. It also checks that Save and Load round-trip
 * the data set through an XML file. A final test drives FileTriggerCE on a copied plan file and
 * counts its found and updated events.
 */
using System;
using System.Data;
using System.IO;
using Garnovia.Components;
using Xunit;

public class ComponentTests
{
	/// <summary>
	/// A component with one table that has a long primary key and the common fields
	/// </summary>
	class RowComponent : Component
	{
		DataSet dataset = new DataSet("rader");

		/// <summary>
		/// A random name per instance keeps components of different tests apart, since the name is
		/// part of every reference and of the saved file name.
		/// </summary>
		public RowComponent() : base("komponent" + Guid.NewGuid().ToString("N"))
		{
			DataTable table = new DataTable("Rad");
			table.Columns.Add("ID", typeof(long));
			table.Columns.Add("Navn", typeof(string));
			// Adds the columns the tests read besides ID and Navn, such as REF, State and Source.
			AddCommonFields(table);
			table.PrimaryKey = new[] { table.Columns["ID"] };
			dataset.Tables.Add(table);
		}

		public override DataSet InternalDataSet { get { return dataset; } }

		public DataTable Table { get { return dataset.Tables[0]; } }

		public DataRow AddRow()
		{
			DataRow row = Table.NewRow();
			// Takes the next key after those already in the table under the current prefix, as the
			// second test traces.
			SetPrimaryKey(row);
			Table.Rows.Add(row);
			return row;
		}
	}

	public ComponentTests()
	{
		TestData.NewFolder();
	}

	[Fact]
	public void ReferencesAreKeptInTheRowAndLeadBackToTheRow()
	{
		Reference.Initialize();
		RowComponent component = new RowComponent();
		DataRow row = component.Table.Rows.Add(7L, "sju");

		Reference.AddReference(row, "PC\\ordre\\ID=1", "ordre");
		Reference.AddReference(row, "PC\\ordre\\ID=2", "ordre");
		Reference.AddReference(row, "PC\\faktura\\ID=9", "faktura");
		// After ordre ID=1 is removed, the row keeps one ordre and one faktura reference, and a
		// kind with no references gives an empty result.
		Reference.RemoveReference(row, "PC\\ordre\\ID=1", "ordre");

		Assert.Contains("PC\\ordre\\ID=2", (string)row["REF"]);
		Assert.Equal(new[] { "PC\\ordre\\ID=2" }, Reference.GetReferences("ordre", row));
		Assert.Equal(new[] { "PC\\faktura\\ID=9" }, Reference.GetReferences("faktura", row));
		Assert.Empty(Reference.GetReferences("annet", row));

		string reference = component.ConstructReference(row);
		// A reference is built from the component name, the table name and the key, so GetRow can
		// find the same row from it.
		Assert.Equal(component.Name + "\\Rad\\ID=7", reference);
		Assert.Same(row, Reference.GetRow(reference));
	}

	[Fact]
	public void PrimaryKeysFollowThePrefixAndSyncStateLimitsChanges()
	{
		// The prefix handler is attached to a static event and so affects every component made
		// while it is attached. The finally block detaches it so that later tests are not
		// affected.
		GetPrimaryKeyPrefixHandler prefix = () => 3000000000L;
		Component.OnGetPrimaryKeyPrefix += prefix;
		try
		{
			RowComponent component = new RowComponent();
			// With 3000000041 already present, the next two keys are 3000000042 and 3000000043.
			component.Table.Rows.Add(3000000041L);
			DataRow first = component.AddRow();
			DataRow second = component.AddRow();

			Assert.Equal(3000000042L, first["ID"]);
			Assert.Equal(3000000043L, second["ID"]);
			Assert.Equal((int)SyncState.CanDelete, first["State"]);
			Assert.Equal((int)Source.PDA, first["Source"]);
			Assert.True(component.CheckSyncState(first, SyncState.CanEdit));

			// A row added directly with key 5 is marked as coming from the main system. CanEdit
			// then fails for it while SyncMainSystem holds, and a null row passes the check.
			DataRow fromMainSystem = component.Table.Rows.Add(5L);
			Assert.False(component.CheckSyncState(fromMainSystem, SyncState.CanEdit));
			Assert.True(component.CheckSyncState(fromMainSystem, SyncState.SyncMainSystem));
			Assert.Equal((int)Source.MainSystem, fromMainSystem["Source"]);
			Assert.True(component.CheckSyncState(null, SyncState.CanDelete));
		}
		finally
		{
			Component.OnGetPrimaryKeyPrefix -= prefix;
		}
	}

	[Fact]
	public void SaveThenLoadGivesBackTheRows()
	{
		string folder = TestData.NewFolder();
		RowComponent component = new RowComponent();
		component.Table.Rows.Add(1L, "én");
		component.Save(folder);
		Assert.True(File.Exists(Path.Combine(folder, component.Name + ".xml")));

		component.Table.Rows.Add(2L, "to");
		// Load replaces the table's rows with the saved ones, so the unsaved row 2 is gone.
		component.Load(folder);

		Assert.Equal(1, component.Table.Rows.Count);
		Assert.Equal("én", component.Table.Rows[0]["Navn"]);
	}

	[Fact]
	public void FileTriggerSeesAChangedFileOnce()
	{
		string folder = TestData.NewFolder();
		string file = Path.Combine(folder, "skifteplan.xml");
		// The trigger watches skifteplan.xml in the folder that NewFolder filled with the sample
		// plan.
		FileTriggerCE trigger = new FileTriggerCE("trigger" + Guid.NewGuid().ToString("N"), folder, "skifteplan.xml", Garnovia.Interval.Insert);
		int found = 0, updated = 0;
		trigger.OnFileFound += path => found++;
		trigger.OnFileUpdated += path => updated++;

		// Each Execute raises OnFileFound while the file exists. OnFileUpdated is raised only
		// after the write time has moved since the trigger last recorded it, so three runs give 3
		// found and 1 updated.
		trigger.Execute();
		File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
		trigger.Execute();
		trigger.Execute();
		Assert.Equal(3, found);
		Assert.Equal(1, updated);

		File.SetLastWriteTime(file, DateTime.Now.AddMinutes(2));
		// UpdateFileInfo records the current write time, so a change made before the call is not
		// reported.
		trigger.UpdateFileInfo(file);
		trigger.Execute();
		Assert.Equal(1, updated);

		// When the time is recorded first and the file changes afterwards, the next Execute
		// reports the change.
		trigger.UpdateFileInfo(file);
		File.SetLastWriteTime(file, DateTime.Now.AddMinutes(3));
		trigger.Execute();
		Assert.Equal(2, updated);
	}
}
