/*
 * Runs the real Form1 on its own STA thread and lets tests drive it as a user would: clicking
 * items, raising control events and reading controls through reflection on Form1's fields. Modal
 * boxes are answered by a Windows Forms timer whose ticks keep arriving inside a modal loop, and
 * each tick takes the queued replies in order. Img builds small Hu-BASIC and FAT12 images in
 * memory, bare or wrapped as d88, with known contents to compare against. Each App has its own
 * temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using test_HuExploer4;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Form1 shown as Program shows it, with its modal boxes answered by a timer.</summary>
public sealed class App : IDisposable
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// The .xml file beside the entry program. Run deletes it unless keepConfig is set, so each
    /// test starts without it.
    /// </summary>
    public static readonly string ConfigFile = Path.ChangeExtension(Environment.GetCommandLineArgs()[0], ".xml");
    public readonly Form1 Form;
    /// <summary>The texts of the message boxes shown, in order.</summary>
    public readonly List<string> Messages = new List<string>();
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "hutest_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Replies waiting for the next modal boxes; when the queue is empty, a box is answered with
    /// Cancel.
    /// </summary>
    readonly Queue<object> answers = new Queue<object>();
    /// <summary>
    /// Boxes already answered during their current showing, so that a later tick does not answer
    /// them twice.
    /// </summary>
    readonly List<Form> handled = new List<Form>();
    /// <summary>
    /// The timer ticks on the UI thread's message loop, including the loop inside ShowDialog, which
    /// is how a blocking Click still gets its box answered.
    /// </summary>
    readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 30 };

    public static void Run(Action<App> test, bool keepConfig = false)
    {
        Exception error = null;
        // Windows Forms and the clipboard need an STA thread. The exception is caught on that
        // thread and rethrown on the calling one, where xUnit can report it.
        var thread = new Thread(() =>
        {
            try
            {
                if (!keepConfig) File.Delete(ConfigFile);
                using (var app = new App()) test(app);
            }
            catch (Exception e) { error = e; }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null) throw new Exception(error.Message, error);
    }

    App()
    {
        Directory.CreateDirectory(Dir);
        timer.Tick += (s, e) => AnswerModal();
        timer.Start();
        Form = new Form1();
        Form.Show();
        // Runs pending messages so the form has finished showing before the test body starts.
        Application.DoEvents();
    }

    void AnswerModal()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
        {
            if (f == Form || !f.Modal || !f.Visible || handled.Contains(f)) continue;
            // A dialog is answered once each time it is shown; Mono shows a file dialog's form again.
            handled.Add(f);
            EventHandler hidden = null;
            // When the box hides, it leaves handled and the handler removes itself, so the box's
            // next showing is answered again.
            hidden = (s, e) => { if (!f.Visible) { handled.Remove(f); f.VisibleChanged -= hidden; } };
            f.VisibleChanged += hidden;
            FieldInfo text = f.GetType().GetField("msgbox_text", Any);
            // A form with a msgbox_text field counts as a message box, and its text is recorded.
            if (text != null) Messages.Add((string)text.GetValue(f));
            // A DialogResult closes the box with that result. A string clicks the button with that
            // caption, and anything else is run as an Action<Form> on the box.
            object answer = answers.Count > 0 ? answers.Dequeue() : DialogResult.Cancel;
            if (answer is DialogResult) f.DialogResult = (DialogResult)answer;
            else if (answer is string) Find<Button>(f, (string)answer).PerformClick();
            else ((Action<Form>)answer)(f);
        }
    }

    /// <summary>
    /// Searches the control tree depth-first for a control of type T with exactly this text;
    /// returns null when nothing matches.
    /// </summary>
    static T Find<T>(Control parent, string text) where T : Control
    {
        foreach (Control c in parent.Controls)
        {
            if (c is T && c.Text == text) return (T)c;
            T found = Find<T>(c, text);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Answers the next modal boxes in turn: a DialogResult, a button's text, or an action on the form.</summary>
    public void Answer(params object[] replies) { foreach (object r in replies) answers.Enqueue(r); }

    public T Get<T>(string field) => (T)typeof(Form1).GetField(field, Any).GetValue(Form);
    /// <summary>
    /// DoEvents lets messages posted by the click run before the test checks the result.
    /// </summary>
    public void Click(string item) { Get<ToolStripItem>(item).PerformClick(); Application.DoEvents(); }
    public bool Enabled(string item) => Get<ToolStripItem>(item).Enabled;
    /// <summary>Raises a control's event as Windows Forms does, through its protected On… method.</summary>
    public void Raise(Control control, string name, EventArgs e)
    {
        // Chooses the overload by the exact runtime type of e, for example
        // OnDragOver(DragEventArgs).
        control.GetType().GetMethod("On" + name, Any, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        Application.DoEvents();
    }

    public ListView List => Get<ListView>("listView1");
    public TreeView Tree => Get<TreeView>("treeView1");
    public string Status(int n) => Get<ToolStripStatusLabel>("toolStripStatusLabel" + n).Text;
    public string[] Names => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    public ListViewItem Item(string name) => List.Items.Cast<ListViewItem>().Single(i => i.Text == name);
    public string Cell(string name, int column) => Item(name).SubItems[column].Text;
    /// <summary>
    /// Walks down from the root by node texts; an empty path returns the root itself.
    /// </summary>
    public TreeNode Node(params string[] path)
    {
        TreeNode node = Tree.Nodes[0];
        foreach (string p in path) node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == p);
        return node;
    }

    public string Save(string name, byte[] data)
    {
        string path = Path.Combine(Dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
        return path;
    }

    /// <summary>Opens an image with ファイル > イメージを開く, answering the file dialog.</summary>
    public void Open(string path)
    {
        // The dialog is preset with the path and answered by clicking its Open button. The reply
        // is queued before Click, because Click returns only after the dialog closes.
        Get<OpenFileDialog>("openFileDialog1").FileName = path;
        Answer("Open");
        Click("イメージを開くOToolStripMenuItem");
    }

    public void Select(params string[] names)
    {
        // Every item is set, so any item not named is deselected.
        foreach (ListViewItem i in List.Items) i.Selected = names.Contains(i.Text);
        Application.DoEvents();
    }

    /// <summary>フォルダへコピー of the named entries into folder; returns the folder.</summary>
    public string CopyOut(string folder, params string[] names) => CopyOut(folder, new object[0], names);

    /// <summary>フォルダへコピー, answering the boxes that follow the folder's choice.</summary>
    public string CopyOut(string folder, object[] then, params string[] names)
    {
        // Queues OK for the folder browser, which is preset to folder, and then the given replies
        // for any overwrite boxes, in that order.
        Directory.CreateDirectory(folder);
        Select(names);
        Get<FolderBrowserDialog>("folderBrowserDialog1").SelectedPath = folder;
        Answer(DialogResult.OK);
        Answer(then);
        Click("フォルダへコピーToolStripMenuItem");
        return folder;
    }

    /// <summary>Pastes host files through the clipboard into the directory shown, with 編集 > 貼り付け.</summary>
    public void Paste(params string[] paths) => PasteWith("貼り付けPToolStripMenuItem", paths);

    public void PasteWith(string item, params string[] paths)
    {
        var files = new System.Collections.Specialized.StringCollection();
        files.AddRange(paths);
        Clipboard.SetFileDropList(files);
        // Activated is raised after the clipboard is filled and before the item is clicked, as
        // when the window regains focus.
        Raise(Form, "Activated", EventArgs.Empty);
        Click(item);
    }

    public void Dispose()
    {
        Form.Close();
        timer.Dispose();
        Application.DoEvents();
        Directory.Delete(Dir, true);
    }
}

/// <summary>Small disk images built in code: Hu-BASIC .2D and d88, FAT12 d88.</summary>
public static class Img
{
    /// <summary>
    /// Deterministic test data: byte i is i × seed + i / 256, truncated to a byte. For example,
    /// seed 7 and i 300 give 2101, which is stored as 53.
    /// </summary>
    public static byte[] Bytes(int n, int seed) => Enumerable.Range(0, n).Select(i => (byte)(i * seed + i / 256)).ToArray();

    /// <summary>
    /// Packs two decimal digits as BCD, so 24 becomes 0x24.
    /// </summary>
    static byte Bcd(int n) => (byte)(n / 10 * 16 + n % 10);

    /// <summary>Hu-BASIC, 80 tracks of 16 x 256 bytes: FAT at sectors 15-16, root at track 1.</summary>
    public static byte[] Hu()
    {
        // 327,680 bytes is 80 tracks × 16 sectors × 256 bytes. One 4096-byte cluster is one track,
        // since HuFile writes data at cluster × 4096.
        var img = new byte[327680];
        for (int i = 4096; i < 8192; i++) img[i] = 0xff;
        img[14 * 256] = 0x01; img[14 * 256 + 1] = 0x8f;
        for (int c = 80; c < 128; c++) img[14 * 256 + c] = 0x8f;
        return img;
    }

    /// <summary>The sample Hu disk: GAME.BIN, TEXT.ASC and SUBDIR holding INNER.BAS.</summary>
    public static byte[] HuSample()
    {
        byte[] img = Hu();
        HuFile(img, 1, 0, 0x01, "GAME", "BIN", Bytes(300, 7), 0xC000, 0xC010, 2);
        HuFile(img, 1, 1, 0x04, "TEXT", "ASC", Encoding.ASCII.GetBytes("10 PRINT \"HELLO\"\r\n20 END\r\n\x1a"), 0, 0, 4);
        HuDir(img, 1, 2, "SUBDIR", 3);
        HuFile(img, 3, 0, 0x02, "INNER", "BAS", Bytes(1280, 1), 0, 0, 5);
        return img;
    }

    public static void HuEntry(byte[] img, int track, int slot, int attr, string name, string ext, int size, int load, int exec, int cluster)
    {
        // Each track holds 32-byte entries. Bytes 1–16 are the padded name and extension, and 18,
        // 20 and 22 hold the little-endian size, load address and run address. Bytes 24–29 are the
        // BCD time stamp, and 30–31 are the cluster split into its low 7 bits and the rest.
        int e = track * 4096 + slot * 32;
        Array.Clear(img, e, 32);
        img[e] = (byte)attr;
        Encoding.ASCII.GetBytes(name.PadRight(13) + ext.PadRight(3)).CopyTo(img, e + 1);
        img[e + 17] = 0x20;
        BitConverter.GetBytes((ushort)size).CopyTo(img, e + 18);
        BitConverter.GetBytes((ushort)load).CopyTo(img, e + 20);
        BitConverter.GetBytes((ushort)exec).CopyTo(img, e + 22);
        new byte[] { Bcd(24), 3 << 4 | 5, Bcd(15), Bcd(12), Bcd(34), Bcd(56) }.CopyTo(img, e + 24);
        img[e + 30] = (byte)(cluster & 0x7f); img[e + 31] = (byte)(cluster >> 7);
    }

    public static void HuFile(byte[] img, int track, int slot, int attr, string name, string ext, byte[] data, int load, int exec, int cluster)
    {
        HuEntry(img, track, slot, attr, name, ext, data.Length, load, exec, cluster);
        data.CopyTo(img, cluster * 4096);
        // The FAT byte is 0x80 plus the index of the last 256-byte sector used, so 300 bytes take
        // 2 sectors and give 0x81.
        img[14 * 256 + cluster] = (byte)(0x80 + (data.Length + 255) / 256 - 1);
    }

    public static void HuDir(byte[] img, int track, int slot, string name, int cluster)
    {
        HuEntry(img, track, slot, 0x80, name, "", 0, 0, 0, cluster);
        for (int i = 0; i < 4096; i++) img[cluster * 4096 + i] = 0xff;
        img[14 * 256 + cluster] = 0x8f;
    }

    /// <summary>Wraps a logical image in a d88 file of 80 tracks with nsec sectors of 128 &lt;&lt; n bytes.</summary>
    public static byte[] D88(byte[] logical, int nsec, int n)
    {
        // The sector size is 128 << n, so n 1 gives 256 for Hu and n 2 gives 512 for FAT12. The
        // header is 0x2B0 bytes, the track offsets start at 0x20 and the total size goes at 0x1C.
        int size = 128 << n;
        var body = new MemoryStream();
        var header = new byte[0x2b0];
        for (int t = 0; t < 80; t++)
        {
            BitConverter.GetBytes((uint)(0x2b0 + body.Length)).CopyTo(header, 0x20 + 4 * t);
            for (int s = 1; s <= nsec; s++)
            {
                var h = new byte[16];
                // Sector header: cylinder t / 2, side t % 2, sector number from 1, size code n,
                // sector count at 4 and data length at 14. Logical sectors are copied in order,
                // track by track.
                h[0] = (byte)(t / 2); h[1] = (byte)(t % 2); h[2] = (byte)s; h[3] = (byte)n;
                BitConverter.GetBytes((ushort)nsec).CopyTo(h, 4);
                BitConverter.GetBytes((ushort)size).CopyTo(h, 14);
                body.Write(h, 0, 16);
                body.Write(logical, ((t * nsec) + s - 1) * size, size);
            }
        }
        BitConverter.GetBytes((uint)(0x2b0 + body.Length)).CopyTo(header, 0x1c);
        return header.Concat(body.ToArray()).ToArray();
    }

    public static byte[] HuD88(byte[] hu) => D88(hu, 16, 1);

    /// <summary>FAT12, 720 sectors of 512 bytes: FAT 1-2 (copy 3-4), root 5-11, 2-sector clusters from 12.</summary>
    public static byte[] Fat()
    {
        // 720 × 512 bytes is 80 tracks × 9 sectors × 512 bytes, the layout that FatD88 wraps.
        var img = new byte[720 * 512];
        img[0] = 0xeb;
        SetFat(img, 0, 0xffd); SetFat(img, 1, 0xfff);
        return img;
    }

    /// <summary>The sample FAT12 disk: README.TXT, and SUB holding INNER.DAT.</summary>
    public static byte[] FatSample()
    {
        byte[] img = Fat();
        FatFile(img, 5 * 512, "README", "TXT", Bytes(1620, 3), 2);
        FatDir(img, 5 * 512 + 32, "SUB", 4, 0);
        // INNER.DAT goes after the . and .. entries that FatDir writes at the start of cluster 4.
        FatFile(img, Cluster(4) + 64, "INNER", "DAT", Bytes(700, 5), 6);
        return img;
    }

    /// <summary>
    /// Cluster 2 starts at sector 12 and each cluster is two sectors, so cluster 4 starts at sector
    /// 16, offset 8192.
    /// </summary>
    public static int Cluster(int c) => (12 + (c - 2) * 2) * 512;

    public static void SetFat(byte[] img, int c, int v)
    {
        // Entry c starts at byte c × 3 / 2 of the FAT at 512. Even entries take the low 12 bits of
        // the 16-bit word there and odd entries the high 12, so c 3 gives offset 516, shifted left
        // 4.
        int o = 512 + c * 3 / 2;
        int w = BitConverter.ToUInt16(img, o);
        w = (c & 1) != 0 ? (w & 0x000f) | (v << 4) : (w & 0xf000) | v;
        BitConverter.GetBytes((ushort)w).CopyTo(img, o);
    }

    public static void FatEntry(byte[] img, int e, string name, string ext, int attr, int cluster, int size)
    {
        Encoding.ASCII.GetBytes(name.PadRight(8) + ext.PadRight(3)).CopyTo(img, e);
        img[e + 11] = (byte)attr;
        // FAT packed time (hours, minutes, seconds / 2) and packed date (years since 1980, month,
        // day).
        BitConverter.GetBytes((ushort)(12 << 11 | 34 << 5 | 14)).CopyTo(img, e + 22);
        BitConverter.GetBytes((ushort)((2024 - 1980) << 9 | 3 << 5 | 15)).CopyTo(img, e + 24);
        BitConverter.GetBytes((ushort)cluster).CopyTo(img, e + 26);
        BitConverter.GetBytes(size).CopyTo(img, e + 28);
    }

    public static void FatFile(byte[] img, int e, string name, string ext, byte[] data, int cluster)
    {
        FatEntry(img, e, name, ext, 0x20, cluster, data.Length);
        data.CopyTo(img, Cluster(cluster));
        int clusters = (data.Length + 1023) / 1024;
        // Chains 1024-byte clusters in order and ends the last one with 0xFFF, so 1620 bytes give
        // 2 → 3 → end.
        for (int i = 0; i < clusters; i++) SetFat(img, cluster + i, i == clusters - 1 ? 0xfff : cluster + i + 1);
    }

    public static void FatDir(byte[] img, int e, string name, int cluster, int parent)
    {
        FatEntry(img, e, name, "", 0x10, cluster, 0);
        FatEntry(img, Cluster(cluster), ".", "", 0x10, cluster, 0);
        // The .. entry points to the parent cluster, which is 0 for the root.
        FatEntry(img, Cluster(cluster) + 32, "..", "", 0x10, parent, 0);
        SetFat(img, cluster, 0xfff);
    }

    public static byte[] FatD88(byte[] fat) => D88(fat, 9, 2);
}
