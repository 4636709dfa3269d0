using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace talrolor
{
	/// <summary>
	/// The ThreadProfileData class keeps thread data for a thread. This includes:
	///
	///	- the call data entry list. The call data entry list contains call entries for this thread
	///	- the thread time counter. This is a count of total time for all function on this thread.
	///	- the thread lost time counter. This is a count of lost time for all functions on this thread.
	///
	/// In addition keeps data on the call stack and other processing state needed
	/// when processing a raw data file.
	///
	/// </summary>
	
	public partial class ThreadProfileData
	{
		/// <summary>
		///  The ThreadStates enum lists the valid states that a thread can possibly
		///  have in the ThreadProfileData class.
		/// </summary>
		public enum ThreadStates
		{
			Active,
			Inactive,
			Stopped
		}

		protected uint _threadId;
		protected Stack _callStack;
		protected ThreadStates _threadState;
		protected CallDataEntry _lastContextSwitch;
		protected CallDataEntryList _entryList;
		protected UInt64 _lastActiveTime;
		protected UInt64 _lastInactiveTime;
		protected UInt64 _startTime;
		protected UInt64 _stopTime;
		protected UInt64 _totalTime;
		protected UInt64 _lostTime;
		protected uint[] _lastActiveCounters;
		protected uint[] _lastInactiveCounters;
		protected uint[] _startCounters;
		protected uint[] _stopCounters;
		protected uint[] _totalCounters;
		protected uint[] _lostCounters;
		protected UInt64 _totalCalls;
		protected bool _inDPC;
		private uint _perCallOverhead;
		protected talrolorDoc _ownerDoc;

		/// <summary>
		/// The counters array is stored as given, not copied, as both the start and the
		/// last-inactive counters. Its length sets the size of _totalCounters.
		/// </summary>
		public ThreadProfileData(uint threadId, UInt64 startTime, talrolorDoc ownerDoc, uint[] counters)
		{
			_threadId = threadId;
			_callStack = new Stack();
			_entryList = new CallDataEntryList();
			// A new thread starts Inactive. Activate measures its first gap from
			// _lastInactiveTime, which is the start time here.
			_threadState = ThreadStates.Inactive;
			_ownerDoc = ownerDoc;

			_startTime = startTime;
			_lastInactiveTime = startTime;

			// apply the per call overhead only when GlobalData does not ask to include
			// overhead and we are processing user mode call entries. Per call overhead
			// probably not a good idea if we are processing kernel mode call entries.

			UInt64 mappedCycleCounterThunkOverhead = ownerDoc.SessionInfo.PerformanceFrequency * 640 / 3200000000;

			// The overhead is computed by multiplying before dividing so integer division keeps
			// precision. A PerformanceFrequency of 3,200,000,000 gives 640, and one of 10,000,000
			// gives 2. Frequencies below 5,000,000 truncate to 0.
			if (((ownerDoc.ProfileFlags & 0x40000000u) == 0) && !GlobalData.IncludeOverhead)
			{
				_perCallOverhead = (uint)mappedCycleCounterThunkOverhead;
			}
			else
			{
				_perCallOverhead = 0;
			}

			_startCounters = counters;
			_lastInactiveCounters = counters;
			_totalCounters = new uint[counters.Length];

		}


		/// <summary>
		///  The ThreadId property returns the thread is for the instance
		/// </summary>

		public uint ThreadId
		{
			get { return _threadId; }
		}


		/// <summary>
		///  The IsInDPC property returns whether this thread is in DPC processing
		/// </summary>

		public bool IsInDPC
		{
			get { return _inDPC; }
		}


		/// <summary>
		///  The EntryList property returns the call entry list for this thread.
		/// </summary>

		public CallDataEntryList EntryList
		{
			get { return _entryList; }
		}

		#region Helper Functions

		private bool InsideCall()
		{
			return (_callStack.Count != 0);
		}

		private CallDataEntry LastCallEntry()
		{
			return (CallDataEntry)_callStack.Peek();
		}

		#endregion

		/// <summary>
		///  The CallBegin member function processes the CallBegin or CapBegin entries in the data stream. It
		///  updates the call data list for this thread.
		/// </summary>

		public void CallBegin(UInt64 tick, uint caller, uint callee, CallDataEntry.EntryTypes callType, uint[] counters)
		{
			// The depth is the stack count before this entry is pushed, so a top-level call gets
			// depth 0.
			CallDataEntry callEntry = _entryList.Add(callType, tick, (uint)_callStack.Count, counters);

			// default this call entry to valid
			callEntry.SetFlags(0x2u);
			callEntry.CallIns = 1;

			// A DPC entry with no caller records the callee as its own caller. The call stack is
			// not consulted, so no parent gets a CallOut and no miss or recursion check runs.
			if (caller == 0 && callType == CallDataEntry.EntryTypes.DPC)
			{
				// entry is in interrupt
				callEntry.SetFlags(0x8u);				
				
				_inDPC = true;
				
				caller = callee;

			}
			else if (InsideCall())
			{
				CallDataEntry topEntry = LastCallEntry();

				topEntry.CallOuts++;
				
				if (callType == CallDataEntry.EntryTypes.Call)
				{
					// Only plain Call entries can be flagged as a miss. CallCAP entries take their
					// caller from the stack top instead.
					if (caller != topEntry.Callee)
					{
						// entry is a miss
						callEntry.SetFlags(0x4u);
					}
				}
				else if (callType == CallDataEntry.EntryTypes.CallCAP)
				{
					caller = topEntry.Callee;
				}

				// This runs before the new entry is pushed, so it only matches ancestors. It does
				// not stop at the first match.
				foreach (CallDataEntry entry in _callStack)
				{
					if (entry.Callee == callee)
					{
						// entry is a recursion
						callEntry.SetFlags(0x10u);
					}
				}
			}

			callEntry.Caller = caller;
			callEntry.Callee = callee;

			// Each call starts with the per-call overhead as lost time. This is 0 when overhead is
			// included or the profile flag is set.
			callEntry.LostTime = _perCallOverhead;
			_callStack.Push(callEntry);
		}

		/// <summary>
		///  The Activate member function processes the Activate entry in the data stream. It
		///  updates the appropriate call data list.
		/// </summary>

		public void Activate(UInt64 tick, uint[] counters)
		{
			_threadState = ThreadStates.Active;

			// A start time of 0 means the start was unknown at construction, so the first Activate
			// supplies the start tick and counters.
			if (_startTime == 0)
			{
				_startTime = tick;
				_lastInactiveTime = tick;
				_startCounters = counters;
				_lastInactiveCounters = counters;
			}

			_lastActiveTime = tick;
			_lastActiveCounters = counters;

			// context switch time.

			UInt64 contextSwitchTime = tick - _lastInactiveTime;

			// The counter deltas use uint arithmetic, so a counter that wrapped between the two
			// samples still gives the right difference, e.g. 5 - 4294967290 = 11.
			// _lastInactiveCounters must be at least as long as counters.
			uint[] contextSwitchCounters = new uint[counters.Length];
			for (int i = 0; i < counters.Length; i++)
			{
				contextSwitchCounters[i] = counters[i] - _lastInactiveCounters[i];
			}
			

			// A zero gap skips all lost-time bookkeeping. A nonzero gap is added to the thread's
			// lost time and recorded on _lastContextSwitch, which must already be set by then.
			if (contextSwitchTime != 0)
			{
				_lostTime += contextSwitchTime;
				_lastContextSwitch.TotalTime = contextSwitchTime;
				
				AdjustLostTime(contextSwitchTime, contextSwitchCounters);
			}
		}

		/// <summary>
		///  The Stop member function processes the Stop entry in the data stream. It
		///  updates the appropriate call data list.
		/// </summary>

		public void Stop(UInt64 tick, uint[] counters)
		{
			// Stop records the end tick and counters only. The call stack and state totals are
			// left as they are.
			_threadState = ThreadStates.Stopped;
			_stopTime = tick;
			_stopCounters = counters;
		}


		/// <summary>
		///  The IsInDpc member determines whether the thread is in a DPC pseudo call.
		/// </summary>

		public bool IsInDpc()
		{
			return false;
		}
	}
}
