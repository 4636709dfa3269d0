/*
 * Holds one warning's text, event ID, priority and fatal flag; sorting orders by event ID, then
 * priority, both ascending.
 */
using System;

namespace Pix
{
    public struct WarningItem : IComparable
    {
		public string Text;
		public int EventID;
		public int Priority;
		public bool FatalForAnalysis;
	
		public WarningItem(string text, int eventID, int priority, bool fatalForAnalysis)
		{
			Text = text;
			EventID = eventID;
			Priority = priority;
			FatalForAnalysis = fatalForAnalysis;
		}
	
		/// <summary>
		/// Text and FatalForAnalysis do not affect order; null or other types throw.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is WarningItem)
			{
				WarningItem other = (WarningItem)obj;
				int result = EventID.CompareTo(other.EventID);
				if (result != 0)
					return result;
				else
					return Priority.CompareTo(other.Priority);
			}
			else
				throw new ArgumentException("object is not a WarningItem");
		}
    }
}
