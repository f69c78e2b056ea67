/*
 * Reads directories, file names, timestamps and hex load addresses out of the raw image in
 * disk.Buffer, and converts clusters to byte offsets in that buffer, with diskInfo.DiskMedia
 * choosing the layout throughout. Bit 0x04 of DiskMedia selects the Los-Angels entry format, bit
 * 0x08 changes sector counts, name lengths and cluster mapping, and some exact values (0x15, 0x16,
 * 0x46, 0x1A) get their own arithmetic. cluster_to_index chains GetTrackAndSectorAndFromCluster
 * into GetIndexFromTrackAndSector, and sub_directory_get fills tree nodes using process_hu_name.
 * The rest updates the status bar with selection sizes and free space, resets the UI when an image
 * closes, restores settings from an XML file at startup and opens images named on the command
 * line.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Resources;
using System.Xml.Serialization;

namespace test_HuExploer4
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Decodes the 4 packed bytes at index into "year/month/day hour:minute:second". Seconds
		/// are stored halved, so 5 in the low five bits of byte 0 prints as 10.
		/// </summary>
		private string Get_LOS_timestamp(int index)
		{
			int pos;
			byte[] buffer;

			StringBuilder timeData = new StringBuilder(26);
			buffer = disk.Buffer;
			byte byte0 = buffer[index];
			uint hour,year,month,day,minute;
			uint second = (byte0 & 0x1fu) << 1 ; // Byte 0 bit4-0, in 2-second units
			index++;
			// Minute takes byte 0 bits 7-5 as its low three bits and byte 1 bits 2-0 above them,
			// masked to 6 bits. For example byte 0 = 0x45 and byte 1 = 0x62 give (0x310 | 2) & 63
			// = 18.
			minute = ((((uint)buffer[index]) << 3) | (((uint)byte0) >> 5)) & 63 ;
			pos = index;
			hour = ((uint)buffer[pos] >> 3) ; // Byte 1 bit7-3
			pos++;
			byte byte2 = buffer[pos];
			day = (byte2 & 0x1fu) ;  // Byte 2 bit4-0
			byte byte3 = buffer[pos+1];
			// The & 0x0f keeps only byte 3 bit 0 as month bit 3 on top of byte 2's three high
			// bits. Byte 2 = 0x8F and byte 3 = 0x5C give month 4 and day 15.
			month = ((((uint)byte3) << 3)|(((uint)byte2)>>5)) & 0x0f ; // Byte 2 bit7-5, Byte 3 bit0
			year = (((uint)byte3)>>1) + 1980; // Byte 3 bit1-7

			timeData.Length = 0;
			// Width 4 or 2 with D2 pads each field to at least two digits, so month 4 prints as
			// "04".
			timeData.Append(String.Format("{0,4:D2}", year))
					.Append("/")
					.Append(String.Format("{0,2:D2}", month))
					.Append("/")
					.Append(String.Format("{0,2:D2}", day))
					.Append(" ")
					.Append(String.Format("{0,2:D2}", hour))
					.Append(":")
					.Append(String.Format("{0,2:D2}", minute))
					.Append(":")
					.Append(String.Format("{0,2:D2}", second));

			return( timeData.ToString());
		}
		/// <summary>
		/// Parses 4 ASCII hex characters at index into a 16-bit address, most significant first.
		/// "1A2F" gives 0x1A2F, and a 0 byte counts as digit zero, so "12" followed by two zeros
		/// gives 0x1200.
		/// </summary>
		private int GetLosAdress(int index)
		{
			byte ch;
			int address = 0 ;
			int count = 0; // カウンタ

			byte[] buffer = disk.Buffer;
			// バッファからアドレスを読む
			do
			{
				// Shifting before adding the digit means the first character ends up in the top
				// nibble after four rounds.
				address = address << 4 ;
				ch = buffer[index];

				if (ch >= 0x30 && ch <= 0x39 ) // 0-9
				{
					// Subtracting 0x30, 0x37 or 0x57 maps '0', 'A' and 'a' to 0, 10 and 10.
					address = ch + address - 0x30 ;
				}
				else if(ch >= 0x41 && ch <= 0x46 ) // A-F
				{
					address = ch + address - 0x37 ;
				}
				else if(ch >= 0x61 && ch <= 0x66 ) // a-f
				{
					address = ch + address - 0x57 ;
				}
				else if(ch == 0 ) // 0
				{
					// 処理なし
				}
				else // LOSフォーマットではない
				{
					// Any other byte aborts with -1 after the message, so callers must check for
					// -1 before using the result as an address.
					MessageBox.Show("Los-Angelsフォーマットではありません\n(アドレス情報が不正です)\n通常のFAT12フォーマットで開きます",
									"", MessageBoxButtons.OK,MessageBoxIcon.Error);
					return -1;
				}
				index++;
				count++;
			}while(count < 4);
			return address;
		}
		// Directoryの配置を取得
		private void sub_directory_get(TreeNode child_node,int child_entry_index)
		{
			// Clears child_node and adds a node for each subdirectory entry found from
			// child_entry_index onward, storing its start cluster in Tag. The scan stops early at
			// an end marker.
			int index = child_entry_index;
			child_node.Nodes.Clear();
			int sectorCount;
			// Sixteen directory sectors are scanned when DiskMedia bit 0x08 is clear, two when it
			// is set.
			if((diskInfo.DiskMedia & (byte)(0x08)) == 0)
			{
				sectorCount = 16;
			}
			else
			{
				sectorCount = 2;
			}
			byte entryChar;
			byte[] buffer ;

			Disk currentDisk;

			int entry;
			int sector;

			TreeNode losNode;
			TreeNode dosNode;
			byte	firstByte;
			int sectorLimit ;
			sectorLimit = sectorCount;
			for( sector = 0 ; sector < sectorLimit ; sector++ )
			{
				entry = 0;
				currentDisk=disk;
				for( ; entry < currentDisk.NumberOfEntryInSector ; entry++ )
				{
					buffer = disk.Buffer;
					firstByte = buffer[index] ;
					entryChar = firstByte;
					// In the Los-Angels layout the name starts one byte into the entry, and a set
					// high bit in the first byte marks a directory.
					if((diskInfo.DiskMedia & (byte)(0x04)) != 0 ) // Los-Angelsフォーマットの時の処理
					{
						if(entryChar == 255) // Findを終了する
						{
							return;
						}
						if((entryChar & 0x80) != 0)
						{
							losNode = new TreeNode(process_hu_name(index+1),0,1);
							buffer = disk.Buffer;
							// The start cluster is byte 31 times 128 plus byte 30, so bytes 1 and
							// 5 give 133.
							losNode.Tag = buffer[index+31] * 128 + buffer[index+30]; // START cluster
							child_node.Nodes.Add(losNode);
						}
					}
					else
					{
						// A zero first byte ends the DOS directory scan, and so does 255 in the
						// Los-Angels branch; neither looks at the entries after it.
						if(entryChar == 0x00) // Findを終了する
						{
							return;
						}
						// Attribute 0x10 marks a directory; names starting with '.' are skipped so
						// "." and ".." are not listed as children, and deleted entries (0xE5) too.
						if((buffer[index+11] == 0x10) && (firstByte != 0x2e) && (firstByte != 0xE5)) // サブディレクトリの項目にマッチしたら
						{
							dosNode = new TreeNode(process_hu_name(index),0,1);
							buffer = disk.Buffer;
							// The DOS start cluster is little-endian at offsets 26-27.
							dosNode.Tag = buffer[index+27] * 256 + buffer[index+26]; // START cluster
							child_node.Nodes.Add(dosNode);
						}
					}
					// Each directory entry is 32 bytes.
					index += 32;
				}
				// Each sector's data comes after a 16-byte header in a d88 image, so the entry scan
				// steps over that header between sectors, except on a .2D image (DiskMedia 21).
				if(diskInfo.DiskMedia != 21)
				{
					index += 16;
				}
			}
		}
		/// <summary>
		/// Builds "NAME.EXT" from the raw entry at index, trimming trailing spaces from both parts
		/// and dropping the dot when the extension is blank, then decodes it as code page 932.
		/// </summary>
		private string process_hu_name(int index)
		{

			int i;
			byte[] name = null;


			int nameLength;
			int bufferLength;
			// With bit 0x08 set the name field is 8 bytes, otherwise 13. The buffer leaves room
			// for name, dot and a 3-byte extension (8+1+3 ≤ 13, 13+1+3 = 17).
			if((diskInfo.DiskMedia & (byte)(0x08)) != 0)
			{
				bufferLength = 13;
				nameLength = 8;
			}
			else
			{
				bufferLength = 17;
				nameLength = 13;
			}
			name = new byte[bufferLength];
			System.Buffer.BlockCopy(disk.Buffer,index,name,0,nameLength);

			i = nameLength-1;
			if(i>0)
			{
				// The trim stops at position 0, so an all-space name still keeps its first byte.
				while(name[i] == 0x20)
				{
					i--;
					if(i<=0)
					{
					    break;
					}
				}
			}
			i++;
			name[i] = (byte)'.';
			i++;
			System.Buffer.BlockCopy(disk.Buffer,nameLength+index,name,i,3);
			// i now points at the last extension byte, so the second trim walks back over spaces.
			i+=2;
			if(i>0)
			{
				while(name[i] == 0x20)
				{
					i--;
					if(i<=0)
					{
					    break;
					}
				}
			}
			// For "DIR" with extension "   " the trim lands on the dot, which this removes, and
			// the result is "DIR". "GAME" with "BAS" stays "GAME.BAS".
			if(name[i] == (byte)'.')
			{
				i--;
			}
			Array.Resize(ref name,i+1);
			// The array is cut to i+1 bytes so no unused zero bytes reach the decoder.
			return(Encoding.GetEncoding(932).GetString(name));
		}
		/*
			セクタからインデックスを取得
		*/
		private int GetIndexFromTrackAndSector(int track_n,int sector_n)
		{
			// track_n ---- 調べるトラック（0-79）
			// sector_n --- 　調べるセクタ 1-16)
			int curindex;
			byte sectorsInTrack;
			byte[] buffer;
			byte media;
			// Returns the byte offset of a sector's data in disk.Buffer, or -1 if the sector is
			// not found in the track.
			media = diskInfo.DiskMedia;
			if(media == 0x15)
			{
				// Media 0x15 uses direct arithmetic with 16 sectors of 256 bytes per track. Track
				// 1 sector 3 gives (16+3)*256-256 = 4608.
				return((track_n * 16 + sector_n)*256-256);
			}
			curindex = (int)diskInfo.TrackIndex[track_n];
			// + binds tighter than &, so this tests bits 0x18 together. Only track 0 with both
			// bits set uses a fixed 9 sectors; all other tracks read the count from byte 4 of the
			// first sector header.
			if((media & 8+16)!=8+16 || track_n != 0)
			{
				sectorsInTrack = disk.Buffer[curindex+4];
			}
			else
			{
				sectorsInTrack = 9;
			}
			int i = 0;
			if( 0 < sectorsInTrack )
			{
				do
				{
					buffer = disk.Buffer;
					if(buffer[curindex+2] == sector_n) // 処理を一致するセクタが見つかったら終了
					{
						break;
					}
					// Steps to the next sector header: 16 header bytes plus the 16-bit
					// little-endian data length stored at header offset 14.
					curindex = BitConverter.ToUInt16(buffer,curindex + 14) + curindex + 16; // 次のセクタ
					i++;
				}while( i < sectorsInTrack);
			}
			// This also triggers when the track reports 0 sectors, since i stays 0.
			if(i >= sectorsInTrack)
			{
				MessageBox.Show("DiskImageのセクタ情報が破損しています",
							"", MessageBoxButtons.OK,MessageBoxIcon.Error);
				return -1;
			}
			return curindex+16;
		}
		/*
			CLUSTERからTRACKとSECTORを求める
			戻り値：{トラック,セクタ}

		*/
		private int[] GetTrackAndSectorAndFromCluster(int cluster)
		{
			// Returns {track, sector}, with the sector counted from 1. Unmatched media without bit
			// 0x08 return {0, 0}.
			int[] track_sector = new int[2];
			int sectorCounter ;
			int adjust;
			byte media ;
			media = diskInfo.DiskMedia;
			switch(media)
			{
				case 0x15:
					{
						// For media 0x15 and 0x16 the cluster number is used directly as the
						// track, starting at sector 1.
						track_sector[0] = cluster;
						track_sector[1] = 1;
						break;
					}
				case 0x16:
					{
						track_sector[0] = cluster;
						track_sector[1] = 1;
						break;
					}
				case 0x46:
					{
						// Media 0x46 maps a byte offset into 6656-byte blocks. An offset of 7000
						// with 256-byte sectors gives track 1 and sector 344/256 + 1 = 2.
						adjust = diskInfo.ClusterSize * cluster;
						track_sector[0] = adjust / 6656;
						track_sector[1] = (adjust % 6656)/diskInfo.SectorSize ;
						track_sector[1]++;
						break;
					}
				default:
					{
						if((media & 8) != 0 )
						{
							if(cluster != 0)
							{
								// Data clusters count from 2, and cluster 0 means the directory
								// start. With 2 sectors per cluster, first data sector 14 and 8
								// sectors per track, cluster 5 becomes sector 20, which is track
								// 2, sector 5.
								sectorCounter = disk.NumberOfSectorsInCluster * (cluster-2) + diskInfo.FirstDataSector;
							}
							else
							{
								sectorCounter = diskInfo.EntryStartSector;
							}
							track_sector[0] = (sectorCounter)/diskInfo.SectorPerTrack;
							track_sector[1] = (sectorCounter)% diskInfo.SectorPerTrack;
							track_sector[1]++;
						}
						break;
					}
			}
			return track_sector;
		}
		/// <summary>
		/// A -1 from the sector search passes straight through to the caller.
		/// </summary>
		private int cluster_to_index(int cluster)
		{
			int[] track_sector = GetTrackAndSectorAndFromCluster(cluster);

			return GetIndexFromTrackAndSector(track_sector[0],track_sector[1]);
		}

		/// <summary>
		/// Shows the object count and byte and cluster totals in the status bar, either for the
		/// whole disk when nothing is selected or summed over the selected items.
		/// </summary>
		private void culc_disksize()
		{
			int totalBytes;
			int totalClusters;
			ListViewItem item;


			int size;
			System.Collections.IEnumerator selected = listView1.SelectedItems.GetEnumerator(); // Selectedを使う
			totalBytes = 0;
			totalClusters = 0; // クラスタを格納
			int bitshift;
			// Clusters are counted as 4096 bytes, or 1024 when DiskMedia is 0x1A.
			if(diskInfo.DiskMedia != 0x1A)
			{
				bitshift = 12; // 12: 4096で割る
			}
			else
			{
				bitshift = 10; // 10: 1024で割る
			}
			Disk currentDisk;
			// With no selection the disk-wide used figures are shown and the method returns early.
			if(0 == listView1.SelectedItems.Count)
			{
				toolStripStatusLabel1.Text = String.Format("{0}個のオブジェクト", listView1.Items.Count);
				currentDisk = disk;
				toolStripStatusLabel2.Text = String.Format("{0:N0} Byte ({1} Clusters)",
									currentDisk.UsedBytes,currentDisk.UsedClusters);
				return;
			}
			else
			{
				if(selected.MoveNext())
				{
					do
					{
						item = (ListViewItem)selected.Current;
						if(item.SubItems[1].Text != "")
						{
							// The size column is parsed as hex or as a number with thousands
							// separators, whichever format the hex-display menu currently selects.
							// Items with an empty size are skipped.
							if(アドレスの16進数表示ToolStripMenuItem.Checked == false)
							{
								size = Int32.Parse(item.SubItems[1].Text,
										System.Globalization.NumberStyles.AllowThousands);
							}
							else
							{
								size = Int32.Parse(item.SubItems[1].Text,
										System.Globalization.NumberStyles.HexNumber);
							}
							totalBytes += size;
							// This is a ceiling division: 5000 bytes give (4999>>12)+1 = 2
							// clusters, and 4096 gives 1. Size 0 gives 0, since -1>>12 is -1.
							totalClusters = ((size - 1)>> bitshift) + totalClusters + 1;
						}
					}while(selected.MoveNext());
				}
				toolStripStatusLabel1.Text = String.Format("{0}個のオブジェクトを選択",listView1.SelectedItems.Count);
			}
			if(totalBytes != 0)
			{
				toolStripStatusLabel2.Text = String.Format("{0:N0} Byte ({1} Clusters)",totalBytes,totalClusters);
			}
			else
			{
				toolStripStatusLabel2.Text = "";
			}
		}
		/// <summary>
		/// Counts every cluster below MaxCluster whose FAT value is nonzero, reading the Los-Angels
		/// or DOS FAT according to bit 0x04, and shows the rest as free.
		/// </summary>
		private void culc_empty_cluster()
		{
			int cluster;
			int used;
			int usedCount =0;

			if((diskInfo.DiskMedia & (byte)(0x04)) != 0 )
			{
				for(cluster = 0; cluster < diskInfo.MaxCluster ; cluster ++ )
				{
					if(GetFatHuValueFromCluster(cluster) == 0)
					{
						used=0;
					}
					else
					{
						used=1;
					}
					usedCount = used + usedCount;
				}
			}
			else
			{
				for(cluster = 0; cluster < diskInfo.MaxCluster ; cluster ++ )
				{
					if(GetFatDosValueFromCluster(cluster) == 0)
					{
						used=0;
					}
					else
					{
						used=1;
					}
					 usedCount = used + usedCount;
				}
			}

			// Free bytes are MaxSize minus used clusters times ClusterSize.
			toolStripStatusLabel3.Text = String.Format("空きディスク領域: {0:N0} Clusters ({1:N0} Byte )",
			(diskInfo.MaxCluster - usedCount),
			(diskInfo.MaxSize - diskInfo.ClusterSize * usedCount));
		}

		/// <summary>
		/// Clears the open/protected/view-only flags and drag-state flags, empties both views and
		/// disables image-dependent commands.
		/// </summary>
		private void イメージを閉じるCToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			diskInfo.OpenedFlag = false;
			diskInfo.ProtectedFlag = false;
			diskInfo.ViewOnlyFlag = false;

			isSelfListView = false;
			isRightButton = false;
			isTreeViewDandD = false;
			isFolderDandD = false;
			listView1.Items.Clear();
			イメージを閉じるCToolStripMenuItem.Enabled = false;
			全て選択ToolStripMenuItem.Enabled = false;
			フォルダへコピーToolStripMenuItem.Enabled = false;
			コピーToolStripMenuItem.Enabled = false;
			貼り付けPToolStripMenuItem.Enabled = false;
			iPL起動プログラムに指定ToolStripMenuItem.Enabled = false;
			iPL起動プログラムの解除ToolStripMenuItem.Enabled = false;
			treeView1.ImageList = null;
			treeView1.Nodes.Clear();
			// The placeholder root node is tagged -1.
			treeView1.Nodes.Add("(No Image)").Tag = -1;
			toolStripStatusLabel1.Text = "ディスクイメージが開かれていません";
			toolStripStatusLabel2.Text = "";
			toolStripStatusLabel3.Text = "";
			this.Text = "X1DiskExplorer";
			コピーtoolStripButton.Enabled = false;
			貼り付けtoolStripButton.Enabled = false;
			コピーCToolStripMenuItem.Enabled = false;
			削除DToolStripMenuItem.Enabled = false;
			名前の変更MToolStripMenuItem.Enabled = false;
			ファイル形式の変更toolStripMenuItem1.Enabled = false;
			新規Directoryの作成ToolStripMenuItem.Enabled = false;
		}

		/// <summary>
		/// The four view menu items delegate to the shared view-switch helpers, which Form1_Load
		/// also calls.
		/// </summary>
		private void 大きいアイコンGToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			workLargeIcon();
		}
		private void 小さいアイコンMToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			workSmallIcon();
		}
		private void 一覧LToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			workListIcon();
		}
		private void 詳細DToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			workDetailIcon();
		}
		/// <summary>
		/// Selects every list item by enumerating manually and disposing the enumerator in finally,
		/// as foreach would.
		/// </summary>
		private void 全て選択ToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			System.Collections.IEnumerator items = listView1.Items.GetEnumerator();
			try
			{
				while(items.MoveNext() == true)
				{
					((ListViewItem)items.Current).Selected=true;
				}
			}
			finally
			{
				System.IDisposable disposable = (items as System.IDisposable);

				if(disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Creates a per-run temporary folder, restores window, column and menu settings from the
		/// XML file, disables editing commands, and then handles command-line files.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			AppConfig config;
			string[] args;
			int viewMode;
			Process process;
			string quotation;
			FileStream stream;

			string filename; // 設定ファイルから

			// tempFolderPath ends up as the temp path plus a random name, without a trailing
			// separator.
			string tempPath = System.IO.Path.GetTempPath();
			tempFolderPath = tempPath + "\\";
			string tempFileName = tempFolderPath + System.IO.Path.GetRandomFileName();
			tempFolderPath = tempFileName;
			if(!Directory.Exists(tempFileName))
			{
				System.IO.Directory.CreateDirectory(tempFolderPath);
			}
			this.Font = SystemFonts.DefaultFont;
			ChangeIconColor();
			config = new AppConfig();
			// Settings are read from a file named like the executable but with an .xml extension.
			filename = System.IO.Path.ChangeExtension(Environment.GetCommandLineArgs()[0], ".xml");
			if(File.Exists(filename))
			{
				XmlSerializer serializer = new XmlSerializer(config.GetType());
				stream = new System.IO.FileStream(filename,FileMode.Open);
				// Menu items are set to text-only first; the view helper called below can then
				// change the chosen one.
				大きいアイコンGToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				小さいアイコンMToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				一覧LToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				詳細DToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				大きいアイコンGToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
				小さいアイコンMToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
				一覧LToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
				詳細DToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
				try
				{
					config = serializer.Deserialize(stream) as AppConfig;
					fAT12をLosAngelsとして開くToolStripMenuItem.Checked = config.LOSView;
					Unlock2DD2HD = config.Unlock2DD2HD;

					this.Width = config.Width;
					this.Height = config.Height;
					this.Left = config.Left;
					this.Top = config.Top;
					// カラムの幅を復元
					columnHeader1.Width = config.NameWidth;
					columnHeader2.Width = config.SizeWidth;
					columnHeader3.Width = config.TypeWidth;
					columnHeader4.Width = config.DateWidth;
					columnHeader5.Width = config.wDayWidth;
					columnHeader6.Width = config.LoadWidth;
					columnHeader7.Width = config.ExecWidth;
					columnHeader8.Width = config.ClusWidth;

					// View values outside 0-3 leave the view unchanged.
					viewMode = config.View;
					switch(viewMode)
					{
					case 0:
						 workLargeIcon();
						 break;
					case 1:
						 workSmallIcon();
						 break;
					case 2:
						 workListIcon();
						 break;
					case 3:
						 workDetailIcon();
						 break;
					}
					splitContainer1.SplitterDistance = config.SplitterDistance;
					アドレスの16進数表示ToolStripMenuItem.Checked = config.HexPrint;
					binにアドレスヘッダをToolStripMenuItem.Checked = config.AddAddres;
					toolStripMenuItem2.Text = config.RecentFiles0;
					toolStripMenuItem3.Text = config.RecentFiles1;
					toolStripMenuItem4.Text = config.RecentFiles2;
					toolStripMenuItem5.Text = config.RecentFiles3;
					toolStripMenuItem6.Text = config.RecentFiles4;

					// A length of 3 means the entry holds only its "&n " prefix with no file name,
					// so it is hidden.
					if (toolStripMenuItem2.Text.Length == 3)
					{
						toolStripMenuItem2.Visible = false;
					}
					if (toolStripMenuItem3.Text.Length == 3)
					{
						toolStripMenuItem3.Visible = false;
					}
					if (toolStripMenuItem4.Text.Length == 3)
					{
						toolStripMenuItem4.Visible = false;
					}
					if (toolStripMenuItem5.Text.Length == 3)
					{
						toolStripMenuItem5.Visible = false;
					}
					if (toolStripMenuItem6.Text.Length == 3)
					{
						toolStripMenuItem6.Visible = false;
					}
				}
				catch(Exception)
				{
            		// Any failure while reading settings falls back to these defaults, including a
            		// details view and hidden recent-file entries.
            		MessageBox.Show("設定を読み込めません。初期値を使用します","",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
					詳細DToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
					listView1.View =View.Details;
					アドレスの16進数表示ToolStripMenuItem.Checked = false;
					toolStripButton4.Checked = false;
					fAT12をLosAngelsとして開くToolStripMenuItem.Checked =false ;
					Unlock2DD2HD = false;
					binにアドレスヘッダをToolStripMenuItem.Checked =false ;

					toolStripMenuItem2.Text = "&1 ";
					toolStripMenuItem3.Text = "&2 ";
					toolStripMenuItem4.Text = "&3 ";
					toolStripMenuItem5.Text = "&4 ";
					toolStripMenuItem6.Text = "&5 ";

					toolStripMenuItem2.Visible = false;
					toolStripMenuItem3.Visible = false;
					toolStripMenuItem4.Visible = false;
					toolStripMenuItem5.Visible = false;
					toolStripMenuItem6.Visible = false;

				}
				// The stream is closed after both success and failure of deserialization, but not
				// if Deserialize's setup throws before the try.
				stream.Close();
			}
			else // 設定ファイルがない場合
			{
				workDetailIcon();
				アドレスの16進数表示ToolStripMenuItem.Checked = false;
				fAT12をLosAngelsとして開くToolStripMenuItem.Checked =false ;
				Unlock2DD2HD = false;

				toolStripMenuItem2.Text = "&1 ";
				toolStripMenuItem3.Text = "&2 ";
				toolStripMenuItem4.Text = "&3 ";
				toolStripMenuItem5.Text = "&4 ";
				toolStripMenuItem6.Text = "&5 ";
				toolStripMenuItem2.Visible = false;
				toolStripMenuItem3.Visible = false;
				toolStripMenuItem4.Visible = false;
				toolStripMenuItem5.Visible = false;
				toolStripMenuItem6.Visible = false;
				binにアドレスヘッダをToolStripMenuItem.Checked =false ;
			}
			// When no settings file exists, config is the freshly constructed AppConfig.
			if(config.maximize)
			{
				WindowState = FormWindowState.Maximized;
			}
			// List addresses are printed as 4 hex digits or as a number with thousands separators.
			if(アドレスの16進数表示ToolStripMenuItem.Checked)
			{
				disk.AdressPrintFormat = "{0:X4}";

			}
			else
			{
				disk.AdressPrintFormat = "{0:N0}";
			}

			if(toolStripMenuItem2.Text.Length == 3)
			{
				最近開いたToolStripMenuItem.Enabled=false;
			}
			else
			{
				最近開いたToolStripMenuItem.Enabled=true;

			}
			// メニューのEnabledをFalseにして起動する
			コピーCToolStripMenuItem.Enabled = false;
			貼り付けPToolStripMenuItem1.Enabled = false;
			削除DToolStripMenuItem.Enabled = false;
			名前の変更MToolStripMenuItem.Enabled = false;
			ファイル形式の変更toolStripMenuItem1.Enabled = false;
			新規Directoryの作成ToolStripMenuItem.Enabled = false;

			treeView1.ImageList = null;
			treeView1.Nodes.Clear();
			treeView1.Nodes.Add("(No Image)").Tag = -1;
			toolStripStatusLabel1.Text = "ディスクイメージが開かれていません";
			toolStripStatusLabel2.Text = "";
			args = Environment.GetCommandLineArgs();
			// 起動引数の処理
			if(args.Length > 1) // 2以上の起動引数が与えられていたら
			{
				// The first argument naming an existing file is opened in this window only if it
				// is args[1]. Each later existing file starts another instance of the same
				// executable with the path quoted.
				process = new Process();
				process.StartInfo.FileName = args[0];
				int argIndex = 1;
				if(1 < args.Length)
				{
					do
					{
						if(File.Exists(args[argIndex]))
						{
							// WaitForInputIdle makes each new instance start up before the next
							// one is launched.
							if(argIndex == 1)
							{
								open_diskimage(args[1]);
							}
							else
							{
								quotation = "\"";
								process.StartInfo.Arguments = quotation + args[argIndex] + quotation;
								process.Start();
								process.WaitForInputIdle();
							}
						}
						argIndex++;
					}while(argIndex < args.Length);
				}
				process.Dispose();
			}
		}
		/// <summary>
		/// Copies the selected files into a chosen folder, refusing when the image is view-only. A
		/// trailing backslash is added so extract_filenames receives a directory prefix.
		/// </summary>
		private void フォルダへコピーToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(diskInfo.ViewOnlyFlag)
			{
            	MessageBox.Show("このディスクイメージは閲覧のみ可能です",
            	"名前の変更", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				if(folderBrowserDialog1.ShowDialog() == DialogResult.OK)
				{
					string folderPath = folderBrowserDialog1.SelectedPath.ToString();
					folderPath = folderPath + "\\";
					extract_filenames(folderPath,true);
				}
			}
		}
	}
}
