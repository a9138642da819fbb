// Working replacement for the maker's BaseClassesExtensions.CE.CETextEdit, written from CEGrid's use:
// a text box with OK and Cancel buttons that can put back the last accepted text.
using System;
using System.Windows.Forms;

namespace BaseClassesExtensions.CE
{
	public class CETextEdit : UserControl
	{
		public TextBox textBox = new TextBox();
		public Button okButton = new Button();
		public Button cancelButton = new Button();

		public event EventHandler OnOK;
		public event EventHandler OnCancel;

		private string savedContent = "";

		public CETextEdit()
		{
			okButton.Text = "OK";
			cancelButton.Text = "X";
			okButton.Click += delegate { if (OnOK != null) OnOK(this, EventArgs.Empty); };
			cancelButton.Click += delegate { if (OnCancel != null) OnCancel(this, EventArgs.Empty); };
			Controls.Add(textBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			int buttons = (okButton.Visible ? okButton.Width : 0) + (cancelButton.Visible ? cancelButton.Width : 0);
			textBox.Bounds = new System.Drawing.Rectangle(0, 0, Math.Max(0, Width - buttons), Height);
			cancelButton.Location = new System.Drawing.Point(Width - cancelButton.Width, 0);
			okButton.Location = new System.Drawing.Point(textBox.Width, 0);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
			{
				textBox.Focus();
				textBox.SelectAll();
			}
		}

		public void SaveContent()
		{
			savedContent = textBox.Text;
		}

		public void RestoreContent()
		{
			textBox.Text = savedContent;
			textBox.SelectionStart = savedContent.Length;
		}
	}
}
