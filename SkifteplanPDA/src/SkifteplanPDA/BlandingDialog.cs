/*
 * A Windows CE dialog for choosing, editing, creating and deleting entries in app.Plvern, each of
 * which is either a single item or a mixture of components. The list box is filled from
 * app.Sprøytemidler, and selecting an item loads its row through app.FinnBlanding. The row's
 * fields go into the text boxes and its "plvernblanding" child rows go into the component grid.
 * Lost-focus handlers write edits straight back into that row. Entries referenced by
 * "plvernsproyt" rows other than owner are locked. The menu only sets DialogResult.
 */
#region
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Lantanix.Skifteplan;
using Garnovia.Components;
using Garnovia.Components.Controls;
#endregion

namespace SkifteplanPDA
{
	public class BlandingDialog : Form
	{

		private MainMenu mainMenu1;
		private Panel panel1;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private Button NewButton;
		private Button DeleteButton;
		private DataGridTableStyle dataGridTableStyle1;
		private DataGridTextBoxColumn dataGridTextBoxColumn1;
		private DataGridTextBoxColumn dataGridTextBoxColumn2;
		private DataGridTextBoxColumn dataGridTextBoxColumn3;
		private ListBox listBox1;
		private ApplicationLogic app;
		private TextBox Navn;
		private TextBox Enhet;
		private TextBox Dose;
		private CEGrid grid;
		private ComponentGridHandler gridHandler;
		private Button AddComponent;
		private Button DeleteComponent;
		private DataRow parentRow;
		private CheckBox Blanding;
		public int selectedID;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private Panel panel2;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		public DataRow owner;



		/// <summary>
		/// objID of DBNull means nothing is preselected, so selectedID stays -1.
		/// InitializeComponent must run before InitalizeTheOtherComponents, because the latter uses
		/// panel1, panel2 and listBox1.
		/// </summary>
		public BlandingDialog (ApplicationLogic app, object objID, DataRow owner)
		{
			InitializeComponent();
			this.app = app;
			selectedID = -1;
			if (objID != DBNull.Value) {
				selectedID = (int)objID;
			}
			this.owner = owner;
			InitalizeTheOtherComponents();
		}

		private void InitalizeTheOtherComponents()
		{
			grid = new CEGrid ("middel");
			// Leaves room for the two 40-pixel-wide component buttons, scaled by the DPI factor;
			// the +0.5 rounds to the nearest pixel, so a factor of 2 gives 80.
			grid.Size = new Size (panel1.Width - (int)(40f*GridHandler.dpiFactorX + 0.5f), panel1.Height);
			grid.Location = new Point(0,0);
			grid.hScrollBar.Visible = false;
			grid.Dock = DockStyle.Fill;
			grid.Resize +=new EventHandler (grid_Resize);
			panel2.Controls.Add (grid);
			grid.ResizeGrid();
			gridHandler = new ComponentGridHandler (app, grid);
			StringInt[] mixtures = app.Sprøytemidler;
			listBox1.Items.Clear();
			// Setting SelectedItem to the entry whose Value equals selectedID raises
			// SelectedIndexChanged, which loads that row. If no entry matches, the edit fields
			// stay disabled.
			foreach (StringInt s in mixtures) {
				listBox1.Items.Add (s);
				if (s.Value == selectedID) {
					listBox1.SelectedItem = s;
				}
			}
		}

		private void grid_Resize (object sender, EventArgs e) {
			grid.ResizeGrid();
		}







		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

	

