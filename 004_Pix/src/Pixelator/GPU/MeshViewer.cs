/*
 * Shows one GPU event's vertices two ways: as a wireframe drawn into a bitmap, and as rows in a
 * grid of per-vertex values. ReceiveEvent passes a newly chosen row to ConstructMesh on the
 * control's thread. ConstructMesh fetches the mesh from the document and rebuilds the grid
 * columns. SetMesh then fills the rows and builds normalized 2D positions in _RawData, and
 * DrawMesh rasterizes those positions for the current primitive type. A click on the wireframe
 * selects the nearest vertex's row, and changing the selection redraws the wireframe with that
 * vertex's primitives highlighted.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Collections;
using Microsoft.Win32.SafeHandles;

using Pix;

namespace PixGpu
{
	/// <summary>
	/// The panel's children are a wireframe area and a vertex grid; an error label fills the panel
	/// and is hidden unless needed.
	/// </summary>
	public class MeshViewer : System.Windows.Forms.Panel
    {
        SavePictureBox      _Wireframe;
        Splitter            _Splitter;
        TreeGrid            _Vertices;

        /// <summary>
        /// Primitive type reported by the mesh; selects how DrawMesh groups vertices and which
        /// outline it draws for them.
        /// </summary>
        int                 _MeshType;
        /// <summary>
        /// Grid row of the event currently shown; ReceiveEvent compares against it to skip
        /// rebuilding the same mesh.
        /// </summary>
        TreeGridRow         _CurrentTreeGridRow;
        /// <summary>
        /// Two floats per vertex (x then y) in a normalized range of about -0.91 to 0.91; vertex n
        /// sits at index 2n, which is why indices are shifted by one bit to get row numbers.
        /// </summary>
        float[]             _RawData;
        RawMesh             _RawMesh;
        Bitmap              _Bitmap1;
        Bitmap              _Bitmap2;
        /// <summary>
        /// Picks which cached bitmap DrawMesh paints into; both caches are dropped together by
        /// _Wireframe_Resize.
        /// </summary>
        bool                _UseBitmap1         = false;
        /// <summary>
        /// Midpoint of the scaled x range found by SetMesh, subtracted so the mesh is centred on
        /// zero.
        /// </summary>
        float               _CenterX;
        float               _CenterY;
        /// <summary>
        /// Reciprocal of 0.55 times the larger of the x and y spans, so a centred mesh reaches at
        /// most 0.5 / 0.55 ≈ 0.91 of the half-width.
        /// </summary>
        float               _Extent;
        /// <summary>
        /// Scratch slots for up to four pixel-space vertices of the primitive being drawn; the fake
        /// quad type (13) is the only one that needs the fourth slot.
        /// </summary>
        FloatVector2[]      _Transformed;
        Panel               _ControlPanel;
        Label               _VerticesLabel;
        Label               _ScaleLabel;
        ComboBox            _Scale;
        Panel               _WireframePanel;
        /// <summary>
        /// Next free grid column index while ConstructMesh adds one column per mesh data name after
        /// the vertex-link column.
        /// </summary>
        int                 _ColumnCount;
        ToolTip             _ToolTip;
        GpuView             _ParentView;
        Label               _ErrorLabel;
        GpuDoc              _Document;
        MainWindow          _MainWindow;
        /// <summary>
        /// Set while ConstructMesh rebuilds the grid so that any DrawMesh call made in that window
        /// returns at once instead of drawing half-built data.
        /// </summary>
        bool                _DisableDrawMesh;

		public MeshViewer( GpuView parentView, GpuDoc parentDocument, MainWindow mainWindow )
		{
            _ParentView         = parentView;
            _Document           = parentDocument;
            _MainWindow         = mainWindow;
            _DisableDrawMesh    = false;

            _ToolTip            = new ToolTip();
            _ToolTip.ShowAlways = true;
            // Four slots are allocated up front because Transform writes into them by index and
            // never allocates.
            _Transformed        = new FloatVector2[4];
            _Transformed[0]     = new FloatVector2();
            _Transformed[1]     = new FloatVector2();
            _Transformed[2]     = new FloatVector2();
            _Transformed[3]     = new FloatVector2();

            _ErrorLabel                 = new Label();
            _ErrorLabel.Dock            = DockStyle.Fill;
            _ErrorLabel.TextAlign       = System.Drawing.ContentAlignment.MiddleCenter;
            _ErrorLabel.Font            = new System.Drawing.Font( "Arial", 16 );
            _ErrorLabel.Text            = Loc.Get( "CantDisplay" );
            _ErrorLabel.Visible         = false;
            Controls.Add( _ErrorLabel );

            _ControlPanel               = new Panel();
            _ControlPanel.Dock          = DockStyle.Top;
            _ControlPanel.BackColor     = System.Drawing.SystemColors.Control;
            _VerticesLabel              = new Label();
            _VerticesLabel.Text         = Loc.Get( "PostTransform" );
            _VerticesLabel.BackColor    = System.Drawing.SystemColors.Control;
            _VerticesLabel.Location     = new System.Drawing.Point( 25, 5 );
            _VerticesLabel.Width        = 150;
            _ControlPanel.Controls.Add( _VerticesLabel );
            _ScaleLabel                 = new Label();
            _ScaleLabel.Location        = new System.Drawing.Point( _VerticesLabel.Location.X + _VerticesLabel.Width + 5, _VerticesLabel.Location.Y );
            _ScaleLabel.Text            = Loc.Get( "WireframeScale" );
            _Scale                      = new ComboBox();
            _Scale.Location             = new System.Drawing.Point( _ScaleLabel.Location.X, _ScaleLabel.Location.Y + 15 );
            _Scale.Width                = 125;
            _Scale.DropDownStyle        = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _ControlPanel.Height        = _Scale.Location.Y + _Scale.Height + 5;
            _Scale.Items.Add( "x1" );
            _Scale.Items.Add( "x2" );
            _Scale.Items.Add( "x4" );
            _Scale.SelectedIndex        = 0;
            // Changing the zoom reuses the resize handler, which throws away the cached bitmaps so
            // they are recreated at the new multiplier.
            _Scale.SelectedIndexChanged += new EventHandler( _Wireframe_Resize );
            _ControlPanel.Controls.Add( _Scale );
            _ControlPanel.Controls.Add( _ScaleLabel );

            _WireframePanel         = new Panel();
            _WireframePanel.Dock    = DockStyle.Top;
            _WireframePanel.Resize += new EventHandler(_Wireframe_Resize);
            // AutoScroll lets the user scroll when the x2 or x4 bitmap is larger than the panel.
            _WireframePanel.AutoScroll = true;

            _Wireframe          = new SavePictureBox( false );
            // AutoSize makes the picture box match the bitmap, so mouse coordinates on it equal
            // bitmap pixel coordinates, which the click-to-select code relies on.
            _Wireframe.SizeMode = PictureBoxSizeMode.AutoSize;
            _Wireframe.DefaultName = "Mesh";
            _WireframePanel.Controls.Add( _Wireframe );

            _Splitter            = new Splitter();
            _Splitter.Dock       = DockStyle.Top;
            _Splitter.BorderStyle  = BorderStyle.Fixed3D;
            _Splitter.Height     = 6;

            _Vertices                   = new TreeGrid();
            _Vertices.Dock              = DockStyle.Fill;
            _Vertices.LinkClicked      += new TreeGrid.LinkClickedHandler( _Vertices_LinkClicked );
            _ToolTip.SetToolTip( _Vertices.Grid, Loc.Get( "DebugVertex" ) );
            // With WinForms docking, controls added later are docked first. This order puts the
            // control panel at the top, the wireframe below it, then the splitter, and lets the
            // grid fill the rest.
            Controls.Add( _Vertices );
            Controls.Add( _Splitter );
            Controls.Add( _WireframePanel );
            Controls.Add( _ControlPanel );
            Dock                        = DockStyle.Fill;
            BackColor                   = System.Drawing.SystemColors.Window;

            // These placeholder columns only show before the first mesh; ConstructMesh clears them
            // and adds a link column plus the mesh's own columns.
            _Vertices.AddColumn( 0, Loc.Get( "VertexVectors" ), TreeGridColumnType.Integer, ContentAlignment.MiddleLeft );
            _Vertices.AddColumn( 1, "Pos.x", TreeGridColumnType.Float, ContentAlignment.MiddleLeft );
            _Vertices.AddColumn( 2, "Pos.y", TreeGridColumnType.Float, ContentAlignment.MiddleLeft );
            _Vertices.AddColumn( 3, "Pos.z", TreeGridColumnType.Float, ContentAlignment.MiddleLeft );
            _Vertices.AddColumn( 4, "Pos.w", TreeGridColumnType.Float, ContentAlignment.MiddleLeft );
            Resize                     += new EventHandler(MeshViewer_Resize);
            // A new grid selection only needs a redraw, but it shares the resize handler, so the
            // bitmaps are also recreated.
            _Vertices.SelectionChanged += new TreeGrid.SelectionChangedHandler(_Wireframe_Resize);
            _Wireframe.MouseDown       += new MouseEventHandler(_Wireframe_MouseDown);
        }

        /// <summary>
        /// Paints the current mesh, or a status message, into a square bitmap whose side is the
        /// wireframe panel's smaller dimension times the zoom factor, and shows it in the picture
        /// box.
        /// </summary>
        void DrawMesh()
        {
            if( _DisableDrawMesh )
                return;

            Bitmap          bitmap;

            // Combo index 0, 1 and 2 map to zoom factors 1, 2 and 4.
            int             scale = 1;
            if( _Scale.SelectedIndex == 1 )
                scale = 2;
            else if( _Scale.SelectedIndex == 2 )
                scale = 4;

            if(_UseBitmap1)
            {
                if(_Bitmap1 == null)
                {
                    // The bitmap is created lazily at the current panel size; a panel with zero
                    // width or height leaves the previous image untouched.
                    int minDimension = Math.Min( _WireframePanel.Height, _WireframePanel.Width );
                    if( minDimension <= 0 )
                        return;
                    _Bitmap1 = new Bitmap( minDimension * scale, minDimension * scale );
                }
                bitmap = _Bitmap1;
            }
            else
            {
                if(_Bitmap2 == null)
                {
                    int minDimension = Math.Min( _WireframePanel.Height, _WireframePanel.Width );
                    if( minDimension <= 0 )
                        return;
                    _Bitmap2 = new Bitmap( minDimension * scale, minDimension * scale );
                }
                bitmap = _Bitmap2;
            }

            // Half the bitmap width serves as both the scale and the offset in Transform. On a
            // 200-pixel bitmap, a normalized x of 0.5 becomes 0.5 * 100 + 100 = 150.
            float           center  = bitmap.Width / 2f;
            Graphics        g       = Graphics.FromImage( bitmap );
            g.FillRectangle( Brushes.LightGray,  0, 0, bitmap.Width, bitmap.Height );

            if( _RawMesh != null && _RawData != null )
            {
                try
                {
                    // Holds the _RawData index (twice the row number) of the selected vertex, so
                    // it can be compared with the Vertex values that Transform stores.
                    int highlightIndex  = 0;
                    // Pass 0 draws everything in dark blue. Pass 1 runs only when a grid row is
                    // selected, and it redraws in red just the primitives that include the
                    // selected vertex.
                    for( int doHighlighting = 0; doHighlighting < 2; ++doHighlighting )
                    {
                        Pen pen = (doHighlighting == 0) ? Pens.DarkBlue : Pens.Red;

                        // The strip, list and fan cases below treat an invalid slot as "not yet
                        // filled", so each pass starts from empty slots.
                        _Transformed[0].Valid   = false;
                        _Transformed[1].Valid   = false;
                        _Transformed[2].Valid   = false;

                        // The first switch loads the next primitive's vertices into the slots and
                        // advances i by two floats per vertex consumed; a continue means too few
                        // vertices are loaded yet to draw anything.
                        for( int i = 0; i < _RawData.Length; )
                        {
                            switch (_MeshType)
                            {
                                case 1: // D3DPT_POINTLIST
                                    Transform( i, 0, center );
                                    i += 2;
                                    break;
                                case 3: // D3DPT_LINELIST
                                    // Once two vertices are loaded, each new vertex goes into slot
                                    // 1 and the previous slot-1 vertex rotates into slot 0 before
                                    // the line is drawn.
                                    if( ! _Transformed[0].Valid )
                                    {
                                        Transform( i, 0, center );
                                        i += 2;
                                        continue;
                                    }
                                    if( ! _Transformed[1].Valid )
                                    {
                                        Transform( i, 1, center );
                                        i += 2;
                                        break;
                                    }
                                    else
                                    {
                                        FloatVector2    swap    = _Transformed[0];
                                        _Transformed[0]         = _Transformed[1];
                                        _Transformed[1]         = swap;
                                        Transform( i, 1, center );
                                        i += 2;
                                    }
                                    break;
                                case 2: // D3DPT_LINESTRIP
                                    // Takes two consecutive vertices per step, so one step
                                    // consumes four floats.
                                    Transform( i, 0, center );
                                    Transform( i + 2, 1, center );
                                    i += 4;
                                    break;
                                case 13: // Fakery  2 tri's expanded from a line.
                                    // Four consecutive vertices are taken per step and later drawn
                                    // as a closed four-sided outline.
                                    Transform( i, 0, center );
                                    Transform( i + 2, 1, center );
                                    Transform( i + 4, 2, center );
                                    Transform( i + 6, 3, center );
                                    i += 8;
                                    break;
                                case 4: // D3DPT_TRIANGLELIST
                                case 8: // D3DPT_RECTLIST
                                    Transform( i, 0, center );
                                    Transform( i + 2, 1, center );
                                    Transform( i + 4, 2, center );
                                    i += 6;
                                    break;
                                case 5: // D3DPT_TRIANGLESTRIP
                                    // The first two vertices fill slots 0 and 1 without drawing.
                                    // Later, slot 0 keeps the first vertex, the previous newest
                                    // moves to slot 1, and the incoming vertex goes to slot 2.
                                    if( ! _Transformed[0].Valid )
                                    {
                                        Transform( i, 0, center );
                                        i += 2;
                                        continue;
                                    }
                                    if( ! _Transformed[1].Valid )
                                    {
                                        Transform( i, 1, center);
                                        i += 2;
                                        continue;
                                    }
                                    if( ! _Transformed[2].Valid )
                                    {
                                        Transform( i, 2, center );
                                        i += 2;
                                        break;
                                    }
                                    else
                                    {
                                        FloatVector2    swap    = _Transformed[1];
                                        _Transformed[1]         = _Transformed[2];
                                        _Transformed[2]         = swap;
                                        Transform( i, 2, center );
                                        i += 2;
                                    }
                                    break;
                                case 6: // D3DPT_TRIANGLEFAN
                                    // Slots rotate left before each new vertex enters slot 2, so
                                    // the slots hold the last three vertices. Drawing waits until
                                    // all three are valid, which is on the third vertex.
                                    FloatVector2 swapbc     = _Transformed[0];
                                    _Transformed[0]         = _Transformed[1];
                                    _Transformed[1]         = _Transformed[2];
                                    _Transformed[2]         = swapbc;
                                    Transform( i, 2, center );
                                    i += 2;
                                    if( ! _Transformed[0].Valid || ! _Transformed[1].Valid )
                                        continue;
                                    break;
                            }

                            switch (_MeshType)
                            {
                                case 8: // D3DPT_RECTLIST
                                    // In the highlight pass, a primitive is skipped unless one of
                                    // its slots came from the selected vertex.
                                    if( doHighlighting == 1 && _Transformed[0].Vertex != highlightIndex && _Transformed[1].Vertex != highlightIndex && _Transformed[2].Vertex != highlightIndex )
                                        break;

                                    // Vertex 2 is only a point on the original triangle, we need to solve for it.
                                    FloatVector2    v3 = new FloatVector2();
                                    // The three loaded points are treated as corners of an
                                    // axis-aligned rectangle, and the opposite corner v3 is solved
                                    // from them. Example: (10,10), (50,10), (10,40) share x
                                    // between slots 0 and 2, so v3.x = 50, and their y values
                                    // differ, so v3.y = 40.
                                    if( _Transformed[0].x == _Transformed[2].x )    // X coords match?
                                        v3.x = _Transformed[1].x;
                                    else
                                        v3.x = _Transformed[2].x;

                                    if( _Transformed[0].y == _Transformed[2].y )    // Y coords match?
                                        v3.y = _Transformed[1].y;
                                    else
                                        v3.y = _Transformed[2].y;

                                    // The slots are rewritten into the rectangle's remaining
                                    // corners. In the example, slot 1 becomes (50,10) and slot 2
                                    // becomes (10,40), so the outline runs 10,10 → 50,10 → 50,40 →
                                    // 10,40.
                                    _Transformed[1].x  = v3.x;
                                    _Transformed[1].y  = _Transformed[0].y;
                                    _Transformed[2].x = _Transformed[0].x;
                                    _Transformed[2].y = v3.y;

                                    g.DrawLine( pen, _Transformed[0].x, _Transformed[0].y,  _Transformed[1].x, _Transformed[1].y);
                                    g.DrawLine( pen, _Transformed[1].x, _Transformed[1].y,  v3.x,              v3.y );
                                    g.DrawLine( pen, v3.x,              v3.y,               _Transformed[2].x, _Transformed[2].y );
                                    g.DrawLine( pen, _Transformed[2].x, _Transformed[2].y,  _Transformed[0].x, _Transformed[0].y );
                                    break;
                                case 13: // Fakery  2 tri's expanded from a line.
                                    if( doHighlighting == 1 && _Transformed[0].Vertex != highlightIndex && _Transformed[1].Vertex != highlightIndex && _Transformed[2].Vertex != highlightIndex && _Transformed[3].Vertex != highlightIndex)
                                        break;

                                    g.DrawLine( pen, _Transformed[0].x, _Transformed[0].y, _Transformed[1].x, _Transformed[1].y );
                                    g.DrawLine( pen, _Transformed[1].x, _Transformed[1].y, _Transformed[2].x, _Transformed[2].y );
                                    g.DrawLine( pen, _Transformed[2].x, _Transformed[2].y, _Transformed[3].x, _Transformed[3].y );
                                    g.DrawLine( pen, _Transformed[3].x, _Transformed[3].y, _Transformed[0].x, _Transformed[0].y );
                                    break;
                                case 1: // D3DPT_POINTLIST
                                    if( doHighlighting == 1 && _Transformed[0].Vertex != highlightIndex )
                                        break;
                                    // Points are drawn as small 2-pixel squares so that single
                                    // vertices stay visible.
                                    g.DrawRectangle( pen, _Transformed[0].x, _Transformed[0].y, 2, 2);
                                    break;
                                case 2: // D3DPT_LINESTRIP
                                case 3: // D3DPT_LINELIST
                                    if( doHighlighting == 1 && _Transformed[0].Vertex != highlightIndex && _Transformed[1].Vertex != highlightIndex )
                                        break;
                                    g.DrawLine( pen, _Transformed[0].x, _Transformed[0].y,  _Transformed[1].x, _Transformed[1].y);
                                    break;
                                default:
                                    // Any type not listed, including triangle lists, strips and
                                    // fans, is drawn as a closed triangle from slots 0 to 2.
                                    if( doHighlighting == 1 && _Transformed[0].Vertex != highlightIndex && _Transformed[1].Vertex != highlightIndex && _Transformed[2].Vertex != highlightIndex )
                                        break;
                                    g.DrawLine( pen, _Transformed[0].x, _Transformed[0].y,  _Transformed[1].x, _Transformed[1].y);
                                    g.DrawLine( pen, _Transformed[1].x, _Transformed[1].y,  _Transformed[2].x, _Transformed[2].y);
                                    g.DrawLine( pen, _Transformed[2].x, _Transformed[2].y,  _Transformed[0].x, _Transformed[0].y);
                                    break;
                            }
                        }

                        // After the base pass, the selected row's vertex is marked with a yellow
                        // square centred on its position. The red pass then follows, or the loop
                        // ends when there is no selection.
                        if( _Vertices.SelectedItem != null && doHighlighting == 0 )
                        {
                            // Column 0 holds the vertex number as text; doubling it gives the
                            // index into _RawData.
                            highlightIndex = int.Parse( (string) _Vertices.SelectedItem.GetValue( 0 ) ) * 2;
                            Transform( highlightIndex, 0, center );
                            g.FillRectangle( Brushes.Yellow, _Transformed[0].x - 3, _Transformed[0].y - 3, 7, 7 );
                        }
                        else
                            break;
                    }
                }
                catch(OverflowException)
                {}
                catch(IndexOutOfRangeException)
                {}
            }
            else
                if( _RawMesh == null )
                    if( _MainWindow.Pixie.IsConnected )
                        g.DrawString( Loc.Get( "GettingMesh" ), Font, Brushes.Black, 5, 5 );
                    else
                        g.DrawString( Loc.Get( "RunAnalysisToView" ), Font, Brushes.Black, 5, 5 );
                else
                    g.DrawString( Loc.Get( "UnableToDraw" ), Font, Brushes.Black, new RectangleF( 5, 5, bitmap.Width - 10, bitmap.Height - 10 ) );

            // The same cached bitmap is redrawn in place and reassigned, so the picture box picks
            // up the new contents.
            _Wireframe.Image    = bitmap;
        }

        /// <summary>
        /// Converts vertex v (an index into _RawData) to bitmap pixels in slot d, marks the slot
        /// filled, and records v so highlight tests can match it.
        /// </summary>
        void Transform( int v, int d, float scale )
        {
            _Transformed[d].x           = _RawData[v    ] * scale + scale;
            _Transformed[d].y           = _RawData[v + 1] * scale + scale;
            _Transformed[d].Valid       = true;
            _Transformed[d].Vertex      = v;
        }

        /// <summary>
        /// Rebuilds the grid and wireframe for _CurrentTreeGridRow's event. The caller must have
        /// set that row, because its Event is read without a check.
        /// </summary>
        public void ConstructMesh()
        {
            _DisableDrawMesh                                            = true;
            _RawData                                                    = null;
            _Vertices.ClearRows();
            _Vertices.ClearColumns();

            // Invalidate with Update repaints the cleared grid and wait cursor at once, before the
            // possibly slow fetch of the mesh.
            TopLevelControl.Cursor                                      = System.Windows.Forms.Cursors.WaitCursor;

            Invalidate( true );
            Update();

            // Column 0 shows the vertex number as a link; clicking it sends the vertex to the
            // debugger tab.
            _Vertices.AddColumn( 0, Loc.Get( "Vertex" ), TreeGridColumnType.Link, ContentAlignment.MiddleCenter );
            _ColumnCount                    = 1;

            this._RawMesh = _Document.GetMesh( _CurrentTreeGridRow.Event );
            // When there is no mesh or no data, the columns are cleared and the current row is
            // forgotten, so a later event for the same row tries the fetch again.
            if( _RawMesh == null || _RawMesh.Data.Length == 0 )
            {
                _RawData        = null;
                _Vertices.ClearColumns();
                _CurrentTreeGridRow = null;
            }
            else
            {
                foreach(string columnName in _RawMesh.Columns)
                    _Vertices.AddColumn( _ColumnCount++, columnName, TreeGridColumnType.Float, ContentAlignment.MiddleCenter );

                // SetMesh counts data columns from the grid, so the mesh's columns must be added
                // before it is called.
                SetMesh( _RawMesh.MeshType, _RawMesh.Data, _RawMesh.XOffset, _RawMesh.YOffset, _RawMesh.XScale, _RawMesh.YScale );
            }
            _Vertices.ResizeAndRedraw();

            _DisableDrawMesh = false;
            // Drawing is re-enabled only after the grid is complete, then done once with the final
            // data.
            DrawMesh();

            TopLevelControl.Cursor                                      = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Responds to document events by rebuilding the view when a different event row is chosen,
        /// but only while this viewer's tab is showing.
        /// </summary>
        public void ReceiveEvent( BCEvent thisEvent, TreeGridRow row, float cursorValue  )
        {
            // Only useful if we have a main window (skip during document loading).
            if( Parent == null || Parent.Parent == null || ((TabControl) Parent.Parent).SelectedTab != Parent )
                return;

            // Any earlier error message is hidden; the wireframe area itself shows status text
            // when nothing can be drawn.
            _ErrorLabel.Visible = false;

            // RedrawAll forgets the current row so that even the same row is rebuilt.
            if( thisEvent == BCEvent.RedrawAll )
                _CurrentTreeGridRow = null;

            if( row != null && _CurrentTreeGridRow != row )
            {
                _CurrentTreeGridRow = row;
                // Invoke runs ConstructMesh synchronously on the thread that owns this control.
                Invoke( new MethodInvoker( ConstructMesh ) );
            }
        }

        /// <summary>
        /// Fills the grid with per-vertex values and computes the normalized 2D positions that
        /// DrawMesh and the click handler use. Each 8-float record holds four presence flags
        /// followed by four values.
        /// </summary>
        void SetMesh( int meshType, float[] buffer, float xOffset, float yOffset, float xScale, float yScale )
        {
            // A buffer that is not a whole number of 8-float records is ignored; _RawData stays
            // null, and DrawMesh then shows the "unable to draw" text.
            if( buffer.Length % 8 != 0 )
                return;

            _MeshType = meshType;

            float minX      = float.MaxValue;
            float minY      = float.MaxValue;
            float minZ      = float.MaxValue;
            float maxX      = float.MinValue;
            float maxY      = float.MinValue;
            float maxZ      = float.MinValue;

            // Must be 8 wide - all meshes seen thus far have been either 0, 4, or 8 wide for valid buffers - 5/3/2007.
            int         numVerticies            = buffer.Length / ( 2 * (_Vertices.ColumnCount - 1 ));
            // Data columns come in groups of four, one record per vertex per group, so 8 data
            // columns give 2 groups.
            int         numSingles              = (_Vertices.ColumnCount - 1) >> 2;
            int         offset                  = 0;
            // The buffer is stored group by group: all vertices' records for columns 1–4, then all
            // for columns 5–8. A single running offset walks it in that order.
            for( int i = 0; i < numSingles; ++i )
            {
                for( int j = 0; j < numVerticies; ++j )
                {
                    TreeGridRow             row;
                    // Rows are created while reading the first group, and later groups fill
                    // further columns of the same rows. The bounding box uses only the first
                    // group's first two values, scaled.
                    if( i == 0 )
                    {
                        row                         = new TreeGridRow( -1, _Vertices );
                        row.SetValue( 0, j.ToString() );
                        _Vertices.AddRow( row );

                        minX                        = Math.Min( minX, buffer[offset + 4] * xScale );
                        maxX                        = Math.Max( maxX, buffer[offset + 4] * xScale );
                        minY                        = Math.Min( minY, buffer[offset + 5] * yScale );
                        maxY                        = Math.Max( maxY, buffer[offset + 5] * yScale );
                    }
                    else
                        row                         = _Vertices.GetRow( j );

                    for( int c = 0; c < 4; ++c )
                        if( buffer[offset + c] != 0.0f )
                            row.SetValue( (i * 4) + c + 1, buffer[offset + c + 4] );
                        else
                            row.SetValue( (i * 4) + c + 1, float.NaN );

                    offset += 8;
                }
            }

            // The centre and extent map the scaled bounding box to about ±0.91. For x from 0 to 10
            // and a larger span of 10, the centre is 5 and the extent is 1/5.5, so x = 10 becomes
            // 0.909.
            _CenterX = ( maxX + minX ) / 2.0f;
            _CenterY = ( maxY + minY) / 2.0f;

            float       xSize   = maxX - minX;
            float       ySize   = maxY - minY;
            _Extent             = Math.Max( xSize, ySize );
            _Extent             = 1.0f / ( _Extent * 0.55f );

            // Positions are read back from grid columns 1 and 2, which hold the first group's
            // first two values, including any NaN stored for an absent component.
            _RawData                = new float[ numVerticies * 2 ];
            for( int i = 0; i < numVerticies; ++i )
            {
                TreeGridRow     row             = _Vertices.GetRow( i );
                _RawData[i * 2 + 0]             = ( ((float) row.GetValue( 1 )) * xScale - _CenterX ) * _Extent;
                _RawData[i * 2 + 1]             = ( ((float) row.GetValue( 2 )) * yScale - _CenterY ) * _Extent;
            }
        }

        /// <summary>
        /// Keeps the wireframe at half the viewer's height; this overrides any splitter drag
        /// whenever the viewer resizes.
        /// </summary>
        void MeshViewer_Resize(object sender, System.EventArgs e)
        {
            _WireframePanel.Height      = ClientRectangle.Height / 2;
        }

        /// <summary>
        /// Drops both cached bitmaps so DrawMesh creates new ones at the current panel size and
        /// zoom, then redraws.
        /// </summary>
        void _Wireframe_Resize(object sender, System.EventArgs e)
        {
            _Bitmap1 = null;
            _Bitmap2 = null;
            DrawMesh();
        }

        /// <summary>
        /// On a left click, selects the grid row of a vertex near the click. Repeated clicks cycle
        /// through vertices that overlap at that spot.
        /// </summary>
        void _Wireframe_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if( ( e.Button & System.Windows.Forms.MouseButtons.Left ) != 0 && _Wireframe.Image != null && _RawData != null )
            {
                _Vertices.Focus();

                ArrayList       matchedVertices = new ArrayList();
                
                // Start by searching for very "close" matches - which lets the user work their way outward if they are clicking too broadly...
                double          distToBeat      = 4.0;

                while( matchedVertices.Count == 0 )
                {
                    // This uses the same centre as DrawMesh, so positions match the displayed
                    // pixels.
                    float        center          = _Wireframe.Image.Width / 2f;
                    for (int i = 0; i < _RawData.Length; i += 2)
                    {
                        // Transform reuses slot 0 as scratch; DrawMesh clears its slots before
                        // use, so nothing is lost.
                        Transform( i, 0, center );
                        double      xDiff           = (_Transformed[0].x - e.X);
                        double      yDiff           = (_Transformed[0].y - e.Y);
                        double      dist            = (xDiff * xDiff + yDiff * yDiff);
                        if( dist < distToBeat )
                            matchedVertices.Add( i );
                    }

                    // If we've gotten too far away - just give up - otherwise, try again with
                    // a larger search radius.
                    if( distToBeat > 50.0 )
                        break;

                    distToBeat *= 2.0;
                }

                // Did we find something?
                if( matchedVertices.Count > 0 )
                {
                    // If there were multiple vertices that matched, then search for our current selected
                    // vertex, and select the next one in the list (circular).
                    int             selectedIndex       = -1;
                    // Matches hold _RawData indices; shifting right by one gives the row number
                    // used to compare with the current selection.
                    for( int i = 0; i < matchedVertices.Count; ++i )
                        if( _Vertices.SelectedItem == _Vertices.GetRow((int) matchedVertices[i] >> 1 ))
                        {
                            selectedIndex               = i;
                            break;
                        }

                    int             index;
                    // With no selected match, the first match is taken. If the selection is the
                    // last match, it wraps back to the first; otherwise the next match after the
                    // selection is taken.
                    if( selectedIndex == -1 )
                        index               = (int) matchedVertices[0];
                    else if( selectedIndex == matchedVertices.Count - 1 )
                        index               = (int) matchedVertices[0];
                    else
                        index               = (int) matchedVertices[selectedIndex + 1];

                    _Vertices.SelectedItem  = _Vertices.GetRow( index >> 1 );
                    // Scrolls the grid so the chosen row is on screen.
                    _Vertices.MakeVisible( _Vertices.SelectedItem );
                }
            }
        }

        /// <summary>
        /// Sends the clicked row's vertex number (column 0 text) and the shown event to the
        /// debugger tab.
        /// </summary>
        void _Vertices_LinkClicked( object sender, Pix.TreeGridLinkEventArgs e )
        {
            _ParentView.DebuggerTab.DebugVertex( _CurrentTreeGridRow.Event, int.Parse( (string) e.Row.GetValue( 0 ) ) );
        }
    };
}
