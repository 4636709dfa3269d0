/*
 * Loads an emulator capture file as an array of native uints, hands its command-buffer payloads
 * and any saved render data to the emulation layer, and then builds a statistics grid whose rows
 * come from the event names the emulator reports back through a callback. Per-event statistics and
 * images are read from the file's opcode stream or arrive later through callbacks, and a dirty
 * save writes them back as trailing opcodes. LayeredImage keeps a grid of ImageLayer objects
 * indexed by image type and event. A layer whose next event's image has the same size and format
 * is kept as a delta against that image, so decoding replays deltas backwards from the nearest
 * full layer. OpenDocument has to succeed before saving or image lookups, because it creates the
 * grid panel and the image array.
 */
using System;
using System.Resources;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

namespace Pix
{
	public class EmulatorDoc : PixDoc
	{
		/// <summary>
		/// Count of event rows added so far by SetEventName. It also sizes the image grid and sets
		/// how many values each statistics column writes on save.
		/// </summary>
		private int _RowCount;
		private TreeGrid _TreeGridPanel;
		private LayeredImage _LayeredImage;
		/// <summary>
		/// Bitmap most recently returned by GetImage for image column 0.
		/// </summary>
		private Bitmap _RecentRendertarget = null;
		/// <summary>
		/// Render buffer taken from the file's EmulatorRenderData payload or handed over by
		/// EmulatorRenderDone. Non-null means a scene has been rendered.
		/// </summary>
		private uint[] _RenderData = null;
		public Bitmap RecentRendertarget { get { return _RecentRendertarget; } }

		public EmulatorDoc(MainWindow mainWin) : base(mainWin)
		{
			_RowCount = 0;
			_LayeredImage = new LayeredImage();
		}

		/// <summary>
		/// Delegates to the first view whose exact type is EmulatorView. Nothing is written if
		/// there is no such view.
		/// </summary>
		public override void ExportToCSV(StreamWriter outStream, bool leavesOnly)
		{
			foreach (View v in ViewList)
			{
				if (v.GetType() == typeof(EmulatorView))
				{
					((EmulatorView)v).TreeGridPanel.ExportToCSV(outStream, leavesOnly); 
					break;
				}
			}
		}

		/// <summary>
		/// A dirty save rebuilds the whole file from in-memory state. A clean save writes the raw
		/// uints exactly as they were loaded.
		/// </summary>
		public override void SaveDocument(string fileName)
		{
			try
			{
				Stream s = File.Open(fileName, FileMode.Create);
				BinaryWriter bw = new BinaryWriter(s);

				if (IsDirty) 
				{
					// this secton rewirte the whole file
					OpcodeInfo opcode = new OpcodeInfo();
					opcode.GetOpcodeInfo(0, this);
					while (opcode.Opcode != PixFileOpcode.Last)
					{
						// Deferred opcodes are skipped here because they are regenerated below
						// from the current render data, statistics and images; copying them as
						// well would duplicate them.
						if (!IsEmulatorDeferredOpcode(opcode.Opcode))
						{
							opcode.Write(bw, this);
						}
						opcode.Next(this);
					}
			
					// write render data
					if (_RenderData != null)
					{
						// Header words are the opcode ORed with the type flag and then
						// byte-swapped, while payload words are written natively. The length field
						// counts the two header words, so a render buffer of 10 words is recorded
						// as 12.
						bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorRenderData | OpcodeInfo.OpcodeType));
						bw.Write(OpcodeInfo.EndianSwap((uint)_RenderData.Length + 2));
						int count = _RenderData.Length;
						for (int data = 0; data < count; data++)
						{
							bw.Write(_RenderData[data]);
						}
					}
		
					foreach (TreeGridColumn col in _TreeGridPanel.Columns)
					{
						// Column 0 holds event-name strings rather than floats, so it has no
						// statistics to store.
						if (col.Identifier == 0) continue;
						bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorStatsColumn | OpcodeInfo.OpcodeType));
						// Length is header (2) + column id + row count + one float per row. For
						// example, 3 rows give 7.
						bw.Write(OpcodeInfo.EndianSwap((uint)_RowCount + 4));
						bw.Write((uint)col.Identifier);
						bw.Write(_RowCount);
						for (int stat = 0; stat < _RowCount; stat++)
						{
							bw.Write(GetStat(col.Identifier, stat));
						}
					}
					_LayeredImage.WriteImages(bw);
				
