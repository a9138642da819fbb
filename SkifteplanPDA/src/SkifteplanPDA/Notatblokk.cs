/*
 * Dialog that edits the text of a note reached from a placeholder's first data row through
 * relationName. The constructor shows the note's Data. OK creates a note through app.CreateNewNote
 * when none is linked, stores its ID in fieldName and then writes the text, while Cancel changes
 * nothing.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Lantanix.Skifteplan;

namespace SkifteplanPDA
{
	/// <summary>
	/// Redigerer teksten (Notater.Data) i notatet som radene når gjennom relationName
	/// </summary>
	public class Notatblokk : System.Windows.Forms.Form
	{
		public Label infoLabel;
		private TextBox NotatText;
		private MainMenu mainMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private ApplicationLogic app;
		private DataRowPlaceHolder row;
		private string relationName;
		private string fieldName;

		public Notatblokk(ApplicationLogic app, DataRowPlaceHolder row, string relationName, string fieldName)
		{
			InitializeComponent();
			this.app = app;
			this.row = row;
			this.relationName = relationName;
			this.fieldName = fieldName;

			// Only the placeholder's first row is looked at; without a linked note the box starts
			// empty.
			DataRow note = row.dataRows[0].GetParentRow(relationName);
			if (note != null)
			{
				NotatText.Text = note["Data"].ToString();
			}
		}

		#region Windows Form Designer
		private void InitializeComponent()
		{
			this.infoLabel = new System.Windows.Forms.Label();
			this.NotatText = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new System.Drawing.Point(8, 8);
			this.infoLabel.Name = "infoLabel";
			this.infoLabel.Size = new System.Drawing.Size(224, 20);
			// 
			// NotatText
			// 
			this.NotatText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.NotatText.Location = new System.Drawing.Point(8, 32);
			this.NotatText.Multiline = true;
			this.NotatText.Name = "NotatText";
			this.NotatText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.NotatText.Size = new System.Drawing.Size(224, 228);
			this.NotatText.TabIndex = 1;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Fullført";
			this.menuItem1.Click += new System.EventHandler(this.OK_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Avbryt";
			this.menuItem2.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// Notatblokk
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.NotatText);
			this.Controls.Add(this.infoLabel);
			this.Menu = this.mainMenu1;
			this.Name = "Notatblokk";
			this.Text = "SkifteplanPDA notat";
			this.ResumeLayout(false);
		}
		#endregion

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void OK_Click(object sender, System.EventArgs e)
		{
			DataRow note = row.dataRows[0].GetParentRow(relationName);
			if (note == null)
			{
				note = app.CreateNewNote(row.dataRows[0]);
				// The new ID is written through the placeholder, so the relation finds this note
				// next time.
				row[fieldName] = note["ID"];
			}
			note["Data"] = NotatText.Text;
			this.DialogResult = DialogResult.OK;
		}
	}
}
