/*
 * Drives the X1DiskExplorer form through App.Run to check how disk images are opened and browsed.
 * Img builds Hu-BASIC 2D, Hu-BASIC d88 and FAT12 d88 samples, and each test saves one. It opens
 * the image by menu, toolbar, drag and drop, the recent list or the command line. It then reads
 * the title, tree nodes, list cells and status bar panels. All checks compare displayed strings,
 * so sizes and addresses appear in their formatted form, with thousands separators, or as hex once
 * that view is on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using test_HuExploer4;
using Xunit;

public class OpenBrowseTests
{
    /// <summary>
    /// A folder this test creates itself and never removes. The recent-file entry written in the
    /// first run must still name an existing file in the second run.
    /// </summary>
    static readonly string Shared = Path.Combine(Path.GetTempPath(), "hutest_shared");

    [Fact]
    public void Start_ShowsNoImage_AndSettingsRoundTripThroughConfigFile()
    {
        Directory.CreateDirectory(Shared);
        string image = Path.Combine(Shared, "recent.2D");
        File.WriteAllBytes(image, Img.HuSample());
        // The first run opens an image and changes the view, the hex setting, a column width and
        // the form width, so the second run can check that each one was restored.
        App.Run(app =>
        {
            Assert.Equal("X1DiskExplorer", app.Form.Text);
            Assert.Equal("(No Image)", app.Tree.Nodes[0].Text);
            Assert.Equal("ディスクイメージが開かれていません", app.Status(1));
            Assert.False(app.Get<ToolStripMenuItem>("最近開いたToolStripMenuItem").Enabled);
            app.Open(image);
            app.Click("大きいアイコンGToolStripMenuItem");
            app.Click("toolStripButton4");
            app.Get<ColumnHeader>("columnHeader1").Width = 222;
            app.Form.Width = 700;
            // Settings are saved even when the program's temp folder is gone by the time it closes.
            Directory.Delete(app.Get<string>("tempFolderPath"), true);
        });
        // The settings only reach the second run through this file, which the first run must have
        // written on closing.
        Assert.True(File.Exists(App.ConfigFile));
        // The second run is told to keep the config file the first run wrote.
        App.Run(app =>
        {
            Assert.Equal(View.LargeIcon, app.List.View);
            Assert.True(app.Get<ToolStripMenuItem>("アドレスの16進数表示ToolStripMenuItem").Checked);
            Assert.Equal(222, app.Get<ColumnHeader>("columnHeader1").Width);
            Assert.Equal(700, app.Form.Width);
            var recent = app.Get<ToolStripMenuItem>("toolStripMenuItem2");
            // The first recent entry is labelled "&1 " followed by the full path. Only one image
            // was opened, so the next slot stays hidden.
            Assert.Equal("&1 " + image, recent.Text);
            Assert.True(recent.Available);
            Assert.False(app.Get<ToolStripMenuItem>("toolStripMenuItem3").Available);
            app.Click("toolStripMenuItem2");
            Assert.Equal("recent.2D", app.Tree.Nodes[0].Text);
            // Clicking the recent entry reopens the image with the restored hex setting: 300 shows
            // as 012C.
            Assert.Equal("012C", app.Cell("GAME.BIN", 1));
        }, keepConfig: true);
    }

    [Fact]
    public void OpenHuBasic2D_FromMenu_ListsEntriesTreeAndStatus()
    {
        byte[] img = Img.HuSample();
        // Boot sector bytes 36-39, where a d88 header holds its first track's offset, read 0x100000.
        img[38] = 0x10;
        // Even though its boot bytes look like a d88 header, the .2D file must still be read as
        // Hu-BASIC.
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", img));
            Assert.Equal("hu.2D", app.Tree.Nodes[0].Text);
            // The tree holds only directories, so the root's single child is SUBDIR, while the
            // list shows all three entries.
            Assert.Equal(new[] { "SUBDIR" }, app.Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR" }, app.Names);
            Assert.Equal(new[] { "GAME.BIN", "300", "Bin", "2024/03/15 12:34:00", "FRI", "49,152", "49,168", "2" },
                app.Item("GAME.BIN").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal("Asc", app.Cell("TEXT.ASC", 2));
            Assert.Equal("<DIR>", app.Cell("SUBDIR", 2));
            Assert.Equal("3個のオブジェクト", app.Status(1));
            // The cluster is 4096 bytes here: 74 × 4096 = 303,104.
            Assert.Equal("空きディスク領域: 74 Clusters (303,104 Byte )", app.Status(3));
            Assert.Contains("hu.2D - X1DiskExplorer", app.Form.Text);
            Assert.Empty(app.Messages);
        });
    }

    [Fact]
    public void OpenHuBasicD88_FromToolbar_ListsEntries()
    {
        App.Run(app =>
        {
            // The dialog's file name is set and its answer queued before the toolbar button is
            // clicked, so clicking opens this d88 without user input.
            app.Get<OpenFileDialog>("openFileDialog1").FileName = app.Save("hu.d88", Img.HuD88(Img.HuSample()));
            app.Answer("Open");
            app.Click("toolStripButton1");
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR" }, app.Names);
            Assert.Equal("300", app.Cell("GAME.BIN", 1));
            app.Tree.SelectedNode = app.Node("SUBDIR");
            Assert.Equal(new[] { "INNER.BAS" }, app.Names);
            Assert.Equal("1,280", app.Cell("INNER.BAS", 1));
        });
    }

    [Fact]
    public void OpenFat12D88_ByDropOnTreeWithNoImage_ListsEntries()
    {
        App.Run(app =>
        {
            string image = app.Save("fat.d88", Img.FatD88(Img.FatSample()));
            var data = new DataObject(DataFormats.FileDrop, new[] { image });
            // All three drag events use a point 2 pixels inside the root node's bounds, so the
            // drop lands on the tree while no image is open.
            var at = app.Tree.PointToScreen(app.Tree.Nodes[0].Bounds.Location);
            app.Raise(app.Tree, "DragEnter", new DragEventArgs(data, 1, at.X + 2, at.Y + 2, DragDropEffects.All, DragDropEffects.None));
            var over = new DragEventArgs(data, 1, at.X + 2, at.Y + 2, DragDropEffects.All, DragDropEffects.None);
            app.Raise(app.Tree, "DragOver", over);
            // DragOver must offer Copy for a file drop; otherwise the drop would be refused.
            Assert.Equal(DragDropEffects.Copy, over.Effect);
            app.Raise(app.Tree, "DragDrop", new DragEventArgs(data, 1, at.X + 2, at.Y + 2, DragDropEffects.All, DragDropEffects.Copy));
            Assert.Equal("fat.d88", app.Tree.Nodes[0].Text);
            Assert.Equal(new[] { "README.TXT", "SUB" }, app.Names);
            Assert.Equal("1,620", app.Cell("README.TXT", 1));
            Assert.Equal("ファイル", app.Cell("README.TXT", 2));
            // Only the prefix is compared, which leaves the seconds unchecked.
            Assert.StartsWith("2024/03/15 12:34:", app.Cell("README.TXT", 3));
            Assert.Equal("---", app.Cell("README.TXT", 5));
            Assert.Equal("2", app.Cell("README.TXT", 7));
            Assert.Equal("SUB", app.Node("SUB").Text);
            Assert.Equal("2個のオブジェクト", app.Status(1));
        });
    }

    [Fact]
    public void OpenFromCommandLine_ShowsImageInTitle()
    {
        App.Run(app =>
        {
            string image = app.Save("cmd.2D", Img.HuSample());
            // The program asks the clipboard's owner on opening: own it here and answer while waiting.
            Clipboard.SetText("cmd");
            // Runs the program as a separate mono process with the image path as its only
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\" \"" + image + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                string title = image + " - X1DiskExplorer";
                bool shown = false;
                // Polls the X window tree every 200 ms, up to 100 times (about 20 seconds), for a
                // window whose title contains the image path. DoEvents keeps this process
                // answering clipboard requests while it waits.
                for (int i = 0; i < 100 && !shown; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    Application.DoEvents();
                    var tree = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
                    shown = tree.StandardOutput.ReadToEnd().Contains(title);
                }
                // The child process is killed before the assertion, so it does not outlive a
                // failed check.
                program.Kill();
                Assert.True(shown);
            }
        });
    }

    [Fact]
    public void OpenDamagedFiles_AreRefusedWithMessage_AndLeaveNoImage()
    {
        byte[] d88 = Img.HuD88(Img.HuSample());
        // Track 1's first sector header says sector 0x20, so its sector 1, the root directory, is missing.
        d88[0x2b0 + 16 * (16 + 256) + 2] = 0x20;
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", Img.HuSample()));
            // A 100-byte file is too small for either format. Trying to open it also leaves no
            // image loaded, even though hu.2D was open before.
            app.Open(app.Save("small.2D", new byte[100]));
            Assert.Equal(new[] { "非対応ファイル形式\n(対応ディスクイメージは*.2Dか*.d88)" }, app.Messages);
            Assert.Equal("(No Image)", app.Tree.Nodes[0].Text);
            Assert.False(app.Enabled("イメージを閉じるCToolStripMenuItem"));
            app.Messages.Clear();
            app.Open(app.Save("nosector.d88", d88));
            // The message may be shown more than once, but every copy must be this one text.
            Assert.Equal("DiskImageのセクタ情報が破損しています", app.Messages.Distinct().Single());
            Assert.Equal("(No Image)", app.Tree.Nodes[0].Text);
            Assert.False(app.Enabled("イメージを閉じるCToolStripMenuItem"));
        });
    }

    [Fact]
    public void Browse_TreeSelectExpand_DoubleClickEnterAndBackspace()
    {
        byte[] img = Img.HuSample();
        // Adds a DEEP directory inside SUBDIR, giving a second level to walk into.
        Img.HuDir(img, 3, 1, "DEEP", 6);
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", img));
            app.Tree.Nodes[0].Expand();
            Assert.Equal("DEEP", app.Node("SUBDIR", "DEEP").Text);
            app.Tree.SelectedNode = app.Node("SUBDIR");
            Assert.Equal(new[] { "INNER.BAS", "DEEP" }, app.Names);
            // Backspace in the list moves the tree selection up to the parent and relists it.
            app.Raise(app.List, "KeyDown", new KeyEventArgs(Keys.Back));
            Assert.Equal(app.Tree.Nodes[0], app.Tree.SelectedNode);
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR" }, app.Names);
            app.Select("SUBDIR");
            // Double-clicking a selected directory enters it, and Return does the same in the step
            // below.
            app.Raise(app.List, "DoubleClick", EventArgs.Empty);
            Assert.Equal(app.Node("SUBDIR"), app.Tree.SelectedNode);
            app.Select("DEEP");
            app.Raise(app.List, "KeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal(app.Node("SUBDIR", "DEEP"), app.Tree.SelectedNode);
            Assert.Empty(app.Names);
        });
    }

    [Fact]
    public void View_FourViewsHexSortSelectAllAndTotals()
    {
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", Img.HuSample()));
            app.Click("大きいアイコンGToolStripMenuItem");
            Assert.Equal(View.LargeIcon, app.List.View);
            app.Click("小さいアイコンMToolStripMenuItem1");
            Assert.Equal(View.SmallIcon, app.List.View);
            app.Click("一覧LToolStripMenuItem");
            Assert.Equal(View.List, app.List.View);
            app.Click("詳細DToolStripMenuItem1");
            Assert.Equal(View.Details, app.List.View);
            app.Click("アドレスの16進数表示ToolStripMenuItem");
            // The hex view formats 300 as 012C, 49,152 as C000, 49,168 as C010 and 2 as 0002.
            Assert.Equal(new[] { "012C", "C000", "C010", "0002" }, new[] { 1, 5, 6, 7 }.Select(c => app.Cell("GAME.BIN", c)));
            // The first click on column 1 gives this order and the second click reverses it.
            // Clicking column 0 sorts by name.
            app.Raise(app.List, "ColumnClick", new ColumnClickEventArgs(1));
            Assert.Equal(new[] { "SUBDIR", "TEXT.ASC", "GAME.BIN" }, app.Names);
            app.Raise(app.List, "ColumnClick", new ColumnClickEventArgs(1));
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR" }, app.Names);
            app.Raise(app.List, "ColumnClick", new ColumnClickEventArgs(0));
            Assert.Equal(new[] { "GAME.BIN", "SUBDIR", "TEXT.ASC" }, app.Names);
            // Clicking this button again switches hex off, so the size is decimal once more.
            app.Click("toolStripButton4");
            Assert.Equal("300", app.Cell("GAME.BIN", 1));
            app.Click("全て選択ToolStripMenuItem");
            Assert.Equal("3個のオブジェクトを選択", app.Status(1));
            Assert.Equal("327 Byte (2 Clusters)", app.Status(2));
        });
    }

    [Fact]
    public void SubdirectoriesAfterFirstSector_AreInTheHuTree()
    {
        byte[] img = Img.HuSample();
        // PARENT's directory lives in cluster 6. Its slot 0 holds D1, slots 1 to 7 are cleared,
        // and D2 sits in slot 8. With 32-byte entries that is the second 256-byte sector, so the
        // tree must read past the first sector.
        Img.HuDir(img, 1, 3, "PARENT", 6);
        Img.HuDir(img, 6, 0, "D1", 7);
        for (int slot = 1; slot < 8; slot++) Img.HuEntry(img, 6, slot, 0, "", "", 0, 0, 0, 0);
        Img.HuDir(img, 6, 8, "D2", 8);
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", img));
            Assert.Equal(new[] { "D1", "D2" }, app.Node("PARENT").Nodes.Cast<TreeNode>().Select(n => n.Text));
        });
    }

    [Fact]
    public void SubdirectoriesAfterDeletedEntry_AreInTheFat12Tree()
    {
        byte[] img = Img.FatSample();
        // Entries are 32 bytes, so offsets 96, 128 and 160 are slots 3, 4 and 5. The middle slot
        // is marked deleted with 0xe5, and D2 must still be found after it.
        Img.FatDir(img, Img.Cluster(4) + 96, "D1", 7, 4);
        Img.FatEntry(img, Img.Cluster(4) + 128, "GONE", "", 0x20, 0, 0);
        img[Img.Cluster(4) + 128] = 0xe5;
        Img.FatDir(img, Img.Cluster(4) + 160, "D2", 8, 4);
        App.Run(app =>
        {
            app.Open(app.Save("fat.d88", Img.FatD88(img)));
            Assert.Equal(new[] { "D1", "D2" }, app.Node("SUB").Nodes.Cast<TreeNode>().Select(n => n.Text));
        });
    }
}
