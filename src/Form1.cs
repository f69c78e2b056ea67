/*
 * Main Windows Forms window whose fields hold the designer-built menus, tree view, list view,
 * dialogs and tool strip, plus flags for context-menu, list-selection and drag-and-drop state. The
 * constructor runs InitializeComponent, then creates a list-view column sorter and one DiskInfo
 * and one Disk object, and sets both the list and the tree to the system menu font. If any of that
 * throws, the form disposes itself and rethrows. Dispose releases the designer component container
 * before the base form cleans up.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ExchangeLibrary;

namespace test_HuExploer4
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Created in the constructor after InitializeComponent, so it is non-null only once
        /// construction has succeeded.
        /// </summary>
        private ListViewColumnSorter lvwColumnSorter;

        /// <summary>
        /// Both disk objects are built once per form in the constructor and are not replaced
        /// anywhere in this class.
        /// </summary>
        private DiskInfo diskInfo;
        private Disk disk;

        /// <summary>
        /// Each flag starts false and stays as set until code clears it, so a handler that sets one
        /// must reset it or later events will see the old value.
        /// </summary>
        private bool isRightButton = false; //コンテクストメニューが操作対象であるときはTrue
        private bool isSelfListView = false; //自身のファイルリストの選択操作である時True
        private bool isTreeViewDandD = false; //自身のTreeViewからDragAndDropを開始したときにTrue
        private bool isFolderDandD = false; //自身のListViewからDragAndDropを開始したときにTrue
        private bool Unlock2DD2HD = false; //2ドットブート機能のロック解除

        /// <summary>
        /// Starts at 0.
        /// </summary>
        private int DDKey = 0; //DD2HD書き込み中判別用キー

        /// <summary>
        /// Stays null until something assigns it.
        /// </summary>
        private string tempFolderPath; //Dドライブ直下の書き込みはドライブルートをテンポラリ作業ディレクトリ変更

        private int listViewSelectedIndex; //ListViewのダブルクリック時専用

        /// <summary>
        /// Null until a selection is stored, so readers must check for null before using it.
        /// </summary>
        private ListView.SelectedListViewItemCollection selectedLvCollection = null; //ListViewのItemSelectCollection
        private TreeNode keepNode = null; //TreeViewのキープ用

        /// <summary>
        /// These control fields are assigned only by InitializeComponent and are null before it
        /// runs, which is why the constructor sets the listView1 and treeView1 fonts after that
        /// call.
        /// </summary>
        private MenuStrip menuStrip1;
        private ToolStripMenuItem ファイルFToolStripMenuItem;
        private ToolStripMenuItem 編集EToolStripMenuItem;
        private ToolStripMenuItem v4dToolStripMenuItem;
        private ToolStripMenuItem 大きいアイコンGToolStripMenuItem;
        private ToolStripMenuItem 小さいアイコンMToolStripMenuItem;
        private ToolStripMenuItem 一覧LToolStripMenuItem;
        private ToolStripMenuItem 詳細DToolStripMenuItem;
        private SplitContainer splitContainer1;
        private TreeView treeView1;
        private ListView listView1;
        private ToolStripMenuItem イメージを開くOToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem イメージを閉じるCToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private StatusStrip statusStrip1;
        private ToolStripMenuItem 閉じるXToolStripMenuItem;
        private ToolStripMenuItem 貼り付けPToolStripMenuItem;
        private ToolStripMenuItem コピーToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem フォルダへコピーToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem 全て選択ToolStripMenuItem;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private ImageList imageList1;
        private ImageList imageList2;
        private ImageList imageList3;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private FolderBrowserDialog folderBrowserDialog1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem コピーCToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem 削除DToolStripMenuItem;
        private ToolStripMenuItem 名前の変更MToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem 新規Directoryの作成ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem アドレスの16進数表示ToolStripMenuItem;
        private ToolStripMenuItem ファイル形式の変更toolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem 最近開いたToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem toolStripMenuItem6;
        private ToolStripMenuItem ヘルプHToolStripMenuItem;
        private ContextMenuStrip contextMenuStrip2;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem キャンセルToolStripMenuItem;
        private ToolStripMenuItem 貼り付けPToolStripMenuItem1;
        private ToolStripMenuItem ここにコピーCToolStripMenuItem;
        private ToolStripMenuItem バージョン情報AToolStripMenuItem;
        private ToolStripMenuItem ツールTToolStripMenuItem;
        private ToolStripMenuItem オプションOToolStripMenuItem;
        private ToolStripMenuItem fAT12をLosAngelsとして開くToolStripMenuItem;
        private ToolStripMenuItem binにアドレスヘッダをToolStripMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton コピーtoolStripButton;
        private ToolStripButton 貼り付けtoolStripButton;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripButton toolStripButton4;
        private ToolStripMenuItem 大きいアイコンGToolStripMenuItem1;
        private ToolStripMenuItem 小さいアイコンMToolStripMenuItem1;
        private ToolStripMenuItem 一覧LToolStripMenuItem1;
        private ToolStripMenuItem 詳細DToolStripMenuItem1;
        private ToolStripMenuItem iPL起動プログラムに指定ToolStripMenuItem;
        private ToolStripMenuItem iPL起動プログラムの解除ToolStripMenuItem;
        /// <summary>
        /// Designer container for components such as the image lists and dialogs; it may be null,
        /// so Dispose checks it first.
        /// </summary>
        private IContainer components;


        public Form1()
        {
            // InitializeComponent must run first, because the later steps use controls it creates.
            try
            {
                InitializeComponent();

                //ListView用ソーター作成
                this.lvwColumnSorter = new ListViewColumnSorter();

                diskInfo = new DiskInfo();
                disk = new Disk();

                // SystemInformation.MenuFont follows the operating system's menu font setting, so
                // the list and tree text matches the menus rather than the form's default font.
                listView1.Font = SystemInformation.MenuFont;
                treeView1.Font = SystemInformation.MenuFont;

            }
            catch (Exception)
            {
                // Disposing here frees any controls and handles already created before the
                // failure, since a constructor that throws gives the caller no object to dispose.
                Dispose(true);
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller sees where construction actually failed.
                throw;
            }
        }

        /// <summary>
        /// Dispose(true) comes from an explicit Dispose call and Dispose(false) from finalization.
        /// Only the true case touches the managed components container, while base.Dispose runs in
        /// both cases so the form's own resources are always released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
