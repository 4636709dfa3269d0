/*
 * Holds a loaded GPU capture and links it to the emulator and to a live device connection.
 * OpenDocument reads the capture file into raw words, hands the command buffer to the emulator and
 * builds the event tree grid through name and hierarchy callbacks. Statistics come back through
 * SetStat, either from emulator callbacks or from column responses. Views ask for images, meshes,
 * shader and pixel data through GetGPUData, which answers from a 32-slot cache or queues a
 * request. A polling thread drains that queue through GetGPURequest, and replies come back through
 * SetGpuData. Each reply is matched to its request through an eight-slot record ring, parsed,
 * cached, and followed by a view redraw.
 */
using Pix;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;

namespace PixGpu
{
    /// <summary>
    /// A PixDoc that adds GPU event statistics, emulator data and device request and response
    /// handling on top of the shared raw-data and view handling of its base.
    /// </summary>
    public class GpuDoc : PixDoc
    {
        /// <summary>
        /// True once render data exists, either read from an EmulatorRenderData block in the
        /// capture or received in a render data response.
        /// </summary>
        public bool HasSceneBeenRendered
        {
            get
            {
                return _RenderData != null;
            }
        }

        /// <summary>
        /// Tests the same field as HasSceneBeenRendered, so the two properties always agree.
        /// </summary>
        public bool HasBlob
        {
            get
            {
                return _RenderData != null;
            }
        }

        // Public members -- (immutable after load)...
        private const int _CachedGPUItemCount = 32;

        // Pixie messages carry a request or response flag in their high bits
        private const uint PixieIdMask = 0x3FFFFFFF;
        /// <summary>
        /// OR-ed into word 0 of every outgoing message built in GetGPURequest.
        /// </summary>
        private const uint PixieRequestFlag = 0x80000000;
        private const uint PixieResponseFlag = 0x40000000;
        /// <summary>
        /// Matched directly as a case in SetGpuData, not built from a PixieMessageID value like the
        /// other response cases.
        /// </summary>
        private const uint PixieRenderDataResponse = PixieResponseFlag | 0x11;

        // Private members -- (dirties possible over time)...
        private uint[] _RenderData = null;
        /// <summary>
        /// Counts every grid row, both hierarchy groups and events, in creation order; this counter
        /// supplies the Item column value and the per-column value count written by SaveDocument.
        /// </summary>
        private int _RowCount;
        /// <summary>
        /// Counts only event rows, so an event's id is its index in _Events.
        /// </summary>
        private int _EventCount;
        private TreeGrid _TreeGridPanel;

        // GPU request data...
        private Stack _GPURequests;
        /// <summary>
        /// Ring of the last eight requests sent. Each outgoing message carries its slot index, and
        /// responses echo that index back so the original key can be found; a ninth request reuses
        /// slot 0.
        /// </summary>
        private GpuKey[] _RequestRecord;
        /// <summary>
        /// Next slot to fill in _RequestRecord, wrapped by IncrementRequestRecord.
        /// </summary>
        private int _RRIndex;

        /// <summary>
        /// Parallel arrays form a fixed 32-entry cache: slot j holds the key and the parsed result
        /// for that key, and lookup is a linear scan with GpuKey.SameAs.
        /// </summary>
        private GpuKey[] _CachedGPUKeys;
        private object[] _CachedGPUItems;
        /// <summary>
        /// Next cache slot to overwrite; wraps to 0, so once the cache is full the oldest entry is
        /// replaced first.
        /// </summary>
        private int _CachedGPUNextItem;

        /// <summary>
        /// Placeholder returned in place of images the device reports as disabled; callers
        /// recognise it by reference through IsImageDisabled.
        /// </summary>
        private Image _DisabledImageBitmap;

        // Extra pixie info
        private bool _DoPixieLoop;
        /// <summary>
        /// Both start true so the idle prefetch in GetGPURequest asks for warnings and overview
        /// data; each is cleared when a response reports no more items.
        /// </summary>
        private bool _MoreWarnings;
        private bool _MoreOverview;

        /// <summary>
        /// Stack of open hierarchy group rows, used while the emulator reports event names so each
        /// new row attaches to the innermost open group.
        /// </summary>
        private Stack _Hierarchy;
        /// <summary>
        /// Event rows only, indexed by event id; SetStat and GetEventRow look rows up here.
        /// </summary>
        private ArrayList _Events;

        /// <summary>
        /// Sets up empty tree-building state, the request stack and ring, the cache arrays and the
        /// disabled-image placeholder; the grid panel itself is only assigned later by
        /// OpenDocument.
        /// </summary>
        public GpuDoc(MainWindow mainWin)
            : base(mainWin)
        {
            // Private members (document specific)...
            _RowCount = 0;
            _EventCount = 0;
            _Hierarchy = new Stack();
            _Events = new ArrayList();

            _DoPixieLoop = false;
            _MoreWarnings = true;
            _MoreOverview = true;

            // Eight slots means at most eight requests can be outstanding before their record
            // entries start being reused.
            _RequestRecord = new GpuKey[8];
            _RRIndex = 0;
            _GPURequests = new Stack();

            _CachedGPUKeys = new GpuKey[_CachedGPUItemCount];
            _CachedGPUItems = new object[_CachedGPUItemCount];

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // Draws a 350x100 bitmap with a one-pixel black border and the localised
            // disabled-image text centred in it.
            _DisabledImageBitmap = new Bitmap(350, 100);
            Graphics graphics = Graphics.FromImage(_DisabledImageBitmap);
            Rectangle rect = new Rectangle(0, 0, 349, 99);
            graphics.FillRectangle(SystemBrushes.Window, rect);
            graphics.DrawRectangle(Pens.Black, rect);
			graphics.DrawString(Loc.Get("ImageDisabled"), new Font(new FontFamily("Arial"), 10), SystemBrushes.WindowText, rect, format);

            // Nulls every cache slot and resets the write position, which also covers the freshly
            // allocated arrays.
            ClearGPUDataCache();
        }

        /// <summary>
        /// Returns null for an event id past the end of _Events; a negative id is not checked here.
        /// </summary>
        public TreeGridRow GetEventRow(int Event)
        {
            if (Event >= _Events.Count) return null;
            return (TreeGridRow)_Events[Event];
        }

        //
        // Some specialized access functions...
        //
        public bool IsImageDisabled(Image test)
        {
            // Reference comparison, so only the exact placeholder instance created in the
            // constructor counts as disabled.
            return (test == _DisabledImageBitmap);
        }

        //
        // Private Methods...
        //
        private void ClearGPUDataCache()
        {
            // Drops every cached key and item so later GetGPUData calls miss and queue fresh
            // requests.
            for (int j = 0; j < _CachedGPUItemCount; ++j)
            {
                _CachedGPUKeys[j] = null;
                _CachedGPUItems[j] = null;
            }
            _CachedGPUNextItem = 0;
        }

        /// <summary>
        /// Delegates to the grid of the first GpuView found in ViewList; with no such view nothing
        /// is written.
        /// </summary>
        public override void ExportToCSV(StreamWriter outStream, bool leavesOnly)
        {
            foreach (View view in ViewList)
            {
                if (view.GetType() == typeof(GpuView))
                {
                    ((GpuView)view).TreeGridPanel.ExportToCSV(outStream, leavesOnly);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the capture back out. A clean document is copied word for word from the raw data.
        /// A dirty one is rebuilt: the original opcodes are copied except the deferred ones, then
        /// the current render data, one stats block per column and an end marker are appended.
        /// </summary>
        public override void SaveDocument(string fileName)
        {
            try
            {
                Stream pixFile = File.Open(fileName, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(pixFile);

                // Dirty means statistics or render data changed since load or the last save, so
                // the raw words no longer match what should be saved.
                if (IsDirty)
                {

                    OpcodeInfo op = new OpcodeInfo();
                    op.GetOpcodeInfo(0, this);
                    while (op.Opcode != PixFileOpcode.Last)
                    {
                        // Deferred opcodes (stats columns, emulator images, render data) are
                        // skipped here because their current contents are written fresh below;
                        // copying the old ones too would leave duplicate blocks.
                        if (!IsGpuDeferredOpcode(op.Opcode))
                            op.Write(writer, this);
                        op.Next(this);
                    }

                    // Only the opcode and size words are endian-swapped; the payload words are
                    // written as held in memory.
                    if (_RenderData != null)
                    {
                        writer.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorRenderData | OpcodeInfo.OpcodeType));
                        // The size counts the two header words as well as the payload, so 100
                        // render data words give a size of 102.
                        writer.Write(OpcodeInfo.EndianSwap((uint)(_RenderData.Length + 2)));
                        int l = _RenderData.Length;
                        for (int li = 0; li < l; li++ )
                            writer.Write(_RenderData[li]);
                    }

                    // Write the columns
                    foreach (TreeGridColumn column in _TreeGridPanel.Columns)
                    {
                        // Column 0 is the Event tree column, which holds names rather than float
                        // statistics, so it gets no stats block. Each other block's size is
                        // _RowCount + 4 (opcode, size, column id, count), so 3 rows give 7.
                        if (column.Identifier == 0) continue;

                        // Write the opcode and size of the block
                        writer.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.EmulatorStatsColumn | OpcodeInfo.OpcodeType));

                        // Size of block is the column ID, the number of values, and the values
                        writer.Write(OpcodeInfo.EndianSwap((uint)(_RowCount + 4)));

                        // Write the column UID
                        writer.Write((uint)column.Identifier);

                        // Write the number of values in the column
                        writer.Write((Int32)_RowCount);

                        // Write each row value...
                        for (int row = 0; row < _RowCount; row++)
                            writer.Write(GetStat(column.Identifier, row));
                    }

                    // Write ending block
                    writer.Write(OpcodeInfo.EndianSwap((uint)PixFileOpcode.Last));
                }
                else
                {
                    // Write out the whole thing from raw data...
                    for (int unfold = 0; unfold < RawDataSize; unfold++)
                        writer.Write(GetRawData()[unfold]);
                }

                // The stream is only closed on this success path.
                pixFile.Close();

                // Cleared only after a complete write, so a failed save leaves the document marked
                // dirty.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                // The error is reported to the user; only exceptions whose runtime type is exactly
                // Exception or SystemException are rethrown, and more specific types stop here.
                PixMessageBox.Error(Loc.Get("UnableSave") + fileName, ex.ToString());
                if (ex.GetType() == typeof(Exception) || ex.GetType() == typeof(SystemException))
                    throw ex;
            }
        }

