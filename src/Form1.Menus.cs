/*
 * Menu, toolbar and event handlers of the main form for browsing disk images. They share diskInfo
 * (media bits and open, view-only and protect flags), the in-memory image disk.Buffer, and the
 * selected list item, whose Tag is the byte offset of its directory entry. workProperty edits an
 * entry's type, flag and address bytes through a dialog and rewrites the whole image file.
 * FormClosing saves window layout, options and the five "&n "-prefixed recent files to XML.
 * Tree-view drags detach AfterSelect from DragEnter until DragDrop or DragLeave, so hovering only
 * moves the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

//diskinfo.Mediaで、媒体の判定を行い、動作を変える。

namespace test_HuExploer4
{
	/// <summary>
	/// メインフォームクラス
	/// </summary>
	public partial class Form1 : Form
	{
		#region メニュー処理
        /// <summary>
		/// 内容を含むファイルのプロパティ表示
		/// </summary>
		private void workProperty()
		{
			// Write-protected and view-only images are refused before any dialog exists, so no
			// entry byte is touched and nothing is written back.
			if (diskInfo.ProtectedFlag == true)
			{
				MessageBox.Show("このディスクイメージはライトプロテクトされています", "ファイル形式の変更",MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (diskInfo.ViewOnlyFlag == true)
			{
				MessageBox.Show("このディスクイメージは閲覧のみ可能です", "ファイル形式の変更",MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				PropertyDialog dialog = new PropertyDialog();

				// HuBASIC形式か無印X1ディスクの場合はComboBox1とする
				if ((diskInfo.DiskMedia & 0x04) != 0)
				{
					// Bit 0x04 of DiskMedia selects the entry layout used throughout this method.
					// For Hu-style entries the first entry byte holds everything: 0x01 or 0x02
					// picks Bin or Bas, with anything else shown as Asc, 0x10 drives checkBox2 and
					// 0x40 drives checkBox1. Only the visible combo box is read back after OK.
					dialog.comboBox1.Visible = true;
					dialog.comboBox2.Visible = false;
				}
				else
				{
					dialog.comboBox1.Visible = false;
					dialog.comboBox2.Visible = true;
				}

				// Only used to locate the Hu address field: 32 - 12 = 20 bytes into the entry.
				const int NumberOfEntry = 32;
				dialog.Text = listView1.SelectedItems[0].Text;					//ファイル名を設定（Hu,88共通）
						
				// Every buffer read and write below is relative to this entry offset taken from
				// the item's Tag.
				int EntryOffset = (int)listView1.SelectedItems[0].Tag;			//選択アイテムのエントリアドレスを取得

				ushort StartAddress;									//アドレスを取得
				ushort EndAddress;
				// Becomes the item's ImageIndex. Hu types give 1 to 3 and 88 types give 0, and a
				// set checkBox2 adds 5 to land on the faded copies ChangeIconColor keeps at 5 to
				// 9. Example: a Bas file with checkBox2 set gets 2 + 5 = 7.
				int ImageValue = 0;

				// The address columns hold text formatted by disk.AdressPrintFormat, so they are
				// parsed with the style matching the hex checkmark, which workToggleHex changes
				// together with the format. Example: 4660 shows as "1234" in hex mode and as
				// "4,660" otherwise.
				if (アドレスの16進数表示ToolStripMenuItem.Checked == true)
				{
					StartAddress = ushort.Parse(listView1.SelectedItems[0].SubItems[5].Text, NumberStyles.HexNumber);
					EndAddress = ushort.Parse(listView1.SelectedItems[0].SubItems[6].Text, NumberStyles.HexNumber);
					int.Parse(listView1.SelectedItems[0].SubItems[7].Text, NumberStyles.HexNumber);
				}
				else
				{
					StartAddress = ushort.Parse(listView1.SelectedItems[0].SubItems[5].Text, NumberStyles.AllowThousands);
					EndAddress = ushort.Parse(listView1.SelectedItems[0].SubItems[6].Text, NumberStyles.AllowThousands);
					int.Parse(listView1.SelectedItems[0].SubItems[7].Text, NumberStyles.AllowThousands);
				}

				// HuBASIC形式か無印X1ディスクの場合
				if ((diskInfo.DiskMedia & 0x04) != 0)
				{
					// 書き込み禁止のビットが立っていればチェックをつける
					if ((disk.Buffer[EntryOffset] & 0x10) != 0)
						dialog.checkBox2.Checked = true;
					else
						dialog.checkBox2.Checked = false;

					// ライトプロテクトのビットが立っていればチェックをつける
					if ((disk.Buffer[EntryOffset] & 0x40) != 0)
						dialog.checkBox1.Checked = true;
					else
						dialog.checkBox1.Checked = false;

					// ファイルタイプに応じてコンボボックスで選択
					if ((disk.Buffer[EntryOffset] & 0x01) != 0)
						dialog.comboBox1.SelectedIndex = 0;		// Bin形式
					else if ((disk.Buffer[EntryOffset] & 0x02) != 0)
						dialog.comboBox1.SelectedIndex = 1;		// Bas形式
					else
						dialog.comboBox1.SelectedIndex = 2;		// Asc形式
				}
				// 88ディスクの場合
				else
				{
					// 書き込み禁止のビットが立っていればチェックをつける
					int subOffset = EntryOffset + 11;
					// 88-style entries keep both flags in the byte at +11 (bit 0 for checkBox1,
					// bit 1 for checkBox2) and the type in the byte at +16, where only 0xA0
					// selects the second combo item.
					if ((disk.Buffer[subOffset] & 0x02) != 0)
						dialog.checkBox2.Checked = true;
					else
						dialog.checkBox2.Checked = false;
					
					// ライトプロテクトのビットが立っていればチェックをつける
					if ((disk.Buffer[subOffset] & 0x01) != 0)
						dialog.checkBox1.Checked = true;
					else
						dialog.checkBox1.Checked = false;

					// ファイルタイプに応じてコンボボックスで選択
					if (disk.Buffer[EntryOffset + 16] == 0xa0)
						dialog.comboBox2.SelectedIndex = 1;
					else
						dialog.comboBox2.SelectedIndex = 0;
				}
				
				// その他のデータをセットする
				dialog.textBox1.Text = String.Format("{0:X4}",StartAddress);
				dialog.textBox2.Text = String.Format("{0:X4}", EndAddress);
				// The labels keep the values as loaded, beside the editable text boxes.
				dialog.label4.Text = dialog.textBox1.Text;
				dialog.label5.Text = dialog.textBox2.Text;

				dialog.StartPosition = FormStartPosition.CenterParent;
				// The buffer and the file change only when the dialog returns OK; any other result
				// just disposes it.
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					//数値以外の入力チェック
					try
					{
						// The text boxes are always parsed as hex, whatever the list's display
						// mode; a non-hex character or a value above FFFF throws and lands in the
						// catch.
						StartAddress = ushort.Parse(dialog.textBox1.Text, NumberStyles.HexNumber);
						EndAddress = ushort.Parse(dialog.textBox2.Text, NumberStyles.HexNumber);
					}
					catch (Exception)
					{
						MessageBox.Show("数値が正しく入力されていません", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
						dialog.Dispose();
						// Calling workProperty again builds a fresh dialog from the unchanged list
						// row and buffer, so the rejected input is discarded and the dialog
						// reappears; the return stops this call from going on with stale values.
						workProperty();
						return;
					}
					int subOffset;

					// HuBASIC形式か無印X1ディスクの場合
					if ((diskInfo.DiskMedia & 0x04) != 0)
					{
						// Clearing the low three bits first lets the chosen case leave exactly one
						// of 0x01, 0x02 and 0x04 set. Example: 0x12 becomes 0x10, then 0x11 for
						// Bin.
						disk.Buffer[EntryOffset] &= 0xf8;				// ファイルタイプを初期化しておく

						// コンボボックスで選択されたインデックスでファイルタイプを設定
						switch (dialog.comboBox1.SelectedIndex)
						{
							case 0:		// BIN形式
								{
									disk.Buffer[EntryOffset] |= 0x01;
									ImageValue = 1;
									listView1.SelectedItems[0].SubItems[2].Text = "Bin";
									break;
								}
							
							case 1:		// Bas形式
								{
									disk.Buffer[EntryOffset] |= 0x02;
									ImageValue = 2;
									listView1.SelectedItems[0].SubItems[2].Text = "Bas";
									break;
								}
							
							case 2:		// Asc形式
								{
									disk.Buffer[EntryOffset] |= 0x04;
									ImageValue = 3;
									listView1.SelectedItems[0].SubItems[2].Text = "Asc";
									break;
								}
						}

						// ライトプロテクトのビットを初期化しておく
						if (dialog.checkBox1.Checked == true)
						{
							// 0xBF and 0xEF clear only bit 0x40 and bit 0x10, so the type bits
							// just written survive.
							disk.Buffer[EntryOffset] |= 0x40;
						}
						else
						{
							disk.Buffer[EntryOffset] &= 0xbf;
						}

						// 書き込み禁止のビットを立てておく
						if (dialog.checkBox2.Checked == true)
						{
							disk.Buffer[EntryOffset] |= 0x10;
							ImageValue += 5;
						}
						else
						{
							disk.Buffer[EntryOffset] &= 0xef;
						}

						listView1.SelectedItems[0].ImageIndex = ImageValue;

						// その他のデータをバッファに書き込む
						EntryOffset += (NumberOfEntry - 12);
						// EntryOffset now points at the address field, 20 bytes into the entry.
						// Both addresses are stored low byte first: start 0x1234 becomes 0x34,
						// 0x12 at +0 and +1, and the end address follows at +2 and +3.
						disk.Buffer[EntryOffset] = (byte)StartAddress;
						disk.Buffer[EntryOffset + 1] = (byte)(StartAddress >> 8);
						disk.Buffer[EntryOffset + 2] = (byte)EndAddress;
						disk.Buffer[EntryOffset + 3] = (byte)(EndAddress >> 8);
					}
					// 88ディスクの場合
					else
					{
						// The 88 type byte is overwritten whole, not masked: the first item writes
						// 0x00 and the second 0xA0, the single value tested when the dialog was
						// filled. ImageValue stays 0 for both.
						switch (dialog.comboBox2.SelectedIndex)
						{
							case 0:			//こっちが先で
							{
								disk.Buffer[EntryOffset + 16] = 0x00;			//通常のバイナリ
								ImageValue = 0;
								listView1.SelectedItems[0].SubItems[2].Text = "ファイル";
								break;
							}

							case 1:			//こっち
							{
								disk.Buffer[EntryOffset + 16] = 0xa0;			//LA Biary
								ImageValue = 0;
								listView1.SelectedItems[0].SubItems[2].Text = "LAバイナリ";
								break;
							}
						}

						// ライトプロテクトのビットを初期化しておく
						subOffset = EntryOffset + 11;
						// The attribute byte at +11 is changed bit by bit (0xFE clears bit 0, 0xFD
						// clears bit 1), so its other bits survive.
						if (dialog.checkBox1.Checked == true)
						{
							disk.Buffer[subOffset] |= 0x01;
						}
						else
						{
							disk.Buffer[subOffset] &= 0xfe;
						}

						// 書き込み禁止のビットを立てておく
						if (dialog.checkBox2.Checked == true)
						{
							disk.Buffer[subOffset] |= 0x02;
							ImageValue += 5;
						}
						else
						{
							disk.Buffer[subOffset] &= 0xfd;
						}
						
						listView1.SelectedItems[0].ImageIndex = ImageValue;

						// スタートアドレスをバッファに書き込む
						string tmpS = string.Format("{0:X4}", StartAddress);
						// 88 addresses are stored as four ASCII hex characters, start at +12 to
						// +15 and end at +17 to +20, around the type byte at +16;
						// ConvertUintFromArray reads this form back. Example: 0x1A2F is written as
						// the bytes 0x31 0x41 0x32 0x46.
						disk.Buffer[EntryOffset + 12] = (byte)tmpS[0];
						disk.Buffer[EntryOffset + 13] = (byte)tmpS[1];
						disk.Buffer[EntryOffset + 14] = (byte)tmpS[2];
						disk.Buffer[EntryOffset + 15] = (byte)tmpS[3];

						// 終了アドレスをバッファに書き込む
						tmpS = string.Format("{0:X4}", EndAddress);
						disk.Buffer[EntryOffset + 17] = (byte)tmpS[0];
						disk.Buffer[EntryOffset + 18] = (byte)tmpS[1];
						disk.Buffer[EntryOffset + 19] = (byte)tmpS[2];
						disk.Buffer[EntryOffset + 20] = (byte)tmpS[3];
					}
					// Reformatting with the current display format keeps these columns parseable
					// the next time the dialog opens.
					listView1.SelectedItems[0].SubItems[5].Text = String.Format(disk.AdressPrintFormat, StartAddress);
					listView1.SelectedItems[0].SubItems[6].Text = String.Format(disk.AdressPrintFormat, EndAddress);

					//ディスクイメージファイルに書き込み
					FileStream fctest = new FileStream(diskInfo.Name, FileMode.Create);
					// FileMode.Create truncates the image file and the whole buffer is written
					// back, so every change held in disk.Buffer is saved; the finally block closes
					// the writer and stream even if the write throws.
					BinaryWriter brwctest = new BinaryWriter(fctest);
					try
					{
						brwctest.Write(disk.Buffer);
					}
					finally
					{
						brwctest.Close();
						fctest.Close();
					}
					dialog.Dispose();
				}
				else
				{
					dialog.Dispose();
				}
			}
		}
		/// <summary>
		/// Rebuilds the five recent-file items. A nonzero deleteIndex removes that slot, shifts
		/// later entries up and empties slot 5. With deleteIndex 0 the opened file moves to slot 1
		/// and the entries above its old slot slide down one; if it was absent, all slide and the
		/// fifth is dropped. Example: A,B,C,D,E opening C gives C,A,B,D,E; opening F gives
		/// F,A,B,C,D.
		/// </summary>
		private void RenewRecentFile(string OpenedFilename, int deleteIndex)
		{
			// Slot 0 holds the newly opened name and only feeds the shift into slot 1; slots 1 to
			// 5 mirror the menu items with their three-character prefix removed.
			string[] tmpFilename = new string[6];

			tmpFilename[0] = OpenedFilename;
			tmpFilename[1] = toolStripMenuItem2.Text.Remove(0, 3);
			tmpFilename[2] = toolStripMenuItem3.Text.Remove(0, 3);
			tmpFilename[3] = toolStripMenuItem4.Text.Remove(0, 3);
			tmpFilename[4] = toolStripMenuItem5.Text.Remove(0, 3);
			tmpFilename[5] = toolStripMenuItem6.Text.Remove(0, 3);

			if (deleteIndex != 0)
			{
				// 削除メニューのインデックスから、配列を加えながら、削除されたファイルを上書きする
				for (int i = deleteIndex; i < 5; i++)
				{
					tmpFilename[i] = tmpFilename[i + 1];
				}
				tmpFilename[5] = "";
			}
			else
			{
				// 開いたファイルの履歴一覧が過去に開いているかどうか
				int i = 1;
				// The search starts at 1 because slot 0 always equals OpenedFilename; i stops at
				// the first matching slot or reaches 6 before slot 6 would be read.
				while (OpenedFilename != tmpFilename[i])
				{
					i++;
					if (i >= 6) break;
				}

				//履歴の中に含まれていないファイルを開いた場合は、iが6となり、tmpFilename[5]に入ることになるので、それをする。
				if (i == 6) i = 5;

				// Copying from high to low moves each entry down before its source is overwritten.
				// Example with A,B,C in slots 1 to 3 and i = 3: slot 3 gets B, slot 2 gets A, slot
				// 1 gets C.
				for (int j = i; j > 0; j--)
				{
					tmpFilename[j] = tmpFilename[j - 1];
				}
			}
			toolStripMenuItem2.Text = "&1 " + tmpFilename[1];
			toolStripMenuItem3.Text = "&2 " + tmpFilename[2];
			toolStripMenuItem4.Text = "&3 " + tmpFilename[3];
			toolStripMenuItem5.Text = "&4 " + tmpFilename[4];
			toolStripMenuItem6.Text = "&5 " + tmpFilename[5];

			//表示するメニュー項目はあらかじめ.Visible = falseにしてあるので、
			//文字列が空でない項目だけTrueにする。
			if (3 != toolStripMenuItem2.Text.Length) toolStripMenuItem2.Visible = true; else toolStripMenuItem2.Visible = false;
			if (3 != toolStripMenuItem3.Text.Length) toolStripMenuItem3.Visible = true; else toolStripMenuItem3.Visible = false;
			if (3 != toolStripMenuItem4.Text.Length) toolStripMenuItem4.Visible = true; else toolStripMenuItem4.Visible = false;
			if (3 != toolStripMenuItem5.Text.Length) toolStripMenuItem5.Visible = true; else toolStripMenuItem5.Visible = false;
			if (3 != toolStripMenuItem6.Text.Length) toolStripMenuItem6.Visible = true; else toolStripMenuItem6.Visible = false;
			最近開いたToolStripMenuItem.Enabled = true;
		}
		#endregion

		#region 終了処理

		//終了
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Collects window, column, view and menu settings into AppConfig and serializes it as
			// XML, replacing any earlier settings file.
			AppConfig conf = new AppConfig();
			// Argument 0 is the program's own path, so the settings file sits beside it with the
			// extension changed to .xml.
			String ConfigFile = System.Environment.GetCommandLineArgs()[0];
			ConfigFile = Path.ChangeExtension(ConfigFile, ".xml");

			conf.Unlock2DD2HD = Unlock2DD2HD;
			conf.LOSView = fAT12をLosAngelsとして開くToolStripMenuItem.Checked;

			//最大化状態で終了してから起動した時に、ウィンドウの座標とかが変になるので、やっつけ。
	
			if (WindowState == FormWindowState.Normal)
			{
				// In the normal state the form's own bounds are current; otherwise RestoreBounds
				// supplies the normal-window rectangle, and the maximized state is stored
				// separately below.
				conf.Height = Height;
				conf.Width  = Width;
				conf.Top    = Top;
				conf.Left   = Left;
			}
			else
			{
				// 最大化している状態で終了した場合も位置と大きさを記録する
				// 復元時の大きさを保存しておく。
				conf.Height = RestoreBounds.Height;
				conf.Width  = RestoreBounds.Width;
				conf.Top    = RestoreBounds.Top;
				conf.Left   = RestoreBounds.Left;
			}

			// 最大化状態かどうかを保存しておく。
			if (WindowState == FormWindowState.Maximized)
				conf.maximize = true;
			else
				conf.maximize = false;

			// The eight column widths are saved in list column order.
			conf.NameWidth = columnHeader1.Width;
			conf.SizeWidth = columnHeader2.Width;
			conf.TypeWidth = columnHeader3.Width;
			conf.DateWidth = columnHeader4.Width;
			conf.wDayWidth = columnHeader5.Width;
			conf.LoadWidth = columnHeader6.Width;
			conf.ExecWidth = columnHeader7.Width;
			conf.ClusWidth = columnHeader8.Width;

			// The view code 0 to 3 is recovered from whichever menu item shows ImageAndText; the
			// work*Icon methods give that style to exactly one item, and Details is the fallback
			// 3.
			if (大きいアイコンGToolStripMenuItem.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText)
			{
				conf.View = 0;
			}
			else if (小さいアイコンMToolStripMenuItem.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText)
			{
				conf.View = 1;
			}
			else if (一覧LToolStripMenuItem.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText)
			{
				conf.View = 2;
			}
			else
			{
				conf.View = 3;
			}
			
			conf.HexPrint = アドレスの16進数表示ToolStripMenuItem.Checked;
			// The texts are saved with their "&n " prefix, which RenewRecentFile and
			// isExistRecentFilename strip by removing three characters.
			conf.RecentFiles0 = toolStripMenuItem2.Text;
			conf.RecentFiles1 = toolStripMenuItem3.Text;
			conf.RecentFiles2 = toolStripMenuItem4.Text;
			conf.RecentFiles3 = toolStripMenuItem5.Text;
			conf.RecentFiles4 = toolStripMenuItem6.Text;
			conf.SplitterDistance = splitContainer1.SplitterDistance;
			conf.AddAddres = binにアドレスヘッダをToolStripMenuItem.Checked;

			//使い終わったら消す（消せなくても設定は保存する）
			try
			{
				Directory.Delete(tempFolderPath, true);
			}
			catch (IOException)
			{
			}

			//XMLによるコンフィグファイルの保存
			XmlSerializer serializer = new XmlSerializer(conf.GetType());
			FileStream fs = new FileStream(ConfigFile, FileMode.Create);
			serializer.Serialize(fs, conf);
			fs.Close();
		}

		/// <summary>
		/// ファイル-閉じるメニュー
		/// </summary>
		private void 閉じるXToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Close raises Form1_FormClosing, so leaving through this menu also saves the
			// settings.
			Close();
		}
		#endregion

		#region 最近使ったファイルメニュー

		/// <summary>
		/// Each history item passes its text and its 1-based slot, which becomes RenewRecentFile's
		/// deleteIndex if the file is gone.
		/// </summary>
		private void toolStripMenuItem2_Click(object sender, EventArgs e)
		{
			isExistRecentFilename(toolStripMenuItem2.Text, 1);
		}

		private void toolStripMenuItem3_Click(object sender, EventArgs e)
		{
			isExistRecentFilename(toolStripMenuItem3.Text, 2);
		}

		private void toolStripMenuItem4_Click(object sender, EventArgs e)
		{
			isExistRecentFilename(toolStripMenuItem4.Text, 3);
		}

		private void toolStripMenuItem5_Click(object sender, EventArgs e)
		{
			isExistRecentFilename(toolStripMenuItem5.Text, 4);
		}

		private void toolStripMenuItem6_Click(object sender, EventArgs e)
		{
			isExistRecentFilename(toolStripMenuItem6.Text, 5);
		}
		/// <summary>
		/// Strips the "&amp;n " prefix and opens the path if it exists. Otherwise it offers to drop
		/// the slot by calling RenewRecentFile with an empty name and this index. Example: a
		/// missing file in slot 2 moves items 3 to 5 up into 2 to 4.
		/// </summary>
		private void isExistRecentFilename(string FileName, int itemIndex)
		{
			string OpenFilename = FileName.Remove(0, 3);

			if (File.Exists(OpenFilename))
			{
				open_diskimage(OpenFilename);
			}
			else
			{
				if (MessageBox.Show("'" + OpenFilename + "'が見つかりません\n履歴から削除しますか", "X1Explorer", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
				{
					RenewRecentFile("", itemIndex);
				}
			}
		}
		#endregion

		#region TreeViewのドラッグアンドドロップ

		/// <summary>
		/// Only file drops are accepted, and none on a view-only image. The node under the cursor
		/// becomes the drop target; a spot with no node, or the node whose Tag equals
		/// disk.CurrentCluster, gets no effect. Selecting here lists nothing because DragEnter
		/// detached AfterSelect.
		/// </summary>
		private void treeView1_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop) == true)
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
			if (diskInfo.ViewOnlyFlag == true)
			{
				e.Effect = DragDropEffects.None;
			}
			else
			{
				if (e.Effect != DragDropEffects.None)
				{
					Point pt = new Point(e.X, e.Y);
					// Drag coordinates are in screen space, hence PointToClient before hit
					// testing.
					pt = treeView1.PointToClient(pt);
					TreeNode currentNode = null;
					currentNode = treeView1.GetNodeAt(pt);
					if (currentNode != null)
					{
						treeView1.SelectedNode = currentNode;
						if ((int)currentNode.Tag == (int)disk.CurrentCluster)
						{
							e.Effect = DragDropEffects.None;
						}
					}
					else
					{
						e.Effect = DragDropEffects.None;
					}
				}
			}
		}

		private void treeView1_DragDrop(object sender, DragEventArgs e)
		{
			// SelectedNode is the node DragOver last selected, so its Tag is the target cluster.
			int targetCluster = (int)treeView1.SelectedNode.Tag;				//書き込み先クラスター
			string[] drops = (string[])e.Data.GetData(DataFormats.FileDrop, false);	//配列で、ドロップしたもの全てを取得
			Activate();

			//イメージファイルが開かれていない場合
			if (diskInfo.OpenedFlag == false)
			{
				// With no image open, only the first dropped path is opened as an image.
				open_diskimage(drops[0]);
				// AfterSelect is detached during the drag, so the opened root is listed here.
				treeView1_AfterSelect(this, new TreeViewEventArgs(treeView1.SelectedNode));
			}
			else
			{
				StringCollection targetFiles = new StringCollection();
				targetFiles.AddRange(drops);
				// With the right button the write is deferred to the context menu: the file list
				// goes into its Tag and the cluster into disk.TargetCluster, so both remain
				// available after this handler returns.
				if (isRightButton == true)
				{
					contextMenuStrip2.Show(e.X, e.Y);
					contextMenuStrip2.Tag = drops;					//コンテキストメニューにタグとしてファイルリストを指しておく。
					disk.TargetCluster = targetCluster;
					contextMenuStrip2.Focus();
				}
				else
				{
					//同じノードをドラッグアンドドロップしていたら、シングルクリックの際のイベントが発生しないようにする。
					if (treeView1.SelectedNode == keepNode)
					{
						isTreeViewDandD = false;
					}
					write_to_diskimage(targetFiles, targetCluster);

					//選択しなおしているところ
					TreeNode beforeNode = keepNode;
					// The selection returns to keepNode, the node selected when the drag entered;
					// AfterSelect is still detached here, so nothing is relisted.
					if (treeView1.SelectedNode != beforeNode)
					{
						treeView1.SelectedNode = beforeNode;
					}
				}
			}

			// Every path resets both flags and reattaches AfterSelect, pairing with the detach in
			// DragEnter.
			isTreeViewDandD = false;
			isSelfListView = false;
			treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
		}

		private void treeView1_DragEnter(object sender, DragEventArgs e)
		{
			// Detaching lets DragOver move the selection without listing each folder passed over,
			// and keepNode records the selection to restore. DragLeave or DragDrop reattaches the
			// handler.
			treeView1.AfterSelect -= new TreeViewEventHandler(this.treeView1_AfterSelect);
			isTreeViewDandD = true;
			treeView1.Focus();
			keepNode = treeView1.SelectedNode;
		}

		private void treeView1_DragLeave(object sender, EventArgs e)
		{
			// Reattaching before restoring keepNode means the restore fires AfterSelect for the
			// original folder if the selection moved during the hover.
			isTreeViewDandD = false;
			treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
			treeView1.SelectedNode = keepNode;
		}
		#endregion
		
		#region その他のイベントのメソッド
		private void イメージの情報ToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Regenerates images 5 to 9 of imageList2 and imageList3 as faded copies of images 0 to 4,
		/// which the +5 ImageIndex offset points at. Removal runs from highest to lowest so each
		/// index removed is still the intended one, and the new images append back into 5 to 9 in
		/// order. Both lists need at least ten images.
		/// </summary>
		private void ChangeIconColor()
		{
			imageList2.Images.RemoveAt(9);
			imageList2.Images.RemoveAt(8);
			imageList2.Images.RemoveAt(7);
			imageList2.Images.RemoveAt(6);
			imageList2.Images.RemoveAt(5);
			imageList3.Images.RemoveAt(9);
			imageList3.Images.RemoveAt(8);
			imageList3.Images.RemoveAt(7);
			imageList3.Images.RemoveAt(6);
			imageList3.Images.RemoveAt(5);

			Bitmap bmp = null;
			int y;
			Icon ico = null;
			for (var index = 0; index < 5; ++index)
			{
				bmp = new Bitmap(imageList2.Images[index]);
				for (y = 0; y < bmp.Height; ++y)
				{
					for (int x = 0; x < bmp.Width; ++x)
					{
						// Only fully opaque pixels are averaged with the current window color;
						// other pixels keep their color. Example: black (0,0,0) on a white window
						// (255,255,255) becomes (127,127,127).
						if (bmp.GetPixel(x, y).A == 255)
						{
							int r, g, b;
							Color col;
							r = (SystemColors.Window.R + bmp.GetPixel(x, y).R) >> 1;
							g = (SystemColors.Window.G + bmp.GetPixel(x, y).G) >> 1;
							b = (SystemColors.Window.B + bmp.GetPixel(x, y).B) >> 1;
							col = Color.FromArgb(r, g, b);
							bmp.SetPixel(x, y, col);
						}
					}
				}
				ico = Icon.FromHandle(bmp.GetHicon());
				imageList2.Images.Add(ico);
				bmp.Dispose();
			}
			for (var index = 0; index < 5; ++index)
			{
				bmp = new Bitmap(imageList3.Images[index]);
				for (y = 0; y < bmp.Height; ++y)
				{
					for (int x = 0; x < bmp.Width; ++x)
					{
						if (bmp.GetPixel(x, y).A == 255)
						{
							int r, g, b;
							Color col;
							r = (SystemColors.Window.R + bmp.GetPixel(x, y).R) >> 1;
							g = (SystemColors.Window.G + bmp.GetPixel(x, y).G) >> 1;
							b = (SystemColors.Window.B + bmp.GetPixel(x, y).B) >> 1;
							col = Color.FromArgb(r, g, b);
							bmp.SetPixel(x, y, col);
						}
					}
				}
				IntPtr HIcon;
				HIcon = bmp.GetHicon();
				ico = Icon.FromHandle(HIcon);
				imageList3.Images.Add(ico);
				bmp.Dispose();
			}
			if (ico != null) ico.Dispose();
			if (bmp != null) bmp.Dispose();
		}

		/// <summary>
		/// SystemColors.Window follows the system colors, so the faded icons are rebuilt to match
		/// the new background.
		/// </summary>
		private void Form1_SystemColorsChanged(object sender, EventArgs e)
		{
			ChangeIconColor();
		}

		private void バージョン情報AToolStripMenuItem_Click(object sender, EventArgs e)
		{
			VersionDialog version = new VersionDialog();
			version.StartPosition = FormStartPosition.CenterParent;
			version.ShowDialog();
			version.Dispose();
		}

		private void オプションOToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Toggles the checkmark, which FormClosing saves as LOSView. When the open image has
		/// DiskMedia bit 0x08 the list is rebuilt at once with LOS_Entry_get for the current
		/// cluster; otherwise only the checkmark changes here.
		/// </summary>
		private void fAT12をLosAngelsとして開くToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (fAT12をLosAngelsとして開くToolStripMenuItem.Checked == true)
			{
				fAT12をLosAngelsとして開くToolStripMenuItem.Checked = false;
			}
			else
			{
				fAT12をLosAngelsとして開くToolStripMenuItem.Checked = true;
			}
			//LOSディスクイメージファイルのときは、再起動をせずに表示方法を切り替える
			if ((diskInfo.DiskMedia & 0x08) != 0)
			{
				listView1.Items.Clear();
				LOS_Entry_get(disk.CurrentCluster, treeView1.SelectedNode);
			}
		}

		/// <summary>
		/// Toggles only the checkmark; FormClosing saves its state as AddAddres.
		/// </summary>
		private void binにアドレスヘッダをToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (binにアドレスヘッダをToolStripMenuItem.Checked == true)
			{
				binにアドレスヘッダをToolStripMenuItem.Checked = false;
			}
			else
			{
				binにアドレスヘッダをToolStripMenuItem.Checked = true;
			}
		}

		#endregion

		#region 他のクラスから移動してきたもの
		//文字列から16進数の変換
		private UInt16 ConvertUintFromArray(byte[] ckArray)
		{
			// Reads the first four bytes as ASCII hex digits, most significant first, the form
			// workProperty writes for 88 addresses. Bytes below 58 ('0' to '9' are 48 to 57) lose
			// 48, others lose 55 so 'A' (65) becomes 10. Example: "1A2F" accumulates 1, 26, 418,
			// 6703, which is 0x1A2F. The array needs at least four elements.
			UInt16 num;
			UInt16 tmpNum = 0;
			int n = 0;

			do
			{
				tmpNum *= 16;						//ここが6502流の変換式。ここがロータス流だと、tmpNum += ckArray[n];　
				num = ckArray[n];
				if (num < 58)
				{
					//58より小さい
					num -= 48;
				}
				else
				{
					//58以上
					num -= 55;
				}
				tmpNum += num;						//ここが6502流の変換式。ここがロータス流だと、tmpNum *=16;
				n++;
			} while (n < 4);

			return tmpNum;
		}

		#endregion

		#region ツールバー
		private void toolStripButton1_Click(object sender, EventArgs e)
		{
			// The image is opened only when the dialog returns OK.
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				open_diskimage(openFileDialog1.FileName);
			}
		}

		private void toolStripButton2_Click(object sender, EventArgs e)
		{
			work_copy();
		}

		private void toolStripButton3_Click(object sender, EventArgs e)
		{
			// Pastes the clipboard's file drop list into the currently listed cluster through the
			// same write_to_diskimage used by tree-view drops.
			StringCollection targetFiles = Clipboard.GetFileDropList();
			write_to_diskimage(targetFiles, disk.CurrentCluster);
		}

		private void 大きいアイコンGToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			workLargeIcon();
		}
		private void 小さいアイコンMToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			workSmallIcon();
		}
		private void 一覧LToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			workListIcon();

		}
		private void 詳細DToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			workDetailIcon();
		}


		#region アイコンの表示方法
		//ここからが、アイコンの表示方法関連の処理のまとめ
		private void workLargeIcon()
		{
			// Each view method marks its own entry in both the menu and the toolbar dropdown (the
			// items ending in 1) with ImageAndText and the rest with Text; FormClosing reads this
			// style to save the view.
			listView1.View = View.LargeIcon;
			大きいアイコンGToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			小さいアイコンMToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			一覧LToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			詳細DToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;

			大きいアイコンGToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			小さいアイコンMToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			一覧LToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			詳細DToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
		}

		private void workSmallIcon()
		{
			listView1.View = View.SmallIcon;
			大きいアイコンGToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			小さいアイコンMToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			一覧LToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			詳細DToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;

			大きいアイコンGToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			小さいアイコンMToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			一覧LToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			詳細DToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
		}

		private void workListIcon()
		{
			listView1.View = View.List;
			大きいアイコンGToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			小さいアイコンMToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			一覧LToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			詳細DToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;

			大きいアイコンGToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			小さいアイコンMToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			一覧LToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			詳細DToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
		}
		
		private void workDetailIcon()
		{
			listView1.View = View.Details;
			大きいアイコンGToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			小さいアイコンMToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			一覧LToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
			詳細DToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

			大きいアイコンGToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			小さいアイコンMToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			一覧LToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			詳細DToolStripMenuItem1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
		}
		#endregion

		#region アドレスの16進数表示
		private void toolStripButton4_Click(object sender, EventArgs e)
		{
			workToggleHex();
		}

		private void workToggleHex()
		{
			// The format and the checkmark flip together because workProperty parses the address
			// columns by the checkmark; "{0:N0}" groups thousands, which its AllowThousands parse
			// accepts.
			if (アドレスの16進数表示ToolStripMenuItem.Checked == false)
			{
				disk.AdressPrintFormat = "{0:X4}";
				アドレスの16進数表示ToolStripMenuItem.Checked = true;
			}
			else
			{
				disk.AdressPrintFormat = "{0:N0}";
				アドレスの16進数表示ToolStripMenuItem.Checked = false;
			}
			//-----内容の更新
			if (diskInfo.OpenedFlag == true)
			{
				// Rows hold already formatted text, so the current folder is relisted:
				// Hu_Entry_get with CurrentDirIndex when DiskMedia bit 0x04 is set, otherwise
				// LOS_Entry_get with CurrentCluster.
				listView1.Items.Clear();
				//sccsdと2dでの処理を分岐
				if ((diskInfo.DiskMedia & 0x04) != 0)
				{
					Hu_Entry_get(disk.CurrentDirIndex, treeView1.SelectedNode);
				}
				else
				{
					LOS_Entry_get(disk.CurrentCluster, treeView1.SelectedNode);
				}
			}
		}
		#endregion

		private void Form1_Activated(object sender, EventArgs e)
		{
			//イメージファイルが開かれていたら、クリップボードの内容をチェックして、ボタンの使用可能を切り替える。
			if (diskInfo.OpenedFlag == true)
			{
				checkClipBoard();
			}
		}
		#endregion		
	}
}
