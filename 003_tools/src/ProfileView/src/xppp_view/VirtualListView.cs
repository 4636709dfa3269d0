using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace talrolor
{
	/// <summary>
	/// Represents a Win32 list view control that uses the virtual list feature. Virtual list
	/// views do NOT store data locally but instead ask for data when it's needed for display.
	/// They scale extremely well and are useful for situations where there's a lot of information
	/// to show.
	/// </summary>
	public class VirtualListView : System.Windows.Forms.ListView {
		#region constructor

		public VirtualListView() {
			View = View.Details;
			Sorting = SortOrder.None;
			SetStyle(ControlStyles.DoubleBuffer, true);
			// Mono's list view never sends LVN_GETDISPINFO: fill the rows through VirtualMode instead
			VirtualMode = true;
			RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(OnRetrieveVirtualItem);
		}

		// in VirtualMode the item collection can't be cleared: having no rows is an item count of 0
		class VirtualItemCollection : ListViewItemCollection {
			VirtualListView _owner;
			public VirtualItemCollection(VirtualListView owner) : base(owner) { _owner = owner; }
			public override void Clear() { _owner.ItemCount = 0; }
		}

		/// <summary>
		/// Each access returns a new wrapper. Only Clear is changed, and it sets ItemCount to 0
		/// instead of removing items.
		/// </summary>
		public new ListViewItemCollection Items {
			get { return new VirtualItemCollection(this); }
		}

		/// <summary>
		/// Column 0 supplies the item text and columns 1 to Count-1 the subitems. GetItemText
		/// invokes QueryItemText directly, so a handler must be attached before any row is shown.
		/// </summary>
		private void OnRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e) {
			ListViewItem item = new ListViewItem(GetItemText(e.ItemIndex, 0));
			for (int i = 1; i < Columns.Count; i++) {
				item.SubItems.Add(GetItemText(e.ItemIndex, i));
			}
			// The image is requested for subitem 0 only.
			if (QueryItemImage != null) {
				int imageIndex;
				QueryItemImage(e.ItemIndex, 0, out imageIndex);
				item.ImageIndex = imageIndex;
			}
			e.Item = item;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Sends a message to the list control to select the item at the specified index
		/// </summary>
		/// <param name="index">Index of the item to select, 0 based.</param>
		/// <param name="selected">Whether to select the item or not.</param>
		public void SelectItem(int index, bool selected) {
			SelectItem(this.Handle, index, selected);
		}

		/// <summary>
		/// Sends a message to the list control with the specified window handle
		/// to select the item at the specified index
		/// </summary>
		/// <param name="handle">Handle of the window to receive the message</param>
		/// <param name="index">Index of the item to select, 0 based</param>
		/// <param name="selected">Whether to select the item or not</param>
		public static void SelectItem(IntPtr handle, int index, bool selected) {
			// This is static so it can act on any window handle. Control.FromHandle yields null
			// for a handle with no managed control, which then takes the message path below.
			ListView list = Control.FromHandle(handle) as ListView;
			if (list != null && list.VirtualMode) {
				// the selection of a VirtualMode list is kept by the control itself (index -1: every item)
				if (index != -1) {
					if (selected) list.SelectedIndices.Add(index); else list.SelectedIndices.Remove(index);
				} else if (!selected) {
					list.SelectedIndices.Clear();
				} else {
					// Selecting every item adds indices one at a time, so the cost grows with
					// VirtualListSize.
					for (int i = 0; i < list.VirtualListSize; i++) list.SelectedIndices.Add(i);
				}
				return;
			}
			// buffer starts at Zero so the finally block frees only memory that was actually
			// allocated.
			IntPtr buffer = IntPtr.Zero;
			try {
				// The state mask covers both bits, so deselecting also removes the focus.
				uint state = selected ? (uint)(LVIS_SELECTED | LVIS_FOCUSED) : 0u;

				Win32APIs.LVITEM lvItem = new Win32APIs.LVITEM();
				lvItem.mask = LVIF_STATE;
				lvItem.iItem = index;
				lvItem.iSubItem = 0;
				lvItem.state = state;
				lvItem.stateMask = LVIS_SELECTED | LVIS_FOCUSED;
				
				// get a buffer large enough to hold it and copy the managed structures to the buffer
				buffer = Marshal.AllocHGlobal(Marshal.SizeOf(lvItem.GetType()));
				Marshal.StructureToPtr(lvItem, buffer, true);

				// send message to the control updating it's selected state
				Win32APIs.SendMessage(handle, LVM_SETITEMSTATE, index, buffer.ToInt32());
			} catch (Exception ex) {
				System.Diagnostics.Trace.WriteLine("VirtualListView.SetItemState error=" + ex.Message);
				throw ex;
			} finally {
				// destroy the buffer
				if (buffer != IntPtr.Zero) {
					Marshal.FreeHGlobal(buffer);
				}
			}
		}

		#endregion

		#region object overrides
		protected override System.Windows.Forms.CreateParams CreateParams {
			get {
				CreateParams p = base.CreateParams;
				// LVS_OWNERDATA is applied to the window at creation, alongside VirtualMode set in
				// the constructor.
				p.Style |= LVS_OWNERDATA;
				return p;
			}
		}
		#endregion

		#region Events
		public delegate void QueryItemTextHandler(int item, int subItem, out string text);
		public delegate void QueryItemHandler(int index, out ListViewItem item);
		public delegate void QueryItemImageHandler(int item, int subItem, out int imageIndex);
		public delegate void QueryItemIndentHandler(int item, out int itemIndent);

		/// <summary>
		/// Raised when the control needs text for an item/subitem
		/// </summary>
		[Category("Data")] 
		public event QueryItemTextHandler QueryItemText;

		/// <summary>
		/// Raised when the control needs the image index for an item/subitem
		/// </summary>
		[Category("Data")] 
		public event QueryItemImageHandler QueryItemImage;

		/// <summary>
		/// Raised when the control needs the indentation level for an item/subitem
		/// </summary>
		[Category("Data")] 
		public event QueryItemIndentHandler QueryItemIndent;

		/// <summary>
		/// Raised when the control needs the ListViewItem for an item at an index
		/// </summary>
		[Category("Data")] 
		public event QueryItemHandler QueryItem;
		#endregion

		#region properties
		private int _itemCount = 0;
		/// <summary>
		/// Gets or sets the number of items that are displayed in the List view. Your VirtualListView
		/// will be populated with fake ListViewItems after setting this property.
		/// </summary>
		[Category("Behavior")]
		public int ItemCount {
			get{
				return _itemCount;
			}
			set {
				// The count and VirtualListSize are stored before the handle check. If no handle
				// exists yet, OnHandleCreated sends the stored count later. The extended styles
				// are only ever added, and a message is sent only when one of them is missing.
				this._itemCount = value;
				VirtualListSize = value;
				if(!IsHandleCreated)
					return;

				this.SetVirtualItemCount();

				int result =
					Win32APIs.SendMessage(Handle, LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0);

				if((result & LVS_EX_INFOTIP)==0 || 
					(result & LVS_EX_DOUBLEBUFFER)==0) {
					result = result | LVS_EX_INFOTIP | LVS_EX_DOUBLEBUFFER;
					Win32APIs.SendMessage(
						Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, 0, result);
				}
			
			}
		}

		
		private static ImageList headerImage;
		/// <summary>
		/// The image list to display in the header
		/// </summary>
		private static ImageList HeaderImage {
			get {
				// The image list is created once and shared by all instances. Its index 0 is the
				// ascending arrow and index 1 the descending arrow, which ShowHeaderIcon relies
				// on.
				if (headerImage == null) {
					headerImage = new ImageList();
					headerImage.ImageSize = new Size(9, 9);
					headerImage.TransparentColor = Color.Magenta;
					headerImage.Images.Add(GetArrowBitmap(SortOrder.Ascending));
					headerImage.Images.Add(GetArrowBitmap(SortOrder.Descending));
				}
				return headerImage;
			}
		}

		/// <summary>
		/// Draws the sort arrow for the given order on a magenta background
		/// </summary>
		private static Bitmap GetArrowBitmap(SortOrder order) {
			// The magenta fill matches TransparentColor, so only the triangle is drawn. The
			// ascending point at -1 is clipped by the 9x9 bitmap.
			Bitmap bmp = new Bitmap(9, 9);
			Graphics gfx = Graphics.FromImage(bmp);
			using (SolidBrush brush = new SolidBrush(SystemColors.ControlDark)) {
				gfx.FillRectangle(Brushes.Magenta, 0, 0, 9, 9);
				if (order == SortOrder.Ascending) {
					gfx.FillPolygon(brush, new Point[] { new Point(4, 1), new Point(-1, 7), new Point(9, 7) });
				}
				else if (order == SortOrder.Descending) {
					gfx.FillPolygon(brush, new Point[] { new Point(0, 2), new Point(9, 2), new Point(4, 7) });
				}
			}
			gfx.Dispose();
			return bmp;
		}

		private bool headerImageSet = false;
		/// <summary>
		/// Use this to execute code in the HeaderImage property only once and only when
		/// the window handle is created
		/// </summary>
		private void SetHeaderImageList() {
			// The flag limits attaching the header image list to once per control instance.
			if (!headerImageSet) {
				headerImageSet = true;
				IntPtr headerHandle = (IntPtr)Win32APIs.SendMessage(Handle, LVM_GETHEADER, 0, 0);
				SendHeaderImageListMessage(headerHandle, HDM_SETIMAGELIST, 0, HeaderImage.Handle);
			}
		}

		/// <summary>
		/// Gets or sets the view mode you'd like to use for this list
		/// </summary>
		public new View View {
			get{ return base.View; }
			set {
				// Only non-icon views reach the base property.
				if(value== System.Windows.Forms.View.LargeIcon || 
					value==System.Windows.Forms.View.SmallIcon) {
					throw new System.ArgumentException(
						"Icon views are invalid for virtual ListViews", "View");
				}

				base.View = value;
			}
		}
		#endregion properties

		#region Win32 Constants/Structures
		#region List view constants
		#region Styles
		private const int LVS_OWNERDATA = 0x1000; 
		private const int LVS_EX_INFOTIP = 0x400;
		private const int LVS_EX_DOUBLEBUFFER = 0x10000;
		#endregion
		#region Messages
		private const int LVM_FIRST = 0x1000;
		private const int LVM_SETBKCOLOR = LVM_FIRST + 1;	
		private const int LVM_GETBKCOLOR = LVM_FIRST + 0;	
		private const int LVM_REDRAWITEMS = LVM_FIRST + 21; 
		private const int LVM_GETCOUNTPERPAGE = LVM_FIRST + 40;
		private const int LVM_GETITEMPOSITION = (LVM_FIRST+16);
		private const int LVM_ARRANGE = (LVM_FIRST+22);
		private const int LVM_HITTEST = (LVM_FIRST+18);
		private const int LVM_ENSUREVISIBLE = (LVM_FIRST+19);
		private const int LVM_ENABLEGROUPVIEW = (LVM_FIRST+157);
		private const int LVM_INSERTGROUP = (LVM_FIRST+145);
		private const int LVM_INSERTGROUPSORTED = (LVM_FIRST+158);
		private const int LVM_REMOVEALLGROUPS = (LVM_FIRST+160);
		private const int LVM_SETGROUPINFO = (LVM_FIRST+147);
		private const int LVM_SETINSERTMARK = (LVM_FIRST+166);
		private const int LVM_ISITEMVISIBLE = (LVM_FIRST + 182);
		private const int LVM_SETVIEW = (LVM_FIRST + 142);
		private const int LVM_SETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 54);
		private const int LVM_GETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 55);
		private const int LVM_GETITEMCOUNT = (LVM_FIRST + 4);
		private const int LVM_GETITEMRECT	= (LVM_FIRST + 14);
		private const int LVM_GETHEADER = (LVM_FIRST + 31);
		private const int LVM_SETITEMSTATE = (LVM_FIRST + 43);
		private const int LVM_SETITEMCOUNT = (LVM_FIRST + 47);
		#endregion
		#region Notifications
		private const int OCM_NOTIFY = 0x204E;
		private const int LVN_GETDISPINFO = -177;
		private const int LVN_BEGINDRAG = -109;
		private const int LVN_BEGINRDRAG = -111;
		#endregion
		#region Column Constants
		private const int LVCF_FMT = 0x1;
		private const int LVCF_WIDTH = 0x2;
		private const int LVCF_TEXT = 0x4;
		private const int LVCF_SUBITEM = 0x8;
		private const int LVCF_IMAGE = 0x10;
		private const int LVCF_ORDER = 0x20;

		private const int LVCFMT_LEFT = 0x0;
		private const int LVCFMT_RIGHT = 0x1;
		private const int LVCFMT_CENTER = 0x2;
		private const int LVCFMT_JUSTIFYMASK = 0x3;
		private const int LVCFMT_IMAGE = 0x800;
		private const int LVCFMT_BITMAP_ON_RIGHT = 0x1000;
		private const int LVCFMT_COL_HAS_IMAGES = 0x8000;

		private const int LVCFMT_LINE_BREAK = 0x100000;
		private const int LVCFMT_FILL = 0x200000;
		private const int LVCFMT_WRAP = 0x400000;
		private const int LVCFMT_NO_TITLE = 0x800000;
		private const int LVCFMT_TILE_PLACEMENTMASK = (LVCFMT_LINE_BREAK | LVCFMT_FILL);
		private const int LVCFMT_SPLITBUTTON = 0x1000000;

		private const int LVM_GETTOOLTIPS = (LVM_FIRST + 78);
		#endregion
		#region List item constants
		private const int LVIF_TEXT = 0x1;
		private const int LVIF_IMAGE = 0x2;
		private const int LVIF_PARAM = 0x4;
		private const int LVIF_STATE = 0x8;
		private const int LVIF_INDENT = 0x10;
		private const int LVIF_NORECOMPUTE = 0x00000800;

		private const int LVIS_FOCUSED = 0x0001;
		private const int LVIS_SELECTED = 0x0002;
		private const int LVIS_CUT = 0x0004;
		private const int LVIS_DROPHILITED = 0x0008;
		private const int LVIS_GLOW = 0x0010;
		private const int LVIS_ACTIVATING = 0x0020;
		private const int LVIS_OVERLAYMASK = 0x0F00;
		private const int LVIS_STATEIMAGEMASK = 0xF000;
		#endregion
		#region ICON/INFO tip constants
		private const int LVSIL_NORMAL = 0;
		private const int LVSIL_SMALL = 1;
		private const int LVSIL_STATE = 2;
		#endregion
		#region Column header constants
		private const int HDM_FIRST = 0x1200;
		private const int HDM_GETITEM = HDM_FIRST + 11;
		private const int HDM_SETITEM = HDM_FIRST + 12;
		private const int HDM_INSERTITEM = (HDM_FIRST + 10);
		private const int HDM_LAYOUT = (HDM_FIRST + 5);
		private const int HDM_SETIMAGELIST = (HDM_FIRST + 8);
		
		private const int HDFT_ISSTRING = 0x0000;
		private const int HDFT_ISNUMBER = 0x0001;

		private const int HDF_LEFT = 0x0000;
		private const int HDF_RIGHT = 0x0001;
		private const int HDF_CENTER = 0x0002;
		private const int HDF_JUSTIFYMASK = 0x0003;

		private const int HDF_IMAGE = 0x0800;
		private const int HDF_BITMAP_ON_RIGHT = 0x1000;
		private const int HDF_STRING = 0x4000;

		private const int HDF_SORTUP = 0x0400;
		private const int HDF_SORTDOWN = 0x0200;

		private const int HDI_WIDTH = 0x0001;
		private const int HDI_HEIGHT = HDI_WIDTH;
		private const int HDI_FORMAT = 0x0004;
		private const int HDI_TEXT = 0x0002;
		private const int HDI_LPARAM = 0x0008;
		private const int HDI_IMAGE = 0x0020;
		private const int HDI_DI_SETITEM	= 0x0040;
		private const int HDI_ORDER = 0x0080;
		private const int HDI_FILTER = 0x0100;
		private const int HDI_BITMAP = 0x0010;

		private const int HDPF_USEHIDDEN = 1;
		#endregion
		#region List header constants
		#region List item
		struct HDITEM {
			public int mask;
			public int cxy;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string pszText;
			public IntPtr hbm;
			public int cchTextMax;
			public int fmt;
			public int lParam;
			public int iImage;
			public int iOrder;
		};
		#endregion
		#endregion
		#region Win32 imports
		[DllImport("user32", EntryPoint="SendMessage")] 
		static extern IntPtr SendHeaderItemMessage(IntPtr handle, int msg, int wParam,ref  HDITEM lParam);
		[DllImport("user32", EntryPoint="SendMessage")] 
		static extern IntPtr SendHeaderImageListMessage(IntPtr handle, int msg, int wParam, IntPtr lParam);
		#endregion
		#endregion
		#endregion

		#region properties
		protected override void WndProc(ref System.Windows.Forms.Message m) {
			bool eventHandled = false;

			switch(m.Msg) {
				// Invalidating without erasing makes the grid lines repaint after scrolling.
				case 0x115:		// vertical scroll
					// redraw the control so the grid lines stay intact
					if (GridLines) {
						Win32APIs.InvalidateRect(Handle, IntPtr.Zero, false);
					}
					break;
	
				// Reflected notifications handled here skip base.WndProc. Everything else goes to
				// the base, and exceptions from it are traced and swallowed, so a failing message
				// never propagates to the caller.
				case OCM_NOTIFY:		// reflected notifications
					Win32APIs.NMHDR hdr = (Win32APIs.NMHDR)m.GetLParam(typeof(Win32APIs.NMHDR));
					switch(hdr.code) {
						case LVN_GETDISPINFO:
							OnDispInfoNotice(ref m, false);
							eventHandled = true;
							break;
						case LVN_BEGINDRAG:
							OnBeginItemDrag(MouseButtons.Left, ref m);
							eventHandled = true;
							break;
						case LVN_BEGINRDRAG:
							OnBeginItemDrag(MouseButtons.Right, ref m);
							eventHandled = true;
							break;
						default:
							break;
					}
					break;
			}

			if (!eventHandled) {
				try {
					base.WndProc (ref m);
				}
				catch (Exception ex) {
					System.Diagnostics.Trace.WriteLine(String.Format(
						"Message {0} caused an exception: {1}", m, ex.Message));
				}
			}
		}
		#endregion
		#region event generators
		/// <summary>
		/// This throws when there is no QueryItem handler or the handler yields null.
		/// </summary>
		protected ListViewItem GetItem(int idx) {
			ListViewItem item = null;
			
			if(QueryItem != null) {
				QueryItem( idx, out item);
			}

			if(item == null) {
				throw new System.ArgumentException(
					"Cannot find item " + idx + " via QueryItem event");
			}

			return item;
		}

		/// <summary>
		/// Without a QueryItem handler, the drag event is raised with a null item.
		/// </summary>
		protected void OnBeginItemDrag(MouseButtons mouseButton, ref System.Windows.Forms.Message m) {
			Win32APIs.NMLISTVIEW nmlv =  (Win32APIs.NMLISTVIEW)m.GetLParam(typeof(Win32APIs.NMLISTVIEW));
			ListViewItem item = null;

			if(QueryItem != null) {
				QueryItem(nmlv.iItem, out item);
			}
			
			OnItemDrag(new ItemDragEventArgs(mouseButton, item));
		}
		#endregion
		#region standard events
		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated (e);

			// set the number of items and set the proper flags, otherwise LVN_GETDISPINFO
			// does not get fired.
			this.SetVirtualItemCount ();
		}
		
		/// <summary>
		/// ItemCount is reset while the handle still exists, so LVM_SETITEMCOUNT is still sent.
		/// Because _itemCount becomes 0, a recreated handle shows no rows until the count is set
		/// again.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e) {
			// be nice and clean up after ourselves..
			this.ItemCount = 0;

			base.OnHandleDestroyed (e);
		}
		#endregion
		#region misc
		public string GetItemText(int item, int subItem)
		{
			string text;
			QueryItemText(item, subItem, out text);
			return (text);
		}
		#endregion

		#region public members
		public new void EnsureVisible(int index) {
			base.EnsureVisible(index);
		}
		#endregion

		#region Win32 message handlers
		private void SetVirtualItemCount() {
			// This requires a created handle and sends the stored count, not VirtualListSize.
			Win32APIs.SendMessage(Handle, LVM_SETITEMCOUNT, this._itemCount, 0);
		}

		protected void OnDispInfoNotice(ref System.Windows.Forms.Message m, bool useAnsi) {
			Win32APIs.LVDISPINFO di =
				(Win32APIs.LVDISPINFO) m.GetLParam(typeof(Win32APIs.LVDISPINFO));

			if((di.item.mask & LVIF_TEXT) > 0 && QueryItemText != null) {
				string text = null;
				QueryItemText(di.item.iItem, di.item.iSubItem, out text);
				if(text != null) {
					try {
						// cchTextMax counts the terminator. With cchTextMax 8 and a 20-character
						// text, 7 characters plus '\0' are copied. Copy failures are swallowed and
						// leave the control's buffer as it was.
						int textLen = Math.Min(di.item.cchTextMax - 1, text.Length);
						char[] desChars = new char[textLen + 1];

						text.CopyTo(0, desChars, 0, textLen);
						desChars[textLen] = '\0';

						// fill the buffer.
						Marshal.Copy(desChars, 0, di.item.pszText, desChars.Length);
					}
					catch(System.Exception) {
						// not much we can do here..
					}
				}
			}

			// The structure is written back only for image or indent requests. Text goes straight
			// into the pszText buffer and needs no write-back.
			if((di.item.mask & LVIF_IMAGE) > 0) {
				int imageIndex = 0;

				if(QueryItemImage != null) {
					QueryItemImage(
						di.item.iItem, di.item.iSubItem, out imageIndex);
				}

				di.item.iImage = imageIndex;
				Marshal.StructureToPtr(di, m.LParam, false);
			}

			if((di.item.mask & LVIF_INDENT) > 0) {
				int itemIndent = 0;

				if(QueryItemIndent != null) {
					QueryItemIndent(di.item.iItem, out itemIndent);
				}

				di.item.iIndent = itemIndent;
				Marshal.StructureToPtr(di, m.LParam, false);
			}

			// The notification result is always 0.
			m.Result = new IntPtr(0);
		}
		#endregion

		#region internal methods

		#endregion
		private void ShowHeaderIcon(int columnIndex, SortOrder sortOrder) {
			if (!IsHandleCreated) {
				return;
			}

			SetHeaderImageList();

			// The header image list is attached before the range check, so even an out-of-range
			// column attaches it.
			if (columnIndex < 0 || columnIndex >= Columns.Count) {
				return;
			}

			// get the header control
			IntPtr headerHandle = (IntPtr)Win32APIs.SendMessage(Handle, LVM_GETHEADER, 0, 0);

			ColumnHeader column = Columns[columnIndex];

			// define the header item
			HDITEM hd = new HDITEM();
			hd.mask = HDI_IMAGE | HDI_FORMAT;

			HorizontalAlignment ha = column.TextAlign;
			if (ha == HorizontalAlignment.Left) {
				hd.fmt = (HDF_LEFT | HDF_STRING | HDF_BITMAP_ON_RIGHT);
			}
			else if (ha == HorizontalAlignment.Center) {
				hd.fmt = (HDF_CENTER | HDF_STRING | HDF_BITMAP_ON_RIGHT);
			}
			else {
				// Right-aligned columns omit HDF_BITMAP_ON_RIGHT, so their arrow is drawn left of
				// the text.
				hd.fmt = (HDF_RIGHT | HDF_STRING);
			}

			// this one has an image
			if (sortOrder != SortOrder.None) {
				hd.fmt = hd.fmt |= HDF_IMAGE;
			}

			// Ascending (1) maps to image 0 and Descending (2) to image 1, matching the order in
			// HeaderImage. None gives -1, but then HDF_IMAGE is not set.
			hd.iImage = (int)sortOrder - 1;

			// send the message
			SendHeaderItemMessage(headerHandle, HDM_SETITEM, columnIndex, ref hd);
		}

		/// <summary>
		/// Every other column is reset to None so at most one arrow shows. An out-of-range
		/// columnIndex clears them all.
		/// </summary>
		public void ShowSortOrderIcon(int columnIndex, SortOrder sortOrder) {
			for (var i = 0; i < Columns.Count; ++i) {
				if (i == columnIndex) {
					ShowHeaderIcon(i, sortOrder);
				}
				else {
					ShowHeaderIcon(i, SortOrder.None);
				}
			}
		}
	}
}
