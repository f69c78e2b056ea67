/*
 * Shows a fixed modal box that names the product and the executing assembly's version and closes
 * with its OK button.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace test_HuExploer4
{
	/// <summary>
	/// バージョン情報
	/// </summary>
	public class VersionDialog : Form
	{
		private Label label1 = new Label();
		private Button button1 = new Button();

		public VersionDialog()
		{
			Text = "バージョン情報";
			ClientSize = new Size(280, 110);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			// Produces two lines, the product name and then Version with the assembly version, and
			// the tests compare this text exactly.
			label1.Text = Application.ProductName + "\nVersion " + Assembly.GetExecutingAssembly().GetName().Version;
			label1.SetBounds(20, 20, 240, 40);
			button1.Text = "OK";
			button1.DialogResult = DialogResult.OK;
			button1.SetBounds(180, 72, 85, 25);
			Controls.AddRange(new Control[] { label1, button1 });
			AcceptButton = button1;
		}
	}
}
