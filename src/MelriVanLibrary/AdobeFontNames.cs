/*
 * Returns the first comma-separated item from the second column of the first two-column table row
 * whose first column prefixes the given name, else empty.
 */
using System;

namespace MelriVanLibrary
{
	public static partial class AdobeFontNames
	{
		const int ARRAYROWCHARNAME = 0;
		const int ARRAYROWCOMPOSITION = 1;

		private static string[,] ADOBEARRAY;
		
		public static string FindNameByPrefix(string filename)
		{
			// Length counts every cell of the two-column table, so halving it gives the row count.
			int intRowTot1 = ADOBEARRAY.Length / 2;
			for (int intRowCount1 = 0; intRowCount1 < intRowTot1; intRowCount1++)
			{
				// Rows are checked in order, so an earlier shorter prefix wins over a later longer
				// one.
				if (filename.StartsWith(ADOBEARRAY[intRowCount1, ARRAYROWCHARNAME]))
				{
					char[] arrSeparators = new char[] { ',' };
					string[] arrComposition = ADOBEARRAY[intRowCount1, ARRAYROWCOMPOSITION].Split(arrSeparators, StringSplitOptions.RemoveEmptyEntries);
					return arrComposition[0];
				}
			}
			return string.Empty;
		}
	}
}
