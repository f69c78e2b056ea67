using System.Drawing;
using System.Windows.Forms;

namespace test_HuExploer4
{
    public partial class Form1
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new MenuStrip();
            this.ファイルFToolStripMenuItem = new ToolStripMenuItem();
            this.イメージを開くOToolStripMenuItem = new ToolStripMenuItem();
            this.最近開いたToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripMenuItem();
            this.toolStripMenuItem4 = new ToolStripMenuItem();
            this.toolStripMenuItem5 = new ToolStripMenuItem();
            this.toolStripMenuItem6 = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.イメージを閉じるCToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.閉じるXToolStripMenuItem = new ToolStripMenuItem();
            this.編集EToolStripMenuItem = new ToolStripMenuItem();
            this.コピーToolStripMenuItem = new ToolStripMenuItem();
            this.貼り付けPToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.フォルダへコピーToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.全て選択ToolStripMenuItem = new ToolStripMenuItem();
            this.v4dToolStripMenuItem = new ToolStripMenuItem();
            this.大きいアイコンGToolStripMenuItem = new ToolStripMenuItem();
            this.小さいアイコンMToolStripMenuItem = new ToolStripMenuItem();
            this.一覧LToolStripMenuItem = new ToolStripMenuItem();
            this.詳細DToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.アドレスの16進数表示ToolStripMenuItem = new ToolStripMenuItem();
            this.ツールTToolStripMenuItem = new ToolStripMenuItem();
            this.オプションOToolStripMenuItem = new ToolStripMenuItem();
            this.fAT12をLosAngelsとして開くToolStripMenuItem = new ToolStripMenuItem();
            this.binにアドレスヘッダをToolStripMenuItem = new ToolStripMenuItem();
            this.ヘルプHToolStripMenuItem = new ToolStripMenuItem();
            this.バージョン情報AToolStripMenuItem = new ToolStripMenuItem();
            this.toolStrip1 = new ToolStrip();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripSeparator10 = new ToolStripSeparator();
            this.コピーtoolStripButton = new ToolStripButton();
            this.貼り付けtoolStripButton = new ToolStripButton();
            this.toolStripSeparator11 = new ToolStripSeparator();
            this.toolStripDropDownButton1 = new ToolStripDropDownButton();
            this.大きいアイコンGToolStripMenuItem1 = new ToolStripMenuItem();
            this.小さいアイコンMToolStripMenuItem1 = new ToolStripMenuItem();
            this.一覧LToolStripMenuItem1 = new ToolStripMenuItem();
            this.詳細DToolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripButton4 = new ToolStripButton();
            this.splitContainer1 = new SplitContainer();
            this.treeView1 = new TreeView();
            this.listView1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.columnHeader6 = new ColumnHeader();
            this.columnHeader7 = new ColumnHeader();
            this.columnHeader8 = new ColumnHeader();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.コピーCToolStripMenuItem = new ToolStripMenuItem();
            this.貼り付けPToolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.削除DToolStripMenuItem = new ToolStripMenuItem();
            this.名前の変更MToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator6 = new ToolStripSeparator();
            this.新規Directoryの作成ToolStripMenuItem = new ToolStripMenuItem();
            this.ファイル形式の変更toolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripSeparator8 = new ToolStripSeparator();
            this.iPL起動プログラムに指定ToolStripMenuItem = new ToolStripMenuItem();
            this.iPL起動プログラムの解除ToolStripMenuItem = new ToolStripMenuItem();
            this.contextMenuStrip2 = new ContextMenuStrip(this.components);
            this.ここにコピーCToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator9 = new ToolStripSeparator();
            this.キャンセルToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new ToolStripStatusLabel();
            this.imageList1 = new ImageList(this.components);
            this.imageList2 = new ImageList(this.components);
            this.imageList3 = new ImageList(this.components);
            this.openFileDialog1 = new OpenFileDialog();
            this.saveFileDialog1 = new SaveFileDialog();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            //
            // menuStrip1
            //
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.ファイルFToolStripMenuItem, this.編集EToolStripMenuItem, this.v4dToolStripMenuItem,
                this.ツールTToolStripMenuItem, this.ヘルプHToolStripMenuItem });
            this.ファイルFToolStripMenuItem.Text = "ファイル(&F)";
            this.ファイルFToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.イメージを開くOToolStripMenuItem, this.最近開いたToolStripMenuItem, this.toolStripSeparator1,
                this.イメージを閉じるCToolStripMenuItem, this.toolStripSeparator2, this.閉じるXToolStripMenuItem });
            this.ファイルFToolStripMenuItem.Click += new System.EventHandler(this.ファイルFToolStripMenuItem_Click);
            this.イメージを開くOToolStripMenuItem.Text = "イメージを開く(&O)...";
            this.イメージを開くOToolStripMenuItem.Click += new System.EventHandler(this.イメージを開くOToolStripMenuItem_Click);
            this.最近開いたToolStripMenuItem.Text = "最近開いたイメージ(&R)";
            this.最近開いたToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.toolStripMenuItem2, this.toolStripMenuItem3, this.toolStripMenuItem4,
                this.toolStripMenuItem5, this.toolStripMenuItem6 });
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuItem5_Click);
            this.toolStripMenuItem6.Click += new System.EventHandler(this.toolStripMenuItem6_Click);
            this.イメージを閉じるCToolStripMenuItem.Text = "イメージを閉じる(&C)";
            this.イメージを閉じるCToolStripMenuItem.Enabled = false;
            this.イメージを閉じるCToolStripMenuItem.Click += new System.EventHandler(this.イメージを閉じるCToolStripMenuItem_Click);
            this.閉じるXToolStripMenuItem.Text = "閉じる(&X)";
            this.閉じるXToolStripMenuItem.Click += new System.EventHandler(this.閉じるXToolStripMenuItem_Click);
            this.編集EToolStripMenuItem.Text = "編集(&E)";
            this.編集EToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.コピーToolStripMenuItem, this.貼り付けPToolStripMenuItem, this.toolStripSeparator3,
                this.フォルダへコピーToolStripMenuItem, this.toolStripSeparator4, this.全て選択ToolStripMenuItem });
            this.編集EToolStripMenuItem.Click += new System.EventHandler(this.編集EToolStripMenuItem_Click);
            this.コピーToolStripMenuItem.Text = "コピー(&C)";
            this.コピーToolStripMenuItem.Enabled = false;
            this.コピーToolStripMenuItem.Click += new System.EventHandler(this.コピーToolStripMenuItem_Click);
            this.貼り付けPToolStripMenuItem.Text = "貼り付け(&P)";
            this.貼り付けPToolStripMenuItem.Enabled = false;
            this.貼り付けPToolStripMenuItem.Click += new System.EventHandler(this.貼り付けPToolStripMenuItem_Click);
            this.フォルダへコピーToolStripMenuItem.Text = "フォルダへコピー(&F)...";
            this.フォルダへコピーToolStripMenuItem.Enabled = false;
            this.フォルダへコピーToolStripMenuItem.Click += new System.EventHandler(this.フォルダへコピーToolStripMenuItem_Click);
            this.全て選択ToolStripMenuItem.Text = "すべて選択(&A)";
            this.全て選択ToolStripMenuItem.Enabled = false;
            this.全て選択ToolStripMenuItem.Click += new System.EventHandler(this.全て選択ToolStripMenuItem_Click);
            this.v4dToolStripMenuItem.Text = "表示(&V)";
            this.v4dToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.大きいアイコンGToolStripMenuItem, this.小さいアイコンMToolStripMenuItem, this.一覧LToolStripMenuItem,
                this.詳細DToolStripMenuItem, this.toolStripSeparator7, this.アドレスの16進数表示ToolStripMenuItem });
            this.大きいアイコンGToolStripMenuItem.Text = "大きいアイコン(&G)";
            this.大きいアイコンGToolStripMenuItem.Click += new System.EventHandler(this.大きいアイコンGToolStripMenuItem_Click);
            this.小さいアイコンMToolStripMenuItem.Text = "小さいアイコン(&M)";
            this.小さいアイコンMToolStripMenuItem.Click += new System.EventHandler(this.小さいアイコンMToolStripMenuItem_Click);
            this.一覧LToolStripMenuItem.Text = "一覧(&L)";
            this.一覧LToolStripMenuItem.Click += new System.EventHandler(this.一覧LToolStripMenuItem_Click);
            this.詳細DToolStripMenuItem.Text = "詳細(&D)";
            this.詳細DToolStripMenuItem.Click += new System.EventHandler(this.詳細DToolStripMenuItem_Click);
            this.アドレスの16進数表示ToolStripMenuItem.Text = "アドレスの16進数表示(&H)";
            this.アドレスの16進数表示ToolStripMenuItem.Click += new System.EventHandler(this.アドレスの16進数表示ToolStripMenuItem_Click);
            this.ツールTToolStripMenuItem.Text = "ツール(&T)";
            this.ツールTToolStripMenuItem.DropDownItems.Add(this.オプションOToolStripMenuItem);
            this.オプションOToolStripMenuItem.Text = "オプション(&O)";
            this.オプションOToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.fAT12をLosAngelsとして開くToolStripMenuItem, this.binにアドレスヘッダをToolStripMenuItem });
            this.オプションOToolStripMenuItem.Click += new System.EventHandler(this.オプションOToolStripMenuItem_Click);
            this.fAT12をLosAngelsとして開くToolStripMenuItem.Text = "FAT12をLos-Angelsとして開く";
            this.fAT12をLosAngelsとして開くToolStripMenuItem.Click += new System.EventHandler(this.fAT12をLosAngelsとして開くToolStripMenuItem_Click);
            this.binにアドレスヘッダをToolStripMenuItem.Text = "binにアドレスヘッダを付ける";
            this.binにアドレスヘッダをToolStripMenuItem.Click += new System.EventHandler(this.binにアドレスヘッダをToolStripMenuItem_Click);
            this.ヘルプHToolStripMenuItem.Text = "ヘルプ(&H)";
            this.ヘルプHToolStripMenuItem.DropDownItems.Add(this.バージョン情報AToolStripMenuItem);
            this.バージョン情報AToolStripMenuItem.Text = "バージョン情報(&A)";
            this.バージョン情報AToolStripMenuItem.Click += new System.EventHandler(this.バージョン情報AToolStripMenuItem_Click);
            //
            // toolStrip1 (アイコンの画像がないので文字で表示する)
            //
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripButton1, this.toolStripSeparator10, this.コピーtoolStripButton, this.貼り付けtoolStripButton,
                this.toolStripSeparator11, this.toolStripDropDownButton1, this.toolStripButton4 });
            this.toolStripButton1.Text = "開く";
            this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            this.コピーtoolStripButton.Text = "コピー";
            this.コピーtoolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.コピーtoolStripButton.Enabled = false;
            this.コピーtoolStripButton.Click += new System.EventHandler(this.toolStripButton2_Click);
            this.貼り付けtoolStripButton.Text = "貼り付け";
            this.貼り付けtoolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.貼り付けtoolStripButton.Enabled = false;
            this.貼り付けtoolStripButton.Click += new System.EventHandler(this.toolStripButton3_Click);
            this.toolStripDropDownButton1.Text = "表示";
            this.toolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
                this.大きいアイコンGToolStripMenuItem1, this.小さいアイコンMToolStripMenuItem1,
                this.一覧LToolStripMenuItem1, this.詳細DToolStripMenuItem1 });
            this.大きいアイコンGToolStripMenuItem1.Text = "大きいアイコン(&G)";
            this.大きいアイコンGToolStripMenuItem1.Click += new System.EventHandler(this.大きいアイコンGToolStripMenuItem1_Click);
            this.小さいアイコンMToolStripMenuItem1.Text = "小さいアイコン(&M)";
            this.小さいアイコンMToolStripMenuItem1.Click += new System.EventHandler(this.小さいアイコンMToolStripMenuItem1_Click);
            this.一覧LToolStripMenuItem1.Text = "一覧(&L)";
            this.一覧LToolStripMenuItem1.Click += new System.EventHandler(this.一覧LToolStripMenuItem1_Click);
            this.詳細DToolStripMenuItem1.Text = "詳細(&D)";
            this.詳細DToolStripMenuItem1.Click += new System.EventHandler(this.詳細DToolStripMenuItem1_Click);
            this.toolStripButton4.Text = "16進";
            this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            //
            // splitContainer1
            //
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            this.splitContainer1.Panel2.Controls.Add(this.listView1);
            this.splitContainer1.Size = new Size(760, 409);
            this.splitContainer1.SplitterDistance = 180;
            //
            // treeView1
            //
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.AllowDrop = true;
            this.treeView1.HideSelection = false;
            this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.AfterExpand += new TreeViewEventHandler(this.treeView1_AfterExpand);
            this.treeView1.DragEnter += new DragEventHandler(this.treeView1_DragEnter);
            this.treeView1.DragOver += new DragEventHandler(this.treeView1_DragOver);
            this.treeView1.DragDrop += new DragEventHandler(this.treeView1_DragDrop);
            this.treeView1.DragLeave += new System.EventHandler(this.treeView1_DragLeave);
            //
            // listView1
            //
            this.columnHeader1.Text = "名前";
            this.columnHeader1.Width = 140;
            this.columnHeader2.Text = "サイズ";
            this.columnHeader2.TextAlign = HorizontalAlignment.Right;
            this.columnHeader2.Width = 70;
            this.columnHeader3.Text = "種類";
            this.columnHeader3.Width = 80;
            this.columnHeader4.Text = "日付";
            this.columnHeader4.Width = 130;
            this.columnHeader5.Text = "曜日";
            this.columnHeader5.Width = 40;
            this.columnHeader6.Text = "ロード";
            this.columnHeader6.TextAlign = HorizontalAlignment.Right;
            this.columnHeader6.Width = 60;
            this.columnHeader7.Text = "実行";
            this.columnHeader7.TextAlign = HorizontalAlignment.Right;
            this.columnHeader7.Width = 60;
            this.columnHeader8.Text = "クラスタ";
            this.columnHeader8.TextAlign = HorizontalAlignment.Right;
            this.columnHeader8.Width = 60;
            this.listView1.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1, this.columnHeader2, this.columnHeader3, this.columnHeader4,
                this.columnHeader5, this.columnHeader6, this.columnHeader7, this.columnHeader8 });
            this.listView1.Dock = DockStyle.Fill;
            this.listView1.View = View.Details;
            this.listView1.LabelEdit = true;
            this.listView1.AllowDrop = true;
            this.listView1.HideSelection = false;
            this.listView1.FullRowSelect = true;
            this.listView1.SmallImageList = this.imageList2;
            this.listView1.LargeImageList = this.imageList3;
            this.listView1.ContextMenuStrip = this.contextMenuStrip1;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.ColumnClick += new ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.KeyDown += new KeyEventHandler(this.listView1_KeyDown);
            this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
            this.listView1.BeforeLabelEdit += new LabelEditEventHandler(this.listView1_BeforeLabelEdit);
            this.listView1.AfterLabelEdit += new LabelEditEventHandler(this.listView1_AfterLabelEdit);
            this.listView1.ItemDrag += new ItemDragEventHandler(this.listView1_ItemDrag);
            this.listView1.DragEnter += new DragEventHandler(this.listView1_DragEnter);
            this.listView1.DragOver += new DragEventHandler(this.listView1_DragOver);
            this.listView1.DragDrop += new DragEventHandler(this.listView1_DragDrop);
            this.listView1.DragLeave += new System.EventHandler(this.listView1_DragLeave);
            this.listView1.QueryContinueDrag += new QueryContinueDragEventHandler(this.listView1_QueryContinueDrag);
            //
            // contextMenuStrip1
            //
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                this.コピーCToolStripMenuItem, this.貼り付けPToolStripMenuItem1, this.toolStripSeparator5,
                this.削除DToolStripMenuItem, this.名前の変更MToolStripMenuItem, this.toolStripSeparator6,
                this.新規Directoryの作成ToolStripMenuItem, this.ファイル形式の変更toolStripMenuItem1, this.toolStripSeparator8,
                this.iPL起動プログラムに指定ToolStripMenuItem, this.iPL起動プログラムの解除ToolStripMenuItem });
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            this.コピーCToolStripMenuItem.Text = "コピー(&C)";
            this.コピーCToolStripMenuItem.Click += new System.EventHandler(this.コピーCToolStripMenuItem_Click);
            this.貼り付けPToolStripMenuItem1.Text = "貼り付け(&P)";
            this.貼り付けPToolStripMenuItem1.Click += new System.EventHandler(this.貼り付けPToolStripMenuItem1_Click);
            this.削除DToolStripMenuItem.Text = "削除(&D)";
            this.削除DToolStripMenuItem.ShortcutKeys = Keys.Delete;
            this.削除DToolStripMenuItem.Click += new System.EventHandler(this.削除DToolStripMenuItem_Click);
            this.名前の変更MToolStripMenuItem.Text = "名前の変更(&M)";
            this.名前の変更MToolStripMenuItem.Click += new System.EventHandler(this.名前の変更MToolStripMenuItem_Click);
            this.新規Directoryの作成ToolStripMenuItem.Text = "新規Directoryの作成(&N)";
            this.新規Directoryの作成ToolStripMenuItem.Click += new System.EventHandler(this.新規Directoryの作成ToolStripMenuItem_Click);
            this.ファイル形式の変更toolStripMenuItem1.Text = "ファイル形式の変更(&R)";
            this.ファイル形式の変更toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            this.iPL起動プログラムに指定ToolStripMenuItem.Text = "IPL起動プログラムに指定";
            this.iPL起動プログラムに指定ToolStripMenuItem.Enabled = false;
            this.iPL起動プログラムに指定ToolStripMenuItem.Click += new System.EventHandler(this.iPL起動プログラムに指定ToolStripMenuItem_Click);
            this.iPL起動プログラムの解除ToolStripMenuItem.Text = "IPL起動プログラムの解除";
            this.iPL起動プログラムの解除ToolStripMenuItem.Enabled = false;
            this.iPL起動プログラムの解除ToolStripMenuItem.Click += new System.EventHandler(this.iPL起動プログラムの解除ToolStripMenuItem_Click);
            //
            // contextMenuStrip2 (右ボタンでドロップしたとき)
            //
            this.contextMenuStrip2.Items.AddRange(new ToolStripItem[] {
                this.ここにコピーCToolStripMenuItem, this.toolStripSeparator9, this.キャンセルToolStripMenuItem });
            this.ここにコピーCToolStripMenuItem.Text = "ここにコピー(&C)";
            this.ここにコピーCToolStripMenuItem.Click += new System.EventHandler(this.ここにコピーCToolStripMenuItem_Click);
            this.キャンセルToolStripMenuItem.Text = "キャンセル";
            //
            // statusStrip1
            //
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripStatusLabel1, this.toolStripStatusLabel2, this.toolStripStatusLabel3 });
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.TextAlign = ContentAlignment.MiddleLeft;
            //
            // imageList1～3 (アイコンの画像がないので空白の画像を入れておく)
            //
            this.imageList1.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new Size(16, 16);
            this.imageList2.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList2.ImageSize = new Size(16, 16);
            this.imageList3.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList3.ImageSize = new Size(32, 32);
            for (int i = 0; i < 10; i++)
            {
                if (i < 3)
                {
                    this.imageList1.Images.Add(new Bitmap(16, 16));
                }
                this.imageList2.Images.Add(new Bitmap(16, 16));
                this.imageList3.Images.Add(new Bitmap(32, 32));
            }
            //
            // openFileDialog1
            //
            this.openFileDialog1.Filter = "ディスクイメージ (*.2D;*.d88)|*.2D;*.2d;*.d88;*.D88|すべてのファイル (*.*)|*.*";
            this.openFileDialog1.Title = "ディスクイメージを開く";
            //
            // Form1
            //
            this.ClientSize = new Size(760, 480);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Text = "X1DiskExplorer";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.SystemColorsChanged += new System.EventHandler(this.Form1_SystemColorsChanged);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
