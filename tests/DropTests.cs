/*
 * Checks dropping host files onto the file list: where the files land, the right-button menu, and
 * the state of the list after a drag leaves it. Drop replays through App.Raise the event sequence
 * that a real drag produces, so Form1's handlers run in their usual order.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class DropTests
{
    /// <summary>Drags files over the list to a point and drops them, with the left or right button.</summary>
    static void Drop(App app, Point at, bool right, params string[] files)
    {
        var data = new DataObject(DataFormats.FileDrop, files);
        // In DragEventArgs.KeyState, 1 is the left mouse button and 2 is the right.
        int keys = right ? 2 : 1;
        // DragEventArgs carries screen coordinates, so the point relative to the list is converted
        // first.
        Point p = app.List.PointToScreen(at);
        app.Raise(app.List, "DragEnter", new DragEventArgs(data, keys, p.X, p.Y, DragDropEffects.All, DragDropEffects.None));
        var over = new DragEventArgs(data, keys, p.X, p.Y, DragDropEffects.All, DragDropEffects.None);
        app.Raise(app.List, "DragOver", over);
        Assert.Equal(DragDropEffects.Copy, over.Effect);
        app.Raise(app.List, "DragDrop", new DragEventArgs(data, keys, p.X, p.Y, DragDropEffects.All, DragDropEffects.Copy));
    }

    /// <summary>
    /// A point near the bottom-left of the list, below the few sample items; On instead picks a
    /// point 5 pixels inside the named item, halfway down.
    /// </summary>
    static Point Empty(App app) => new Point(20, app.List.ClientSize.Height - 10);
    static Point On(App app, string name) { Rectangle r = app.Item(name).Bounds; return new Point(r.X + 5, r.Y + r.Height / 2); }

    [Fact]
    public void FilesDroppedOnTheList_LandInTheDirectoryShownOrTheDirUnderThePointer()
    {
        App.Run(app =>
        {
            string image = app.Save("hu.d88", Img.HuD88(Img.HuSample()));
            app.Open(image);
            Drop(app, Empty(app), false, app.Save("A.BIN", Img.Bytes(100, 1)));
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR", "A.BIN" }, app.Names);
            Drop(app, On(app, "SUBDIR"), false, app.Save("B.BIN", Img.Bytes(200, 2)));
            // A drop onto SUBDIR copies the file into that directory, so the root listing stays
            // unchanged.
            Assert.Equal(new[] { "GAME.BIN", "TEXT.ASC", "SUBDIR", "A.BIN" }, app.Names);
            app.Open(image);
            app.Tree.SelectedNode = app.Node("SUBDIR");
            Assert.Equal(new[] { "INNER.BAS", "B.BIN" }, app.Names);
            // Copies B.BIN back out of SUBDIR and compares it with the 200 bytes that were
            // dropped.
            Assert.Equal(Img.Bytes(200, 2), File.ReadAllBytes(Path.Combine(app.CopyOut(Path.Combine(app.Dir, "out"), "B.BIN"), "B.BIN")));
        });
    }

    [Fact]
    public void RightButtonDrop_AsksThenCopiesHere()
    {
        App.Run(app =>
        {
            app.Open(app.Save("fat.d88", Img.FatD88(Img.FatSample())));
            Drop(app, Empty(app), true, app.Save("R.BIN", Img.Bytes(100, 1)));
            // A right-button drop only opens the menu, and nothing is copied until ここにコピー is
            // clicked.
            Assert.True(app.Get<ContextMenuStrip>("contextMenuStrip2").Visible);
            Assert.Equal(new[] { "README.TXT", "SUB" }, app.Names);
            app.Click("ここにコピーCToolStripMenuItem");
            Assert.Equal(new[] { "README.TXT", "SUB", "R.BIN" }, app.Names);
            // The copy goes into the shown directory, and the root node stays selected.
            Assert.Equal(app.Tree.Nodes[0], app.Tree.SelectedNode);
        });
    }

    [Fact]
    public void DragLeavingTheListWithNoItemUnderThePointer_KeepsTheList()
    {
        App.Run(app =>
        {
            app.Open(app.Save("hu.2D", Img.HuSample()));
            var data = new DataObject(DataFormats.FileDrop, new[] { app.Save("A.BIN", new byte[1]) });
            Point p = app.List.PointToScreen(Empty(app));
            app.Raise(app.List, "DragEnter", new DragEventArgs(data, 1, p.X, p.Y, DragDropEffects.All, DragDropEffects.None));
            // A drag that leaves with no item under the pointer must keep the list's items and the
            // Delete item working.
            app.Raise(app.List, "DragLeave", System.EventArgs.Empty);
            app.Select("GAME.BIN");
            Assert.True(app.Enabled("削除DToolStripMenuItem"));
            Assert.Equal(3, app.List.Items.Count);
        });
    }
}
