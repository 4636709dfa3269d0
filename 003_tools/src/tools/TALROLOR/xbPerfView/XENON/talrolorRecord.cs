using System;
using System.IO;

namespace talrolor
{
	/// <summary>
	/// Serialized as the base fields, then Caller, Callee, an Int32 counter count and each counter
	/// as a UInt32. With 4 counters the counter block is 4 + 4*4 = 20 bytes.
	/// </summary>
	public class RecordFastCapBegin : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="caller">caller of the function</param>
		/// <param name="callee">callee of the function</param>
		/// <param name="counters">array of counter values</param>
		public RecordFastCapBegin(UInt64 timeStamp, UInt32 caller, UInt32 callee, UInt32 [] counters)
		{
			_RecordType = RecordTypes.FastCapBegin;
			_TimeStamp = timeStamp;
			_caller = caller;
			_callee = callee;
			// Cloned so later changes to the caller's array do not alter the record. A null array
			// throws here.
			_counters = (UInt32 [])counters.Clone();
		}

		/// <summary>
		/// Protected data members for this class
		/// </summary>
		protected UInt32 _caller;
		protected UInt32 _callee;
		protected UInt32[] _counters;


		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	Caller		{ get { return _caller; } }
		public UInt32	Callee		{ get { return _callee; } }
		/// <summary>
		/// Returns the record's own array, so writes through it change the record.
		/// </summary>
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			// The count comes first so a reader knows how many UInt32 values follow. An empty
			// array writes just a 0.
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);

			bw.Write(this.Caller);
			bw.Write(this.Callee);
			SerializeCounters(bw);
		}
	};


	/// <summary>
	/// Serialized as the base fields, then Caller, an Int32 counter count and the counters.
	/// </summary>
	public class RecordFastCapEnd : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="caller">caller of the function</param>
		/// <param name="counters">array of counter values</param>
		public RecordFastCapEnd(UInt64 timeStamp, UInt32 caller, UInt32 [] counters)
		{
			_RecordType = RecordTypes.FastCapEnd;
			_TimeStamp = timeStamp;
			_caller = caller;
			_counters = (UInt32 [])counters.Clone();

		}

		/// <summary>
		/// Protected data members of this class
		/// </summary>
		protected UInt32 _caller;
		protected UInt32[] _counters;


		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	Caller		{ get { return _caller; } }
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);

			bw.Write(this.Caller);
			SerializeCounters(bw);
		}

	};


	/// <summary>
	/// Serialized as the base fields, then Caller, an Int32 counter count and the counters. This is
	/// the same layout as RecordFastCapEnd.
	/// </summary>
	public class RecordCallCapBegin : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="caller">caller of the function</param>
		/// <param name="counters">array of counter values</param>
		public RecordCallCapBegin(UInt64 timeStamp, UInt32 caller, UInt32 [] counters)
		{
			_RecordType = RecordTypes.CallCapBegin;
			_TimeStamp = timeStamp;
			_caller = caller;
			_counters = (UInt32 [])counters.Clone();
		}

		/// <summary>
		/// Protected data members for this class
		/// </summary>
		protected UInt32 _caller;
		protected UInt32 [] _counters;


		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	Caller		{ get { return _caller; } }
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);

			bw.Write(this.Caller);
			SerializeCounters(bw);
		}
	};

	/// <summary>
	/// Serialized as the base fields, then Caller, an Int32 counter count and the counters.
	/// </summary>
	public class RecordCallCapEnd : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="caller">caller of the function</param>
		/// <param name="counters">array of counter values</param>
		public RecordCallCapEnd(UInt64 timeStamp, UInt32 caller, UInt32 [] counters)
		{
			_RecordType = RecordTypes.CallCapEnd;
			_TimeStamp = timeStamp;
			_caller = caller;
			_counters = (UInt32 [])counters.Clone();
		}

		/// <summary>
		/// Protected data members of this class
		/// </summary>
		protected UInt32 _caller;
		protected UInt32[] _counters;

		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	Caller		{ get { return _caller; } }
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);
			bw.Write(this.Caller);
			SerializeCounters(bw);
		}
	};

	/// <summary>
	/// Serialized as the base fields, then the new thread id, an Int32 counter count and the
	/// counters.
	/// </summary>
	public class RecordContextSwitch : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="newTid">thread id of the thread context switched to</param>
		/// <param name="counters">array of counter values</param>
		public RecordContextSwitch(UInt64 timeStamp, UInt32 newTid, UInt32 [] counters)
		{
			_RecordType = RecordTypes.ContextSwitch;
			_TimeStamp = timeStamp;
			_newTid = newTid;
			_counters = (UInt32 [])counters.Clone();
		}

		/// <summary>
		/// Protected data members of this class
		/// </summary>
		protected UInt32 _newTid;
		protected UInt32[] _counters;

		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	ThreadId	{ get { return _newTid; } }
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);
			bw.Write(this.ThreadId);
			SerializeCounters(bw);
		}
	};

	/// <summary>
	/// Serialized as the base fields, then the thread id, an Int32 counter count and the counters.
	/// </summary>
	public class RecordCapSessionStart : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="currentTid">thread id of the thread being profile</param>
		/// <param name="counters">array of counter values</param>
		public RecordCapSessionStart(UInt64 timeStamp, UInt32 currentTid, UInt32 [] counters)
		{
			_RecordType = RecordTypes.CapSessionStart;
			_TimeStamp = timeStamp;
			_currentTid = currentTid;
			_counters = (UInt32 [])counters.Clone();
		}

		/// <summary>
		/// Protected data members of this class
		/// </summary>
		protected UInt32 _currentTid;
		protected UInt32[] _counters;

		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	ThreadId	{ get { return _currentTid; } }
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);
			bw.Write(this.ThreadId);
			SerializeCounters(bw);
		}
	};

	/// <summary>
	/// Serialized as the base fields, then the thread id, an Int32 counter count and the counters.
	/// </summary>
	public class RecordCapSessionStop : Record
	{
		/// <summary>
		/// Concrete class constructor
		/// </summary>
		/// <param name="timeStamp">time stamp</param>
		/// <param name="currentTid">thread id of the thread being profile</param>
		/// <param name="counters">array of counter values</param>
		public RecordCapSessionStop(UInt64 timeStamp, UInt32 currentTid, UInt32 [] counters)
		{
			_RecordType = RecordTypes.CapSessionStop;
			_TimeStamp = timeStamp;
			_currentTid = currentTid;
			_counters = (UInt32 [])counters.Clone();
		}

		/// <summary>
		/// Protected data members of this class
		/// </summary>
		protected UInt32 _currentTid;
		protected UInt32[] _counters;

		/// <summary>
		/// Record-specific properties
		/// </summary>
		public UInt32	ThreadId	{ get { return _currentTid; } }
		public UInt32[]	Counters	{ get { return _counters; } }

		/// <summary>
		/// Serialization methods
		/// </summary>
		private void SerializeCounters(BinaryWriter bw)
		{
			bw.Write(_counters.Length);
			foreach (UInt32 counter in _counters)
			{
				bw.Write(counter);
			}
		}

		public override void Serialize(BinaryWriter bw)
		{
			base.Serialize(bw);
			bw.Write(this.ThreadId);
			SerializeCounters(bw);
		}
	};
}
