/*
 * Displays a batch capture. It shows a list of captured frames with their error counts, the sorted
 * warnings of the selected frame, and one framebuffer image at a time. The image can be stepped
 * through with the Prev/Next buttons or chosen by double-clicking a frame. BatchView keeps the
 * index of the image on screen in _iImageIndex, reads image headers (RemoteImage) from the
 * BatchDoc's FrameBufferList, and decodes the pixels from a tiled .dat file named after the
 * document. BatchCaptureData holds one frame's timestamp and warnings, and FrameListItem wraps it
 * as a list row. PixDoc is the base document: it owns its views, creates them, sends repaints and
 * event jumps to them, and runs the close sequence that asks to save, closes every view and may
 * delete its file.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

namespace Pix
{
	/// <summary>
	/// View to display images from captured using TraceStompFramebuffer.
	/// </summary>
	public class BatchView : Pix.View
	{
		private System.Windows.Forms.Button button_NextImage;
		private System.Windows.Forms.Button button_PrevImage;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.PictureBox pictureBox_Image;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.ListView listView_Frames;

		private BatchDoc _BatchDoc;
		private MainWindow _ParentWindow;
		/// <summary>
		/// Index into _BatchDoc.FrameBufferList of the image on screen; -1 means none yet, so the
		/// first Next loads index 0 and Prev does nothing.
		/// </summary>
		private int _iImageIndex;
		private System.Windows.Forms.ListView listView_WarningInfo;
		private System.Windows.Forms.Panel panel_Left;
		private System.Windows.Forms.Panel panel_Warnings;
		private System.Windows.Forms.Panel panel_Images;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.Panel panel_Controls;


		/// <summary>
		/// Exposes the frame list control itself, so outside code can add rows to it or read from
		/// it directly.
		/// </summary>
		public System.Windows.Forms.ListView Frames{ get{ return listView_Frames; } }

		private System.ComponentModel.Container components = null;
	
		public BatchView()
		{
            // This constructor leaves _BatchDoc null, and the button and double-click handlers all
            // read it, so those handlers need the two-argument constructor.
            _iImageIndex = -1;
			InitializeComponent();
			
		}

		public BatchView(PixDoc document, MainWindow parent) : base(document, parent)
		{
			// The cast throws InvalidCastException unless the document is a BatchDoc.
			_BatchDoc = (BatchDoc)document;
			_ParentWindow = parent;
			_iImageIndex = -1;
			InitializeComponent();
		
			// Frame rows have a start time, an error count and a warning count; FrameListItem
			// fills the first two columns.
			listView_Frames.View = System.Windows.Forms.View.Details;
			listView_Frames.Columns.Add(Loc.Get("FramesStart"), 80, HorizontalAlignment.Left);
			listView_Frames.Columns.Add(Loc.Get("FramesErrors"), 60, HorizontalAlignment.Left);
			listView_Frames.Columns.Add(Loc.Get("FramesWarnings"), 60, HorizontalAlignment.Left);

			listView_WarningInfo.View = System.Windows.Forms.View.Details;
			listView_WarningInfo.Columns.Add(Loc.Get("Priority"), 60, HorizontalAlignment.Center);
			// A width of -2 makes WinForms size the column to its header, and as the last column
			// it stretches to the list's width.
			listView_WarningInfo.Columns.Add(Loc.Get("Warning"), -2, HorizontalAlignment.Left);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pictureBox_Image = new System.Windows.Forms.PictureBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.button_NextImage = new System.Windows.Forms.Button();
			this.button_PrevImage = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.listView_Frames = new System.Windows.Forms.ListView();
			this.listView_WarningInfo = new System.Windows.Forms.ListView();
			this.panel_Left = new System.Windows.Forms.Panel();
			this.panel_Warnings = new System.Windows.Forms.Panel();
			this.panel_Images = new System.Windows.Forms.Panel();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.panel_Controls = new System.Windows.Forms.Panel();
			this.panel_Left.SuspendLayout();
			this.panel_Warnings.SuspendLayout();
			this.panel_Images.SuspendLayout();
			this.panel_Controls.SuspendLayout();
			this.SuspendLayout();
			// pictureBox_Image
			this.pictureBox_Image.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox_Image.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox_Image.Location = new System.Drawing.Point(0, 40);
			this.pictureBox_Image.Name = "pictureBox_Image";
			this.pictureBox_Image.Size = new System.Drawing.Size(392, 262);
			this.pictureBox_Image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox_Image.TabIndex = 3;
			this.pictureBox_Image.TabStop = false;
			// splitter1
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(216, 302);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(400, 8);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// button_NextImage
			this.button_NextImage.Location = new System.Drawing.Point(120, 0);
			this.button_NextImage.Name = "button_NextImage";
			this.button_NextImage.Size = new System.Drawing.Size(104, 24);
			this.button_NextImage.TabIndex = 7;
			this.button_NextImage.Text = "&Next Image";
			this.button_NextImage.Click += new System.EventHandler(this.button_NextImage_Click);
			// button_PrevImage
			this.button_PrevImage.Location = new System.Drawing.Point(0, 0);
			this.button_PrevImage.Name = "button_PrevImage";
			this.button_PrevImage.Size = new System.Drawing.Size(104, 24);
			this.button_PrevImage.TabIndex = 7;
			this.button_PrevImage.Text = "&Prev Image";
			this.button_PrevImage.Click += new System.EventHandler(this.button_PrevImage_Click);
			// textBox1
			this.textBox1.Enabled = false;
			this.textBox1.Location = new System.Drawing.Point(240, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(128, 20);
			this.textBox1.TabIndex = 8;
			this.textBox1.Text = "";
			// label1
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "Warnings and Errors";
			// splitter2
			this.splitter2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter2.Location = new System.Drawing.Point(216, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(8, 302);
			this.splitter2.TabIndex = 12;
			this.splitter2.TabStop = false;
			// listView_Frames
			this.listView_Frames.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView_Frames.HideSelection = false;
			this.listView_Frames.Location = new System.Drawing.Point(0, 0);
			this.listView_Frames.Name = "listView_Frames";
			this.listView_Frames.Size = new System.Drawing.Size(216, 478);
			this.listView_Frames.TabIndex = 13;
			this.listView_Frames.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_Frames_MouseDown);
			this.listView_Frames.SelectedIndexChanged += new System.EventHandler(this.listView_Frames_SelectedIndexChanged);
			// listView_WarningInfo
			this.listView_WarningInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView_WarningInfo.Location = new System.Drawing.Point(0, 16);
			this.listView_WarningInfo.Name = "listView_WarningInfo";
			this.listView_WarningInfo.Size = new System.Drawing.Size(400, 152);
			this.listView_WarningInfo.TabIndex = 14;
			// panel_Left
			this.panel_Left.BackColor = System.Drawing.SystemColors.Control;
			this.panel_Left.Controls.Add(this.listView_Frames);
			this.panel_Left.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel_Left.Location = new System.Drawing.Point(0, 0);
			this.panel_Left.Name = "panel_Left";
			this.panel_Left.Size = new System.Drawing.Size(216, 478);
			this.panel_Left.TabIndex = 15;
			// panel_Warnings
			this.panel_Warnings.BackColor = System.Drawing.SystemColors.Control;
			this.panel_Warnings.Controls.Add(this.listView_WarningInfo);
			this.panel_Warnings.Controls.Add(this.label1);
            this.panel_Warnings.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel_Warnings.Location = new System.Drawing.Point(216, 310);
			this.panel_Warnings.Name = "panel_Warnings";
			this.panel_Warnings.Size = new System.Drawing.Size(400, 168);
			this.panel_Warnings.TabIndex = 16;
			// panel_Images
			this.panel_Images.BackColor = System.Drawing.SystemColors.Control;
			this.panel_Images.Controls.Add(this.pictureBox_Image);
			this.panel_Images.Controls.Add(this.splitter3);
			this.panel_Images.Controls.Add(this.panel_Controls);
			this.panel_Images.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel_Images.Location = new System.Drawing.Point(224, 0);
			this.panel_Images.Name = "panel_Images";
			this.panel_Images.Size = new System.Drawing.Size(392, 302);
			this.panel_Images.TabIndex = 17;
			// splitter3
			this.splitter3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter3.Location = new System.Drawing.Point(0, 32);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(392, 8);
			this.splitter3.TabIndex = 9;
			this.splitter3.TabStop = false;
			// panel_Controls
			this.panel_Controls.BackColor = System.Drawing.SystemColors.Control;
			this.panel_Controls.Controls.Add(this.textBox1);
			this.panel_Controls.Controls.Add(this.button_NextImage);
			this.panel_Controls.Controls.Add(this.button_PrevImage);
			this.panel_Controls.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel_Controls.Location = new System.Drawing.Point(0, 0);
			this.panel_Controls.Name = "panel_Controls";
			this.panel_Controls.Size = new System.Drawing.Size(392, 32);
			this.panel_Controls.TabIndex = 10;
			// BatchView
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(616, 478);
			this.Controls.Add(this.panel_Images);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel_Warnings);
			this.Controls.Add(this.panel_Left);
			this.Name = "BatchView";
			this.Text = "BatchView";
            this.Load += new System.EventHandler(this.BatchView_Load);
			this.panel_Left.ResumeLayout(false);
			this.panel_Warnings.ResumeLayout(false);
			this.panel_Images.ResumeLayout(false);
			this.panel_Controls.ResumeLayout(false);
			this.ResumeLayout(false);

        }
		#endregion

        private void BatchView_Load(object sender, System.EventArgs e)
        {

        }

		private void button_PrevImage_Click(object sender, System.EventArgs e)
		{
			// Prev steps back only from index 1 or higher, so index 0 and the initial -1 stay
			// where they are.
			if( _iImageIndex > 0 && _iImageIndex <=_BatchDoc.FrameBufferList.Count)
			{
				_iImageIndex--;
				LoadRemoteImage(_iImageIndex);
			}
		}

		private void button_NextImage_Click(object sender, System.EventArgs e)
		{
			// With _iImageIndex at -1 this loads index 0; at the last image nothing happens, e.g.
			// with 3 images and index 2, 3 < 3 is false.
			if(_iImageIndex+1 < _BatchDoc.FrameBufferList.Count)
			{
				_iImageIndex++;
				LoadRemoteImage(_iImageIndex);
			}
		}


        /// <summary>
        /// Reads the header at index, decodes its pixels into a 32-bit buffer, and shows the image
        /// and its capture time. The index becomes current only after all of that succeeds. Any
        /// exception, such as an index out of range or a missing file, is reported in an error box
        /// and not thrown.
        /// </summary>
        public void LoadRemoteImage(int index)
        {
			try
            {
                RemoteImage image = (RemoteImage)_BatchDoc.FrameBufferList[index];
                // Images whose pixels at 4 bytes each would exceed 132,710,400 bytes are refused
                // before the buffer is allocated, and the shown image stays as it was.
                if (image.width * image.height * 4 > 132710400)
                {
                    PixMessageBox.Error(Loc.Get("SizeExceeds"), "");
                    return;
                }

                // Any pixel the tile loop below does not write stays 0.
                uint[] data = new uint[image.width * image.height];
                if (_BatchDoc.bRemoteImages)
                {
                }
                else
                {
                    // Every frame is read from one file, the document's base name with "00.dat"
                    // appended; each image starts at its own fileOffset in it.
                    string syACM = String.Format(_BatchDoc.BaseImageName + "00" + ".dat");
                    Stream syACM_stream = File.Open(syACM, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // Returns with no message when the file is shorter than fileOffset + width *
                    // height, leaving the previous image on screen.
                    if (syACM_stream.Length < (image.fileOffset + image.width * image.height))
                    {
                        syACM_stream.Close();
						return;
                    }
                    BinaryReader syACM_br = new BinaryReader(syACM_stream);  
                    syACM_br.BaseStream.Position = image.fileOffset;
                   

                    // The file stores the pixels as a 4 x 4 grid of tiles, left to right and then
                    // top to bottom, each tile row by row; the loops place them into a row-major
                    // buffer. When width or height is not a multiple of 4, the columns or rows
                    // past 4 * tileWidth or 4 * tileHeight are not read and remain 0.
                    int tileWidth = image.width / 4;
                    int tileHeight = image.height / 4;
                    for (int ty = 0; ty < 4; ty++)
                    {
                        for (int tx = 0; tx < 4; tx++)
                        {
                            // i is the row-major index of the tile's top-left pixel. Example:
                            // width 8 and height 8 give 2 x 2 tiles, so tile tx=1, ty=1 starts at
                            // 1*8*2 + 1*2 = 18, which is row 2, column 2.
                            int i = ty * image.width * tileHeight + tx * tileWidth;
                            for (int y = 0; y < tileHeight; y++)
                            {
                                for (int x = 0; x < tileWidth; x++)
                                    data[i + x] = syACM_br.ReadUInt32() ;
                                // Moves to the same column of the next image row inside this tile.
                                i += image.width;
                            }
                        }
                    }
                    syACM_stream.Close();
                }
                pictureBox_Image.Image = BitmapUtilities.CreateScaledBitmap(data, image.width, image.height, PixelFormat.Format32bppArgb, 1, 0xffffffff, 0xff000000);
				// The header time is shown in the same minutes-and-seconds form as the frame list.
				textBox1.Text = FrameListItem.GetTimeString(image.time);
                _iImageIndex = index;

            }
            catch (System.Exception ex)
            {
				PixMessageBox.Error("Failed to load image:\n" + ex.ToString(), "") ;
            }	

        }//end LoadRemoteImage

        /// <summary>
        /// Refills the warnings list from one frame. The sort reorders data.arWarnings in place, so
        /// the frame keeps the priority-then-EventID order afterwards.
        /// </summary>
        private void SetNewWarningInfo(BatchCaptureData data)
		{
            //remove all items from list
            listView_WarningInfo.Items.Clear();
            //sort items by priority
            data.arWarnings.Sort(new BatchCaptureData.BatchComparator());
            foreach (WarningItem warning in data.arWarnings)
            {
                // The first column holds only the priority; the second holds the full
                // GetWarningString text, which also begins with the priority.
                ListViewItem priorityItem = new ListViewItem(warning.Priority.ToString());
                priorityItem.SubItems.Add(BatchCaptureData.GetWarningString(warning));
                listView_WarningInfo.Items.Add(priorityItem);
            }

		}

		private void listView_Frames_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Only FrameListItem rows carry BatchCaptureData; any other row, or an empty
			// selection, leaves the previous warnings shown.
			if (listView_Frames.SelectedItems.Count > 0 && listView_Frames.SelectedItems[0] is FrameListItem)
			{
				SetNewWarningInfo(((FrameListItem)listView_Frames.SelectedItems[0]).data);
			}
		}

		/// <summary>
		/// Both mouse actions work on the first selected row.
		/// </summary>
		private void listView_Frames_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			switch(e.Button)
			{
				case MouseButtons.Left:
					// A double (or more) left click maps the frame's timestamp through
					// GetNearestImage to an index into FrameBufferList, which LoadRemoteImage
					// shows and makes current.
					if (e.Clicks > 1)
					{
						if (listView_Frames.SelectedItems.Count > 0 && listView_Frames.SelectedItems[0] is FrameListItem)
						{
							LoadRemoteImage(_BatchDoc.GetNearestImage(((FrameListItem)listView_Frames.SelectedItems[0]).data.timestamp));
						}
					}
					break;
				case MouseButtons.Right:
					// Right-click asks for confirmation with Yes as the default, and passes the
					// frame data to _BatchDoc.OpenData only on Yes.
					if (listView_Frames.SelectedItems.Count > 0 && listView_Frames.SelectedItems[0] is FrameListItem)
					{
						if (PixMessageBox.YesNo(Loc.Get("OpenFrameData"), System.Windows.Forms.DialogResult.Yes) == System.Windows.Forms.DialogResult.Yes)
						{
							_BatchDoc.OpenData(((FrameListItem)listView_Frames.SelectedItems[0]).data);
						}
					}
					break;
				default:
					break;
			}
		
		}


	}//BatchView class

    public partial class BatchCaptureData
    {
		private uint[] _data;
		/// <summary>
		/// Treated as milliseconds, since FrameListItem passes it to GetTimeString.
		/// </summary>
		private uint _timestamp;
		[System.CLSCompliant(false)]
		public uint[] data{ get{ return _data; } set{ _data = value; } }
		[System.CLSCompliant(false)]
		public uint timestamp{ get{ return _timestamp; } set{ _timestamp = value; } }
		/// <summary>
		/// Holds WarningItem objects; BatchComparator throws on any other type, so sorting a list
		/// that contains one fails.
		/// </summary>
		public System.Collections.ArrayList arWarnings;

		public BatchCaptureData()
		{
			arWarnings = new ArrayList();
		}

        /// <summary>
        /// Formats one warning as "priority: text @ prim call eventID" with a trailing newline.
        /// </summary>
        public static string GetWarningString(WarningItem warning)
        {
			return String.Format("{0}: {1} @ prim call {2}\n", warning.Priority, warning.Text, warning.EventID);
		}

        /// <summary>
        /// Passes this frame's own warning list to the one-argument GetInfo overload.
        /// </summary>
        public WarningInfo GetInfo() { return GetInfo(arWarnings ); }

		public class BatchComparator : System.Collections.IComparer
		{
			// Sorts items by their priority from the WarningItem class.
			// If they are the same priority, then it sorts by eventID.
			int System.Collections.IComparer.Compare(Object x, Object y)
			{
				int compareResult;
				// Arguments that are not WarningItem throw ArgumentException and are not ordered.
				if (x is WarningItem && y is WarningItem)
				{
					// Both keys sort ascending: items with (Priority, EventID) of (2, 7), (1, 9),
					// (1, 3) come out as (1, 3), (1, 9), (2, 7).
					compareResult = ((WarningItem)x).Priority.CompareTo(((WarningItem)y).Priority);
					if (compareResult != 0)
					{
						return compareResult;
					}
					else
					{
						return ((WarningItem)x).EventID.CompareTo(((WarningItem)y).EventID);
					}
				}
				else
				{
					throw new ArgumentException("invalid obj types");
				}
			}
		}

        /// <summary>
        /// Summary returned by GetInfo. NumFatal starts null, and FrameListItem treats null as zero
        /// errors.
        /// </summary>
        public class WarningInfo
        {
            public string[] FatalStr;
            public int[] NumFatal;

            public WarningInfo()
            {
                NumFatal = null;
            }
        }

    }//BatchCaptureData class


    /// <summary>
    /// Summary description for FrameListItem.
    /// </summary>
    public class FrameListItem : ListViewItem
    {
        public BatchCaptureData data;

        /// <summary>
        /// Builds a list row for one frame: the text is its timestamp as time, and one sub-item
        /// holds the total of the NumFatal counts as the error column.
        /// </summary>
        public FrameListItem(BatchCaptureData ItemData)
        {
            data = ItemData;
            this.Text = GetTimeString(data.timestamp);
            if (data == null)
                return;

            int numErrors = 0;
            BatchCaptureData.WarningInfo info = data.GetInfo();
            // A null NumFatal counts as 0 errors; otherwise all entries are added, e.g. {2, 0, 3}
            // gives 5.
            if (info.NumFatal != null)
            {
                foreach (int n in info.NumFatal)
                    numErrors += n;
            }
            this.SubItems.Add(numErrors.ToString());
        }

        /// <summary>
        /// Drops the milliseconds by integer division. It prints seconds alone below one minute and
        /// minutes plus seconds otherwise. Example: 59999 gives "59s"; 125000 gives 125 seconds,
        /// printed "2m 5s".
        /// </summary>
        [System.CLSCompliant(false)]
        public static String GetTimeString(uint ms)
        {
            UInt32 seconds = ms / 1000;
            if (seconds < 60)
                return seconds.ToString() + "s";
            return (seconds / 60) + "m " + (seconds % 60) + "s";
        }
    }

	/// <summary>
	/// Summary description for RemoteImage.
	/// </summary>
	public class RemoteImage
	{
		public int width;
		public int height;
		[System.CLSCompliant(false)]
		public uint time, format, fileOffset;

        /// <summary>
        /// Reads a 16-byte header starting at the reader's current position.
        /// </summary>
        public RemoteImage(BinaryReader br) {
            Read(br);
        }

        public void Read(BinaryReader br)
        {
            // Reads four 32-bit words in order: time, format, packed dimensions and file offset.
            // Each passes through OpcodeInfo.EndianSwap before use.
            time = OpcodeInfo.EndianSwap(br.ReadUInt32());
            format = OpcodeInfo.EndianSwap(br.ReadUInt32());
            uint dims = OpcodeInfo.EndianSwap(br.ReadUInt32());
            // Width is the low 16 bits of dims and height the high 16 bits, so each is at most
            // 65535. Example: dims 0x02D00500 gives width 0x500 = 1280 and height 0x2D0 = 720.
            width = (int)(dims & 0xffff);
            height = (int)((dims >> 16) & 0xffff);
            fileOffset = OpcodeInfo.EndianSwap(br.ReadUInt32());
        }
    }


    /// <summary>
    /// Base class that encapsulates an unsaved user data file, possibly with multiple site views.
    /// Contains a reference to the data to be displayed, but not any information about how
    /// the data will be displayed.
    /// </summary>
    public class PixDoc
    {
        private bool _IsDirty;
        private string _FullName;
        private string _ShortName;

        private MainWindow _Parent;
        /// <summary>
        /// The views showing this document. The Create methods add to it and View_Closed removes
        /// each closed view.
        /// </summary>
        private System.Collections.ArrayList _ViewList = new System.Collections.ArrayList();
        private uint[] _RawData;
        /// <summary>
        /// Set once a close is under way; View.ClosingHandler checks it so that anchor views closed
        /// by CloseAllViews do not start a second CloseDocument.
        /// </summary>
        private bool _IsClosing;
        /// <summary>
        /// When true, CloseDocument deletes the file at _FullName.
        /// </summary>
        private bool _NeedsRename;

        public System.Collections.ArrayList ViewList{ get{ return _ViewList; } }
        public bool IsDirty{ get{ return _IsDirty; } set{ _IsDirty = value; } }
        public string FullName{ get{ return _FullName; } set{ _FullName = value; } }
        public string ShortName{ get{ return _ShortName; } set{ _ShortName = value; } }
        public long RawDataSize{ get { return _RawData.Length; } }
        protected MainWindow Parent{ get{ return _Parent; } set{ _Parent = value; } }
        public bool IsClosing{ get{ return _IsClosing; } }
        public bool NeedsRename{ get{ return _NeedsRename; } set{ _NeedsRename = value; } }
        [System.CLSCompliant(false)]
        public uint[] RawData { get { return _RawData; } set { _RawData = value; } }


        public PixDoc(MainWindow mainWin)
        {
            _IsDirty = false;
            _IsClosing = false;
            _Parent = mainWin;
            _NeedsRename = false;
        }

        [System.CLSCompliant(false)]
        public void SetRawData(uint[] rawData) {
            _RawData = rawData;
        }
        
        [System.CLSCompliant(false)]
        public uint[] GetRawData() { 
            return _RawData; 
        }

        /// <summary>
        /// Stores the full path and the file name without folder or extension, e.g. a path ending
        /// in capture.pix2 gives ShortName capture.
        /// </summary>
        public void SetDocumentName(String fileName)
        {
            _FullName = fileName;
            _ShortName = Path.GetFileNameWithoutExtension(_FullName);
        }

        /// <summary>
        /// The base versions of save, export and open do nothing.
        /// </summary>
        public virtual void SaveDocument(String fileName)
        { }

        public virtual void ExportToCSV(StreamWriter outStream, bool leavesOnly)
        {
        }

        public virtual void OpenDocument(String fileName)
        {
        }

        /// <summary>
        /// Returns true when the document closed and false when the user cancelled. A dirty
        /// document first activates its anchor views and asks Yes/No/Cancel. When the main window
        /// disables confirmation, No (discard) is assumed. Yes opens a save dialog; cancelling it
        /// stops the close, and OK saves first.
        /// </summary>
        public virtual bool CloseDocument(bool appIsExiting)
        {
            DialogResult dialogRetn;
            bool proceedClosing = true;

            if (_IsDirty == true && proceedClosing == true)
            {
                foreach (View allViews in _ViewList)
                {
                    if (allViews.IsAnchorView)
                        allViews.Activate();
                }

                dialogRetn = DialogResult.No;
                if (!_Parent.NoConfirm && !_Parent.DisableSaveWarning)
                {
                    dialogRetn = PixMessageBox.YesNoCancel(Loc.Get("FileHasBeenModified") + ShortName + "?", DialogResult.No);
                }
                if (dialogRetn == DialogResult.Yes)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "PIX Files (*.pix2)|*.pix2|All Files (*.*)|*.*";
                    saveFileDialog.DefaultExt = ".pix2";
                    DialogResult result = saveFileDialog.ShowDialog(_Parent);
                    // A dialog result other than OK or Cancel neither saves nor stops the close.
                    if (result == DialogResult.OK)
                    {
                        SaveDocument(saveFileDialog.FileName);
                    }
                    else if (result == DialogResult.Cancel)
                        proceedClosing = false;
                }
                else if (dialogRetn == DialogResult.Cancel)
                    proceedClosing = false;
            }
			
            // Closing order: mark as closing, close every view, delete the file if it needs
            // renaming, then for a GpuDoc drop the Pixie connection if this is the connected
            // document.
            if (proceedClosing == true)
            {
                // in case of reentrancy, mark the doc as closing and don't allow it to close twice.
                _IsClosing = true;

                CloseAllViews();

                if (_NeedsRename && _FullName != null)
                {
                    File.Delete(_FullName);
                }

                // An exact type check, so a class derived from GpuDoc does not take this branch.
                if (this.GetType() == typeof(GpuDoc))
                {
                    if (_Parent.Pixie.IsConnected && _Parent.Pixie.GpuDoc == this)
						_Parent.Pixie.ClosePixie();
                }

                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Each Create method builds one view over this document and adds it to the view list
        /// before showing it, so the view takes part in later broadcasts and in CloseAllViews.
        /// </summary>
        public void CreateTabView(System.Windows.Forms.TabPage tabPage, Pix.DetachableTabControl tabControl)
        {
            View newView = new TabView(tabPage, tabControl, this, _Parent);
            newView.Size = tabControl.Size;
            _ViewList.Add(newView);
            newView.Show();
        }

        public void CreateRawView()
        {
            View newView = new RawView(this, _Parent);
            _ViewList.Add(newView);
            newView.Show();
        }

        public void CreateCrashDumpView()
        {
            View newView = new CrashDumpView(this, _Parent);
            _ViewList.Add(newView);
            newView.Show();
        }

        public void CreateProfileView()
        {
            View newView = new ProfileView(this, _Parent);
            _ViewList.Add(newView);
            newView.Show();
        }

        public void CreateFrameView()
        {
            FrameView newView = new FrameView(this, _Parent);
            _ViewList.Add(newView);
            newView.Show();
            // FrameView and ThreadView also get AfterShow, called only after Show.
            newView.AfterShow();
        }

        public void CreateThreadView()
        {
            ThreadView newView = new ThreadView(this, _Parent);
            _ViewList.Add(newView);
            newView.Show();
            newView.AfterShow();
        }

        public void CreateSysMonView(object initBlock)
        {
            View newView = new SysMonView(this, _Parent, initBlock);
            _ViewList.Add(newView);
            newView.Show();
        }

        /// <summary>
        /// Builds a plain View filled with a DebuggerPanel, which is given the whole trace file as
        /// JSON text and the preferences. A read failure throws before the view is added to the
        /// list.
        /// </summary>
        public void CreateDebuggerView(string traceFile, IDebuggerPreferences prefs)
        {
            View newView = new View(this, _Parent);
            newView.Text = string.Format("Debug {0}", traceFile);

            DebuggerPanel panel = new DebuggerPanel();
            panel.Dock = DockStyle.Fill;
            newView.Controls.Add(panel);

            string json = System.IO.File.ReadAllText(traceFile);
            panel.SetTrace(json, prefs);

            _ViewList.Add(newView);
            newView.Show();
            newView.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Works on a copy because each view's Closed handler removes it from ViewList while the
        /// loop runs.
        /// </summary>
        public void CloseAllViews()
        {
            foreach (View view in ViewList.ToArray())   // once each: Mono raises no Closed for a Close() inside the view's own Closing
                view.Close();
        }

        public void UpdateAllWindowText()
        {
            foreach (View view in _ViewList)
            {
                view.SetWindowText();
            }
        }

        /// <summary>
        /// Repaints every view except sender at once, Invalidate followed by Update.
        /// </summary>
        public void UpdateAllViews(View sender, string data)
        {
            foreach (View view in _ViewList)
            {
                if (view.Equals(sender))
                    continue;
                view.Invalidate();
                view.Update();
            }
        }

        public void DeleteContents()
        {
            // A null sender equals no view, so every view repaints.
            UpdateAllViews(null, null);
        }

        public void GotoEvent(int eventNumber)
        {
            // Each view gets the event number; View.GotoEvent does nothing unless overridden.
            foreach (View view in _ViewList)
            {
                view.GotoEvent(eventNumber);
            }
        }
    } // PixDoc class
} // namespace 
