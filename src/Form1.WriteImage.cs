/*
 * Writes host files and folders into the open disk image held in disk.Buffer, in the Hu-BASIC
 * layout when DiskMedia & 4 is set and in FAT12 otherwise, and handles the drag-and-drop and
 * new-directory commands that lead there. For each item, write_to_diskimage builds the name with
 * make_entry_name and frees any entry with the same name. A file then gets clusters filled sector
 * by sector, chained in the FAT and recorded through write_entry, while a folder goes through
 * make_directory and a recursive call. All changes are made in memory, and save_diskimage then
 * flushes the FAT and rewrites the whole image file. listView1_DragOver records the <DIR> item
 * under the pointer in listViewSelectedIndex, and listView1_DragDrop reads it to pick the target
 * cluster.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace test_HuExploer4
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// ファイルとフォルダをtarget_clusterのディレクトリに書き込む（extract_filenamesの逆）
		/// </summary>
		private void write_to_diskimage(StringCollection files, int target_cluster)
		{
			// Both flags stop the whole batch before any entry or cluster is touched, so nothing
			// is saved.
			if (this.diskInfo.ViewOnlyFlag)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "ファイルの書き込み", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (this.diskInfo.ProtectedFlag)
			{
				MessageBox.Show("このディスクイメージはライトプロテクトされています", "ファイルの書き込み", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			bool hu = (this.diskInfo.DiskMedia & 4) != 0;
			foreach (string path in files)
			{
				string fileName = Path.GetFileName(path);
				// Only FAT12 names are upper-cased; Hu-BASIC names keep their case.
				if (!hu)
				{
					fileName = fileName.ToUpperInvariant();
				}
				byte[] entryName = this.make_entry_name(fileName);
				// 同じ名前のエントリーがあれば上書きするか確認して、古いエントリーとクラスタを解放する
				int oldEntry = this.delete_search_entry(target_cluster, entryName);
				// A result of 0 means no entry with this name exists in target_cluster.
				if (oldEntry != 0)
				{
					if (MessageBox.Show("'" + fileName + "'は既に存在します\n上書きしますか？", "ファイルの書き込み", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
					{
						continue;
					}
					byte[] buffer = this.disk.Buffer;
					int oldCluster;
					if (hu)
					{
						// For Hu-BASIC the returned offset is one past the entry start, so
						// stepping back lands on the attribute byte, which write_entry also writes
						// first.
						oldEntry--;
						// The start cluster is stored as its low 7 bits at +30 and the rest at
						// +31, so bytes 72 and 1 give 72 + 128 = 200.
						oldCluster = buffer[oldEntry + 30] + buffer[oldEntry + 31] * 128;
						// Attribute bit 0x80 marks a directory, so its contents are released
						// before its own chain is.
						if ((buffer[oldEntry] & 0x80) != 0)
						{
							this.delete_search_sub_directory(oldCluster);
						}
						// Zero frees a Hu-BASIC entry, while FAT12 uses 0xE5 below; delete_FAT
						// then releases the old chain in either case.
						buffer[oldEntry] = 0;
					}
					else
					{
						oldCluster = BitConverter.ToUInt16(buffer, oldEntry + 26);
						if ((buffer[oldEntry + 11] & 0x10) != 0)
						{
							this.delete_search_sub_directory(oldCluster);
						}
						buffer[oldEntry] = 0xe5;
					}
					this.delete_FAT(oldCluster);
				}
				if (Directory.Exists(path))
				{
					// search_Entry gives a free entry slot and a free cluster; -1 means there is
					// no slot, and the rest of the list is abandoned.
					int[] dirEntry = this.search_Entry(target_cluster, 1);
					if (dirEntry[0] == -1)
					{
						break;
					}
					this.make_directory(target_cluster, dirEntry[0], entryName, dirEntry[2], Directory.GetLastWriteTime(path));
					StringCollection children = new StringCollection();
					children.AddRange(Directory.GetFileSystemEntries(path));
					// The recursive call fills the new directory's cluster and also saves the
					// image for its own level.
					this.write_to_diskimage(children, dirEntry[2]);
					continue;
				}
				byte[] data = File.ReadAllBytes(path);
				int load = 0;
				int exec = 0;
				// extract_filenamesが付けた "_SOS 01 LLLL EEEE\n" のヘッダからアドレスを取り出す
				if (this.binにアドレスヘッダをToolStripMenuItem.Checked && data.Length >= 18 && Encoding.ASCII.GetString(data, 0, 5) == "_SOS ")
				{
					// The header is 18 bytes: "_SOS " at 0-4, two type digits, a space, four load
					// characters at 8, a space, four exec characters at 13 and a newline at 17,
					// and only the body after it is written.
					byte[] address = new byte[4];
					Buffer.BlockCopy(data, 8, address, 0, 4);
					load = this.ConvertUintFromArray(address);
					Buffer.BlockCopy(data, 13, address, 0, 4);
					exec = this.ConvertUintFromArray(address);
					byte[] body = new byte[data.Length - 18];
					Buffer.BlockCopy(data, 18, body, 0, body.Length);
					data = body;
				}
				// Math.Max counts an empty file as one byte because the loop below always claims
				// at least one cluster; the second argument tells diskspace_check whether the
				// target is the root directory.
				if (!this.diskspace_check(Math.Max(data.Length, 1), target_cluster == this.diskInfo.RootDirCluster))
				{
					MessageBox.Show("ディスクの空き容量が足りません\n'" + fileName + "'を書き込めません", "ファイルの書き込み", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					continue;
				}
				// The entry is claimed only after the space check passes, so a file that does not
				// fit leaves the directory unchanged.
				int[] entry = this.search_Entry(target_cluster, 1);
				if (entry[0] == -1)
				{
					break;
				}
				// 空きクラスタにセクタ単位で書き込んで、FATでつなぐ
				int position = 0;
				int firstCluster = -1;
				int previous = -1;
				do
				{
					int cluster = this.get_fatempty_top();
					int[] trackSector = this.GetTrackAndSectorAndFromCluster(cluster);
					int index = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
					// Sectors per track come from the byte 12 before the sector's data, except for
					// DiskMedia 21, which uses a fixed 16; FAT12 track 0 is held to 9.
					int sectorsPerTrack = (this.diskInfo.DiskMedia != 21) ? this.disk.Buffer[index - 12] : 16;
					if (!hu && trackSector[0] == 0)
					{
						sectorsPerTrack = 9;
					}
					int usedSectors = 0;
					do
					{
						index = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
						int count = Math.Min(this.diskInfo.SectorSize, data.Length - position);
						// The whole sector is cleared first, so the last, partial sector is
						// zero-padded past the end of the file.
						Array.Clear(this.disk.Buffer, index, this.diskInfo.SectorSize);
						Buffer.BlockCopy(data, position, this.disk.Buffer, index, count);
						position += count;
						usedSectors++;
						trackSector[1]++;
						// Sector numbers start at 1, and going past the track's count rolls over
						// to sector 1 of the next track, so a cluster can span tracks.
						if (trackSector[1] > sectorsPerTrack)
						{
							trackSector[0]++;
							trackSector[1] = 1;
						}
					}
					while (position < data.Length && usedSectors < this.disk.NumberOfSectorsInCluster);
					if (hu)
					{
						// 最後のクラスタは 0x80 + (使ったセクタ数 - 1)
						this.Hu_FAT_write(cluster, 0x80 + usedSectors - 1, 0);
						// The previous cluster is relinked only after this one carries the end
						// mark, so the chain is always terminated; three sectors used give 0x82,
						// and cluster 200 is linked as low 72, high 1.
						if (previous != -1)
						{
							this.Hu_FAT_write(previous, cluster & 0x7f, cluster >> 7);
						}
					}
					else
					{
						// 0xFFF ends a FAT12 chain; the previous cluster is then overwritten to
						// point here.
						this.FAT_over_write(cluster, 0xfff);
						if (previous != -1)
						{
							this.FAT_over_write(previous, cluster);
						}
					}
					if (firstCluster == -1)
					{
						firstCluster = cluster;
					}
					previous = cluster;
				}
				while (position < data.Length);
				int e = entry[0];
				// write_entry clears all 32 bytes, so the size and address fields must be written
				// after it; files get 0x01 for Hu-BASIC and 0x20 for FAT12.
				this.write_entry(e, hu ? (byte)0x01 : (byte)0x20, entryName, firstCluster, File.GetLastWriteTime(path));
				if (hu)
				{
					// Size, load and exec are 16-bit little-endian words, and the casts keep only
					// the low 16 bits of each.
					BitConverter.GetBytes((ushort)data.Length).CopyTo(this.disk.Buffer, e + 18);
					BitConverter.GetBytes((ushort)load).CopyTo(this.disk.Buffer, e + 20);
					BitConverter.GetBytes((ushort)exec).CopyTo(this.disk.Buffer, e + 22);
				}
				else
				{
					BitConverter.GetBytes(data.Length).CopyTo(this.disk.Buffer, e + 28);
					if (this.fAT12をLosAngelsとして開くToolStripMenuItem.Checked)
					{
						// With the LosAngels option, load and exec are written as four upper-case
						// hex characters at +12 and +17, with 0xA0 between them at +16.
						Encoding.ASCII.GetBytes(String.Format("{0:X4}", load)).CopyTo(this.disk.Buffer, e + 12);
						this.disk.Buffer[e + 16] = 0xa0;
						Encoding.ASCII.GetBytes(String.Format("{0:X4}", exec)).CopyTo(this.disk.Buffer, e + 17);
					}
				}
			}
			// The image is saved once per call, after every item in the list.
			this.save_diskimage(target_cluster);
		}

		/// <summary>
		/// ファイル名をエントリーの名前（LengthNameの名前と3バイトの拡張子）にする
		/// </summary>
		private byte[] make_entry_name(string file_name)
		{
			// The name part fills the first LengthName bytes and the extension, without its dot,
			// the next 3, for LengthNameExt bytes in all.
			byte[] name = new byte[this.disk.LengthNameExt];
			byte[] part = this.Hu_extend_dot_ck(this.Substring_byte(Path.GetFileNameWithoutExtension(file_name), this.disk.LengthName, 0));
			Buffer.BlockCopy(part, 0, name, 0, this.disk.LengthName);
			part = this.Substring_byte(Path.GetExtension(file_name).TrimStart('.'), 3, 0);
			Buffer.BlockCopy(part, 0, name, this.disk.LengthName, 3);
			return name;
		}

		/// <summary>
		/// エントリーの属性、名前、日付、開始クラスタを書き込む
		/// </summary>
		private void write_entry(int entry, byte attribute, byte[] name, int cluster, DateTime time)
		{
			byte[] buffer = this.disk.Buffer;
			Array.Clear(buffer, entry, 32);
			if ((this.diskInfo.DiskMedia & 4) != 0)
			{
				// 日付はBCD、月は上位4ビットで下位4ビットが曜日
				buffer[entry] = attribute;
				Buffer.BlockCopy(name, 0, buffer, entry + 1, 16);
				buffer[entry + 17] = 0x20;
				// BCD comes from printing the decimal value and parsing that text as hex, so
				// minute 45 gives "45" and then 0x45.
				buffer[entry + 24] = Convert.ToByte((time.Year % 100).ToString(), 16);
				// The month sits in the high nibble and DayOfWeek, with Sunday as 0, in the low
				// nibble.
				buffer[entry + 25] = (byte)((time.Month << 4) | (int)time.DayOfWeek);
				buffer[entry + 26] = Convert.ToByte(time.Day.ToString(), 16);
				buffer[entry + 27] = Convert.ToByte(time.Hour.ToString(), 16);
				buffer[entry + 28] = Convert.ToByte(time.Minute.ToString(), 16);
				// The start cluster uses the same 7-bit split that write_to_diskimage reads back
				// from +30 and +31.
				buffer[entry + 30] = (byte)(cluster & 0x7f);
				buffer[entry + 31] = (byte)(cluster >> 7);
			}
			else
			{
				Buffer.BlockCopy(name, 0, buffer, entry, 11);
				buffer[entry + 11] = attribute;
				// Time packs hour<<11, minute<<5 and the seconds halved, so 13:45:30 gives 26624 +
				// 1440 + 15 = 28079; the date packs years since 1980, month and day the same way.
				BitConverter.GetBytes((ushort)((time.Hour << 11) | (time.Minute << 5) | (time.Second >> 1))).CopyTo(buffer, entry + 22);
				BitConverter.GetBytes((ushort)(((time.Year - 1980) << 9) | (time.Month << 5) | time.Day)).CopyTo(buffer, entry + 24);
				BitConverter.GetBytes((ushort)cluster).CopyTo(buffer, entry + 26);
			}
		}

		/// <summary>
		/// HuBASICのFATに書き込む（下位7ビットはクラスタの位置、残りは+0x80の位置）
		/// </summary>
		private void Hu_FAT_write(int cluster, int low, int high)
		{
			// Clusters 0-127 map to FatBuffer 0-127 and larger ones to 0x100 upward, with the high
			// byte 0x80 past the low one; cluster 0x85 writes 0x105 and 0x185.
			int index = cluster & 0x7f;
			if (cluster > 0x7f)
			{
				index += 0x100;
			}
			this.disk.FatBuffer[index] = (byte)low;
			this.disk.FatBuffer[index + 0x80] = (byte)high;
		}

		/// <summary>
		/// entryにディレクトリを作り、new_clusterを空のディレクトリにしてTreeViewに加える
		/// </summary>
		private void make_directory(int parent_cluster, int entry, byte[] name, int new_cluster, DateTime time)
		{
			bool hu = (this.diskInfo.DiskMedia & 4) != 0;
			this.make_entry(new_cluster, 0xfff);
			// The directory attribute is 0x80 for Hu-BASIC and 0x10 for FAT12, the bits
			// write_to_diskimage tests when it overwrites.
			this.write_entry(entry, hu ? (byte)0x80 : (byte)0x10, name, new_cluster, time);
			if (!hu)
			{
				// FAT12のディレクトリには "." と ".." のエントリーを置く
				int index = this.cluster_to_index(new_cluster);
				// The name is 11 bytes padded with spaces; setting byte 1 turns "." into "..",
				// which the second slot points at the parent cluster.
				byte[] dot = Encoding.ASCII.GetBytes(".          ");
				this.write_entry(index, 0x10, dot, new_cluster, time);
				dot[1] = (byte)'.';
				this.write_entry(index + 32, 0x10, dot, parent_cluster, time);
			}
			TreeNode parent = this.treeView1.SelectedNode;
			// When the target is not the selected node, it is sought among that node's children,
			// as after a drop on a <DIR> item; if it is not found, the tree stays unchanged.
			if ((int)parent.Tag != parent_cluster)
			{
				parent = null;
				foreach (TreeNode child in this.treeView1.SelectedNode.Nodes)
				{
					if ((int)child.Tag == parent_cluster)
					{
						parent = child;
					}
				}
			}
			if (parent != null)
			{
				// For Hu-BASIC the name starts one byte after the attribute.
				TreeNode node = new TreeNode(this.process_hu_name(hu ? entry + 1 : entry), 0, 1);
				node.Tag = new_cluster;
				// 上書きしたディレクトリのノードは置き換える
				foreach (TreeNode child in parent.Nodes)
				{
					if (child.Text == node.Text)
					{
						child.Remove();
						break;
					}
				}
				parent.Nodes.Add(node);
			}
		}

		/// <summary>
		/// FATをバッファに戻してディスクイメージファイルを書き直し、表示中のディレクトリなら一覧を更新する
		/// </summary>
		private void save_diskimage(int target_cluster)
		{
			// The FAT must be flushed into disk.Buffer first because the file is rewritten from
			// that buffer alone, and FileMode.Create truncates the old content.
			this.FatWriteToDiskImage();
			FileStream fileStream = new FileStream(this.diskInfo.Name, FileMode.Create);
			BinaryWriter binaryWriter = new BinaryWriter(fileStream);
			try
			{
				binaryWriter.Write(this.disk.Buffer);
			}
			finally
			{
				binaryWriter.Close();
				fileStream.Close();
			}
			// The list is redrawn only when the written directory is the one shown.
			if (target_cluster == this.disk.CurrentCluster)
			{
				this.treeView1_AfterSelect(this, new TreeViewEventArgs(this.treeView1.SelectedNode));
			}
		}

		private void 新規Directoryの作成ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.diskInfo.ProtectedFlag)
			{
				MessageBox.Show("このディスクイメージはライトプロテクトされています", "新規Directoryの作成", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (this.diskInfo.ViewOnlyFlag)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "新規Directoryの作成", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// search_Entryは {空きエントリー, NewDirの番号, 空きクラスタ} を返す
			int[] entry = this.search_Entry(this.disk.CurrentCluster, 1);
			if (entry[0] == -1)
			{
				return;
			}
			// entry[1] becomes two lower-case hex digits, so 10 gives "NewDir0a".
			byte[] name = this.make_entry_name(String.Format("NewDir{0:x2}", entry[1]));
			this.make_directory(this.disk.CurrentCluster, entry[0], name, entry[2], DateTime.Now);
			this.save_diskimage(this.disk.CurrentCluster);
		}

		private void listView1_DragOver(object sender, DragEventArgs e)
		{
			// ドラッグ中はSelectedIndexChangedを外して、ポインタの下の<DIR>を選択する
			this.listView1.SelectedIndexChanged -= this.listView1_SelectedIndexChanged;
			if (!e.Data.GetDataPresent(DataFormats.FileDrop) || this.diskInfo.ViewOnlyFlag)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			e.Effect = DragDropEffects.Copy;
			Point point = this.listView1.PointToClient(new Point(e.X, e.Y));
			ListViewItem item = this.listView1.GetItemAt(point.X, point.Y);
			// Only an item whose third column reads "<DIR>" becomes the target; anywhere else
			// gives -1, which means the shown directory.
			int index = (item != null && item.SubItems[2].Text == "<DIR>") ? item.Index : -1;
			// The selection changes only when the pointer reaches a different item, and the old
			// highlight is cleared first.
			if (index != this.listViewSelectedIndex)
			{
				if (this.listViewSelectedIndex >= 0)
				{
					this.listView1.Items[this.listViewSelectedIndex].Selected = false;
				}
				if (index >= 0)
				{
					item.Selected = true;
				}
				this.listViewSelectedIndex = index;
			}
		}

		private void listView1_DragDrop(object sender, DragEventArgs e)
		{
			string[] drops = (string[])e.Data.GetData(DataFormats.FileDrop, false);
			// <DIR>の上ならそのディレクトリ、それ以外は表示中のディレクトリに書き込む
			int targetCluster = this.disk.CurrentCluster;
			// listViewSelectedIndex was set by listView1_DragOver.
			if (this.listViewSelectedIndex >= 0)
			{
				targetCluster = this.GetClusterFromListView(this.listViewSelectedIndex);
			}
			// This reattaches the handler that was detached during the drag.
			this.listView1.SelectedIndexChanged += this.listView1_SelectedIndexChanged;
			this.Activate();
			// With no image open, the first dropped path is opened as the image rather than
			// written into one.
			if (!this.diskInfo.OpenedFlag)
			{
				this.open_diskimage(drops[0]);
			}
			else if (this.isRightButton)
			{
				// The dropped paths and the target cluster are stored on the menu and on disk for
				// the menu's handler.
				this.keepNode = this.treeView1.SelectedNode;
				this.contextMenuStrip2.Show(e.X, e.Y);
				this.contextMenuStrip2.Tag = drops;
				this.disk.TargetCluster = targetCluster;
			}
			else
			{
				StringCollection targetFiles = new StringCollection();
				targetFiles.AddRange(drops);
				this.write_to_diskimage(targetFiles, targetCluster);
			}
			this.isSelfListView = false;
		}
	}
}
