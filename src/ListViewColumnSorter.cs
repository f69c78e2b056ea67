/*
 * Compares two ListView rows by the text in column SortColumn, either as strings or as numbers,
 * and applies Order, serving as the IComparer a ListView uses to sort.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace ExchangeLibrary
{
	/// <summary>
	/// ListViewの列を並べ替える比較クラス
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		public enum ComparerMode
		{
			None,
			String,
			Interger
		}

		public int SortColumn = 0;
		public SortOrder Order = SortOrder.None;
		public ComparerMode Mode = ComparerMode.String;
		public bool isHex = false;	//数値を16進数として比較する

		public int Compare(object x, object y)
		{
			string textX = ((ListViewItem)x).SubItems[SortColumn].Text;
			string textY = ((ListViewItem)y).SubItems[SortColumn].Text;
			int result;
			if (Mode == ComparerMode.String)
			{
				result = String.Compare(textX, textY);
			}
			else if (Mode == ComparerMode.Interger)
			{
				// 数値でないもの（ディレクトリの空のサイズなど）は数値より前
				result = ParseNumber(textX).CompareTo(ParseNumber(textY));
			}
			else
			{
				return 0;
			}
			if (Order == SortOrder.Descending)
			{
				return -result;
			}
			// With Order set to None, every pair compares as equal.
			return Order == SortOrder.Ascending ? result : 0;
		}

		private long ParseNumber(string text)
		{
			long value;
			if (isHex)
			{
				// Hex mode takes digits without a "0x" prefix, and text that fails to parse
				// becomes -1.
				return long.TryParse(text, NumberStyles.HexNumber, null, out value) ? value : -1;
			}
			// AllowThousands accepts "1,024" as 1024, using the current culture's separator.
			return long.TryParse(text, NumberStyles.AllowThousands, null, out value) ? value : -1;
		}
	}
}
