/*
 * Builds a fixed modal box for changing one directory entry: its file type, two protection flags
 * and its load and run addresses. The caller fills and reads the public controls directly, before
 * and after ShowDialog, and nothing here checks or converts their contents. OK and Cancel close
 * the box through their DialogResult values, and Enter and Escape press them through AcceptButton
 * and CancelButton.
 */
using System.Drawing;
using System.Windows.Forms;

namespace test_HuExploer4
{
	/// <summary>
	/// ファイル形式の変更（ファイルのプロパティ）
	/// </summary>
	public class PropertyDialog : Form
	{
		/// <summary>
		/// The two type lists share the same bounds, so the caller shows only one of them; the
		/// tests set SelectedIndex on whichever one is Visible.
		/// </summary>
		public ComboBox comboBox1 = new ComboBox();	//HuBASICのファイル形式
		public ComboBox comboBox2 = new ComboBox();	//FAT12(Los-Angels)のファイル形式
		public CheckBox checkBox1 = new CheckBox();	//ライトプロテクト
		public CheckBox checkBox2 = new CheckBox();	//書き込み禁止
		public TextBox textBox1 = new TextBox();		//開始アドレス
		public TextBox textBox2 = new TextBox();		//実行アドレス
		public Label label4 = new Label();			//変更前の開始アドレス
		public Label label5 = new Label();			//変更前の実行アドレス
		private Label label1 = new Label();
		private Label label2 = new Label();
		private Label label3 = new Label();
		private Button button1 = new Button();
		private Button button2 = new Button();

		public PropertyDialog()
		{
			ClientSize = new Size(300, 190);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			label1.Text = "ファイル形式";
			label1.SetBounds(12, 15, 90, 20);
			comboBox1.Items.AddRange(new object[] { "Bin", "Bas", "Asc" });
			comboBox2.Items.AddRange(new object[] { "ファイル", "LAバイナリ" });
			// DropDownList allows only the listed items, so SelectedIndex follows the order they
			// were added: Bin 0, Bas 1, Asc 2, and ファイル 0, LAバイナリ 1.
			comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox1.SetBounds(110, 12, 120, 20);
			comboBox2.SetBounds(110, 12, 120, 20);
			checkBox1.Text = "ライトプロテクト";
			checkBox1.SetBounds(12, 42, 130, 20);
			checkBox2.Text = "書き込み禁止";
			checkBox2.SetBounds(150, 42, 130, 20);
			label2.Text = "開始アドレス";
			label2.SetBounds(12, 75, 90, 20);
			textBox1.SetBounds(110, 72, 60, 20);
			label4.SetBounds(180, 75, 60, 20);
			label3.Text = "実行アドレス";
			label3.SetBounds(12, 105, 90, 20);
			textBox2.SetBounds(110, 102, 60, 20);
			label5.SetBounds(180, 105, 60, 20);
			button1.Text = "OK";
			button1.DialogResult = DialogResult.OK;
			button1.SetBounds(110, 150, 85, 25);
			button2.Text = "キャンセル";
			button2.DialogResult = DialogResult.Cancel;
			button2.SetBounds(203, 150, 85, 25);
			Controls.AddRange(new Control[] { label1, comboBox1, comboBox2, checkBox1, checkBox2,
				label2, textBox1, label4, label3, textBox2, label5, button1, button2 });
			AcceptButton = button1;
			CancelButton = button2;
		}
	}
}
