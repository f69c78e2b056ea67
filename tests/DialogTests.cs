/*
 * Drives the property, version and overwrite boxes through the App harness and checks what each
 * box shows and what reaches the image or folder afterwards. Replies are queued with Answer or
 * CopyOut before the click that opens a box, because the click returns only once the box has
 * closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using test_HuExploer4;
using Xunit;

public class DialogTests
{
    [Fact]
    public void CopyToFolderHoldingBoth_AnsweredNoCancelThenOverwriteAll()
    {
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", Img.HuSample()));
            string folder = Path.Combine(app.Dir, "out");
            string game = app.Save(Path.Combine("out", "GAME.BIN"), new byte[] { 1 });
            string text = app.Save(Path.Combine("out", "TEXT.ASC"), new byte[] { 2 });
            string[] shown = null;
            // Records the overwrite box's captions and question, then presses いいえ so that GAME.BIN
            // is skipped.
            Action<Form> no = f =>
            {
                var w = (YesNo_w)f;
                shown = new[] { w.button1.Text, w.button2.Text, w.button3.Text, w.button4.Text, w.label1.Text };
                w.button3.PerformClick();
            };
            // Replies are used in order: CopyOut's own OK goes to the folder browser, the first
            // overwrite box runs no, and the box for TEXT.ASC gets Cancel, so neither host file
            // changes.
            app.CopyOut(folder, new object[] { no, DialogResult.Cancel }, "GAME.BIN", "TEXT.ASC");
            Assert.Equal(new[] { "はい(&Y)", "すべて上書き(&A)", "いいえ(&N)", "キャンセル", "宛先には既に 'GAME.BIN' ファイルが存在しています" }, shown);
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(game));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(text));
            // Only this one reply is queued, so a second box would be cancelled by default. The
            // full 27-byte TEXT.ASC shows that overwrite-all wrote it without asking.
            Action<Form> all = f => ((YesNo_w)f).button2.PerformClick();
            app.CopyOut(folder, new object[] { all }, "GAME.BIN", "TEXT.ASC");
            Assert.Equal(Img.Bytes(300, 7), File.ReadAllBytes(game));
            Assert.Equal(27, new FileInfo(text).Length);
        });
    }

    /// <summary>
    /// Returns a reply that fills the property box and closes it with OK, indexing whichever type
    /// list is Visible, so the same helper serves Hu-BASIC and Los-Angels entries.
    /// </summary>
    static Action<Form> Properties(int type, bool protect, bool prohibit, string load, string exec) => f =>
    {
        var d = (PropertyDialog)f;
        (d.comboBox1.Visible ? d.comboBox1 : d.comboBox2).SelectedIndex = type;
        d.checkBox1.Checked = protect;
        d.checkBox2.Checked = prohibit;
        d.textBox1.Text = load;
        d.textBox2.Text = exec;
        d.DialogResult = DialogResult.OK;
    };

    [Fact]
    public void Properties_OfAHuEntry_AreWrittenAndReadBack()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            app.Select("GAME.BIN");
            string[] before = null;
            app.Answer((Action<Form>)(f =>
            {
                var d = (PropertyDialog)f;
                // The title is the entry name, and the old addresses show in hex as C000 and C010,
                // matching the HuSample values 0xC000 and 0xC010.
                before = new[] { d.Text, d.comboBox1.Text, d.label4.Text, d.label5.Text, d.checkBox1.Checked + "" };
                Properties(1, true, true, "1234", "abcd")(f);
            }));
            app.Click("ファイル形式の変更toolStripMenuItem1");
            Assert.Equal(new[] { "GAME.BIN", "Bin", "C000", "C010", "False" }, before);
            app.Open(image);
            // Columns 2, 5 and 6 hold the type, load address and run address. Hex 1234 reads back
            // as 4,660 and abcd as 43,981.
            Assert.Equal(new[] { "Bas", "4,660", "43,981" }, new[] { 2, 5, 6 }.Select(c => app.Cell("GAME.BIN", c)));
            Assert.Equal(7, app.Item("GAME.BIN").ImageIndex);
            // Byte 4096 is the attribute byte of GAME.BIN's entry, which HuEntry places at track 1
            // slot 0: 1 × 4096 + 0 × 32.
            Assert.Equal(0x52, File.ReadAllBytes(image)[4096]);
        });
    }

    [Fact]
    public void Properties_OfALosAngelsEntry_AreWrittenAndReadBack()
    {
        App.Run(app =>
        {
            string image = app.Save("fat.d88", Img.FatD88(Img.FatSample()));
            app.Click("fAT12をLosAngelsとして開くToolStripMenuItem");
            app.Open(image);
            app.Select("README.TXT");
            app.Answer(Properties(1, true, false, "8000", "8010"));
            app.Click("ファイル形式の変更toolStripMenuItem1");
            app.Open(image);
            // Hex 8000 and 8010 read back as 32,768 and 32,784. The second edit turns the entry
            // back into a plain file with 0100 and 0200, shown as 256 and 512.
            Assert.Equal(new[] { "LAバイナリ", "32,768", "32,784" }, new[] { 2, 5, 6 }.Select(c => app.Cell("README.TXT", c)));
            app.Select("README.TXT");
            app.Answer(Properties(0, false, true, "0100", "0200"));
            app.Click("ファイル形式の変更toolStripMenuItem1");
            app.Open(image);
            Assert.Equal(new[] { "ファイル", "256", "512" }, new[] { 2, 5, 6 }.Select(c => app.Cell("README.TXT", c)));
            Assert.Equal(5, app.Item("README.TXT").ImageIndex);
        });
    }

    [Fact]
    public void Properties_NonHexAddress_IsRefusedAndNothingWritten()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            byte[] before = File.ReadAllBytes(image);
            app.Select("GAME.BIN");
            // Replies in order: the filled box, then OK for the error message, then Cancel for any
            // box that follows it.
            app.Answer(Properties(2, false, false, "XYZ", "0000"), DialogResult.OK, DialogResult.Cancel);
            app.Click("ファイル形式の変更toolStripMenuItem1");
            Assert.Equal("数値が正しく入力されていません", app.Messages.Single());
            Assert.Equal(before, File.ReadAllBytes(image));
        });
    }

    [Fact]
    public void VersionDialog_ShowsProductAndVersion()
    {
        App.Run(app =>
        {
            string text = null;
            app.Answer((Action<Form>)(f =>
            {
                // Joins the texts of the box's controls in Controls order, which is the label
                // followed by the OK button.
                text = string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text));
                f.AcceptButton.PerformClick();
            }));
            app.Click("バージョン情報AToolStripMenuItem");
            Assert.Equal("X1DiskExplorer\nVersion " + typeof(Form1).Assembly.GetName().Version + "|OK", text);
        });
    }
}
