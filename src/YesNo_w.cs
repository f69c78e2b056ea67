/*
 * Builds the fixed box that asks whether to overwrite an existing file when copying to a folder.
 * The caller writes the question, both file names, their size and date lines and the two icons
 * into the public labels and picture boxes, then reads the DialogResult that was chosen.
 */
using System.Drawing;
using System.Windows.Forms;

namespace test_HuExploer4
{
	/// <summary>
	/// フォルダへコピーで、同じ名前のファイルがあるときの上書き確認
	/// </summary>
	public class YesNo_w : Form
	{
		public Label label1 = new Label();			//確認の文
		public Label label2 = new Label();			//現在のファイル
		public Label label3 = new Label();			//新しいファイル
		public Label label4 = new Label();			//現在のファイルのサイズと日付
		public Label label5 = new Label();			//新しいファイルのサイズと日付
		public PictureBox pictureBox2 = new PictureBox();
		public PictureBox pictureBox3 = new PictureBox();
		public Button button1 = new Button();		//はい
		public Button button2 = new Button();		//すべて上書き
		public Button button3 = new Button();		//いいえ
		public Button button4 = new Button();		//キャンセル

		public YesNo_w()
		{
			Text = "ファイル上書きの確認";
			ClientSize = new Size(490, 210);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			label1.SetBounds(12, 12, 466, 20);
			label2.SetBounds(70, 40, 400, 16);
			pictureBox2.SetBounds(20, 56, 32, 32);
			label4.SetBounds(70, 58, 400, 32);
			label3.SetBounds(70, 98, 400, 16);
			pictureBox3.SetBounds(20, 116, 32, 32);
			label5.SetBounds(70, 118, 400, 32);
			// Overwrite-all comes back as DialogResult.Ignore, so it can be told apart from a
			// single Yes. There is no AcceptButton, so Enter presses only the focused button.
			SetButton(button1, "はい(&Y)", DialogResult.Yes, 86);
			SetButton(button2, "すべて上書き(&A)", DialogResult.Ignore, 185);
			SetButton(button3, "いいえ(&N)", DialogResult.No, 284);
			SetButton(button4, "キャンセル", DialogResult.Cancel, 383);
			Controls.AddRange(new Control[] { label1, label2, pictureBox2, label4, label3, pictureBox3, label5 });
			CancelButton = button4;
		}

		/// <summary>
		/// Places a button in the bottom row at x and adds it to Controls. All four calls run
		/// before the labels are added, so the buttons come first in Controls.
		/// </summary>
		private void SetButton(Button button, string text, DialogResult result, int x)
		{
			button.Text = text;
			button.DialogResult = result;
			button.SetBounds(x, 174, 95, 25);
			Controls.Add(button);
		}
	}
}
