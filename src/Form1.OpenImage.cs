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
			int entry_postion = 0;
			ushort MachineSectorSize = 0;

			//		--表示初期化--
			listView1.Items.Clear();

			byte diskmedia2d;
			byte[] byte167;
			int index;
			int hu_track;
			int hu_sec_size;
			int hu_sec_n;
			uint track_index;

			byte all_sector_size = 0;

            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);

			System.IO.BinaryReader br = new System.IO.BinaryReader(fs);

			try {
				// 読み込みでバッファが置き換わるので、開いているイメージは先に閉じる
				if (diskInfo.OpenedFlag)
					イメージを閉じるCToolStripMenuItem_Click (this, EventArgs.Empty);

				this.diskInfo.ProtectedFlag = false;
				this.diskInfo.ViewOnlyFlag = false;

				diskInfo.Size = (int) fs.Length;

				disk.Buffer = new byte[diskInfo.Size];

				//	 --ディスクデータ領域に読み込む --
				disk.Buffer = br.ReadBytes (diskInfo.Size);

				//-- DiskInfoに情報を書き込み--

				DiskInfo diskinfo2d = this.diskInfo;

				int diskInfoSize = diskinfo2d.Size;

				//----------------

				// d88 or 2d check

				if (diskInfoSize < 688) {
					MessageBox.Show ("非対応ファイル形式\n(対応ディスクイメージは*.2Dか*.d88)",
						"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);

					return;

				} else if (diskInfoSize == 327680) {
					diskinfo2d.DiskMedia = 0x15;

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
					diskinfo2d.DiskMedia = (byte) disk.Buffer [0x1B];

					if (diskinfo2d.DiskMedia == 0x00) {
						diskinfo2d.DiskMedia = 0x12;
					} else if (diskinfo2d.DiskMedia == 0x10) {
						diskinfo2d.DiskMedia = 0x22;
					} else if (diskinfo2d.DiskMedia == 0x20) {
						diskinfo2d.DiskMedia = 0x42;
					} else {
						ShowOpenErrorDialog ();
						return;
					}
				}

				diskmedia2d = diskinfo2d.DiskMedia;

				//-----------------

				hu_track = (int) (System.BitConverter.ToUInt32 (disk.Buffer, 36));

				if (diskmedia2d != 0x15 && hu_track > diskinfo2d.Size) {
					MessageBox.Show ("非対応ファイル形式\nd88トラックヘッダが破損している可能性があります",
						"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				//----------------d88 2e2b 

				if (diskmedia2d == 18) {
					this.diskInfo.MaxTracks = 80;
					byte167 = disk.Buffer;

					if (hu_track < 0 || hu_track + 4 >= byte167.Length) {
						ShowOpenErrorDialog ();
						return;
					}
					byte mc167 = byte167[hu_track + 3];

					//	d2 = 0x2380, 320KB  d2hc = 0x12,00
					//  d2 [0x003] : 0x01
					//     [0x004] : 0x10

					if (mc167 == 1 && byte167[hu_track + 4] == 0x10) {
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
					} else if (mc167 == 2 && byte167[hu_track + 4] == 0x09) {
						MachineSectorSize = 720;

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
				} else if (diskmedia2d == 34 || diskmedia2d == 66) {
					hu_track = 704;
					byte167 = disk.Buffer;

					//	[704] jump命令?
					if (byte167 [704] == 235) {
						diskinfo2d.DiskMedia = (byte) (diskmedia2d | 8);

						MachineSectorSize = (ushort) BitConverter.ToUInt16 (disk.Buffer, 723);

						this.disk.NumberOfSectorsInCluster = (byte) this.disk.Buffer [717];

						this.diskInfo.SectorSize = (ushort) BitConverter.ToUInt16 (disk.Buffer, 715);
						this.diskInfo.ClusterSize = (disk.Buffer [717] * this.diskInfo.SectorSize);
						this.disk.NumberOfEntryInSector = diskInfo.SectorSize / 32;

						//   1seg の 一番端、真ん中、真ん中以外かをみて、
						//   SecPerTrck = 16, 8, 9,

						this.diskInfo.SectorPerTrack = (ushort) (BitConverter.ToUInt16 (disk.Buffer, 728));
						this.diskInfo.MaxTracks = MachineSectorSize / this.diskInfo.SectorPerTrack;

						this.disk.CurrentCluster = 0;

						this.disk.NumberOfFatUseSector = (ushort) BitConverter.ToUInt16 (disk.Buffer, 726);

						if (Unlock2DD2HD == false) {
							MessageBox.Show ("2DDまたは2HDのFAT12フォーマットディスクは閲覧のみです",
								"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							diskInfo.ViewOnlyFlag = true;
						}
					} else if (diskmedia2d == 0x42) {
					
						hu_track = (int) 688;
						byte[] byte2 = disk.Buffer;

						if (byte2 [691] == 1 && byte2 [692] == 0x1A) {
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

				diskmedia2d = diskinfo2d.DiskMedia;

				if (diskmedia2d != 21) {

					int index_pos = 0;

					if (0 < diskInfo.MaxTracks) {
						int index36 = 32;
						do {
							diskInfo.TrackIndex [index_pos] = BitConverter.ToUInt32 (disk.Buffer, index36);
							track_index = this.diskInfo.TrackIndex [index_pos];

							if (track_index > this.diskInfo.Size - 4 || 1 > track_index) {
								MessageBox.Show ("非対応フォーマット\n(d88ヘッダーが破損している可能性があります)",
									"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return;
							}

							all_sector_size |= (byte) (disk.Buffer [(int) track_index + 3]);

							index_pos++;
							index36 += 4;
						} while (index_pos < diskInfo.MaxTracks);
					}

					// 2^8 - 4 = 252; セクタ長が256以上
					if ((all_sector_size & 0xfc) != 0) {
						// 256 = 2^8
						MessageBox.Show ("非対応フォーマット\n(セクター長が不正です)",
							"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}

					diskmedia2d = diskInfo.DiskMedia;

					if ((diskmedia2d & 0x0c) == 0) {
						MessageBox.Show ("非対応フォーマット\n(対応フォーマットはHuBASICかFAT12です)",
							"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}

				} // 327680

				if (diskmedia2d == 26 && disk.Buffer [1232] != 0xfd) {
					MessageBox.Show ("FAT12のメディア情報が不正です", "ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				//--------------------------

				if ((diskmedia2d & 4) != 0) {
					if ((diskmedia2d & 0x10) != 0) {
						hu_track = GetIndexFromTrackAndSector (0, 0x0f) + 0x50;

						entry_postion = hu_track + 0x30;

					} else if ((diskmedia2d & 0x40) != 0) {
						hu_track = GetIndexFromTrackAndSector (1, 4) + 122;

						entry_postion = hu_track + 5;
					}

					if (hu_track < entry_postion) {
						byte167 = disk.Buffer;

						do {
							index = hu_track;

							if (byte167 [index] != 143) {
								MessageBox.Show ("非対応フォーマット\n(対応フォーマットはHuBASICかFAT12です)",
									"ディスクイメージを開く", MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return;
							}

							++hu_track;
						} while (hu_track < entry_postion);
									
					}

				}

				//------------------

				if (disk.Buffer [26] == 1) {
					diskInfo.ProtectedFlag = true;
				}

				diskInfo.OpenedFlag = true;

				イメージを閉じるCToolStripMenuItem.Enabled = true;
				全て選択ToolStripMenuItem.Enabled = true;

				checkClipBoard ();

				//------------------

				imageList1.Images.RemoveAt (2);
				Icon fileicon = Icon.ExtractAssociatedIcon (filename);

				imageList1.Images.Add (fileicon);

				treeView1.Nodes.Clear ();
				RenewRecentFile (filename, 0);

				TreeNode disktop = new TreeNode (new System.IO.FileInfo (filename).Name, 2, 2);

				if ((diskInfo.DiskMedia & 4) != 0) {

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
					
					this.disk.LengthName = 8;
					this.disk.LengthNameExt = 11;
					this.disk.MarkEntryEnd = 0;

					if (diskInfo.DiskMedia != 26) {
						this.diskInfo.EntryStartSector = (int) BitConverter.ToUInt16 (disk.Buffer, 718) + this.disk.Buffer [720] * this.disk.NumberOfFatUseSector;

						diskInfo.TrackSize = diskInfo.SectorPerTrack * diskInfo.SectorSize;

						int SecSize = this.diskInfo.SectorSize;
						this.disk.NumberOfRootEntrySpreadSector = (SecSize - 1 + ((int) BitConverter.ToUInt16 (disk.Buffer, 721)) * 32) / SecSize;
					}

					diskInfo.FirstDataSector = this.diskInfo.EntryStartSector + this.disk.NumberOfRootEntrySpreadSector;

					this.diskInfo.MaxFile = (MachineSectorSize - diskInfo.FirstDataSector) / disk.NumberOfSectorsInCluster;
					this.diskInfo.MaxCluster = this.diskInfo.MaxFile + 2;
					diskInfo.MaxSize = this.diskInfo.ClusterSize * this.diskInfo.MaxCluster;
				}

				if (diskInfo.DiskMedia != 0x15) {
					disk.addSector = 16;

					diskmedia2d = diskInfo.DiskMedia;

					switch (diskmedia2d) {
					case 22:
						this.disk.FatIndex = GetIndexFromTrackAndSector (0, 0x0f);
						this.diskInfo.RootDirIndex = GetIndexFromTrackAndSector (1, 1);
						break;
					case 70:
						this.disk.FatIndex = GetIndexFromTrackAndSector (1, 3);
						this.diskInfo.RootDirIndex = GetIndexFromTrackAndSector (1, 7);
						break;
					default:
						

						if ((diskmedia2d & 8) != 0) {

							this.disk.FatIndex = GetIndexFromTrackAndSector (0, 2);

							DiskInfo di3 = this.diskInfo;

							if (di3.DiskMedia == 26) {
								hu_sec_size = 0;
								hu_sec_n = 6;
							} else {
								byte[] byte5 = disk.Buffer;

								MachineSectorSize = (ushort) ((int) byte5 [718] + ((int) byte5 [726] * (int) byte5 [720]) + 1);

								hu_sec_size = MachineSectorSize / di3.SectorPerTrack;
								hu_sec_n = MachineSectorSize % di3.SectorPerTrack;
							}

							diskInfo.RootDirIndex = GetIndexFromTrackAndSector (hu_sec_size, hu_sec_n);
						}

						break;
					}
				} else {
					disk.FatIndex = 3584;
				}

				//-----

				disk.CurrentDirIndex = cluster_to_index (disk.CurrentCluster);

				Disk dd2 = this.disk;

				if ((dd2.FatIndex == -1) || (dd2.CurrentDirIndex == -1)) {
					イメージを閉じるCToolStripMenuItem_Click (this, EventArgs.Empty);
					return;
				}

				disktop.Tag = dd2.CurrentCluster;

				diskInfo.RootDirCluster = disk.CurrentCluster;

				DiskInfo di4 = this.diskInfo;

				int firstsector;
				int firsttrk;

				diskmedia2d = di4.DiskMedia;

				if ((diskmedia2d & 8) != 0) {
					firstsector = 2;
					firsttrk = 0;
				} else if (diskmedia2d == 22) {
					firstsector = 15;
					firsttrk = 0;
				} else if (diskmedia2d == 70) {
					firstsector = 3;
					firsttrk = 1;
				} else {
					firsttrk = 0;
					firstsector = 15;
				}

				dd2 = this.disk;

				ulong f_len = (ulong)(dd2.NumberOfFatUseSector * di4.SectorSize);
				dd2.FatBuffer = new byte[f_len];

				if (diskInfo.DiskMedia != 21) {
					// エントリーセクタ-->FATテーブル切り出し終了地点
					int fatsec_index = 0;

					int true_index;
					int loopend2 = this.disk.NumberOfFatUseSector;

					while (loopend2 > 0) {
						true_index = GetIndexFromTrackAndSector (firsttrk, firstsector);

						if (true_index == -1) {
							イメージを閉じるCToolStripMenuItem_Click (this, EventArgs.Empty);
							return;
						}

						if (true_index < 12 || true_index + di4.SectorSize > this.disk.Buffer.Length)
							return;

						dd2 = this.disk;

						Buffer.BlockCopy (dd2.Buffer, true_index, dd2.FatBuffer, fatsec_index, di4.SectorSize);

						firstsector++;

						dd2 = this.disk;

						if (firstsector > dd2.Buffer [(true_index - 12)]) {
							firstsector = 1;
							firsttrk++;
						}

						fatsec_index = di4.SectorSize + fatsec_index;
						loopend2 = loopend2 - 1;
					}
				} else {
					dd2 = this.disk;

					int f_sec = dd2.FatIndex;

					Buffer.BlockCopy (dd2.Buffer, f_sec, dd2.FatBuffer, 0, 512);
				}

				disktop.Tag = disk.CurrentCluster;

				treeView1.ImageList = imageList1;
				treeView1.Nodes.Add (disktop);
				disk.CurrentDirName = disktop.FullPath;
				treeView1.SelectedNode = disktop;

				listView1.Select ();

				diskInfo.Name = filename;

				culc_disksize ();

				Text = String.Concat (filename, " - X1DiskExplorer");


				//  -----read only-----
				if ((File.GetAttributes (filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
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

		private int losChainDepth;

		private void ShowOpenErrorDialog()
		{
			MessageBox.Show ("非対応フォーマット", "ディスクイメージを開く", 
				MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private void Hu_Entry_get(int offset, TreeNode parent_node)
		{
            int ext_liststoreIty=0;
            byte hu_header_byte;
            string ext_string = null;
            ListViewItem item;
            ushort hu_size;
            ushort hu_address;
            int hu_cluster;
            Disk dd;
            string hu_name = null;
            TreeNode new_node;
            bool entry_end = false;


            ArrayList AL_item = new ArrayList();
            disk.UsedClusters = 0;
            disk.UsedBytes = 0;

            bool HuDirectory = false;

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
                        offset = offset + 32;
                    }
                    else
                    {
                        if (hu_header_byte == 255)	//	FFh 255 / 0xFF が見つかったら
                        {
                            entry_end = true;
                            break;
                        }

                        if ((hu_header_byte & 1) != 0)
                        {
                            ext_string = "Bin";
                            ext_liststoreIty = 1;
                        }
                        if ((hu_header_byte & 2) != 0)
                        {
                            ext_string = "Bas";
                            ext_liststoreIty = 2;
                        }
                        if ((hu_header_byte & 4) != 0)
                        {
                            ext_string = "Asc";
                            ext_liststoreIty = 3;
                        }

                        offset = offset + 1;	//	次のバイト
                        hu_name = process_hu_name (offset);

                        offset = offset + 17;

                        hu_size = (ushort) BitConverter.ToUInt16 (disk.Buffer, offset); // 2 バイト

                        offset = offset + 2;

                        hu_address = BitConverter.ToUInt16 (disk.Buffer, offset); // 2 バイト

                        offset = offset + 2;

                        //--timestamp

                        ushort timestamp;
                        byte[] byte1;

                        timestamp = BitConverter.ToUInt16 (disk.Buffer, offset); // 2 バイト

                        offset = offset + 2;

                        string hu_time = Get_Hu_timestamp (offset);

                        offset = offset + 1;

                        // -- weekday --

                        byte1 = disk.Buffer;

                        string str = GetWeekOfDay ((byte) (byte1 [offset] & 15));

                        offset = offset + 4;

                        hu_cluster = byte1 [(offset + 1)] + byte1 [(offset + 2)] * 128;

                        offset = offset + 2;

                        if (hu_cluster > 1 && hu_cluster <= diskInfo.MaxCluster - 1) {
    
                            if ((hu_header_byte & 128) != 0) {
								ext_string = "<DIR>";

								hu_size = 4096;
								ext_liststoreIty = 4;
							}

							if ((hu_header_byte & 16) != 0) {
								ext_liststoreIty += 5;
							}

							if ( ((hu_header_byte & 128) != 0 ) && ( !HuDirectory ) ) {

                                new_node = new TreeNode (hu_name, 0, 1);
								new_node.Tag = hu_cluster;

								sub_directory_get (new_node, 
									cluster_to_index (hu_cluster));

								parent_node.Nodes.Add (new_node);
							}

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


                        item = new ListViewItem (hu_name, ext_liststoreIty);

                        if ((hu_header_byte & 128) != 0){
                            item.SubItems.Add (""); // ディレクトリだったら ""
                        } else {
                            item.SubItems.Add (String.Format (disk.AdressPrintFormat, hu_size));
                        }

                        item.SubItems.Add (ext_string);	//	拡張子 " lis"
												item.SubItems.Add (hu_time.ToString());
												item.SubItems.Add (str.ToString());
												item.SubItems.Add (String.Format (disk.AdressPrintFormat, hu_address));
												item.SubItems.Add (String.Format (disk.AdressPrintFormat, timestamp));
												item.SubItems.Add (String.Format (disk.AdressPrintFormat, hu_cluster));

												item.Tag = entry_start;
												AL_item.Add (item);

												offset = offset + 1;

                        dd = disk;
                        dd.UsedBytes = hu_size + dd.UsedBytes;

                        dd = disk;
                        dd.UsedClusters = ((hu_size - 1 >> 12) + dd.UsedClusters) + 1;
                    }

                    entry_num += 1;
                }
                while (entry_num < 8);

                if (entry_end)
                    break;

                //	d88 512Bセクタのときは、16バイト加算
                if (diskInfo.DiskMedia != 21) {
                    offset = offset + 16;
                }

                entry_set += 1;
            }
            while (entry_set < 16);

			listView1.Items.AddRange ((ListViewItem[]) AL_item.ToArray (typeof (ListViewItem)));

			listView1.ListViewItemSorter = lvwColumnSorter;
			listView1.ListViewItemSorter = null;

			culc_empty_cluster ();
		}

		private string Get_Hu_timestamp(int index)
		{
			StringBuilder stringBuilder = new StringBuilder (26);

			int second1 = disk.Buffer [index];
			index = index + 1;

			byte[] byte10 = disk.Buffer;
			int minute1 = (int) byte10 [index];
			index = index + 1;

			int hour1 = (int) byte10 [index];
			index = index + 1;

            int hour2 = (int)byte10[index];
            int minute2 = (int)byte10[index + 1];

			stringBuilder.Length = 0;

			if (((second1 + 126) & 0xff) > 23) {
				stringBuilder.Append ("20");
			} else {
				stringBuilder.Append ("19");
			}

			stringBuilder.Append (String.Format ("{0,2:X2}", second1)).Append ("/").Append (String.Format ("{0,2:D2}", minute1 >> 4)).Append ("/").Append (String.Format ("{0,2:X2}", hour1)).Append (" ").Append (Convert.ToString (hour2, 16)).Append (":").Append (Convert.ToString (minute2, 16)).Append (":00");

			return stringBuilder.ToString ();
		}


		private int Get_size_zero_asc(int hu_cluster, byte hu_type)
		{
			int hu_size_calcd = -0x1000;

			int cluster_n;

			int hu_fat;

			int[] hu_trk_sec;

			byte byte160 = (byte)(hu_cluster & 0x7f);
			byte byte161 = (byte)(hu_cluster >> 0x7);
			int byte164_2afc = 0;
			int sum16 = 0;

            while (true)
			{
                cluster_n = (((int)byte161) * 0x80) + (int)byte160;

				byte160 = Buffer.GetByte(disk.FatBuffer, byte160 + byte164_2afc);
				byte161 = Buffer.GetByte(disk.FatBuffer, byte164_2afc + byte160 + 0x80);

				if ((int)byte161 == 0x8f)
				{
					byte161 = 0;
				}

				int byte164;
				if ((int)byte161 == 0x1)
				{
					byte164 = 0x80;
				}
				else
				{
					byte164 = 0;
				}

				byte164_2afc = byte164;

				if ((int)(byte160 + byte161) == 0)
				{
					return 0;
				}
				else
				{
					hu_size_calcd = hu_size_calcd + 0x1000;
					sum16 = sum16 + 1;
					if (sum16 > diskInfo.MaxCluster)
					{
						sum16 = 0;
						break;
					}

					if ((byte160 & 0x80) != 0)
						break;
				}
			}

			if (sum16 == 0) {
				MessageBox.Show ("クラスタチェーンがループしています\nディスクイメージの閲覧のみ許可します。",
					"", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				diskInfo.ViewOnlyFlag = true;
				return 0;
			}

			hu_size_calcd = (byte160 - 127) * 256 + hu_size_calcd;

			hu_trk_sec = GetTrackAndSectorAndFromCluster (cluster_n);

			hu_trk_sec [1] = (byte160 & 0x7f) + hu_trk_sec [1];

			if (hu_trk_sec [1] > disk.NumberOfSectorsInCluster) {
				hu_trk_sec [0] = hu_trk_sec [0] + 1;
				hu_trk_sec [1] = hu_trk_sec [1] - disk.NumberOfSectorsInCluster;
			}

			hu_fat = GetIndexFromTrackAndSector (hu_trk_sec [0], hu_trk_sec [1]) + 255;
		
			if ((hu_type & 0x06) != 0) {

                sum16 = 0;
				int index2 = hu_fat;

				while (Buffer.GetByte (disk.Buffer, index2) != 0x1a) {
					sum16 = sum16 + 1;
					index2 = index2 - 1;

					if (sum16 >= 256)
						break;
				}

				if (sum16 == 256)
					sum16 = 0;

				hu_size_calcd = hu_size_calcd - sum16;
			}

			return hu_size_calcd;
		}


		private void LOS_Entry_get(int cluster_n, TreeNode parent_node)
		{
			disk.UsedBytes = 0;
			disk.UsedClusters = 0;

			LOS_entry_search (cluster_n, parent_node);

			listView1.ListViewItemSorter = lvwColumnSorter;
			listView1.ListViewItemSorter = null;
		}

        private void LOS_entry_search(int cluster_n, TreeNode parent_node)
		{
			uint LOS_size = 0, LOSAdress = 0, LOSAdress2 = 0;

			bool losflag=true;

            int entry_position;
            int entry_start;

            ListViewItem item;

            byte losheaderbyte;
			Disk dd;
			string ext_string=null;

			ushort losCluster;
			TreeNode new_node;

			ushort MachineClusterSize;
			int sec_index;
			int n_entry;
			string LOS_name = null;
			byte losheaderbyte2;
			byte losheaderbyte3;
			byte[] byte16;
			int hoge;
			string LOS_Timestamp;
			bool entry_end = false;

			ArrayList listView_Item = new ArrayList();

			string str19 = "---";

			if (cluster_n != 0) {
				MachineClusterSize = (ushort)disk.NumberOfSectorsInCluster;

				GetFatDosValueFromCluster (cluster_n);
			} else {
				MachineClusterSize = (ushort)disk.NumberOfRootEntrySpreadSector;
			}

			bool LosDirectory = false;

            if (parent_node.FirstNode != null)
            {
				LosDirectory = true;
            }


        // 再帰処理を施している部分、セクタ参照の部分
			while (true) {

				entry_position = cluster_to_index (cluster_n);

				sec_index = 0;

				//  Number of entry spread per sector
				if (0 < MachineClusterSize) {
					
					do {
						n_entry = 0;

						dd = disk;
						if (0 < dd.NumberOfEntryInSector) {
							
							do {
								losheaderbyte = disk.Buffer [entry_position];

								if (losheaderbyte == 0) {
									entry_end = true;
									break;
								}

								entry_start = entry_position;

								if (losheaderbyte != 229 && losheaderbyte != 46) {
																		
									LOS_name = process_hu_name (entry_position);

									entry_position = entry_position + 11;

									losheaderbyte = disk.Buffer [entry_position];

									entry_position = entry_position + 1;

									if (fAT12をLosAngelsとして開くToolStripMenuItem.Checked == losflag) {

										LOSAdress = (uint)GetLosAdress (entry_position);

										if (LOSAdress == 0xffffffff)
											break;

										entry_position = entry_position + 4;

										byte16 = disk.Buffer;

										losheaderbyte3 = byte16 [entry_position];

										entry_position = entry_position + 1;

										LOSAdress2 = (uint)GetLosAdress (entry_position);

										if (LOSAdress2 == 0xffffffff)
											break;
									} else {
										LOSAdress = 0;
										losheaderbyte3 = 0;
										entry_position = entry_position + 5;
										LOSAdress2 = 0;
									}

									entry_position = entry_position + 5;	// セクタ終端位置

									LOS_Timestamp = Get_LOS_timestamp (entry_position);

									entry_position = entry_position + 4;
									losCluster = BitConverter.ToUInt16 (disk.Buffer, entry_position);
									entry_position = entry_position + 2;

									losheaderbyte2 = (byte)(losheaderbyte & 16);

									if (losheaderbyte2 != 0) {
										ext_string = "<DIR>";
										LOS_size = 1024;
										hoge = 4;
									} else {
										hoge = 0;

										if ((byte)(losheaderbyte & 4) != 0) {
											ext_string = "システム ファイル";
										} else if (losheaderbyte3 == 160 && fAT12をLosAngelsとして開くToolStripMenuItem.Checked == losflag) {
											ext_string = "LAバイナリ";
										} else {
											ext_string = "ファイル";
										}
									}

									if ((byte)(losheaderbyte & 2) != 0) {
										hoge += 5;
									}

									if (losheaderbyte == 16) {
										if (!LosDirectory && disk.Buffer [entry_position - 28] != 46) {
											new_node = new TreeNode (LOS_name, 0, 1);
											new_node.Tag = (int)losCluster;
											sub_directory_get (new_node, cluster_to_index ((int)losCluster));

											parent_node.Nodes.Add (new_node);
										}
									} else {
										LOS_size = BitConverter.ToUInt32 (disk.Buffer, entry_position);
									}
									
									item = new ListViewItem (LOS_name, hoge);

									if (losheaderbyte2 != 0) {
										item.SubItems.Add ("");
									} else {
										item.SubItems.Add (String.Format (disk.AdressPrintFormat, LOS_size));
									}

									item.SubItems.Add (ext_string);
									item.SubItems.Add (LOS_Timestamp.ToString ());
									item.SubItems.Add (str19);

									if (fAT12をLosAngelsとして開くToolStripMenuItem.Checked == losflag) {
										item.SubItems.Add (String.Format (disk.AdressPrintFormat, LOSAdress));
										item.SubItems.Add (String.Format (disk.AdressPrintFormat, LOSAdress2));
									} else {
										item.SubItems.Add ("---");
										item.SubItems.Add ("---");
									}

									item.SubItems.Add (String.Format (disk.AdressPrintFormat, losCluster));
									item.Tag = entry_start;

									listView1.Items.Add (item);

									entry_position = entry_position + 4;
									dd = disk;
									dd.UsedBytes = dd.UsedBytes + (int)LOS_size;

									dd = disk;
									dd.UsedClusters = ((int)LOS_size - 1 >> 10) + dd.UsedClusters + 1;

								}

								//   --------------   LOSAngeles End -----------------
								else {
									entry_position = entry_position + 32;
								}

								++n_entry;

								dd = disk;
							} while (n_entry < dd.NumberOfEntryInSector);
						}

						if (entry_end || LOSAdress == 0xffffffff || LOSAdress2 == 0xffffffff)
							break;

						entry_position = entry_position + 16;

						++sec_index;
					} while (sec_index < MachineClusterSize);
				}

				if (entry_end)
					break;

				if (LOSAdress != 0xffffffff && LOSAdress2 != 0xffffffff)
					break;

				fAT12をLosAngelsとして開くToolStripMenuItem.Checked = false;
				listView1.Items.Clear ();
			}

			if (!entry_end) {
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
					cluster_n = 4095;
				}

				if (cluster_n != 4095) //EOFビットフィールド
				{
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
