// Plain stand-in for the Windows CE soft keyboard (Microsoft.WindowsCE.Forms.InputPanel):
// a desktop has no soft input panel, so Enabled is only remembered.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		public bool Enabled { get; set; }
	}
}
