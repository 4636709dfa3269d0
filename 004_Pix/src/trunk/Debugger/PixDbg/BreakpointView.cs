/*
 * Draws a margin beside the source text and handles clicks on it. Each breakpoint gets an icon at
 * its effective line. While debugging, each call stack frame that belongs to this file gets a
 * marker. A mouse Y position is turned into a 1-based line by dividing by TextFontHeight.
 * Releasing the left button toggles a breakpoint. Pressing the right button saves the line in
 * contextMenuFocus and opens a menu whose items act on that saved line. All changes go through
 * Model. The owner must set TextFontHeight, Path, Model and Breakpoints before the control paints
 * or takes clicks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Pix
{
	/// <summary>
	/// Margin control that shows breakpoints and call stack positions beside the source text.
	/// </summary>
	internal class BreakpointView : UserControl
	{
        /// <summary>
        /// Describes the index of the image used in each case in the breakpointImages image list.
        /// </summary>
        private enum ImageIndex : int
        {
            /// <summary>
            /// These values must follow the order of the SetKeyName calls in InitializeComponent,
            /// which number the icons 0 to 4. If the image list is reordered without changing these
            /// values, the wrong icon is drawn.
            /// </summary>
            Breakpoint = 0,
            DisabledBreakpoint = 1,
            CurrentPC = 2,
            EndOfExecutionBadge = 3,
            StackPC = 4
        }

        #region fields

        /// <summary>
        /// Pixel height of one source line. Both line conversions scale by this value, and
        /// ScreenToLine divides by it, so a zero value makes any click throw.
        /// </summary>
        public int TextFontHeight;
        public int PCLine;
        /// <summary>
        /// OnPaint draws these breakpoints. When this is null, breakpoint drawing is skipped but
        /// the call stack is still drawn.
        /// </summary>
        public BreakpointList Breakpoints;
        public Model Model;
        /// <summary>
        /// Compared with SourceLocation.FileName to choose which stack frames this margin shows. It
        /// is also used for every location built from a click.
        /// </summary>
        public string Path;

        #endregion // fields

        #region component variables

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip breakpointContextMenuStrip;
        private ToolStripMenuItem removeAllBreakpointsMenuItem;
        private ImageList breakpointImages;
        private ToolStripMenuItem InsertRemoveBreakpoint;
        private ToolStripMenuItem enableDisableBreakpointMenuItem;
        #endregion // Component variables


        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public BreakpointView()
		{
                        /// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
        #endregion // Constructor

        private void enableDisableBreakpointMenuItem_Click(object sender, System.EventArgs e)
        {
            // Acts on the line saved by the last right click, not on the current mouse position.
            // Each breakpoint at that line flips on its own, so a mix of enabled and disabled
            // breakpoints stays mixed, only inverted. SetBreakpointState is called once, after all
            // the flips.
            foreach (Breakpoint b in this.Model.GetBreakpointsFor(new SourceLocation(this.Path, this.contextMenuFocus)))
                b.Disabled = !b.Disabled;
            this.Model.SetBreakpointState();

        }

        /// <summary>
        /// Create context menu when right mouse button is clicked.
        /// </summary>
        /// <param name="e">Mouse event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int x = ScreenToLine(e.Location.Y);
            BreakpointSpecification b = new BreakpointSpecification(this.Path, x);
            switch(e.Button) 
			{
                case MouseButtons.Right:
                    // Saved here because the menu item handlers run later, after the menu closes,
                    // and must use the line under the original right click.
                    contextMenuFocus = x;
                    breakpointContextMenuStrip.Show(this, e.Location);
                    break;
            }
        }

        /// <summary>
        /// Toggle breakpoints when the left mouse button is kicked up.
        /// </summary>
        /// <param name="e">Mouse event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            int x = ScreenToLine(e.Location.Y);
            SourceLocation loc = new SourceLocation(this.Path, x);
            switch(e.Button) 
			{
                case MouseButtons.Left:
                    // The toggle happens on release, while the context menu opens on press.
                    this.Model.ToggleBreakpoint(loc);
                    break;
            }
        }

        #region paint method group

        /// <summary>
        /// Main drawing code.
        /// </summary>
        /// <param name="e">Paint event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            int yoffset;

            // Paint the breakpoints.
            if (this.Breakpoints != null)
            {
                foreach (Breakpoint b in this.Breakpoints)
                {
                    // The icon is placed at the line the Model reports as effective, which may not
                    // be the line stored in the breakpoint. The +3 offset moves the icon down
                    // within the line.
                    yoffset = LineToScreen(this.Model.GetEffectiveLineNumber(b));
                    e.Graphics.DrawImage(b.Disabled ? this.disabledBreakpointImage : this.breakpointImage, 0, yoffset + 3);
                }
            }

            // Paint the call stack
            if (this.Model.Debugging)
            {
                // The first frame of Model.CallStack is drawn as the current PC, and later frames
                // use the stack icon with a 1-pixel offset. topLevel is cleared even when the
                // first frame is in another file, so a caller frame in this file never gets the
                // current-PC icon.
                bool topLevel = true;       // First PC is special.
                bool stopped = this.Model.Stopped;

                foreach (SourceLocation loc in this.Model.CallStack)
                {
                    Image i;
                    int dy;

                    if (topLevel)
                    {
                        topLevel = false;
                        i = this.currentPCImage;
                        dy = 3;
                    }
                    else
                    {
                        i = this.stackPCImage;
                        dy = 1;
                    }

                    if (loc.FileName == Path)
                    {
                        yoffset = LineToScreen(loc.LineNumber);
                        e.Graphics.DrawImage(i, 0, yoffset + dy);
                        if (stopped)
                        {
                            // When Model.Stopped is true, this badge is drawn on every frame shown
                            // in this file, not just the top one.
                            e.Graphics.DrawImage(endOfExecutionBadgeImage, 0, yoffset + 3);
                        }
                    }
                }
            }
        }
        #endregion // paint method group

        #region helper functions

        private Image breakpointImage { get { return this.breakpointImages.Images[(int)ImageIndex.Breakpoint]; } }
        private Image disabledBreakpointImage { get { return this.breakpointImages.Images[(int)ImageIndex.DisabledBreakpoint]; } }
        private Image currentPCImage { get { return this.breakpointImages.Images[(int)ImageIndex.CurrentPC]; } }
        private Image stackPCImage { get { return this.breakpointImages.Images[(int)ImageIndex.StackPC]; } }
        private Image endOfExecutionBadgeImage { get { return this.breakpointImages.Images[(int)ImageIndex.EndOfExecutionBadge]; } }
        
        /// <summary>
        /// Convert from line number to screen offset.
        /// </summary>
        /// <param name="line">The line number</param>
        public int LineToScreen(int line)
        {
            return (line - 1) * TextFontHeight;
        }

        /// <summary>
        /// Convert from screen offset to line number.
        /// </summary>
        /// <param name="screen">The screen offset</param>
        private int ScreenToLine(int screen)
        {
            return 1 + (screen / TextFontHeight);
        }
        #endregion // helper functions

        
        private void RemoveAllBreakpoints_Click(object sender, System.EventArgs e)
        {
            this.Model.RemoveAllBreakpoints();
        }


        /// <summary>
        /// Releases the used resources.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// Disposing components also frees the context menu strip and the image list, because
			// both were created inside components.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BreakpointView));
            this.breakpointContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeAllBreakpointsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.breakpointImages = new System.Windows.Forms.ImageList(this.components);
            this.InsertRemoveBreakpoint = new System.Windows.Forms.ToolStripMenuItem();
            this.enableDisableBreakpointMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.breakpointContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // breakpointContextMenuStrip
            // 
            this.breakpointContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.InsertRemoveBreakpoint,
            this.enableDisableBreakpointMenuItem,
            this.removeAllBreakpointsMenuItem});
            this.breakpointContextMenuStrip.Name = "contextMenuStrip1";
            resources.ApplyResources(this.breakpointContextMenuStrip, "breakpointContextMenuStrip");
            // 
            // removeAllBreakpointsMenuItem
            // 
            this.removeAllBreakpointsMenuItem.Name = "removeAllBreakpointsMenuItem";
            resources.ApplyResources(this.removeAllBreakpointsMenuItem, "removeAllBreakpointsMenuItem");
            this.removeAllBreakpointsMenuItem.Click += new System.EventHandler(this.RemoveAllBreakpoints_Click);
            // 
            // breakpointImages
            // 
            this.breakpointImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("breakpointImages.ImageStream")));
            this.breakpointImages.TransparentColor = System.Drawing.Color.Transparent;
            this.breakpointImages.Images.SetKeyName(0, "Breakpoint.ico");
            this.breakpointImages.Images.SetKeyName(1, "BreakpointDisabled.ico");
            this.breakpointImages.Images.SetKeyName(2, "CurrentPC.ico");
            this.breakpointImages.Images.SetKeyName(3, "EndOfExecutionBadge.ico");
            this.breakpointImages.Images.SetKeyName(4, "StackPC.ico");
            // 
            // InsertRemoveBreakpoint
            // 
            this.InsertRemoveBreakpoint.Name = "InsertRemoveBreakpoint";
            resources.ApplyResources(this.InsertRemoveBreakpoint, "InsertRemoveBreakpoint");
            this.InsertRemoveBreakpoint.Click += new System.EventHandler(this.InsertRemoveBreakpoint_Click);
            this.enableDisableBreakpointMenuItem.Name = "enableDisableBreakpointMenuItem";
            resources.ApplyResources(this.enableDisableBreakpointMenuItem, "enableDisableBreakpointMenuItem");
            this.enableDisableBreakpointMenuItem.Click += new System.EventHandler(this.enableDisableBreakpointMenuItem_Click);
            // 
            // BreakpointView
            // 
            this.Name = "BreakpointView";
            resources.ApplyResources(this, "$this");
            this.breakpointContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Stays 0 until the first right click.
        /// </summary>
        private int contextMenuFocus;

        private void InsertRemoveBreakpoint_Click(object sender, EventArgs e)
        {
            // Uses the same saved line as the enable/disable menu item.
            this.Model.ToggleBreakpoint(new SourceLocation(this.Path, this.contextMenuFocus));
        }
    }
}
