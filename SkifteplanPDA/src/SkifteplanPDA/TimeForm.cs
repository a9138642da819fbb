/*
 * Small dialog for choosing a time: the caller sets Hour and Minute, shows the dialog, and reads
 * them back after OK. The two menu items only set DialogResult.
 */
using System;
using System.Windows.Forms;

namespace SkifteplanPDA
{
	public class TimeForm : System.Windows.Forms.Form
	{
		public Label infoLabel;
		private NumericUpDown HourUpDown;
		private NumericUpDown MinuteUpDown;
		private Label label1;
		private MainMenu mainMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem2;

		public int Hour
		{
			get { return (int)HourUpDown.Value; }
			// NumericUpDown throws ArgumentOutOfRangeException for a value outside 0–23 here, or
			// outside 0–59 for Minute.
			set { HourUpDown.Value = value; }
		}

		public int Minute
		{
			get { return (int)MinuteUpDown.Value; }
			set { MinuteUpDown.Value = value; }
		}

		public TimeForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer
		private void InitializeComponent()
		{
			this.infoLabel = new System.Windows.Forms.Label();
			this.HourUpDown = new System.Windows.Forms.NumericUpDown();
			this.MinuteUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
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
			// HourUpDown
			// 
			this.HourUpDown.Location = new System.Drawing.Point(16, 40);
			this.HourUpDown.Maximum = 23;
			this.HourUpDown.Name = "HourUpDown";
			this.HourUpDown.Size = new System.Drawing.Size(56, 22);
			this.HourUpDown.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(76, 42);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(12, 20);
			this.label1.Text = ".";
			// 
			// MinuteUpDown
			// 
			this.MinuteUpDown.Location = new System.Drawing.Point(92, 40);
			this.MinuteUpDown.Maximum = 59;
			this.MinuteUpDown.Name = "MinuteUpDown";
			this.MinuteUpDown.Size = new System.Drawing.Size(56, 22);
			this.MinuteUpDown.TabIndex = 2;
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
			// TimeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.MinuteUpDown);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.HourUpDown);
			this.Controls.Add(this.infoLabel);
			this.Menu = this.mainMenu1;
			this.Name = "TimeForm";
			this.Text = "SkifteplanPDA klokke";
			this.ResumeLayout(false);
		}
		#endregion

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void OK_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}
	}
}