					// Last Opcode
					bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.Last));
				}
				else 
				{
					for (int i = 0; i < RawDataSize; i++)
					{
						bw.Write(GetRawData()[i]);
					}
				}

				// The stream is closed only on the success path, and the dirty flag is cleared
				// only after the whole write has finished.
				s.Close();
				IsDirty = false; 
			}
			catch (System.Exception e)
			{
				PixMessageBox.Error(Loc.Get("UnableSave") + fileName, e.ToString());
				// Only an exception whose exact type is Exception or SystemException is rethrown;
				// any derived type is reported and then absorbed.
				if (e.GetType() == typeof(System.Exception) || e.GetType() == typeof(System.SystemException))
					throw e;
			}
		}

		public override void OpenDocument(string fileName)
		{
                    // Declared outside the try so that both catch blocks can close a view that was
                    // only partly set up.
                    EmulatorView dv = null;
			try
			{
				// stream in file as native uints
				Stream s = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				BinaryReader br = new BinaryReader(s);
				// File size in bytes divided by four; 1–3 trailing bytes are ignored. For example,
				// a 10-byte file yields 2 words.
				long length = s.Length >> 2;
				SetRawData(new uint[length]);
				for (int i = 0; i < length; i++)
				{
					GetRawData()[i] = br.ReadUInt32();
				}
				s.Close();

				uint ret;
				try
				{
					// Checks that the emulation layer responds before any parsing; if it does not,
					// the open stops with a message.
					ret = EmulatorInterface.Ping();
				}
				catch (System.Exception e)
				{
					PixMessageBox.Error(Loc.Get("UnableConnectC-Model") + Loc.Get("SameDirectory"), "");

					if (e.GetType() == typeof(System.Exception) || e.GetType() == typeof(System.SystemException))
						throw e;

					return;
				}

				// find command buffer
				int commandBufferSize = 0;
				OpcodeInfo opcodeInfo = new OpcodeInfo();
				opcodeInfo.GetOpcodeInfo(0, this);
				while (opcodeInfo.Opcode != PixFileOpcode.Last)
				{
					if (opcodeInfo.Opcode == PixFileOpcode.EmulatorData)
					{
						commandBufferSize += (opcodeInfo.NextOpcodeOffset - opcodeInfo.PayloadOffset);
					}
					else if (opcodeInfo.Opcode == PixFileOpcode.Last)
					{
						break;
					}
					opcodeInfo.Next(this); 
				}

				// submitting command buffer and state info to emulation layer
				if ( commandBufferSize == 0)
				{
					PixMessageBox.Error(Loc.Get("NoC-ModelData"), "");
					return;
				}

				uint[] commandBuffer = new uint[commandBufferSize];
				int index = 0;
				int renderBufferSize = 0;
				opcodeInfo.GetOpcodeInfo(0, this);
				// Second pass: joins the EmulatorData payloads in file order. If several
				// render-data opcodes exist, the last one fills _RenderData; with none, it stays
				// null and the size stays 0.
				while(true)
				{
					if (opcodeInfo.Opcode == PixFileOpcode.EmulatorData)
					{
						int payloadSize = opcodeInfo.NextOpcodeOffset - opcodeInfo.PayloadOffset;
						int src = opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset;
						while (payloadSize-- > 0)
						{
							commandBuffer[index++] = GetRawData()[src++];
						}
					}
					else if (opcodeInfo.Opcode == PixFileOpcode.EmulatorRenderData)
					{
						renderBufferSize = (opcodeInfo.NextOpcodeOffset - opcodeInfo.PayloadOffset);
						int src = opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset;
						if (renderBufferSize > 0)
						{
							_RenderData = new uint[renderBufferSize];
							int payloadSize = renderBufferSize; 
							int dst = 0;
							while (payloadSize-- > 0)
							{
								_RenderData[dst++] = GetRawData()[src++];
							}
						}
					}
					else if (opcodeInfo.Opcode == PixFileOpcode.Last)
					{
						break;
					}
					opcodeInfo.Next(this);
				}
				// Only after the emulator accepts the capture does the code go on to build the
				// view.
				if (!EmulatorInterface.SetCaptureData(commandBuffer, commandBufferSize, 0, _RenderData, renderBufferSize))
				{
					PixMessageBox.Error(Loc.Get("C-ModelFailed"), "");
					return;
				}


				try
				{
					// parse this file to get relevent data like statistics and images,
					dv = new EmulatorView(this, this.Parent);
					// Stored in a field because SetStat, GetStat, SetEventName and SaveDocument
					// all reach the grid through it.
					_TreeGridPanel = dv.TreeGridPanel;
					// Column identifiers 0–11 are also the ids used by statistics opcodes and
					// SetStat. Column 0 is the name tree and column 6 holds the row index.
					_TreeGridPanel.AddColumn(0, Loc.Get("Event "), TreeGridColumnType.Tree, ContentAlignment.MiddleLeft, null);
					_TreeGridPanel.AddColumn(1, Loc.Get("Vertices"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_vertices.htm");
					_TreeGridPanel.AddColumn(2, Loc.Get("VertexVectors"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_vertex_vectors.htm");
					_TreeGridPanel.AddColumn(3, Loc.Get("Quads"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_quads.htm");
					_TreeGridPanel.AddColumn(4, Loc.Get("PixelVectors"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_pixel_vectors.htm");
					_TreeGridPanel.AddColumn(5, Loc.Get("CommandBufferSize"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_command_buffer_size.htm");
					_TreeGridPanel.AddColumn(6, Loc.Get("Item"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, null);
					_TreeGridPanel.AddColumn(7, Loc.Get("IdealFillrate"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_ideal_fillrate.htm");
					_TreeGridPanel.AddColumn(8, Loc.Get("IdealVertexShader"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_ideal_vertex_shader_duration.htm");
					_TreeGridPanel.AddColumn(9, Loc.Get("IdealPixelShader"), TreeGridColumnType.Float0, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_ideal_pixel_shader_duration.htm");
					_TreeGridPanel.AddColumn(10, Loc.Get("EstimatedStart"), TreeGridColumnType.Units, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_estimated_start.htm");
					_TreeGridPanel.AddColumn(11, Loc.Get("EstimatedDuration"), TreeGridColumnType.Units, ContentAlignment.MiddleLeft, "system_tools_perf_pix_events_estimated_duration.htm");
					// Display order only: it puts the Item column second, while the identifiers
					// stay unchanged.
					_TreeGridPanel.SetColumnOrder(new int[]{0, 6, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11});

					EmulatorInterface.EventNameCallback callback = new EmulatorInterface.EventNameCallback(SetEventName);
					_RowCount = 0;
					// SetEventName adds one row per reported name. The next line uses _RowCount to
					// size the image grid, so it depends on the names having arrived by the time
					// this call returns.
					EmulatorInterface.GetEventNames(callback, null);

					// Four image types by one slot per event. AddImage and the file readers place
					// images in this array.
					_LayeredImage.Init(4, this._RowCount);
					// Sets the float columns to NaN before loading. SetStat ignores cells that
					// don't already hold a float, so stored values would otherwise be dropped.
					InitializeCalculatedData();
					opcodeInfo.GetOpcodeInfo(0, this);
					while (true)
					{
						if (opcodeInfo.Opcode == PixFileOpcode.EmulatorStatsColumn)
						{
							int offset = opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset;
							// Stats payload layout: column id, row count, then one word per row,
							// reinterpreted bit-for-bit as a float.
							ColumnName columnID = (ColumnName)GetRawData()[offset++];
							int rowCount = (int)GetRawData()[offset++];
							if (columnID != 0)
							{
								int row = 0;
								byte[] bits = null; 
								while (rowCount-- > 0)
								{
									bits = BitConverter.GetBytes(GetRawData()[offset++]);
									SetStat((int)columnID, row++, BitConverter.ToSingle(bits, 0));
								}
							}
						}
						else if (opcodeInfo.Opcode == PixFileOpcode.EmulatorImage)
						{
							_LayeredImage.ReadImage(opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset, this, false);
						}
						else if (opcodeInfo.Opcode == PixFileOpcode.EmulatorCompressedImage)
						{
							_LayeredImage.ReadCompressedImage(opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset, this, false);
						}
						else if (opcodeInfo.Opcode == PixFileOpcode.EmulatorImageNative)
						{
							_LayeredImage.ReadImage(opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset, this, true);
						}
						else if (opcodeInfo.Opcode == PixFileOpcode.EmulatorCompressedImageNative)
						{
							_LayeredImage.ReadCompressedImage(opcodeInfo.ThisOpcodeOffset + opcodeInfo.PayloadOffset, this, true);
						}
						else if (opcodeInfo.Opcode == PixFileOpcode.Last)
						{
							break;
						}
						opcodeInfo.Next(this);
					}
					// Loading statistics through SetStat marks the document dirty, so the flag is
					// reset here. Immediate statistics applied just below mark it dirty again if
					// any value differs from the file.
					IsDirty = false;

					EmulatorInterface.StatCallback statCallback = new EmulatorInterface.StatCallback(EmulatorSetImmediateStatistic);
					EmulatorInterface.GetImmediateStatistics(statCallback);
                    dv.PrepareToShow();
					ViewList.Add(dv);
					dv.Show();
					dv.AfterShow();
					dv.Location=new Point(0,0);
					dv.Size = Parent.GetChildSize();
				}
				catch (System.Exception e)
				{
					// Errors after view creation close the view before reporting, so no half-built
					// view stays open.
					PixMessageBox.Error(string.Format(Loc.Get("ErrorProcessingFile"), fileName), e.ToString());
					if (dv != null)
					{
						dv.Show();
						dv.Close();
					}
					if (e.GetType() == typeof(System.Exception) || e.GetType() == typeof(System.SystemException))
						throw e;

					return;
				}
			}
			catch (System.Exception e)
			{
				PixMessageBox.Error(Loc.Get("Couldn'tOpenFile") + fileName + ".  \n", e.ToString());
				if (dv != null)
				{
					dv.Show();
					dv.Close();
				}
				if (e.GetType() == typeof(System.Exception) || e.GetType() == typeof(System.SystemException))
					throw e;
			}
		}
		
		/// <summary>
		/// Row n gets Event = n and Item = n, which ties each grid row to the event index the
		/// emulator uses in its callbacks.
		/// </summary>
		private void SetEventName(string EventName)
		{
			TreeGridRow row = new TreeGridRow(-1, _TreeGridPanel);
			row.Event = _RowCount;
			_TreeGridPanel.AddRow(row);
			row.SetValue(0, EventName);
			row.SetValue(6, (float)_RowCount);
			_RowCount++;
		}

		/// <summary>
		/// These opcodes are rebuilt from memory when a dirty document is saved.
		/// </summary>
		private bool IsEmulatorDeferredOpcode(PixFileOpcode po)
		{
			switch (po)
			{
				case PixFileOpcode.EmulatorStatsColumn:
				case PixFileOpcode.EmulatorImage:
				case PixFileOpcode.EmulatorCompressedImage:
				case PixFileOpcode.EmulatorImageNative:
				case PixFileOpcode.EmulatorCompressedImageNative:
				case PixFileOpcode.EmulatorRenderData:
					return true;
				default:
					return false;
			}
		}

		[CLSCompliant(false)]
		public bool EmulatorSetImmediateStatistic(int eventId, uint type, float value)
		{
			// Emulator statistic types start one column after the name column. For example, type 3
			// writes to column 4.
			SetStat((int)type + 1, eventId, value);
			return true;
		}

		/// <summary>
		/// Puts NaN into every statistics cell (skipping names and Item) and empties the image
		/// grid, so only loaded or reported data appears.
		/// </summary>
		private void InitializeCalculatedData()
		{
			for (int row = 0; row < _TreeGridPanel.RowCount; row++)
			{
				TreeGridRow treeGridRow = _TreeGridPanel.GetRow(row);
				foreach (TreeGridColumn treeGridCol in _TreeGridPanel.Columns)
				{
					if (treeGridCol.Identifier == 0 || treeGridCol.Identifier == 6)
						continue;

					treeGridRow.SetValue(treeGridCol.Identifier, float.NaN);
				}
			}
			_LayeredImage.Clear();
		}

		public void SetStat(int columnID, int row, float value)
		{
			// Out-of-range cells and cells that don't hold a float are ignored. Only a changed
			// value marks the document dirty.
			if ((columnID >= 0) && (columnID < _TreeGridPanel.ColumnCount) && (row >= 0) && (row < _TreeGridPanel.RowCount))
			{
				TreeGridRow treeGridRow = _TreeGridPanel.GetRow(row);
				object obj = treeGridRow.GetValue(columnID);
				if (obj == null || obj.GetType() != typeof(float))
					return;

				if ((float)treeGridRow.GetValue(columnID) != value)
				{
					this.IsDirty = true;
					treeGridRow.SetValue(columnID, value);
				}
			}
		}

		public float GetStat(int columnID, int row)
		{
			// Returns NaN for any column or row outside the grid.
			if ((columnID >= 0) && (columnID < _TreeGridPanel.ColumnCount) && (row >= 0) && (row < _TreeGridPanel.RowCount))
			{
				TreeGridRow treeGridRow = _TreeGridPanel.GetRow(row);
				return (float)treeGridRow.GetValue(columnID);
			}
			else return float.NaN;
		}

		[CLSCompliant(false)]
		public Bitmap GetImage(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
		{
			Bitmap bitmap = _LayeredImage.GetBitmap(imageID, row, scale, mask, or, imageOptions);
			// Image type 0 is also remembered as the recent render target.
			if (imageID == 0)
				_RecentRendertarget = bitmap;
			return bitmap;
		}

		[CLSCompliant(false)]
		public PixGpu.RawImage GetRawImage(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
		{
			return _LayeredImage.GetRawImage(imageID, row, scale, mask, or, imageOptions);
		}

		[CLSCompliant(false)]
		public uint GetFormat(int imageID, int row)
		{
			return _LayeredImage.GetFormat(imageID, row);
		}

		[CLSCompliant(false)]
		public bool EmulatorRenderDone(int bufferSize, uint[] buffer)
		{
			_RenderData = buffer;
			return true;
		}

		[CLSCompliant(false)]
		public bool EmulatorSetImage(int eventId, uint type, uint format, int width, int height, int bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] uint[] buffer)
		{
			_LayeredImage.AddImage(type, eventId, format, width, height, bufferSize, buffer);
			this.IsDirty = true;
			return true;
		}
		
		public void CreateImageView()
		{
		}

		/// <summary>
		/// True once render data exists, either from the file or from EmulatorRenderDone.
		/// </summary>
		public bool HasSceneBeenRendered()
		{
			return !(_RenderData == null);
		}

		public bool IsEmulatorRendering()
		{
			foreach (View v in ViewList)
			{
				if (v.GetType() == typeof(EmulatorView))
				{
					return ((EmulatorView)v).IsEmulatorRendering;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts rendering on the first EmulatorView and returns its worker thread, or null if
		/// there is no such view.
		/// </summary>
		public Thread SubmitToEmulator()
		{
			foreach (View v in ViewList)
			{
				if (v.GetType() == typeof(EmulatorView))
				{
					((EmulatorView)v).StartEmulatorRender();
					return ((EmulatorView)v).EmulatorThread;
				}
			}
			return null;
		}
	}


	/// <summary>
	/// A two-dimensional Array indexed by [image type, event]. Empty slots are null.
	/// </summary>
	public class LayeredImage
	{
		private Array _Images;

		public LayeredImage()
		{
		}

		/// <summary>
		/// Replaces the array, which discards every previously stored layer.
		/// </summary>
		public void Init(int columnCount, int rowCount)
		{
			_Images = Array.CreateInstance(typeof(ImageLayer), columnCount, rowCount);
		}

		public void Clear()
		{
			for (int c = _Images.GetLowerBound(0); c <= _Images.GetUpperBound(0); c++)
			{
				for (int r = _Images.GetLowerBound(1); r <= _Images.GetUpperBound(1); r++)
				{
					_Images.SetValue(null, c, r);
				}
			}
		}

		[CLSCompliant(false)]
		public unsafe Bitmap GetBitmap(int column, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
		{
			// Returns null for indexes above the grid or for an empty slot.
			if (column > _Images.GetUpperBound(0) || row > _Images.GetUpperBound(1))
				return null;

			ImageLayer imageLayer = (ImageLayer)_Images.GetValue(column, row);
			if (imageLayer == null) return null;
			if (imageLayer.IsCompressed)
			{
				// compressed buffers need templates to uncompress what is currently in memory
				// so we need to uncompress them back to front
				int baseImage = row + 1;
				while (((ImageLayer)_Images.GetValue(column, baseImage)).IsCompressed) baseImage++;

				// Sized from the requested layer's stride and height, which AddImage guarantees
				// match the layers it is replayed over.
				uint[] buffer = new uint[imageLayer.Stride * imageLayer.Height];
				fixed (uint* p = &buffer[0])
				{
					while (baseImage >= row)
						((ImageLayer)_Images.GetValue(column, baseImage--)).CopyToBuffer(p);
				}
				return imageLayer.GetBitmap(buffer, scale, mask, or, imageOptions);
			}
			return imageLayer.GetBitmap(scale, mask, or, imageOptions);
		}

		[CLSCompliant(false)]
		public unsafe PixGpu.RawImage GetRawImage(int column, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
		{
			if (column > _Images.GetUpperBound(0) || row > _Images.GetUpperBound(1))
				return null;

			// Decodes the same way as GetBitmap. An uncompressed layer hands back its own buffer
			// array instead of a copy.
			PixGpu.RawImage rawImage = new PixGpu.RawImage();
			ImageLayer imageLayer = (ImageLayer)_Images.GetValue(column, row);
			if (imageLayer == null) return null;
			if (imageLayer.IsCompressed)
			{
				// compressed buffers need templates to uncompress what is currently in memory
				// so we need to uncompress them back to front
				int baseImage = row + 1;
				while (((ImageLayer)_Images.GetValue(column, baseImage)).IsCompressed) baseImage++;

				uint[] buffer = new uint[imageLayer.Stride * imageLayer.Height];
				fixed (uint* p = &buffer[0])
				{
					while (baseImage >= row)
						((ImageLayer)_Images.GetValue(column, baseImage--)).CopyToBuffer(p);
				}
				rawImage.Buffer = buffer;
			}
			else
				rawImage.Buffer = imageLayer.Buffer;
			
			rawImage.Width = imageLayer.Width;
			rawImage.Height = imageLayer.Height;
			rawImage.Format = imageLayer.Format;

			return rawImage;
		}

		[CLSCompliant(false)]
		public uint GetFormat(int column, int row)
		{
			// Returns format 0 when the slot is out of range or empty.
			if (column > _Images.GetUpperBound(0) || row > _Images.GetUpperBound(1))
				return 0;
			ImageLayer imageLayer = (ImageLayer)_Images.GetValue(column, row);
			if (imageLayer == null) return 0;
			return imageLayer.Format;
		}

		[CLSCompliant(false)]
		public void AddImage(uint type, int eventId, uint format, int width, int height, int bufferSize, uint[] buffer)
		{
			// Images with a type or event outside the grid are silently dropped.
			if (type <= _Images.GetUpperBound(0) && type >= _Images.GetLowerBound(0) &&
				eventId <= _Images.GetUpperBound(1) && eventId >= _Images.GetLowerBound(1))
			{
				_Images.SetValue(new ImageLayer(format, width, height, buffer), (long)type, (long)eventId);
				// compress the previous image if it was used as a pre-image
				if (eventId < 1) return;
				ImageLayer preLayer = (ImageLayer)_Images.GetValue((long)type, (long)(eventId - 1));
				if (preLayer == null) return;
				if (preLayer.IsCompressed) return;
				if (preLayer.Width != width || preLayer.Height != height || preLayer.Format != format) return;
				preLayer.Compress(buffer);
			}
		}

		/// <summary>
		/// Payload layout: type, event id, then the ImageLayer fields read by ImageLayer.Read.
		/// </summary>
		public void ReadImage(int offset, PixDoc doc, bool isNative)
		{
			int type = (int)doc.GetRawData()[offset++];
			int eventId = (int)doc.GetRawData()[offset++];
			ImageLayer imageLayer = new ImageLayer();
			imageLayer.Read(false, offset, doc, isNative);
			_Images.SetValue(imageLayer, type, eventId);
		}

		public void ReadCompressedImage(int offset, PixDoc doc, bool isNative)
		{
			int type = (int)doc.GetRawData()[offset++];
			int eventId = (int)doc.GetRawData()[offset++];
			ImageLayer imageLayer = new ImageLayer();
			imageLayer.Read(true, offset, doc, isNative);
			_Images.SetValue(imageLayer, type, eventId);
		}

		/// <summary>
		/// Writes every non-null layer, type by type. The opcode records whether the layer is
		/// native and whether it is compressed, so reading it back restores both flags.
		/// </summary>
		public void WriteImages(BinaryWriter bw)
		{
			for (int type = _Images.GetLowerBound(0); type <= _Images.GetUpperBound(0); type++)
			{
				for (int row = _Images.GetLowerBound(1); row <= _Images.GetUpperBound(1); row++)
				{
					ImageLayer imageLayer = (ImageLayer)_Images.GetValue(type, row);
					if (imageLayer == null)
					{
						continue;
					}
					else if (imageLayer.IsNative)
					{
						if (imageLayer.IsCompressed)
							bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorCompressedImageNative | OpcodeInfo.OpcodeType));
						else
							bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorImageNative | OpcodeInfo.OpcodeType));
					}
					else
					{
						if (imageLayer.IsCompressed)
							bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorCompressedImage | OpcodeInfo.OpcodeType));
						else
							bw.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorImage | OpcodeInfo.OpcodeType));
					}
					// Length = 2 header words + type + row + the layer's own count (4 fields plus
					// its buffer).
					bw.Write(OpcodeInfo.EndianSwap(imageLayer.GetUintCount() + 4));
					bw.Write(type);
					bw.Write(row);
					imageLayer.Write(bw);
				}
			}
		}
	}

	[CLSCompliant(false)]
	public class ImageLayer
	{
		private bool _IsCompressed;
		private bool _IsNative;
		private uint _Format;
		private int _Width;
		private int _Height;
		/// <summary>
		/// Words per image row. Formats 5, 7, 12 and 15 use twice the width; every other format
		/// uses the width.
		/// </summary>
		private int _Stride;
		private uint[] _Buffer;

		public bool IsCompressed { get { return _IsCompressed; } }
		public bool IsNative { get { return _IsNative; } }
		public int Width { get { return _Width; } }
		public int Height { get { return _Height; } }
		public int Stride { get { return _Stride; } }
		public uint Format { get { return _Format; } }
		public uint[] Buffer { get { return _Buffer; } }

		public ImageLayer()
		{
		}

		/// <summary>
		/// Layers from the emulator are marked native. The buffer is cloned so that later changes
		/// by the caller don't affect the stored image.
		/// </summary>
		public ImageLayer(uint format, int width, int height, uint[] buffer)
		{
			_IsCompressed = false;
			_IsNative = true;
			_Format = format;
			_Width = width;
			_Height = height;
			switch (format)
			{
				case 5:
				case 7:
				case 12:
				case 15:
					_Stride = width * 2;
					break;
				default:
					_Stride = width;
					break;
			}
			_Buffer = (uint[])buffer.Clone();
		}

		/// <summary>
		/// A compressed buffer is a list of runs. Each header holds the offset in its low 22 bits
		/// and the word count in its high 10 bits, followed by that many words; a count of 0 ends
		/// the list. For example, header 0x00C00010 writes 3 words starting at word 16. Words
		/// outside the runs are left untouched, so the destination must already hold the later
		/// image.
		/// </summary>
		public unsafe void CopyToBuffer(uint* destination)
		{
			if (_IsCompressed)
			{
				fixed (uint* p = &_Buffer[0])
				{
					uint* source = p;
					while (true)
					{
						uint offset = (*source) & 0x003FFFFF;
						uint count = (*source >> 22) & 0x3FF;
						if (count == 0) break;
						source++;
						while (count-- > 0)
							*(destination + offset++) = *source++;
					}
				}
			}
			else
			{
				fixed (uint* p = &_Buffer[0])
				{
					uint* source = p;
					int count = _Stride * _Height;
					while (count-- > 0)
						*destination++ = *source++;
				}
			}
		}

		public Bitmap GetBitmap(int scale, uint mask, uint or, ImageOptions imageOptions)
		{
			return GetBitmap(_Buffer, scale, mask, or, imageOptions);
		}

		public Bitmap GetBitmap(uint[] buffer, int unused, uint mask, uint or, ImageOptions imageOptions)
		{
			// The scale argument is ignored; the scale comes from imageOptions.
			int scale = imageOptions.OptionScale;
			// Caps width*height*scale²*4 at 7680*4320 = 33,177,600. For example, 1920x1080 at
			// scale 2 equals the cap exactly and is allowed, while scale 3 triggers ReduceScale
			// until the image fits. If ReduceScale fails, the result is null.
			if ((_Width * _Height * scale * scale * 4) > (7680 * 4320))
			{
				PixMessageBox.Error(Loc.Get("SizeExceeds"), "");
				while ((_Width * _Height * scale * scale * 4) > (7680 * 4320))
				{
					if (!imageOptions.ReduceScale())
						return null;
					scale = imageOptions.OptionScale;
				}
			}
			uint[] newBuffer = null;
			// Non-native buffers are used as they are. Native ones are converted to 8888, and the
			// raw buffer is used if the conversion fails.
			if (!_IsNative)
			{
				newBuffer = buffer;
			}
			else 
			{
				newBuffer = new uint[_Width * _Height];
				if (!EmulatorInterface.ConvertImageTo8888(_Width, _Height, _Format, false, buffer, newBuffer))
				{
					newBuffer = buffer;
				}
			}
			return Pix.BitmapUtilities.CreateScaledBitmap(newBuffer, _Width, _Height, PixelFormat.Format32bppArgb, scale, mask, or);
		}

		public uint GetUintCount()
		{
			// Four header fields (format, width, height, count) plus the buffer words.
			return (uint)(4 + _Buffer.GetLength(0));
		}

		/// <summary>
		/// Field order matches Read: format, width, height, count, then the words.
		/// </summary>
		public void Write(BinaryWriter bw)
		{
			bw.Write(_Format);
			bw.Write(_Width);
			bw.Write(_Height);
			int count = _Buffer.GetLength(0);
			bw.Write(count);
			for (int i = 0; i < count; i++)
			{
				bw.Write(_Buffer[i]);
			}
		}

		/// <summary>
		/// The stride is recomputed from the format, since the file does not store it.
		/// </summary>
		public void Read(bool isCompressed, int offset, PixDoc doc, bool isNative)
		{
			_IsCompressed = isCompressed;
			_IsNative = isNative;
			_Format = doc.GetRawData()[offset++];
			_Width = (int)doc.GetRawData()[offset++];
			_Height = (int)doc.GetRawData()[offset++];
			int count = (int)doc.GetRawData()[offset++];
			_Buffer = new uint[count];
			int i = 0;
			while (i < count)
			{
				_Buffer[i++] = doc.GetRawData()[offset++];
			}
			switch (_Format)
			{
				case 5:
				case 7:
				case 12:
				case 15:
					_Stride = _Width * 2;
					break;
				default:
					_Stride = _Width;
					break;
			}
		}

		/// <summary>
		/// First pass only measures (output is null). The layer switches to the compressed form
		/// only when that form is shorter than the current buffer; otherwise it stays full.
		/// </summary>
		public unsafe void Compress(uint[] post)
		{
			uint[] ret = null;
			fixed (uint* p = &post[0])
			{
				fixed (uint* q = &_Buffer[0])
				{
					int count = CompressBuffer(q, p, null, _Buffer.Length);
					if (count < _Buffer.Length)
					{
						ret = new uint[count];
						fixed (uint* r = &ret[0])
						{
							CompressBuffer(q, p, r, _Buffer.Length);
						}
					}
				}
			}
			if (ret != null)
			{
				_Buffer = ret;
				_IsCompressed = true;
			}
		}

		/// <summary>
		/// Scans both buffers in step. A run starts where pre differs from post and stores pre's
		/// words. It ends once two consecutive words match again, at the last index, or when it
		/// reaches 0x3FF words, which is the most the 10-bit count can hold.
		/// </summary>
		public unsafe int CompressBuffer(uint* pre, uint* post, uint* output, int length)
		{
			bool icAction = false;
			int wo = 0;
			uint i = 0;
			uint icStart = 0;
			uint icCount = 0;
			uint* icPtr = null;
			while (i < length)
			{
				if (icAction)
				{
					if (i == length - 1 || (*pre == *post && *(pre + 1) == *(post + 1)))
					{
						icAction = false;
						if (output != null)
							*icPtr = ((icStart) & 0x3FFFFF) | ((icCount & 0x3FF) << 22); // store incerted count
					}
					else if (icCount >= 0x3FF)
					{
						icAction = false;
						if (output != null)
							*icPtr = (((icStart) & 0x3FFFFF)) | ((icCount & 0x3FF) << 22); // store incerted count
						// Moves on without advancing, so the same word is checked again and a new
						// run starts there if it still differs.
						continue;
					}
					else
					{
						if (output != null)
							*output++ = *pre;
						wo++;
						icCount++;
					}
					pre++;
					post++;
				}
				else
				{		
					if (*pre != *post)
					{
						icAction = true;
						icStart = i;
						icCount = 1;
						if (output != null)
						{
							icPtr = output++;
							*output++ = *pre;
						}
						// A new run costs two words: its header slot and its first value.
						wo += 2;
					}
					pre++;
					post++;
				}
				i++;
			}
			// For identical buffers, a zero word is emitted here before the terminator, giving 2
			// words in total.
			if (wo == 0)
			{
				wo++;
				if (output != null)
					*output++ = 0;
			}
			if (output != null)
				*output++ = 0; // null terminate the buffer
			// The count includes the terminator. For example, a single differing word at index 3
			// gives header, value and terminator: 3 words.
			wo++;
			return (wo);
		}
	}
}
