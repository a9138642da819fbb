/*
 * Drives a BlandingDialog on a fresh copy of the sample plan through its named controls. It checks
 * that creating, renaming, composing and deleting a middel or mixture changes the application's
 * tables. Each test gets its own ApplicationLogic and dialog from the constructor, and Dispose
 * hides the dialog afterwards. Text boxes are written by setting Text and then raising OnLostFocus
 * through reflection, so the tests expect the dialog to store an edit only when the box loses
 * focus.
 */
using System;
using System.Data;
using System.Windows.Forms;
using BaseClassesExtensions.CE;
using Garnovia.Components.Controls;
using Lantanix.Skifteplan;
using SkifteplanPDA;
using Xunit;

public class BlandingDialogTests : IDisposable
{
	ApplicationLogic app = TestData.NewApp();
	BlandingDialog dialog;

	/// <summary>
	/// The dialog as the Sprøyting tab opens it for Sproyt row 2, which uses Ariane S as row 1 does
	/// </summary>
	public BlandingDialogTests()
	{
		DataRow owner = app.Sproyt.Select("ID=2")[0];
		dialog = new BlandingDialog(app, owner["MiddelID"], owner);
		dialog.Show();
	}

	public void Dispose()
	{
		dialog.Hide();
	}

	Control Named(string name)
	{
		// Searches nested child controls too and takes the first match, so a name that no control
		// has throws instead of giving null.
		return dialog.Controls.Find(name, true)[0];
	}

	void Click(string button)
	{
		((Button)Named(button)).PerformClick();
	}

	void Write(string textBox, string text)
	{
		Named(textBox).Text = text;
		// The assertions after each Write expect the text to reach the data only once focus is
		// lost.
		TestData.Invoke(Named(textBox), "OnLostFocus", EventArgs.Empty);
	}

	[Fact]
	public void ANewBlandingIsNamedAndGivenDoseAndUnit()
	{
		Assert.Equal("Ariane S", Named("Navn").Text);
		Assert.False(Named("Dose").Enabled);

		Click("NewButton");
		Assert.Equal("Blanding 2", Named("Navn").Text);
		// Queued before the Write below, since the name Roundup is expected to bring up a modal
		// form, which this answers with OK. The stored name stays Blanding 2 after it.
		TestData.Answer<Form>(box => box.DialogResult = DialogResult.OK);
		Write("Navn", "Roundup");
		Assert.Equal("Blanding 2", app.FinnBlanding(5)["Middel"]);
		Write("Navn", "Min blanding");
		Write("Dose", (2.5f).ToString());
		Write("Enhet", "dl");

		DataRow middel = app.FinnBlanding(5);
		Assert.Equal(new object[] { "Min blanding", 2.5f, "dl" }, new[] { middel["Middel"], middel["Mengde"], middel["Enhet"] });
		// The new blanding gets ID 5, and the dialog keeps it as the selected ID.
		Assert.Equal(5, dialog.selectedID);
	}

	[Fact]
	public void MixtureComponentsAreAddedChosenAndRemoved()
	{
		Click("NewButton");
		TestData.Invoke(Named("Blanding"), "OnClick", EventArgs.Empty);
		Assert.True(Named("panel1").Visible);
		Click("AddComponent");
		Click("AddComponent");
		CEGrid grid = TestData.Find<CEGrid>(dialog);
		Assert.Equal(2, TestData.RowCount(grid));

		TestData.Tap(grid, 0, 0);
		grid.comboBox.SelectedIndex = 1;
		TestData.Tap(grid, 0, 1);
		TestData.Find<CETextEdit>(grid).textBox.Text = (0.4f).ToString();
		TestData.Tap(grid, 1, 2);
		Click("DeleteComponent");

		DataRow[] components = app.Blanding.Select("BlandingID=5");
		Assert.Single(components);
		Assert.Equal(new object[] { 2, 0.4f, "l" }, new[] { components[0]["MiddelID"], components[0]["Mengde"], components[0]["Enhet"] });
		Assert.Equal("Roundup", TestData.Text(grid, 0, 0));
	}

	[Fact]
	public void OnlyAMiddelThatNoOtherRowUsesCanBeDeleted()
	{
		ListBox list = (ListBox)Named("listBox1");
		// Entry 3 is expected to be Roundup, which no other row uses. After it is deleted three
		// entries remain, and entry 0, used by a Sproyt row, can't be deleted.
		list.SelectedIndex = 3;
		Assert.True(Named("DeleteButton").Enabled);
		TestData.Answer<Form>(box => box.DialogResult = DialogResult.Yes);
		Click("DeleteButton");

		Assert.Null(app.FinnBlanding("Roundup"));
		Assert.Equal(3, list.Items.Count);
		list.SelectedIndex = 0;
		Assert.False(Named("DeleteButton").Enabled);

		// A dialog for a row not yet in the table, with no MiddelID, starts with its Slett button
		// disabled.
		BlandingDialog forNewRow = new BlandingDialog(app, DBNull.Value, app.Sproyt.NewRow());
		Assert.False(TestData.Find<Button>(forNewRow, "Slett").Enabled);
	}
}
