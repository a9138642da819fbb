/*
 * Starts the main form on folders whose config file sets one skifteplan setting, and checks its
 * effect. ShowLogAndDatabaseTabs adds the Logg and Database tabs, and ShowSkifteOgVekstnavn adds a
 * crop column to the Skifter grid.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garnovia.Components;
using Garnovia.Components.Controls;
using SkifteplanPDA;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// The main form on a data folder whose config file sets the setting to value
	/// </summary>
	static MainForm Start(string setting, bool value)
	{
		string folder = TestData.NewFolder();
		Configuration config = new Configuration();
		// The bool is stored through ToString, so as True or False.
		config.SetValue("skifteplan", setting, value.ToString());
		config.Save(Path.Combine(folder, Program.ConfigFileName));
		return Program.Start(folder);
	}

	[Fact]
	public void LogAndDatabaseTabsShowOnlyWhenSet()
	{
		Assert.Null(TestData.Find<TabPage>(Start("ShowLogAndDatabaseTabs", false), "Logg"));
		MainForm form = Start("ShowLogAndDatabaseTabs", true);

		// A line written to the shared component log must appear last in the Logg list as level,
		// module and text.
		Component._log.WriteLine(5, "test", "Hei fra testen");
		ListBox log = TestData.Find<ListBox>(TestData.Find<TabPage>(form, "Logg"));
		Assert.EndsWith("5 test Hei fra testen", (string)log.Items[log.Items.Count - 1]);

		TabPage database = TestData.Find<TabPage>(form, "Database");
		TestData.Find<ComboBox>(database).SelectedItem = "skiftdat";
		DataGrid grid = TestData.Find<DataGrid>(database);
		// Choosing skiftdat binds the grid to that table, which has 4 rows in the sample plan.
		Assert.Equal(4, form.BindingContext[grid.DataSource].Count);
	}

	[Fact]
	public void SkifterShowTheCropOnlyWhenSet()
	{
		MainForm without = Start("ShowSkifteOgVekstnavn", false);
		Assert.Equal(1, TestData.ColumnCount(TestData.Find<CEGrid>(TestData.Find<TabPage>(without, "Skifter"))));

		CEGrid grid = TestData.Find<CEGrid>(TestData.Find<TabPage>(Start("ShowSkifteOgVekstnavn", true), "Skifter"));
		Assert.Equal(2, TestData.ColumnCount(grid));
		// Row 0 shows skifte Nordjordet with the crop Bygg.
		Assert.Equal(new[] { "Nordjordet", "Bygg" }, new[] { 0, 1 }.Select(column => TestData.Text(grid, 0, column)));
	}
}
