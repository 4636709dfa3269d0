/*
 * Shows the post-transform mesh captured for a selected event, both as a grid of per-vertex values
 * and as flat wireframe drawings. ReceiveEvent marks the data stale when a new event row arrives
 * and invalidates the control. The post-transform page's Paint handler then fetches the mesh from
 * the document, builds the grid columns and calls SetMesh, which fills the rows and from them
 * derives _RawData and the viewport mappings. DrawMesh walks _RawData by primitive type and draws
 * either into a GDI+ bitmap or into a vertex list for the 3D target. Transform writes screen
 * positions into the shared _Transformed slots, which DrawMesh and the mouse hit test both read.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.DirectX;
using CustomVertex = Microsoft.DirectX.Direct3D.CustomVertex;

namespace Pix
{
	/// <summary>
	/// A panel with view tabs (static drawings, rotating 3D view, options) docked above a splitter,
	/// and a data tab holding the vertex grid below it.
	/// </summary>
	public class MeshViewer : System.Windows.Forms.Panel
	{
		private TabControl _ViewTab;
		private Splitter _Splitter;
		private TabControl _DataTab;
		private TabPage _PreTransformPage;
		private TabPage _PostTransformPage;
		private TabPage _StaticMesh;
		private TabPage _RotatingMesh;
		/// <summary>
		/// Fills the rotating-mesh tab. It is cleared with ClearModel whenever the view tab, the
		/// grid selection or the event row changes, so that it rebuilds from current data.
		/// </summary>
		private RenderTarget _MeshTarget;
		/// <summary>
		/// Docked to the right of the 3D target. Its change event triggers UpdateAndRedraw, its
		/// ZScale stretches depth in centered transforms, and SetMesh gives it the smaller of the x
		/// and y spans as BaseScale.
		/// </summary>
		private MeshControl _MeshControl;
		private TabPage _Options;
		private TreeGrid _PreTransformGrid;
		private TreeGrid _PostTransformGrid;
		/// <summary>
		/// Set together with the next flag when a new row arrives. Each page's Paint handler clears
		/// its own flag once its data is built.
		/// </summary>
		private bool _NeedPreTransformData = true;
		/// <summary>
		/// Stays true while no mesh is available, so every repaint of the post-transform page
		/// retries the fetch.
		/// </summary>
		private bool _NeedPostTransformData = true;
		private RawMesh _RawMesh = null;
		/// <summary>
		/// Row whose event's mesh is shown. While it is null, any incoming row counts as new and
		/// triggers a reload.
		/// </summary>
		private TreeGridRow _CurrentTreeGridRow = null;
		private GpuDoc _Document;
		private MainWindow _MainWindow;
		private GpuView _ParentView;
		/// <summary>
		/// One entry per grid row, rebuilt at the end of SetMesh from the grid's own cells.
		/// DrawMesh and the hit test index it by vertex row number.
		/// </summary>
		private Vertex[] _RawData;
		/// <summary>
		/// Maps mesh coordinates onto the static object bitmap; its extent is fitted to the mesh's
		/// x/y bounds.
		/// </summary>
		private ViewportMapping _ObjectViewport;
		/// <summary>
		/// Maps the render-surface rectangle onto the viewport bitmap; it is marked IsViewport,
		/// which turns on depth rejection and the surface outline.
		/// </summary>
		private ViewportMapping _ViewportViewport;
		/// <summary>
		/// Copy of the object mapping flagged Centered; the 3D target reads it through
		/// CenteredViewport.
		/// </summary>
		private ViewportMapping _CenteredViewport;
		/// <summary>
		/// Running column index used while the grid's columns are added.
		/// </summary>
		private int _ColumnCount;
		/// <summary>
		/// Primitive-type code copied from the mesh; both switches in DrawMesh branch on it.
		/// </summary>
		private int _MeshType = 0;
		private ToolTip _ToolTip;
		private SavePictureBox _Object;
		private SavePictureBox _Viewport;
		/// <summary>
		/// Scratch bitmap shared by both static picture boxes; each Paint redraws it completely
		/// before copying it to the screen.
		/// </summary>
		private Bitmap _Offscreen = null;
		private CheckBox _ColorTristrips;
		private CheckBox _ShowDegenerate;
		/// <summary>
		/// Working slots for one primitive: indices 0-2 hold triangle corners and index 3 is only
		/// used by quads.
		/// </summary>
		private FloatVector2[] _Transformed;

		public ViewportMapping ObjectViewport
		{
			get {return _ObjectViewport;}
		}
		public ViewportMapping CenteredViewport
		{
			get {return _CenteredViewport;}
		}
		public int MeshType
		{
			get {return _MeshType;}
		}

		/// <summary>
		/// InitializeComponent must run first because it creates the tab pages and controls that
		/// the rest of the constructor configures.
		/// </summary>
		public MeshViewer(GpuView parentView, GpuDoc parentDocument, MainWindow mainWindow)
		{
			_ParentView = parentView;
			_Document = parentDocument;
			_MainWindow = mainWindow;
			this.InitializeComponent();

			_StaticMesh.Text = Loc.Get("StaticMesh");
			_RotatingMesh.Text = Loc.Get("RotatingMesh");
			_ViewTab.SelectedIndexChanged += new EventHandler(_ViewTab_SelectedIndexChanged);

			_Options.Text = Loc.Get("Options");

			_MeshTarget = new RenderTarget(this);
			_MeshTarget.Dock = DockStyle.Fill;

			_MeshControl = new MeshControl();
			_MeshControl.Dock = DockStyle.Right;
			_MeshControl.MeshControlChanged += new MeshControl.MeshControlChangedHandler(UpdateAndRedraw);

			_RotatingMesh.Controls.Add(_MeshTarget);
			_RotatingMesh.Controls.Add(_MeshControl);

			this.Dock = DockStyle.Fill;

			_ToolTip = new ToolTip();
			_ToolTip.ShowAlways = true;

			_PreTransformPage.Dock = DockStyle.Fill;
			_PostTransformPage.Dock = DockStyle.Fill;
			_StaticMesh.Dock = DockStyle.Fill;
			_RotatingMesh.Dock = DockStyle.Fill;
			_Options.Dock = DockStyle.Fill;

			_PreTransformPage.Paint += new PaintEventHandler(_PreTransformPage_Paint);
			_PostTransformPage.Paint += new PaintEventHandler(_PostTransformPage_Paint);
			// The resize handler creates the square bitmaps; until it runs, _Offscreen is null and
			// both static paints return early.
			_StaticMesh.Resize += new EventHandler(_StaticMesh_Resize);
			_StaticMesh.AutoScroll = true;

			_PreTransformGrid = new TreeGrid();
			_PreTransformGrid.Dock = DockStyle.Fill;
			_PreTransformPage.Controls.Add(_PreTransformGrid);
			_PreTransformGrid.AddColumn(0, Loc.Get("NoDeclaration"), TreeGridColumnType.Integer, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			_PreTransformGrid.ResizeAndRedraw();

			_PostTransformGrid = new TreeGrid();
			_PostTransformGrid.Dock = DockStyle.Fill;
			_PostTransformPage.Controls.Add(_PostTransformGrid);
			_PostTransformGrid.AddColumn(0, Loc.Get("RunAnalysisToView"), TreeGridColumnType.Integer, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			_PostTransformGrid.ResizeAndRedraw();
			_PostTransformGrid.LinkClicked +=new Pix.TreeGrid.LinkClickedHandler(_PostTransformGrid_LinkClicked);
			_PostTransformGrid.SelectionChanged +=new Pix.TreeGrid.SelectionChangedHandler(_PostTransformGrid_SelectionChanged);

			_ToolTip.SetToolTip(_PostTransformGrid.Grid, Loc.Get("DebugVertex"));

			// Left-hand static view drawn with _ObjectViewport; clicking it selects the nearest
			// vertex row.
			_Object = new SavePictureBox(false);
			_Object.Image = null;
			_Object.SizeMode = PictureBoxSizeMode.AutoSize;
			_Object.Left = 0;
			_Object.Top = 0;
			_Object.Paint +=new PaintEventHandler(_Object_Paint);
			_Object.MouseDown +=new MouseEventHandler(_Object_MouseDown);

			// Right-hand static view drawn with _ViewportViewport. It starts just right of the
			// object box, and the resize handler moves it again.
			_Viewport = new SavePictureBox(false);
			_Viewport.Image = null;
			_Viewport.SizeMode = PictureBoxSizeMode.AutoSize;
			_Viewport.Left = _Object.Width + 5;
			_Viewport.Top = 0;
			_Viewport.Paint +=new PaintEventHandler(_Viewport_Paint);

			_StaticMesh.Controls.Add(_Object);
			_StaticMesh.Controls.Add(_Viewport);

			// Four slots, so that quads have room for a fourth corner.
			_Transformed = new FloatVector2[4];
			_Transformed[0] = new FloatVector2();
			_Transformed[1] = new FloatVector2();
			_Transformed[2] = new FloatVector2();
			_Transformed[3] = new FloatVector2();
		}

		/// <summary>
		/// Switching view tabs drops the cached 3D model so that it is rebuilt for the newly
		/// visible view.
		/// </summary>
		private void _ViewTab_SelectedIndexChanged(object sender, EventArgs e)
		{
			_MeshTarget.ClearModel();
		}

		/// <summary>
		/// Rebuilds the 3D target's vertices from the current mesh control settings, then schedules
		/// a repaint.
		/// </summary>
		private void UpdateAndRedraw()
		{
			_MeshTarget.UpdateVertices();
			_MeshTarget.Invalidate();
		}

		/// <summary>
		/// Restores the same zoom distance that SetMesh applies when a new mesh loads.
		/// </summary>
		public void ResetView()
		{
			_MeshTarget.ZoomDistance = 2.0f;
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer layout. The options page's two checkboxes are read on every DrawMesh call
		/// instead of raising events.
		/// </summary>
		private void InitializeComponent()
		{
			this._ViewTab = new System.Windows.Forms.TabControl();
			this._StaticMesh = new System.Windows.Forms.TabPage();
			this._RotatingMesh = new System.Windows.Forms.TabPage();
			this._Options = new System.Windows.Forms.TabPage();
			this._Splitter = new System.Windows.Forms.Splitter();
			this._DataTab = new System.Windows.Forms.TabControl();
			this._PostTransformPage = new System.Windows.Forms.TabPage();
			this._PreTransformPage = new System.Windows.Forms.TabPage();
			this._ColorTristrips = new System.Windows.Forms.CheckBox();
			this._ShowDegenerate = new System.Windows.Forms.CheckBox();
			this._ViewTab.SuspendLayout();
			this._Options.SuspendLayout();
			this._DataTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// _ViewTab
			// 
			this._ViewTab.Controls.Add(this._StaticMesh);
			this._ViewTab.Controls.Add(this._RotatingMesh);
			this._ViewTab.Controls.Add(this._Options);
			this._ViewTab.Dock = System.Windows.Forms.DockStyle.Top;
			this._ViewTab.Location = new System.Drawing.Point(0, 0);
			this._ViewTab.Name = "_ViewTab";
			this._ViewTab.SelectedIndex = 0;
			this._ViewTab.Size = new System.Drawing.Size(480, 256);
			this._ViewTab.TabIndex = 0;
			// 
			// _StaticMesh
			// 
			this._StaticMesh.Location = new System.Drawing.Point(4, 22);
			this._StaticMesh.Name = "_StaticMesh";
			this._StaticMesh.Size = new System.Drawing.Size(472, 230);
			this._StaticMesh.TabIndex = 0;
			this._StaticMesh.Text = "Static Mesh";
			// 
			// _RotatingMesh
			// 
			this._RotatingMesh.Location = new System.Drawing.Point(4, 22);
			this._RotatingMesh.Name = "_RotatingMesh";
			this._RotatingMesh.Size = new System.Drawing.Size(472, 230);
			this._RotatingMesh.TabIndex = 2;
			this._RotatingMesh.Text = "Rotating Mesh";
			// 
			// _Options
			// 
			this._Options.Controls.Add(this._ShowDegenerate);
			this._Options.Controls.Add(this._ColorTristrips);
			this._Options.Location = new System.Drawing.Point(4, 22);
			this._Options.Name = "_Options";
			this._Options.Size = new System.Drawing.Size(472, 230);
			this._Options.TabIndex = 2;
			this._Options.Text = "Options";
			// 
			// _Splitter
			// 
			this._Splitter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._Splitter.Dock = System.Windows.Forms.DockStyle.Top;
			this._Splitter.Location = new System.Drawing.Point(0, 256);
			this._Splitter.Name = "_Splitter";
			this._Splitter.Size = new System.Drawing.Size(480, 6);
			this._Splitter.TabIndex = 1;
			this._Splitter.TabStop = false;
			// 
			// _DataTab
			// 
			this._DataTab.Controls.Add(this._PostTransformPage);
			this._DataTab.Dock = System.Windows.Forms.DockStyle.Fill;
			this._DataTab.Location = new System.Drawing.Point(0, 262);
			this._DataTab.Name = "_DataTab";
			this._DataTab.SelectedIndex = 0;
			this._DataTab.Size = new System.Drawing.Size(480, 256);
			this._DataTab.TabIndex = 2;
			// 
			// _PostTransformPage
			// 
			this._PostTransformPage.Location = new System.Drawing.Point(4, 22);
			this._PostTransformPage.Name = "_PostTransformPage";
			this._PostTransformPage.Size = new System.Drawing.Size(472, 230);
			this._PostTransformPage.TabIndex = 1;
			this._PostTransformPage.Text = "Post-Transform";
			// 
			// _PreTransformPage
			// 
			this._PreTransformPage.Location = new System.Drawing.Point(4, 22);
			this._PreTransformPage.Name = "_PreTransformPage";
			this._PreTransformPage.Size = new System.Drawing.Size(472, 230);
			this._PreTransformPage.TabIndex = 0;
			this._PreTransformPage.Text = "Pre-Transform";
			// 
			// _ColorTristrips
			// 
			this._ColorTristrips.Location = new System.Drawing.Point(16, 16);
			this._ColorTristrips.Name = "_ColorTristrips";
			this._ColorTristrips.Size = new System.Drawing.Size(192, 16);
			this._ColorTristrips.TabIndex = 0;
			this._ColorTristrips.Text = "Color each tristrip differently";
			// 
			// _ShowDegenerate
			// 
			this._ShowDegenerate.Location = new System.Drawing.Point(16, 40);
			this._ShowDegenerate.Name = "_ShowDegenerate";
			this._ShowDegenerate.Size = new System.Drawing.Size(192, 16);
			this._ShowDegenerate.TabIndex = 1;
			this._ShowDegenerate.Text = "Show degenerate triangles";
			// 
			// MeshForm
			// 
			this.ClientSize = new System.Drawing.Size(480, 518);
			this.Controls.Add(this._DataTab);
			this.Controls.Add(this._Splitter);
			this.Controls.Add(this._ViewTab);
			this.Name = "MeshForm";
			this._ViewTab.ResumeLayout(false);
			this._Options.ResumeLayout(false);
			this._DataTab.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Entry point for events from the parent view. It only records the row and invalidates;
		/// the data is fetched later by the paint handlers.
		/// </summary>
		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			// Ignores events unless this panel's parent tab page is the selected page of its
			// TabControl, so hidden viewers do no work.
			if(this.Parent == null || this.Parent.Parent == null || ((TabControl)this.Parent.Parent).SelectedTab != (TabPage)this.Parent)
				return;

			// Forgetting the current row makes the same row count as new below, forcing a full
			// reload.
			if(thisEvent == BCEvent.RedrawAll)
				_CurrentTreeGridRow = null;

			// A new row marks both pages stale, clears the 3D model and camera, and repaints all
			// children, which runs the Paint handlers that fetch data.
			if(row != null && _CurrentTreeGridRow != row)
			{
				_NeedPreTransformData = _NeedPostTransformData = true;
				_MeshTarget.ClearModel();
				_MeshTarget.ResetView();
				_CurrentTreeGridRow = row;
				this.Invalidate(true);
			}
		}

		#endregion

		/// <summary>
		/// Only clears its flag; no pre-transform data is built here.
		/// </summary>
		private void _PreTransformPage_Paint(object sender, PaintEventArgs e)
		{
			// Update data if necessary
			if(_NeedPreTransformData == true)
			{
				_NeedPreTransformData = false;
			}
		}

		/// <summary>
		/// Runs on each paint of the post-transform page but only does work while the data is
		/// flagged as needed.
		/// </summary>
		private void _PostTransformPage_Paint(object sender, PaintEventArgs e)
		{
			// Update data if necessary
			if(_NeedPostTransformData == true)
			{
				// Get the post-transform mesh (async)
				if(_CurrentTreeGridRow == null)
					_RawMesh = null;
				else
					_RawMesh = _Document.GetMesh(_CurrentTreeGridRow.Event);

				// An absent mesh, or one with neither vertex data nor indices, shows a one-column
				// message instead: "getting mesh" while connected, otherwise a prompt to run
				// analysis.
				if(_RawMesh == null || (_RawMesh.Data.Length == 0 && _RawMesh.Indices.Length == 0))
				{
					// Clear data
					_PostTransformGrid.ClearColumns();
					_PostTransformGrid.ClearRows();

					if(_MainWindow.Pixie.IsConnected)
						_PostTransformGrid.AddColumn(0, Loc.Get("GettingMesh"), TreeGridColumnType.Integer, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
					else
						_PostTransformGrid.AddColumn(0, Loc.Get("RunAnalysisToView"), TreeGridColumnType.Integer, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
					_PostTransformGrid.ResizeAndRedraw();

					// Clearing the row lets the next ReceiveEvent with any row, including this
					// one, trigger another fetch.
					_CurrentTreeGridRow = null;
				}
				else
				{
					// Clear data
					_PostTransformGrid.ClearColumns();
					_PostTransformGrid.ClearRows();

					// Fixed columns 0-5 are vertex number, index, viewport X/Y/Z and W. SetMesh
					// writes by these positions, so their order must not change.
					_ColumnCount = 0;

					_PostTransformGrid.AddColumn(_ColumnCount++, Loc.Get("Vertex"), TreeGridColumnType.Link, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					_PostTransformGrid.AddColumn(_ColumnCount++, Loc.Get("Index"), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					_PostTransformGrid.AddColumn(_ColumnCount++, Loc.Get("ViewportX"), TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					_PostTransformGrid.AddColumn(_ColumnCount++, Loc.Get("ViewportY"), TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					_PostTransformGrid.AddColumn(_ColumnCount++, Loc.Get("ViewportZ"), TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
					// W is stored in hidden column 5; the link handler and the _RawData build read
					// it from there.
					_PostTransformGrid.AddColumn(_ColumnCount++, "ViewportW", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Never, ContentAlignment.MiddleCenter, null);

					// The mesh's own output columns follow from column 6, matching startColumn in
					// SetMesh.
					foreach(string column in _RawMesh.Columns)
						_PostTransformGrid.AddColumn(_ColumnCount++, column, TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);

					// Fill with data
					SetMesh(_RawMesh);

					// Redraw
					_PostTransformGrid.ResizeAndRedraw();

					// Done
					_NeedPostTransformData = false;
				}
			}
		}

		/// <summary>
		/// Sends the clicked vertex number, parsed from column 0, to the debugger tab for the
		/// current event.
		/// </summary>
		private void _PostTransformGrid_LinkClicked(object sender, TreeGridLinkEventArgs e)
		{
			object obj = e.Row.GetValue(5);
			// Rows whose W cell holds NaN are not sent. Rows with no W cell, such as reset rows,
			// are sent.
			if(obj == null || !float.IsNaN((float)obj))
				_ParentView.DebuggerTab.DebugVertex(_CurrentTreeGridRow.Event, Int32.Parse((string)e.Row.GetValue(0)));
		}

		/// <summary>
		/// Repaints the static views so that the selected vertex highlight moves, and drops the 3D
		/// model so it is rebuilt with the new hover vertex.
		/// </summary>
		private void _PostTransformGrid_SelectionChanged(object sender, EventArgs e)
		{
			_ViewTab.Invalidate(true);
			_MeshTarget.ClearModel();
		}

		/// <summary>
		/// Fills the grid rows from a non-empty mesh. When vertex data exists, it also computes the
		/// object and viewport mappings and rebuilds _RawData.
		/// </summary>
		private void SetMesh(RawMesh mesh)
		{
			// Index-only mesh: one row per index with no positions, so _RawData is left as it was.
			if(mesh.Data.Length == 0)
			{
				for(int i=0; i < mesh.Indices.Length; i++)
				{
					TreeGridRow row = new TreeGridRow(-1, _PostTransformGrid);
					row.SetValue(0, i.ToString());
					_PostTransformGrid.AddRow(row);
					row.SetValue(1, (float)mesh.Indices[i]);
				}
			}
			else
			{
				int meshType = mesh.MeshType;
				// Each vertex element takes 8 floats, so any other length stops here before the
				// grid rows or _RawData are filled.
				if(mesh.Data.Length % 8 != 0)
					return; // "Erroneous data!"

				_MeshType = mesh.MeshType;

				// Fill the data
				float maxX = float.MaxValue;
				// The max* variables start at MaxValue and keep the smallest coordinate seen
				// (Math.Min); the min* variables start at MinValue and keep the largest. So
				// minX-maxX below is the x span.
				float maxY = maxX;
				float maxZ = maxX;
				float minX = float.MinValue;
				float minY = minX;
				float minZ = minX;

				int columnCount = mesh.Columns.Length;
				// Each group of 4 columns uses 8 floats per row, so a row uses 2*columnCount
				// floats. For example, 8 columns and 160 floats give 160/16 = 10 rows.
				int rowCount = mesh.Data.Length/(2*columnCount);
				int vectorsRead = columnCount>>2;
				int dataPosition = 0;
				// Data is vector-major: all rows of the first vec4 come first, then all rows of
				// the next. Vector q, component j lands in grid column q*4+j+6.
				int startColumn = 6;

				for(int q=0; q < vectorsRead; q++)
				{
					for(int i=0; i < rowCount; i++)
					{
                        bool isReset = false;
                        // A row is a primitive-restart marker when its index equals the mesh's
                        // reset index; such rows get no position and all their component cells
                        // become NaN.
                        if (mesh.Indices.Length > i && mesh.Indices[i] == mesh.PrimitiveResetIndex)
                            isReset = true;

						TreeGridRow row;

						// If we're in the first vec4, create the new row
						if(q == 0)
						{
							row = new TreeGridRow(-1, _PostTransformGrid);
							row.SetValue(0, i.ToString());
							_PostTransformGrid.AddRow(row);

							// Index
							if(mesh.Indices.Length > i)
								row.SetValue(1, (float)mesh.Indices[i]);
							else
								row.SetValue(1, float.NaN);

							// Vertex coordinate
                            if (!isReset)
                            {
                                // The first vec4 carries clip-space x, y, z and w. Dividing by w
                                // and applying the mesh's scale and offset gives viewport x/y; z
                                // is only divided by w.
                                float x = mesh.Data[dataPosition+4] * mesh.XScale / mesh.Data[dataPosition+7] + mesh.XOffset;
                                float y = mesh.Data[dataPosition+5] * mesh.YScale / mesh.Data[dataPosition+7] + mesh.YOffset;
                                float z = mesh.Data[dataPosition+6] / mesh.Data[dataPosition+7];
                                row.SetValue(2, x);
                                row.SetValue(3, y);
                                row.SetValue(4, z);
                                row.SetValue(5, mesh.Data[dataPosition + 7]);

                                // NaN coordinates are kept in the grid but left out of the bounds,
                                // so a single bad vertex cannot turn the centre into NaN.
                                if (!(float.IsNaN(x)))
                                {
                                    maxX = Math.Min(maxX, x);
                                    minX = Math.Max(minX, x);
                                }
                                if (!(float.IsNaN(y)))
                                {
                                    maxY = Math.Min(maxY, y);
                                    minY = Math.Max(minY, y);
                                }
                                if (!(float.IsNaN(z)))
                                {
                                    maxZ = Math.Min(maxZ, z);
                                    minZ = Math.Max(minZ, z);
                                }
                            }
						}
						else
						{
							// Retrieve the row
							row = _PostTransformGrid.GetRow(i);
						}

						for(int j=0; j < 4; j++)
						{
							// The first 4 floats of an element say whether each component is
							// present. Zero, or a reset row, shows NaN; otherwise the matching
							// value from floats 4-7 is shown.
							if(mesh.Data[dataPosition+j] == 0 || isReset==true)
								row.SetValue(q*4+j+startColumn, float.NaN);
							else
								row.SetValue(q*4+j+startColumn, mesh.Data[dataPosition+j+4]);
						}

						dataPosition += 8; // Each element is really 8 floats, even though we may not display all of them
					}
				}

				// Set the viewport
				_ObjectViewport.CenterX = (minX+maxX)/2.0f;
				// The centre is the midpoint of the smallest and largest coordinate on each axis.
				_ObjectViewport.CenterY = (minY+maxY)/2.0f;
				_ObjectViewport.CenterZ = (minZ+maxZ)/2.0f;
				// Extent starts as the larger of the x and y spans, so the whole mesh fits in both
				// directions.
				_ObjectViewport.Extent = Math.Max(minX-maxX, minY-maxY);
				_ObjectViewport.IsViewport = false;
				// A zero span (one point) uses extent 1. Otherwise extent becomes 1/(span*0.55).
				// With span 10 and a 200-pixel bitmap (scale 100), x=+5 maps to 5/5.5*100+100 ≈
				// 190.9, leaving about a 4.5% margin on each side.
				if(_ObjectViewport.Extent == 0f)
					_ObjectViewport.Extent = 1.0f;
				else
					_ObjectViewport.Extent = 1.0f/(_ObjectViewport.Extent*0.55f);
				_ObjectViewport.Centered = false;

				// The 3D target uses this centered copy: Transform then skips the bitmap scale and
				// flips x and y.
				_CenteredViewport = _ObjectViewport;
				_CenteredViewport.Centered = true;
				_MeshTarget.ZoomDistance = 2.0f;
				// The mesh control receives the smaller of the two spans.
				_MeshControl.BaseScale = (float)Math.Min(minX-maxX, minY-maxY);

				// The bound locals are reused for the surface edges: maxX/maxY get left/top and
				// minX/minY get right/bottom, so minX-maxX is the surface width.
				maxX = _ViewportViewport.Left = mesh.SurfaceLeft;
				maxY = _ViewportViewport.Top = mesh.SurfaceTop;
				minX = _ViewportViewport.Right = mesh.SurfaceRight;
				minY = _ViewportViewport.Bottom = mesh.SurfaceBottom;
				_ViewportViewport.CenterX = (minX+maxX)/2.0f;
				_ViewportViewport.CenterY = (minY+maxY)/2.0f;
				_ViewportViewport.CenterZ = 0.0f;
				_ViewportViewport.Extent = Math.Max(minX-maxX, minY-maxY);
				// Same 0.55 fit as the object view. For a 640×480 surface the extent is 1/352, so
				// the left edge x=0 maps to about 0.09*scale.
				_ViewportViewport.Extent = 1.0f/(_ViewportViewport.Extent*0.55f);
				_ViewportViewport.IsViewport = true;
				_ViewportViewport.Centered = false;

				// Save the raw data for future (re)drawing
				_RawData = new Vertex[rowCount];

				// Position
				for (int vi = 0; vi < rowCount; vi++)
				{
					// Positions are read back from the grid cells just written, so the drawing
					// shows exactly what the grid shows.
					TreeGridRow row = _PostTransformGrid.GetRow(vi);
					// A row whose index cell holds NaN (fewer indices than rows) never equals the
					// reset index, so it is treated as a normal vertex.
					_RawData[vi].Reset = (mesh.PrimitiveResetIndex == (float)row.GetValue(1));
					if (!_RawData[vi].Reset)
					{
						_RawData[vi].X = (float)row.GetValue(2);
						_RawData[vi].Y = (float)row.GetValue(3);
						_RawData[vi].Z = (float)row.GetValue(4);
						// Vertices with negative W are kept but marked, so that Transform flags
						// them invalid and they are not drawn.
						_RawData[vi].WNegative = (float)row.GetValue(5) < 0f;
					}
				}
			}
		}

		/// <summary>
		/// Sizes both static views as squares whose side is the tab page height; a zero or negative
		/// height keeps the old bitmaps.
		/// </summary>
		private void _StaticMesh_Resize(object sender, EventArgs e)
		{
			int size = _StaticMesh.Height;
			if(size <= 0)
				return;
			_Offscreen = new Bitmap(size, size);

			_Object.Image = new Bitmap(size, size);
			_Viewport.Image = new Bitmap(size, size);
			// Keeps a 5-pixel gap between the two squares.
			_Viewport.Left = size + 5;

			_StaticMesh.AutoScroll = true;
		}

		/// <summary>
		/// Redraws the shared offscreen bitmap with the object mapping, then copies it unscaled to
		/// this box.
		/// </summary>
		private void _Object_Paint(object sender, PaintEventArgs e)
		{
            if (_Offscreen == null)
                return;
			DrawMesh(_Offscreen, _ObjectViewport, null);
			e.Graphics.DrawImageUnscaled(_Offscreen, 0, 0);
		}

		private void _Viewport_Paint(object sender, PaintEventArgs e)
		{
            if (_Offscreen == null)
                return;
			DrawMesh(_Offscreen, _ViewportViewport, null);
			e.Graphics.DrawImageUnscaled(_Offscreen, 0, 0);
		}

		/// <summary>
		/// Draws the mesh either into bm (when non-null) or into vertexBuffer (when non-null) as
		/// PositionColored entries, and returns the number of primitives appended to the buffer.
		/// Each quad counts as two triangles.
		/// </summary>
		public int DrawMesh(Bitmap bm, ViewportMapping mapping, ArrayList vertexBuffer)
		{
			int vertexCount = 0;
			float scale;
			Graphics g;
			// With no bitmap, scale 1 is used and only the vertex buffer is filled.
			if(bm == null)
			{
				scale = 1.0f;
				g = null;
			}
			else
			{
				// Half the bitmap width: mapped coordinates are multiplied by it and shifted by
				// it, so the mesh centre lands in the middle.
				scale = (float)bm.Width/2.0f;
				g = Graphics.FromImage(bm);
			}
			PenSelector pens = new PenSelector();
			bool colorTristrips = _ColorTristrips.Checked;
			bool showDegenerate = _ShowDegenerate.Checked;

			if(g != null)
				g.FillRectangle(System.Drawing.Brushes.LightGray, 0, 0, bm.Width, bm.Height);

			// Drawing needs both the fetched mesh and position data; an index-only mesh has no
			// _RawData.
			if(_RawMesh != null && _RawData != null)
			{
				try
				{
					// Get hover index
					int hover = 0;
					
					// Draw main plus selection
					for(int i=0; i < 2; i++)
					{
						System.Drawing.Pen currentPen;
						// The first pass draws every primitive, optionally cycling pens per strip.
						// The second pass redraws in red only the primitives touching the selected
						// (hover) vertex.
						if(i == 0)
						{
							currentPen = pens.Reset();
							colorTristrips = _ColorTristrips.Checked;
						}
						else
						{
							currentPen = Pens.Red;
							colorTristrips = false;
						}

						// Clearing the slots makes strip, fan and line-strip types start a fresh
						// primitive.
						_Transformed[0].Valid = false;
						_Transformed[1].Valid = false;
						_Transformed[2].Valid = false;
						int j = 0;
						while(j < _RawData.Length)
						{
							// A restart marker ends the current strip, empties the slots and, when
							// per-strip colouring is on, moves to the next pen.
							if(_RawData[j].Reset)
							{
								_Transformed[0].Valid = false;
								_Transformed[1].Valid = false;
								_Transformed[2].Valid = false;
								j++;

								if(colorTristrips == true)
									currentPen = pens.NextPen();
								continue;
							}

							// The first switch loads the slots and advances j by the number of
							// vertices the primitive type consumes. A `continue` means not enough
							// vertices have been gathered to draw yet.
							switch(_MeshType)
							{
								case 1: // PointList
									Transform(j, 0, scale, mapping);
									j += 1;
									break;
								case 3: // LineStrip
									// The first vertex of a line strip only primes slot 0; nothing
									// is drawn until slot 1 is filled.
									if(_Transformed[0].Valid == false)
									{
										Transform(j, 0, scale, mapping);
										j += 1;
										continue;
									}
									else if(_Transformed[1].Valid == false)
									{
										Transform(j, 1, scale, mapping);
										j += 1;
									}
									else
									{
										// Later vertices swap the slots and overwrite slot 1, so
										// each segment runs from the previous vertex to the new
										// one.
										FloatVector2 temp = _Transformed[0];
										_Transformed[0] = _Transformed[1];
										_Transformed[1] = temp;
										Transform(j, 1, scale, mapping);
										j += 1;
									}
									break;
								case 2: // LineList
									// A line list consumes two vertices per segment. If the count
									// is odd, the out-of-range read is caught below and ends the
									// drawing.
									Transform(j+0, 0, scale, mapping);
									Transform(j+1, 1, scale, mapping);
									j += 2;
									break;
								case 13: // QuadList
									Transform(j+0, 0, scale, mapping);
									Transform(j+1, 1, scale, mapping);
									Transform(j+2, 2, scale, mapping);
									Transform(j+3, 3, scale, mapping);
									j += 4;
									break;
								case 4: // TriangleList
								case 8:
									Transform(j+0, 0, scale, mapping);
									Transform(j+1, 1, scale, mapping);
									Transform(j+2, 2, scale, mapping);
									j += 3;
									break;
								case 5: // TriangleStrip
									// A triangle strip fills slots 0 and 1 without drawing; the
									// third vertex completes the first triangle.
									if(_Transformed[0].Valid == false)
									{
										Transform(j, 0, scale, mapping);
										j += 1;
										continue;
									}
									else if(_Transformed[1].Valid == false)
									{
										Transform(j, 1, scale, mapping);
										j += 1;
										continue;
									}
									else if(_Transformed[2].Valid == false)
									{
										Transform(j, 2, scale, mapping);
										j += 1;
									}
									else
									{
										FloatVector2 temp = _Transformed[1];
										_Transformed[1] = _Transformed[2];
										_Transformed[2] = temp;
										Transform(j, 2, scale, mapping);
										j += 1;
									}
									break;
								case 6: // TriangleFan
									// A fan rotates the three slots and writes the new vertex into
									// slot 2. It draws only once slots 0 and 1 both hold valid
									// vertices.
									FloatVector2 temp2 = _Transformed[0];
									_Transformed[0] = _Transformed[1];
									_Transformed[1] = _Transformed[2];
									_Transformed[2] = temp2;
									Transform(j, 2, scale, mapping);
									j += 1;
									if(_Transformed[0].Valid && _Transformed[1].Valid)
									{}
									else
										continue;
									break;
							}

							// On the viewport map, the selection pass draws no primitives; only
							// the static object view highlights them.
							if(i == 1 && mapping.IsViewport == true)
							{
								continue;
							}

							// The second switch draws the slots loaded above, to the bitmap and/or
							// the vertex buffer.
							switch(_MeshType)
							{
								case 8: // Converted QuadList, really a TriangleList
									// On the selection pass, primitives not touching the hover
									// vertex are skipped.
									if(i == 1 && _Transformed[0].Vertex != hover && _Transformed[1].Vertex != hover && _Transformed[2].Vertex != hover)
										break;

									// The three corners are turned into an axis-aligned rectangle
									// with slot 0 and point3 as diagonal corners. For example,
									// (0,0), (10,0), (10,5) give point3 (10,5), slot 1 (10,0) and
									// slot 2 (0,5).
									FloatVector2 point3 = new FloatVector2();

									// Transform into triangles
									if(_Transformed[0].x == _Transformed[2].x)
										point3.x = _Transformed[1].x;
									else
										point3.x = _Transformed[2].x;
									if(_Transformed[0].y == _Transformed[2].y)
										point3.y = _Transformed[1].y;
									else
										point3.y = _Transformed[2].y;

									_Transformed[1].x = point3.x;
									_Transformed[1].y = _Transformed[0].y;
									_Transformed[2].x = _Transformed[0].x;
									_Transformed[2].y = point3.y;

									// On the viewport map, primitives with any corner at negative
									// z are not drawn.
									if(mapping.IsViewport == true && (_Transformed[0].z < 0 || _Transformed[1].z < 0 || _Transformed[2].z < 0))
										break;

									if(_Transformed[0].Valid && _Transformed[1].Valid && _Transformed[2].Valid)
									{
										if(g != null)
										{
											g.DrawLine(currentPen, _Transformed[0].x, _Transformed[0].y, _Transformed[1].x, _Transformed[1].y);
											g.DrawLine(currentPen, _Transformed[1].x, _Transformed[1].y, point3.x, point3.y);
											g.DrawLine(currentPen, point3.x, point3.y, _Transformed[2].x, _Transformed[2].y);
											g.DrawLine(currentPen, _Transformed[2].x, _Transformed[2].y, _Transformed[0].x, _Transformed[0].y);
										}

										// The rectangle becomes two triangles: 0-1-point3 and
										// 0-point3-2. Corners matching the hover vertex are
										// coloured yellow.
										if(vertexBuffer != null)
										{
											CustomVertex.PositionColored v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[1].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[1].x, _Transformed[1].y, _Transformed[1].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = currentPen.Color.ToArgb();
											v.SetPosition(new Vector3(point3.x, point3.y, point3.z));
											vertexBuffer.Add(v);

											vertexCount++;

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = currentPen.Color.ToArgb();
											v.SetPosition(new Vector3(point3.x, point3.y, point3.z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[2].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[2].x, _Transformed[2].y, _Transformed[2].z));
											vertexBuffer.Add(v);

											vertexCount++;
										}
									}
									break;

								// A quad becomes triangles 0-1-2 and 0-2-3 in the buffer and is
								// outlined in order 0-1-2-3 on the bitmap.
								case 13: // QuadList
									if(i == 1 && _Transformed[0].Vertex != hover && _Transformed[1].Vertex != hover && _Transformed[2].Vertex != hover && _Transformed[3].Vertex != hover)
										break;

									if(mapping.IsViewport == true && (_Transformed[0].z < 0 || _Transformed[1].z < 0 || _Transformed[2].z < 0 || _Transformed[3].z < 0))
										break;

									if(_Transformed[0].Valid && _Transformed[1].Valid && _Transformed[2].Valid && _Transformed[3].Valid)
									{
										if(g != null)
										{
											g.DrawLine(currentPen, _Transformed[0].x, _Transformed[0].y, _Transformed[1].x, _Transformed[1].y);
											g.DrawLine(currentPen, _Transformed[1].x, _Transformed[1].y, _Transformed[2].x, _Transformed[2].y);
											g.DrawLine(currentPen, _Transformed[2].x, _Transformed[2].y, _Transformed[3].x, _Transformed[3].y);
											g.DrawLine(currentPen, _Transformed[3].x, _Transformed[3].y, _Transformed[0].x, _Transformed[0].y);
										}

										if(vertexBuffer != null)
										{
											CustomVertex.PositionColored v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[1].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[1].x, _Transformed[1].y, _Transformed[1].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[2].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[2].x, _Transformed[2].y, _Transformed[2].z));
											vertexBuffer.Add(v);

											vertexCount++;

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[2].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[2].x, _Transformed[2].y, _Transformed[2].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[3].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[3].x, _Transformed[3].y, _Transformed[3].z));
											vertexBuffer.Add(v);

											vertexCount++;
										}
									}
									break;
								// A point is drawn as a 2×2 rectangle whose top-left corner sits
								// at the vertex.
								case 1: // PointList
									if(i == 1 && _Transformed[0].Vertex != hover)
										break;
									if(_Transformed[0].Valid)
									{
										if(g != null)
											g.DrawRectangle(currentPen, _Transformed[0].x, _Transformed[0].y, 2, 2);

										if(vertexBuffer != null)
										{
											CustomVertex.PositionColored v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											vertexCount++;
										}
									}
									break;
								// Line lists and line strips share drawing once their two slots
								// are loaded.
								case 2:
								case 3: // LineStrip // LineList
									if(i == 1 && _Transformed[0].Vertex != hover && _Transformed[1].Vertex != hover)
										break;

									if(mapping.IsViewport == true && (_Transformed[0].z < 0 || _Transformed[1].z < 0))
										break;

									if(_Transformed[0].Valid && _Transformed[1].Valid)
									{
										if(g != null)
											g.DrawLine(currentPen, _Transformed[0].x, _Transformed[0].y, _Transformed[1].x, _Transformed[1].y);

										if(vertexBuffer != null)
										{
											CustomVertex.PositionColored v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[1].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[1].x, _Transformed[1].y, _Transformed[1].z));
											vertexBuffer.Add(v);

											vertexCount++;
										}
									}
									break;
								// Triangle lists, strips and fans fall through to this case.
								default:
									if(i == 1 && _Transformed[0].Vertex != hover && _Transformed[1].Vertex != hover && _Transformed[2].Vertex != hover)
										break;

									// When EqualTo reports two matching corners, the triangle
									// counts as degenerate. With per-strip colouring on, this
									// advances the pen; it is hidden unless the option is checked.
									if(_Transformed[0].EqualTo(_Transformed[1]) || _Transformed[1].EqualTo(_Transformed[2]) || _Transformed[2].EqualTo(_Transformed[0]))
									{
										if(colorTristrips == true)
											currentPen = pens.NextPen();
										if(!showDegenerate)
											break;
									}

									if(mapping.IsViewport == true && (_Transformed[0].z < 0 || _Transformed[1].z < 0 || _Transformed[2].z < 0))
										break;

									if(_Transformed[0].Valid && _Transformed[1].Valid && _Transformed[2].Valid)
									{
										if(g != null)
										{
											g.DrawLine(currentPen, _Transformed[0].x, _Transformed[0].y, _Transformed[1].x, _Transformed[1].y);
											g.DrawLine(currentPen, _Transformed[1].x, _Transformed[1].y, _Transformed[2].x, _Transformed[2].y);
											g.DrawLine(currentPen, _Transformed[2].x, _Transformed[2].y, _Transformed[0].x, _Transformed[0].y);
										}

										if(vertexBuffer != null)
										{
											CustomVertex.PositionColored v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[0].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[0].x, _Transformed[0].y, _Transformed[0].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[1].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[1].x, _Transformed[1].y, _Transformed[1].z));
											vertexBuffer.Add(v);

											v = new CustomVertex.PositionColored();
											v.Color = (_Transformed[2].Vertex == hover ? Pens.Yellow.Color.ToArgb() : currentPen.Color.ToArgb());
											v.SetPosition(new Vector3(_Transformed[2].x, _Transformed[2].y, _Transformed[2].z));
											vertexBuffer.Add(v);

											vertexCount++;
										}
									}
									break;
							}
						}

						// Without a selected row there is no second pass, and the second pass ends
						// the loop.
						if(_PostTransformGrid.SelectedItem == null || i == 1)
							break;

						// Always one vertex
						if(mapping.IsViewport == false)
						{
							// The hover vertex is the selected row's number from column 0; it is
							// marked with a 5×5 yellow square centred on its position.
							hover = Int32.Parse((string)this._PostTransformGrid.SelectedItem.GetValue(0));
							Transform(hover, 0, scale, mapping);
							if(_Transformed[0].Reset == false && g != null)
								g.FillRectangle(Brushes.Yellow, _Transformed[0].x-2, _Transformed[0].y-2, 5, 5);
						}
					}

					// The viewport map is labelled and the surface rectangle is outlined in white,
					// using the same formula as Transform.
					if(mapping.IsViewport == true)
					{
						g.DrawString(Loc.Get("Viewport"), this.Font, Brushes.Black, 5, 5);

						_Transformed[0].x = (mapping.Left-mapping.CenterX)*mapping.Extent*scale + scale;
						_Transformed[0].y = (mapping.Top-mapping.CenterY)*mapping.Extent*scale + scale;
						_Transformed[1].x = (mapping.Right-mapping.CenterX)*mapping.Extent*scale + scale;
						_Transformed[1].y = (mapping.Top-mapping.CenterY)*mapping.Extent*scale + scale;
						_Transformed[2].x = (mapping.Right-mapping.CenterX)*mapping.Extent*scale + scale;
						_Transformed[2].y = (mapping.Bottom-mapping.CenterY)*mapping.Extent*scale + scale;
						g.DrawLine(Pens.White, _Transformed[0].x, _Transformed[0].y, _Transformed[1].x, _Transformed[1].y);
						g.DrawLine(Pens.White, _Transformed[1].x, _Transformed[1].y, _Transformed[2].x, _Transformed[2].y);
						g.DrawLine(Pens.White, _Transformed[2].x, _Transformed[2].y, _Transformed[0].x, _Transformed[2].y);
						g.DrawLine(Pens.White, _Transformed[0].x, _Transformed[2].y, _Transformed[0].x, _Transformed[0].y);
					}
				}
				catch(System.OverflowException)
				{}
				catch(System.IndexOutOfRangeException)
				{}
			}
			else
			{
				// Message shown when there is nothing to draw: a status line if no mesh exists
				// yet, otherwise a wrapped "unable to draw" text.
				if(g != null)
				{
					if(_RawMesh == null)
					{
						if(this._MainWindow.Pixie.IsConnected)
							g.DrawString(Loc.Get("GettingMesh"), this.Font, Brushes.Black, 5, 5);
						else
							g.DrawString(Loc.Get("RunAnalysisToView"), this.Font, Brushes.Black, 5, 5);
					}
					else
					{
						g.DrawString(Loc.Get("UnableToDraw"), this.Font, Brushes.Black, new RectangleF(5, 5, bm.Width-10, bm.Height-10));
					}
				}
			}

			return vertexCount;
		}

		/// <summary>
		/// Maps _RawData[v] into slot d. Valid is false for NaN x/y or negative W, and the vertex
		/// number and reset flag travel with the slot for hover tests.
		/// </summary>
		private void Transform(int v, int d, float scale, ViewportMapping mapping)
		{
			// Projecting world coordinates into screen coordinates is simple...
			if(mapping.Centered == true)
			{
				// Centered output for the 3D target: it is unscaled, x and y are negated, and
				// depth is multiplied by the mesh control's ZScale.
				_Transformed[d].x = -(_RawData[v].X - mapping.CenterX)*mapping.Extent;
				_Transformed[d].y = -(_RawData[v].Y - mapping.CenterY)*mapping.Extent;
				_Transformed[d].z = (_RawData[v].Z - mapping.CenterZ)*mapping.Extent*_MeshControl.ZScale;
			}
			else
			{
				// Bitmap output: pixel = (coord - centre) * extent * scale + scale. Depth is only
				// recentred, so negative values mark points behind the surface for clipping.
				_Transformed[d].x = (_RawData[v].X - mapping.CenterX)*mapping.Extent*scale + scale;
				_Transformed[d].y = (_RawData[v].Y - mapping.CenterY)*mapping.Extent*scale + scale;
				_Transformed[d].z = _RawData[v].Z - mapping.CenterZ;
			}

			_Transformed[d].Valid = (float.IsNaN(_Transformed[d].x) == false && float.IsNaN(_Transformed[d].y) == false && _RawData[v].WNegative == false);;
			_Transformed[d].Vertex = v;
			_Transformed[d].Reset = _RawData[v].Reset;
		}

		private void _Object_MouseDown(object sender, MouseEventArgs e)
		{
			// Uses slot 0 of _Transformed for hit testing, which overwrites whatever DrawMesh left
			// there.
			if((e.Button & MouseButtons.Left) != 0 && _Object.Image != null && _RawData != null)
			{
				// Focusing the grid first lets the selection change and MakeVisible take effect
				// there.
				_PostTransformGrid.Focus();

				ArrayList possibleMatches = new ArrayList();

				// Start out with a small radius, and work up until we find something
				// Because of the viewport matrix, it's almost impossible to click exactly on a vertex
				double radius = 4;
				// radius is compared with a squared pixel distance, so the search tries 4, 8, 16,
				// 32 and 64 (about 2 to 8 pixels) and then stops even if nothing was found.
				while(possibleMatches.Count == 0)
				{
					float scale = (float) _Object.Image.Width/2.0f;

					for(int i=0; i < _RawData.Length; i++)
					{
						Transform(i, 0, scale, _ObjectViewport);

						// Squared distance from the click to the vertex's mapped position; no
						// square root is needed because radius is squared too.
						double length = ((double) _Transformed[0].x-(double) e.X)*((double) _Transformed[0].x-(double) e.X) + ((double) _Transformed[0].y-(double) e.Y)*((double) _Transformed[0].y-(double) e.Y);
						if(length < radius)
						{
							possibleMatches.Add(i);
						}
					}

					if(radius > 50)
						break;
					radius *= 2.0;
				}

				// Repeated clicks cycle through overlapping hits: if the selected row is among
				// them, the next hit is chosen, wrapping to the first after the last.
				if(possibleMatches.Count > 0)
				{
					int matchIndex = -1;
					for(int i=0; i < possibleMatches.Count; i++)
					{
						if(_PostTransformGrid.SelectedItem == _PostTransformGrid.GetRow((int) possibleMatches[i]))
						{
							matchIndex = i;
							break;
						}
					}

					int selected;
					if(matchIndex == -1)
					{
						// Not already selected... select the first item found
						selected = (int) possibleMatches[0];
					}
					else
					{
						if(matchIndex == possibleMatches.Count-1)
						{
							// It's already selected... select the first item
							selected = (int) possibleMatches[0];
						}
						else
						{
							// Select the next item
							selected = (int) possibleMatches[matchIndex+1];
						}
					}

					// The selection change raises the grid's SelectionChanged, which repaints the
					// views with the new highlight.
					_PostTransformGrid.SelectedItem = _PostTransformGrid.GetRow(selected);
					_PostTransformGrid.MakeVisible(_PostTransformGrid.SelectedItem);
				}
			}
		}
	}
}
