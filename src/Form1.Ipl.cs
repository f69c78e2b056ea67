/*
 * Adds handlers that make a selected directory entry the disk image's IPL boot program or undo
 * that, and keeps paste controls in step with the clipboard. Both IPL handlers stop on view-only
 * or write-protected images, work on the 32-byte entry at track 0, sector 1 located by
 * GetIndexFromTrackAndSector, edit disk.Buffer in memory, and then rewrite the whole image file
 * from that buffer.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace test_HuExploer4
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Needs a selected list item whose Tag holds, as an int, the byte offset of its 32-byte
		/// directory entry in disk.Buffer.
		/// </summary>
		private void iPL起動プログラムに指定ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			int startSector;
			byte[] buffer;
			byte[] array;
			char[] trimChars;
			bool viewOnlyFlag = this.diskInfo.ViewOnlyFlag;
			if (viewOnlyFlag)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "IPL起動プログラムに指定", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				bool protectedFlag = this.diskInfo.ProtectedFlag;
				if (protectedFlag)
				{
					MessageBox.Show("このディスクイメージはライトプロテクトされています", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					int bootEntry = this.GetIndexFromTrackAndSector(0, 1);
					trimChars = new char[1];
					trimChars[0] = '\0';
					string message = string.Concat("'", listView1.SelectedItems[0].Text.TrimEnd(trimChars), "をIPL起動プログラムにしますか？");
					bool flag = MessageBox.Show(message, "IPL起動プログラムに指定", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.No;
					if (flag)
					{
						int entryOffset = (int) this.listView1.SelectedItems[0].Tag;
						array = this.disk.Buffer;
						// Source and destination are the same array, so the selected entry is
						// copied over the boot entry before its fields are adjusted.
						Buffer.BlockCopy(array, entryOffset, array, bootEntry, 32);
						this.disk.Buffer[bootEntry] = 1;
						bootEntry += 14;
						this.disk.Buffer[bootEntry] = 83;
						bootEntry++;
						this.disk.Buffer[bootEntry] = 121;
						bootEntry++;
						this.disk.Buffer[bootEntry] = 115;
						bootEntry += 15;
						buffer = this.disk.Buffer;
						// Reads bytes 30-31 of the entry as a little-endian 16-bit value and
						// multiplies it by 16, then stores the low byte at offset 30, the middle
						// byte at 31 and the high byte at 29; for example 0x1234 becomes 0x12340,
						// giving 0x40, 0x23 and 0x01.
						startSector = buffer[bootEntry] * 256;
						bootEntry--;
						startSector = (buffer[bootEntry] + startSector) * 16;
						buffer[bootEntry] = (byte) startSector;
						bootEntry++;
						startSector /= 256;
						this.disk.Buffer[bootEntry] = (byte) startSector;
						this.disk.Buffer[bootEntry - 2] = (byte) (startSector / 256);
						// FileMode.Create truncates the existing image, so the file ends up
						// holding exactly the in-memory buffer.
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
					}
				}
			}
		}

		private void iPL起動プログラムの解除ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool viewOnlyFlag = this.diskInfo.ViewOnlyFlag;
			if (viewOnlyFlag)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "IPL起動プログラムに指定", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				bool protectedFlag = this.diskInfo.ProtectedFlag;
				if (protectedFlag)
				{
					MessageBox.Show("このディスクイメージはライトプロテクトされています", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					int bootEntry = this.GetIndexFromTrackAndSector(0, 1);
					DialogResult dialogResult = MessageBox.Show("IPL起動プログラムを解除しますか？", "IPL起動の解除", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
					bool flag = dialogResult != DialogResult.No;
					if (flag)
					{
						this.iPL起動プログラムの解除ToolStripMenuItem.Enabled = false;
						// Only the first byte of the boot entry is overwritten; the rest of the
						// entry is left unchanged.
						this.disk.Buffer[bootEntry] = 229;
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
					}
				}
			}
		}

		private void checkClipBoard()
		{
			// Paste is enabled in both menus and on the toolbar only while the clipboard holds a
			// file drop list.
			bool dataPresent = Clipboard.ContainsFileDropList();
			if (dataPresent)
			{
				this.貼り付けPToolStripMenuItem1.Enabled = true;
				this.貼り付けPToolStripMenuItem.Enabled = true;
				this.貼り付けtoolStripButton.Enabled = true;
			}
			else
			{
				this.貼り付けPToolStripMenuItem1.Enabled = false;
				this.貼り付けPToolStripMenuItem.Enabled = false;
				this.貼り付けtoolStripButton.Enabled = false;
			}
		}
	}
}