		#region Windows Form Designer generated code
		/// <summary>
		///	Required method for Designer support - do not modify
		///	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new MainMenu();
			this.menuItem1 = new MenuItem();
			this.menuItem2 = new MenuItem();
			this.panel1 = new Panel();
			this.panel2 = new Panel();
			this.DeleteComponent = new Button();
			this.AddComponent = new Button();
			this.label1 = new Label();
			this.Navn = new TextBox();
			this.label2 = new Label();
			this.label3 = new Label();
			this.Enhet = new TextBox();
			this.Dose = new TextBox();
			this.label4 = new Label();
			this.NewButton = new Button();
			this.DeleteButton = new Button();
			this.dataGridTableStyle1 = new DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new DataGridTextBoxColumn();
			this.dataGridTextBoxColumn2 = new DataGridTextBoxColumn();
			this.dataGridTextBoxColumn3 = new DataGridTextBoxColumn();
			this.listBox1 = new ListBox();
			this.Blanding = new CheckBox();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.panel1.SuspendLayout();
			base.SuspendLayout();
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			this.menuItem1.Text = "Fullført";
			this.menuItem1.Click += new EventHandler(this.OK_Click);
			this.menuItem2.Text = "Avbryt";
			this.menuItem2.Click += new EventHandler(this.Cancel_Click);
			this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right |  AnchorStyles.Bottom;
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Controls.Add(this.DeleteComponent);
			this.panel1.Controls.Add(this.AddComponent);
			this.panel1.Location = new Point(0, 96);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(242, 169);
			this.panel1.Resize +=new EventHandler(this.panel1_Resize);
			this.panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right |  AnchorStyles.Bottom;
			this.panel2.Location = new Point(3,0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(203, 167);
			this.DeleteComponent.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.DeleteComponent.Location = new Point(212, 38);
			this.DeleteComponent.Name = "DeleteComponent";
			this.DeleteComponent.Size = new Size(26, 32);
			this.DeleteComponent.TabIndex = 0;
			this.DeleteComponent.Text = "-";
			this.DeleteComponent.Click +=new EventHandler(this.DeleteComponent_Click);
			this.AddComponent.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.AddComponent.Location = new Point(212, 0);
			this.AddComponent.Name = "AddComponent";
			this.AddComponent.Size = new Size(26, 32);
			this.AddComponent.TabIndex = 1;
			this.AddComponent.Text = "+";
			this.AddComponent.Click +=new EventHandler(this.AddComponent_Click);
			this.label1.Location = new Point(104, 4);
			this.label1.Name = "label1";
			this.label1.Size = new Size(40, 16);
			this.label1.Text = "Navn:";
			this.Navn.Enabled = false;
			this.Navn.Location = new Point(144, 2);
			this.Navn.Name = "Navn";
			this.Navn.Size = new Size(88, 21);
			this.Navn.TabIndex = 8;
			this.Navn.Text = "Navn";
			this.Navn.TextChanged +=new EventHandler(this.Navn_TextChanged);
			this.Navn.GotFocus +=new EventHandler(this.Navn_GotFocus);
			this.Navn.LostFocus +=new EventHandler(this.Navn_LostFocus);
			this.label2.Location = new Point(104, 44);
			this.label2.Name = "label2";
			this.label2.Size = new Size(40, 16);
			this.label2.Text = "Enhet:";
			this.label3.Location = new Point(104, 24);
			this.label3.Name = "label3";
			this.label3.Size = new Size(40, 16);
			this.label3.Text = "Dose:";
			this.Enhet.Enabled = false;
			this.Enhet.Location = new Point(144, 42);
			this.Enhet.Name = "Enhet";
			this.Enhet.Size = new Size(40, 21);
			this.Enhet.TabIndex = 5;
			this.Enhet.Text = "Enhet";
			this.Enhet.GotFocus +=new EventHandler(this.Navn_GotFocus);
			this.Enhet.LostFocus +=new EventHandler(this.Enhet_LostFocus);
			this.Dose.Enabled = false;
			this.Dose.Location = new Point(144, 22);
			this.Dose.Name = "Dose";
			this.Dose.Size = new Size(40, 21);
			this.Dose.TabIndex = 4;
			this.Dose.Text = "Dose";
			this.Dose.GotFocus +=new EventHandler(this.Navn_GotFocus);
			this.Dose.LostFocus +=new EventHandler(this.Dose_LostFocus);
			this.label4.Location = new Point(192, 24);
			this.label4.Name = "label4";
			this.label4.Size = new Size(40, 16);
			this.label4.Text = "pr.daa";
			this.NewButton.Location = new Point(2, 63);
			this.NewButton.Name = "NewButton";
			this.NewButton.Size = new Size(47, 28);
			this.NewButton.TabIndex = 2;
			this.NewButton.Text = "Ny";
			this.NewButton.Click +=new EventHandler(this.NewButton_Click);
			this.DeleteButton.Enabled = false;
			this.DeleteButton.Location = new Point(55, 63);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.Size = new Size(47, 28);
			this.DeleteButton.TabIndex = 1;
			this.DeleteButton.Text = "Slett";
			this.DeleteButton.Click +=new EventHandler(this.DeleteButton_Click);
			this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
			this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn2);
			this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn3);
			this.dataGridTableStyle1.MappingName = "blanding";
			this.dataGridTextBoxColumn1.Format = "";
			this.dataGridTextBoxColumn1.FormatInfo = null;
			this.dataGridTextBoxColumn1.HeaderText = "Middel";
			this.dataGridTextBoxColumn1.MappingName = "Middel";
			this.dataGridTextBoxColumn1.NullText = "";
			this.dataGridTextBoxColumn2.Format = "";
			this.dataGridTextBoxColumn2.FormatInfo = null;
			this.dataGridTextBoxColumn2.HeaderText = "Mengde";
			this.dataGridTextBoxColumn2.MappingName = "Mengde";
			this.dataGridTextBoxColumn2.Width = 25;
			this.dataGridTextBoxColumn3.Format = "";
			this.dataGridTextBoxColumn3.FormatInfo = null;
			this.dataGridTextBoxColumn3.HeaderText = "Enhet";
			this.dataGridTextBoxColumn3.MappingName = "Enhet";
			this.dataGridTextBoxColumn3.Width = 25;
			this.listBox1.DisplayMember = "Text";
			this.listBox1.Location = new Point(2, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new Size(100, 58);
			this.listBox1.TabIndex = 13;
			this.listBox1.ValueMember = "Value";
			this.listBox1.SelectedIndexChanged +=new EventHandler(this.listBox1_SelectedIndexChanged);
			this.Blanding.Enabled = false;
			this.Blanding.Location = new Point(141, 64);
			this.Blanding.Name = "Blanding";
			this.Blanding.Size = new Size(82, 20);
			this.Blanding.TabIndex = 0;
			this.Blanding.Text = "Blanding";
			this.Blanding.CheckStateChanged +=new EventHandler(this.Blanding_CheckStateChanged);
			this.AutoScaleDimensions = new SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			base.ClientSize = new Size(240, 268);
			base.Controls.Add(this.Blanding);
			base.Controls.Add(this.DeleteButton);
			base.Controls.Add(this.NewButton);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.Dose);
			base.Controls.Add(this.Enhet);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.Navn);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.panel1);
			base.Controls.Add(this.listBox1);
			base.Menu = this.mainMenu1;
			base.Name = "BlandingDialog";
			this.Text = "Plantevern";
			base.Resize +=new EventHandler(this.BlandingDialog_Resize);
			this.panel1.ResumeLayout(false);
			base.ResumeLayout(false);
		}
		#endregion

		private void OK_Click (object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void Cancel_Click (object sender, EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
		}



		/// <summary>
		/// Central refresh: the add, delete and rename handlers all call this to reload the row,
		/// the grid and the enabled and visible states from the data.
		/// </summary>
		private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listBox1.SelectedItem == null)
				return;
			Navn.Enabled = true;
			Enhet.Enabled = true;
			Dose.Enabled = true;
			Blanding.Enabled = true;
			StringInt si = (StringInt)listBox1.SelectedItem;
			parentRow = app.FinnBlanding (si.Value);
			if (parentRow == null) {
				Navn.Text = "";
				Enhet.Text = "";
				Dose.Text = "";
				selectedID = -1;
				gridHandler.DataRows = new DataRow[0];
			} else {
				selectedID = si.Value;
				Navn.Text = parentRow["Middel"].ToString();
				Dose.Text = parentRow["Mengde"].ToString();
				Enhet.Text = parentRow["Enhet"].ToString();
				gridHandler.DataRows = parentRow.GetChildRows("plvernblanding");
			}
			// An entry counts as a mixture when it has any component rows; then the single-item
			// fields are hidden and the grid panel is shown instead.
			bool mixture = !(gridHandler.DataRows.Length == 0);
			Navn.Visible = !mixture;
			Dose.Visible = !mixture;
			Enhet.Visible = !mixture;
			Blanding.Checked = mixture;
			panel1.Visible = mixture;
			label1.Visible = label2.Visible = label3.Visible = label4.Visible = !mixture;

			DataRow [] parents = parentRow == null ? new DataRow[0] : parentRow.GetChildRows("plvernsproyt");
			bool isUsed = false;
			foreach (DataRow r in parents)
				if (r == owner)
					isUsed = true;
			// owner may be among the referencing rows; with owner plus one other row, 2 > 1 locks
			// the entry, while with only owner, 1 > 1 leaves it editable.
			bool isUsedByOtherThanThis = (parents.Length > (isUsed ? 1 : 0));
			Dose.Enabled = !(isUsedByOtherThanThis);
			Enhet.Enabled = !(isUsedByOtherThanThis);
			panel1.Enabled = !isUsedByOtherThanThis;
			// Deletion needs a loaded row that is neither a mixture nor used by another row.
			DeleteButton.Enabled = parentRow != null && !(isUsedByOtherThanThis || mixture);
		}

		private void AddComponent_Click(object sender, EventArgs e)
		{
			app.AddMixtureComponent(parentRow);
			// Re-running the selection handler rereads the child rows, so the grid shows the added
			// component.
			listBox1_SelectedIndexChanged (this, System.EventArgs.Empty);
		}

		private void DeleteComponent_Click(object sender, EventArgs e)
		{
			int[] sr = grid.SelectedRowIndexes;
			if (sr.Length == 0) {
				return;
			}
			// Only the first selected grid row is deleted; the refresh that follows reloads the
			// children from parentRow.
			gridHandler.DataRows[sr[0]].Delete();
			listBox1_SelectedIndexChanged (this, System.EventArgs.Empty);
		}

		private void Navn_TextChanged(object sender, EventArgs e)
		{

		}



		private void Navn_LostFocus(object sender, EventArgs e)
		{
			if (parentRow == null)
				return;
			StringInt si = (StringInt)listBox1.SelectedItem;
			// Rejects a name already held by a different row and keeps focus in the box, so the
			// name is not written.
			DataRow dr = app.FinnBlanding (Navn.Text);
			if (dr != null && dr != parentRow) {
				MessageBox.Show ("Dette plantevernmiddelet finnes allerede");
				Navn.Focus();
				return;
			}
			parentRow["Middel"] = Navn.Text;
			int indx = listBox1.SelectedIndex;
			// Removing and reinserting the item at the same index and then reselecting it reruns
			// the selection handler.
			listBox1.Items.Remove (si);
			listBox1.Items.Insert (indx, si);
			listBox1.SelectedItem = si;
			inputPanel1.Enabled = false;
		}

		private void Dose_LostFocus(object sender, EventArgs e)
		{
			if (parentRow == null)
				return;
			// If float.Parse fails, the box is reset to the previous value and the row is left
			// unchanged.
			object oldValue = parentRow["Mengde"];
			try {
				parentRow["Mengde"] = float.Parse (Dose.Text);
			} catch (Exception) {
				Dose.Text = oldValue.ToString();
			}
			inputPanel1.Enabled = false;
		}

		private void Enhet_LostFocus(object sender, EventArgs e)
		{
			if (parentRow == null)
				return;
			parentRow["Enhet"] = Enhet.Text;
			inputPanel1.Enabled = false;
		}

		private void Blanding_CheckStateChanged(object sender, EventArgs e)
		{
			if (parentRow == null)
				return;
			// A row with components cannot be unchecked; the box is forced back on.
			if (app.IsMixture (parentRow)) {
				if (!Blanding.Checked) {
					Blanding.Checked = true;
				}
				return;
			}
			if (Blanding.Checked) {
				panel1.Visible = true;
			} else {
				panel1.Visible = false;
			}
		}

		/// <summary>
		/// Shared by all three text boxes: shows the soft input panel, which the lost-focus
		/// handlers hide again.
		/// </summary>
		private void Navn_GotFocus(object sender, EventArgs e)
		{
			inputPanel1.Enabled = true;
		}

		/// <summary>
		/// The new name numbers past existing "Blanding N" names, so "Blanding 1" and "Blanding 3"
		/// give "Blanding 4". Names that do not split into exactly two parts or that end in a
		/// non-integer are ignored. Clearing SelectedIndex first ensures that setting it to 0
		/// raises the change event.
		/// </summary>
		private void NewButton_Click(object sender, EventArgs e)
		{
			DataRow newRow = app.Plvern.NewRow();
			newRow["id"] = app.NextID (newRow);
			DataRow[] rows = app.Plvern.Select ("Middel like 'Blanding *'");
			int maxIndex = 0;
			foreach (DataRow r in rows) {
				String middelName = r["middel"].ToString();
				string [] parts = middelName.Split(' ');
				if (parts.Length == 2) {
					try {
						maxIndex = Math.Max (int.Parse(parts[1]), maxIndex);
					} catch (Exception) {}
				}
			}
			maxIndex++;
			newRow["Middel"] = "Blanding " + maxIndex.ToString();
			app.Plvern.Rows.Add (newRow);
			parentRow = newRow;
			listBox1.SelectedIndex = -1;
			listBox1.Items.Insert (0, new StringInt ((int)(newRow["ID"]), newRow["Middel"].ToString()));
			listBox1.SelectedIndex = 0;
		}

		private void DeleteButton_Click(object sender, EventArgs e)
		{
			// The default button is No. On Yes, owner's MiddelID is cleared and the row is
			// deleted. Selection then stays at the same index, or moves back one when the last
			// item was removed.
			if (MessageBox.Show ("Ønsker du å slette " + parentRow["Middel"] + " ?", "Slette plantevernmiddel", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
				owner["MiddelID"] = DBNull.Value;
				parentRow.Delete();
				int indx = listBox1.SelectedIndex;
				listBox1.Items.RemoveAt(indx);
				if (listBox1.Items.Count <= indx) {
					indx--;
				}
				listBox1.SelectedIndex = indx;
			}

		}

		private void panel1_Resize(object sender, EventArgs e)
		{
		}

		private void BlandingDialog_Resize (object sender, EventArgs e) {
		}

	}
}
