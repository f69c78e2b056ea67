/*
 * Handles the file list and directory tree of an opened disk image inside the main form. It
 * enables menus from the selection, renames and deletes entries, sorts columns, moves between
 * directories, and finds or allocates directory entry slots for new directories. Every change
 * edits the in-memory image in this.disk.Buffer and this.disk.FatBuffer, and rename and delete
 * then rewrite the whole image file. A list item's Tag holds its entry's byte offset in Buffer,
 * SubItems[7] holds its start cluster, SubItems[2] reads "<DIR>" for directories, and a tree
 * node's Tag holds a cluster. Two entry layouts are chosen by the 4 and 8 bits of
 * diskInfo.DiskMedia.
 */
namespace test_HuExploer4
{
    using System;
    using System.ComponentModel;
    using ExchangeLibrary;
    using System.IO;
    using System.Windows.Forms;
    using System.Globalization;
    using System.Text;

    public partial class Form1 : Form
    {
        /// <summary>
        /// Re-derives which menu items and toolbar buttons are usable from the current selection,
        /// then refreshes the size display through culc_disksize.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected, only actions that need no target stay available;
            // checkClipBoard decides the paste state instead of a fixed value.
            if (this.listView1.SelectedItems.Count < 1)
            {
                this.フォルダへコピーToolStripMenuItem.Enabled = false;
                this.コピーToolStripMenuItem.Enabled = false;
                this.コピーtoolStripButton.Enabled = false;
                this.iPL起動プログラムに指定ToolStripMenuItem.Enabled = false;
                this.checkClipBoard();
                this.コピーCToolStripMenuItem.Enabled = false;
                this.削除DToolStripMenuItem.Enabled = false;
                this.名前の変更MToolStripMenuItem.Enabled = false;
                this.ファイル形式の変更toolStripMenuItem1.Enabled = false;
                this.新規Directoryの作成ToolStripMenuItem.Enabled = true;
            }
            else
            {
                this.フォルダへコピーToolStripMenuItem.Enabled = true;
                this.コピーToolStripMenuItem.Enabled = true;
                this.貼り付けPToolStripMenuItem1.Enabled = false;
                this.コピーtoolStripButton.Enabled = true;
                // The IPL item needs exactly one selected item and the 4 bit of DiskMedia; a
                // multi-selection or any other media disables it.
                if ((this.listView1.SelectedItems.Count == 1) && ((this.diskInfo.DiskMedia & 4) != 0))
                {
                    this.iPL起動プログラムに指定ToolStripMenuItem.Enabled = true;
                }
                else
                {
                    this.iPL起動プログラムに指定ToolStripMenuItem.Enabled = false;
                }
                this.コピーCToolStripMenuItem.Enabled = true;
                this.削除DToolStripMenuItem.Enabled = true;
                this.名前の変更MToolStripMenuItem.Enabled = true;
                // Only the first selected item is tested. A directory never gets the format-change
                // item, and a file gets it on 4-bit media, or on 8-bit media when the
                // FAT12-as-LosAngels option is checked.
                if (this.listView1.SelectedItems[0].SubItems[2].Text == "<DIR>")
                {
                    this.ファイル形式の変更toolStripMenuItem1.Enabled = false;
                }
                else if ((((this.diskInfo.DiskMedia & 8) != 0) && (this.fAT12をLosAngelsとして開くToolStripMenuItem.Checked)) || ((this.diskInfo.DiskMedia & 4) != 0))
                {
                    this.ファイル形式の変更toolStripMenuItem1.Enabled = true;
                }
                else
                {
                    this.ファイル形式の変更toolStripMenuItem1.Enabled = false;
                }
                this.新規Directoryの作成ToolStripMenuItem.Enabled = false;
            }
            DiskInfo diskInfo = this.diskInfo;
            // Protection or view-only status overrides both branches above and always disables
            // creating a new directory.
            if ((diskInfo.ProtectedFlag) || (diskInfo.ViewOnlyFlag))
            {
                this.新規Directoryの作成ToolStripMenuItem.Enabled = false;
            }
            this.culc_disksize();
        }