        /// <summary>
        /// Two passes over the opcode stream. The first sums the payload lengths of every
        /// EmulatorData block to size the buffer. The second copies those payloads back to back
        /// and, as a side effect, loads any EmulatorRenderData payload into _RenderData. For
        /// example, blocks with 100 and 50 payload words give a 150-word buffer. Returns null and
        /// shows an error when no EmulatorData exists.
        /// </summary>
        [CLSCompliant(false)]
        public uint[] GetCommandBufferData()
        {
            // Get size of command buffer
            int l = 0;
            OpcodeInfo op = new OpcodeInfo();
            op.GetOpcodeInfo(0, this);
            while (true)
            {
                // Payload length is the distance from the payload start to the next opcode,
                // measured in raw-data words.
                if (op.Opcode == PixFileOpcode.EmulatorData)
                    l += (op.NextOpcodeOffset - op.PayloadOffset);
                else if (op.Opcode == PixFileOpcode.Last)
                    break;
                op.Next(this);
            }
            // A capture with no command data is reported here, and OpenDocument stops on the null
            // return.
            if (l == 0)
            {
                PixMessageBox.Error(Loc.Get("NoGpuData"), "");
                return null;
            }

            uint[] buffer = new uint[l];

            // Pull out the command buffer and de-linearize it...
            int off = 0;
            // Rewinds the same OpcodeInfo to offset 0 for the copy pass.
            op.GetOpcodeInfo(0, this);
            while (true)
            {
                if (op.Opcode == PixFileOpcode.EmulatorData)
                {
                    int l2 = (op.NextOpcodeOffset - op.PayloadOffset);
                    int off2 = op.ThisOpcodeOffset + op.PayloadOffset;
                    while (l2-- > 0)
                        buffer[off++] = GetRawData()[off2++];
                }
                else if (op.Opcode == PixFileOpcode.EmulatorRenderData)
                {
                    int l2 = (op.NextOpcodeOffset - op.PayloadOffset);
                    int off2 = op.ThisOpcodeOffset + op.PayloadOffset;
                    if (l2 > 0)
                    {
                        // Each render data block replaces the previous array, so if several exist
                        // the last one wins; an empty block leaves _RenderData as it was.
                        _RenderData = new uint[l2];
                        int i = l2;
                        int j = 0;
                        while (i-- > 0)
                            _RenderData[j++] = GetRawData()[off2++];
                    }
                }
                else if (op.Opcode == PixFileOpcode.Last)
                    break; // That's all the targets there are...
                op.Next(this);
            }
            return buffer;
        }

        /// <summary>
        /// Same extraction as GetCommandBufferData but limited to a slice starting at opcode offset
        /// start. The size pass stops at the first opcode reached once 256*1024 payload words have
        /// been summed, so a segment can run past the limit by its last block. end is set to that
        /// stopping opcode's offset, or to -1 when the Last opcode is reached; a caller can pass
        /// end back as the next start.
        /// </summary>
        [CLSCompliant(false)]
        public uint[] GetCommandBufferDataSegment(int start, ref int end)
        {
            // Segment size is based on 256k byte segment size (or at least the next opcode beyond the segment size limit)
            int l = 0;
            OpcodeInfo op = new OpcodeInfo();
            op.GetOpcodeInfo(start, this);
            while (true)
            {
                // The limit is checked before the current opcode is counted, so the opcode at end
                // is excluded from this segment.
                if (l >= 256 * 1024)
                {
                    end = op.ThisOpcodeOffset;
                    break;
                }
                if (op.Opcode == PixFileOpcode.EmulatorData)
                    l += (op.NextOpcodeOffset - op.PayloadOffset);
                else if (op.Opcode == PixFileOpcode.Last)
                {
                    end = -1;
                    break;
                }
                op.Next(this);
            }
            // Returns null when the slice holds no EmulatorData payload; end has still been set.
            if (l == 0) return null;

            uint[] buffer = new uint[l];

            // Pull out the command buffer and de-linearize it...
            int off = 0;
            op.GetOpcodeInfo(start, this);
            while (true)
            {
                // The copy pass stops at the same opcode the size pass stopped at, so the copied
                // length matches the buffer size. When end is -1 no offset matches, and the Last
                // opcode ends the loop instead.
                if (op.ThisOpcodeOffset == end)
                    break;
                if (op.Opcode == PixFileOpcode.EmulatorData)
                {
                    int l2 = (op.NextOpcodeOffset - op.PayloadOffset);
                    int off2 = op.ThisOpcodeOffset + op.PayloadOffset;
                    while (l2-- > 0)
                        buffer[off++] = GetRawData()[off2++];
                }
                else if (op.Opcode == PixFileOpcode.EmulatorRenderData)
                {
                    int l2 = (op.NextOpcodeOffset - op.PayloadOffset);
                    int off2 = op.ThisOpcodeOffset + op.PayloadOffset;
                    if (l2 > 0)
                    {
                        _RenderData = new uint[l2];
                        int i = l2;
                        int j = 0;
                        while (i-- > 0)
                            _RenderData[j++] = GetRawData()[off2++];
                    }
                }
                else if (op.Opcode == PixFileOpcode.Last)
                    break; // That's all the targets there are...
                op.Next(this);
            }

            return buffer;
        }

