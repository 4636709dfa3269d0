/*
 * Loads batch capture data from one file, or from every *.pix2 file in a folder, and splits it
 * into per-frame blocks of GPU words. Each block goes to the native PixCpp side, and only frames
 * that produce fatal warnings are listed in a BatchView. OpenDocument pings the native side,
 * creates the view, starts ProcessProc on a worker thread and blocks on the modal progress dialog.
 * The worker posts list and progress updates to the UI thread and closes the dialog when it
 * finishes. ProcessCaptureData and SetAsciiWarning share _CurData, the block being analysed.
 * SaveDocument writes listed frames back in the opcode layout that is read in, and WriteErrorLog
 * summarises their warnings.
 */
using System;
using System.IO;
using System.Collections;
using NIunknown = System.IntPtr;
using NCPixelHistory_t = System.IntPtr;
using UINT = System.UInt32;
using BOOL = System.Boolean;
using System.Windows.Forms;

namespace Pix
{
	public class BatchDoc : PixDoc
	{
		private string _CmdFileName;
		private string _BaseImageName;
		private string _ImageDir;
		private bool _bRemoteImages;
		private ArrayList _FrameBufferList;
		/// <summary>
		/// Block currently being analysed; SetAsciiWarning appends to it, and ProcessCaptureData
		/// clears it before and after each block.
		/// </summary>
		private BatchCaptureData _CurData;
		private RecordProgress _RecordProgress;
		/// <summary>
		/// Set on the UI thread when the dialog is cancelled and polled by the worker thread in
		/// ProcessProc.
		/// </summary>
		private bool _bBreakProcessing;
        public string BaseImageName { get { return _BaseImageName;} set { _BaseImageName = value; } }
        public string ImageDir { get { return _ImageDir;} set { _ImageDir = value; } }
        public bool bRemoteImages { get { return _bRemoteImages;} set { _bRemoteImages = value; } }
		public ArrayList FrameBufferList { get { return _FrameBufferList;} set { _FrameBufferList = value; } }
		private UInt32 _iCModelHeader = 0x34000001;
		/// <summary>
		/// Written first by SaveDocument; ProcessProc overwrites it with the first word of each
		/// file it reads, so a save reuses the header of the last file opened.
		/// </summary>
		private UInt32 _iBatchHeader = 0x49000002;

