/*
 * Checks writing into disk images: files and folders pasted from a host folder, and new
 * directories. Each result is verified by reopening the image file and copying entries back out.
 * HostFile fixes every pasted file's modified time, so the date columns have a known value.
 * Refusals are checked through app.Messages, with prompt answers queued through app.Answer before
 * the paste that asks. Free space in status panel 3 shows how many clusters a write took or freed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class WriteTests
{
    /// <summary>
    /// A fixed timestamp for every pasted file; its seconds value is even.
    /// </summary>
    static readonly DateTime When = new DateTime(2025, 6, 7, 8, 9, 10);

    /// <summary>
    /// Saves the bytes under a "host" subfolder and stamps them with When.
    /// </summary>
    static string HostFile(App app, string name, byte[] data)
    {
        string path = app.Save(Path.Combine("host", name), data);
        File.SetLastWriteTime(path, When);
        return path;
    }

    [Fact]
    public void PasteIntoHu2DRoot_ReopenedAndCopiedOutEqual()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            app.PasteWith("貼り付けtoolStripButton", HostFile(app, "ONE.BIN", Img.Bytes(600, 11)), HostFile(app, "TWO.DAT", Img.Bytes(5000, 13)));
            // The paste button is still enabled after a paste.
            Assert.True(app.Enabled("貼り付けtoolStripButton"));
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR", "ONE.BIN", "TWO.DAT" }, app.Names);
            Assert.Equal("5個のオブジェクト", app.Status(1));
            // Reopening reads the entries back from the image file on disk.
            app.Open(image);
            // In the Hu-BASIC date column, hour and minute are not zero-padded and the seconds
            // show as 00.
            Assert.Equal(new[] { "600", "Bin", "2025/06/07 8:9:00", "SAT", "0", "0", "6" }, new[] { 1, 2, 3, 4, 5, 6, 7 }.Select(c => app.Cell("ONE.BIN", c)));
            Assert.Equal(new[] { "5,000", "7" }, new[] { 1, 7 }.Select(c => app.Cell("TWO.DAT", c)));
            string back = app.CopyOut(Path.Combine(app.Dir, "back"), "ONE.BIN", "TWO.DAT");
            Assert.Equal(Img.Bytes(600, 11), File.ReadAllBytes(Path.Combine(back, "ONE.BIN")));
            Assert.Equal(Img.Bytes(5000, 13), File.ReadAllBytes(Path.Combine(back, "TWO.DAT")));
            byte[] img = File.ReadAllBytes(image);
            // These bytes hold the allocation entries for clusters 6 to 8. ONE.BIN (600 bytes, 3
            // sectors) ends in cluster 6 with 0x82. TWO.DAT (5000 bytes) starts at 7, chains to 8,
            // and its last 904 bytes fill 4 sectors, giving 0x83.
            Assert.Equal(new byte[] { 0x82, 8, 0x83 }, new[] { 6, 7, 8 }.Select(c => img[14 * 256 + c]));
            // Three clusters were used, so free space drops from 74 to 71 (71 × 4096 = 290,816).
            Assert.Equal("空きディスク領域: 71 Clusters (290,816 Byte )", app.Status(3));
        });
    }

    [Fact]
    public void PasteIntoFat12Subdirectory_ReopenedAndCopiedOutEqual()
    {
        App.Run(app =>
        {
            string image = app.Save("fat.d88", Img.FatD88(Img.FatSample()));
            app.Open(image);
            app.Tree.SelectedNode = app.Node("SUB");
            // Lowercase host names are stored in uppercase on FAT12.
            app.PasteWith("貼り付けPToolStripMenuItem1", HostFile(app, "one.bin", Img.Bytes(600, 11)), HostFile(app, "two.dat", Img.Bytes(1500, 13)));
            Assert.Equal(new[] { "INNER.DAT", "ONE.BIN", "TWO.DAT" }, app.Names);
            app.Open(image);
            app.Tree.SelectedNode = app.Node("SUB");
            Assert.Equal(new[] { "600", "ファイル", "5" }, new[] { 1, 2, 7 }.Select(c => app.Cell("ONE.BIN", c)));
            Assert.StartsWith("2025/06/07 08:09:", app.Cell("ONE.BIN", 3));
            Assert.Equal(new[] { "1,500", "7" }, new[] { 1, 7 }.Select(c => app.Cell("TWO.DAT", c)));
            string back = app.CopyOut(Path.Combine(app.Dir, "back"), "ONE.BIN", "TWO.DAT");
            Assert.Equal(Img.Bytes(600, 11), File.ReadAllBytes(Path.Combine(back, "ONE.BIN")));
            Assert.Equal(Img.Bytes(1500, 13), File.ReadAllBytes(Path.Combine(back, "TWO.DAT")));
        });
    }

    [Fact]
    public void AddressHeader_RoundTripsOnHuAndLosAngels()
    {
        byte[] withHeader = Encoding.ASCII.GetBytes("_SOS 01 8A00 8A10\n").Concat(Img.Bytes(700, 3)).ToArray();
        App.Run(app =>
        {
            // Turns the address header option on before anything is pasted, so the 18-byte "_SOS"
            // line is stripped on paste and rebuilt on copy-out.
            app.Click("binにアドレスヘッダをToolStripMenuItem");
            string hu = app.Save("hu.2D", Img.HuSample());
            app.Open(hu);
            app.Paste(HostFile(app, "SOS.BIN", withHeader));
            app.Open(hu);
            // The header's hex addresses become the columns: 8A00 is 35,328 and 8A10 is 35,344.
            // The stored size is only the 700 data bytes.
            Assert.Equal(new[] { "700", "Bin", "35,328", "35,344" }, new[] { 1, 2, 5, 6 }.Select(c => app.Cell("SOS.BIN", c)));
            Assert.Equal(withHeader, File.ReadAllBytes(Path.Combine(app.CopyOut(Path.Combine(app.Dir, "hu"), "SOS.BIN"), "SOS.BIN")));
            // Switches FAT12 to LosAngels mode, so the same header is kept on that format and the
            // type column reads LAバイナリ.
            app.Click("fAT12をLosAngelsとして開くToolStripMenuItem");
            string fat = app.Save("fat.d88", Img.FatD88(Img.FatSample()));
            app.Open(fat);
            app.Paste(HostFile(app, "SOS.BIN", withHeader));
            app.Open(fat);
            Assert.Equal(new[] { "700", "LAバイナリ", "35,328", "35,344" }, new[] { 1, 2, 5, 6 }.Select(c => app.Cell("SOS.BIN", c)));
            Assert.Equal(withHeader, File.ReadAllBytes(Path.Combine(app.CopyOut(Path.Combine(app.Dir, "fat"), "SOS.BIN"), "SOS.BIN")));
        });
    }

    [Fact]
    public void ExistingName_NoLeavesIt_YesReplacesAndFreesOldClusters()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.2D", Img.HuSample());
            app.Open(image);
            string game = HostFile(app, "GAME.BIN", Img.Bytes(5000, 17));
            app.Answer(DialogResult.No);
            // Answering No to the overwrite prompt leaves the 300-byte file in place.
            app.Paste(game);
            Assert.Equal("'GAME.BIN'は既に存在します\n上書きしますか？", app.Messages.Single());
            Assert.Equal("300", app.Cell("GAME.BIN", 1));
            app.Answer(DialogResult.Yes);
            app.Paste(game);
            app.Open(image);
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR" }, app.Names);
            Assert.Equal("5,000", app.Cell("GAME.BIN", 1));
            // The old 300-byte file's single cluster is freed and 5000 bytes take two clusters: 74
            // + 1 − 2 = 73.
            Assert.Equal("空きディスク領域: 73 Clusters (299,008 Byte )", app.Status(3));
            Assert.Equal(Img.Bytes(5000, 17), File.ReadAllBytes(Path.Combine(app.CopyOut(Path.Combine(app.Dir, "back"), "GAME.BIN"), "GAME.BIN")));
        });
    }

    [Fact]
    public void DiskTooFull_RefusesTheFile()
    {
        byte[] img = Img.HuSample();
        // Marks clusters 6 to 79 as used, which is all 74 free clusters, so even a 100-byte file
        // cannot fit.
        for (int c = 6; c < 80; c++) img[14 * 256 + c] = 0x8f;
        App.Run(app =>
        {
            string image = app.Save("hu.2D", img);
            app.Open(image);
            app.Paste(HostFile(app, "BIG.BIN", Img.Bytes(100, 1)));
            Assert.Equal("ディスクの空き容量が足りません\n'BIG.BIN'を書き込めません", app.Messages.Single());
            Assert.Equal(3, app.List.Items.Count);
        });
    }

    [Fact]
    public void WriteProtectedImage_RefusesPaste()
    {
        byte[] img = Img.HuD88(Img.HuSample());
        // Sets the d88 header's write-protect byte.
        img[0x1a] = 1;
        App.Run(app =>
        {
            string image = app.Save("hu.d88", img);
            app.Open(image);
            app.Paste(HostFile(app, "NEW.BIN", Img.Bytes(100, 1)));
            // Both messages appear in this order, and the image file must stay byte for byte the
            // same.
            Assert.Equal(new[] { "このディスクイメージは読み取り専用属性です\n書き込みを禁止します", "このディスクイメージはライトプロテクトされています" }, app.Messages);
            Assert.Equal(img, File.ReadAllBytes(image));
        });
    }

    [Fact]
    public void NewDirectory_OnHuAndFat12_NumberedAndReadBack()
    {
        // Runs the same steps on a Hu-BASIC 2D image and a FAT12 d88 image, each in its own
        // App.Run.
        foreach (bool hu in new[] { true, false })
        {
            App.Run(app =>
            {
                string image = hu ? app.Save("hu.2D", Img.HuSample()) : app.Save("fat.d88", Img.FatD88(Img.FatSample()));
                app.Open(image);
                app.Select(app.Names[0]);
                app.Select();
                app.Click("新規Directoryの作成ToolStripMenuItem");
                app.Click("新規Directoryの作成ToolStripMenuItem");
                // New directories are numbered from 01 in creation order and follow the existing
                // entries: 3 on Hu-BASIC, 2 on FAT12.
                Assert.Equal(new[] { "NewDir01", "NewDir02" }, app.Names.Skip(hu ? 3 : 2));
                app.Open(image);
                Assert.Equal(new[] { "<DIR>", "<DIR>" }, app.Names.Skip(hu ? 3 : 2).Select(n => app.Cell(n, 2)));
                Assert.Equal(hu ? new[] { "SUBDIR", "NewDir01", "NewDir02" } : new[] { "SUB", "NewDir01", "NewDir02" },
                    app.Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                app.Tree.SelectedNode = app.Node("NewDir02");
                Assert.Empty(app.Names);
                // A file pasted into the new directory must be readable there after the image is
                // reopened.
                app.Paste(HostFile(app, "IN.BIN", Img.Bytes(50, 1)));
                app.Open(image);
                app.Tree.SelectedNode = app.Node("NewDir02");
                Assert.Equal(new[] { "IN.BIN" }, app.Names);
                Assert.Empty(app.Messages);
            });
        }
    }

    [Fact]
    public void NewDirectory_InAFullHuDirectory_IsRefused()
    {
        byte[] img = Img.HuSample();
        // Fills slots 3 to 127, so the root reaches the 128-entry limit named in the message.
        for (int slot = 3; slot < 128; slot++) Img.HuEntry(img, 1, slot, 0x01, "F" + slot, "BIN", 300, 0, 0, 2);
        App.Run(app =>
        {
            string image = app.Save("hu.2D", img);
            app.Open(image);
            app.Select("GAME.BIN");
            app.Select();
            app.Click("新規Directoryの作成ToolStripMenuItem");
            Assert.Equal("Directoryの最大Entryを越えます\n(最大128まで)", app.Messages.Single());
            Assert.Equal(img, File.ReadAllBytes(image));
        });
    }

    [Fact]
    public void PastedFolder_BecomesADirectoryWithItsFiles()
    {
        App.Run(app =>
        {
            string image = app.Save("fat.d88", Img.FatD88(Img.FatSample()));
            app.Open(image);
            HostFile(app, Path.Combine("Folder", "a.bin"), Img.Bytes(2100, 5));
            HostFile(app, Path.Combine("Folder", "b.txt"), Img.Bytes(10, 9));
            // The first paste creates FOLDER without a prompt. The second one finds it and asks,
            // and the queued Yes replaces it, so exactly one message appears.
            app.Paste(Path.Combine(app.Dir, "host", "Folder"));
            app.Answer(DialogResult.Yes);
            app.Paste(Path.Combine(app.Dir, "host", "Folder"));
            Assert.Equal("'FOLDER'は既に存在します\n上書きしますか？", app.Messages.Single());
            Assert.Equal(new[] { "SUB", "FOLDER" }, app.Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            app.Open(image);
            app.Tree.SelectedNode = app.Node("FOLDER");
            // The list order is not fixed, so the names are sorted before comparing.
            Assert.Equal(new[] { "A.BIN", "B.TXT" }, app.Names.OrderBy(n => n));
            string back = app.CopyOut(Path.Combine(app.Dir, "back"), "A.BIN", "B.TXT");
            Assert.Equal(Img.Bytes(2100, 5), File.ReadAllBytes(Path.Combine(back, "A.BIN")));
            Assert.Equal(Img.Bytes(10, 9), File.ReadAllBytes(Path.Combine(back, "B.TXT")));
            app.Raise(app.List, "KeyDown", new KeyEventArgs(Keys.Back));
            Assert.Equal(new[] { "README.TXT", "SUB", "FOLDER" }, app.Names);
            // Cluster size is 1024 bytes here: 345 × 1024 = 353,280.
            Assert.Equal("空きディスク領域: 345 Clusters (353,280 Byte )", app.Status(3));
        });
    }
}
