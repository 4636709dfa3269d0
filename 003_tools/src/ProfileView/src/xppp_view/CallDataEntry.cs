using System;
using System.Collections;

namespace talrolor
{
	/// <summary>
	/// One call of a function on a thread (or a context switch away from it): when it started,
	/// its times and counter deltas, and flags (1 no begin, 2 no end,
	/// 4 callback, 8 DPC, 16 recursive).
	/// </summary>
	public class CallDataEntry
	{
		public enum EntryTypes
		{
			Call,
			CallCAP,
			FastCAP,
			DPC,
			ContextSwitch
		}

		public CallDataEntry(EntryTypes callType, UInt64 tick, uint[] counters)
		{
			CallType = callType;
			StartTick = tick;
			StartCounters = counters;
			LostCounters = new uint[counters.Length];
			// counter 0 is the time base; the others are the extras shown per function
			TotalCounters = new uint[Math.Max(counters.Length - 1, 0)];
			CallOutCounters = new uint[TotalCounters.Length];
		}

		public void SetFlags(uint flags)
		{
			Flags |= flags;
		}

		public EntryTypes	CallType		{ get; }
		public UInt64		StartTick		{ get; }
		public uint[]		StartCounters	{ get; }
		public uint[]		LostCounters	{ get; }
		public uint			Flags			{ get; set; }
		public uint			CallIns			{ get; set; }
		public uint			CallOuts		{ get; set; }
		public uint			Caller			{ get; set; }
		public uint			Callee			{ get; set; }
		public UInt64		LostTime		{ get; set; }
		public UInt64		TotalTime		{ get; set; }
		public UInt64		CallOutTime		{ get; set; }
		public uint[]		TotalCounters	{ get; }
		public uint[]		CallOutCounters	{ get; }
	};

	/// <summary>
	/// The call entries of a thread, in the order the calls began.
	/// </summary>
	public class CallDataEntryList : CollectionBase
	{
		// level: the call's nesting depth, which the callers pass and nothing reads
		public CallDataEntry Add(CallDataEntry.EntryTypes callType, UInt64 tick, uint level, uint[] counters)
		{
			CallDataEntry entry = new CallDataEntry(callType, tick, counters);
			List.Add(entry);
			return entry;
		}
	};
}
