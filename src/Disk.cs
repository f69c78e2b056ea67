/*
 * Disk holds the open image's bytes, a working FAT copy and the directory being shown; DiskInfo
 * holds the image's size and layout values, which the extract and FAT routines use as bounds.
 */
namespace test_HuExploer4
{
	/// <summary>
	/// 開いているディスクイメージの内容と、表示中のディレクトリの状態
	/// </summary>
	public class Disk
	{
		public byte[] Buffer;				//ディスクイメージ全体
		/// <summary>
		/// Working copy of the FAT; edits reach Buffer only when FatWriteToDiskImage copies it
		/// back.
		/// </summary>
		public byte[] FatBuffer;			//FATテーブル
		public int FatIndex;
		public int NumberOfEntryInSector;
		public int NumberOfFatUseSector;
		public int NumberOfSectorsInCluster;
		public int NumberOfRootEntrySpreadSector;
		public int LengthName;				//ファイル名の長さ（拡張子なし）
		public int LengthNameExt;			//ファイル名と拡張子の長さ
		/// <summary>
		/// Written over the first byte of every entry when delete_search_sub_directory clears a
		/// directory tree.
		/// </summary>
		public byte MarkEntryEnd;			//エントリー終端のマーク
		public int addSector;
		public int CurrentCluster;			//表示中のディレクトリのクラスタ
		public int CurrentDirIndex;			//表示中のディレクトリのインデックス
		public string CurrentDirName;
		public int TargetCluster;			//右ドロップの書き込み先クラスタ
		public int UsedClusters;
		public int UsedBytes;
		public string AdressPrintFormat = "{0:N0}";
	}

	/// <summary>
	/// ディスクイメージの形式の情報
	/// </summary>
	public class DiskInfo
	{
		public string Name;					//ディスクイメージのファイル名
		public int Size;
		public byte DiskMedia;
		public bool OpenedFlag;
		public bool ProtectedFlag;
		public bool ViewOnlyFlag;
		/// <summary>
		/// Upper bound for free-cluster scans and chain walks, and the step cap for loop detection
		/// in delete_FAT.
		/// </summary>
		public int MaxCluster;
		public int MaxSize;
		public int MaxTracks;
		public int MaxFile;
		public int ClusterSize;
		public int SectorSize;
		public int SectorPerTrack;
		public int TrackSize;
		public int EntryStartSector;
		public int FirstDataSector;
		public int RootDirIndex;
		public int RootDirCluster;
		public uint[] TrackIndex = new uint[164];	//d88ヘッダのトラックオフセット
	}
}
