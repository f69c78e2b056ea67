/*
 * Holds window placement, list column widths, view and option flags, splitter position and five
 * recent-file entries as plain public fields, one field per stored setting, with no checks on any
 * value.
 */
namespace test_HuExploer4
{
	/// <summary>
	/// 設定ファイル（実行ファイル名.xml）の内容
	/// </summary>
	public class AppConfig
	{
		public int Width;
		public int Height;
		public int Left;
		public int Top;
		public bool maximize;
		public int NameWidth;
		public int SizeWidth;
		public int TypeWidth;
		public int DateWidth;
		public int wDayWidth;
		public int LoadWidth;
		public int ExecWidth;
		public int ClusWidth;
		public int View;
		public int SplitterDistance;
		public bool HexPrint;
		public bool AddAddres;
		public bool LOSView;
		public bool Unlock2DD2HD;
		public string RecentFiles0;
		public string RecentFiles1;
		public string RecentFiles2;
		public string RecentFiles3;
		public string RecentFiles4;
	}
}
