using System;

namespace talrolor
{
	/// <summary>
	/// Call end, context switch and end-of-session processing of a thread's call stack.
	/// </summary>
	public partial class ThreadProfileData
	{
		/// <summary>
		///  The CallEnd member function processes the CallEnd or CapEnd entries in the data stream: it pops
		///  the call, works out its time and counters less what was lost, and adds them to its caller's call
		///  outs. A call still open at the end of the session is ended with noEnd set and keeps its "no end" flag.
		/// </summary>

		public void CallEnd(UInt64 tick, uint caller, CallDataEntry.EntryTypes callType, uint[] counters, bool noEnd)
		{
			CallDataEntry callEntry;

			if (InsideCall())
			{
				callEntry = (CallDataEntry)_callStack.Pop();
			}
			else
			{
				// the call began before the session did
				callEntry = _entryList.Add(callType, _startTime, 0, _startCounters);
				callEntry.SetFlags(0x1u);
				callEntry.CallIns = 1;
				callEntry.Callee = caller;
			}

			if (!noEnd)
			{
				callEntry.Flags &= ~0x2u;
			}

			UInt64 elapsed = tick - callEntry.StartTick;
			callEntry.TotalTime = (elapsed > callEntry.LostTime) ? elapsed - callEntry.LostTime : 0;
			for (int i = 0; i < callEntry.TotalCounters.Length; i++)
			{
				callEntry.TotalCounters[i] = counters[i + 1] - callEntry.StartCounters[i + 1] - callEntry.LostCounters[i + 1];
			}
			_totalCalls++;

			if (InsideCall())
			{
				CallDataEntry parent = LastCallEntry();
				parent.CallOutTime += callEntry.TotalTime;
				// the overhead of this call was spent inside every call open on the stack
				AdjustLostTime(_perCallOverhead, Array.Empty<uint>());
				for (int i = 0; i < callEntry.TotalCounters.Length; i++)
				{
					parent.CallOutCounters[i] += callEntry.TotalCounters[i];
				}
			}
		}

		/// <summary>
		///  The Deactivate member function processes a context switch away from this thread.
		/// </summary>

		public void Deactivate(UInt64 tick, uint newTid, uint[] counters)
		{
			_threadState = ThreadStates.Inactive;
			_lastInactiveTime = tick;
			_lastInactiveCounters = counters;
			_totalTime += tick - _lastActiveTime;

			_lastContextSwitch = _entryList.Add(CallDataEntry.EntryTypes.ContextSwitch, tick, (uint)_callStack.Count, counters);
			_lastContextSwitch.Callee = newTid;
		}

		/// <summary>
		///  The AdjustLostTime member function takes time (and counts) spent away from this thread
		///  out of every call that is open on it.
		/// </summary>

		public void AdjustLostTime(UInt64 lostTime, uint[] lostCounters)
		{
			foreach (CallDataEntry entry in _callStack)
			{
				entry.LostTime += lostTime;
				for (int i = 0; i < lostCounters.Length && i < entry.LostCounters.Length; i++)
				{
					entry.LostCounters[i] += lostCounters[i];
				}
			}
		}

		/// <summary>
		///  The PostProcessing member function ends the calls still open when the session stopped,
		///  at the session's end or, for a thread switched away, when it last ran.
		/// </summary>

		public void PostProcessing(UInt64 startTime, UInt64 stopTime, uint[] startCounters, uint[] stopCounters)
		{
			if (_threadState == ThreadStates.Active)
			{
				_totalTime += stopTime - _lastActiveTime;
			}
			else
			{
				stopTime = _lastInactiveTime;
				stopCounters = _lastInactiveCounters;
			}

			while (InsideCall())
			{
				CallDataEntry top = LastCallEntry();
				CallEnd(stopTime, top.Callee, top.CallType, stopCounters, true);
			}
			Stop(stopTime, stopCounters);
		}
	}
}
