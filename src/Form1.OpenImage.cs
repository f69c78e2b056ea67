/*
 * Loads a whole floppy image file into disk.Buffer, works out a media code from the file size and
 * header bytes, fills the geometry fields of diskInfo and disk, checks the layout, copies the FAT
 * sectors into disk.FatBuffer and puts a root node for the image into treeView1. Bits of the media
 * code then choose how directories are read. Hu_Entry_get walks fixed 32-byte entries and calls
 * Get_size_zero_asc, which follows the FAT chain when an entry records a size of 0.
 * LOS_entry_search walks FAT12-style entries and calls itself along the cluster chain. Both
 * readers depend on disk.Buffer, disk.FatBuffer, MaxCluster and the entry geometry that
 * open_diskimage sets. Both add rows to listView1, add subdirectory nodes through
 * sub_directory_get, and set diskInfo.ViewOnlyFlag when an entry looks damaged.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace test_HuExploer4
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Only a confirmed dialog leads to opening; cancelling leaves the current image as it is.
		/// </summary>
		private void イメージを開くOToolStripMenuItem_Click(
			object sender,
			EventArgs e )
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK) {
				open_diskimage (openFileDialog1.FileName);
			}
		}

		private void open_diskimage(string filename)
		{
			// Stays 0 unless a Hu-type media sets it below, where it marks the end of the run of
			// marker bytes to check.
			int entry_position = 0;
			// Total sector count: fixed at 720 for media 0x1A or read from the image. It feeds
			// MaxFile below and is later reused as a sector offset when the root directory is
			// located.
			ushort SectorCount = 0;

			//		--表示初期化--
			listView1.Items.Clear();

			byte media;
			int index;
			int hu_track;
			int root_track;
			int root_sector;
			uint track_index;

			// OR of every track's sector size code, so one test after the loop catches any single
			// out-of-range track.
			byte all_sector_size = 0;

            // The stream is opened before the try, so a missing or locked file throws out of this
            // method without reaching the finally.
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);

			System.IO.BinaryReader br = new System.IO.BinaryReader(fs);

			try {
				// 読み込みでバッファが置き換わるので、開いているイメージは先に閉じる
				if (diskInfo.OpenedFlag)
					イメージを閉じるCToolStripMenuItem_Click (this, EventArgs.Empty);

				// Both flags are cleared first, so a new image starts writable; only the checks
				// below or the file's read-only attribute set them again.
				this.diskInfo.ProtectedFlag = false;
				this.diskInfo.ViewOnlyFlag = false;

				diskInfo.Size = (int) fs.Length;

				disk.Buffer = new byte[diskInfo.Size];

				//	 --ディスクデータ領域に読み込む --
				disk.Buffer = br.ReadBytes (diskInfo.Size);

				//-- DiskInfoに情報を書き込み--

				//----------------

				// d88 or 2d check

				if (diskInfo.Size < 688) {
					// Images shorter than 688 bytes are refused before any header byte is read.
					MessageBox.Show ("非対応ファイル形式\n(対応ディスクイメージは*.2Dか*.d88)",
						"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);

					return;

				} else if (diskInfo.Size == 327680) {
					// A file of exactly 327680 bytes is taken as media 0x15 with fixed geometry
					// and no track table; every later test against 0x15 (21) skips the track table
					// handling for it.
					diskInfo.DiskMedia = 0x15;

					this.diskInfo.MaxCluster = 80;
					this.diskInfo.MaxSize = 327680;
					this.diskInfo.MaxTracks = 80;
					this.diskInfo.ClusterSize = 4096;
					this.diskInfo.SectorSize = 256;
					this.disk.NumberOfEntryInSector = 8;
					this.disk.NumberOfFatUseSector = 2;
					this.disk.FatIndex = 4096;
					this.disk.CurrentCluster = 1;
					this.diskInfo.RootDirIndex = 4096;
					this.diskInfo.SectorPerTrack = 16;

				} else {
					// The byte at 0x1B picks a provisional media code: 0x00 gives 0x12, 0x10 gives
					// 0x22, 0x20 gives 0x42, and any other value is refused. The branches below
					// refine the code.
					diskInfo.DiskMedia = disk.Buffer [0x1B];

					if (diskInfo.DiskMedia == 0x00) {
						diskInfo.DiskMedia = 0x12;
					} else if (diskInfo.DiskMedia == 0x10) {
						diskInfo.DiskMedia = 0x22;
					} else if (diskInfo.DiskMedia == 0x20) {
						diskInfo.DiskMedia = 0x42;
					} else {
						ShowOpenErrorDialog ();
						return;
					}
				}

				media = diskInfo.DiskMedia;

				//-----------------

				hu_track = (int) (System.BitConverter.ToUInt32 (disk.Buffer, 36));

				// hu_track is the 32-bit value at offset 36, the second entry of the track offset
				// table that starts at 32. An offset past the end of the file means the table is
				// broken.
				if (media != 0x15 && hu_track > diskInfo.Size) {
					MessageBox.Show ("非対応ファイル形式\nd88トラックヘッダが破損している可能性があります",
						"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				//----------------d88 2e2b 

				if (media == 18) {
					this.diskInfo.MaxTracks = 80;
					// Keeps hu_track+3 and hu_track+4 inside the buffer before those two bytes of
					// that track are read.
					if (hu_track < 0 || hu_track + 4 >= disk.Buffer.Length) {
						ShowOpenErrorDialog ();
						return;
					}
					// The pair at hu_track+3 and +4 decides the media. Code 1 with 0x10 gives
					// 0x16, code 2 with 0x09 gives 0x1A, and anything else is refused.
					byte sector_size_code = disk.Buffer[hu_track + 3];

					//	d2 = 0x2380, 320KB  d2hc = 0x12,00
					//  d2 [0x003] : 0x01
					//     [0x004] : 0x10

					if (sector_size_code == 1 && disk.Buffer[hu_track + 4] == 0x10) {
						// ClusterSize, SectorSize and the entry geometry for 0x16 are set later,
						// together with all other media that have bit 4 set.
						this.diskInfo.DiskMedia = 0x16;
						this.diskInfo.MaxFile = 80;
						this.diskInfo.MaxCluster = 80;
						this.diskInfo.MaxSize = 327680;
						this.diskInfo.MaxTracks = 80;
						this.disk.CurrentCluster = 1;
						this.diskInfo.TrackSize = 4096;
						this.diskInfo.SectorPerTrack = 16;

					//	d2 = 0x2d02
					// [ 0x2D0 ] [0x2] [  0x9]
					} else if (sector_size_code == 2 && disk.Buffer[hu_track + 4] == 0x09) {
						// 720 sectors of 512 bytes, 9 per track over 80 tracks (80 * 9 = 720); the
						// data area and MaxFile are computed from these further down.
						SectorCount = 720;

						this.diskInfo.DiskMedia = 0x1A;
						this.diskInfo.MaxTracks = 80;
						this.diskInfo.ClusterSize = 1024;
						this.diskInfo.SectorSize = 512;
						this.diskInfo.TrackSize = 4608;
						this.diskInfo.EntryStartSector = 5;
						this.diskInfo.SectorPerTrack = 9;

						this.disk.NumberOfEntryInSector = 16;
						this.disk.NumberOfFatUseSector = 2;
						this.disk.CurrentCluster = 0;
						this.disk.NumberOfSectorsInCluster = 2;
						this.diskInfo.EntryStartSector = 5;
						this.disk.NumberOfRootEntrySpreadSector = 7;

					} else {
						ShowOpenErrorDialog ();
						return;
					}
				} else if (media == 34 || media == 66) {
					// For 0x22 and 0x42 the block at offset 704 is examined. A first byte of 235
					// makes its fields define the geometry.
					hu_track = 704;
					//	[704] jump命令?
					if (disk.Buffer [704] == 235) {
						// Setting bit 8 marks the FAT12 layout, so 0x22 becomes 0x2A and 0x42
						// becomes 0x4A; bit 8 later selects where the FAT and root directory are
						// found.
						diskInfo.DiskMedia = (byte) (media | 8);

						SectorCount = BitConverter.ToUInt16 (disk.Buffer, 723);

						this.disk.NumberOfSectorsInCluster = this.disk.Buffer [717];

						this.diskInfo.SectorSize = BitConverter.ToUInt16 (disk.Buffer, 715);
						this.diskInfo.ClusterSize = (disk.Buffer [717] * this.diskInfo.SectorSize);
						// Entries are 32 bytes, so a 512-byte sector holds 16 of them and a
						// 256-byte sector holds 8.
						this.disk.NumberOfEntryInSector = diskInfo.SectorSize / 32;

						//   1seg の 一番端、真ん中、真ん中以外かをみて、
						//   SecPerTrck = 16, 8, 9,

						this.diskInfo.SectorPerTrack = BitConverter.ToUInt16 (disk.Buffer, 728);
						// For example, 1440 sectors at 9 per track give 160 tracks, which is also
						// how many track table entries are read below.
						this.diskInfo.MaxTracks = SectorCount / this.diskInfo.SectorPerTrack;

						this.disk.CurrentCluster = 0;

						this.disk.NumberOfFatUseSector = BitConverter.ToUInt16 (disk.Buffer, 726);

						if (Unlock2DD2HD == false) {
							MessageBox.Show ("2DDまたは2HDのFAT12フォーマットディスクは閲覧のみです",
								"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							// While Unlock2DD2HD is false, such images open view-only.
							diskInfo.ViewOnlyFlag = true;
						}
					} else if (media == 0x42) {
					
						// Only 0x42 without the 235 byte reaches here, and bytes 691 and 692 must
						// be 1 and 0x1A. A 0x22 image without it keeps code 0x22 and fails the
						// 0x0c test below.
						hu_track = 688;
						if (disk.Buffer [691] == 1 && disk.Buffer [692] == 0x1A) {
							diskInfo.DiskMedia = 70;
							diskInfo.MaxFile = 250;
							diskInfo.MaxCluster = 250;
							diskInfo.MaxSize = 1024000;
							diskInfo.MaxTracks = 154;
							diskInfo.TrackSize = 6654;
							disk.CurrentCluster = 2;
							diskInfo.SectorPerTrack = 26;
						} else {
							ShowOpenErrorDialog ();
							return;
						}
					}
				}
				// ---------------

				media = diskInfo.DiskMedia;

				// Only images with a track table are checked here; 0x15 skips all three checks.
				if (media != 21) {

					int index_pos = 0;

					if (0 < diskInfo.MaxTracks) {
						int track_table_pos = 32;
						do {
							// Each track's 32-bit offset comes from the table at 32 + 4 * n. It
							// must be at least 1 and at most Size-4, so that reading the byte at
							// offset+3 stays inside the buffer.
							diskInfo.TrackIndex [index_pos] = BitConverter.ToUInt32 (disk.Buffer, track_table_pos);
							track_index = this.diskInfo.TrackIndex [index_pos];

							if (track_index > this.diskInfo.Size - 4 || 1 > track_index) {
								MessageBox.Show ("非対応フォーマット\n(d88ヘッダーが破損している可能性があります)",
									"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return;
							}

							// For example, codes 1 and 2 OR to 3 and pass, while any code of 4 or
							// more sets a bit in 0xfc and the image is refused.
							all_sector_size |= disk.Buffer [(int) track_index + 3];

							index_pos++;
							track_table_pos += 4;
						} while (index_pos < diskInfo.MaxTracks);
					}

					// 2^8 - 4 = 252; セクタ長が256以上
					if ((all_sector_size & 0xfc) != 0) {
						// 256 = 2^8
						MessageBox.Show ("非対応フォーマット\n(セクター長が不正です)",
							"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}

					media = diskInfo.DiskMedia;

					// Past the branches above, the code is 0x16, 0x1A, 0x2A, 0x4A or 0x46, each
					// with bit 4 or 8 set. Only a leftover 0x22 gives 0x22 & 0x0c == 0 and is
					// refused.
					if ((media & 0x0c) == 0) {
						MessageBox.Show ("非対応フォーマット\n(対応フォーマットはHuBASICかFAT12です)",
							"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}

				} // 327680

				// Media 26 must also hold 0xfd at offset 1232.
				if (media == 26 && disk.Buffer [1232] != 0xfd) {
					MessageBox.Show ("FAT12のメディア情報が不正です", "ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				//--------------------------

				if ((media & 4) != 0) {
					// For media with bit 4, a run of bytes must all equal 143. With bit 0x10
					// (0x15, 0x16) it is 48 bytes starting 0x50 past track 0 sector 15; with bit
					// 0x40 (0x46) it is 5 bytes starting 122 past track 1 sector 4.
					if ((media & 0x10) != 0) {
						hu_track = GetIndexFromTrackAndSector (0, 0x0f) + 0x50;

						entry_position = hu_track + 0x30;

					} else if ((media & 0x40) != 0) {
						hu_track = GetIndexFromTrackAndSector (1, 4) + 122;

						entry_position = hu_track + 5;
					}

					if (hu_track < entry_position) {
						do {
							index = hu_track;

							if (disk.Buffer [index] != 143) {
								MessageBox.Show ("非対応フォーマット\n(対応フォーマットはHuBASICかFAT12です)",
									"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return;
							}

							++hu_track;
						} while (hu_track < entry_position);
									
					}

				}

				//------------------

				if (disk.Buffer [26] == 1) {
					// A header byte of 1 at offset 26 marks the image write-protected.
					diskInfo.ProtectedFlag = true;
				}

				diskInfo.OpenedFlag = true;

				イメージを閉じるCToolStripMenuItem.Enabled = true;
				全て選択ToolStripMenuItem.Enabled = true;

				checkClipBoard ();

				//------------------

				imageList1.Images.RemoveAt (2);
				// The picture at position 2 is removed and the file's associated icon is appended;
				// the root node below is created with image index 2.
				Icon fileicon = Icon.ExtractAssociatedIcon (filename);

				imageList1.Images.Add (fileicon);

				treeView1.Nodes.Clear ();
				RenewRecentFile (filename, 0);

				TreeNode disktop = new TreeNode (new System.IO.FileInfo (filename).Name, 2, 2);

				if ((diskInfo.DiskMedia & 4) != 0) {

					// Every media with bit 4 set (0x15, 0x16, 0x46) gets the same entry geometry:
					// 256-byte sectors, 4096-byte clusters of 16 sectors and 8 entries per sector.
					// Names use LengthName 13 and LengthNameExt 16, and 0xff ends a directory.
					// MaxCluster keeps the value set for each media above.
					this.diskInfo.ClusterSize = 4096;
					this.diskInfo.SectorSize = 256;
					this.disk.NumberOfEntryInSector = 8;
					this.disk.NumberOfFatUseSector = 2;
					this.disk.NumberOfSectorsInCluster = 16;
					this.disk.NumberOfRootEntrySpreadSector = 16;
					this.disk.LengthName = 13;
					this.disk.LengthNameExt = 16;
					this.disk.MarkEntryEnd = 0xff;

				} else {
					
					// FAT12 entries use LengthName 8 and LengthNameExt 11, and a 0 byte ends a
					// directory.
					this.disk.LengthName = 8;
					this.disk.LengthNameExt = 11;
					this.disk.MarkEntryEnd = 0;

					if (diskInfo.DiskMedia != 26) {
						// The root directory starts after the reserved sectors (ushort at 718)
						// plus the FAT copies (byte at 720) times the sectors per FAT, e.g. 1 + 2
						// * 3 = 7. Media 26 keeps the fixed values set earlier.
						this.diskInfo.EntryStartSector = BitConverter.ToUInt16 (disk.Buffer, 718) + this.disk.Buffer [720] * this.disk.NumberOfFatUseSector;

						diskInfo.TrackSize = diskInfo.SectorPerTrack * diskInfo.SectorSize;

						// Root directory sectors are the entry count at 721 times 32, rounded up
						// to whole sectors. For example, 224 entries give (511 + 7168) / 512 = 14.
						this.disk.NumberOfRootEntrySpreadSector = (this.diskInfo.SectorSize - 1 + BitConverter.ToUInt16 (disk.Buffer, 721) * 32) / this.diskInfo.SectorSize;
					}

					// For media 26: 5 + 7 = 12 is the first data sector and (720 - 12) / 2 = 354
					// clusters. MaxCluster is 356 because valid cluster numbers start at 2, and
					// MaxSize is 1024 * 356 = 364544 bytes.
					diskInfo.FirstDataSector = this.diskInfo.EntryStartSector + this.disk.NumberOfRootEntrySpreadSector;

					this.diskInfo.MaxFile = (SectorCount - diskInfo.FirstDataSector) / disk.NumberOfSectorsInCluster;
					this.diskInfo.MaxCluster = this.diskInfo.MaxFile + 2;
					diskInfo.MaxSize = this.diskInfo.ClusterSize * this.diskInfo.MaxCluster;
				}

				// Here the media is 0x16, 0x46 or a code with bit 8 set, so the default branch
				// always takes its bit-8 path.
				if (diskInfo.DiskMedia != 0x15) {
					disk.addSector = 16;

					media = diskInfo.DiskMedia;

					switch (media) {
					case 22:
						this.disk.FatIndex = GetIndexFromTrackAndSector (0, 0x0f);
						this.diskInfo.RootDirIndex = GetIndexFromTrackAndSector (1, 1);
						break;
					case 70:
						this.disk.FatIndex = GetIndexFromTrackAndSector (1, 3);
						this.diskInfo.RootDirIndex = GetIndexFromTrackAndSector (1, 7);
						break;
					default:
						

						if ((media & 8) != 0) {

							this.disk.FatIndex = GetIndexFromTrackAndSector (0, 2);

							// Media 26 has its root at track 0 sector 6; other FAT12 images
							// compute it.
							if (diskInfo.DiskMedia == 26) {
								root_track = 0;
								root_sector = 6;
							} else {
								// Root sector = reserved sectors + sectors per FAT * FAT copies +
								// 1, each read as a single byte. For example, 1 + 3 * 2 + 1 = 8
								// with 9 sectors per track gives track 0 sector 8. SectorCount is
								// reused only after MaxFile was computed from it.
								SectorCount = (ushort) (disk.Buffer [718] + disk.Buffer [726] * disk.Buffer [720] + 1);

								root_track = SectorCount / diskInfo.SectorPerTrack;
								root_sector = SectorCount % diskInfo.SectorPerTrack;
							}

							diskInfo.RootDirIndex = GetIndexFromTrackAndSector (root_track, root_sector);
						}

						break;
					}
				} else {
					// The 0x15 image keeps its FAT at a fixed offset of 3584 bytes.
					disk.FatIndex = 3584;
				}

				//-----

				disk.CurrentDirIndex = cluster_to_index (disk.CurrentCluster);

				if ((disk.FatIndex == -1) || (disk.CurrentDirIndex == -1)) {
					イメージを閉じるCToolStripMenuItem_Click (this, EventArgs.Empty);
					return;
				}

				disktop.Tag = disk.CurrentCluster;

				diskInfo.RootDirCluster = disk.CurrentCluster;

				int firstsector;
				int firsttrk;

				media = diskInfo.DiskMedia;

				// The first FAT sector matches the FatIndex chosen above: track 0 sector 2 for
				// FAT12, track 0 sector 15 for 0x16, and track 1 sector 3 for 0x46.
				if ((media & 8) != 0) {
					firstsector = 2;
					firsttrk = 0;
				} else if (media == 22) {
					firstsector = 15;
					firsttrk = 0;
				} else if (media == 70) {
					firstsector = 3;
					firsttrk = 1;
				} else {
					firsttrk = 0;
					firstsector = 15;
				}

				// Holds NumberOfFatUseSector whole sectors, e.g. 2 * 256 = 512 bytes for Hu media.
				disk.FatBuffer = new byte[disk.NumberOfFatUseSector * diskInfo.SectorSize];

				if (diskInfo.DiskMedia != 21) {
					// エントリーセクタ-->FATテーブル切り出し終了地点
					int fatsec_index = 0;

					int true_index;
					int sectors_left = this.disk.NumberOfFatUseSector;

					// The FAT is copied one sector at a time, each located through
					// GetIndexFromTrackAndSector rather than copied as one block.
					while (sectors_left > 0) {
						true_index = GetIndexFromTrackAndSector (firsttrk, firstsector);

						if (true_index == -1) {
							イメージを閉じるCToolStripMenuItem_Click (this, EventArgs.Empty);
							return;
						}

						// true_index must be at least 12 because the byte 12 before the sector
						// data is read next, and the whole sector must fit in the buffer.
						if (true_index < 12 || true_index + diskInfo.SectorSize > this.disk.Buffer.Length)
							return;

						Buffer.BlockCopy (disk.Buffer, true_index, disk.FatBuffer, fatsec_index, diskInfo.SectorSize);

						firstsector++;

						// That byte serves as the number of sectors on the current track; once
						// firstsector passes it, copying continues at sector 1 of the next track.
						if (firstsector > disk.Buffer [(true_index - 12)]) {
							firstsector = 1;
							firsttrk++;
						}

						fatsec_index = diskInfo.SectorSize + fatsec_index;
						sectors_left = sectors_left - 1;
					}
				} else {
					// For 0x15 the FAT is one contiguous 512-byte block, which exactly fills the 2
					// * 256-byte FatBuffer.
					Buffer.BlockCopy (disk.Buffer, disk.FatIndex, disk.FatBuffer, 0, 512);
				}

				disktop.Tag = disk.CurrentCluster;

				treeView1.ImageList = imageList1;
				treeView1.Nodes.Add (disktop);
				// The root node has no parent, so its path is just its text.
				disk.CurrentDirName = disktop.FullPath;
				treeView1.SelectedNode = disktop;

				listView1.Select ();

				diskInfo.Name = filename;

				culc_disksize ();

				Text = String.Concat (filename, " - X1DiskExplorer");


				//  -----read only-----
				if ((File.GetAttributes (filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					// The file's read-only attribute also protects the image, in addition to the
					// header byte.
					diskInfo.ProtectedFlag = true;
				}

				if (diskInfo.ProtectedFlag == true) {
					MessageBox.Show ("このディスクイメージは読み取り専用属性です\n書き込みを禁止します",
						"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}

				iPL起動プログラムの解除ToolStripMenuItem.Enabled = true;
			} finally {
				fs.Close ();
				br.Close ();
			}
		}

		/// <summary>
		/// Depth of nested LOS_entry_search calls while following one cluster chain. It is compared
		/// with MaxCluster to stop a looping chain and is restored in a finally block.
		/// </summary>
		private int losChainDepth;

		/// <summary>
		/// Shows the shared unsupported-format message used by the format checks.
		/// </summary>
		private void ShowOpenErrorDialog()
		{
			MessageBox.Show ("非対応フォーマット", "ディスクイメージを開く", 
				MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Lists the Hu directory at offset in disk.Buffer: up to 16 groups of 8 entries of 32
		/// bytes. Each used entry becomes a listView1 row whose Tag is the entry's start offset,
		/// and subdirectories are added under parent_node. UsedBytes and UsedClusters are reset and
		/// then summed over the entries.
		/// </summary>
		private void Hu_Entry_get(int offset, TreeNode parent_node)
		{
            int image_index=0;
            byte hu_header_byte;
            string ext_string = null;
            ListViewItem item;
            ushort hu_size;
            ushort hu_address;
            int hu_cluster;
            string hu_name = null;
            TreeNode new_node;
            bool entry_end = false;


            ArrayList AL_item = new ArrayList();
            disk.UsedClusters = 0;
            disk.UsedBytes = 0;

            bool HuDirectory = false;

            // When parent_node already has children, subdirectories are not added again, so
            // listing an expanded node does not duplicate its tree nodes.
            if (parent_node.FirstNode != null)
            {
                HuDirectory = true;
            }


            /*
				  --データ読み込みはここから--
			*/
            int entry_set = 0;
            do
            {
                int entry_num = 0;

                do
                {
                    hu_header_byte = disk.Buffer[offset];

                    int entry_start = offset;

                    // --種別バイト--

                    if (hu_header_byte == 0)
                    {
                        // A zero type byte is an empty slot, but it still counts toward the 8
                        // entries of its group.
                        offset = offset + 32;
                    }
                    else
                    {
                        if (hu_header_byte == 255)	//	FFh 255 / 0xFF が見つかったら
                        {
                            // 0xFF ends the directory; this leaves the inner loop, and the outer
                            // loop stops on entry_end.
                            entry_end = true;
                            break;
                        }

                        // The type bits are tested in order and a later bit wins: with bits 1 and
                        // 4 both set, the entry shows as Asc with image 3.
                        if ((hu_header_byte & 1) != 0)
                        {
                            ext_string = "Bin";
                            image_index = 1;
                        }
                        if ((hu_header_byte & 2) != 0)
                        {
                            ext_string = "Bas";
                            image_index = 2;
                        }
                        if ((hu_header_byte & 4) != 0)
                        {
                            ext_string = "Asc";
                            image_index = 3;
                        }

                        // Layout from the entry start s: type at s, name from s+1, size at s+18,
                        // address at s+20, the value shown as timestamp at s+22, and date bytes
                        // from s+24. The weekday is the low nibble of s+25, the cluster comes from
                        // s+30 and s+31, and the entry ends at s+32.
                        offset = offset + 1;	//	次のバイト
                        hu_name = process_hu_name (offset);

                        offset = offset + 17;

                        hu_size = BitConverter.ToUInt16 (disk.Buffer, offset); // 2 バイト

                        offset = offset + 2;

                        hu_address = BitConverter.ToUInt16 (disk.Buffer, offset); // 2 バイト

                        offset = offset + 2;

                        //--timestamp

                        ushort timestamp;
                        timestamp = BitConverter.ToUInt16 (disk.Buffer, offset); // 2 バイト

                        offset = offset + 2;

                        string hu_time = Get_Hu_timestamp (offset);

                        offset = offset + 1;

                        // -- weekday --

                        string week_day = GetWeekOfDay ((byte) (disk.Buffer [offset] & 15));

                        offset = offset + 4;

                        // Cluster = byte at s+30 plus byte at s+31 times 128, e.g. 0x05 and 0x01
                        // give 133.
                        hu_cluster = disk.Buffer [(offset + 1)] + disk.Buffer [(offset + 2)] * 128;

                        offset = offset + 2;

                        // Only clusters 2 to MaxCluster-1 are accepted; any other value makes the
                        // image view-only.
                        if (hu_cluster > 1 && hu_cluster <= diskInfo.MaxCluster - 1) {
    
                            if ((hu_header_byte & 128) != 0) {
								ext_string = "<DIR>";

								// Directories are listed with a fixed 4096-byte size, one cluster.
								hu_size = 4096;
								image_index = 4;
							}

							if ((hu_header_byte & 16) != 0) {
								// Bit 16 moves the icon 5 places further in the image list.
								image_index += 5;
							}

							if ( ((hu_header_byte & 128) != 0 ) && ( !HuDirectory ) ) {

                                new_node = new TreeNode (hu_name, 0, 1);
								new_node.Tag = hu_cluster;

								sub_directory_get (new_node, 
									cluster_to_index (hu_cluster));

								parent_node.Nodes.Add (new_node);
							}

							// A recorded size of 0 is recomputed from the FAT chain. If that also
							// gives 0 the image becomes view-only, and the message appears only
							// once because the flag is tested first.
							if (hu_size == 0) {
								hu_size = (ushort) Get_size_zero_asc (hu_cluster, hu_header_byte);

								if (!diskInfo.ViewOnlyFlag && hu_size == 0) {
									MessageBox.Show (
										"Entryが破損している可能性があります\nファイル閲覧のみ許可します",
										"ファイルの書き込み", MessageBoxButtons.OK, MessageBoxIcon.Hand);
									diskInfo.ViewOnlyFlag = true;
								}
							}
						} else {
							// The warning appears only while the image is still writable; later
							// bad entries just keep the flag set.
							if (!diskInfo.ViewOnlyFlag) {
								//	ファイル名が 32 未満 空チェック 
								if (hu_name [0] < 32) {
									hu_name = "$$$$$$$$$$$$.$$$";
								}

								//		現時点ではファイル名が壊れた説がつよい
								string text = "'";
								
                                MessageBox.Show (
									string.Concat (text, hu_name, text,
									"のクラスタ情報が不正です。エントリー破損の可能性があります" +
									"\nディスクイメージの閲覧のみ許可します。"), 
									"", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}

							diskInfo.ViewOnlyFlag = true;
						}


                        item = new ListViewItem (hu_name, image_index);

                        if ((hu_header_byte & 128) != 0){
                            item.SubItems.Add (""); // ディレクトリだったら ""
                        } else {
                            item.SubItems.Add (String.Format (disk.AdressPrintFormat, hu_size));
                        }

                        item.SubItems.Add (ext_string);	//	拡張子 " lis"
												item.SubItems.Add (hu_time);
												item.SubItems.Add (week_day);
												item.SubItems.Add (String.Format (disk.AdressPrintFormat, hu_address));
												item.SubItems.Add (String.Format (disk.AdressPrintFormat, timestamp));
												item.SubItems.Add (String.Format (disk.AdressPrintFormat, hu_cluster));

												item.Tag = entry_start;
												AL_item.Add (item);

												// Moves offset from s+31 to s+32, the start of the
												// next entry.
												offset = offset + 1;

                        disk.UsedBytes = hu_size + disk.UsedBytes;

                        // Clusters count as the size rounded up to 4096: 5000 gives (4999 >> 12) +
                        // 1 = 2, and a size of 0 gives (-1 >> 12) + 1 = 0.
                        disk.UsedClusters = ((hu_size - 1 >> 12) + disk.UsedClusters) + 1;
                    }

                    entry_num += 1;
                }
                while (entry_num < 8);

                if (entry_end)
                    break;

                //	d88 512Bセクタのときは、16バイト加算
                if (diskInfo.DiskMedia != 21) {
                    // Except on media 0x15, 16 bytes are skipped after every 8 entries (256
                    // bytes).
                    offset = offset + 16;
                }

                entry_set += 1;
            }
            while (entry_set < 16);

			listView1.Items.AddRange ((ListViewItem[]) AL_item.ToArray (typeof (ListViewItem)));

			// Setting the sorter sorts the rows once; clearing it afterwards keeps later additions
			// unsorted.
			listView1.ListViewItemSorter = lvwColumnSorter;
			listView1.ListViewItemSorter = null;

			culc_empty_cluster ();
		}

		/// <summary>
		/// Formats the five date bytes at index as year/month/day hour:minute:00. Year and day are
		/// printed as two hex digits, so their stored digits appear as written. The month is the
		/// high nibble of its byte shown as two decimal digits, and hour and minute are hex without
		/// padding.
		/// </summary>
		private string Get_Hu_timestamp(int index)
		{
			StringBuilder stringBuilder = new StringBuilder (26);

			int year = disk.Buffer [index];
			index = index + 1;

			int month = disk.Buffer [index];
			index = index + 1;

			int day = disk.Buffer [index];
			index = index + 1;

            int hour = disk.Buffer[index];
            int minute = disk.Buffer[index + 1];

			stringBuilder.Length = 0;

			// The century is 19 only for year bytes 0x82 to 0x99, where (year + 126) & 0xff falls
			// in 0..23. For example, 0x85 gives 1985 and 0x05 gives 2005.
			if (((year + 126) & 0xff) > 23) {
				stringBuilder.Append ("20");
			} else {
				stringBuilder.Append ("19");
			}

			stringBuilder.Append (String.Format ("{0,2:X2}", year)).Append ("/").Append (String.Format ("{0,2:D2}", month >> 4)).Append ("/").Append (String.Format ("{0,2:X2}", day)).Append (" ").Append (Convert.ToString (hour, 16)).Append (":").Append (Convert.ToString (minute, 16)).Append (":00");

			return stringBuilder.ToString ();
		}


		/// <summary>
		/// Derives a file size from its FAT chain when the entry records 0. Each next-cluster
		/// number is split into a low byte at fat_page + n and a high byte 0x80 further on. A low
		/// byte with bit 7 set ends the chain and fixes how much of the last cluster counts. Bas
		/// and Asc files are trimmed at the last 0x1A byte, and a broken or looping chain returns
		/// 0.
		/// </summary>
		private int Get_size_zero_asc(int hu_cluster, byte hu_type)
		{
			// Starts at -0x1000 so that each step adds a whole cluster and the first step brings
			// it to 0; the last cluster's share is added after the loop.
			int hu_size_calcd = -0x1000;

			int cluster_n;

			int last_byte;

			int[] hu_trk_sec;

			byte fat_low = (byte)(hu_cluster & 0x7f);
			byte fat_high = (byte)(hu_cluster >> 0x7);
			int fat_page = 0;
			int count = 0;

            while (true)
			{
                // cluster_n keeps the current cluster, so when the loop ends it names the last
                // cluster of the chain.
                cluster_n = fat_high * 0x80 + fat_low;

				fat_low = Buffer.GetByte(disk.FatBuffer, fat_low + fat_page);
				fat_high = Buffer.GetByte(disk.FatBuffer, fat_page + fat_low + 0x80);

				// A high byte of 0x8f is read as 0, and a high byte of 1 moves the next lookup to
				// the second 0x80-byte page.
				if (fat_high == 0x8f)
				{
					fat_high = 0;
				}

				if (fat_high == 0x1)
				{
					fat_page = 0x80;
				}
				else
				{
					fat_page = 0;
				}

				// A next value of 0 means a free or broken chain, so the size is 0.
				if (fat_low + fat_high == 0)
				{
					return 0;
				}
				else
				{
					hu_size_calcd = hu_size_calcd + 0x1000;
					count = count + 1;
					// More steps than MaxCluster can only come from a loop; count is reset to 0 to
					// signal it below.
					if (count > diskInfo.MaxCluster)
					{
						count = 0;
						break;
					}

					if ((fat_low & 0x80) != 0)
						break;
				}
			}

			if (count == 0) {
				MessageBox.Show ("クラスタチェーンがループしています\nディスクイメージの閲覧のみ許可します。",
					"", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				diskInfo.ViewOnlyFlag = true;
				return 0;
			}

			// For example, a chain of two clusters ending in 0x83: 0x1000 from the loop plus (0x83
			// - 127) * 256 = 1024 gives 5120 bytes.
			hu_size_calcd = (fat_low - 127) * 256 + hu_size_calcd;

			hu_trk_sec = GetTrackAndSectorAndFromCluster (cluster_n);

			// Steps to the last used sector of the final cluster, carrying into the next track
			// when the sector passes NumberOfSectorsInCluster; last_byte is that sector's final
			// byte.
			hu_trk_sec [1] = (fat_low & 0x7f) + hu_trk_sec [1];

			if (hu_trk_sec [1] > disk.NumberOfSectorsInCluster) {
				hu_trk_sec [0] = hu_trk_sec [0] + 1;
				hu_trk_sec [1] = hu_trk_sec [1] - disk.NumberOfSectorsInCluster;
			}

			last_byte = GetIndexFromTrackAndSector (hu_trk_sec [0], hu_trk_sec [1]) + 255;
		
			// For type bits 2 or 4 (Bas, Asc), the bytes after the last 0x1A in that sector are
			// subtracted: a 0x1A three bytes before the end removes 3. If none is found within 256
			// bytes, nothing is removed.
			if ((hu_type & 0x06) != 0) {

                count = 0;
				int index2 = last_byte;

				while (Buffer.GetByte (disk.Buffer, index2) != 0x1a) {
					count = count + 1;
					index2 = index2 - 1;

					if (count >= 256)
						break;
				}

				if (count == 256)
					count = 0;

				hu_size_calcd = hu_size_calcd - count;
			}

			return hu_size_calcd;
		}


		/// <summary>
		/// Resets the usage totals, lists the directory starting at cluster_n (0 for the root),
		/// then sorts once the same way Hu_Entry_get does.
		/// </summary>
		private void LOS_Entry_get(int cluster_n, TreeNode parent_node)
		{
			disk.UsedBytes = 0;
			disk.UsedClusters = 0;

			LOS_entry_search (cluster_n, parent_node);

			listView1.ListViewItemSorter = lvwColumnSorter;
			listView1.ListViewItemSorter = null;
		}

        /// <summary>
        /// Lists one directory cluster, or the whole root area for cluster 0, then follows the FAT
        /// to the next cluster by calling itself. When the fAT12をLosAngelsとして開く item is checked,
        /// two extra address fields are read per entry. If GetLosAdress returns 0xffffffff, that
        /// item is unchecked, the list is cleared and the scan restarts.
        /// </summary>
        private void LOS_entry_search(int cluster_n, TreeNode parent_node)
		{
			uint LOS_size = 0, LOSAdress = 0, LOSAdress2 = 0;

            int entry_position;
            int entry_start;

            ListViewItem item;

            byte losheaderbyte;
			string ext_string=null;

			ushort losCluster;
			TreeNode new_node;

			int sector_count;
			int sec_index;
			int n_entry;
			string LOS_name = null;
			byte losheaderbyte2;
			byte losheaderbyte3;
			int image_index;
			string LOS_Timestamp;
			bool entry_end = false;

			ArrayList listView_Item = new ArrayList();

			// A subdirectory cluster spans NumberOfSectorsInCluster sectors, while the root spans
			// NumberOfRootEntrySpreadSector.
			if (cluster_n != 0) {
				sector_count = disk.NumberOfSectorsInCluster;

				GetFatDosValueFromCluster (cluster_n);
			} else {
				sector_count = disk.NumberOfRootEntrySpreadSector;
			}

			bool LosDirectory = false;

            if (parent_node.FirstNode != null)
            {
				LosDirectory = true;
            }


        // 再帰処理を施している部分、セクタ参照の部分
			while (true) {

				// Recomputed each pass, so a restart without the address fields begins again at
				// the cluster's first byte.
				entry_position = cluster_to_index (cluster_n);

				sec_index = 0;

				//  Number of entry spread per sector
				if (0 < sector_count) {
					
					do {
						n_entry = 0;

						if (0 < disk.NumberOfEntryInSector) {
							
							do {
								losheaderbyte = disk.Buffer [entry_position];

								if (losheaderbyte == 0) {
									entry_end = true;
									break;
								}

								entry_start = entry_position;

								// Entries starting with 229 or 46 are skipped whole. Others are
								// read from start s: name, attribute at s+11, address fields at
								// s+12 to s+21, timestamp at s+22, cluster at s+26 and size at
								// s+28.
								if (losheaderbyte != 229 && losheaderbyte != 46) {
																		
									LOS_name = process_hu_name (entry_position);

									entry_position = entry_position + 11;

									losheaderbyte = disk.Buffer [entry_position];

									entry_position = entry_position + 1;

									if (fAT12をLosAngelsとして開くToolStripMenuItem.Checked) {

										LOSAdress = (uint)GetLosAdress (entry_position);

										if (LOSAdress == 0xffffffff)
											break;

										entry_position = entry_position + 4;

										losheaderbyte3 = disk.Buffer [entry_position];

										entry_position = entry_position + 1;

										LOSAdress2 = (uint)GetLosAdress (entry_position);

										if (LOSAdress2 == 0xffffffff)
											break;
									} else {
										LOSAdress = 0;
										losheaderbyte3 = 0;
										// Without the address fields, s+12 to s+16 is skipped and
										// both address columns show "---".
										entry_position = entry_position + 5;
										LOSAdress2 = 0;
									}

									entry_position = entry_position + 5;	// セクタ終端位置

									LOS_Timestamp = Get_LOS_timestamp (entry_position);

									entry_position = entry_position + 4;
									losCluster = BitConverter.ToUInt16 (disk.Buffer, entry_position);
									entry_position = entry_position + 2;

									losheaderbyte2 = (byte)(losheaderbyte & 16);

									// Attribute bit 16 marks a directory shown with size 1024; bit
									// 4 marks a system file, and bit 2 moves the icon 5 places.
									if (losheaderbyte2 != 0) {
										ext_string = "<DIR>";
										LOS_size = 1024;
										image_index = 4;
									} else {
										image_index = 0;

										if ((losheaderbyte & 4) != 0) {
											ext_string = "システム ファイル";
										} else if (losheaderbyte3 == 160 && fAT12をLosAngelsとして開くToolStripMenuItem.Checked) {
											ext_string = "LAバイナリ";
										} else {
											ext_string = "ファイル";
										}
									}

									if ((losheaderbyte & 2) != 0) {
										image_index += 5;
									}

									// Only an attribute of exactly 16 adds a tree node and
									// recurses; every other attribute reads the size field at
									// s+28.
									if (losheaderbyte == 16) {
										if (!LosDirectory && disk.Buffer [entry_position - 28] != 46) {
											new_node = new TreeNode (LOS_name, 0, 1);
											new_node.Tag = (int)losCluster;
											sub_directory_get (new_node, cluster_to_index (losCluster));

											parent_node.Nodes.Add (new_node);
										}
									} else {
										LOS_size = BitConverter.ToUInt32 (disk.Buffer, entry_position);
									}
									
									item = new ListViewItem (LOS_name, image_index);

									if (losheaderbyte2 != 0) {
										item.SubItems.Add ("");
									} else {
										item.SubItems.Add (String.Format (disk.AdressPrintFormat, LOS_size));
									}

									item.SubItems.Add (ext_string);
									item.SubItems.Add (LOS_Timestamp);
									item.SubItems.Add ("---");

									if (fAT12をLosAngelsとして開くToolStripMenuItem.Checked) {
										item.SubItems.Add (String.Format (disk.AdressPrintFormat, LOSAdress));
										item.SubItems.Add (String.Format (disk.AdressPrintFormat, LOSAdress2));
									} else {
										item.SubItems.Add ("---");
										item.SubItems.Add ("---");
									}

									item.SubItems.Add (String.Format (disk.AdressPrintFormat, losCluster));
									item.Tag = entry_start;

									listView1.Items.Add (item);

									// Moves from s+28 to s+32, the next entry.
									entry_position = entry_position + 4;
									disk.UsedBytes = disk.UsedBytes + (int)LOS_size;

									// Clusters count as the size rounded up to 1024: 3000 gives
									// (2999 >> 10) + 1 = 3.
									disk.UsedClusters = ((int)LOS_size - 1 >> 10) + disk.UsedClusters + 1;

								}

								//   --------------   LOSAngeles End -----------------
								else {
									entry_position = entry_position + 32;
								}

								++n_entry;
							} while (n_entry < disk.NumberOfEntryInSector);
						}

						if (entry_end || LOSAdress == 0xffffffff || LOSAdress2 == 0xffffffff)
							break;

						// 16 bytes are skipped after each sector's entries.
						entry_position = entry_position + 16;

						++sec_index;
					} while (sec_index < sector_count);
				}

				if (entry_end)
					break;

				// Leaves the loop unless an address was rejected, in which case the scan repeats
				// without the address fields.
				if (LOSAdress != 0xffffffff && LOSAdress2 != 0xffffffff)
					break;

				fAT12をLosAngelsとして開くToolStripMenuItem.Checked = false;
				listView1.Items.Clear ();
			}

			if (!entry_end) {
				// Reached only when no 0 byte ended the directory inside this cluster, so the
				// listing goes on in the next cluster.
				if (cluster_n < 0x2 || cluster_n > diskInfo.MaxCluster - 1) {

					if (!diskInfo.ViewOnlyFlag) {
						string text = "'";
						MessageBox.Show (string.Concat (text, LOS_name, text, "のクラスタ情報が不正です。エントリー破損の可能性があります" + "\nディスクイメージの閲覧のみ許可します。"), "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					diskInfo.ViewOnlyFlag = true;
				}

				if (cluster_n != 0x0) {
					cluster_n = (ushort)GetFatDosValueFromCluster (cluster_n);
				} else {
					// The root area has no FAT chain, so it ends with 4095, which stops the walk.
					cluster_n = 4095;
				}

				if (cluster_n != 4095) //EOFビットフィールド
				{
					// Each further cluster raises losChainDepth; beyond MaxCluster the chain
					// counts as a loop and the image becomes view-only. The finally restores the
					// depth even if a nested call throws.
					if (losChainDepth >= diskInfo.MaxCluster) {
						MessageBox.Show ("クラスタチェーンがループしています\nディスクイメージの閲覧のみ許可します。",
							"", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						diskInfo.ViewOnlyFlag = true;
					} else {
						losChainDepth++;
						try {
							LOS_entry_search (cluster_n, parent_node);
						} finally {
							losChainDepth--;
						}
					}
				}
			}

            listView1.Items.AddRange ((ListViewItem[]) listView_Item.ToArray (typeof (ListViewItem)));

			listView1.ListViewItemSorter = lvwColumnSorter;
			listView1.ListViewItemSorter = null;

			culc_empty_cluster ();
		}
    }
}
