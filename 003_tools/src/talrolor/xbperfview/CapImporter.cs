using System;
using System.IO;

namespace talrolor
{
	/// <summary>
	/// Reads the .cap capture that the console's profiler writes (xe:\xbperfview.cap) and builds a document from it.
	///
	/// Layout of a .cap (little endian; a string is a 7-bit encoded length then UTF-8 bytes, as BinaryWriter writes it):
	///   uint32 profile flags (0x40000000 trace recording, 1 L2 misses captured)
	///   uint32 number of CPUs (hardware threads), uint32 kernel build number
	///   uint64 performance frequency (time stamp ticks per second)
	///   uint64 time started, uint64 time stopped (FILETIME)
	///   string title name, string Xbox name
	///   uint32 n, then n x uint32 counter types (n at most 6; counter 0 is the time base)
	///   uint32 number of modules, then per module:
	///     string name, uint32 base address, uint32 size, string symbol path, 16 bytes PDB GUID, uint32 PDB age, uint32 time stamp (time_t)
	///   then records up to the end of the file, each:
	///     uint16 kind: 0 XPROFREC_FASTCAP_START, 1 XPROFREC_FASTCAP_END, 2 XPROFREC_CALLCAP_BEGIN, 3 XPROFREC_CALLCAP_END,
	///                  4 XPROF_THREAD_SWITCH, 5 XPROF_START, 6 XPROF_STOP
	///     uint16 cpu (0-5), uint64 time stamp
	///     uint32 address or thread id: FASTCAP_START the calling function, FASTCAP_END/CALLCAP_* the function,
	///            THREAD_SWITCH the thread switched to, START/STOP the thread running
	///     uint32 the called function (FASTCAP_START; 0 otherwise)
	///     n x uint32 counter values
	/// </summary>
	public class CapImporter
	{
		private string _fileName;
		private bool _deleteFile;

		public CapImporter(string fileName, bool deleteFile)
		{
			_fileName = fileName;
			_deleteFile = deleteFile;
		}

		public talrolorDoc Import()
		{
			talrolorDoc doc = new talrolorDoc();
			try
			{
				using (BinaryReader br = new BinaryReader(File.OpenRead(_fileName)))
				{
					uint profileFlags = br.ReadUInt32();
					uint numberOfCPUs = br.ReadUInt32();
					uint kernelBuildNumber = br.ReadUInt32();
					UInt64 perfFrequency = br.ReadUInt64();
					UInt64 timeStarted = br.ReadUInt64();
					UInt64 timeStopped = br.ReadUInt64();
					string titleName = br.ReadString();
					doc.AddSessionInfo(titleName, br.ReadString(), timeStarted, timeStopped, numberOfCPUs, kernelBuildNumber, perfFrequency, profileFlags);
					doc.ProfileFlags = profileFlags;

					uint[] counterTypes = new uint[br.ReadUInt32()];
					for (int i = 0; i < counterTypes.Length; i++)
					{
						counterTypes[i] = br.ReadUInt32();
					}
					doc.CounterTypes = counterTypes;

					uint modules = br.ReadUInt32();
					for (uint i = 0; i < modules; i++)
					{
						doc.AddModule(br.ReadString(), br.ReadUInt32(), br.ReadUInt32(), br.ReadString(), new Guid(br.ReadBytes(16)),
							br.ReadUInt32(), br.ReadUInt32());
					}

					while (br.BaseStream.Position < br.BaseStream.Length)
					{
						Record.RecordTypes kind = (Record.RecordTypes)br.ReadUInt16();
						uint cpu = br.ReadUInt16();
						UInt64 timeStamp = br.ReadUInt64();
						uint address = br.ReadUInt32();
						uint callee = br.ReadUInt32();
						uint[] counters = new uint[counterTypes.Length];
						for (int i = 0; i < counters.Length; i++)
						{
							counters[i] = br.ReadUInt32();
						}

						switch (kind)
						{
							case Record.RecordTypes.FastCapBegin:
								doc.AddFastCapBegin(cpu, timeStamp, address, callee, counters);
								break;
							case Record.RecordTypes.FastCapEnd:
								doc.AddFastCapEnd(cpu, timeStamp, address, counters);
								break;
							case Record.RecordTypes.CallCapBegin:
								doc.AddCallCapBegin(cpu, timeStamp, address, counters);
								break;
							case Record.RecordTypes.CallCapEnd:
								doc.AddCallCapEnd(cpu, timeStamp, address, counters);
								break;
							case Record.RecordTypes.ContextSwitch:
								doc.AddContextSwitch(cpu, timeStamp, address, counters);
								break;
							case Record.RecordTypes.CapSessionStart:
								doc.AddCapSessionStart(cpu, timeStamp, address, counters);
								break;
							case Record.RecordTypes.CapSessionStop:
								doc.AddCapSessionStop(cpu, timeStamp, address, counters);
								break;
							default:
								throw new ApplicationException("Unknown record type " + kind.ToString());
						}
					}
				}

				for (uint cpu = 0; cpu < talrolorDoc._talrolorDocMaxCPUs; cpu++)
				{
					doc.SortRecordList(cpu);
				}
				doc.UpdateDocument();
			}
			finally
			{
				if (_deleteFile)
				{
					File.Delete(_fileName);
				}
			}
			return doc;
		}
	}
}
