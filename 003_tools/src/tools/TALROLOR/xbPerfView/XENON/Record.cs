using System;
using System.IO;

namespace talrolor
{
	/// <summary>
	/// Base of the profile records read from a capture; each record knows its type and time stamp
	/// and writes itself out (type, then time stamp, then what the concrete record adds).
	/// </summary>
	public abstract class Record
	{
		public enum RecordTypes
		{
			FastCapBegin,
			FastCapEnd,
			CallCapBegin,
			CallCapEnd,
			ContextSwitch,
			CapSessionStart,
			CapSessionStop
		}

		protected RecordTypes _RecordType;
		protected UInt64 _TimeStamp;

		public RecordTypes	RecordType	{ get { return _RecordType; } }
		public UInt64		TimeStamp	{ get { return _TimeStamp; } }

		public virtual void Serialize(BinaryWriter bw)
		{
			bw.Write((UInt16)_RecordType);
			bw.Write(_TimeStamp);
		}
	};

	/// <summary>
	/// File header of a saved profile: its version and whether it has been written to a file.
	/// </summary>
	[Serializable]
	public class RecordFileHeader
	{
		// "TLRL" as the first four bytes of a saved profile
		public const uint Signature = 0x4C524C54;

		public RecordFileHeader(uint version)
		{
			Version = version;
		}

		public uint		Version			{ get; set; }
		public int		TotalRecords	{ get; set; }
		public bool		Serialized		{ get; set; }
	};

	/// <summary>
	/// What the console told about the profiling session.
	/// </summary>
	[Serializable]
	public class RecordSessionInfo
	{
		public string	TitleName				{ get; set; }
		public string	XboxName				{ get; set; }
		public uint		NumberOfCPUs			{ get; set; }
		public UInt64	PerformanceFrequency	{ get; set; }
		public uint		KernelBuildNumber		{ get; set; }
		public UInt64	TimeStarted				{ get; set; }	// FILETIME
		public UInt64	TimeStopped				{ get; set; }	// FILETIME
		public uint		ProfileFlags			{ get; set; }

		// length of the session in seconds
		public double	SessionTime	{ get { return (double)(TimeStopped - TimeStarted) / 10000000.0; } }
	};

	/// <summary>
	/// A module (executable or DLL) loaded on the console while profiling, and its symbols.
	/// </summary>
	[Serializable]
	public class RecordModule
	{
		public string	Name				{ get; set; }
		public uint		ModuleBase			{ get; set; }
		public uint		Size				{ get; set; }
		public string	SymbolPath			{ get; set; }
		public Guid		SymbolGuid			{ get; set; }
		public uint		ModuleTimeStamp		{ get; set; }	// time_t
		public uint		PdbAge				{ get; set; }
		public bool		SymbolRequired		{ get; set; }
		public bool		SymbolSerialized	{ get; set; }
	};

	/// <summary>
	/// A symbol looked up once and kept with the document; names are hashes into the string pool.
	/// </summary>
	[Serializable]
	public class RecordSymbol
	{
		public uint		Address			{ get; set; }
		public uint		Size			{ get; set; }
		public uint		LineNumber		{ get; set; }
		public int		SourceFileHash	{ get; set; }
		public int		SymbolHash		{ get; set; }
	};
}
