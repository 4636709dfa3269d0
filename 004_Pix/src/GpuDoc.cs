/*
 * Loads a GPU capture as 32-bit words, passes its command-buffer payload to PixCppInterface, and
 * builds a TreeGrid of events and statistic columns from that interface's callbacks. After that,
 * GetGPUData and uncalculated columns queue GpuKey requests. GetGPURequest encodes the next
 * request as a word packet tagged with a slot in an eight-entry request record. SetGpuData decodes
 * the big-endian reply, finds the key by that slot, and fills either grid cells or a 32-slot ring
 * cache. SaveDocument copies the raw words back, or rebuilds the file when dirty. ProcessDocument
 * must run first, since it creates the grid.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
namespace Pix
{
	public class GpuDoc : PixDoc
	{
		/// <summary>
		/// Size of the ring cache of decoded replies. Both cache arrays are allocated with this
		/// length, and ClearGPUDataCache walks it.
		/// </summary>
		private const int _CachedGPUItemCount = 32;
		/// <summary>
		/// Next value for the Item column (6). SetEventName, SetHierarchy and the summary row all
		/// take from this counter, so it counts every grid row created while processing.
		/// SaveDocument writes this many values per statistics column.
		/// </summary>
		private int _RowCount;
		/// <summary>
		/// Number of events reported through SetEventName. The next event gets this value as its
		/// id, and SetHierarchy uses this minus one as the event a group row belongs to.
		/// </summary>
		private int _EventCount;
        /// <summary>
        /// Grid owned by the GpuView created in ProcessDocument. It stays null until then, so
        /// FindItem, GotoItem, SaveDocument and the statistics members depend on ProcessDocument
        /// having succeeded.
        /// </summary>
        private TreeGrid _TreeGridPanel = null;
		/// <summary>
		/// Pending GpuKey requests, served last in first out. GetGPUData pushes under a lock on
		/// this object and GetGPURequest pops under the same lock.
		/// </summary>
		private System.Collections.Stack _GPURequests;
		/// <summary>
		/// Eight keys indexed by the slot number sent with each request. The reply echoes that slot
		/// in bytes 12 to 15, so the decoder can tell which key it answers. A slot is overwritten
		/// by the eighth recorded request after it.
		/// </summary>
		private GpuKey[] _RequestRecord;
		/// <summary>
		/// Slot the next recorded request uses; IncrementRequestRecord wraps it from 7 back to 0.
		/// </summary>
		private int _RRIndex;
		/// <summary>
		/// Keys of cached replies, parallel to _CachedGPUItems. A null entry marks an empty slot,
		/// and GetGPUData skips it.
		/// </summary>
		private GpuKey[] _CachedGPUKeys;
		private System.Object[] _CachedGPUItems;
		/// <summary>
		/// Slot the next decoded reply overwrites. It wraps to 0 after the last slot, so the oldest
		/// entry is replaced first.
		/// </summary>
		private int _CachedGPUNextItem;
		/// <summary>
		/// Set by LoopPixie. The next GetGPURequest sends a LOOP packet and clears the flag before
		/// any queued request is served.
		/// </summary>
		private bool _DoPixieLoop;
		/// <summary>
		/// Cleared when a warning reply reports that no warnings remain. While it is true and
		/// nothing else is pending, GetGPURequest asks for warnings.
		/// </summary>
		private bool _MoreWarnings;
		/// <summary>
		/// Plays the same role as _MoreWarnings for overview items, which GetGPURequest asks for
		/// before warnings.
		/// </summary>
		private bool _MoreOverview;
		/// <summary>
		/// Stack of open group rows while GetEventNames runs. New event and group rows become
		/// children of the top row, or go to the grid's top level when the stack is empty.
		/// </summary>
		private System.Collections.Stack _Hierarchy;
		/// <summary>
		/// Event rows in event-id order, so GetEventRow and SetStat can index them directly by
		/// event id.
		/// </summary>
		private System.Collections.ArrayList _Events;
	    private bool _FatalForAnalysis;
		private bool _HasViewedWarnings;
		/// <summary>
		/// Maps a boxed int event id to its row. SetEventName fills it alongside _Events.
		/// </summary>
		private System.Collections.Hashtable _GpuIDToEvent;

		/// <summary>
		/// True once render data has come from the file or from a RENDER_DATA_X reply. SaveDocument
		/// then asks PixCppInterface for that data and writes it out.
		/// </summary>
		private bool _HasBlob;
		/// <summary>
		/// Writer lent by SaveDocument for the duration of GetRenderData. WriteRenderData is passed
		/// as a callback and has no writer parameter, so it writes through this field.
		/// </summary>
		private System.IO.BinaryWriter _bw;
		/// <summary>
		/// Word count of the GpuRenderData payload found by GetCommandBufferData; zero means the
		/// file had none.
		/// </summary>
		private int _RenderDataCount;
		/// <summary>
		/// Absolute word offset of that render data payload within the raw data.
		/// </summary>
		private int _RenderDataOffset;

        /// <summary>
        /// UPDB text keyed by the path it came from. UpdbData opcodes fill it on load and
        /// GetUpdbFile fills it on demand; a dirty save writes every entry back as an UpdbData
        /// opcode.
        /// </summary>
        public Dictionary<string, string> UpdbDictionary = new Dictionary<string, string>();

		public bool FatalForAnalysis
		{
			get { return _FatalForAnalysis; }
			set { _FatalForAnalysis = value; }
		}
		public bool HasViewedWarnings
		{
			get { return _HasViewedWarnings; }
			set { _HasViewedWarnings = value; }
		}
		public bool HasBlob
		{
			get { return _HasBlob; }
		}
		/// <summary>
		/// Exposes the event-id table itself, so callers see later additions made by SetEventName.
		/// </summary>
		public System.Collections.Hashtable GpuIDToEvent
		{
			get { return _GpuIDToEvent; }
		}
		/// <summary>
		/// Leaves the grid null and the request stack and cache empty. Nothing is loaded until
		/// OpenDocument runs.
		/// </summary>
		public GpuDoc( MainWindow mainWin ) : base( mainWin )
		{
			_RenderDataCount = 0;

			_HasBlob = false;

			_FatalForAnalysis = false;
			_HasViewedWarnings = false;

			// Initialize counts
			_RowCount = 0;
			_EventCount = 0;
			_Hierarchy = new System.Collections.Stack();
			_Events = new System.Collections.ArrayList();
			_GpuIDToEvent = new System.Collections.Hashtable();

			// Initialize pixie related items
			_DoPixieLoop = false;
			_MoreWarnings = true;
			_MoreOverview = true;
			_RequestRecord = new GpuKey[8];
			_RRIndex = 0;
			_GPURequests = new System.Collections.Stack();
			_CachedGPUKeys = new GpuKey[_CachedGPUItemCount];
			_CachedGPUItems = new System.Object[_CachedGPUItemCount];
            StringFormat centered = new StringFormat();
            centered.Alignment = StringAlignment.Center;
            centered.LineAlignment = StringAlignment.Center;
            ClearGPUDataCache();
        }
        /// <summary>
        /// The grid must already exist. The row is scrolled into view before it becomes the
        /// selection.
        /// </summary>
        public void GotoItem( TreeGridRow target )
        {
            _TreeGridPanel.MakeVisible( target );
            _TreeGridPanel.SelectedItem = target;
        }

        /// <summary>
        /// Finds the row whose Item column (6) equals the given number, searching each top-level
        /// row depth first in order. Returns null when no row matches. Column 6 stores floats, so
        /// the int is converted once here for the comparisons.
        /// </summary>
        public TreeGridRow FindItem( int Item )
        {
            float ItemAsFloat = (float) Item;
            TreeGridRow result = null;
            foreach ( TreeGridRow row in _TreeGridPanel.Rows )
            {
                result = FindItemHelper( row, ItemAsFloat );
                if ( result != null ) return result;
            }
            return null;
        }

        private TreeGridRow FindItemHelper( TreeGridRow row, float item )
        {
            TreeGridRow result = null;
            // The cast relies on every row holding a float in column 6, which SetEventName,
            // SetHierarchy and the summary row all set.
            if ( (float) row.GetValue( 6 ) == item ) return row;
            // Children are searched only after the row itself, so a parent is found before any of
            // its descendants.
            if ( row.Items != null )
            {
                foreach ( TreeGridRow child in row.Items )
                {
                    result = FindItemHelper( child, item );
                    if ( result != null ) return result;
                }
            }
            return null;
        }

		/// <summary>
		/// Event ids index _Events directly because SetEventName appends rows in id order starting
		/// at 0. An id at or past the end returns null.
		/// </summary>
		public TreeGridRow GetEventRow( int Event )
		{
			if ( Event >= _Events.Count )
				return null;
			return (TreeGridRow) _Events[Event];
		}
		/// <summary>
		/// Empties every cache slot and restarts filling at slot 0. It runs at construction and
		/// whenever the connection opens or closes, so replies cached for an earlier connection are
		/// not served again.
		/// </summary>
		private void ClearGPUDataCache()
		{
            for ( int i = 0; i < _CachedGPUItemCount; ++i )
            {
                _CachedGPUKeys[i] = null;
                _CachedGPUItems[i] = null;
            }
			_CachedGPUNextItem = 0;
		}
        /// <summary>
        /// Delegates to the grid of the first GpuView in ViewList and stops there. If ViewList has
        /// no GpuView, nothing is written.
        /// </summary>
        public override void ExportToCSV( StreamWriter outStream, bool leavesOnly )
        {
            foreach ( View view in ViewList )
            {
                if ( view.GetType() == typeof( GpuView ) )
                {
                    ( (GpuView) view ).TreeGridPanel.ExportToCSV( outStream, leavesOnly );
                    return;
                }
            }
        }

		/// <summary>
		/// Callback for PixCppInterface.GetRenderData during SaveDocument; it writes a
		/// GpuRenderData opcode through _bw. The size word counts the two header words plus one per
		/// data word, so 6 data words give 8. Only the two header words pass through EndianSwap.
		/// </summary>
		public void WriteRenderData( int size, int[] RenderData )
		{
				_bw.Write( OpcodeInfo.EndianSwap( (uint) PixFileOpcode.GpuRenderData | OpcodeInfo.OpcodeType ) );
				_bw.Write( OpcodeInfo.EndianSwap( (uint) ( RenderData.Length + 2 ) ) );
			for ( int i = RenderData.Length, j = 0; j < i; j++ )
				_bw.Write( (uint) RenderData[j] );
		}
		/// <summary>
		/// Stores a string as a length word followed by its UTF-16 units packed two per 32-bit
		/// word, first unit in the low half. For "abc" it writes 3, then 'a' | 'b' &lt;&lt; 16,
		/// then 'c' alone. ReadString reverses this, and SaveDocument sizes each string as 1 +
		/// (length + 1) / 2 words to match.
		/// </summary>
		public void WriteString( System.IO.BinaryWriter br, string st )
		{
			int count = st.Length;
			br.Write( count );
			int i = 0;
			for ( ; i < ( count - 1 ); i += 2 )
			{
				uint val = (uint)( st[i] | ( (uint) ( st[i + 1] ) << 16 ) );
				br.Write( val );
			}
			// True only for odd lengths. An empty string writes just the length word, since i
			// stays 0 while count - 1 is -1.
			if ( i == count - 1 )
			{
				uint val = (char) st[i];
				br.Write( val );
			}
		}
		/// <summary>
		/// Returns the text for a path, reading it once and caching it in UpdbDictionary; later
		/// calls for the same path return the cached text. Errors from OpenUpdbStream propagate,
		/// and nothing is cached for a path that fails.
		/// </summary>
		public string GetUpdbFile( string path )
		{
			string updbText = null;
			if ( UpdbDictionary.TryGetValue( path, out updbText ) ) {
				return updbText;
			}
			System.IO.Stream stream = OpenUpdbStream( path );
			// The whole stream is decoded as UTF-8 before being stored.
			System.IO.StreamReader reader = new System.IO.StreamReader( stream, Encoding.UTF8 );
			UpdbDictionary.Add( path, reader.ReadToEnd() );
			return UpdbDictionary[path];
		}
		/// <summary>
		/// Finds a readable stream for a path in three steps. Paths starting with "xe:" are opened
		/// through Parent.XDKConnection, and other paths are opened directly if the file exists.
		/// Failing that, the file is searched for in each directory of Parent.UPDBSearchPaths. Any
		/// exception from the connection is discarded so the search still runs.
		/// ApplicationException is thrown when nothing is found.
		/// </summary>
		System.IO.Stream OpenUpdbStream(string path)
		{
			if ( path.StartsWith( "xe:" ) )
			{
                try
                {
                    return Parent.XDKConnection.OpenRead( path );
                }
                catch ( System.Exception )
                {
                }
			}
			else if ( System.IO.File.Exists( path ) )
			{
				return System.IO.File.OpenRead( path );
			}
			// Backslashes become slashes first so that GetFileName splits on them and keeps only
			// the last segment.
			string fileName = System.IO.Path.GetFileName( path.Replace( '\\', '/' ) );
			// The pattern matches a trailing piece made of two hex digits, a backslash, the same
			// two digits again, six more hex digits, a dash, eight hex digits and .upd or .updb.
			// On a match the whole piece, folder included, becomes the name to search for. A path
			// ending in ab\ab123456-89abcdef.updb is therefore looked for as that two-level name
			// under each directory.
			System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex( @"([0-9a-fA-F]{2})\\\1[0-9a-fA-F]{6}-[0-9a-fA-F]{8}\.updb?$" );
			System.Text.RegularExpressions.Match match = rgx.Match( path );
			if ( match.Success )
			{
				fileName = match.Groups[0].Captures[0].Value;
			}
			// Directories are tried in list order and the first existing file wins. An empty entry
			// combines to a name relative to the current directory.
			string[] dirs = Parent.UPDBSearchPaths.Split( ';' );
			foreach ( string dir in dirs )
			{
				// Backslashes in the name become the platform separator, so the folder part of a
				// matched name resolves as a subdirectory.
				string file = System.IO.Path.Combine( dir, fileName.Replace( '\\', System.IO.Path.DirectorySeparatorChar ) );
				if ( System.IO.File.Exists( file ) )
				{
					return System.IO.File.OpenRead( file );
				}
			}
			throw new ApplicationException( "Can't open stream for " + path );
		}
		/// <summary>
		/// Decodes a string written by WriteString from the word array at offset: a length word,
		/// then two UTF-16 units per word, low half first. The offset is a local copy, so callers
		/// advance past the string themselves by 1 + (length + 1) / 2 words, as
		/// GetCommandBufferData does.
		/// </summary>
		[System.CLSCompliant( false ) ]
		public string ReadString( uint[] uints, int offset )
		{
			uint count = uints[offset++];
			System.Text.StringBuilder str = new System.Text.StringBuilder( (int) count );
			uint i = 0;
			for ( ; i + 1 < count; i += 2 )
			{
				uint val = uints[offset++];
				char first = (char) ( val & 0xffff );
				char second = (char) ( val >> 16 );
				str.Append( first );
				str.Append( second );
			}
			// Reads one more word only for odd lengths. For length 0 the unsigned count - 1 wraps
			// to its maximum value, so the test fails and nothing more is read.
			if ( i == count - 1 )
			{
				uint val = uints[offset++];
				char first = (char) ( val & 0xffff );
				str.Append( first );
			}
			return str.ToString();
		}
		/// <summary>
		/// Writes the document to fileName, creating or truncating the file. When IsDirty is false
		/// the raw words are written back unchanged; otherwise the file is rebuilt from the opcodes
		/// and current state. Any exception shows an error box. It is rethrown only when its exact
		/// type is Exception or SystemException, so a derived type such as IOException stops here.
		/// </summary>
		public override void SaveDocument(string fileName)
		{
			try
			{
				System.IO.Stream stream = System.IO.File.Open( fileName, System.IO.FileMode.Create );
				System.IO.BinaryWriter bw = new System.IO.BinaryWriter( stream );

			if ( IsDirty )
			{
				// copy over the unknown opcodes
				OpcodeInfo oi = new OpcodeInfo();
				// Walks the opcodes from offset 0 up to the Last opcode and copies each one except
				// the four deferred kinds. Those are regenerated below, so each appears only in
				// its fresh form.
				oi.GetOpcodeInfo( 0, this );
				while ( true )
				{
					if ( oi.Opcode == PixFileOpcode.Last )
					{
						break;
					}
					if ( !IsGpuDeferredOpcode( oi.Opcode ) )
						oi.Write( bw, this );
					oi.Next( this );
				}
				// Write out the render data
				if ( _HasBlob )
				{
					// Render data is fetched back from PixCppInterface, which calls
					// WriteRenderData with the blob. _bw must be set before that call because the
					// callback writes through it.
					_bw = bw;
					PixCppInterface.GetRenderData( WriteRenderData );
				}
				// Write out any new data to the file
				foreach ( TreeGridColumn tgc in _TreeGridPanel.Columns )
				{
					// Each column except identifier 0, the text Name column that GetStat's float
					// cast could not read, becomes a GpuStatsColumn opcode. The opcode holds the
					// header, the identifier, the row count, then one float per grid row from
					// GetStat. The size word counts all of these, so 10 rows give 14 words.
					if ( tgc.Identifier == 0 )
						continue;
					bw.Write( OpcodeInfo.EndianSwap( (uint) PixFileOpcode.GpuStatsColumn | OpcodeInfo.OpcodeType ) );
					bw.Write( OpcodeInfo.EndianSwap( (uint) ( _RowCount + 4 ) ) );
					bw.Write( ( uint ) tgc.Identifier );
					bw.Write( _RowCount );
					for ( int j = 0; j < _RowCount; j++ )
					{
						bw.Write( GetStat( tgc.Identifier, j ) );
					}
				}
				{
					// Asks PixCppInterface for every UPDB path it knows and loads each into
					// UpdbDictionary through GetUpdbFile. A file that cannot be opened is left out
					// rather than failing the save.
					PixCppInterface.EventNameCallback s = ( string updbPathName ) =>
					{
						try {
							GetUpdbFile( updbPathName );
						}
						catch {
						}
					};
					PixCppInterface.GetUpdbPaths( s );
				}
				// Each dictionary entry becomes an UpdbData opcode. Its size counts the two header
				// words plus each string's length word and packed units. A 5-character path and
				// 4-character text give 3 + 3 + 1 + 2 = 9 words, matching what WriteString then
				// writes.
				foreach ( string updbPath in UpdbDictionary.Keys )
				{
					int updbPathLen = ( updbPath.Length + 1 ) / 2;
					int updbContentsLen = ( UpdbDictionary[updbPath].Length + 1 ) / 2;
					int opcodeSize = 3 + updbPathLen + 1 + updbContentsLen;
					bw.Write( OpcodeInfo.EndianSwap( (uint) PixFileOpcode.UpdbData | OpcodeInfo.OpcodeType ) );
					bw.Write( OpcodeInfo.EndianSwap( (uint) opcodeSize ) );
					WriteString( bw, updbPath );
					WriteString( bw, UpdbDictionary[updbPath] );
				}

				// Terminates the rebuilt file; the opcode walks in this class stop at this opcode.
				bw.Write( OpcodeInfo.EndianSwap( (uint) PixFileOpcode.Last ) );
			}
			else
			{
				// Not dirty, write out using _RawData
				for ( int i = 0; i < this.RawDataSize; ++i )
					bw.Write( GetRawData()[i] );
			}
			// Reached only when no write threw. On an exception the dirty flag stays set.
			stream.Close();
			IsDirty = false;
			}
			catch ( System.Exception e )
			{
				PixMessageBox.Error( Loc.Get("UnableSave") + fileName, e.ToString() );
				if ( e.GetType() == typeof( System.Exception ) || e.GetType() == typeof( System.SystemException ) )
				{
					throw e;
				}
			}
		}
	    /// <summary>
	    /// Builds the buffer handed to PixCppInterface.SetCaptureData: every GpuData payload laid
	    /// end to end, followed by five zero words. A first pass sizes the buffer. A second pass
	    /// copies the payloads, records where the render data payload lies, and loads UpdbData
	    /// strings into UpdbDictionary. Returns null after an error box when the file has no
	    /// GpuData payload.
	    /// </summary>
	    [System.CLSCompliant( false )]
		public uint[] GetCommandBufferData()
        {
			// Figure out the size of the buffer
			int size = 0;
			OpcodeInfo oi = new OpcodeInfo();
			oi.GetOpcodeInfo( 0, this );
			while ( true )
			{
				if ( oi.Opcode == PixFileOpcode.GpuData )
				{
					// The difference between the next-opcode offset and the payload offset is the
					// payload's length in words; the copy loop below relies on the same length.
					size += oi.NextOpcodeOffset - oi.PayloadOffset;
				}
				else if ( oi.Opcode == PixFileOpcode.Last )
				{
					break;
				}

				// A zero next offset cannot advance the walk, so it is treated as a corrupt file.
				if ( oi.NextOpcodeOffset == 0 )
					throw new Exception( "Bad opcode!" );

				oi.Next( this );
			}
			// If size == 0, then there's nothing to do
			if ( size == 0 )
			{
				PixMessageBox.Error( Loc.Get("NoGpuData"), "" );
				return null;
			}
			// Add an extra 5 for last opcode and alignment padding
			size += 5;
			// Allocate a buffer
			uint[] commandBuffer = new uint[size];
			// Fill the buffer
			int offset = 0;
			// The second pass restarts from offset 0 and walks the same opcodes the first pass
			// reached.
			oi.GetOpcodeInfo( 0, this );
			while ( true )
			{
				if ( oi.Opcode == PixFileOpcode.GpuData )
				{
					int startOpcodeCopy = oi.NextOpcodeOffset - oi.PayloadOffset;
					// The payload start is absolute: the opcode's position plus its payload
					// offset.
					int payloadOffset = oi.ThisOpcodeOffset + oi.PayloadOffset;
					while ( startOpcodeCopy-- > 0 )
						commandBuffer[offset++] = ( GetRawData ())[payloadOffset++];
				}
				else if ( oi.Opcode == PixFileOpcode.GpuRenderData )
				{
					// Only the last GpuRenderData opcode is remembered, since each one overwrites
					// these fields. ProcessDocument passes this range to
					// PixCppInterface.SetRenderData.
					_RenderDataCount = oi.NextOpcodeOffset - oi.PayloadOffset;
					_RenderDataOffset = oi.ThisOpcodeOffset + oi.PayloadOffset;
				}
				else if ( oi.Opcode == PixFileOpcode.UpdbData )
				{
					// Two WriteString-format strings follow, path then contents. Each is skipped
					// with one length word plus (length + 1) / 2 packed words, so a 5-character
					// path advances 4 words. Dictionary.Add throws if the same path appears twice.
					int payloadOffset = oi.ThisOpcodeOffset + oi.PayloadOffset;
					string updbPath = ReadString( GetRawData(), payloadOffset );
					payloadOffset += 1 + (int)( ( GetRawData()[payloadOffset] + 1 ) / 2 );
					string updbContents = ReadString( GetRawData(), payloadOffset );
					payloadOffset += 1 + (int) ( ( GetRawData()[payloadOffset] + 1 ) / 2 );
					UpdbDictionary.Add( updbPath, updbContents );
				}
				else if ( oi.Opcode == PixFileOpcode.Last )
				{
					break;
				}
				oi.Next( this );
			}
			// Add the last opcode
			for ( int i = 0; i < 5; ++i )
				commandBuffer[offset++] = 0;
			return commandBuffer;
		}
        /// <summary>
        /// Custom calculation for column 173: column 166 as a percentage of column 15. The result
        /// is NaN when column 15 is zero or negative, so empty rows do not divide by zero. With
        /// 1000 in column 15 and 250 in column 166 the result is 25.
        /// </summary>
        private void CalcCulled( TreeGridRow row )
        {
            float vertices = (float) row.GetValue( 15 );
            float percent;
            if ( vertices <= 0.0f )
            {
                percent = float.NaN;
            }
            else
            {
                percent = 100.0f * (float) row.GetValue( 166 ) / vertices;
            }
            row.SetValue( 173, percent );
        }
        /// <summary>
        /// Column 174 is the share of column 15 counted in neither column 40 nor column 166. With
        /// 1000, 600 and 250 it is 100 * 150 / 1000 = 15. When all three percentages are defined,
        /// culled, clipped and visible sum to 100.
        /// </summary>
        private void CalcClipped( TreeGridRow row )
        {
            float vertices = (float) row.GetValue( 15 );
            float percent;
            if ( vertices <= 0.0f )
            {
                percent = float.NaN;
            }
            else
            {
                percent = 100.0f * ( vertices - (float) row.GetValue( 40 ) - (float) row.GetValue( 166 ) ) / vertices;
            }
            row.SetValue( 174, percent );
        }
        /// <summary>
        /// Column 175 is column 40 as a percentage of column 15, so 600 of 1000 gives 60. It
        /// follows the same NaN rule as the two methods above.
        /// </summary>
        private void CalcVisible( TreeGridRow row )
        {
            float vertices = (float) row.GetValue( 15 );
            float percent;
            if ( vertices <= 0.0f )
            {
                percent = float.NaN;
            }
            else
            {
                percent = 100.0f * (float) row.GetValue( 40 ) / vertices;
            }
            row.SetValue( 175, percent );
        }
        /// <summary>
        /// Column 182 is 32 times column 170. There is no guard because nothing is divided, and 10
        /// in column 170 gives 320. The other Traffic methods follow this pattern with their own
        /// source column.
        /// </summary>
        private void CalcSystemTraffic( TreeGridRow row )
        {
            row.SetValue( 182, 32.0f * (float) row.GetValue( 170 ) );
        }
        /// <summary>
        /// Column 176 is 16 times column 170 divided by column 164, and NaN when column 164 is not
        /// positive. With 1000 and 500 it gives 32. The other Bandwidth methods share column 164 as
        /// the divisor.
        /// </summary>
        private void CalcSystemBandwidth( TreeGridRow row )
        {
            float columnIndex = (float) row.GetValue( 164 );
            float bandwidth;
            if ( columnIndex <= 0 )
            {
                bandwidth = float.NaN;
            }
            else
            {
                bandwidth = 16.0f * (float) row.GetValue( 170 ) / columnIndex;
            }
            row.SetValue( 176, bandwidth );
        }
        /// <summary>
        /// Column 183 comes from column 167, scaled like the system traffic value.
        /// </summary>
        private void CalcIndicesTraffic( TreeGridRow row )
        {
            row.SetValue( 183, 32.0f * (float) row.GetValue( 167 ) );
        }
        /// <summary>
        /// Column 177 is column 167 over column 164, scaled like CalcSystemBandwidth.
        /// </summary>
        private void CalcIndicesBandwidth( TreeGridRow row )
        {
            float columnIndex = (float) row.GetValue( 164 );
            float bandwidth;
            if ( columnIndex <= 0 )
            {
                bandwidth = float.NaN;
            }
            else
            {
                bandwidth = 16.0f * (float) row.GetValue( 167 ) / columnIndex;
            }
            row.SetValue( 177, bandwidth );
        }
        /// <summary>
        /// Column 184 comes from column 171, scaled like the system traffic value.
        /// </summary>
        private void CalcVertexTraffic( TreeGridRow row )
        {
            row.SetValue( 184, 32.0f * (float) row.GetValue( 171 ) );
        }
        /// <summary>
        /// Column 178 is column 171 over column 164, scaled like CalcSystemBandwidth.
        /// </summary>
        private void CalcVertexBandwidth( TreeGridRow row )
        {
            float columnIndex = (float) row.GetValue( 164 );
            float bandwidth;
            if ( columnIndex <= 0 )
            {
                bandwidth = float.NaN;
            }
            else
            {
                bandwidth = 16.0f * (float) row.GetValue( 171 ) / columnIndex;
            }
            row.SetValue( 178, bandwidth );
        }
        /// <summary>
        /// Column 185 comes from column 172, scaled like the system traffic value.
        /// </summary>
        private void CalcTextureTraffic( TreeGridRow row )
        {
            row.SetValue( 185, 32.0f * (float) row.GetValue( 172 ) );
        }
        /// <summary>
        /// Column 179 is column 172 over column 164, scaled like CalcSystemBandwidth.
        /// </summary>
        private void CalcTextureBandwidth( TreeGridRow row )
        {
            float columnIndex = (float) row.GetValue( 164 );
            float bandwidth;
            if ( columnIndex <= 0 )
            {
                bandwidth = float.NaN;
            }
            else
            {
                bandwidth = 16.0f * (float) row.GetValue( 172 ) / columnIndex;
            }
            row.SetValue( 179, bandwidth );
        }
        /// <summary>
        /// Column 186 doubles the usual factor: 32 * column 168 * 2, so 10 gives 640.
        /// </summary>
        private void CalcResolveTraffic( TreeGridRow row )
        {
            row.SetValue( 186, 32.0f * (float) row.GetValue( 168 ) * 2.0f );
        }
        /// <summary>
        /// Column 180 is also doubled: 1000 in column 168 over 500 in column 164 gives 64.
        /// </summary>
        private void CalcResolveBandwidth( TreeGridRow row )
        {
            float columnIndex = (float) row.GetValue( 164 );
            float bandwidth;
            if ( columnIndex <= 0 )
            {
                bandwidth = float.NaN;
            }
            else
            {
                bandwidth = 16.0f * (float) row.GetValue( 168 ) * 2.0f / columnIndex;
            }
            row.SetValue( 180, bandwidth );
        }
        /// <summary>
        /// Column 187 comes from column 169 and is doubled like the resolve traffic.
        /// </summary>
        private void CalcMemExportTraffic( TreeGridRow row )
        {
            row.SetValue( 187, 32.0f * (float) row.GetValue( 169 ) * 2.0f );
        }
        /// <summary>
        /// Column 181 is the same doubled ratio as CalcResolveBandwidth, using column 169.
        /// Multiplying after the division gives the same value.
        /// </summary>
        private void CalcMemExportBandwidth( TreeGridRow row )
        {
            float columnIndex = (float) row.GetValue( 164 );
            float bandwidth;
            if ( columnIndex <= 0 )
            {
                bandwidth = float.NaN;
            }
            else
            {
                bandwidth = 16.0f * (float) row.GetValue( 169 ) / columnIndex * 2.0f;
            }
            row.SetValue( 181, bandwidth );
        }
	    /// <summary>
	    /// Copies GpuData payloads starting at the opcode at word offset start, stopping once at
	    /// least 262144 words are gathered so that a large capture can be sent in pieces. On
	    /// return, end holds the offset of the first opcode left out, to be passed as start next
	    /// time. It is -1 when Last was reached, and then five zero words are appended as in
	    /// GetCommandBufferData. Returns null for an empty segment.
	    /// </summary>
	    [System.CLSCompliant( false )]
		public uint[] GetCommandBufferDataSegment( int start, ref int end )
        {
			// Figure out the size of the buffer
			int size = 0;
			OpcodeInfo oi = new OpcodeInfo();
			oi.GetOpcodeInfo( start, this );
			while ( true )
			{
				// The limit is checked before each opcode is added, so a segment can exceed it by
				// up to one payload. With payloads of 200000 and 100000 words the segment holds
				// 300000, and end points at the third opcode.
				if ( size >= 262144 )
				{
					end = oi.ThisOpcodeOffset;
					break;
				}
				if ( oi.Opcode == PixFileOpcode.GpuData )
					size += oi.NextOpcodeOffset - oi.PayloadOffset;
				else if ( oi.Opcode == PixFileOpcode.Last )
				{
					end = -1;
					break;
				}
				oi.Next( this );
			}
			// Add an extra 5 for last opcode and alignment padding
			if ( end == -1 )
				size += 5;
			// If size == 0, then there's nothing to do
			if ( size == 0 )
			{
				return null;
			}
			// Allocate a buffer
			uint[] commandBuffer = new uint[size];

			// Fill the buffer
			int offset = 0;
			// The copy pass stops at the recorded end offset, or at Last for the final segment, so
			// it copies exactly the opcodes counted above.
			oi.GetOpcodeInfo( start, this );
			while ( true )
			{
				if ( oi.ThisOpcodeOffset == end )
				{
					break;
				}
				if ( oi.Opcode == PixFileOpcode.GpuData )
				{
					int startOpcodeCopy = oi.NextOpcodeOffset - oi.PayloadOffset;
					int payloadOffset = oi.ThisOpcodeOffset + oi.PayloadOffset;
					while ( startOpcodeCopy-- > 0 )
						commandBuffer[offset++] = ( GetRawData ())[payloadOffset++];
				}
				else if ( oi.Opcode == PixFileOpcode.Last )
					break;
				oi.Next( this );
			}
			if ( end == -1 )
			{
				for ( int i = 0; i < 5; ++i )
					commandBuffer[offset++] = 0;
			}

			return commandBuffer;
        }
		/// <summary>
		/// Reads the whole file as little-endian 32-bit words into the raw data, then builds the
		/// view with ProcessDocument. Exceptions whose exact type is not Exception or
		/// SystemException end here without a message, leaving the document without a view.
		/// </summary>
		public override void OpenDocument(string fileName)
		{
			Profiler.Add( "Open GPU Document Begin" );
			try
			{
				// FileShare.Read lets other readers open the file while it is being loaded.
				System.IO.Stream stream = System.IO.File.Open( fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read );
				System.IO.BinaryReader br = new System.IO.BinaryReader( stream );
				// The shift divides the byte length by 4, so any trailing partial word is dropped.
				long numDwords = stream.Length >> 2;
				this.SetRawData( new uint[numDwords] );
				for ( int i = 0; i < numDwords; ++i )
					GetRawData()[i] = br.ReadUInt32();
				stream.Close();
				ProcessDocument( fileName );
			}
			catch ( System.Exception e )
			{
				if ( e.GetType() == typeof( System.Exception ) || e.GetType() == typeof( System.SystemException ) )
				{
					throw e;
				}
			}
			Profiler.Add( "Open GPU Document End" );
		}
	    /// <summary>
	    /// Loads words already in memory. With bPureData the words are raw command-buffer data, so
	    /// a two-word GpuData opcode header goes in front. Its size word counts the header too, so
	    /// 10 data words give a 12-word array with a size of 12. Otherwise the array must already
	    /// be an opcode stream.
	    /// </summary>
	    [System.CLSCompliant( false )]
		public void OpenDocument( uint[] data, bool bPureData )
		{
			try
			{
				int size = data.Length;
				if ( bPureData )
					size += 2;
				this.SetRawData( new uint[size] );
				if ( bPureData )
				{
					GetRawData()[0] = OpcodeInfo.CreateOpcode( PixFileOpcode.GpuData, true, false );
					GetRawData()[1] = OpcodeInfo.EndianSwap( ( uint )size );
					size = 2;
				}
				else
					size = 0;
				// size is reused here as the destination offset: 2 after a header, 0 otherwise.
				data.CopyTo( this.GetRawData(), size );

				// This label stands in for a file name and appears only in error messages.
				ProcessDocument( "BatchDoc file" );
			}
			catch ( System.Exception e )
			{
				if ( e.GetType() == typeof( System.Exception ) || e.GetType() == typeof( System.SystemException ) )
				{
					throw e;
				}
			}
		}
		/// <summary>
		/// Turns the raw words into a displayed document, and the order of steps matters.
		/// PixCppInterface must answer Ping, then receives the capture and any render data. The
		/// grid columns are created before GetEventNames calls back to add rows, because rows store
		/// values by column id. Event ids are then propagated through the tree, remaining statistic
		/// cells become NaN, immediate statistics are applied, and the view is shown.
		/// </summary>
		public void ProcessDocument( string fileName )
        {
            GpuView gv = null;
            try
            {
                // Check if PixCpp exists, if not, then pop-up a warning
                try
                {
                    // The call only probes the connection; its result is ignored.
                    uint i = PixCppInterface.Ping();
                }
                catch ( System.Exception exception )
                {
                    PixMessageBox.Error( Loc.Get("UnableConnectPixCpp"), "" );
                    if ( exception.GetType() == typeof( System.Exception ) || exception.GetType() == typeof( System.SystemException ) )
                    {
                        throw exception;
                    }
                    return;
                }
				PixCppInterface.SetCaptureData( null, 0, 0, null, 0 );
				uint[] commandBuffer = GetCommandBufferData();
				// GetCommandBufferData has already shown an error for a file without GpuData, so
				// processing just stops, leaving no view.
				if (commandBuffer == null)
					return;
				if (!PixCppInterface.SetCaptureData(commandBuffer, commandBuffer.Length, 0, null, 0))
				{
					PixMessageBox.Error( Loc.Get("PixCppFailed"), "" );
					return;
				}
				// Render data found in the file is passed as the absolute end and start word
				// offsets of its payload. _HasBlob is set so that saving writes the data back.
				if ( _RenderDataCount != 0)
				{
				    PixCppInterface.SetRenderData(GetRawData(), _RenderDataCount + _RenderDataOffset, _RenderDataOffset);
					_HasBlob = true;
				}
                try
                {
                    // Create a new GPU view
                    gv = new GpuView( this, Parent );
					// Every AddColumn below keys cells by identifier, not by position. Display
					// order is set separately, from ResetColumns or the order saved in the
					// registry.
					_TreeGridPanel = gv.TreeGridPanel;

					_TreeGridPanel.AddColumn(0, "Name", TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					_TreeGridPanel.AddColumn(1, "Vertices", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_vertices.htm", TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(2, "Vertex\nVectors", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_vertex_vectors.htm", TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(3, "Quads", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_quads.htm", TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(4, "Pixel\nVectors", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_pixel_vectors.htm", TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(5, "Command Buffer\nSize (bytes)", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_command_buffer_size.htm", TreeGridCalcType.Sum, 0, 0);
					// The order of the next four definitions is important
					_TreeGridPanel.AddColumn(6, "Item", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(7, "Ideal Fillrate\n(Pixels/cycle)", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_ideal_fillrate.htm", TreeGridCalcType.None, 0, 0);
					_TreeGridPanel.AddColumn(8, "Ideal Vertex Shader\nDuration (Cycles)", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_ideal_vertex_shader_duration.htm", TreeGridCalcType.None, 0, 0);
					_TreeGridPanel.AddColumn(9, "Ideal Pixel Shader\nDuration (Cycles)", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_ideal_pixel_shader_duration.htm", TreeGridCalcType.None, 0, 0);
					_TreeGridPanel.AddColumn(10, "Estimated Start\n", TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_estimated_start.htm", TreeGridCalcType.Min, 0, 0);
					_TreeGridPanel.AddColumn(11, "Estimated Duration\n", TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_estimated_duration.htm", TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(12, "Analysis Measured\nDuration ", TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_measured_time.htm", TreeGridCalcType.Sum, 0, 0);
					// Identifier 14 is added before 13. Other code refers to columns only by
					// identifier, so insertion order does not change which cell a value lands in.
					_TreeGridPanel.AddColumn(14, "GPU\nEvent", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					_TreeGridPanel.AddColumn(13, "Analysis Measured\nStart ", TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, "system_tools_perf_pix_events_measured_time.htm", TreeGridCalcType.Min, 0, 0);
					_TreeGridPanel.AddColumn(188, "Pipeline\nIdles", TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					// From identifier 15 on, the columns hold hardware counters. Identifiers 15,
					// 40, 164 and 166 to 172 feed the Custom calculations defined above.
					_TreeGridPanel.AddColumn(15, ColumnName.PAPC_PA_Input_Prim.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(16, ColumnName.PAPC_SU_Output_Prim.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(17, ColumnName.SC_BB_Discard.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(18, ColumnName.SQ_Vtx_Cnt.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(19, ColumnName.RG_Vertices.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(20, ColumnName.SX_SC_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(21, ColumnName.SQ_Interp_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(22, ColumnName.SQ_ALU_Cst_Written.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(23, ColumnName.SQ_Tex_Cst_Written.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(24, ColumnName.SQ_Inst_Written.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(25, ColumnName.SQ_Boolean_Written.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(26, ColumnName.SQ_Loops_Written.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(27, ColumnName.SQ_ALU_Vtx_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(28, ColumnName.SQ_ALU_Pix_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(29, ColumnName.SQ_Tex_Vtx_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(30, ColumnName.SQ_Tex_Pix_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(31, ColumnName.SQ_VC_Vtx_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(32, ColumnName.SQ_VC_Pix_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(33, ColumnName.SQ_CF_Vtx_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(34, ColumnName.SQ_CF_Pix_Inst_Issued.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(35, ColumnName.SQ_Pred_Skip.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(36, ColumnName.SQ_Pixel_Swap_In.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(37, ColumnName.SQ_Vertex_Swap_In.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(38, ColumnName.SX_Alpha_Fail.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(39, ColumnName.SQ_ALU_Nops.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(40, ColumnName.PAPC_CLSM_Totally_Visible_Prim.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(41, ColumnName.PAPC_CLSM_Cull_To_Null_Prim.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(42, ColumnName.PAPC_CLSM_Out_Prim_Cnt_1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(43, ColumnName.PAPC_CLSM_Out_Prim_Cnt_2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(44, ColumnName.PAPC_CLSM_Out_Prim_Cnt_3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(45, ColumnName.PAPC_CLSM_Out_Prim_Cnt_4.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(46, ColumnName.PAPC_CLSM_Out_Prim_Cnt_5_8.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(47, ColumnName.PAPC_CLSM_Out_Prim_Cnt_9_13.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(48, ColumnName.SC_Tile_Valid.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(49, ColumnName.SC_Tile_Per_Prim_H0.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(50, ColumnName.SC_Tile_Per_Prim_H1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(51, ColumnName.SC_Tile_Per_Prim_H2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(52, ColumnName.SC_Tile_Per_Prim_H3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(53, ColumnName.SC_Tile_Per_Prim_H4.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(54, ColumnName.SC_Tile_Per_Prim_H5.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(55, ColumnName.SC_Tile_Per_Prim_H6.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(56, ColumnName.SC_Tile_Per_Prim_H7.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(57, ColumnName.SC_Tile_Per_Prim_H8.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(58, ColumnName.SC_Tile_Per_Prim_H9.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(59, ColumnName.SC_Tile_Per_Prim_H10.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(60, ColumnName.SC_Tile_Per_Prim_H11.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(61, ColumnName.SC_Tile_Per_Prim_H12.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(62, ColumnName.SC_Tile_Per_Prim_H13.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(63, ColumnName.SC_Tile_Per_Prim_H14.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(64, ColumnName.SC_Tile_Per_Prim_H15.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(65, ColumnName.SC_Tile_Per_Prim_H16.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(66, ColumnName.SC_QM_Mask_H0.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(67, ColumnName.SC_QM_Mask_H1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(68, ColumnName.SC_QM_Mask_H2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(69, ColumnName.SC_QM_Mask_H3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(70, ColumnName.SC_QM_Mask_H4.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(71, ColumnName.SC_QM_Mask_H5.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(72, ColumnName.SC_QM_Mask_H6.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(73, ColumnName.SC_QM_Mask_H7.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(74, ColumnName.SC_QM_Mask_H8.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(75, ColumnName.SC_QM_Mask_H9.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(76, ColumnName.SC_QM_Mask_H10.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(77, ColumnName.SC_QM_Mask_H11.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(78, ColumnName.SC_QM_Mask_H12.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(79, ColumnName.SC_QM_Mask_H13.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(80, ColumnName.SC_QM_Mask_H14.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(81, ColumnName.SC_QM_Mask_H15.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(82, ColumnName.SC_QM_Mask_H16.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(83, ColumnName.SC_Hier_Mask_H0.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(84, ColumnName.SC_Hier_Mask_H1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(85, ColumnName.SC_Hier_Mask_H2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(86, ColumnName.SC_Hier_Mask_H3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(87, ColumnName.SC_Hier_Mask_H4.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(88, ColumnName.SC_Hier_Mask_H5.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(89, ColumnName.SC_Hier_Mask_H6.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(90, ColumnName.SC_Hier_Mask_H7.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(91, ColumnName.SC_Hier_Mask_H8.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(92, ColumnName.SC_Hier_Mask_H9.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(93, ColumnName.SC_Hier_Mask_H10.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(94, ColumnName.SC_Hier_Mask_H11.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(95, ColumnName.SC_Hier_Mask_H12.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(96, ColumnName.SC_Hier_Mask_H13.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(97, ColumnName.SC_Hier_Mask_H14.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(98, ColumnName.SC_Hier_Mask_H15.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(99, ColumnName.SC_Hier_Mask_H16.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(100, ColumnName.SC_QD_With_1_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(101, ColumnName.SC_QD_With_2_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(102, ColumnName.SC_QD_With_3_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(103, ColumnName.SC_QD_With_4_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(104, ColumnName.Quads_Kept.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(105, ColumnName.Quads_ZCull.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(106, ColumnName.Quads_SCull.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(107, ColumnName.Quads_SZCull.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(108, ColumnName.Point_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(109, ColumnName.Bilin_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(110, ColumnName.Aniso_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(111, ColumnName.Mip_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(112, ColumnName.Vol_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(113, ColumnName.Mip_Vol_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(114, ColumnName.Mip_Aniso_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(115, ColumnName.Vol_Aniso_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(116, ColumnName.Aniso_2_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(117, ColumnName.Aniso_4_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(118, ColumnName.Aniso_6_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(119, ColumnName.Aniso_8_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(120, ColumnName.Aniso_10_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(121, ColumnName.Aniso_12_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(122, ColumnName.Aniso_14_1_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(123, ColumnName.Mip_Vol_Aniso_Quads.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(124, ColumnName.Pix_0_Quad.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(125, ColumnName.Pix_1_Quad.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(126, ColumnName.Pix_2_Quad.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(127, ColumnName.Pix_3_Quad.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(128, ColumnName.Pix_4_Quad.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(129, ColumnName.TP_Mipmap_LOD0.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(130, ColumnName.TP_Mipmap_LOD1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(131, ColumnName.TP_Mipmap_LOD2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(132, ColumnName.TP_Mipmap_LOD3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(133, ColumnName.TP_Mipmap_LOD4.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(134, ColumnName.TP_Mipmap_LOD5.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(135, ColumnName.TP_Mipmap_LOD6.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(136, ColumnName.TP_Mipmap_LOD7.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(137, ColumnName.TP_Mipmap_LOD8.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(138, ColumnName.TP_Mipmap_LOD9.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(139, ColumnName.TP_Mipmap_LOD10.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(140, ColumnName.TP_Mipmap_LOD11.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(141, ColumnName.TP_Mipmap_LOD12.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(142, ColumnName.TP_Mipmap_LOD13.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(143, ColumnName.TP_Mipmap_LOD14.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(144, ColumnName.RBBM_BC_Cntx0_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(145, ColumnName.RBBM_BC_Cntx17_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(146, ColumnName.RBBM_SQ_Cntx0_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(147, ColumnName.RBBM_SQ_Cntx17_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(148, ColumnName.RBBM_VGT_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(149, ColumnName.RBBM_PA_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(150, ColumnName.RBBM_SC_Cntx0_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(151, ColumnName.RBBM_SC_Cntx17_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(152, ColumnName.RBBM_TPC_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(153, ColumnName.RBBM_TC_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(154, ColumnName.RBBM_SX_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(155, ColumnName.RBBM_CP_Coher_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(156, ColumnName.RBBM_CP_NRT_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(157, ColumnName.RBBM_CP_DMA_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(158, ColumnName.SQ_GPR_Stall_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(159, ColumnName.SQ_GPR_Stall_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(160, ColumnName.SQ_Vtx_RS_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(161, ColumnName.SQ_Pix_RS_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(162, ColumnName.SQ_In_Vtx_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(163, ColumnName.SQ_In_Pix_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(190, ColumnName.SQ_Sync_ALU_Stall_SIMD0_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(191, ColumnName.SQ_Sync_ALU_Stall_SIMD1_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(192, ColumnName.SQ_Sync_ALU_Stall_SIMD2_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(193, ColumnName.SQ_Sync_ALU_Stall_SIMD3_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(194, ColumnName.SQ_Sync_ALU_Stall_SIMD0_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(195, ColumnName.SQ_Sync_ALU_Stall_SIMD1_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(196, ColumnName.SQ_Sync_ALU_Stall_SIMD2_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(197, ColumnName.SQ_Sync_ALU_Stall_SIMD3_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(198, ColumnName.SQ_Sync_TEX_Stall_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(199, ColumnName.SQ_Sync_VC_Stall_Vtx.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(200, ColumnName.SQ_Sync_TEX_Stall_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(201, ColumnName.SQ_Sync_VC_Stall_Pix.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(202, ColumnName.SQ_Constants_Used_SIMD0.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(203, ColumnName.SQ_Constants_Used_SIMD1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(204, ColumnName.SQ_Constants_Used_SIMD2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(205, ColumnName.SQ_Constants_Used_SIMD3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(206, ColumnName.SQ_Constants_Sent_SP_SIMD0.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(207, ColumnName.SQ_Constants_Sent_SP_SIMD1.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(208, ColumnName.SQ_Constants_Sent_SP_SIMD2.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(209, ColumnName.SQ_Constants_Sent_SP_SIMD3.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(210, ColumnName.TCF_Any_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(211, ColumnName.TCF_Tag_Misses.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(212, ColumnName.TCF_Tag_Hits.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(213, ColumnName.TCF_Sub_Tag_Misses.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(214, ColumnName.TCF_Slice_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(215, ColumnName.TCF_Miss_Stall.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(216, ColumnName.TCF_TC0_MH_Stalled.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(217, ColumnName.TCF_TC1_MH_Stalled.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					// Identifiers 164 to 172 are inputs to the bandwidth, traffic and percentage
					// calculations. Like the other counters, they total with Sum.
					_TreeGridPanel.AddColumn(164, ColumnName.RBBM_Count.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(165, ColumnName.RBBM_NRT_Busy.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(166, ColumnName.PAPC_CLPR_Cull_Prim.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(167, ColumnName.MH_VGT_Read_Memory.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(168, ColumnName.MH_BC0_CP_Write.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(169, ColumnName.MH_BC0_Ex_Write.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(170, ColumnName.MC_Total_Accesses.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(171, ColumnName.MI_Requests_To_MH.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(172, ColumnName.TCF_Mem_Req_Sent.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					_TreeGridPanel.AddColumn(189, ColumnName.SQ_SX_PC_Full.ToString(), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Sum, 0, 0);
					// Custom columns are computed here from the counter columns rather than
					// requested. GetGPURequest calls CalculateColumn for each one once every
					// requested column is filled.
					_TreeGridPanel.AddColumn(173, "% Culled", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcCulled), 0);
					_TreeGridPanel.AddColumn(174, "% Clipped", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcClipped), 0);
					_TreeGridPanel.AddColumn(175, "% Fully\nVisible", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcVisible), 0);
					_TreeGridPanel.AddColumn(176, "Total System\nBandwidth (GB/s)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcSystemBandwidth), 0);
					_TreeGridPanel.AddColumn(177, "Indices\nBandwidth (GB/s)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcIndicesBandwidth), 0);
					_TreeGridPanel.AddColumn(178, "Vertices\nBandwidth (GB/s)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcVertexBandwidth), 0);
					_TreeGridPanel.AddColumn(179, "Texture\nBandwidth (GB/s)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcTextureBandwidth), 0);
					_TreeGridPanel.AddColumn(180, "Resolve\nBandwidth (GB/s)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcResolveBandwidth), 0);
					_TreeGridPanel.AddColumn(181, "Memory Export\nBandwidth (GB/s)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcMemExportBandwidth), 0);
					_TreeGridPanel.AddColumn(182, "Total System\nTraffic (Bytes)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcSystemTraffic), 0);
					_TreeGridPanel.AddColumn(183, "Indices\nTraffic (Bytes)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcIndicesTraffic), 0);
					_TreeGridPanel.AddColumn(184, "Vertices\nTraffic (Bytes)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcVertexTraffic), 0);
					_TreeGridPanel.AddColumn(185, "Texture\nTraffic (Bytes)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcTextureTraffic), 0);
					_TreeGridPanel.AddColumn(186, "Resolve\nTraffic (Bytes)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcResolveTraffic), 0);
					_TreeGridPanel.AddColumn(187, "Memory Export\nTraffic (Bytes)", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Custom, new TreeGridColumn.ColumnCalc(CalcMemExportTraffic), 0);

					// The default order is replaced by a saved order only when the saved column
					// count equals the current one, so adding or removing a column discards a
					// stale order. A saved entry that is not an integer makes int.Parse throw, and
					// the catch below reports it.
					int[] newColumnOrder = ResetColumns();
                    // CreateSubKey opens the key or creates it if missing. On a first run
                    // ColumnCount reads as 0, so the default order is kept.
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey( "Software\\Microsoft\\XenonSDK\\PIX\\GPUColumnOrder" );
                    if ( regKey != null )
                    {
                        int numColumns = (int) regKey.GetValue( "ColumnCount", 0 );
                        if ( numColumns == _TreeGridPanel.ColumnCount )
                        {
                            string[] registryColumnOrder = (string[]) regKey.GetValue( "ColumnList" );
                            if ( registryColumnOrder != null )
                                newColumnOrder = StringArrayToIntArray( registryColumnOrder );
                        }
                    }
                    // Columns 0, 6 and 14 are filled locally. Marking them Calculated keeps
                    // GetGPURequest from asking for them and keeps InitializeCalculatedData from
                    // overwriting them with NaN.
                    _TreeGridPanel.SetColumnOrder( newColumnOrder );
                    ((TreeGridColumn) _TreeGridPanel.Columns[ (int) _TreeGridPanel.IDToOrdinal[0] ]).Calculated = true;
                    ((TreeGridColumn) _TreeGridPanel.Columns[ (int) _TreeGridPanel.IDToOrdinal[6] ]).Calculated = true;
                    ((TreeGridColumn) _TreeGridPanel.Columns[ (int) _TreeGridPanel.IDToOrdinal[14] ]).Calculated = true;

                    // Counters and the group stack restart so that row and event numbering begin
                    // at 0 for this capture. GetEventNames then calls SetEventName for each event,
                    // and SetHierarchy for each group boundary or marker, in capture order.
                    _RowCount = 0;
					_EventCount = 0;
					_Hierarchy.Clear();

					// Add event names
					PixCppInterface.GetEventNames(SetEventName, SetHierarchy);

					// Create a summary row
					TreeGridRow summaryRow = new TreeGridRow(-1, _TreeGridPanel);
					// The summary row is added last. It gets the next Item number and the final
					// event id, which is -1 when the capture has no events.
					summaryRow.SetValue(0, "Totals");
					summaryRow.SetValue(6, (float)_RowCount++);											// The '6' column is the Item column, it uses Row, not Event
					summaryRow.Event = (int) _EventCount - 1;
					_TreeGridPanel.AddRow(summaryRow);
					_TreeGridPanel.SummaryRow = summaryRow;
					_TreeGridPanel.ResizeAndRedraw();
					// Need to update the statistic about which events have children and fill in the event id field so it can be displayed
					TreeGridRow r = _TreeGridPanel.FirstItem;
					while (r != null)
					{
						UpdateEventID(r);
						r = r.NextItem;
					}
					r = _TreeGridPanel.FirstItem;
					while (r != null)
					{
						FillInEventID(r, 0);
						r = r.NextItem;
					}
					r = _TreeGridPanel.FirstItem;
					while (r != null)
					{
						DisplayEventID(r);
						r = r.NextItem;
					}

					// Runs after the rows exist and before immediate statistics arrive, so the NaN
					// placeholders are what those statistics and later replies overwrite.
					InitializeCalculatedData();

					OpcodeInfo oi = new OpcodeInfo();
					oi.GetOpcodeInfo(0, this);

					// The document starts clean, but SetStat sets IsDirty for any value that
					// differs from a cell. Since a NaN cell never equals a value, any immediate
					// statistic makes the document dirty.
					IsDirty = false;
					PixCppInterface.GetImmediateStatistics(GpuSetImmediateStatistic);
					_TreeGridPanel.UpdateDirtyColumns();
					gv.PrepareToShow();
					ViewList.Add(gv);
					gv.Show();
					gv.AfterShow();
					gv.Location = new System.Drawing.Point( 0, 0 );
					gv.Size = Parent.GetChildSize();
                }
                catch ( System.Exception exception )
                {
                    // An error while building the view closes the half-built view. The exception
                    // is rethrown only for exact Exception or SystemException, and the outer
                    // handler below then reports it as well.
                    PixMessageBox.Error( string.Format( Loc.Get("ErrorProcessingFile"), fileName ), exception.ToString() );
                    if ( gv != null )
                    {
                        gv.Show();
                        gv.Close();
                    }
                    if ( exception.GetType() == typeof( System.Exception ) || exception.GetType() == typeof( System.SystemException ) )
                    {
                        throw exception;
                    }
                }
            }
            catch ( System.Exception exception )
            {
                // Handles failures that occur before the view exists, or that the inner handler
                // rethrows, using the same rethrow rule.
                PixMessageBox.Error( Loc.Get("Couldn'tOpenFile") + fileName + ".  \n", exception.ToString() );
                if ( gv != null )
                {
                    gv.Show();
                    gv.Close();
                }
                if (exception.GetType() == typeof(System.Exception) || exception.GetType() == typeof(System.SystemException))
                {
                    throw exception;
                }
            }
        }
		/// <summary>
		/// Saves a column order together with the current column count, so ProcessDocument restores
		/// the order only while the count still matches. The values are stored as strings, which is
		/// the form ProcessDocument reads back and parses.
		/// </summary>
		public void SetColumnRegistry( int[] NewColumnOrder )
		{
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey( "Software\\Microsoft\\XenonSDK\\PIX\\GPUColumnOrder" );
            if ( regKey != null )
            {
                regKey.SetValue( "ColumnCount", _TreeGridPanel.ColumnCount );
                regKey.SetValue( "ColumnList", IntArrayToStringArray( NewColumnOrder ) );
            }
        }
		/// <summary>
		/// Converts each number with ToString; StringArrayToIntArray reverses the conversion.
		/// </summary>
		string[] IntArrayToStringArray( int[] source )
		{
			string[] dest = new string[ source.Length ];
			for ( int i = 0; i < source.Length; i++ )
				dest[ i ] = source[ i ].ToString();
			return dest;
		}
		/// <summary>
		/// int.Parse throws FormatException on any entry that is not a number.
		/// </summary>
		int[] StringArrayToIntArray( string[] source )
		{
			int[] dest = new int[ source.Length ];
			for ( int i = 0; i < source.Length; i++ )
				dest[ i ] = int.Parse( source[ i ] );
			return dest;
		}
		/// <summary>
		/// Default display order by column identifier. The tree, item and event-id columns come
		/// first, then the summary counters, the timing columns, the traffic and bandwidth pairs,
		/// and the three percentages. Counter columns 15 to 172 and 189 to 217 are not in the list.
		/// </summary>
		public int[] ResetColumns()
		{
			return new int[]
			{
				0,
				6,
				14,
				1,
				2,
				3,
				4,
				188,
				5,
				7,
				8,
				9,
				10,
				11,
				13,
				12,
				182,
				176,
				183,
				177,
				184,
				178,
				185,
				179,
				186,
				180,
				187,
				181,
				173,
				174,
				175
            };
        }
		/// <summary>
		/// Post-order walk that raises each group row's Event to the largest Event among its
		/// descendants and returns that value; a leaf returns its own Event. For a group whose
		/// children have events 3 and 7, the group becomes 7 and its parent also sees 7. A group
		/// keeps its own id when that id is already larger.
		/// </summary>
		int UpdateEventID(TreeGridRow row)
		{
			int maxEvent = row.Event;
			if (row.Items != null)
			{
				foreach (TreeGridRow r in row.Items)
					maxEvent = Math.Max(maxEvent, UpdateEventID(r));
				if (maxEvent > row.Event)
					row.Event = maxEvent;
				return maxEvent;
			}
			else
			{
				return row.Event;
			}
		}
		/// <summary>
		/// Gives each row whose Event is still negative the id of the row before it. For a first
		/// child that is the parent's predecessor; otherwise it is the previous sibling, after that
		/// sibling's own subtree was filled. Children -1, 4, -1 under a parent called with 2 become
		/// 2, 4, 4. Top-level rows each start from 0.
		/// </summary>
		void FillInEventID(TreeGridRow row, int previousEvent)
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
		/// Copies Event into column 14 for every row, children first, so the grid shows the ids
		/// settled by the two walks above.
		/// </summary>
		void DisplayEventID(TreeGridRow row)
		{
			if (row.Items != null)
			{
				foreach (TreeGridRow r in row.Items)
					DisplayEventID(r);
			}
			row.SetValue(14, (float)row.Event);
		}
		/// <summary>
		/// GetEventNames callback for group boundaries. A call that is neither a begin nor a marker
		/// closes the current group by popping the stack, and an extra end on an empty stack is
		/// ignored. Begin and marker calls both add a row under the open group with the next Item
		/// number. Only a begin pushes its row, so later rows nest under it.
		/// </summary>
		private void SetHierarchy( bool isBegin, bool isMarker, string name )
		{
			if ( !isBegin && !isMarker )
			{
				if ( this._Hierarchy.Count > 0 )
					this._Hierarchy.Pop();
			}
			else
			{
				// Create new row for the event
				TreeGridRow rw = new TreeGridRow( -1, _TreeGridPanel );
				// A group row takes the latest event id seen so far, or 0 before any event.
				// UpdateEventID later raises it to the largest id among its children.
				rw.Event = Math.Max((int) _EventCount - 1, 0);
				if ( this._Hierarchy.Count > 0 )
				{
					TreeGridRow newParent = (TreeGridRow) this._Hierarchy.Peek();
					newParent.AddChild( rw );
				}
				else
					this._TreeGridPanel.AddRow( rw );
				rw.SetValue( (int) 0, name );
				rw.SetValue( (int) 6, (float) this._RowCount );
				this._RowCount++;
				if ( !isMarker )
					this._Hierarchy.Push( rw );
			}
		}
		/// <summary>
		/// GetEventNames callback for one event. The row gets the next event id, is indexed by that
		/// id in both _GpuIDToEvent and _Events, and is attached under the open group. Group rows
		/// take Item numbers but not event ids, so the two differ. Event A, group G and event B get
		/// events 0, 0 and 1 and items 0, 1 and 2.
		/// </summary>
		private void SetEventName( string EventName )
		{
			// Create new row for the event
			TreeGridRow rw = new TreeGridRow( -1, _TreeGridPanel );
			// Keys are boxed ints, so a lookup must use an int key to match.
			_GpuIDToEvent.Add(_EventCount, rw);
			rw.Event = (int)_EventCount++;
			_Events.Add( rw );
			if ( this._Hierarchy.Count > 0 )
			{
				TreeGridRow newParent = (TreeGridRow) this._Hierarchy.Peek();
				newParent.AddChild( rw );
			}
			else
				this._TreeGridPanel.AddRow( rw );
			rw.SetValue( (int) 0, EventName );
			rw.SetValue( (int) 6, (float) this._RowCount++ );							// '6' is the RowCount column.  If this changes, it must also be changed here.
		}
        /// <summary>
        /// Lists the opcode kinds that SaveDocument regenerates from current state instead of
        /// copying. Any new opcode that SaveDocument writes itself must be listed here too, or it
        /// would be saved twice.
        /// </summary>
        private bool IsGpuDeferredOpcode( PixFileOpcode po )
        {
			switch (po)
			{
			case PixFileOpcode.GpuStatsColumn:
			case PixFileOpcode.GpuImage:
			case PixFileOpcode.GpuRenderData:
            case PixFileOpcode.UpdbData:
				return true;
			}
            return false;
        }
	    /// <summary>
	    /// Callback for GetImmediateStatistics. Statistic type n goes to column n + 1, so type 0
	    /// lands in column 1, and eventId is the event index that SetStat expects. Values SetStat
	    /// rejects are dropped silently, and the method still returns true.
	    /// </summary>
	    [System.CLSCompliant( false )]
		public bool GpuSetImmediateStatistic( int eventId, uint type, float value )
		{
			SetStat( (int) type + 1, eventId, value );
			return true;
		}
		/// <summary>
		/// Gives every row a NaN in each column not yet marked Calculated. A statistic that has not
		/// arrived then reads as NaN rather than zero, and each such cell holds a float, which
		/// SetStat requires before it will store a value.
		/// </summary>
		private void InitializeCalculatedData()
		{
			// Set all to NaN
			for ( int iii = 0; iii < _TreeGridPanel.RowCount; iii++ )
			{
                TreeGridRow row = _TreeGridPanel.GetRow( iii );
				foreach ( TreeGridColumn tgc in _TreeGridPanel.Columns )
                {
					if ( tgc.Calculated )
						continue;
                    row.SetValue( tgc.Identifier, float.NaN );
                }
			}
		}
        /// <summary>
        /// Stores one statistic in an event row. The column is marked Calculated, so GetGPURequest
        /// stops requesting it, and Dirty, so UpdateDirtyColumns picks it up. The value is dropped
        /// if the column number is outside 0 to ColumnCount - 1, the event index is outside
        /// _Events, or the cell is empty or not a float. An equal value returns without marking
        /// anything.
        /// </summary>
        public void SetStat( int columnID, int row, float value )
		{
			if ( columnID < 0 || columnID >= this._TreeGridPanel.ColumnCount )
				return;
			if ( row < 0 || row >= this._Events.Count )
				return;
			TreeGridRow rw = this.GetEventRow( row );
			object o = rw.GetValue( columnID );
			if ( o == null )
				return;
			if ( o.GetType() != typeof( float ) )
				return;
			if ( (float)rw.GetValue( columnID ) == value )
				return;
			this.IsDirty = true;
			rw.SetValue( columnID, value );
			int ordinal = (int) this._TreeGridPanel.IDToOrdinal[columnID];
			if ( ordinal < 0 )
				return;
			((TreeGridColumn) this._TreeGridPanel.Columns[ordinal]).Calculated = true;
			((TreeGridColumn) this._TreeGridPanel.Columns[ordinal]).Dirty = true;
		}
		/// <summary>
		/// Reads a statistic by grid row index, not by event id. Returns NaN for a column or row
		/// out of range. SaveDocument reads rows 0 to _RowCount - 1 through it. The cast throws if
		/// the cell holds anything other than a float.
		/// </summary>
		public float GetStat(int columnID, int row)
		{
			if ( columnID < 0 || columnID >= _TreeGridPanel.ColumnCount || row < 0 || row >= _TreeGridPanel.RowCount )
				return float.NaN;
			TreeGridRow rw = _TreeGridPanel.GetRow( row );
			return (float) rw.GetValue( columnID );
		}
	    /// <summary>
	    /// The request helpers below each build a GpuKey and look it up through GetGPUData. A
	    /// cached reply is returned at once. Otherwise the key is queued and null comes back, and
	    /// the caller gets the data on a later call, after SetGpuData has cached the reply and
	    /// redrawn the view.
	    /// </summary>
	    [System.CLSCompliant( false )]
		public uint[] GetPixelHistoryData(int eventID, int x, int y, int surface)
		{
			return (uint[])GetGPUData(GpuKey.NewPixelHistoryKey(eventID, x, y, surface), false);
		}
	    [System.CLSCompliant( false )]
		public uint[] GetVertexShaderData(int row, int vertex)
		{
			return (uint[])GetGPUData(GpuKey.NewVertexShaderKey(vertex, row), false);
		}
	    [System.CLSCompliant( false )]
		public uint[] GetPixelShaderData(int eventID, int triangle, int x, int y)
		{
			return (uint[])GetGPUData(GpuKey.NewPixelShaderKey(eventID, triangle, x, y), false);
		}
		public RawMesh GetMesh( int row )
		{
			return (RawMesh) GetGPUData(GpuKey.NewMeshKey(row), false);
		}
		/// <summary>
		/// Images are never cached here; SetGpuData hands their reply to
		/// PixCppInterface.SetPixcppImage, so this call only queues the request.
		/// </summary>
		public void GetImageFromPixie( int imageID, int row )
		{
			GetGPUData(GpuKey.NewImageKey(imageID, row), false);
		}

		/// <summary>
		/// Scans every cache slot for a key that SameAs matches. On a miss with cachedOnly set,
		/// null is returned at once. Otherwise the key is pushed on the request stack unless it is
		/// already pending, and null is returned.
		/// </summary>
		private System.Object GetGPUData(GpuKey ID, bool cachedOnly)
		{
            for ( int i = 0; i < _CachedGPUKeys.Length; ++i )
            {
                if ( _CachedGPUKeys[i] != null && _CachedGPUKeys[i].SameAs( ID ) )
                    return _CachedGPUItems[i];
			}
			if (cachedOnly)
				return null;

			// Need to make a request on the pixie requests stack
            lock ( _GPURequests )
            {
				if (!_GPURequests.Contains(ID))
				{
					// A mesh request replaces an image request waiting on top of the stack, so the
					// mesh is sent next. The dropped image has to be requested again.
					if (_GPURequests.Count > 0 && ID.Type == GpuKey.ItemType.Mesh && ((GpuKey)_GPURequests.Peek()).Type == GpuKey.ItemType.Image)
					{
						_GPURequests.Pop();
					}
					_GPURequests.Push(ID);
				}
            }
			return null;
		}
		/// <summary>
		/// Advances the request-record slot and wraps after the last of the eight entries, so slot
		/// numbers run 0 to 7 and repeat.
		/// </summary>
		private void IncrementRequestRecord()
		{
			++_RRIndex;
			if ( _RRIndex >= this._RequestRecord.Length )
				_RRIndex = 0;
		}
		/// <summary>
		/// Returns the next packet to send, or null when there is nothing to send. Priority runs: a
		/// pending loop, the newest queued key, the first non-Custom column not yet Calculated, one
		/// uncalculated Custom column computed locally, overview items while _MoreOverview holds,
		/// then warnings while _MoreWarnings holds. Every packet except an image packet carries the
		/// request-record slot.
		/// </summary>
		[System.CLSCompliant( false )]
		public uint[] GetGPURequest()
		{
			GpuKey ID = null;

			if (_DoPixieLoop)
			{
				_DoPixieLoop = false;
				// The trailing 0 is the count of words after it; a LOOP packet carries none.
				return new uint[]{(uint)(PixieOpcode.LOOP), 0};
			}
			else
			{

				lock (_GPURequests)
				{

					// Queued requests take precedence. Only when the queue is empty does the
					// document look for statistics or text to fetch.
					if (_GPURequests.Count == 0)
					{
						// make a request based on set amount of needed statistics
						foreach ( object o in _TreeGridPanel.Columns )
						{
							TreeGridColumn tgc = (TreeGridColumn) o;
							// A column becomes Calculated when a reply or SetStat fills it, or
							// when ProcessDocument marks it. Until then, each call asks again for
							// the first such column.
							if (tgc.CalcType != TreeGridCalcType.Custom && !tgc.Calculated)
							{
								ID = GpuKey.NewColumnKey(tgc.Identifier);
								break;
							}
						}
						if (ID == null)
						{
							foreach (object o in _TreeGridPanel.Columns)
							{
								TreeGridColumn tgc = (TreeGridColumn)o;
								if (tgc.CalcType == TreeGridCalcType.Custom && !tgc.Calculated)
								{
									// Custom columns are computed only after every requested
									// column is filled, so their inputs are present. Null is
									// returned because nothing needs sending this time.
									_TreeGridPanel.CalculateColumn(tgc.Identifier);
									tgc.Calculated = true;
									return null;
								}
							}
						}
						// Overview items are requested before warnings, and each kind is requested
						// until a reply says none remain.
						if (ID == null)
						{
							if (_MoreOverview)
								ID = GpuKey.NewOverviewKey();
						}
						if (ID == null)
						{
							if (_MoreWarnings)
								ID = GpuKey.NewWarningKey();
						}
						// With nothing left to fetch, the caller gets null and sends nothing.
						if (ID == null)
							return null;
					}
					else
						ID = (GpuKey)_GPURequests.Pop();
				}


				switch (ID.Type)
				{
					case GpuKey.ItemType.Image:
						uint imageID = ID.ImageID;
						// Word 2 carries the adjusted id. Word 5 keeps the original id in its
						// upper 16 bits, with the low 16 bits of the event below. For image id 5
						// and event 0x12345, word 2 is 4 and word 5 is (5 << 16) + 0x2345.
						if (imageID == 5)
							imageID = 4;
						uint[] ImageData = new uint[6];
						ImageData[0] = (uint)PixieOpcode.IMAGE;
						ImageData[1] = 4; // remaining 4 words
						ImageData[2] = imageID;
						if (ImageData[2] == 5)		// Decompose Texture
							ImageData[2] = 4;
						ImageData[3] = ID.Event;
						ImageData[4] = ID.Event;
						ImageData[5] = (ID.ImageID << 16) + (ID.Event & 0xffff);
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "image");
						return ImageData;
					// For mesh and every later type, the key is stored in the current record slot
					// before the slot advances. Where the slot number sits in the packet depends
					// on the type.
					case GpuKey.ItemType.Mesh:
						_RequestRecord[_RRIndex] = ID;
						uint[] MeshData = new uint[4];
						MeshData[0] = (uint)PixieOpcode.MESH;
						MeshData[1] = (uint)2; // remaining 2 words
						MeshData[2] = ID.Event;
						MeshData[3] = (uint)_RRIndex;
						IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "mesh");
						return MeshData;
					case GpuKey.ItemType.VertexShader:
						_RequestRecord[_RRIndex] = ID;
						uint[] VertexData = new uint[5];
						VertexData[0] = (uint)PixieOpcode.VERTEX_DATA;
						VertexData[1] = (uint)3; // remaining 3 words
						VertexData[2] = (uint)_RRIndex;
						VertexData[3] = ID.Event;
						VertexData[4] = ID.Vertex;
						IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "vertex shader trace");
						return VertexData;
					case GpuKey.ItemType.PixelHistory:
						_RequestRecord[_RRIndex] = ID;
						uint[] PixelHistoryData = new uint[7];
						PixelHistoryData[0] = (uint)PixieOpcode.PIXEL_HISTORY;
						PixelHistoryData[1] = 5; // word count of following items
						PixelHistoryData[2] = ID.Event;
						PixelHistoryData[3] = (uint)ID.X;
						PixelHistoryData[4] = (uint)ID.Y;
						PixelHistoryData[5] = ID.Surface;
						PixelHistoryData[6] = (uint)_RRIndex;
						IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "pixel history");
						return PixelHistoryData;
					case GpuKey.ItemType.PixelShader:
						_RequestRecord[_RRIndex] = ID;
						uint[] PixelShaderData = new uint[7];
						PixelShaderData[0] = (uint)PixieOpcode.PIXEL_DATA;
						PixelShaderData[1] = 5; // word count of following items
						PixelShaderData[2] = ID.Event;
						PixelShaderData[3] = ID.Triangle;
						PixelShaderData[4] = (uint)ID.X;
						PixelShaderData[5] = (uint)ID.Y;
						PixelShaderData[6] = (uint)_RRIndex;
						IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "pixel shader trace");
						return PixelShaderData;
					// The key's Event value is sent for a column request, and the reply decoder
					// later uses the same value as the column id.
					case GpuKey.ItemType.Column:
						_RequestRecord[_RRIndex] = ID;
						uint [] EventData = new uint[4];
						EventData[0] = (uint)PixieOpcode.STATISTICS;
						EventData[1] = (uint)2; // word count of following items
						EventData[2] = ID.Event;
						EventData[3] = (uint)_RRIndex;
						IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "event column");
						return EventData;
				    case GpuKey.ItemType.Warning:
				        _RequestRecord[_RRIndex] = ID;
				        uint[] WarningData = new uint[3];
				        WarningData[0] = (uint)PixieOpcode.READ_WARNING;
				        WarningData[1] = (uint)1; // word count of following items
				        WarningData[2] = (uint)_RRIndex;
				        IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "warning text");
				        return WarningData;
				    case GpuKey.ItemType.Overview:
				        _RequestRecord[_RRIndex] = ID;
				        uint [] OverviewData = new uint[3];
				        OverviewData[0] = (uint)PixieOpcode.READ_OVERVIEW;
				        OverviewData[1] = (uint) 1; // word count of following items
				        OverviewData[2] = (uint) _RRIndex;
				        IncrementRequestRecord();
						Parent.SetPixieStatus(MainWindow.PixieStatus.Requesting, "overview item");
				        return OverviewData;
			    }

				// Reached only for a key type with no case above.
				return null;

			}
		}
		/// <summary>
		/// Entry point for replies; the opcode selects the decoder. Render data goes to
		/// PixCppInterface and marks the document dirty so that it is saved, and image data
		/// likewise goes to PixCppInterface. Mesh, vertex, pixel shader and pixel history replies
		/// are decoded into the next cache slot, keyed from the request record. Column, warning and
		/// overview replies update the grid or the view. Unknown opcodes change only the status.
		/// </summary>
		[System.CLSCompliant( false )]
		public void SetGpuData(uint opcode, byte[] buffer, uint byteCount)
		{
			// Any reply sets the status to connected, replacing the requesting state set in
			// GetGPURequest.
			Parent.SetPixieStatus(MainWindow.PixieStatus.Connected, string.Empty);
			switch (opcode)
			{
				case (uint)PixieOpcode.RENDER_DATA_X:
					// In ProcessDocument this call takes the payload's end and start word offsets.
					// Here it is given the reply's word count and 3.
					PixCppInterface.SetRenderData(buffer, (int)byteCount / 4, 3);
					_HasBlob = true;
					IsDirty = true;
					break;
				case 0x40000005:
					PixCppInterface.SetPixcppImage(buffer, (int)byteCount);
					if (ViewList.Count > 0)
						 ( (GpuView) ViewList[ 0 ] ).Redraw( 0 );
					break;
				case (uint)PixieOpcode.MESH_X:
					// A null result means the reply header flagged no data, and the cache is left
					// unchanged.
					RawMesh rm = GetMeshFromResponseBuffer(buffer, byteCount);
					if (rm != null)
					{
						// Bytes 12 to 15 hold the record slot sent with the request, which
						// recovers the key the mesh belongs to. The key and the item go into the
						// same slot index.
						_CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
						_CachedGPUItems[_CachedGPUNextItem++] = rm;
						if (_CachedGPUNextItem >= this._CachedGPUKeys.Length)
							_CachedGPUNextItem = 0;
						if (ViewList.Count > 0)
							((GpuView)ViewList[0]).Redraw(0);
					}
					break;
				case (uint)PixieOpcode.VERTEX_DATA_X:
					uint[] vertex_shader_trace = GetVSDataFromResponseBuffer(buffer, byteCount);
					if (vertex_shader_trace != null)
					{
						_CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
						_CachedGPUItems[_CachedGPUNextItem++] = vertex_shader_trace;
						if (_CachedGPUNextItem >= this._CachedGPUKeys.Length)
							_CachedGPUNextItem = 0;
						if (ViewList.Count > 0)
							((GpuView)ViewList[0]).Redraw(0);
					}
					break;
				case 0x40000004:
					GetColumnDataFromResponseBuffer(buffer, byteCount);
					break;
				case (uint)PixieOpcode.PIXEL_DATA_X:
					// Pixel shader and pixel history replies use the same word-array decoder as
					// vertex shader replies.
					uint[] pixel_shader_trace = GetVSDataFromResponseBuffer(buffer, byteCount);
					if (pixel_shader_trace != null)
					{
						_CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
						_CachedGPUItems[_CachedGPUNextItem++] = pixel_shader_trace;
						if (_CachedGPUNextItem >= this._CachedGPUKeys.Length)
							_CachedGPUNextItem = 0;
						if (ViewList.Count > 0)
							((GpuView)ViewList[0]).Redraw(0);
					}
					break;
				case (uint)PixieOpcode.PIXEL_HISTORY_X:
					uint[] pixel_history = GetVSDataFromResponseBuffer(buffer, byteCount);
					if (pixel_history != null)
					{
						_CachedGPUKeys[_CachedGPUNextItem] = _RequestRecord[GetIDFromImageResponseBuffer(buffer, byteCount)];
						_CachedGPUItems[_CachedGPUNextItem++] = pixel_history;
						if (_CachedGPUNextItem >= this._CachedGPUKeys.Length)
							_CachedGPUNextItem = 0;
						if (ViewList.Count > 0)
							((GpuView)ViewList[0]).Redraw(0);
					}
					break;
			    case 0x40000014:
			        GetWarningDataFromResponseBuffer(buffer, byteCount);
			        break;
			    case 0x40000015:
			        GetOverviewDataFromResponseBuffer(buffer, byteCount);
			        break;
            }
        }
		/// <summary>
		/// Decodes a reply whose body is a plain array of big-endian words. Bytes 4 to 7 must be
		/// zero and bytes 8 to 11 must give a non-zero length, otherwise null is returned. Words
		/// are read from byte 16 onward, after the record slot in bytes 12 to 15, into an array of
		/// that length.
		/// </summary>
		uint[] GetVSDataFromResponseBuffer(byte[] buffer, uint byteCount)
		{
			uint test0 = ((uint)buffer[4] << 24) + ((uint)buffer[5] << 16) + ((uint)buffer[6] << 8) + (uint)buffer[7];
			uint test1 = ((uint)buffer[8] << 24) + ((uint)buffer[9] << 16) + ((uint)buffer[10] << 8) + (uint)buffer[11];
			if (test0 != 0 || test1 == 0)
				return null;
			uint[] data = new uint[test1];
			for (int source = 16, count = 0; count < test1 - 1; count++, source += 4)
				data[count] = ((uint)buffer[source] << 24) + ((uint)buffer[source + 1] << 16) + ((uint)buffer[source + 2] << 8) + (uint)buffer[source + 3];
			return data;
		}
		uint GetIDFromImageResponseBuffer(byte[] buffer, uint byteCount)
		{
			return ((uint)buffer[12] << 24) + ((uint)buffer[13] << 16) + ((uint)buffer[14] << 8) + (uint)buffer[15];
		}
		/// <summary>
		/// Requests queued before the connection are dropped and cached replies are discarded, so
		/// every item is fetched again over the new connection. The first view is then redrawn.
		/// </summary>
		public void PixieConnect()
		{
			// The pixie was just connected.
			// Erase the stack of requests that weren't processed.
			this._GPURequests.Clear();
			ClearGPUDataCache();
			if (ViewList.Count > 0)
				((GpuView)ViewList[0]).Redraw(0);
		}
		/// <summary>
		/// Unlike PixieConnect, this keeps the request queue but still drops cached replies.
		/// </summary>
		public void PixieDisconnect()
		{
			// The Pixie Disconnected
			ClearGPUDataCache();
				if (ViewList.Count > 0)
					((GpuView)ViewList[0]).Redraw(0);
		}
		/// <summary>
		/// Decodes a mesh reply, all big-endian from byte 16. It holds the mesh type, X/Y/Z offsets
		/// and scales as floats, the surface rectangle, the primitive reset index, the index count,
		/// and a word count covering indices and vertex data together. Column names follow those
		/// words as zero-terminated byte strings, ending with an empty one. Indices come first
		/// among the counted words and vertex floats fill the rest.
		/// </summary>
		RawMesh GetMeshFromResponseBuffer(byte[] buffer, uint byteCount)
		{
			uint test0 = ((uint) buffer[4] << 24) + ((uint) buffer [5] << 16) + ((uint) buffer[6] << 8) + (uint) buffer[7];
			uint test1 = ((uint)buffer[8] << 24) + ((uint)buffer[9] << 16) + ((uint)buffer[10] << 8) + (uint)buffer[11];
			if (test0 != 0 || test1 == 0)
				return null;
			int pos = 16;
			RawMesh rm = new RawMesh();
			// Get the meshtype
			rm.MeshType = (Int32)(buffer[pos++] << 24) + (Int32)(buffer[pos++] << 16) + (Int32)(buffer[pos++] << 8) + (Int32)buffer[pos++];
			// Get the offsets
			byte[] floatBytes = new byte[4];
			// Bytes are reversed into floatBytes because BitConverter uses the machine's byte
			// order. On a little-endian machine this turns the big-endian value from the reply
			// into the right float.
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.XOffset = BitConverter.ToSingle(floatBytes, 0);
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.YOffset = BitConverter.ToSingle(floatBytes, 0);
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.ZOffset = BitConverter.ToSingle(floatBytes, 0);
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.XScale = BitConverter.ToSingle(floatBytes, 0);
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.YScale = BitConverter.ToSingle(floatBytes, 0);
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.ZScale = BitConverter.ToSingle(floatBytes, 0);
			// Get the surface dimensions
			rm.SurfaceLeft = (Int32)(buffer[pos++] << 24) + (Int32)(buffer[pos++] << 16) + (Int32)(buffer[pos++] << 8) + (Int32)buffer[pos++];
			rm.SurfaceTop = (Int32)(buffer[pos++] << 24) + (Int32)(buffer[pos++] << 16) + (Int32)(buffer[pos++] << 8) + (Int32)buffer[pos++];
			rm.SurfaceRight = (Int32)(buffer[pos++] << 24) + (Int32)(buffer[pos++] << 16) + (Int32)(buffer[pos++] << 8) + (Int32)buffer[pos++];
			rm.SurfaceBottom = (Int32)(buffer[pos++] << 24) + (Int32)(buffer[pos++] << 16) + (Int32)(buffer[pos++] << 8) + (Int32)buffer[pos++];
			// Unpack Primitve Reset Index and Indices Count
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			rm.PrimitiveResetIndex = (int) BitConverter.ToUInt32(floatBytes, 0);
			floatBytes[3] = buffer[pos++];
			floatBytes[2] = buffer[pos++];
			floatBytes[1] = buffer[pos++];
			floatBytes[0] = buffer[pos++];
			int indicesCount = (int)BitConverter.ToUInt32(floatBytes, 0);
			// Unpack the verticesCount
			int verticesCount = (Int32)(buffer[pos++] << 24) + (Int32)(buffer[pos++] << 16) + (Int32)(buffer[pos++] << 8) + (Int32)buffer[pos++];
			// Unpack the column names
			int columnCount = 0;
			// Names start after the verticesCount words that follow the header fields. With 30
			// words, they begin 120 bytes after the vertex count field.
			int columnNamePos = pos + 4 * verticesCount;
			// The first pass counts names: each zero byte ends one, and a second zero straight
			// after it ends the list. The scan stops one byte before byteCount, so buffer[i + 1]
			// stays inside the reply.
			for (int i = columnNamePos; i < (byteCount - 1); i++)
			{
				if (buffer[i] == 0x00)
				{
					columnCount++;
					if (buffer[i + 1] == 0x00)
						break;
				}
			}
			rm.Columns = new string[columnCount];
			int cnPos = columnNamePos;
			// The second pass copies each name byte by byte as a char, so each byte becomes the
			// character with the same code from 0 to 255.
			for (int i = 0; i < columnCount; i++)
			{
				StringBuilder columnName = new StringBuilder();
				while (cnPos < (byteCount - 1))
				{
					if (buffer[cnPos] == 0x00)
						break;
					columnName.Append((char)buffer[cnPos]);
					cnPos++;
				}
				rm.Columns[i] = columnName.ToString();
				cnPos++;
				if (buffer[cnPos] == 0x00)
					break;
			}
			// Unpack the indices
			rm.Indices = new int[indicesCount];
			// pos still points just past the vertex count field, so indices are read from there,
			// ahead of the vertex floats.
			int iii;
			for (iii = 0; iii < indicesCount; iii++)
			{
				floatBytes[3] = buffer[pos++];
				floatBytes[2] = buffer[pos++];
				floatBytes[1] = buffer[pos++];
				floatBytes[0] = buffer[pos++];
				rm.Indices[iii] = (int)BitConverter.ToUInt32(floatBytes, 0);
			}
			// Unpack the vertices
			int iCount = verticesCount - indicesCount;
			rm.Data = new float[iCount];
			for (iii = 0; iii < iCount; iii++)
			{
				floatBytes[3] = buffer[pos++];
				floatBytes[2] = buffer[pos++];
				floatBytes[1] = buffer[pos++];
				floatBytes[0] = buffer[pos++];
				rm.Data[iii] = BitConverter.ToSingle(floatBytes, 0);
			}
			return rm;
		}
	    /// <summary>
	    /// Applies a statistics reply to one column. The column id is the Event value of the key in
	    /// the record slot from bytes 12 to 15. Bytes 16 to 19 give the number of values, and
	    /// big-endian floats from byte 20 fill events 0, 1, 2 and onward until that count or the
	    /// buffer end. The column is then marked Calculated and Dirty and redrawn. Column 13 also
	    /// refreshes the first view's timeline.
	    /// </summary>
	    void GetColumnDataFromResponseBuffer( byte[] buffer, uint byteCount )
		{
			uint test0 = ((uint)buffer[4] << 24) + ((uint)buffer[5] << 16) + ((uint)buffer[6] << 8) + (uint)buffer[7];
			uint test1 = ((uint)buffer[8] << 24) + ((uint)buffer[9] << 16) + ((uint)buffer[10] << 8) + (uint)buffer[11];
			if (test0 != 0 || test1 == 0)
				return;
			int iRes = ((int)buffer[12] << 24) + ((int)buffer[13] << 16) + ((int)buffer[14] << 8) + (int)buffer[15];
			GpuKey ID = _RequestRecord[iRes];
			int row = (int) ID.Event;
			int count = ((int) buffer[16] << 24) + ((int) buffer[17] << 16) + ((int) buffer[18] << 8) + (int) buffer[19];
			int stIndex = 0;
			byte[] floatbytes = new byte[4];
			for (int i = 20; i < byteCount; i += 4)
			{
				floatbytes[3] = buffer[ i + 0 ];
				floatbytes[2] = buffer[ i + 1 ];
				floatbytes[1] = buffer[ i + 2 ];
				floatbytes[0] = buffer[ i + 3 ];
				// SetStat takes the column first, so row here is the column id and stIndex is the
				// event index.
				SetStat( row, stIndex++, BitConverter.ToSingle( floatbytes, 0 ) );
				if ( stIndex >= count )
					break;
			}
			((TreeGridColumn) _TreeGridPanel.Columns[ (int) _TreeGridPanel.IDToOrdinal[row] ]).Calculated = true;
			((TreeGridColumn) _TreeGridPanel.Columns[ (int) _TreeGridPanel.IDToOrdinal[row] ]).Dirty = true;
			// Runs after Calculated and Dirty are set, so this column is included in the update.
			_TreeGridPanel.UpdateDirtyColumns();
			_TreeGridPanel.InvalidateColumn( row );
			if ( row == 13 )
				if ( ViewList.Count > 0 )
					((GpuView) ViewList[0]).UpdateTimeline();
        }
        /// <summary>
        /// Decodes a batch of warnings. Bytes 16 to 19 give how many entries follow and bytes 20 to
        /// 23 how many remain on the sender. When none remain, _MoreWarnings goes false, the view's
        /// warning is cleared and no entries are read, so GetGPURequest stops asking. Each entry
        /// holds a warning id, two data words for SetPixieWarning, and the parameters that
        /// PixieItems.Warnings describes for that id.
        /// </summary>
        void GetWarningDataFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint test0 = ((uint)buffer[4] << 24) + ((uint)buffer[5] << 16) + ((uint)buffer[6] << 8) + (uint)buffer[7];
            uint test1 = ((uint)buffer[8] << 24) + ((uint)buffer[9] << 16) + ((uint)buffer[10] << 8) + (uint)buffer[11];
            if (test0 != 0 || test1 == 0)
                return;
            int iRes = ((int)buffer[12] << 24) + ((int)buffer[13] << 16) + ((int)buffer[14] << 8) + (int)buffer[15];
            int count = ((int)buffer[16] << 24) + ((int)buffer[17] << 16) + ((int)buffer[18] << 8) + (int)buffer[19];
            int countRemain = ((int)buffer[20] << 24) + ((int)buffer[21] << 16) + ((int)buffer[22] << 8) + (int)buffer[23];
            _MoreWarnings = countRemain != 0;
            if (_MoreWarnings == false)
            {
                if (ViewList.Count > 0)
                    ((GpuView)ViewList[0]).SetPixieWarning(string.Empty, 0, 0);
                return;
            }
            // The ten slots match the ten format arguments below. Slots beyond an entry's
            // parameters stay 0f, so a template with fewer placeholders ignores them.
            object[] ot = new object[10];
            byte[] floatbytes = new byte[4];
            for (int i = 24; i < byteCount && count > 0; )
            {
                int wID = ((int)buffer[i++] << 24) + ((int)buffer[i++] << 16) + ((int)buffer[i++] << 8) +
                          (int)buffer[i++];
                int data0 = ((int)buffer[i++] << 24) + ((int)buffer[i++] << 16) + ((int)buffer[i++] << 8) +
                            (int)buffer[i++];
                int data1 = ((int)buffer[i++] << 24) + ((int)buffer[i++] << 16) + ((int)buffer[i++] << 8) +
                            (int)buffer[i++];
                // The id indexes PixieItems.Warnings directly, so it must fall within that table.
                int ParamCount = PixieItems.Warnings[wID].ParameterCount;
                int IntegerCount = PixieItems.Warnings[wID].IntegerCount;

                for (int dat = 0; dat < 10; dat++)
                    ot[dat] = 0f;
                // The first IntegerCount parameters are unsigned integers and the rest, up to
                // ParameterCount, are floats, each four big-endian bytes. With counts of 2 and 3,
                // an entry holds two uints and then one float.
                for (int dat = 0; dat < IntegerCount; dat++)
                {
                    floatbytes[3] = buffer[i];
                    floatbytes[2] = buffer[i + 1];
                    floatbytes[1] = buffer[i + 2];
                    floatbytes[0] = buffer[i + 3];
                    i = i + 4;
                    ot[dat] = BitConverter.ToUInt32(floatbytes, 0);
                }
                for (int dat = IntegerCount; dat < ParamCount; dat++)
                {
                    floatbytes[3] = buffer[i];
                    floatbytes[2] = buffer[i + 1];
                    floatbytes[1] = buffer[i + 2];
                    floatbytes[0] = buffer[i + 3];
                    i = i + 4;
                    ot[dat] = BitConverter.ToSingle(floatbytes, 0);
                }

				if ( ViewList.Count > 0 )
					( (GpuView ) ViewList[ 0 ] ).SetPixieWarning( string.Format(Loc.Get( PixieItems.Warnings[ wID ].Name ), ot[ 0 ], ot[ 1 ], ot[ 2 ], ot[ 3 ], ot[ 4 ], ot[ 5 ], ot[ 6 ], ot[ 7 ], ot[ 8 ], ot[ 9 ] ), data0, data1 );
                count--;
            }
        }

        /// <summary>
        /// Uses the same layout as warning batches, except that entries have no data words. A zero
        /// remaining count only clears _MoreOverview and leaves the view as it is. Each entry is
        /// formatted with the localized template of PixieItems.OverviewItems[id] and passed to
        /// SetPixieOverview.
        /// </summary>
        void GetOverviewDataFromResponseBuffer(byte[] buffer, uint byteCount)
        {
            uint test0 = ((uint)buffer[4] << 24) + ((uint)buffer[5] << 16) + ((uint)buffer[6] << 8) + (uint)buffer[7];
            uint test1 = ((uint)buffer[8] << 24) + ((uint)buffer[9] << 16) + ((uint)buffer[10] << 8) + (uint)buffer[11];
            if (test0 != 0 || test1 == 0)
                return;
            int iRes = ((int)buffer[12] << 24) + ((int)buffer[13] << 16) + ((int)buffer[14] << 8) + (int)buffer[15];
            int count = ((int)buffer[16] << 24) + ((int)buffer[17] << 16) + ((int)buffer[18] << 8) + (int)buffer[19];
            int countRemain = ((int)buffer[20] << 24) + ((int)buffer[21] << 16) + ((int)buffer[22] << 8) + (int)buffer[23];
            _MoreOverview = countRemain != 0;
            if (_MoreOverview == false)
                return;

            object[] ot = new object[10];
            byte[] floatbytes = new byte[4];

            for (int i = 24; i < byteCount && count > 0;)
            {
                int wID = ((int)buffer[i++] << 24) + ((int)buffer[i++] << 16) + ((int)buffer[i++] << 8) +
                          (int)buffer[i++];
                int ParamCount = PixieItems.OverviewItems[wID].ParameterCount;
                int IntegerCount = PixieItems.OverviewItems[wID].IntegerCount;

                for (int dat = 0; dat < 10; dat++)
                    ot[dat] = 0f;
                for (int dat = 0; dat < IntegerCount; dat++)
                {
                    floatbytes[3] = buffer[i];
                    floatbytes[2] = buffer[i + 1];
                    floatbytes[1] = buffer[i + 2];
                    floatbytes[0] = buffer[i + 3];
                    i = i + 4;
                    ot[dat] = BitConverter.ToUInt32(floatbytes, 0);
                }
                for (int dat = IntegerCount; dat < ParamCount; dat++)
                {
                    floatbytes[3] = buffer[i];
                    floatbytes[2] = buffer[i + 1];
                    floatbytes[1] = buffer[i + 2];
                    floatbytes[0] = buffer[i + 3];
                    i = i + 4;
                    ot[dat] = BitConverter.ToSingle(floatbytes, 0);
                }
                if (ViewList.Count > 0)
                    ((GpuView)ViewList[0]).SetPixieOverview(string.Format(Loc.Get(PixieItems.OverviewItems[wID].Name), ot[0], ot[1], ot[2], ot[3], ot[4], ot[5], ot[6], ot[7], ot[8], ot[9]));
                count--;
            }
        }

        /// <summary>
        /// Asks for one LOOP packet, which GetGPURequest sends before anything queued and then
        /// clears the flag. Repeated calls before that send still produce only one packet.
        /// </summary>
        public void LoopPixie()
		{
			_DoPixieLoop = true;
		}
	}
}
