using System;
using System.Collections;
using System.Windows.Forms;



namespace talrolor
{
	/// <summary>
	/// The ThreadList class responsible for keeping and managing a
	/// collection of instances of the ThreadProfileData class. The
	/// ThreadProfileData class contains all the call entry data for
	/// a particular thread.
	/// </summary>
	public class ThreadList : System.Collections.CollectionBase
	{
		/// <summary>
		/// The Find function takes a thread id and searches the thread collection
		/// looking for a reference to a ThreadProfileData instance for that thread.
		/// If a reference is found, it is returned otherwise, null is returned.
		/// </summary>

		internal ThreadProfileData Find(uint threadId)
		{
			// The binary search only works because Create re-sorts the list by thread id after
			// every insertion. _finder compares an element with a bare uint, so the key passed
			// here must be a uint, not a ThreadProfileData.
			int idx = InnerList.BinarySearch(threadId, _finder);
			if (idx >= 0)
			{
				return this[idx];
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// The Create function takes a thread id and creates a ThreadProfileData 
		/// instance returns a reference to that instance to the caller. 
		/// </summary>

		internal ThreadProfileData Create(uint threadId, UInt64 startTime, talrolorDoc ownerDoc, uint[] counters)
		{
			ThreadProfileData profileData = new ThreadProfileData(threadId, startTime, ownerDoc, counters);
			List.Add(profileData);
			// Re-sorting after each new thread keeps the list in thread id order, which Find
			// depends on.
			InnerList.Sort(_sorter);
			return profileData;
		}


		public ThreadProfileData AddThread(uint threadId, UInt64 startTime, talrolorDoc ownerDoc, uint[] counters)
		{
			// For an id that is already present, the existing entry is returned and startTime,
			// ownerDoc and counters are ignored.
			ThreadProfileData ret = Find(threadId);
			if (ret == null)
			  ret = Create(threadId, startTime, ownerDoc, counters);

			return ret;
		}


		public ThreadProfileData this[int index]
		{
			get {return ((ThreadProfileData)(List[index])); }
			set {List[index] = value; }
		}

		/// <summary>
		/// Add appends without sorting. Lists filled this way must already be in thread id order
		/// before Find is used.
		/// </summary>
		public int Add(ThreadProfileData thread)
		{
			return List.Add(thread);
		}

		static FindThreadIdComparer _finder = new FindThreadIdComparer();
		static SortByThreadIdComparer _sorter = new SortByThreadIdComparer();

		internal class FindThreadIdComparer :System.Collections.IComparer
		{
			public int Compare(object x, object y)
			{
				uint x_val = ((ThreadProfileData)x).ThreadId;
				uint y_val = (uint)y;
				return (int)(unchecked (x_val - y_val));
			}
		}

		internal class SortByThreadIdComparer :System.Collections.IComparer
		{
			public int Compare(object x, object y)
			{
				uint x_val = ((ThreadProfileData)x).ThreadId;
				uint y_val = ((ThreadProfileData)y).ThreadId;
				return (int) unchecked(x_val - y_val);
			}
		}
	}
}
