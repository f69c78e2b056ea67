/*
 * Checks the editing commands on the sample Hu-BASIC and FAT12 images: copying out to a folder and
 * to the clipboard, deleting, renaming, setting the boot entry, the Los-Angels view and closing
 * the image. Most tests change the image through the menu and then reopen it with app.Open. The
 * assertions therefore read what was written to the file rather than what the list still shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class EditTests
{
    [Fact]
    public void CopyToFolder_WithAndWithoutAddressHeader()
    {
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", Img.HuSample()));
            string plain = app.CopyOut(Path.Combine(app.Dir, "plain"), "GAME.BIN", "TEXT.ASC");
            Assert.Equal(Img.Bytes(300, 7), File.ReadAllBytes(Path.Combine(plain, "GAME.BIN")));
            // TEXT.ASC comes out as all 27 stored bytes, including the trailing 0x1A.
            Assert.Equal("10 PRINT \"HELLO\"\r\n20 END\r\n\x1a", File.ReadAllText(Path.Combine(plain, "TEXT.ASC")));
            // The host file time is taken from the BCD time stamp that HuEntry writes into every
            // entry.
            Assert.Equal(new DateTime(2024, 3, 15, 12, 34, 0), File.GetLastWriteTime(Path.Combine(plain, "GAME.BIN")));
            app.Click("binにアドレスヘッダをToolStripMenuItem");
            string header = app.CopyOut(Path.Combine(app.Dir, "header"), "GAME.BIN", "TEXT.ASC");
            // With the header option on, a Bin file gains a text line giving its load and run
            // addresses in hex ahead of its unchanged data. The Asc file keeps its 27 bytes.
            Assert.Equal(Encoding.ASCII.GetBytes("_SOS 01 C000 C010\n").Concat(Img.Bytes(300, 7)), File.ReadAllBytes(Path.Combine(header, "GAME.BIN")));
            Assert.Equal(27, new FileInfo(Path.Combine(header, "TEXT.ASC")).Length);
            app.Tree.SelectedNode = app.Node("SUBDIR");
            // INNER.BAS is 1280 bytes, five 256-byte sectors in cluster 5 under SUBDIR.
            Assert.Equal(Img.Bytes(1280, 1), File.ReadAllBytes(Path.Combine(app.CopyOut(Path.Combine(app.Dir, "sub"), "INNER.BAS"), "INNER.BAS")));
        });
    }

    [Fact]
    public void CopyToClipboard_PutsTheExtractedFileThere()
    {
        App.Run(app =>
        {
            app.Open(app.Save("fat.d88", Img.FatD88(Img.FatSample())));
            app.Select("README.TXT");
            app.Click("コピーtoolStripButton");
            string[] files = Clipboard.GetFileDropList().Cast<string>().ToArray();
            Assert.Single(files);
            // README.TXT is 1620 bytes spread over FAT clusters 2 and 3, so the check also covers
            // following the cluster chain.
            Assert.Equal(Img.Bytes(1620, 3), File.ReadAllBytes(files[0]));
        });
    }

    [Fact]
    public void Delete_FileAndDirectoryWithItsFiles_FreesTheirClusters()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            app.Select("GAME.BIN");
            app.Answer(DialogResult.Yes);
            app.Click("削除DToolStripMenuItem");
            app.Select("SUBDIR");
            app.Answer(DialogResult.Yes);
            app.Click("削除DToolStripMenuItem");
            Assert.Equal(new[] { "TEXT.ASC" }, app.Names);
            Assert.Empty(app.Tree.Nodes[0].Nodes);
            byte[] img = File.ReadAllBytes(image);
            // Offset 14 × 256 is where the Hu FAT bytes are written. The bytes for GAME.BIN
            // (cluster 2), SUBDIR (cluster 3) and its INNER.BAS (cluster 5) are cleared to zero.
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { 2, 3, 5 }.Select(c => img[14 * 256 + c]));
            app.Open(image);
            Assert.Equal(new[] { "TEXT.ASC" }, app.Names);
            // 77 free clusters of 4096 bytes each give 315,392 bytes.
            Assert.Equal("空きディスク領域: 77 Clusters (315,392 Byte )", app.Status(3));
        });
    }

    [Fact]
    public void Delete_AnsweredNo_LeavesTheImage()
    {
        App.Run(app =>
        {
            string image = app.Save("fat.d88", Img.FatD88(Img.FatSample()));
            app.Open(image);
            byte[] before = File.ReadAllBytes(image);
            app.Select("README.TXT", "SUB");
            app.Answer(DialogResult.No);
            app.Click("削除DToolStripMenuItem");
            // The question states how many entries are selected, and answering No must leave every
            // byte of the image as it was.
            Assert.Equal("これら2個のファイルを削除してもよろしいですか？", app.Messages.Single());
            Assert.Equal(before, File.ReadAllBytes(image));
            Assert.Equal(2, app.List.Items.Count);
        });
    }

    [Fact]
    public void Rename_WritesTheNewName_AndRefusesEmptyOrTooLong()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            app.Select("GAME.BIN");
            app.Raise(app.List, "BeforeLabelEdit", new LabelEditEventArgs(0));
            // Delete's shortcut is removed while a label is being edited. It comes back when the
            // edit ends, even if the new name is refused.
            Assert.Equal(Keys.None, app.Get<ToolStripMenuItem>("削除DToolStripMenuItem").ShortcutKeys);
            app.Raise(app.List, "AfterLabelEdit", new LabelEditEventArgs(0, ""));
            Assert.Equal(Keys.Delete, app.Get<ToolStripMenuItem>("削除DToolStripMenuItem").ShortcutKeys);
            // ABCDEFGHIJKLMN has 14 characters, one more than the 13 allowed. LONG is one over the
            // three-character extension limit, and TEXT.ASC already exists.
            app.Raise(app.List, "AfterLabelEdit", new LabelEditEventArgs(0, "ABCDEFGHIJKLMN.B"));
            app.Raise(app.List, "AfterLabelEdit", new LabelEditEventArgs(0, "NAME.LONG"));
            app.Raise(app.List, "AfterLabelEdit", new LabelEditEventArgs(0, "TEXT.ASC"));
            Assert.Equal(new[] { "ファイル名を入力してください",
                "GAME.BINの名前を変更できません。ファイル名の長さが制限を越えます。\n(13文字まで)",
                "GAME.BINの名前を変更できません。拡張子の長さが制限を越えます。\n(3文字まで)",
                "GAME.BINの名前を変更できません。指定されたファイル名は既に存在しています。" }, app.Messages);
            app.Raise(app.List, "AfterLabelEdit", new LabelEditEventArgs(0, "PLAY.OBJ"));
            app.Open(image);
            Assert.Equal(new[] { "PLAY.OBJ", "TEXT.ASC", "SUBDIR" }, app.Names);
            // The rename keeps the entry's size of 300 bytes.
            Assert.Equal("300", app.Cell("PLAY.OBJ", 1));
            // With two selected, the item edited is renamed, not the first selected one.
            app.Select("PLAY.OBJ", "TEXT.ASC");
            app.Raise(app.List, "AfterLabelEdit", new LabelEditEventArgs(1, "NOTE.ASC"));
            app.Open(image);
            Assert.Equal(new[] { "PLAY.OBJ", "NOTE.ASC", "SUBDIR" }, app.Names);
        });
    }

    [Fact]
    public void Ipl_SetAndRelease_WriteTheBootEntry()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            app.Select("GAME.BIN");
            app.Answer(DialogResult.Yes);
            app.Click("iPL起動プログラムに指定ToolStripMenuItem");
            byte[] img = File.ReadAllBytes(image);
            // Setting the boot program writes an entry at the very start of the image, built from
            // GAME.BIN with the extension shown as Sys.
            Assert.Equal(1, img[0]);
            Assert.Equal("GAME         Sys", Encoding.ASCII.GetString(img, 1, 16));
            Assert.Equal(new byte[] { 0, 0x20, 0 }, img.Skip(29).Take(3));
            app.Answer(DialogResult.Yes);
            app.Click("iPL起動プログラムの解除ToolStripMenuItem");
            // Releasing the boot program puts 0xE5 back in the first byte and disables the release
            // item.
            Assert.Equal(0xe5, File.ReadAllBytes(image)[0]);
            Assert.False(app.Enabled("iPL起動プログラムの解除ToolStripMenuItem"));
        });
    }

    [Fact]
    public void LosAngelsToggle_ShowsTheAddressesAndType()
    {
        byte[] img = Img.FatSample();
        // Writes hex text into README.TXT's entry at the first root slot, 5 × 512. The plain view
        // ignores this text, while the Los-Angels view reads 1000 as 4,096 and 2A00 as 10,752.
        Encoding.ASCII.GetBytes("1000").CopyTo(img, 5 * 512 + 12);
        img[5 * 512 + 16] = 0xa0;
        Encoding.ASCII.GetBytes("2A00").CopyTo(img, 5 * 512 + 17);
        App.Run(app =>
        {
            app.Open(app.Save("fat.d88", Img.FatD88(img)));
            Assert.Equal(new[] { "ファイル", "---", "---" }, new[] { 2, 5, 6 }.Select(c => app.Cell("README.TXT", c)));
            app.Click("fAT12をLosAngelsとして開くToolStripMenuItem");
            Assert.Equal(new[] { "LAバイナリ", "4,096", "10,752" }, new[] { 2, 5, 6 }.Select(c => app.Cell("README.TXT", c)));
        });
    }

    [Fact]
    public void LosAngelsView_OnAPlainFat12Image_FallsBackWithMessage()
    {
        byte[] img = Img.FatSample();
        // ZZZZ is not hex, so the Los-Angels view refuses the image, unchecks itself and shows the
        // plain listing.
        Encoding.ASCII.GetBytes("ZZZZ").CopyTo(img, 5 * 512 + 12);
        App.Run(app =>
        {
            app.Click("fAT12をLosAngelsとして開くToolStripMenuItem");
            app.Open(app.Save("fat.d88", Img.FatD88(img)));
            Assert.Equal("Los-Angelsフォーマットではありません\n(アドレス情報が不正です)\n通常のFAT12フォーマットで開きます", app.Messages.Single());
            Assert.False(app.Get<ToolStripMenuItem>("fAT12をLosAngelsとして開くToolStripMenuItem").Checked);
            Assert.Equal(new[] { "README.TXT", "SUB" }, app.Names);
        });
    }

    [Fact]
    public void CloseImage_ReturnsToNoImage()
    {
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", Img.HuSample()));
            app.Click("イメージを閉じるCToolStripMenuItem");
            Assert.Equal("(No Image)", app.Tree.Nodes[0].Text);
            Assert.Empty(app.Names);
            Assert.Equal("ディスクイメージが開かれていません", app.Status(1));
            Assert.Equal("X1DiskExplorer", app.Form.Text);
            Assert.False(app.Enabled("イメージを閉じるCToolStripMenuItem"));
        });
    }
}
