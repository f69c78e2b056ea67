/*
 * Copies selected list entries out of the in-memory disk image to host files, and reads, frees and
 * rewrites the image's FAT. extract_filenames follows each file's cluster chain through
 * GetFatDosValueFromCluster or GetFatHuValueFromCluster, and both the clipboard copy and the list
 * drag pass its path list onward. Two FAT layouts are handled, chosen by mask 8 or mask 4 of
 * diskInfo.DiskMedia: a packed 12-bit table, and a split table whose low and high bytes sit 128
 * bytes apart. Changes go to disk.FatBuffer first and reach disk.Buffer only when
 * FatWriteToDiskImage copies them back. isSelfListView and the re-attached SelectedIndexChanged
 * handler carry drag state between the drag event handlers.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace test_HuExploer4
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Writes each selected list item under folder_path, which must end in a separator, and
		/// returns the paths written. Name, size, type, date and addresses are read back from the
		/// list's subitem text, not from the directory entry. An item with a bad size is skipped,
		/// and Cancel in the overwrite dialog returns only the paths gathered so far.
		/// </summary>
		private StringCollection extract_filenames(string folder_path, bool ignoreFlag)
		{
			int fileSize = 0;
			bool flag = true;
			StringCollection stringCollection = new StringCollection();
			StringCollection result;
			foreach (object obj in this.listView1.SelectedIndices)
			{
				int itemIndex = (int)obj;
				DateTime timeStamp;
				try
				{
					// Dates not in yyyy/M/d H:m:s form fall back to the current time; the warning
					// stays hidden while isSelfListView is set by a drag from this list.
					timeStamp = DateTime.ParseExact(this.listView1.Items[itemIndex].SubItems[3].Text, "yyyy/M/d H:m:s", null);
				}
				catch (Exception)
				{
					if (!this.isSelfListView)
					{
						MessageBox.Show("日付情報が不正です\n現在日時を適用します", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					timeStamp = DateTime.Now;
				}
				string entryType = this.listView1.Items[itemIndex].SubItems[2].Text;
				int startCluster = this.GetClusterFromListView(itemIndex);
				if (entryType != "<DIR>")
				{
					// The size column is decimal with thousands separators, or hexadecimal when
					// the hex-address item is checked, so "1,024" and "400" both give 1024.
					if (!this.アドレスの16進数表示ToolStripMenuItem.Checked)
					{
						fileSize = int.Parse(this.listView1.Items[itemIndex].SubItems[1].Text, NumberStyles.AllowThousands);
					}
					else
					{
						fileSize = int.Parse(this.listView1.Items[itemIndex].SubItems[1].Text, NumberStyles.HexNumber);
					}
					// A size above MaxCluster * ClusterSize cannot fit on the disk, so the item is
					// skipped and left out of the result.
					if (fileSize < 0 || fileSize > this.diskInfo.MaxCluster * this.diskInfo.ClusterSize)
					{
						if (!this.isSelfListView)
						{
							MessageBox.Show("ファイルサイズが不正です", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
						continue;
					}
				}
				// With the address-header option on, Bin files get an 18-byte text header, and so
				// does every file on mask-8 media when the Los-Angels option is also on; the
				// output is then 18 bytes longer than the stored data.
				if (this.binにアドレスヘッダをToolStripMenuItem.Checked == flag)
				{
					int losAngelsFlag;
					if ((this.diskInfo.DiskMedia & 8) != 0 && this.fAT12をLosAngelsとして開くToolStripMenuItem.Checked == flag)
					{
						losAngelsFlag = 1;
					}
					else
					{
						losAngelsFlag = 0;
					}
					if ((entryType == "Bin" | losAngelsFlag != 0) != false)
					{
						fileSize += 18;
					}
				}
				// The name is handled as code page 932 bytes. Trailing zero bytes are trimmed,
				// keeping at least one byte, and control bytes plus a fixed set of other byte
				// values are each replaced with byte 36 before the name is joined to folder_path.
				byte[] nameBytes = Encoding.GetEncoding(932).GetBytes(this.listView1.Items[itemIndex].Text);
				int nameLength = nameBytes.Length - 1;
				while (nameLength > 0 && nameBytes[nameLength] == 0)
				{
					nameLength--;
				}
				nameLength++;
				Array.Resize<byte>(ref nameBytes, nameLength);
				int i = 0;
				while (i < nameBytes.Length)
				{
					if (nameBytes[i] < 32)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 92)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 47)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 58)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 44)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 59)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 42)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 63)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 34)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 60)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 62)
					{
						nameBytes[i] = 36;
					}
					if (nameBytes[i] == 124)
					{
						nameBytes[i] = 36;
					}
					i++;
				}
				string filePath = folder_path + Encoding.GetEncoding(932).GetString(nameBytes);
				// Directories are only created and given the timestamp; their contents are not
				// extracted here.
				if (entryType == "<DIR>")
				{
					Directory.CreateDirectory(filePath);
					Directory.SetLastWriteTime(filePath, timeStamp);
					Directory.SetLastAccessTime(filePath, timeStamp);
				}
				else
				{
					// The overwrite dialog appears only while ignoreFlag is true, and work_copy
					// and listView1_ItemDrag pass false. Yes writes, No skips the item, Cancel
					// returns the paths so far, and Ignore clears ignoreFlag so later clashes in
					// this call are overwritten without asking.
					if (ignoreFlag == flag && File.Exists(filePath))
					{
						YesNo_w yesNo_w = new YesNo_w();
						// With several items all four buttons show; with one item the second and
						// fourth are hidden and the other two move right.
						if (this.listView1.SelectedItems.Count > 1)
						{
							yesNo_w.button1.Location = new Point(86, 174);
							yesNo_w.button2.Location = new Point(185, 174);
							yesNo_w.button3.Location = new Point(284, 174);
							yesNo_w.button4.Location = new Point(383, 174);
						}
						else
						{
							yesNo_w.button2.Hide();
							yesNo_w.button4.Hide();
							yesNo_w.button1.Location = new Point(284, 174);
							yesNo_w.button3.Location = new Point(383, 174);
						}
						FileInfo fileInfo = new FileInfo(filePath);
						yesNo_w.label1.Text = "宛先には既に '" + Path.GetFileName(filePath) + "' ファイルが存在しています";
						yesNo_w.label2.Text = "現在のファイル";
						Icon icon = Icon.ExtractAssociatedIcon(filePath);
						yesNo_w.pictureBox2.Image = icon.ToBitmap();
						DateTime lastWriteTime = fileInfo.LastWriteTime;
						yesNo_w.label4.Text = fileInfo.Length + " バイト\n更新日時: " + lastWriteTime;
						int imageIndex = this.listView1.Items[itemIndex].ImageIndex;
						yesNo_w.pictureBox3.Image = this.imageList3.Images[imageIndex];
						yesNo_w.label3.Text = "に次の新しいファイルを上書きしますか\t?";
						yesNo_w.label5.Text = fileSize + " バイト\n更新日時: " + timeStamp.ToString();
						yesNo_w.StartPosition = FormStartPosition.CenterParent;
						yesNo_w.ShowDialog();
						if (yesNo_w.DialogResult != DialogResult.Yes)
						{
							if (yesNo_w.DialogResult == DialogResult.No)
							{
								continue;
							}
							if (yesNo_w.DialogResult == DialogResult.Cancel)
							{
								result = stringCollection;
								return result;
							}
							if (yesNo_w.DialogResult == DialogResult.Ignore)
							{
								ignoreFlag = false;
							}
						}
					}
					// FileMode.Create replaces any existing file. data is filled completely before
					// a single Write, so a zero-size entry gives an empty file.
					FileStream fileStream = new FileStream(filePath, FileMode.Create);
					BinaryWriter binaryWriter = new BinaryWriter(fileStream);
					byte[] data = new byte[fileSize];
					int writeOffset = 0;
					int remaining = fileSize;
					ushort currentCluster = (ushort)startCluster;
					ushort chainCluster = currentCluster;
					// The same condition as the size step is tested again, so remaining excludes
					// the 18 header bytes and sector data lands from offset 18.
					if (this.binにアドレスヘッダをToolStripMenuItem.Checked == flag)
					{
						int losAngelsFlag2;
						if ((this.diskInfo.DiskMedia & 8) != 0 && this.fAT12をLosAngelsとして開くToolStripMenuItem.Checked == flag)
						{
							losAngelsFlag2 = 1;
						}
						else
						{
							losAngelsFlag2 = 0;
						}
						if ((entryType == "Bin" | losAngelsFlag2 != 0) != false)
						{
							remaining = fileSize - 18;
							// Header layout: 8 fixed bytes, the load address as 4 hex characters
							// at 8, a space at 12, the exec address at 13 to 16, and byte 10 at
							// 17.
							byte[] header = new byte[8];
							header[0] = 95;
							header[1] = 83;
							header[2] = 79;
							header[3] = 83;
							header[4] = 32;
							header[5] = 48;
							header[6] = 49;
							header[7] = 32;
							Buffer.BlockCopy(header, 0, data, 0, 8);
							// In decimal mode the column is parsed with thousands separators and
							// re-formatted as 4 upper-case hex digits, so "49,152" becomes "C000".
							// In hex mode the first 4 bytes of the column text are copied as they
							// are.
							if (!this.アドレスの16進数表示ToolStripMenuItem.Checked)
							{
								Buffer.BlockCopy(Encoding.GetEncoding(932).GetBytes(string.Format("{0:X4}", ushort.Parse(this.listView1.Items[itemIndex].SubItems[5].Text, NumberStyles.AllowThousands))), 0, data, 8, 4);
								data[12] = 32;
								byte[] bytes = Encoding.GetEncoding(932).GetBytes(string.Format("{0:X4}", ushort.Parse(this.listView1.Items[itemIndex].SubItems[6].Text, NumberStyles.AllowThousands)));
								Buffer.BlockCopy(bytes, 0, data, 13, 4);
							}
							else
							{
								Buffer.BlockCopy(Encoding.GetEncoding(932).GetBytes(this.listView1.Items[itemIndex].SubItems[5].Text), 0, data, 8, 4);
								data[12] = 32;
								byte[] bytes2 = Encoding.GetEncoding(932).GetBytes(this.listView1.Items[itemIndex].SubItems[6].Text);
								Buffer.BlockCopy(bytes2, 0, data, 13, 4);
							}
							data[17] = 10;
							writeOffset = 18;
						}
					}
					// Sectors per track is read once, from the byte 12 before the starting
					// sector's data, with 16 for media 21 and 9 on track 0 of mask-8 media; tracks
					// reached later reuse this value.
					int[] trackSector = this.GetTrackAndSectorAndFromCluster((int)currentCluster);
					int bufferIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
					byte diskMedia = this.diskInfo.DiskMedia;
					int sectorsPerTrack;
					if (diskMedia != 21)
					{
						sectorsPerTrack = this.IsDiskRangeValid(bufferIndex - 12, 1) ? (int)this.disk.Buffer[bufferIndex - 12] : 0;
					}
					else
					{
						sectorsPerTrack = 16;
					}
					if ((diskMedia & 8) != 0 && trackSector[0] == 0)
					{
						sectorsPerTrack = 9;
					}
					bool lastSector = false;
					// Whole sectors are copied cluster by cluster until fewer than SectorSize
					// bytes remain, and the tail copy below finishes. With SectorSize 256 and
					// fileSize 600, two sectors give 512 bytes, remaining 88 ends the loop, and
					// the tail copies 88 bytes from the next sector.
					do
					{
						int sectorCount = 0;
						do
						{
							if (remaining < this.diskInfo.SectorSize)
							{
								lastSector = true;
								break;
							}
							bufferIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
							// A sector outside disk.Buffer ends the copy and zeroes remaining, so
							// the rest of data stays zero.
							if (!this.IsDiskRangeValid(bufferIndex, this.diskInfo.SectorSize))
							{
								remaining = 0;
								lastSector = true;
								break;
							}
							Buffer.BlockCopy(this.disk.Buffer, bufferIndex, data, writeOffset, this.diskInfo.SectorSize);
							int sectorSize = this.diskInfo.SectorSize;
							writeOffset += sectorSize;
							remaining -= sectorSize;
							trackSector[1]++;
							// Sector numbers start at 1 and roll over to sector 1 of the next
							// track.
							if (trackSector[1] > sectorsPerTrack)
							{
								trackSector[0]++;
								trackSector[1] = 1;
							}
							sectorCount++;
						}
						while (sectorCount < this.disk.NumberOfSectorsInCluster);
						if (lastSector)
						{
							break;
						}
						// The walk stops when the cluster just read from is at or past MaxCluster;
						// otherwise the next link comes from the FAT layout that matches
						// DiskMedia.
						if ((int)chainCluster >= this.diskInfo.MaxCluster)
						{
							remaining = 0;
							break;
						}
						if ((byte)(this.diskInfo.DiskMedia & 8) != 0)
						{
							currentCluster = (ushort)this.GetFatDosValueFromCluster((int)chainCluster);
							chainCluster = currentCluster;
						}
						else
						{
							currentCluster = (ushort)this.GetFatHuValueFromCluster((int)chainCluster);
							chainCluster = currentCluster;
						}
						trackSector = this.GetTrackAndSectorAndFromCluster((int)currentCluster);
					}
					while (remaining > this.diskInfo.SectorSize);
					// Any remainder, at most one sector, is copied from the current position, but
					// only if it lies inside disk.Buffer.
					if (remaining != 0)
					{
						bufferIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
						if (this.IsDiskRangeValid(bufferIndex, remaining))
						{
							Buffer.BlockCopy(this.disk.Buffer, bufferIndex, data, writeOffset, remaining);
						}
					}
					binaryWriter.Write(data);
					binaryWriter.Close();
					fileStream.Close();
					// The times are set after the streams are closed, when no further writes can
					// change them.
					File.SetLastWriteTime(filePath, timeStamp);
					File.SetLastAccessTime(filePath, timeStamp);
				}
				// Directory and file paths are both added, in selection order.
				stringCollection.Add(filePath);
			}
			result = stringCollection;
			return result;
		}

		/// <summary>
		/// True when count bytes starting at index lie inside disk.Buffer. The subtraction form
		/// keeps index + count from overflowing: index 10 with count int.MaxValue is rejected.
		/// </summary>
		private bool IsDiskRangeValid(int index, int count)
		{
			return index >= 0 && count >= 0 && index <= this.disk.Buffer.Length - count;
		}

		private void 編集EToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void 貼り付けPToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Host files named in the clipboard's file drop list go into the displayed directory;
			// the context-menu paste reuses this handler.
			StringCollection fileDropList = Clipboard.GetFileDropList();
			this.write_to_diskimage(fileDropList, this.disk.CurrentCluster);
		}

		private void 貼り付けPToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			this.貼り付けPToolStripMenuItem_Click(sender, e);
		}

		private void GotoPaste()
		{
		}

		private void コピーToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.work_copy();
		}

		/// <summary>
		/// Extracts the selection into tempFolderPath and puts the resulting host paths on the
		/// clipboard as a file drop list. The clipboard therefore refers to copies on the host, not
		/// to the image. The copy is refused for view-only images.
		/// </summary>
		private void work_copy()
		{
			bool flag = true;
			if (this.diskInfo.ViewOnlyFlag == flag)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			string folderPath = this.tempFolderPath;
			folderPath += "\\";
			Clipboard.SetFileDropList(this.extract_filenames(folderPath, false));
		}

		/// <summary>
		/// Returns exactly length bytes of the code page 932 form of source_str, starting at
		/// start_i and padded with spaces. When the source fits, sourceLength - start_i bytes are
		/// copied; otherwise length bytes. Example: "AB" with length 4 gives A, B, space, space.
		/// </summary>
		private byte[] Substring_byte(string source_str, int length, int start_i)
		{
			byte[] sourceBytes = Encoding.GetEncoding(932).GetBytes(source_str);
			byte[] result = new byte[length];
			int sourceLength = sourceBytes.Length;
			int count;
			if (sourceLength == 0)
			{
				result[0] = 32;
				result[1] = 32;
				result[2] = 32;
			}
			else
			{
				if (sourceLength <= length)
				{
					count = sourceLength - start_i;
				}
				else
				{
					count = length;
				}
				Buffer.BlockCopy(sourceBytes, start_i, result, 0, count);
			}
			// Zero bytes become spaces at every index except 0.
			int lastIndex = length - 1;
			count = lastIndex;
			if (count > 0)
			{
				do
				{
					if (result[count] == 0)
					{
						result[count] = 32;
					}
					count--;
				}
				while (count > 0);
			}
			// A Shift-JIS lead byte (129 to 159 or 224 to 239) in the last place would be cut off
			// from its trail byte, so it is replaced with a space.
			byte lastByte = result[lastIndex];
			int code = (int)lastByte;
			int isLeadByte = (((code > 128) ? 1 : 0) & ((code < 160) ? 1 : 0)) | (((code > 223) ? 1 : 0) & ((code < 240) ? 1 : 0));
			if (isLeadByte != 0)
			{
				result[lastIndex] = 32;
			}
			return result;
		}

		/// <summary>
		/// Replaces every '.' byte with '_' in the array passed in, showing one message per
		/// replacement, and returns that same array.
		/// </summary>
		private byte[] Hu_extend_dot_ck(byte[] src_bytearray)
		{
			int i = 0;
			if (0 < src_bytearray.Length)
			{
				do
				{
					if (src_bytearray[i] == 46)
					{
						src_bytearray[i] = 95;
						MessageBox.Show("二重拡張子のドットをアンダーバーに変換しました", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					i++;
				}
				while (i < src_bytearray.Length);
			}
			return src_bytearray;
		}

		/// <summary>
		/// Stores new_cluster as the 12-bit FAT12 entry for src_cluster, in disk.FatBuffer only.
		/// Entries share bytes at offset src_cluster * 1.5 rounded down, so cluster 3 uses offset
		/// 4.
		/// </summary>
		private void FAT_over_write(int src_cluster, int new_cluster)
		{
			int offset = (src_cluster >> 1) + src_cluster;
			byte[] fatBuffer;
			// Odd clusters take the high nibble of offset and all of offset + 1. The low nibble,
			// which belongs to the even cluster before, is kept; clearing the high nibble first
			// makes the XOR act as an OR.
			if ((src_cluster & 1) != 0)
			{
				fatBuffer = this.disk.FatBuffer;
				fatBuffer[offset] &= 15;
				fatBuffer[offset] ^= (byte)(new_cluster << 4);
				this.disk.FatBuffer[offset + 1] = (byte)(new_cluster >> 4);
				return;
			}
			// Even clusters take all of offset and the low nibble of offset + 1, keeping that
			// byte's high nibble for the next odd cluster.
			this.disk.FatBuffer[offset] = (byte)new_cluster;
			fatBuffer = this.disk.FatBuffer;
			int nextOffset = offset + 1;
			fatBuffer[nextOffset] &= 240;
			fatBuffer[nextOffset] |= (byte)(new_cluster >> 8);
		}

		/// <summary>
		/// Searches the directory at targetCluster for an entry whose first LengthNameExt bytes
		/// equal check_name. It returns that entry's index into disk.Buffer, or 0 when none
		/// matches. On mask-8 media it follows the directory's chain by calling itself for the next
		/// cluster.
		/// </summary>
		private int delete_search_entry(int targetCluster, byte[] check_name)
		{
			bool found = false;
			bool flag = false;
			Disk disk = this.disk;
			ushort clusterNumber = (ushort)targetCluster;
			int[] trackSector = this.GetTrackAndSectorAndFromCluster(targetCluster);
			int entryIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
			byte diskMedia = this.diskInfo.DiskMedia;
			int sectorsPerTrack;
			if (diskMedia != 21)
			{
				sectorsPerTrack = (int)this.disk.Buffer[entryIndex - 12];
			}
			else
			{
				sectorsPerTrack = 16;
			}
			if (diskMedia == 26 && trackSector[0] == 0)
			{
				sectorsPerTrack = 9;
			}
			int numberOfSectorsInCluster;
			// On mask-4 media the name starts one byte into each 32-byte entry, and the byte
			// before the name shows whether the entry is in use.
			if ((byte)(diskMedia & 4) != 0)
			{
				entryIndex++;
				numberOfSectorsInCluster = this.disk.NumberOfSectorsInCluster;
			}
			else
			{
				// Cluster 0 is the root, which spans NumberOfRootEntrySpreadSector sectors; other
				// directories span one cluster.
				if (clusterNumber != 0)
				{
					disk = this.disk;
					numberOfSectorsInCluster = disk.NumberOfSectorsInCluster;
				}
				else
				{
					disk = this.disk;
					numberOfSectorsInCluster = disk.NumberOfRootEntrySpreadSector;
				}
				// check_name is upper-cased in place, so the caller's array changes. Lowercase
				// ASCII letters lose 32, and the byte after a Shift-JIS lead byte is left alone.
				int i = 0;
				int lengthNameExt = disk.LengthNameExt;
				if (0 < lengthNameExt)
				{
					do
					{
						byte ch = check_name[i];
						if (!flag)
						{
							if ((ch >= 129 && ch <= 159) || (byte)(ch + 32) <= 15)
							{
								flag = true;
							}
							else if ((byte)(ch + 159) <= 25)
							{
								ch -= 32;
							}
						}
						else
						{
							flag = false;
						}
						check_name[i] = ch;
						i++;
					}
					while (i < this.disk.LengthNameExt);
				}
			}
			byte[] entryName = new byte[this.disk.LengthNameExt];
			int sectorCount = 0;
			if (0 < numberOfSectorsInCluster)
			{
				do
				{
					int entryCount = 0;
					disk = this.disk;
					if (0 < disk.NumberOfEntryInSector)
					{
						do
						{
							byte[] buffer = disk.Buffer;
							bool compare;
							if ((byte)(this.diskInfo.DiskMedia & 4) != 0)
							{
								compare = buffer[entryIndex - 1] != 0;
							}
							else
							{
								// Entries whose first byte is 229 are skipped; both skipped and
								// mismatched entries advance 32 bytes.
								compare = buffer[entryIndex] != 229;
							}
							if (!compare)
							{
								entryIndex += 32;
							}
							else
							{
								Buffer.BlockCopy(buffer, entryIndex, entryName, 0, disk.LengthNameExt);
								// On mask-8 media a stored first byte of 5 is compared as 229, and
								// the stored name is upper-cased the same way as check_name, so
								// ASCII letter case does not affect the match.
								if ((byte)(this.diskInfo.DiskMedia & 8) != 0 && entryName[0] == 5)
								{
									entryName[0] = 229;
								}
								flag = false;
								if ((byte)(this.diskInfo.DiskMedia & 8) != 0)
								{
									int j = 0;
									if (0 < this.disk.LengthNameExt)
									{
										do
										{
											byte ch2 = entryName[j];
											if (!flag)
											{
												if ((ch2 >= 129 && ch2 <= 159) || (byte)(ch2 + 32) <= 15)
												{
													flag = true;
												}
												else if ((byte)(ch2 + 159) <= 25)
												{
													ch2 -= 32;
												}
											}
											else
											{
												flag = false;
											}
											entryName[j] = ch2;
											j++;
										}
										while (j < this.disk.LengthNameExt);
									}
								}
								int matched = 0;
								disk = this.disk;
								int lengthNameExt2 = disk.LengthNameExt;
								while (matched < lengthNameExt2 && entryName[matched] == check_name[matched])
								{
									matched++;
								}
								if (matched >= lengthNameExt2)
								{
									return entryIndex;
								}
								found = false;
								entryIndex += 32;
							}
							entryCount++;
						}
						while (entryCount < disk.NumberOfEntryInSector);
					}
					// After each sector, the index is recomputed from the next track and sector
					// rather than assumed to follow on.
					trackSector[1]++;
					if (trackSector[1] > sectorsPerTrack)
					{
						trackSector[1] = 1;
						trackSector[0]++;
					}
					entryIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
					if ((byte)(this.diskInfo.DiskMedia & 4) != 0)
					{
						entryIndex++;
					}
					sectorCount++;
				}
				while (sectorCount < numberOfSectorsInCluster);
			}
			ushort nextCluster;
			// Only non-root directories on mask-8 media continue along the chain; everything else
			// counts as a single span ended by 4095.
			if (targetCluster != 0 && (byte)(this.diskInfo.DiskMedia & 8) != 0)
			{
				nextCluster = (ushort)this.GetFatDosValueFromCluster((int)clusterNumber);
			}
			else
			{
				nextCluster = 4095;
			}
			if ((int)nextCluster != 4095)
			{
				entryIndex = this.delete_search_entry((int)nextCluster, check_name);
				found = entryIndex != 0;
			}
			if (!found)
			{
				entryIndex = 0;
			}
			return entryIndex;
		}

		/// <summary>
		/// Clears everything under the directory at x1_cluster. Each entry's first byte is
		/// overwritten with disk.MarkEntryEnd, subdirectories are cleared first by recursion, and
		/// each entry's chain is freed by delete_FAT, which writes the FAT back on every call.
		/// </summary>
		private void delete_search_sub_directory(int x1_cluster)
		{
			ushort nextCluster = 0;
			for (;;)
			{
				int[] trackSector = this.GetTrackAndSectorAndFromCluster(x1_cluster);
				int entryIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
				byte diskMedia = this.diskInfo.DiskMedia;
				int sectorsPerTrack;
				if (diskMedia != 21)
				{
					sectorsPerTrack = (int)this.disk.Buffer[entryIndex - 12];
				}
				else
				{
					sectorsPerTrack = 16;
				}
				if ((byte)(diskMedia & 8) != 0 && trackSector[0] == 0)
				{
					sectorsPerTrack = 9;
				}
				int sectorsToScan;
				// Mask-4 directories are scanned for 16 sectors; others are scanned for 2 sectors
				// per cluster.
				if ((byte)(diskMedia & 4) != 0)
				{
					sectorsToScan = 16;
				}
				else
				{
					sectorsToScan = 2;
				}
				int sectorCount = 0;
				if (0 < sectorsToScan)
				{
					do
					{
						int entryCount = 0;
						Disk disk = this.disk;
						if (0 < disk.NumberOfEntryInSector)
						{
							do
							{
								byte[] buffer = disk.Buffer;
								// The original first byte is saved in mark before the end marker
								// is written, and every decision below uses the saved byte.
								byte mark = buffer[entryIndex];
								buffer[entryIndex] = disk.MarkEntryEnd;
								int entryCluster = 0;
								bool skip = false;
								if ((byte)(this.diskInfo.DiskMedia & 4) != 0)
								{
									buffer = this.disk.Buffer;
									// Mask-4 entries hold their start cluster in bytes 30 and 31
									// as high * 128 + low. A first byte of 255 ends the whole
									// scan, and a set high bit marks a subdirectory.
									entryCluster = (int)buffer[entryIndex + 31] * 128 + (int)buffer[entryIndex + 30];
									if (mark == 255)
									{
										return;
									}
									if ((byte)(mark & 128) != 0)
									{
										this.delete_search_sub_directory(entryCluster);
									}
								}
								else
								{
									// First bytes 0, 46 and 229 free nothing. For other entries,
									// attribute byte 11 equal to 16 marks a subdirectory, and the
									// start cluster is the little-endian word at 26.
									switch (mark)
									{
									case 0:
									case 46:
									case 229:
										skip = true;
										break;
									default:
										buffer = this.disk.Buffer;
										mark = buffer[entryIndex + 11];
										entryCluster = (int)BitConverter.ToUInt16(buffer, entryIndex + 26);
										if (mark == 16 && this.disk.Buffer[entryIndex] != 46)
										{
											this.delete_search_sub_directory(entryCluster);
										}
										break;
									}
								}
								if (!skip)
								{
									this.delete_FAT(entryCluster);
								}
								entryIndex += 32;
								entryCount++;
								disk = this.disk;
							}
							while (entryCount < disk.NumberOfEntryInSector);
						}
						trackSector[1]++;
						if (trackSector[1] > sectorsPerTrack)
						{
							trackSector[0]++;
							trackSector[1] = 1;
						}
						entryIndex = this.GetIndexFromTrackAndSector(trackSector[0], trackSector[1]);
						sectorCount++;
					}
					while (sectorCount < sectorsToScan);
				}
				// Only mask-8 media read a next cluster from the 12-bit FAT; 4095 ends the loop.
				if ((byte)(this.diskInfo.DiskMedia & 8) != 0)
				{
					nextCluster = (ushort)BitConverter.ToInt16(this.disk.FatBuffer, (x1_cluster >> 1) + x1_cluster);
					if ((x1_cluster & 1) != 0)
					{
						nextCluster = (ushort)(nextCluster >> 4);
					}
					else
					{
						nextCluster = (ushort)(nextCluster & 4095);
					}
				}
				if ((int)nextCluster == 4095)
				{
					break;
				}
				x1_cluster = (int)nextCluster;
			}
		}

		/// <summary>
		/// Frees the chain that starts at cluster_n in disk.FatBuffer, then copies the table into
		/// the image once. The walk is capped at MaxCluster steps. Going past the cap marks the
		/// image view-only and skips the write, so the partly cleared FatBuffer is not copied.
		/// </summary>
		private void delete_FAT(int cluster_n)
		{
			int count = 0;
			bool loopDetected = false;
			byte[] fatBuffer;
			if ((byte)(this.diskInfo.DiskMedia & 4) != 0)
			{
				for (;;)
				{
					// In the split layout, cluster 130 gives offset 2 + 256 = 258, with the low
					// byte at 258 and the high byte at 386, matching GetFatHuValueFromCluster. A
					// high byte of 143 is read as 0 and left in place.
					int offset = (cluster_n & 127);
					if (cluster_n > 127)
					{
						offset += 256;
					}
					fatBuffer = this.disk.FatBuffer;
					int low = (int)fatBuffer[offset];
					int high = (int)fatBuffer[offset + 128];
					fatBuffer[offset] = 0;
					if (high != 143)
					{
						this.disk.FatBuffer[offset + 128] = 0;
					}
					else
					{
						high = 0;
					}
					cluster_n = high * 128 + low;
					count++;
					if (count > this.diskInfo.MaxCluster)
					{
						loopDetected = true;
						break;
					}
					// The walk stops after clearing an entry whose low byte was 0.
					if (low == 0)
					{
						break;
					}
				}
			}
			else
			{
				for (;;)
				{
					// The 16-bit read covers both nibbles, and the next link is taken from it
					// before the entry is zeroed; cluster 2 reads at offset 3 and takes value &
					// 4095.
					int offset = (cluster_n >> 1) + cluster_n;
					int value = (int)BitConverter.ToUInt16(this.disk.FatBuffer, offset);
					if ((cluster_n & 1) != 0)
					{
						fatBuffer = this.disk.FatBuffer;
						fatBuffer[offset] &= 15;
						this.disk.FatBuffer[offset + 1] = 0;
						cluster_n = value >> 4;
					}
					else
					{
						this.disk.FatBuffer[offset] = 0;
						offset++;
						fatBuffer = this.disk.FatBuffer;
						fatBuffer[offset] &= 240;
						cluster_n = (value & 4095);
					}
					count++;
					if (count > this.diskInfo.MaxCluster)
					{
						loopDetected = true;
						break;
					}
					// FAT12 marks the end of a chain with any of 0xFF8-0xFFF.
					if (cluster_n >= 4088)
					{
						break;
					}
				}
			}
			if (loopDetected)
			{
				MessageBox.Show("クラスタチェーンがループしています\nディスクイメージの閲覧のみ許可します。", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.diskInfo.ViewOnlyFlag = true;
				return;
			}
			this.FatWriteToDiskImage();
		}

		/// <summary>
		/// Copies disk.FatBuffer back into disk.Buffer sector by sector, starting where DiskMedia
		/// places the FAT: track 0 sector 2 for mask-8, track 0 sector 15 for 22, track 1 sector 3
		/// for 70, and otherwise track 0 sector 0.
		/// </summary>
		private void FatWriteToDiskImage()
		{
			int sector = 0;
			int track = 0;
			int fatOffset = 0;
			byte diskMedia = this.diskInfo.DiskMedia;
			if ((byte)(diskMedia & 8) != 0)
			{
				sector = 2;
				track = 0;
			}
			else if (diskMedia == 22)
			{
				sector = 15;
				track = 0;
			}
			else if (diskMedia == 70)
			{
				sector = 3;
				track = 1;
			}
			if (diskMedia != 21)
			{
				int count = 0;
				if (0 < this.disk.NumberOfFatUseSector)
				{
					do
					{
						int bufferIndex = this.GetIndexFromTrackAndSector(track, sector);
						// A sector that cannot be found (-1) ends the copy, leaving the later FAT
						// sectors unwritten.
						if (bufferIndex == -1)
						{
							return;
						}
						Disk disk = this.disk;
						Buffer.BlockCopy(disk.FatBuffer, fatOffset, disk.Buffer, bufferIndex, this.diskInfo.SectorSize);
						sector++;
						disk = this.disk;
						// Sectors per track comes from the byte 12 before the sector just written.
						if (sector > disk.Buffer[bufferIndex - 12])
						{
							sector = 1;
							track++;
						}
						fatOffset += this.diskInfo.SectorSize;
						count++;
					}
					while (count < this.disk.NumberOfFatUseSector);
				}
			}
			else
			{
				// Media 21 keeps the FAT as one 512-byte block at disk.FatIndex.
				Disk disk = this.disk;
				Buffer.BlockCopy(disk.FatBuffer, 0, disk.Buffer, disk.FatIndex, 512);
			}
		}

		/// <summary>
		/// True when the free FAT entries (value 0) among clusters 0 to MaxCluster - 1 are at least
		/// filesize rounded up to whole clusters. For example, 5000 bytes with 4096-byte clusters
		/// needs 2, and size 0 needs none, so it always passes.
		/// </summary>
		private bool diskspace_check(int filesize, bool root_flag)
		{
			DiskInfo diskInfo = this.diskInfo;
			int clusterSize = diskInfo.ClusterSize;
			int neededClusters = filesize / clusterSize;
			if (filesize % clusterSize != 0)
			{
				neededClusters++;
			}
			int freeClusters = 0;
			if ((byte)(diskInfo.DiskMedia & 8) != 0)
			{
				int cluster = 0;
				if (0 < diskInfo.MaxCluster)
				{
					do
					{
						if (this.GetFatDosValueFromCluster(cluster) == 0)
						{
							freeClusters++;
						}
						cluster++;
					}
					while (cluster < this.diskInfo.MaxCluster);
				}
			}
			else
			{
				int cluster2 = 0;
				if (0 < diskInfo.MaxCluster)
				{
					do
					{
						if (this.GetFatHuValueFromCluster(cluster2) == 0)
						{
							freeClusters++;
						}
						cluster2++;
					}
					while (cluster2 < this.diskInfo.MaxCluster);
				}
			}
			int enough;
			if (neededClusters > freeClusters)
			{
				enough = 0;
			}
			else
			{
				enough = 1;
			}
			return enough != 0;
		}

		/// <summary>
		/// Returns the first cluster whose FAT entry is 0. When none is free it returns MaxCluster,
		/// or 0 when MaxCluster is not positive, so callers must treat MaxCluster as full.
		/// </summary>
		private int get_fatempty_top()
		{
			DiskInfo diskInfo = this.diskInfo;
			int cluster;
			if ((byte)(diskInfo.DiskMedia & 8) != 0)
			{
				cluster = 0;
				if (0 < diskInfo.MaxCluster)
				{
					do
					{
						if ((ushort)this.GetFatDosValueFromCluster(cluster) == 0)
						{
							break;
						}
						cluster++;
					}
					while (cluster < this.diskInfo.MaxCluster);
				}
			}
			else
			{
				cluster = 0;
				if (0 < diskInfo.MaxCluster)
				{
					while (this.GetFatHuValueFromCluster(cluster) != 0)
					{
						cluster++;
						if (cluster >= this.diskInfo.MaxCluster)
						{
							break;
						}
					}
				}
			}
			return cluster;
		}

		/// <summary>
		/// Reads a FAT12 entry from the little-endian word at cluster_n * 1.5. Even clusters use
		/// its low 12 bits and odd clusters its high 12 bits; cluster 3 reads bytes 4 and 5 and
		/// shifts right by 4.
		/// </summary>
		private int GetFatDosValueFromCluster(int cluster_n)
		{
			int value = (int)(ushort)BitConverter.ToInt16(this.disk.FatBuffer, (cluster_n >> 1) + cluster_n);
			if ((cluster_n & 1) != 0)
			{
				value >>= 4;
			}
			else
			{
				value &= 4095;
			}
			return value;
		}

		/// <summary>
		/// Split layout: the low byte is at cluster_n and the high byte 128 bytes later, with
		/// clusters above 127 moved up by 128, so 200 reads bytes 328 and 456. Returns high * 128 +
		/// low, reading 143 as 0.
		/// </summary>
		private int GetFatHuValueFromCluster(int cluster_n)
		{
			if (cluster_n > 127)
			{
				cluster_n += 128;
			}
			byte[] fatBuffer = this.disk.FatBuffer;
			int low = Buffer.GetByte(fatBuffer, cluster_n);
			int high = Buffer.GetByte(fatBuffer, cluster_n + 128);
			if (high == 143)
			{
				high = 0;
			}
			return high * 128 + low;
		}

		/// <summary>
		/// Records the current selection, resets listViewSelectedIndex and notes whether the right
		/// button is down (KeyState bit 2) for the right-drop menu. Only file drops are accepted.
		/// </summary>
		private void listView1_DragEnter(object sender, DragEventArgs e)
		{
			this.Focus();
			this.selectedLvCollection = this.listView1.SelectedItems;
			this.listViewSelectedIndex = -1;
			if ((e.KeyState & 2) == 2)
			{
				this.isRightButton = true;
			}
			else
			{
				this.isRightButton = false;
			}
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.All;
				return;
			}
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Ends self-drag state once the button that started the drag is released, and re-attaches
		/// listView1_SelectedIndexChanged. Each += must follow an earlier removal, or the handler
		/// will run more than once per change.
		/// </summary>
		private void listView1_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			bool flag = true;
			if (this.isRightButton == flag && (e.KeyState & 2) == 0)
			{
				this.isSelfListView = false;
				this.listView1.SelectedIndexChanged += this.listView1_SelectedIndexChanged;
				return;
			}
			if (this.isRightButton != flag && (e.KeyState & 1) == 0)
			{
				this.isSelfListView = false;
				this.listView1.SelectedIndexChanged += this.listView1_SelectedIndexChanged;
			}
		}

		/// <summary>
		/// contextMenuStrip2.Tag must hold the dropped paths as string[]. They are written into
		/// disk.TargetCluster, and then the tree selection returns to keepNode.
		/// </summary>
		private void ここにコピーCToolStripMenuItem_Click(object sender, EventArgs e)
		{
			StringCollection stringCollection = new StringCollection();
			stringCollection.AddRange((string[])this.contextMenuStrip2.Tag);
			this.write_to_diskimage(stringCollection, this.disk.TargetCluster);
			TreeNode treeNode = this.keepNode;
			if (this.treeView1.SelectedNode != treeNode)
			{
				this.treeView1.SelectedNode = treeNode;
			}
		}

		/// <summary>
		/// Starts a drag of the selection as host files. Items are extracted to tempFolderPath
		/// first, with isSelfListView set so extract_filenames shows no warnings, and the paths are
		/// offered as a copy-only file drop. DoDragDrop returns only when the drag ends.
		/// </summary>
		private void listView1_ItemDrag(object sender, ItemDragEventArgs e)
		{
			bool flag = true;
			if (this.diskInfo.ViewOnlyFlag == flag)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			this.isSelfListView = true;
			string folderPath = this.tempFolderPath;
			folderPath += "\\";
			StringCollection stringCollection = this.extract_filenames(folderPath, false);
			this.selectedLvCollection = this.listView1.SelectedItems;
			this.listViewSelectedIndex = -1;
			string[] paths = new string[stringCollection.Count];
			int index = 0;
			foreach (string path in stringCollection)
			{
				paths[index] = path;
				index++;
			}
			DataObject data = new DataObject(DataFormats.FileDrop, paths);
			this.listView1.DoDragDrop(data, DragDropEffects.Copy);
		}

		/// <summary>
		/// Undoes drag-time state when the pointer leaves: it re-attaches the selection handler,
		/// deselects the item at listViewSelectedIndex if one was set, and clears isSelfListView.
		/// </summary>
		private void listView1_DragLeave(object sender, EventArgs e)
		{
			this.listView1.SelectedIndexChanged += this.listView1_SelectedIndexChanged;
			if (this.listViewSelectedIndex >= 0)
			{
				this.listView1.Items[this.listViewSelectedIndex].Selected = false;
			}
			this.isSelfListView = false;
		}
	}
}