		public BatchDoc(MainWindow mainWin) : base(mainWin)
		{
			_FrameBufferList = new ArrayList();
			_bRemoteImages = false;
			// The dialog is reused for every open; OpenDocument resets its result and progress bar
			// before each run.
			_RecordProgress = new RecordProgress(Loc.Get("RecordProgress"));
		}
		public override bool CloseDocument(bool appIsExiting)
		{
			return base.CloseDocument(appIsExiting);
        }
        public override void SaveDocument(string fileName)
        {    
			// Frames are taken from the first view, which OpenDocument adds.
			BatchView myView = (BatchView) ViewList[0];

			if (myView == null)
                return;
            try
            {
				//Add in some extra header stuff.
				Stream myStream = File.Open(fileName, FileMode.Create);
				BinaryWriter br = new BinaryWriter(myStream);

				br.Write(_iBatchHeader);
				BatchCaptureData data;
				foreach (FrameListItem myItem in myView.Frames.Items)
				{
					data = myItem.data;
					if (data.data == null)
						continue;
					// Per frame: a TimeStamp opcode with the byte-swapped time, the model header
					// word, a GpuData opcode with the payload length plus 2 (10 words gives 12),
					// the raw words, then a Last opcode that ends the block for
					// ProcessCaptureData.
					br.Write(OpcodeInfo.CreateSimpleOpcode(PixFileOpcode.TimeStamp, 2));
					br.Write(OpcodeInfo.EndianSwap(data.timestamp));
					br.Write(_iCModelHeader);
					br.Write(OpcodeInfo.CreateOpcode(PixFileOpcode.GpuData, true, false));
					br.Write(OpcodeInfo.EndianSwap((UInt32) (data.data.Length + 2)));
					foreach (UInt32 d in data.data)
						br.Write((UInt32) d);
					br.Write(OpcodeInfo.CreateSimpleOpcode(PixFileOpcode.Last, 1));
				}
				myStream.Close();
				IsDirty = false;
            }
            catch (Exception e)
            {
                PixMessageBox.Error(Loc.Get("UnableSave") + fileName + "\n" , e.ToString());
    			// Only an exception whose exact type is Exception or SystemException is rethrown;
    			// derived types such as IOException are reported and swallowed.
    			if (e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
	    			throw e;
            }
        }
        public override void OpenDocument(string fileName)
        {
			BatchView myView = null;
			_bBreakProcessing = false;
			_CmdFileName = fileName;

			// Preset to Cancel, so the dialog counts as cancelled unless the worker sets OK before
			// closing it.
			_RecordProgress.DialogResult = DialogResult.Cancel;
			_RecordProgress.ProgressBar1.Value = 0;
			_RecordProgress.ProgressBar1.Maximum = 100;
			_RecordProgress.ProgressBar1.Step = 1;
			UInt32 data;
			Exception er;
			try
			{
				// Checks that the native library answers before any view is created; on failure
				// nothing is opened.
				data = PixCppInterface.Ping();
			}
			catch (Exception e)
			{
				er = e;
				PixMessageBox.Error(Loc.Get("UnableConnectPixCpp"), "");
    			if (er.GetType() == typeof(Exception) || er.GetType() == typeof(SystemException))
	    			throw er;
				return;
			}
			try
			{
				myView = new BatchView(this, Parent);
				ViewList.Add(myView);
				myView.Show();
				myView.Location = new System.Drawing.Point(0, 0);

				System.Threading.Thread myThread = new System.Threading.Thread(new System.Threading.ThreadStart(ProcessProc));
				myThread.Start();
				// Blocks the UI thread until the worker closes the dialog with OK or the user
				// cancels it.
				if (_RecordProgress.ShowDialog(Parent) == DialogResult.Cancel)
				{
					if (myThread.IsAlive)
					{
						// The worker gets five seconds to notice the flag between blocks before it
						// is aborted.
						_bBreakProcessing = true;
						if (!myThread.Join(5000))
							myThread.Abort();
					}
				}
				IsDirty = false;
			}
			catch (Exception e)
			{
				er = e;
                PixMessageBox.Error(Loc.Get("Couldn'tOpenFile") + fileName + ".", er.ToString());
    			if (er.GetType() == typeof(Exception) || er.GetType() == typeof(SystemException))
	    			throw er;
			}
        }
		public void ProcessProc()
		{
			try
			{
				// -cert hands a folder: each batch capture in it, one after another.
				foreach (string file in Directory.Exists(_CmdFileName) ? Directory.GetFiles(_CmdFileName, "*.pix2") : new string[] { _CmdFileName })
				{
					Stream myStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
					BinaryReader myReader = new BinaryReader(myStream);
					// The first 32-bit word of each file is its header; blocks start right after
					// it.
					_iBatchHeader = myReader.ReadUInt32();
					float last = 0;
					while (myReader.BaseStream.Position < myReader.BaseStream.Length)
					{
						BatchCaptureData data = ProcessCaptureData(myReader, false);
						// Blocks without data or without fatal warnings are not listed, and the
						// cancel check below is skipped for them.
						if (data == null || data.arWarnings.Count == 0)
								continue;
				
						BatchView view = (BatchView)ViewList[0];
						// The list belongs to the UI thread, so the add is posted to it rather
						// than made from the worker.
						view.BeginInvoke(new MethodInvoker(delegate { view.Frames.Items.Add(new FrameListItem(data)); }));

						// One step per 1% of the file read, matching the bar's range of 100 with
						// step 1; at position 2500 of 10000 with last at 0, about 25 steps are
						// posted.
						while (last < (float) ((float) myReader.BaseStream.Position / (float) myReader.BaseStream.Length))
						{
							view.BeginInvoke(new MethodInvoker(_RecordProgress.ProgressBar1.PerformStep));
							last += .01F;
						}
						// Ends only the reading of the current file.
						if (_bBreakProcessing)
							break;
					}
					myStream.Close();
				}
			}
			catch (Exception e)
			{
				PixMessageBox.Error(Loc.Get("Couldn'tOpenFile") + _CmdFileName + ".", e.ToString());
    			if (e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
	    			throw e;
			}
			while (!_RecordProgress.Visible || !_RecordProgress.IsHandleCreated)	// a result set before ShowDialog has the dialog up is lost (Mono)
				System.Threading.Thread.Sleep(10);
			// Setting OK before Close makes ShowDialog in OpenDocument return OK, so no cancel
			// handling runs.
			_RecordProgress.BeginInvoke(new MethodInvoker(delegate { _RecordProgress.DialogResult = DialogResult.OK; _RecordProgress.Close(); }));
		}
        /// <summary>
        /// Makes two passes over one block. The first pass sums GpuData payload sizes until a Last
        /// or Truncated opcode and records the timestamp. The second pass rewinds and copies those
        /// words into a new array. The data is then handed to PixCpp, whose warnings fill _CurData.
        /// Returns null for an empty block, a failed native call or any exception.
        /// </summary>
        public BatchCaptureData ProcessCaptureData(BinaryReader br, bool bInvalidOnly)
		{
			long loc = br.BaseStream.Position;
			UInt32 time = 0;
			Parent.UpdateWarningCallbacks(false);
	
			_CurData = null;
			try
			{
				OpcodeInfo opcode = new OpcodeInfo();
				// Opcode offsets count 32-bit words, so the byte position is divided by 4.
				opcode.GetOpcodeInfo((int) loc/4, br);

				//Retrieve the length and prepare to capture the data.
				int dataLength = 0;
				int lastDataLength = 0;
				bool bFound = false;
				try
				{
					while (br.BaseStream.Position <= br.BaseStream.Length)
					{

						if (opcode.Opcode == PixFileOpcode.TimeStamp)
						{
							time = OpcodeInfo.EndianSwap(br.ReadUInt32());
						}
						else if (opcode.Opcode == PixFileOpcode.GpuData)
						{
							lastDataLength = dataLength;
							// Payload size in words is the distance from the payload to the next
							// opcode.
							dataLength += (int) (opcode.NextOpcodeOffset - opcode.PayloadOffset);
						}
						else if (opcode.Opcode == PixFileOpcode.Last || 
								opcode.Opcode == PixFileOpcode.Truncated)
						{
							bFound = true;

							break;
						}
						// A zero offset would make Next revisit the same opcode forever.
						if (opcode.NextOpcodeOffset == 0)
							throw new Exception("Bad opcode!");

						opcode.Next(br);
					}
				}
				catch (EndOfStreamException)
				{
					//This can happen on PC9 if the stream expects a bogus
					//memory address and it simply calls NextToken().
					dataLength = lastDataLength;
					// The block is still loaded, minus the GpuData chunk that ran past the end of
					// the stream.
					bFound = true;
				}
				if (bFound == false)
					throw new Exception("Invalid file, could not find Last token");

				if (dataLength == 0)
				{
					//Skip this block
					return null;
				}

				_CurData = new BatchCaptureData();
				_CurData.timestamp = time;
				_CurData.data = new UInt32[dataLength];

				int length = 0;
				// Rewinds to the start of the block for the copying pass.
				opcode.GetOpcodeInfo((int) loc/4, br);
				while (length < dataLength)
				{
					if (opcode.Opcode == PixFileOpcode.GpuData)
					{
						int size = (int) (opcode.NextOpcodeOffset - opcode.PayloadOffset);
						int addr = (int) (opcode.ThisOpcodeOffset + opcode.PayloadOffset);
						while (size-- > 0)
							_CurData.data[length++] = br.ReadUInt32();
					}
					else if (opcode.Opcode == PixFileOpcode.Last)
					{
						break;
					}
					opcode.Next(br);
				}
				// Offsets are in words, so multiplying by 4 moves the stream past the opcode where
				// copying stopped, which is where the next block begins.
				br.BaseStream.Position = (opcode.ThisOpcodeOffset + opcode.NextOpcodeOffset) * 4;

				if (!PixCppInterface.SetCaptureData(_CurData.data, _CurData.data.Length, 0, null, 0))
				{
					PixMessageBox.Error(Loc.Get("PixCppFailed"), "");
					return null;
				}
				PixCppInterface.GetWarnings(new PixCppInterface.AsciiWarningCallback(SetAsciiWarning), new PixCppInterface.ResourceWarningCallback(SetResourceWarning));
			}
			catch (Exception)
			{
				Parent.UpdateWarningCallbacks(false);

				return null;
			}

			Parent.UpdateWarningCallbacks(false);
			BatchCaptureData retdata = _CurData;
			// With _CurData null, SetAsciiWarning drops any warning that arrives outside an active
			// block.
			_CurData = null;

			return retdata;
		}
		//Replay a frame for the given batch buffer
		public void OpenData(BatchCaptureData data)
		{
			// Each call opens a separate GpuDoc over the block's words.
			GpuDoc gpuDoc = new GpuDoc(Parent);
			gpuDoc.OpenDocument(data.data, true);
		}
		/// <summary>
		/// The header file must start with an ImageBufferHeader opcode holding the base image name;
		/// RemoteImage records follow until end of file, and the first one is shown. On error the
		/// list keeps whatever was read before the failure.
		/// </summary>
		public void ProcessImageheader(string fileName)
		{
			Stream myStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader br = new BinaryReader(myStream);
			_FrameBufferList.Clear();
			try
			{
				//First line is the common Image Dir
				OpcodeInfo opcode = new OpcodeInfo();
				opcode.GetOpcodeInfo(0, br);
				if (opcode.Opcode != PixFileOpcode.ImageBufferHeader)
					throw new Exception("Invalid file type");
				_BaseImageName = opcode.GetString(br);

				while (br.BaseStream.Position < br.BaseStream.Length)
				{
					_FrameBufferList.Add(new RemoteImage(br));
				}
				BatchView myView = (BatchView) ViewList[0];
				if ((_FrameBufferList.Count > 0) && (myView != null))
					myView.LoadRemoteImage(0);
			}
			catch (Exception e)
			{
				PixMessageBox.Error(Loc.Get("InvalidImage") + e.ToString(), fileName);
			}
			myStream.Close();
		}
		[System.CLSCompliant(false)]
		public int GetNearestImage(UInt32 utime)
		{
			try
			{
				int i;
				for (i = 0; i < _FrameBufferList.Count; i++)
				{
					if (((RemoteImage) _FrameBufferList[i]).time > utime)
					{
						return i;
					}
				}
				return (i - 1);
			}
			catch (Exception)
			{
				return 0;
			}
		}
		#region PixCpp Callbacks
		public void SetAsciiWarning(System.String warningText,
									int eventID,
									int priority,
									bool fatalForAnalysis)
		{
			// Only fatal warnings are kept, and only while a block is being processed.
			if (_CurData == null || !fatalForAnalysis) return;
			_CurData.arWarnings.Add(new WarningItem(warningText, eventID, priority, fatalForAnalysis));
		}
	
		/// <summary>
		/// Resource warnings are ignored; the method exists to fill the second callback that
		/// GetWarnings takes.
		/// </summary>
		public void SetResourceWarning(System.String warningID,
									   int eventID,
									   int priority,
									   float p0,
									   float p1,
									   float p2,
									   float p3,
									   float p4,
									   float p5)
		{
		}
		#endregion 	// PixCpp callbacks
		// Writes each frame's fatal warnings and, per warning, its total and its most in one frame.
		public void WriteErrorLog(string fileName)
		{
			Hashtable stats = new Hashtable();
			// Hashtable enumeration is unordered, so this list keeps each warning text in
			// first-seen order for the summary.
			ArrayList order = new ArrayList();
			StreamWriter log = new StreamWriter(fileName);
			if (ViewList.Count != 0)
			{
				foreach (FrameListItem item in ((BatchView) ViewList[0]).Frames.Items)
				{
					BatchCaptureData.WarningInfo info = item.data.GetInfo();
					// Frames without fatal-warning info are left out of the log.
					if (info.NumFatal == null)
						continue;
					log.WriteLine(FrameListItem.GetTimeString(item.data.timestamp));
					for (int i = 0; i < info.NumFatal.Length; i++)
					{
						log.WriteLine("\t{0}\t{1}", info.NumFatal[i], info.FatalStr[i]);
						if (!stats.Contains(info.FatalStr[i]))
						{
							stats[info.FatalStr[i]] = new ErrorStats();
							order.Add(info.FatalStr[i]);
						}
						((ErrorStats) stats[info.FatalStr[i]]).Add(info.NumFatal[i]);
					}
				}
			}
			// A blank line separates the per-frame section from the per-warning summary.
			log.WriteLine();
			foreach (string text in order)
				log.WriteLine("{0}\ttotal {1}\tmax {2}", text, ((ErrorStats) stats[text]).total, ((ErrorStats) stats[text]).max);
			log.Close();
		}
		public void Close()
		{
			// The loop ends only once each closed view has left ViewList.
			while (ViewList.Count != 0)
				((View)ViewList[0]).Close();
		}
		/// <summary>
		/// Running totals for one warning text; Add(3), Add(5), Add(2) leave total 10 and max 5.
		/// </summary>
		public class ErrorStats
		{
			public int total;
			public int max;
			public ErrorStats()
			{
				total = 0;
				max = 0;
			}
			public void Add(int errors)
			{
				max = Math.Max(max, errors);
				total += errors;
			}
		}
	}
}