        /// <summary>
        /// Loads a capture and builds its view. The order matters: read raw words, check the
        /// emulator responds, extract and send the command buffer, create the view and columns,
        /// build the row tree from emulator callbacks, fix up event ids, mark non-calculated cells
        /// NaN, pull immediate statistics, then show the view. The outer catch reports file errors;
        /// the inner one reports processing errors; both close a half-built view.
        /// </summary>
        public override void OpenDocument(string fileName)
        {
            // Root view
            GpuView childView = null;

            try
            {
                Stream pixFile = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryReader reader = new BinaryReader(pixFile);
                // The file is read as whole 32-bit words; trailing bytes beyond a multiple of four
                // are not read.
                long l = pixFile.Length / 4;
                SetRawData(new uint[l]);
                for (int _l = 0; _l < l; _l++)
                    GetRawData()[_l] = reader.ReadUInt32();
                pixFile.Close();

                //
                // Test to see if connected to the PixCpp process...
                //
                uint pid;
                try
                {
                    // Any exception from the ping means the emulator process cannot be reached,
                    // and the open is abandoned after the message.
                    pid = EmulatorInterface.Ping();
                }
                catch(Exception ex)
                {
                    PixMessageBox.Error(Loc.Get("UnableConnectPixCpp"), "");
                    if (ex.GetType() == typeof(Exception) || ex.GetType() == typeof(SystemException))
                        throw ex;
                    return;
                }

                // Also fills _RenderData when the capture contains a render data block, which is
                // why renderCount is computed only after this call.
                uint[] buffer = GetCommandBufferData();

                if (buffer == null) return;

                int renderCount;
                // A missing render block is passed to the emulator as a count of 0.
                if (_RenderData == null)
                    renderCount = 0;
                else
                    renderCount = _RenderData.Length;

                // The emulator must accept the capture before any grid is built; on failure no
                // view is created.
                if (!EmulatorInterface.SetCaptureData(buffer, buffer.Length, 0, _RenderData, renderCount))
                {
                    PixMessageBox.Error(Loc.Get("PixCppFailed"), "");
                    return;
                }

                try
                {

                    // The view owns the grid; the document keeps a direct reference because the
                    // callbacks and statistics methods below all write into it.
                    childView = new GpuView(this, Parent);
                    _TreeGridPanel = childView.TreeGridPanel;

                    //
                    // Set up the columns
                    //
                    _TreeGridPanel.AddColumn(0, Loc.Get("Event "), TreeGridColumnType.Tree, ContentAlignment.MiddleCenter, null);

                    // Column ids 1 to 12 are statistic columns; GpuSetImmediateStatistic maps
                    // statistic type n to column n + 1, so these ids must stay in step with the
                    // emulator's type numbers.
                    _TreeGridPanel.AddColumn(1,
                                             Loc.Get("Vertices"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_vertices.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);
                    _TreeGridPanel.AddColumn(2,
                                             Loc.Get("VertexVectors"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_vertex_vectors.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);
                    _TreeGridPanel.AddColumn(3,
                                             Loc.Get("Quads"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_quads.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);
                    _TreeGridPanel.AddColumn(4,
                                             Loc.Get("PixelVectors"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_pixel_vectors.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(5,
                                             Loc.Get("CommandBufferSize"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_command_buffer_size.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(6,
                                             Loc.Get("Item"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             null,
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(7,
                                             Loc.Get("IdealFillrate"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_ideal_fillrate.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(8,
                                             Loc.Get("IdealVertexShader"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_ideal_vertex_shader_duration.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(9,
                                             Loc.Get("IdealPixelShader"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_ideal_pixel_shader_duration.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(10,
                                             Loc.Get("EstimatedStart"),
                                             TreeGridColumnType.Units,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_estimated_start.htm",
                                             TreeGridCalcType.Min,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(11,
                                             Loc.Get("EstimatedDuration"),
                                             TreeGridColumnType.Units,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_estimated_duration.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);

                    _TreeGridPanel.AddColumn(12,
                                             Loc.Get("MeasuredTime"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             "system_tools_perf_pix_events_measured_time.htm",
                                             TreeGridCalcType.Sum,
                                             0,
                                             0);
                    // Column 13 shows each row's event id, filled by DisplayEventID; it gets no
                    // help topic or aggregation arguments.
                    _TreeGridPanel.AddColumn(13,
                                             Loc.Get("GPUEventNL"),
                                             TreeGridColumnType.Float0,
                                             ContentAlignment.MiddleCenter,
                                             null);

                    // Order columns appropriately
                    _TreeGridPanel.SetColumnOrder(
                                                    new int[] { 0,      // Event
                                                        6,          // Item
                                                        13,         // GPU Event
                                                        1,          // Vertices
                                                        2,          // Vertex Vectors
                                                        3,          // Quads
                                                        4,          // Pixel Vectors
                                                        5,          // Command Buffer Size
                                                        7,          // Ideal Fillrate
                                                        8,          // Ideal VS
                                                        9,          // Ideal PS
                                                        10,         // Estimated start
                                                        11,         // Estimated duration
                                                        12          // Measured time
                                                        }
                                                 );

                    // Make some columns calculated and put dependencies in order
                    // (executing them from bottom to top)
                    // For example, if there was Column4 = Column3 + Column2, and 
                    // Column3 = Column0 + Column1, you need to calc Column3, then Column4
                    // second, even though it appears the opposite.  In that case, the following
                    // order of the columns would work:
                    //
                    // Column0, Column1, Column2, Column3, Column4
                    //
                    // But, the following order column order will NOT work:
                    //
                    // Column4, Column3, Column2, Column1, Column0
                    //

                    // Column0 is Event, Ordinal 0
                    ((TreeGridColumn)_TreeGridPanel.Columns[(int)_TreeGridPanel.IDToOrdinal[0]]).Calculated = true;

                    // Column6 is Item, Ordinal 1
                    ((TreeGridColumn)_TreeGridPanel.Columns[(int)_TreeGridPanel.IDToOrdinal[6]]).Calculated = true;

                    // Column13 is GPU NL, Ordinal 2
                    ((TreeGridColumn)_TreeGridPanel.Columns[(int)_TreeGridPanel.IDToOrdinal[13]]).Calculated = true;

                    // Counters reset before the callbacks start numbering rows and events from
                    // zero.
                    _RowCount = 0;
                    _EventCount = 0;

                    // Clears any group left open before the callbacks start adding rows.
                    _Hierarchy.Clear();

                    // The emulator calls SetHierarchy for group begin and end markers and
                    // SetEventName for each event, in capture order. These callbacks create every
                    // row of the tree.
                    EmulatorInterface.GetEventNames(
                            new EmulatorInterface.EventNameCallback(SetEventName),
                            new EmulatorInterface.HierarchyCallback(SetHierarchy));

                    // The grid is resized after all rows exist and before the event id passes walk
                    // its rows.
                    _TreeGridPanel.ResizeAndRedraw();

                    // These passes are to set up the Event column properly...
                    for (TreeGridRow row = _TreeGridPanel.FirstItem; row != null; row = row.NextItem)
                        UpdateEventID(row);
                    // FillInEventID must run after UpdateEventID, so groups already carry their
                    // last event id before empty groups copy from siblings. Each top-level row
                    // starts with previousEvent 0, so an empty top-level group ends up with event
                    // 0.
                    for (TreeGridRow row = _TreeGridPanel.FirstItem; row != null; row = row.NextItem)
                        FillInEventID(row, 0);
                    // DisplayEventID runs last so column 13 shows the final ids.
                    for (TreeGridRow row = _TreeGridPanel.FirstItem; row != null; row = row.NextItem)
                        DisplayEventID(row);
                    // Marks every non-calculated statistic cell NaN so SetStat's change test
                    // writes the first real value and the prefetch can see which columns still
                    // need data.
                    InitializeCalculatedData();

                    OpcodeInfo op = new OpcodeInfo();
                    op.GetOpcodeInfo(0, this);
                    // Building the grid and the setup calls above do not count as edits.
                    IsDirty = false;

                    // Immediate statistics arrive through GpuSetImmediateStatistic; the SetStat
                    // calls there set IsDirty and mark their columns, and UpdateDirtyColumns then
                    // recomputes those columns.
                    EmulatorInterface.StatCallback callback = new EmulatorInterface.StatCallback(GpuSetImmediateStatistic);
                    EmulatorInterface.GetImmediateStatistics(callback);
                    _TreeGridPanel.UpdateDirtyColumns();
                    childView.PrepareToShow();
                    ViewList.Add(childView);
                    childView.Show();
                    childView.AfterShow();
                    childView.Location = new Point(0, 0);
                    // Position and size are set after Show, filling the parent's child area.
                    childView.Size = Parent.GetChildSize();
                }
                catch (Exception ex)
                {
                    PixMessageBox.Error(String.Format(Loc.Get("ErrorProcessingFile"), fileName), ex.ToString());
                    // Show is called before Close on the half-built view so it can be closed and
                    // removed.
                    if (childView != null)
                    {
                        childView.Show();
                        childView.Close();
                    }
                    if (ex.GetType() == typeof(Exception) || ex.GetType() == typeof(SystemException))
                        throw ex;
                    return;
                }
            }
            catch (Exception ex)
            {
                PixMessageBox.Error(Loc.Get("Couldn'tOpenFile") + fileName + ".  \n", ex.ToString());

                // If the child view was created, 
                if (childView != null)
                {
                    childView.Show();
                    childView.Close();
                }

                if (ex.GetType() == typeof(Exception) || ex.GetType() == typeof(SystemException))
                    throw ex;
            }

            return;
        }
        /// <summary>
        /// Post-order walk that raises each group row's Event to the largest event id anywhere
        /// below it and returns that maximum. A group holding events 2 and 5 becomes 5; a group
        /// with no events beneath stays -1. Leaf rows return their own id unchanged.
        /// </summary>
        private int UpdateEventID(TreeGridRow row)
        {
            int maxChildEvent = row.Event;
            if (row.Items != null)
            {
                foreach (TreeGridRow r in row.Items)
                    maxChildEvent = Math.Max(maxChildEvent, UpdateEventID(r));
                if (maxChildEvent > row.Event)
                    row.Event = maxChildEvent;
                return maxChildEvent;
            }
            else
                return row.Event;
        }

        /// <summary>
        /// Gives rows still at -1 (groups with no events beneath) the event id of the preceding
        /// sibling, or the inherited previousEvent for the first child. Example: children [event 4,
        /// empty group] leaves the group at 4. A group that already has an id passes its own
        /// previousEvent, not its id, to its children.
        /// </summary>
        private void FillInEventID(TreeGridRow row, int previousEvent)
        {
            if (row.Event < 0)
                row.Event = previousEvent;
            if (row.Items != null)
            {
                foreach (TreeGridRow r in row.Items)
                {
                    FillInEventID(r, previousEvent);
                    previousEvent = r.Event;
                }
            }
        }

        /// <summary>
        /// Writes each row's final event id into column 13, children before their parent.
        /// </summary>
        private void DisplayEventID(TreeGridRow row)
        {
            if (row.Items != null)
            {
                foreach (TreeGridRow r in row.Items)
                    DisplayEventID(r);
            }
            row.SetValue(13, (float)row.Event);
        }

        //
        // Report hierarchical events
        //
        private void SetHierarchy(bool isBegin, string name)
        {
            // An end marker closes the innermost group; an end with no open group is ignored.
            if (!isBegin) // end hierarchical event
            {
                if (_Hierarchy.Count > 0)
                    _Hierarchy.Pop();  // So that children of this event attach at the right level
                return;
            }

            // begin hierarchical event

            // Add event to TreeGrid
            TreeGridRow row = new TreeGridRow(-1, _TreeGridPanel);
            // Group rows start at -1 so the event id passes can tell them apart from real events.
            row.Event = -1;

            if (_Hierarchy.Count > 0)
            {
                TreeGridRow parentRow = (TreeGridRow)_Hierarchy.Peek();
                parentRow.AddChild(row);
            }
            else
            {
                _TreeGridPanel.AddRow(row);
            }

            row.SetValue(0, name);
            // The Item column holds the row's creation order across groups and events.
            row.SetValue(6, (float)_RowCount);
            ++_RowCount;

            _Hierarchy.Push(row); //  So that children of this event attach at the right level
        }

        //
        // Report events
        //
        private void SetEventName(string EventName)
        {
            // Each event gets the next sequential id and is stored in _Events at that index, so an
            // event id can be used directly to find its row.
            TreeGridRow row = new TreeGridRow(-1, _TreeGridPanel);
            row.Event = _EventCount++;
            _Events.Add(row);

            if (_Hierarchy.Count > 0)
            {
                TreeGridRow parentRow = (TreeGridRow)_Hierarchy.Peek();
                parentRow.AddChild(row);
            }
            else
            {
                _TreeGridPanel.AddRow(row);
            }

            row.SetValue(0, EventName);
            row.SetValue(6, (float)_RowCount);
            ++_RowCount;
        }

        /// <summary>
        /// Block types that SaveDocument regenerates from current state instead of copying from the
        /// loaded raw data.
        /// </summary>
        bool IsGpuDeferredOpcode(PixFileOpcode po)
        {
            return (po == PixFileOpcode.EmulatorStatsColumn
                    || PixFileOpcode.EmulatorImage == po
                    || PixFileOpcode.EmulatorRenderData == po);
        }

        /// <summary>
        /// Statistic callback from the emulator: type 0 writes column 1, type 1 column 2, and so
        /// on. Always returns true.
        /// </summary>
        [CLSCompliant(false)]
        public bool GpuSetImmediateStatistic(int eventId, uint type, float value)
        {
            SetStat((int)type + 1, eventId, value);
            return true;
        }

        /// <summary>
        /// Puts NaN into every cell of columns not flagged Calculated. Columns 0, 6 and 13 are
        /// flagged Calculated in OpenDocument and keep their values.
        /// </summary>
        private void InitializeCalculatedData()
        {
            for (int i = 0; i < _TreeGridPanel.RowCount; ++i)
            {
                TreeGridRow row = _TreeGridPanel.GetRow(i);
                foreach (TreeGridColumn column in _TreeGridPanel.Columns)
                {
                    if (column.Calculated) continue;
                    row.SetValue(column.Identifier, Single.NaN);
                }
            }
        }

        /// <summary>
        /// Writes one statistic for the event whose id is row. Out-of-range column or event ids are
        /// ignored, as are cells not currently holding a float. A changed value marks the document
        /// dirty and flags the column Calculated and Dirty so the grid recomputes it. Since NaN
        /// never equals anything, the first value written over a NaN cell is always stored.
        /// </summary>
        public void SetStat(int columnID, int row, float value)
        {
            if (columnID >= 0 && columnID < _TreeGridPanel.ColumnCount && row >= 0 && row < _Events.Count)
            {
                TreeGridRow e = GetEventRow(row);
                object obj = e.GetValue(columnID);
                // The type check keeps text cells, such as the name column, from being overwritten
                // with numbers.
                if (obj == null || obj.GetType() != typeof(float)) return;
                if ((float)e.GetValue(columnID) != value)
                {
                    IsDirty = true;
                    e.SetValue(columnID, value);
                    // IDToOrdinal maps a column id to its display position, which SetColumnOrder
                    // changed, so Columns is indexed through it.
                    int ordinal = (int)_TreeGridPanel.IDToOrdinal[columnID];
                    if (ordinal >= 0)
                    {
                        ((TreeGridColumn)this._TreeGridPanel.Columns[ordinal]).Calculated = true;
                        ((TreeGridColumn)this._TreeGridPanel.Columns[ordinal]).Dirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads by grid row position through GetRow, not by event id as SetStat does. Returns NaN
        /// for an out-of-range column or row.
        /// </summary>
        public float GetStat(int columnID, int row)
        {
            if (columnID >= 0 && columnID < _TreeGridPanel.ColumnCount && row >= 0 && row < _TreeGridPanel.RowCount)
            {
                TreeGridRow r = _TreeGridPanel.GetRow(row);
                return (float)r.GetValue(columnID);
            }
            else
                return Single.NaN;
        }

        /// <summary>
        /// Like the other typed getters below, returns the cached result, or null after queueing a
        /// request; callers ask again after the redraw that SetGpuData triggers when the reply
        /// arrives.
        /// </summary>
        [CLSCompliant(false)]
        public uint[] GetPixelHistoryData(int eventID, int x, int y, int surface)
        {
            return (uint[])GetGPUData(GpuKey.NewPixelHistoryKey(eventID, x, y, surface), false);
        }

        /// <summary>
        /// The key is built with vertex first and row second.
        /// </summary>
        [CLSCompliant(false)]
        public uint[] GetVertexShaderData(int row, int vertex)
        {
            return (uint[])GetGPUData(GpuKey.NewVertexShaderKey(vertex, row), false);
        }

        [CLSCompliant(false)]
        public uint[] GetPixelShaderData(int eventID, int triangle, int x, int y)
        {
            return (uint[])GetGPUData(GpuKey.NewPixelShaderKey(eventID, triangle, x, y), false);
        }

        /// <summary>
        /// Returns the cached RawMesh built by GetMeshFromResponseBuffer, or null while the request
        /// is pending.
        /// </summary>
        public RawMesh GetMesh(int row)
        {
            return (RawMesh)GetGPUData(GpuKey.NewMeshKey(row), false);
        }

        /// <summary>
        /// Returns the image's raw words without conversion, or null while pending; the scale,
        /// mask, or and option arguments do not affect the result.
        /// </summary>
        [CLSCompliant(false)]
        public uint[] GetRawDepth(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
        {
            RawImage img = GetRawImage(imageID, row, scale, mask, or, imageOptions);
            if (img == null) return null;
            return img.Buffer;
        }

        /// <summary>
        /// Returns one of three results: the disabled placeholder bitmap when the device disabled
        /// the image or conversion fails, a float array of width*height values (stencil values when
        /// getStencil is set) on success, or null while the image is still pending.
        /// </summary>
        [CLSCompliant(false)]
        public object GetDepth(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions, bool getStencil)
        {
            RawImage img = GetRawImage(imageID, row, scale, mask, or, imageOptions);
            if (img != null)
            {
                if (!img.IsEnabled)
                {
                    return _DisabledImageBitmap;
                }
                float[] pixels = new float[img.Width * img.Height];
                // The emulator converts the raw buffer in place into the float array, one value
                // per pixel.
                if (EmulatorInterface.ConvertImageToFloatOrS8(img.Width, img.Height, img.Format, img.IsDepth, getStencil, img.Buffer, pixels))
                    return pixels;
                else
                    return _DisabledImageBitmap;  // Bad image data!
            }
            else
                return null; // Haven't got the image yet.
        }

        /// <summary>
        /// Same as GetRawDepth; the extra arguments are not used.
        /// </summary>
        [CLSCompliant(false)]
        public uint[] GetRawBuffer(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
        {
            RawImage img = GetRawImage(imageID, row, scale, mask, or, imageOptions);
            if (img == null) return null;
            return img.Buffer;
        }

        /// <summary>
        /// Converts the cached raw image to a 32-bit ARGB bitmap scaled and masked by the
        /// arguments, returns the placeholder for disabled images, and null while pending.
        /// </summary>
        [CLSCompliant(false)]
        public Bitmap GetImage(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
        {
            RawImage img = GetRawImage(imageID, row, scale, mask, or, imageOptions);
            if (img != null)
            {
                if (!img.IsEnabled)
                {
                    return (Bitmap)_DisabledImageBitmap;
                }

                uint[] pixels = new uint[img.Width * img.Height];
                // When conversion fails, the unconverted raw words are shown as if they were ARGB
                // pixels.
                if (!EmulatorInterface.ConvertImageTo8888(img.Width, img.Height, img.Format, img.IsDepth, img.Buffer, pixels))
                    pixels = img.Buffer;  // Bad image data!
                return BitmapUtilities.CreateScaledBitmap(pixels, img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb, scale, mask, or);
            }
            else
                return null; // Haven't got the image yet.
        }

        /// <summary>
        /// The cache key uses only imageID and row, so requests that differ only in scale, mask, or
        /// or options share one cached image and one queued request.
        /// </summary>
        [CLSCompliant(false)]
        public RawImage GetRawImage(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
        {
            return (RawImage)GetGPUData(GpuKey.NewImageKey(imageID, row), false);
        }

        /// <summary>
        /// Cache-only lookup: returns null on a miss without queueing anything.
        /// </summary>
        [CLSCompliant(false)]
        public RawImage GetCachedRawImage(int imageID, int row, int scale, uint mask, uint or, ImageOptions imageOptions)
        {
            return (RawImage)GetGPUData(GpuKey.NewImageKey(imageID, row), true);
        }

        /// <summary>
        /// Returns 0 both while the image is pending and when the device reported format 0; a miss
        /// also queues the image request.
        /// </summary>
        [CLSCompliant(false)]
        public uint GetFormat(int imageID, int row)
        {
            RawImage img = GetRawImage(imageID, row, 1, 0, 0, null);
            if(img != null) return img.Format;
            return 0;
        }

        /// <summary>
        /// Looks the key up in the cache and returns the stored item on a hit. On a miss,
        /// cachedOnly returns null at once; otherwise the key is pushed onto the request stack
        /// under its lock unless an equal request is already queued, and null is returned. Requests
        /// are served newest first because the queue is a stack.
        /// </summary>
        [CLSCompliant(false)]
        private object GetGPUData(GpuKey ID, bool cachedOnly)
        {
            // See if we have any of this cached...
            for (int j = 0; j < _CachedGPUKeys.Length; ++j)
                if (_CachedGPUKeys[j] != null && _CachedGPUKeys[j].SameAs(ID))
                    return _CachedGPUItems[j];

            // A null return tells the caller the data is not available yet.
            if (cachedOnly)
                return null;

            lock (_GPURequests)
            {
                // Column keys all share the same name, so a new column request replaces a column
                // request already on top of the stack rather than stacking several.
                if (!_GPURequests.Contains(ID))
                {
                    // All columns are named the same ("Column") so treat special
                    if (_GPURequests.Count > 0 && ID.Type == GpuKey.ItemType.Column && ((GpuKey)_GPURequests.Peek()).Type == GpuKey.ItemType.Column)
                        _GPURequests.Pop();
                    _GPURequests.Push(ID);
                }
            }
            // Results arrive later through SetGpuData, which fills the cache and redraws the view.
            return null;
        }

        /// <summary>
        /// Advances the request ring slot and wraps 7 back to 0.
        /// </summary>
        private void IncrementRequestRecord()
        {
            _RRIndex++;

            if (_RRIndex >= _RequestRecord.Length)
                _RRIndex = 0;

        }

        // This will always be called from the same thread the whole time!
        [CLSCompliant(false)]
        public uint[] GetGPURequest()
        {
            // Builds the next outgoing message for the device, or null when there is nothing to
            // send. A pending loop request comes first. Next comes the newest queued request, and
            // with an empty queue a prefetch key is chosen. Each message is word 0 = message id
            // with the request flag set, word 1 = parameter count, then the parameters. The key is
            // stored in the request ring so the reply can be matched.
            GpuKey key = null;

            // The connect message is sent once per LoopPixie call and takes priority over queued
            // requests, which stay queued.
            if (_DoPixieLoop)
            {
                _DoPixieLoop = false;
                return new uint[] { ((uint)PixieMessageID.PixieConnect & PixieIdMask) | PixieRequestFlag, 0 };
            }

            // Locked because GetGPUData pushes from other callers while this method pops.
            lock (_GPURequests)
            {
                // Prefetch priority: the first column not yet calculated is chosen, but a pending
                // overview request overrides it and a pending warning request overrides both.
                // Columns are prefetched only once both flags have been cleared by responses.
                if (_GPURequests.Count == 0)
                {
                    // Nothing for you, yet.  But, just in case I currently implement
                    // 'prefetch' mode by requesting the next column.  Check the columns
                    // and see if any are non-calculated.  If so, start working on those.

                    // Add the column requests - breadth first search!
                    foreach (TreeGridColumn column in _TreeGridPanel.Columns)
                    {
                        if (!column.Calculated)
                        {
                            key = GpuKey.NewColumnKey(column.Identifier);
                            break;
                        }
                    }

                    if (_MoreOverview)
                        key = GpuKey.NewOverviewKey();
                    if (_MoreWarnings)
                        key = GpuKey.NewWarningKey();

                    // No more requests.  Hmm.
                    if (key == null) return null;
                }
                else
                {
                    key = (GpuKey)_GPURequests.Pop();
                }
            }

            // Every case stores the key in the current ring slot, writes the slot index into the
            // message, then advances the slot.
            switch (key.Type)
            {
                // Request an image...  (opcode, facing, surface, event, event, request-ID)
                case GpuKey.ItemType.Image:
                    // Save image type in the Request Record
                    _RequestRecord[_RRIndex] = key;
                    // Six words: id, parameter count, three key values (event appears twice),
                    // request slot.
                    uint[] IM = new uint[6];
                    IM[0] = ((uint)PixieMessageID.Image & PixieIdMask) | PixieRequestFlag;
                    IM[1] = 4;  // Facing (will require index)
                    IM[2] = key.ImageID;
                    if (IM[2] == 5) IM[2] = 4; // D3D Color 1 - use color 0 for Xbox for now
                    IM[3] = key.Event;
                    IM[4] = key.Event;
                    IM[5] = (uint)_RRIndex;
                    // The slot is advanced only after its index has been written into the message.
                    IncrementRequestRecord();
                    return IM;

                case GpuKey.ItemType.Mesh:
                    // Save image type in the Request Record
                    _RequestRecord[_RRIndex] = key;
                    uint[] MS = new uint[4];
                    MS[0] = ((uint)PixieMessageID.Mesh & PixieIdMask) | PixieRequestFlag;
                    MS[1] = 2;  // 2 paramaeters
                    MS[2] = key.Event;
                    MS[3] = (uint)_RRIndex;
                    IncrementRequestRecord();
                    return MS;

                // Request the vertex shader state
                // opcode, immedate data size, immediate data[0], immediate data[1]
                case GpuKey.ItemType.VertexShader:
                    // Save image type in the Request Record
                    _RequestRecord[_RRIndex] = key;
                    // Unlike the other messages, the request slot is the first parameter here,
                    // before event and vertex.
                    uint[] VS = new uint[5];
                    VS[0] = ((uint)PixieMessageID.VertexShader & PixieIdMask) | PixieRequestFlag;
                    VS[1] = 3; // 3 parameters
                    // The reply's bytes 12-15 carry this slot back, and SetGpuData uses them to
                    // find the key.
                    VS[2] = (uint)_RRIndex;
                    VS[3] = key.Event;
                    VS[4] = key.Vertex;
                    IncrementRequestRecord();
                    return VS;

                case GpuKey.ItemType.PixelHistory:
                    // Save image type in the Request Record
                    _RequestRecord[_RRIndex] = key;
                    uint[] PH = new uint[7];
                    PH[0] = ((uint)PixieMessageID.PixelHistory & PixieIdMask) | PixieRequestFlag;
                    PH[1] = 5;  // Five parameters
                    PH[2] = key.Event;
                    PH[3] = (uint)key.X;
                    PH[4] = (uint)key.Y;
                    PH[5] = key.Surface;
                    PH[6] = (uint)_RRIndex;
                    IncrementRequestRecord();
                    return PH;

                case GpuKey.ItemType.PixelShader:
                    // Save image type in the Request Record
                    _RequestRecord[_RRIndex] = key;
                    uint[] PS = new uint[7];
                    PS[0] = ((uint)PixieMessageID.PixelShaderConstants & PixieIdMask) | PixieRequestFlag;
                    PS[1] = 5;
                    PS[2] = key.Event;
                    PS[3] = key.Triangle;
                    PS[4] = (uint)key.X;
                    PS[5] = (uint)key.Y;
                    PS[6] = (uint)_RRIndex;
                    IncrementRequestRecord();
                    return PS;

                case GpuKey.ItemType.Column:
                    // Save image type in the Request Record
                    _RequestRecord[_RRIndex] = key;
                    // For column keys, the Event field holds the column id (set by NewColumnKey),
                    // and the column response handler reads it back from the ring.
                    uint[] RS = new uint[4];
                    RS[0] = ((uint)PixieMessageID.Column & PixieIdMask) | PixieRequestFlag;
                    RS[1] = 2; // Two parameters
                    RS[2] = key.Event;
                    RS[3] = (uint)_RRIndex;
                    IncrementRequestRecord();
                    return RS;

                case GpuKey.ItemType.Warning:
                    _RequestRecord[_RRIndex] = key;
                    // Warning and overview requests carry only the request slot.
                    uint[] WR = new uint[3];
                    WR[0] = ((uint)PixieMessageID.Warning & PixieIdMask) | PixieRequestFlag;
                    WR[1] = 1; // 1 parameter
                    WR[2] = (uint)_RRIndex;
                    IncrementRequestRecord();
                    return WR;

                case GpuKey.ItemType.Overview:
                    _RequestRecord[_RRIndex] = key;
                    uint[] OV = new uint[3];
                    OV[0] = ((uint)PixieMessageID.Overview & PixieIdMask) | PixieRequestFlag;
                    OV[1] = 1; // 1 parameter
                    OV[2] = (uint)_RRIndex;
                    IncrementRequestRecord();
                    return OV;
            }

            // Reached for a key type that has no case.
            return null;
        }

        /// <summary>
        /// Handles one device reply. The opcode selects a parser. Image, mesh, vertex shader, pixel
        /// history and pixel shader results are stored in the next cache slot under the key found
        /// through the request slot in bytes 12-15, followed by a view redraw. Render data replaces
        /// _RenderData and is forwarded to the emulator. Column, warning and overview replies
        /// update the grid or the view directly. Recognised message types with no data to keep, and
        /// unknown opcodes, are ignored.
        /// </summary>
        [CLSCompliant(false)]
        public void SetGpuData(uint opcode, byte[] buffer, uint byteCount)
        {
            int i;
            int j;
            RawImage rawImage;
            RawMesh rawMesh;
            uint[] u;
            switch (opcode)
            {
                // Render data payload starts after a 12-byte header and is read as little-endian
                // words; for example a 44-byte reply gives (44-12)/4 = 8 words.
                case PixieRenderDataResponse:
                    _RenderData = new uint[(byteCount - 12) / 4];
                    i = 12;
                    j = 0;
                    // The loop reads four bytes per word until byteCount, so byteCount minus 12 is
                    // expected to be a multiple of four.
                    while (i < byteCount)
                        _RenderData[j++] = (uint)(buffer[i++] + (buffer[i++] << 8) + (buffer[i++] << 16) + (buffer[i++] << 24));
                    IsDirty = true;
                    // The new render data is passed to the emulator and the document becomes
                    // dirty, so the next save writes it out.
                    EmulatorInterface.SetRenderData(_RenderData, _RenderData.Length);
                    break;

                case ((uint)PixieMessageID.Image & PixieIdMask) | PixieResponseFlag:
                    rawImage = GetImageFromResponseBuffer(buffer, byteCount);
                    if (rawImage != null)
                    {

                        // The cache key comes from the request ring, so a reply whose slot was
                        // reused by a later request is stored under the later key.
                        _CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
                        _CachedGPUItems[_CachedGPUNextItem++] = rawImage;
                        // The write position wraps at 32, replacing the oldest cached entry next.
                        if (_CachedGPUNextItem >= _CachedGPUKeys.Length) _CachedGPUNextItem = 0;

                        // The redraw lets views ask again with GetGPUData and now hit the cache.
                        if (ViewList.Count > 0)
                            ((GpuView)ViewList[0]).Redraw(0);
                    }
                    break;

                case ((uint)PixieMessageID.Mesh & PixieIdMask) | PixieResponseFlag:
                    rawMesh = GetMeshFromResponseBuffer(buffer, byteCount);
                    if (rawMesh != null)
                    {

                        _CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
                        _CachedGPUItems[_CachedGPUNextItem++] = rawMesh;
                        if (_CachedGPUNextItem >= _CachedGPUKeys.Length) _CachedGPUNextItem = 0;

                        if (ViewList.Count > 0)
                            ((GpuView)ViewList[0]).Redraw(0);
                    }
                    break;

                case ((uint)PixieMessageID.VertexShader & PixieIdMask) | PixieResponseFlag:
                    u = GetVSDataFromResponseBuffer(buffer, byteCount);
                    if (u != null)
                    {
                        _CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
                        _CachedGPUItems[_CachedGPUNextItem++] = u;
                        if (_CachedGPUNextItem >= _CachedGPUKeys.Length) _CachedGPUNextItem = 0;

                        if (ViewList.Count > 0)
                            ((GpuView)ViewList[0]).Redraw(0);
                    }
                    break;

                // Column replies write straight into the grid through SetStat and are not cached.
                case ((uint)PixieMessageID.Column & PixieIdMask) | PixieResponseFlag:
                    GetColumnDataFromResponseBuffer(buffer, byteCount);
                    break;

                case ((uint)PixieMessageID.PixelHistory & PixieIdMask) | PixieResponseFlag:
                    uint[] pixelHistoryData;
                    // Pixel history and pixel shader replies use the same word-array parser as
                    // vertex shader data.
                    pixelHistoryData = GetVSDataFromResponseBuffer(buffer, byteCount);
                    if (pixelHistoryData != null)
                    {
                        _CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
                        _CachedGPUItems[_CachedGPUNextItem++] = pixelHistoryData;
                        if (_CachedGPUNextItem >= _CachedGPUKeys.Length) _CachedGPUNextItem = 0;

                        if (ViewList.Count > 0)
                            ((GpuView)ViewList[0]).Redraw(0);
                    }
                    break;

                case ((uint)PixieMessageID.PixelShaderConstants & PixieIdMask) | PixieResponseFlag:
                    uint[] pixelShaderData;
                    pixelShaderData = GetVSDataFromResponseBuffer(buffer, byteCount);
                    if (pixelShaderData != null)
                    {
                        _CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
                        _CachedGPUItems[_CachedGPUNextItem++] = pixelShaderData;
                        if (_CachedGPUNextItem >= _CachedGPUKeys.Length) _CachedGPUNextItem = 0;

                        if (ViewList.Count > 0)
                            ((GpuView)ViewList[0]).Redraw(0);
                    }
                    break;

                case ((uint)PixieMessageID.Warning & PixieIdMask) | PixieResponseFlag:
                    GetWarningDataFromResponseBuffer(buffer, byteCount);
                    break;

                case ((uint)PixieMessageID.Overview & PixieIdMask) | PixieResponseFlag:
                    GetOverviewDataFromResponseBuffer(buffer, byteCount);
                    break;

                // These message types are accepted and dropped.
                case ((uint)PixieMessageID.TextureOverview & PixieIdMask) | PixieResponseFlag:  // Not something normally expected, but that's okay
                    break;

                case ((uint)PixieMessageID.ShaderOverview & PixieIdMask) | PixieResponseFlag:    // Not something normally expected, but that's okay
                    break;

                case ((uint)PixieMessageID.Ping & PixieIdMask) | PixieResponseFlag:              // Not a response to a request - can be ignored.
                    break;

                case ((uint)PixieMessageID.HRESULT & PixieIdMask) | PixieResponseFlag:           // Not something normally expected, but that's OK
                    break;
            }
        }

        /// <summary>
        /// Response layout, big-endian unless noted: bytes 4-7 call status, 8-11 output size, 12-15
        /// request slot, then width, height, format, enabled flag and depth flag at 16, 20, 24, 28
        /// and 32. Pixel words follow from byte 36 in little-endian order. A nonzero status or zero
        /// size gives null, meaning nothing is cached.
        /// </summary>
        RawImage GetImageFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint callStatus = (((uint)((byte)buffer[4])) << 24) +
            (((uint)((byte)buffer[5])) << 16) +
            (((uint)((byte)buffer[6])) << 8) +
            (((uint)((byte)buffer[7])));

            uint outputSize = (((uint)((byte)buffer[8])) << 24) +
            (((uint)((byte)buffer[9])) << 16) +
            (((uint)((byte)buffer[10])) << 8) +
            (((uint)((byte)buffer[11])));

            // Nonzero status or empty output means the device call failed or returned nothing.
            if (callStatus != 0 || outputSize == 0)
            {
                return null;
            }

            RawImage rawImage = new RawImage();
            // Width, height and format are assembled most significant byte first.
            rawImage.Width = buffer[16] << 24 | buffer[17] << 16 | buffer[18] << 8 | buffer[19];
            rawImage.Height = buffer[20] << 24 | buffer[21] << 16 | buffer[22] << 8 | buffer[23];
            rawImage.Format = (uint)buffer[24] << 24 | (uint)buffer[25] << 16 | (uint)buffer[26] << 8 | buffer[27];
            uint UseCreateImage = (uint)buffer[28] << 24 | (uint)buffer[29] << 16 | (uint)buffer[30] << 8 | buffer[31];
            // Any nonzero word counts as true for the enabled and depth flags.
            rawImage.IsEnabled = UseCreateImage == 0 ? false : true;
            UseCreateImage = (uint)buffer[32] << 24 | (uint)buffer[33] << 16 | (uint)buffer[34] << 8 | buffer[35];
            rawImage.IsDepth = UseCreateImage == 0 ? false : true;

            if (rawImage.IsEnabled)
            {
                // Buffer size is width*height*DWORDsPerPixel; for example a 4x2 image in a
                // two-word format gets 16 words.
                rawImage.Buffer = new uint[rawImage.Width * rawImage.Height * DWORDsPerPixel(rawImage.Format)];
                int l = 0;
                for (int i = 36; i < byteCount; i += 4)
                {
                    // Pixel data is assembled least significant byte first, unlike the header
                    // fields.
                    rawImage.Buffer[l++] =
                    ((uint)((byte)buffer[i])) +
                    (((uint)((byte)buffer[i + 1])) << 8) +
                    (((uint)((byte)buffer[i + 2])) << 16) +
                    (((uint)((byte)buffer[i + 3])) << 24);
                    // Copying stops when the buffer is full or the reply ends, whichever comes
                    // first; a short reply leaves the remaining words zero.
                    if (l >= rawImage.Buffer.Length) break;
                }
            }
            else
                rawImage.Buffer = null;

            return rawImage;
        }

        /// <summary>
        /// Formats 5, 7, 12 and 15 take two words per pixel; every other format takes one.
        /// </summary>
        private int DWORDsPerPixel(uint format)
        {
            switch (format)
            {
                case 5:
                case 7:
                case 12:
                case 15:
                    return 2;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Shared parser for vertex shader, pixel history and pixel shader replies. After the usual
        /// header, big-endian words from byte 16 are copied into an array of outputSize entries.
        /// Only outputSize-1 words are copied, per the comment below, so the final entry stays 0.
        /// </summary>
        private uint[] GetVSDataFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint callStatus = (((uint)((byte)buffer[4])) << 24) +
            (((uint)((byte)buffer[5])) << 16) +
            (((uint)((byte)buffer[6])) << 8) +
            (((uint)((byte)buffer[7])));

            uint outputSize = (((uint)((byte)buffer[8])) << 24) +
            (((uint)((byte)buffer[9])) << 16) +
            (((uint)((byte)buffer[10])) << 8) +
            (((uint)((byte)buffer[11])));

            if (callStatus != 0 || outputSize == 0)
            {
                return null;
            }

            // outputSize is a word count taken from the reply, so the array length is set by the
            // device.
            uint[] d = new uint[outputSize];
            // The first value is the count of data pieces, so start with the second
            for (int i = 16, j = 0; j < outputSize - 1; ++j, i += 4)
            {
                d[j] = (((uint)((byte)buffer[i])) << 24) +
                (((uint)((byte)buffer[i + 1])) << 16) +
                (((uint)((byte)buffer[i + 2])) << 8) +
                (((uint)((byte)buffer[i + 3])));
            }
            return d;
        }

        /// <summary>
        /// Reads the big-endian request slot at bytes 12-15 that every reply echoes; byteCount is
        /// not used.
        /// </summary>
        private uint GetIDFromImageResponseBuffer(byte[] buffer, uint byteCount)
        {
            return (((uint)((byte)buffer[12])) << 24) +
            (((uint)((byte)buffer[13])) << 16) +
            (((uint)((byte)buffer[14])) << 8) +
            (((uint)((byte)buffer[15])));
        }

        /// <summary>
        /// A fresh connection drops queued requests and cached results so nothing from the previous
        /// session is reused, then redraws so the views ask again.
        /// </summary>
        public void PixieConnect()
        {
            _GPURequests.Clear();
            ClearGPUDataCache();
            if (ViewList.Count > 0)
                ((GpuView)ViewList[0]).Redraw(0);
        }

        /// <summary>
        /// Unlike PixieConnect, queued requests are kept and only the cache is cleared.
        /// </summary>
        public void PixieDisconnect()
        {
            ClearGPUDataCache();
            if (ViewList.Count > 0)
                ((GpuView)ViewList[0]).Redraw(0);
        }

        /// <summary>
        /// Mesh reply after the 16-byte header: big-endian mesh type, six big-endian floats for
        /// X/Y/Z offset and scale, a value count l, l floats, then zero-terminated column name
        /// strings ending at a double zero. Returns null on a failed or empty reply.
        /// </summary>
        RawMesh GetMeshFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint callStatus = (((uint)((byte)buffer[4])) << 24) +
            (((uint)((byte)buffer[5])) << 16) +
            (((uint)((byte)buffer[6])) << 8) +
            (((uint)((byte)buffer[7])));

            uint outputSize = (((uint)((byte)buffer[8])) << 24) +
            (((uint)((byte)buffer[9])) << 16) +
            (((uint)((byte)buffer[10])) << 8) +
            (((uint)((byte)buffer[11])));

            if (callStatus != 0 || outputSize == 0)
            {
                return null;
            }

            // Reading starts at byte 16, just after the request slot.
            int i = 16;
            RawMesh r = new RawMesh();
            r.MeshType = (((int)((byte)buffer[i++])) << 24) |
                    (((int)((byte)buffer[i++])) << 16) |
                    (((int)((byte)buffer[i++])) << 8) |
                    (((int)((byte)buffer[i++])));

            // Bytes are placed in reverse into convert so BitConverter, reading in host order,
            // gets the big-endian float on a little-endian machine.
            byte[] convert = new byte[4];
            convert[3] = buffer[i++];
            convert[2] = buffer[i++];
            convert[1] = buffer[i++];
            convert[0] = buffer[i++];
            r.XOffset = BitConverter.ToSingle(convert, 0);

            convert[3] = buffer[i++];
            convert[2] = buffer[i++];
            convert[1] = buffer[i++];
            convert[0] = buffer[i++];
            r.YOffset = BitConverter.ToSingle(convert, 0);

            convert[3] = buffer[i++];
            convert[2] = buffer[i++];
            convert[1] = buffer[i++];
            convert[0] = buffer[i++];
            r.ZOffset = BitConverter.ToSingle(convert, 0);

            convert[3] = buffer[i++];
            convert[2] = buffer[i++];
            convert[1] = buffer[i++];
            convert[0] = buffer[i++];
            r.XScale = BitConverter.ToSingle(convert, 0);

            convert[3] = buffer[i++];
            convert[2] = buffer[i++];
            convert[1] = buffer[i++];
            convert[0] = buffer[i++];
            r.YScale = BitConverter.ToSingle(convert, 0);

            convert[3] = buffer[i++];
            convert[2] = buffer[i++];
            convert[1] = buffer[i++];
            convert[0] = buffer[i++];
            r.ZScale = BitConverter.ToSingle(convert, 0);

            // After the header i is 48, so the float values occupy bytes 48 to 48+4l-1 and the
            // names start at ci = 48 + 4l.
            int l = (((int)((byte)buffer[i++])) << 24) |
                    (((int)((byte)buffer[i++])) << 16) |
                    (((int)((byte)buffer[i++])) << 8) |
                    (((int)((byte)buffer[i++])));

            int nc = 0;
            int ci = i + (l * 4);

            // The 'real' data...  The values
            for (int j = ci; j < byteCount - 1; j++)
            {
                // Counts names by their terminators: "a\0b\0\0" gives nc = 2, stopping at the
                // second zero of the double zero.
                if (buffer[j] == 0)
                {
                    nc++;
                    if (buffer[j + 1] == 0)
                        break;
                }
            }

            // Second pass copies each name byte as a character until its zero terminator.
            r.Columns = new string[nc];
            int q = ci;
            for (int j = 0; j < nc; j++)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                for (; q < byteCount - 1; q++)
                {
                    if (buffer[q] == 0)
                        break;
                    sb.Append((char)buffer[q]);
                }
                r.Columns[j] = sb.ToString();
                // Skips the terminator; a following zero marks the end of the list.
                q++;
                if (buffer[q] == 0)
                    break;
            }

            // Rewinds to the first value word, which the name parsing skipped over.
            q = i;
            r.Data = new float[l];
            for (int j = 0; j < l; ++j)
            {
                convert[3] = buffer[q++];
                convert[2] = buffer[q++];
                convert[1] = buffer[q++];
                convert[0] = buffer[q++];
                r.Data[j] = BitConverter.ToSingle(convert, 0);
            }

            return r;
        }

        /// <summary>
        /// Column reply: the request slot finds the column key, and the key's Event field gives the
        /// column id. A big-endian count at bytes 16-19 is followed by big-endian floats from byte
        /// 20, written through SetStat to events 0, 1, 2 and so on. The column is then marked
        /// calculated and dirty and its display is refreshed.
        /// </summary>
        private void GetColumnDataFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint callStatus = (((uint)((byte)buffer[4])) << 24) +
            (((uint)((byte)buffer[5])) << 16) +
            (((uint)((byte)buffer[6])) << 8) +
            (((uint)((byte)buffer[7])));

            uint outputSize = (((uint)((byte)buffer[8])) << 24) +
            (((uint)((byte)buffer[9])) << 16) +
            (((uint)((byte)buffer[10])) << 8) +
            (((uint)((byte)buffer[11])));

            if (callStatus != 0 || outputSize == 0)
            {
                return;
            }

            int request = buffer[12] << 24 | buffer[13] << 16 | buffer[14] << 8 | buffer[15];
            GpuKey key = _RequestRecord[request];
            // Column requests store the column id in the key's Event field.
            int column = (int)key.Event;

            int count = buffer[16] << 24 | buffer[17] << 16 | buffer[18] << 8 | buffer[19];

            int counter = 0;
            byte[] convert = new byte[4];
            for (int i = 20; i < byteCount; i += 4)
            {
                convert[3] = buffer[i];
                convert[2] = buffer[i + 1];
                convert[1] = buffer[i + 2];
                convert[0] = buffer[i + 3];
                // The value's position in the reply is used as the event id, so the first value
                // goes to event 0.
                SetStat(column, counter++, BitConverter.ToSingle(convert, 0));
                // Stops after count values, even if more bytes remain.
                if (counter >= count) break;
            }

            ((TreeGridColumn)_TreeGridPanel.Columns[(int)_TreeGridPanel.IDToOrdinal[column]]).Calculated = true;
            ((TreeGridColumn)_TreeGridPanel.Columns[(int)_TreeGridPanel.IDToOrdinal[column]]).Dirty = true;
            // Marking the column Calculated also stops the idle prefetch from requesting it again.
            _TreeGridPanel.UpdateDirtyColumns();
            _TreeGridPanel.InvalidateColumn(column);

            // Update timeline when the estimated duration column arrives
            if (column == 11 && ViewList.Count > 0)
                ((GpuView)ViewList[0]).UpdateTimeline();
        }

        /// <summary>
        /// Warning reply: after the header, bytes 12-23 hold request slot, item count and a
        /// more-available flag. Each item is a warning index, event, vertex and that warning's
        /// ParameterCount floats, all big-endian. Each warning's localised format string is filled
        /// with up to ten parameters and passed to the first view. A zero flag clears _MoreWarnings
        /// so the idle prefetch stops asking.
        /// </summary>
        private void GetWarningDataFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint callStatus = (((uint)((byte)buffer[4])) << 24) +
            (((uint)((byte)buffer[5])) << 16) +
            (((uint)((byte)buffer[6])) << 8) +
            (((uint)((byte)buffer[7])));

            uint outputSize = (((uint)((byte)buffer[8])) << 24) +
            (((uint)((byte)buffer[9])) << 16) +
            (((uint)((byte)buffer[10])) << 8) +
            (((uint)((byte)buffer[11])));

            if (callStatus != 0 || outputSize == 0)
            {
                return;
            }

            int request = buffer[12] << 24 | buffer[13] << 16 | buffer[14] << 8 | buffer[15];
            int count = buffer[16] << 24 | buffer[17] << 16 | buffer[18] << 8 | buffer[19];
            int hasMore = buffer[20] << 24 | buffer[21] << 16 | buffer[22] << 8 | buffer[23];

            // Any nonzero value means more warnings are available and the prefetch keeps
            // requesting them.
            _MoreWarnings = hasMore != 0 ? true : false;

            // If it says we don't have anything more to read, 
            // there's an insufficient amount of data passed
            if (!_MoreWarnings) return;

            // Ten slots cover every format placeholder; unused slots are reset to 0 for each item.
            float[] parameters = new float[10];
            byte[] convert = new byte[4];
            // The loop ends when count items are read or the position reaches byteCount.
            for (int position = 24; position < byteCount && count > 0; --count)
            {
                int warning = buffer[position] << 24 | buffer[position + 1] << 16 | buffer[position + 2] << 8 | buffer[position + 3];
                position += 4;

                int event_ = buffer[position] << 24 | buffer[position + 1] << 16 | buffer[position + 2] << 8 | buffer[position + 3];
                position += 4;

                int vertex = buffer[position] << 24 | buffer[position + 1] << 16 | buffer[position + 2] << 8 | buffer[position + 3];
                position += 4;
                
                // The warning index read from the reply selects the entry in PixieItems.Warnings,
                // which supplies both the parameter count and the format string name.
                int paramCount = PixieItems.Warnings[warning].ParameterCount;
                for (int i = 0; i < 10; ++i)
                    parameters[i] = 0;

                for (int i = 0; i < paramCount; ++i)
                {
                    convert[3] = buffer[position++];
                    convert[2] = buffer[position++];
                    convert[1] = buffer[position++];
                    convert[0] = buffer[position++];
                    parameters[i] = BitConverter.ToSingle(convert, 0);
                }

                if (ViewList.Count > 0)
                {
                    GpuView gv = (GpuView)ViewList[0];
                    // The event and vertex are passed along with the text so the view can tie the
                    // warning to them.
                    gv.SetPixieWarning( string.Format(Loc.Get(PixieItems.Warnings[warning].Name), parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6], parameters[7], parameters[8], parameters[9]), event_, vertex);
                }
            }
        }

        /// <summary>
        /// Overview reply with the same header and more-available flag as warnings. Each item is an
        /// index into PixieItems.OverviewItems followed by that item's parameter floats, and is
        /// formatted and passed to the first view. A zero flag clears _MoreOverview.
        /// </summary>
        private void GetOverviewDataFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint callStatus = (((uint)((byte)buffer[4])) << 24) +
            (((uint)((byte)buffer[5])) << 16) +
            (((uint)((byte)buffer[6])) << 8) +
            (((uint)((byte)buffer[7])));

            uint outputSize = (((uint)((byte)buffer[8])) << 24) +
            (((uint)((byte)buffer[9])) << 16) +
            (((uint)((byte)buffer[10])) << 8) +
            (((uint)((byte)buffer[11])));

            if (callStatus != 0 || outputSize == 0)
            {
                return;
            }

            int request = buffer[12] << 24 | buffer[13] << 16 | buffer[14] << 8 | buffer[15];
            int count = buffer[16] << 24 | buffer[17] << 16 | buffer[18] << 8 | buffer[19];
            int hasMore = buffer[20] << 24 | buffer[21] << 16 | buffer[22] << 8 | buffer[23];

            // Clearing this lets the idle prefetch in GetGPURequest move on to warnings or
            // columns.
            _MoreOverview = hasMore != 0 ? true : false;

            // If it says we don't have anything more to read, 
            // there's an insufficient amount of data passed
            if (!_MoreOverview) return;

            float[] parameters = new float[10];
            byte[] convert = new byte[4];
            for (int position = 24; position < byteCount && count > 0; --count)
            {
                int overviewItem = buffer[position] << 24 | buffer[position + 1] << 16 | buffer[position + 2] << 8 | buffer[position + 3];
                position += 4;
                
                // Items carry no event or vertex, only the index and its parameters.
                int paramCount = PixieItems.OverviewItems[overviewItem].ParameterCount;
                for (int i = 0; i < 10; ++i)
                    parameters[i] = 0;

                for (int i = 0; i < paramCount; ++i)
                {
                    convert[3] = buffer[position++];
                    convert[2] = buffer[position++];
                    convert[1] = buffer[position++];
                    convert[0] = buffer[position++];
                    parameters[i] = BitConverter.ToSingle(convert, 0);
                }

                if (ViewList.Count > 0)
                {
                    GpuView gv = (GpuView)ViewList[0];
                    gv.SetPixieOverview(String.Format(Loc.Get(PixieItems.OverviewItems[overviewItem].Name), parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6], parameters[7], parameters[8], parameters[9]));
                }
            }
        }

        /// <summary>
        /// Asks GetGPURequest to send a single connect message, with zero parameters, on its next
        /// call.
        /// </summary>
        public void LoopPixie()
        {
            _DoPixieLoop = true;
        }
    }
}
