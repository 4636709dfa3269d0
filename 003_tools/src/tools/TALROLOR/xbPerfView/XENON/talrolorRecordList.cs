/*
 * Keeps Record objects in a typed list and sorts them in place by timestamp or by record type,
 * using one of two shared static comparers. Sorting goes through the underlying list's sort, so
 * records with equal keys may change their relative order.
 */
using System;
using System.Collections;

namespace talrolor
{
	[Serializable]
	public class RecordList : CollectionBase
	{
		public int Add(Record record)
		{
			return List.Add(record);
		}
		
		public Record this[int index]
		{
			get { return(Record) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Sorter class to compare TimeStamps
		/// </summary>
		private class TimeStampComparer : IComparer
		{
			public int Compare(Object x, Object y)
			{
				UInt64 tsx = ((Record)x).TimeStamp;
				UInt64 tsy = ((Record)y).TimeStamp;

				// Compares explicitly because the difference of two UInt64 values does not fit an
				// int result.
				return ((tsx < tsy) ? -1 : ((tsx > tsy) ? 1 : 0));
			}
		};

		/// <summary>
		/// Sorter class to compare RecordType
		/// </summary>
		private class RecordTypeComparer : IComparer
		{
			public int Compare(Object x, Object y)
			{
				int rtx = Convert.ToInt32(((Record)x).RecordType);
				int rty = Convert.ToInt32(((Record)y).RecordType);

				return rtx - rty;
			}
		};


		/// <summary>
		/// Sorter class (Strategy pattern) to sort TALROLOR records
		/// </summary>
		private static TimeStampComparer _timeSorter = new TimeStampComparer();
		private static RecordTypeComparer _recordSorter = new RecordTypeComparer();

		public enum SortKeys { TimeStamp, RecordType }
		/// <summary>
		/// Any key other than TimeStamp sorts by record type.
		/// </summary>
		public void Sort(SortKeys key)
		{
			IComparer comparer;

			if (key == SortKeys.TimeStamp)
			{
				comparer = _timeSorter;
			}
			else
			{
				comparer = _recordSorter;
			}

			this.InnerList.Sort(comparer);
		}
	};
}