        private void ファイルFToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
        }

        private void コピーCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.work_copy();
        }

        /// <summary>
        /// Refuses the rename on a write-protected or view-only image; otherwise it starts in-place
        /// editing of the focused item, and listView1_AfterLabelEdit validates the result and
        /// writes it to the image.
        /// </summary>
        private void 名前の変更MToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DiskInfo diskInfo = this.diskInfo;
            if (diskInfo.ProtectedFlag)
            {
                MessageBox.Show("このディスクイメージはライトプロテクトされています", "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else if (diskInfo.ViewOnlyFlag)
            {
                MessageBox.Show("このディスクイメージは閲覧のみ可能です", "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // Copy and paste are turned off while the label is being edited.
                this.貼り付けPToolStripMenuItem.Enabled = false;
                this.コピーToolStripMenuItem.Enabled = false;
                this.listView1.FocusedItem.BeginEdit();
            }
        }

        /// <summary>
        /// Deletes the selection after the same protection checks as rename, then scrolls back near
        /// where the selection was.
        /// </summary>
        private void 削除DToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int num;
            DiskInfo diskInfo = this.diskInfo;
            if (diskInfo.ProtectedFlag)
            {
                MessageBox.Show("このディスクイメージはライトプロテクトされています", "削除", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else if (diskInfo.ViewOnlyFlag)
            {
                MessageBox.Show("このディスクイメージは閲覧のみ可能です", "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // The first selected index is saved before deletion. If deletion shortens the list
                // past it, it is clamped to the new last item; an emptied list gives -1 and
                // nothing is scrolled.
                num = this.listView1.SelectedIndices[0];
                this.delete_x1file();
                if (num >= this.listView1.Items.Count)
                {
                    num = this.listView1.Items.Count - 1;
                }
                if (num >= 0)
                {
                    this.listView1.EnsureVisible(num);
                }
            }
        }

        /// <summary>
        /// Removes each selected entry from the image: it marks the directory entry, frees its FAT
        /// chain, lowers the used-space counters and drops the list item. Afterwards the whole
        /// buffer is written back to the image file.
        /// </summary>
        private void delete_x1file()
        {
            int itemIndex, cluster, entryOffset, i, size;
            byte[] bytes = new byte[this.disk.LengthNameExt];
            bool fFlag = false;
            Encoding enc = Encoding.GetEncoding(932);
            // Walks the selected indices from highest to lowest so that removing an item never
            // shifts the indices still to be processed.
            for (i = this.listView1.SelectedIndices.Count - 1; i >= 0; i--)
            {
                itemIndex = this.listView1.SelectedIndices[i];
                enc.GetBytes(this.listView1.Items[itemIndex].Text);
                // fFlag makes a multi-selection ask for confirmation once. A single item asks
                // once, worded for a directory or a file, and a "No" returns before anything is
                // changed or written.
                if (!fFlag)
                {
                    if (this.listView1.SelectedItems.Count != 1)
                    {
                        if (MessageBox.Show((("これら" + Convert.ToString(this.listView1.SelectedItems.Count)) + "個のファイルを削除してもよろしいですか？"), "複数ファイルの削除の確認", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                        {
                            return;
                        }
                        fFlag = true;
                    }
                    else if (this.listView1.Items[itemIndex].SubItems[2].Text == "<DIR>")
                    {
                        // Names may carry trailing NUL characters, so they are trimmed only for
                        // display in the prompt.
                        char[] trimChars = new char[] { (char) 0 };
                        if (MessageBox.Show((("ディレクトリ '" + this.listView1.Items[itemIndex].Text.TrimEnd(trimChars)) + "'とディレクトリ内のファィルを削除してもよろしいですか？"), "ファイルの削除の確認", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    else
                    {
                        char[] chArray2 = new char[] { (char) 0 };
                        if (MessageBox.Show((("'" + this.listView1.Items[itemIndex].Text.TrimEnd(chArray2)) + "'を削除してもよろしいですか？"), "ファイルの削除の確認", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                        {
                            return;
                        }
                    }
                }
                cluster = this.GetClusterFromListView(itemIndex);
                // Cluster values 0 and 1 and anything at or above MaxCluster are treated as a
                // damaged entry. That item is reported and skipped, and the loop goes on with the
                // rest.
                if ((cluster > 1) && (cluster <= (this.diskInfo.MaxCluster - 1)))
                {
                    if (this.listView1.Items[itemIndex].SubItems[2].Text == "<DIR>")
                    {
                        // For a directory, delete_search_sub_directory is given its start cluster,
                        // and the matching child node is removed from the selected tree node by
                        // comparing its text with the item's name.
                        this.delete_search_sub_directory(cluster);
                        foreach (TreeNode node in this.treeView1.SelectedNode.Nodes)
                        {
                            if (node.Text == this.listView1.Items[itemIndex].SubItems[0].Text)
                            {
                                node.Remove();
                                break;
                            }
                        }
                    }
                    entryOffset = (int) this.listView1.Items[itemIndex].Tag;
                    // The two layouts differ. On 4-bit media the first entry byte is set to 0 and
                    // the size is a 16-bit value at offset 0x12. Otherwise the FAT-style deleted
                    // mark 0xE5 is written and the size is a 32-bit value at 0x1C.
                    if ((this.diskInfo.DiskMedia & 4) != 0)
                    {
                        this.disk.Buffer[entryOffset] = 0;
                        size = BitConverter.ToUInt16(this.disk.Buffer, entryOffset + 0x12);
                    }
                    else
                    {
                        this.disk.Buffer[entryOffset] = 0xe5;
                        size = (int) BitConverter.ToUInt32(this.disk.Buffer, entryOffset + 0x1c);
                    }
                    this.delete_FAT(cluster);
                    this.disk.UsedBytes -= size;
                    // Used clusters drop by size / ClusterSize + 1. For example, a 5000-byte file
                    // with 4096-byte clusters gives 1 + 1 = 2.
                    this.disk.UsedClusters -= (size / this.diskInfo.ClusterSize) + 1;
                    this.listView1.Items[itemIndex].Remove();
                }
                else
                {
                    char[] chArray3 = new char[] { (char) 0 };
                    MessageBox.Show((("'" + this.listView1.Items[itemIndex].Text.TrimEnd(chArray3)) + "'のクラスタ情報が不正です。エントリー破損の可能性があります\n削除処理を中止します"), "ファイルの削除", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            // FileMode.Create truncates the image file, and the entire buffer is then written, so
            // the file on disk mirrors the in-memory image.
            FileStream stream = new FileStream(this.diskInfo.Name, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(stream);
            try
            {
                writer.Write(this.disk.Buffer);
            }
            finally
            {
                writer.Close();
                stream.Close();
            }
            this.culc_disksize();
            this.culc_empty_cluster();
        }

        /// <summary>
        /// Reads an item's start cluster back from its displayed text in column 7, parsing it the
        /// way the hex-display option currently formats it. For example, "1A" in hex mode gives 26,
        /// and "1,024" in decimal mode gives 1024.
        /// </summary>
        private int GetClusterFromListView(int item_number)
        {
            int num;
            if (this.アドレスの16進数表示ToolStripMenuItem.Checked == true)
            {
                num = int.Parse(this.listView1.Items[item_number].SubItems[7].Text, NumberStyles.HexNumber);
            }
            else
            {
                num = int.Parse(this.listView1.Items[item_number].SubItems[7].Text, NumberStyles.AllowThousands);
            }
            return num;
        }

        /// <summary>
        /// Sorts once by the clicked column. Clicking the same column again flips the order, and a
        /// new column starts ascending.
        /// </summary>
        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            this.listView1.ListViewItemSorter = this.lvwColumnSorter;
            // The sorter is told whether numbers are shown in hex so that address columns compare
            // correctly.
            this.lvwColumnSorter.isHex = this.アドレスの16進数表示ToolStripMenuItem.Checked;
            if (e.Column == this.lvwColumnSorter.SortColumn)
            {
                if (this.lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    this.lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    this.lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                this.lvwColumnSorter.SortColumn = e.Column;
                this.lvwColumnSorter.Order = SortOrder.Ascending;
            }
            // Columns 1, 5, 6 and 7 compare as integers, 0, 2, 3 and 4 as strings, and any other
            // column uses None.
            switch (e.Column)
            {
                case 0:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.String;
                    break;

                case 1:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.Interger;
                    break;

                case 2:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.String;
                    break;

                case 3:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.String;
                    break;

                case 4:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.String;
                    break;

                case 5:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.Interger;
                    break;

                case 6:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.Interger;
                    break;

                case 7:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.Interger;
                    break;

                default:
                    this.lvwColumnSorter.Mode = ListViewColumnSorter.ComparerMode.None;
                    break;
            }
            this.listView1.Sort();
            // The sorter is detached right after sorting, so items added or changed later are not
            // re-sorted automatically.
            this.listView1.ListViewItemSorter = null;
            this.listView1.Sorting = SortOrder.None;
        }

        /// <summary>
        /// When a tree node expands, each child node's Tag cluster is turned into a buffer index
        /// with cluster_to_index and passed to sub_directory_get with that child.
        /// </summary>
        private void treeView1_AfterExpand(object sender, TreeViewEventArgs e)
        {
            foreach (TreeNode node in e.Node.Nodes)
            {
                this.sub_directory_get(node, this.cluster_to_index((int) node.Tag));
            }
        }

        /// <summary>
        /// Makes the selected tree node the current directory and refills the list, but only once
        /// an image is open.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.diskInfo.OpenedFlag)
            {
                // Both the cluster and its buffer index are kept. The 4-bit layout reads entries
                // by index through Hu_Entry_get, and the other layout reads by cluster through
                // LOS_Entry_get.
                this.disk.CurrentCluster = (int) e.Node.Tag;
                this.disk.CurrentDirIndex = this.cluster_to_index(this.disk.CurrentCluster);
                this.listView1.Items.Clear();
                if ((this.diskInfo.DiskMedia & 4) != 0)
                {
                    this.Hu_Entry_get(this.disk.CurrentDirIndex, e.Node);
                }
                else
                {
                    this.LOS_Entry_get(this.disk.CurrentCluster, e.Node);
                }
                this.culc_disksize();
            }
        }

        /// <summary>
        /// Backspace moves to the parent directory, Alt+Enter opens properties, and plain Enter on
        /// a directory opens it.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back)
            {
                // At the root, Backspace returns early, which also skips the Enter handling below.
                if (this.disk.CurrentCluster == this.diskInfo.RootDirCluster)
                {
                    return;
                }
                this.listView1.Items.Clear();
                // Changing SelectedNode raises AfterSelect, and that refills the list for the
                // parent.
                this.treeView1.SelectedNode = this.treeView1.SelectedNode.Parent;
            }
            if (((this.listView1.SelectedItems.Count != 0) && (e.KeyCode == Keys.Return)) && ((Control.ModifierKeys & Keys.Alt) == Keys.Alt))
            {
                this.workProperty();
            }
            else if (this.listView1.SelectedItems.Count != 0 && e.KeyCode == Keys.Return && (Control.ModifierKeys & Keys.Alt) != Keys.Alt)
            {
                // The directory is located among the selected node's children by comparing node
                // text with the item's name. Its parent is expanded before it is selected.
                if (this.listView1.SelectedItems[0].SubItems[2].Text == "<DIR>")
                {
                    foreach (TreeNode node in this.treeView1.SelectedNode.Nodes)
                    {
                        if (node.Text == this.listView1.SelectedItems[0].SubItems[0].Text)
                        {
                            node.Parent.Expand();
                            this.treeView1.SelectedNode = node;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the Delete shortcut during editing so the Delete key edits the label text
        /// instead of deleting files; AfterLabelEdit restores it.
        /// </summary>
        private void listView1_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            this.削除DToolStripMenuItem.ShortcutKeys = Keys.None;
        }
         
        /// <summary>
        /// Validates the edited name, converts it to a fixed-width entry name, writes it into the
        /// image and rewrites the file. Any check that fails cancels the edit and leaves the image
        /// unchanged.
        /// </summary>
        private void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            int i, oldDot, entryOffset, newLength;
            int bufferLength;
            int index;
            string text;
            byte[] newname = null;
            byte[] changename = null;

            this.削除DToolStripMenuItem.ShortcutKeys = Keys.Delete;
            // A null label means the edit ended without a new name, so only the shortcut restore
            // above is needed.
            if (e.Label == null)
            {
                return;
            }
            // The buffers are one byte longer than the name field; only bufferLength - 1 bytes are copied
            // into the entry.
            bufferLength = this.disk.LengthNameExt + 1;
            newname = new byte[bufferLength];
            changename = new byte[bufferLength];
            text = this.listView1.Items[e.Item].Text;
            if (e.Label.Length == 0)
            {
                MessageBox.Show("ファイル名を入力してください", "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                e.CancelEdit = true;
                return;
            }
            if (e.Label.Length > bufferLength)
            {
                MessageBox.Show((string.Concat(new object[] { (text + "の名前を変更できません。ファイル名の長さが制限を越えます。\n" + this.disk.LengthName), " + ", 3, "文字まで" })), "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                e.CancelEdit = true;
                return;
            }
            // The name is measured in code page 932 bytes, so a double-byte character counts as
            // two.
            newname = Encoding.GetEncoding(932).GetBytes(e.Label.ToString());
            newLength = newname.Length;
            // Finds the last '.'; index is -1 when there is none.
            for (index = newLength - 1; index >= 0; index--)
            {
                if (newname[index] == 0x2e)
                {
                    break;
                }
            }
            // The extension after the last dot may be at most 3 bytes. For example, "A.TEXT" has
            // dot index 1 and 6 - 1 - 1 = 4 extension bytes, so it is rejected.
            if ((index >= 0) && ((newLength - index - 1) > 3))
            {
                MessageBox.Show((text + "の名前を変更できません。拡張子の長さが制限を越えます。\n(3文字まで)"), "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                e.CancelEdit = true;
                return;
            }
            // The base name, which ends at the dot, or the whole label when it has no dot or
            // starts with one, must fit LengthName.
            if (!(index > 0 && index <= this.disk.LengthName || index < 1 && e.Label.Length <= this.disk.LengthName))
            {
                MessageBox.Show((text + "の名前を変更できません。ファイル名の長さが制限を越えます。\n(" + this.disk.LengthName + "文字まで)"), "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                e.CancelEdit = true;
                return;
            }

            // Every item, the edited one included, is compared with the new label, and an exact
            // text match is treated as a duplicate.
            foreach (ListViewItem listViewItem in ((ListView) sender).Items)
            {
                if (listViewItem.Text == e.Label)
                {
                    MessageBox.Show((text + "の名前を変更できません。指定されたファイル名は既に存在しています。"), "ファイル名またはディレクトリ名の変更エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    e.CancelEdit = true;
                    return;
                }
            }

            // Converts to the on-disk form. For example, "ABC.TXT" with the dot at 3 has "TXT"
            // copied to position LengthName, then positions 3 up to LengthName - 1 set to spaces,
            // which overwrites the dot.
            Array.Resize<byte>(ref newname, bufferLength);
            if (index > 0)
            {
                Buffer.BlockCopy(newname, index + 1, newname, this.disk.LengthName, 3);
                for (; index < this.disk.LengthName; index++)
                {
                    newname[index] = 32;
                }
            }
            // Trailing zero bytes from the resize become spaces, stopping at the last non-zero
            // byte, so the name field is space-padded.
            for (i = newname.Length - 1; i >= 0; i--)
            {
                if (newname[i] != 0)
                {
                    break;
                }
                newname[i] = 0x20;
            }
            changename = Encoding.GetEncoding(932).GetBytes(text);
            Array.Resize<byte>(ref changename, bufferLength);
            oldDot = changename.Length - 1;
            if (oldDot >= 0)
            {
                while (changename[oldDot] != 0x2e)
                {
                    oldDot--;
                    if (oldDot < 0)
                    {
                        break;
                    }
                }
            }
            if (oldDot > 0)
            {
                Buffer.BlockCopy(changename, oldDot + 1, changename, this.disk.LengthName, 3);
                for (; oldDot < this.disk.LengthName; oldDot++)
                {
                    changename[oldDot] = 0x20;
                }
            }
            // On 4-bit media the name starts one byte after the entry offset. The LengthNameExt
            // bytes copied then exclude the extra padding byte.
            entryOffset = (int) this.listView1.Items[e.Item].Tag;
            if ((this.diskInfo.DiskMedia & 4) != 0)
            {
                entryOffset++;
            }
            Buffer.BlockCopy(newname, 0, this.disk.Buffer, entryOffset, bufferLength - 1);
            byte diskMedia = this.diskInfo.DiskMedia;
            // A directory is recognised by the byte before the name being 0xC0 on 4-bit media, or
            // by attribute 0x10 at name+0x0B on 8-bit media. Its tree node is renamed to keep the
            // tree in step with the list.
            if (((((diskMedia & 4) != 0) && (this.disk.Buffer[entryOffset - 1] == 0xc0)) || ((((diskMedia & 8) != 0) && (this.disk.Buffer[entryOffset + 0x0b] == 0x10)))))
            {
                foreach (TreeNode node in this.treeView1.SelectedNode.Nodes)
                {
                    if (node.Text == text)
                    {
                        node.Text = e.Label;
                        break;
                    }
                }
            }
            // As with delete, the whole buffer is rewritten over the image file.
            FileStream stream = new FileStream(this.diskInfo.Name, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(stream);
            try
            {
                writer.Write(this.disk.Buffer);
            }
            finally
            {
                writer.Close();
                stream.Close();
            }
        }

        /// <summary>
        /// Double-clicking a directory selects its child node in the tree. That raises AfterSelect,
        /// which lists its contents.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if ((this.listView1.SelectedItems.Count != 0) && (this.listView1.SelectedItems[0].SubItems[2].Text == "<DIR>"))
            {
                foreach (TreeNode node in this.treeView1.SelectedNode.Nodes)
                {
                    if (node.Text == this.listView1.SelectedItems[0].SubItems[0].Text)
                    {
                        this.treeView1.SelectedNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans one directory's sectors for a free entry slot and adjusts the number suggested for
        /// a new directory name. It returns {entry offset, number, first empty cluster}, or -1 in
        /// element 0 when the directory cannot grow.
        /// </summary>
        private int[] search_Entry(int parent_cluster, int newname_n)
        {
            int sectorsLeft, i, entryOffset;
            int endMark;
            int deletedMark;
            byte[] buffer = new byte[8];
            buffer[0] = 0x4e;
            buffer[1] = 0x65;
            buffer[2] = 0x77;
            buffer[3] = 0x44;
            buffer[4] = 0x69;
            buffer[5] = 0x72;
            buffer[6] = 0x30;
            buffer[7] = 0x31;
            byte[] inBytes = new byte[8];
            byte number;
            byte digit = (byte) newname_n;
            uint candidate = uint.MaxValue;
            int[] result = new int[] { 0, 0, 0 };
            byte mark;
            int lastSector;
            // 8-bit media mark free entries with 0 (end) or 0xE5 (deleted), and the root spans
            // NumberOfRootEntrySpreadSector sectors. Other media use 0xFF and 0, and every
            // directory spans one cluster's sectors.
            if ((this.diskInfo.DiskMedia & 8) != 0)
            {
                endMark = 0;
                deletedMark = 0xe5;
                if (parent_cluster == 0)
                {
                    sectorsLeft = this.disk.NumberOfRootEntrySpreadSector;
                }
                else
                {
                    sectorsLeft = this.disk.NumberOfSectorsInCluster;
                }
            }
            else
            {
                endMark = 0xff;
                deletedMark = 0;
                sectorsLeft = this.disk.NumberOfSectorsInCluster;
            }
            int[] trackSector = this.GetTrackAndSectorAndFromCluster(parent_cluster);
            entryOffset = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
            // The first empty cluster is taken before the scan and returned in result[2] for the
            // caller to use.
            uint emptyCluster = (uint) this.get_fatempty_top();
            byte mediaValue = this.diskInfo.DiskMedia;
            // lastSector is the last sector number on a track; past it the walk wraps to sector 1 of
            // the next track. Media value 21 uses 16, and FAT12 track 0 always uses 9.
            if (mediaValue != 21)
            {
                // This value is read from the byte 12 positions before the directory's first
                // sector offset.
                lastSector = this.disk.Buffer[entryOffset - 12];
            }
            else
            {
                lastSector = 0x10;
            }
            if (((mediaValue & 8) != 0) && (trackSector[0] == 0))
            {
                lastSector = 9;
            }
            if (0 < sectorsLeft)
            {
                do
                {
                    // Entries are 0x20 bytes apart. On 4-bit media the bytes are read one past the
                    // entry start, and the matching decrement after the step keeps the stride at
                    // 0x20.
                    for (int entryIndex = 0; entryIndex < this.disk.NumberOfEntryInSector; entryIndex++)
                    {
                        mark = this.disk.Buffer[entryOffset];
                        if ((mark == endMark) || (mark == deletedMark))
                        {
                            // candidate starts at uint.MaxValue, meaning no free slot yet; only the
                            // lowest free offset is kept.
                            if ((uint) entryOffset < candidate)
                            {
                                candidate = (uint) entryOffset;
                            }
                            if ((this.diskInfo.DiskMedia & 4) != 0)
                            {
                                entryOffset++;
                            }
                        }
                        else
                        {
                            if ((this.diskInfo.DiskMedia & 4) != 0)
                            {
                                entryOffset++;
                            }
                            // An entry whose first six bytes match the first six bytes of buffer
                            // has its last two name bytes read as a two-digit hex number, in 0-9
                            // or lowercase a-f.
                            Buffer.BlockCopy(this.disk.Buffer, entryOffset, inBytes, 0, 8);
                            for (i = 0; i < 6; i++)
                            {
                                if (buffer[i] != inBytes[i])
                                {
                                    break;
                                }
                            }
                            if (i == 6)
                            {
                                digit = inBytes[6];
                                if ((digit > 0x2f) && (digit < 0x3a))
                                {
                                    // Example: '3' (0x33) gives (0x33 - 0x30) * 0x10 = 0x30, then
                                    // 'a' (0x61) adds 0x61 - 0x57 = 10, giving 0x3A.
                                    number = (byte) ((digit - 0x30) * 0x10);
                                }
                                else
                                {
                                    number = (byte) ((digit - 0x57) * 0x10);
                                }
                                digit = inBytes[7];
                                if ((digit > 0x2f) && (digit < 0x3a))
                                {
                                    number = (byte) ((digit - 0x30) | number);
                                }
                                else
                                {
                                    number = (byte) ((digit - 0x57) | number);
                                }
                                // Each existing number at or below the candidate bumps it by one.
                                // Starting at 1, entries numbered 01 then 02 raise it to 2 and
                                // then 3, so the result depends on entry order.
                                if (number <= newname_n)
                                {
                                    newname_n++;
                                }
                            }
                        }
                        entryOffset += 0x20;
                        if ((this.diskInfo.DiskMedia & 4) != 0)
                        {
                            entryOffset--;
                        }
                    }
                    // Moves to the next sector. Past lastSector it wraps to sector 1 of the next
                    // track.
                    trackSector[1]++;
                    if (trackSector[1] > lastSector)
                    {
                        trackSector[0]++;
                        trackSector[1] = 1;
                    }
                    entryOffset = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
                    sectorsLeft--;
                }
                while (sectorsLeft > 0);
                if (candidate != uint.MaxValue)
                {
                    result[0] = (int) candidate;
                    result[1] = newname_n;
                    result[2] = (int) emptyCluster;
                    return result;
                }
            }
            // Without a free slot, 4-bit media and the root directory cannot grow, so the caller
            // gets -1.
            if ((this.diskInfo.DiskMedia & 4) != 0)
            {
                MessageBox.Show("Directoryの最大Entryを越えます\n(最大128まで)", "新規Directoryの作成", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                result[0] = -1;
                return result;
            }
            if (parent_cluster == 0)
            {
                MessageBox.Show("Rootの最大Entryを越えます\n(最大112まで)", "新規Directoryの作成", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                result[0] = -1;
                return result;
            }
            // Otherwise it follows the FAT chain to the directory's next cluster. At chain end
            // (0xFFF) it allocates the first empty cluster through make_entry, then recursively
            // searches that cluster, carrying the adjusted number along.
            candidate = (uint) this.GetFatDosValueFromCluster(parent_cluster);
            if (candidate == 0xfff)
            {
                candidate = (uint) this.get_fatempty_top();
                this.make_entry((int) candidate, parent_cluster);
            }
            return this.search_Entry((int) candidate, newname_n);
        }

        /// <summary>
        /// Prepares new_cluster as an empty directory. It fills its sectors with the end-of-entry
        /// mark and marks the cluster in the FAT; on the FAT12 layout it also calls FAT_over_write
        /// with the parent and new cluster.
        /// </summary>
        private void make_entry(int new_cluster, int parent_cluster)
        {
            int offset, i, sectorCount;
            int[] trackSector;
            byte[] fatBuffer;
            int sectorsToClear;
            int lastSector;
            byte diskMedia;
            int entryIndex = this.cluster_to_index(new_cluster);
            // Two sectors are cleared for the FAT12 layout, and 16 for 4-bit media.
            if ((this.diskInfo.DiskMedia & 4) == 0)
            {
                sectorsToClear = 2;
            }
            else
            {
                sectorsToClear = 0x10;
            }
            trackSector = this.GetTrackAndSectorAndFromCluster(new_cluster);
            diskMedia = this.diskInfo.DiskMedia;
            if (diskMedia != 21)
            {
                lastSector = this.disk.Buffer[entryIndex - 12];
            }
            else
            {
                lastSector = 0x10;
            }
            if (((diskMedia & 8) != 0) && (trackSector[0] == 0))
            {
                lastSector = 9;
            }
            sectorCount = 0;
            if (0 < sectorsToClear)
            {
                do
                {
                    offset = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
                    // A -1 offset from GetIndexFromTrackAndSector stops the clearing, and the FAT
                    // is then left unchanged.
                    if (offset == -1)
                    {
                        return;
                    }
                    i = 0;
                    if (0 < this.diskInfo.SectorSize)
                    {
                        do
                        {
                            Buffer.SetByte(this.disk.Buffer, offset, this.disk.MarkEntryEnd);
                            offset++;
                            i++;
                        }
                        while (i < this.diskInfo.SectorSize);
                    }
                    trackSector[1]++;
                    if (trackSector[1] > lastSector)
                    {
                        trackSector[1] = 1;
                        trackSector[0]++;
                    }
                    sectorCount++;
                }
                while (sectorCount < sectorsToClear);
            }
            if ((this.diskInfo.DiskMedia & 4) != 0)
            {
                // On 4-bit media the FAT byte index is the low 7 bits, plus 0x100 above 0x7F. For
                // example, cluster 0x85 gives 5 + 0x100 = 0x105, which receives 0x8F.
                offset = new_cluster & 0x7f;
                if (new_cluster > 0x7f)
                {
                    offset += 0x100;
                }
                this.disk.FatBuffer[offset] = 0x8f;
            }
            else
            {
                if (parent_cluster != 0xfff)
                {
                    this.FAT_over_write(parent_cluster, new_cluster);
                }
                // This is FAT12 packing at byte n + n/2. Odd cluster 5 uses byte 7: its high
                // nibble becomes F and byte 8 becomes 0xFF. Even cluster 4 sets byte 6 to 0xFF and
                // ORs F into byte 7's low nibble. Either way the 12-bit value is 0xFFF, the
                // end-of-chain mark that search_Entry tests.
                offset = (new_cluster >> 1) + new_cluster;
                if ((new_cluster & 1) != 0)
                {
                    fatBuffer = this.disk.FatBuffer;
                    fatBuffer[offset] = (byte) (fatBuffer[offset] | 240);
                    this.disk.FatBuffer[offset + 1] = 0xff;
                }
                else
                {
                    this.disk.FatBuffer[offset] = 0xff;
                    int index = offset + 1;
                    fatBuffer = this.disk.FatBuffer;
                    fatBuffer[index] = (byte) (fatBuffer[index] | 15);
                }
            }
        }

        private void アドレスの16進数表示ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.workToggleHex();
        }

        /// <summary>
        /// Maps 0 through 6 to SUN through SAT, and any other value to "---".
        /// </summary>
        private string GetWeekOfDay(byte value)
        {
            switch (value)
            {
                case 0:
                    return "SUN";

                case 1:
                    return "MON";

                case 2:
                    return "TUE";

                case 3:
                    return "WED";

                case 4:
                    return "THU";

                case 5:
                    return "FRI";

                case 6:
                    return "SAT";
            }
            return "---";
        }

        /// <summary>
        /// Deselects every item from last to first. BeginUpdate/EndUpdate stops the list from
        /// redrawing once per item.
        /// </summary>
        private void ReleaseListViewSelected()
        {
            this.listView1.BeginUpdate();
            int index = this.listView1.Items.Count - 1;
            if (index >= 0)
            {
                do
                {
                    this.listView1.Items[index].Selected = false;
                    index--;
                }
                while (index >= 0);
            }
            this.listView1.EndUpdate();
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.workProperty();
        }
    }
}
