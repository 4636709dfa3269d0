/*
 * Owner-drawn WinForms menu item that measures and paints its own background, text, shortcut and
 * glyph column. OnMeasureItem runs per item and keeps running maxima of text and shortcut widths
 * in static fields shared by every instance; it resets them when it reaches the parent's first
 * visible item. OnDrawItem then snapshots the shared text width and paints the row. Drawing
 * chooses between tinted fills and plain outlines using a screen bit depth that is computed lazily
 * and cached until display settings change. Top-level items get centered text on the menu bar
 * color, while submenu items get a shaded icon column, left text, right shortcut and a check or
 * image glyph.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace talrolor
{
    public class CustomDrawMenuItem : MenuItem
    {
        /// <summary>
        /// Holds -1 while no value is cached. The BitDepth getter fills it, and ResetBitDepth or a
        /// display change puts it back to -1.
        /// </summary>
        static int bitDepth = -1;

        /// <summary>
        /// Added to every measured item height. widthSpacing pads the text start and is added four
        /// times to submenu widths.
        /// </summary>
        private const int heightSpacing = 0;
        private const int widthSpacing = 2;

        /// <summary>
        /// Read once when the type initializes and read again in DisplaySettingsChanged, so the bar
        /// fill follows system color changes.
        /// </summary>
        static Color MenuBarColor =
            ColorTranslator.FromWin32(Win32APIs.GetSysColor(30));

        /// <summary>
        /// Refreshes the bar color, removes itself from SystemEvents, and clears the cached depth.
        /// The next BitDepth read subscribes again, so one subscription goes with each cached
        /// value.
        /// </summary>
        private static void DisplaySettingsChanged(object sender, EventArgs e)
        {
            MenuBarColor = ColorTranslator.FromWin32(Win32APIs.GetSysColor(30));
            SystemEvents.DisplaySettingsChanged -= new EventHandler(DisplaySettingsChanged);
            ResetBitDepth();
        }

        /// <summary>
        /// Uses double-checked locking. The outer test skips the lock once a value is cached, and
        /// the inner test stops two threads from both subscribing and querying. The value is the
        /// product of two GetDeviceCaps results on the screen DC, and callers compare it against 8.
        /// </summary>
        static int BitDepth
        {
            get
            {
                if (-1 == bitDepth)
                {
                    lock (typeof(CustomDrawMenuItem))
                    {
                        if (-1 == bitDepth)
                        {
                            SystemEvents.DisplaySettingsChanged +=
                                new EventHandler(DisplaySettingsChanged);

                            // The finally block releases the screen DC even if a GetDeviceCaps
                            // call throws.
                            IntPtr hdc = Win32APIs.GetDC(IntPtr.Zero);
                            try
                            {
                                bitDepth = Win32APIs.GetDeviceCaps(hdc, 12);
                                bitDepth *= Win32APIs.GetDeviceCaps(hdc, 14);
                            }
                            finally
                            {
                                Win32APIs.ReleaseDC(IntPtr.Zero, hdc);
                            }
                        }
                    }
                }
                return bitDepth;
            }
        }

        /// <summary>
        /// Only sets the cache back to -1 and leaves the event subscription as it is. The next
        /// BitDepth read recomputes the value.
        /// </summary>
        public static void ResetBitDepth()
        {
            bitDepth = -1;
        }

        // Normal MenuItem processing
        static Image checkGlyph;
        /// <summary>
        /// Static glyph caches are shared by all items. They are built on first use by CheckGlyph
        /// and RadioGlyph.
        /// </summary>
        static Image radioGlyph;

        /// <summary>
        /// Stays null when no shortcut is set. It is written only by the Shortcut setter declared
        /// here and is drawn and measured as the right-hand column.
        /// </summary>
        string shortcutText;
        /// <summary>
        /// When non-null, OfficeXPDrawMenuGlyph draws Images[imageIndex] in place of the check
        /// glyph, so imageIndex must be a valid index into it.
        /// </summary>
        ImageList imageList;
        int imageIndex;
        private object tag;

        /// <summary>
        /// Per-item snapshot of sharedMaxMenuTextWidth, taken at the first draw after a measuring
        /// pass. Measuring the first visible item clears the flag so the next draw takes a fresh
        /// snapshot.
        /// </summary>
        private bool isMaxMenuTextWidthSet = false;
        private int maxMenuTextWidth = 0;

        // Shared with all submenu items
        static int sharedMaxMenuTextWidth = 0;
        /// <summary>
        /// Running maxima for the menu being measured. Because they are static, any
        /// CustomDrawMenuItem menu being measured overwrites them.
        /// </summary>
        static int sharedMaxMenuShortCutWidth = 0;

        /// <summary>
        /// Each constructor sets OwnerDraw; without it, WinForms would not call OnMeasureItem or
        /// OnDrawItem.
        /// </summary>
        public CustomDrawMenuItem()
        {
            OwnerDraw = true;
        }

        public CustomDrawMenuItem(string name)
            : base(name)
        {
            OwnerDraw = true;
        }

        public CustomDrawMenuItem(string name, EventHandler handler)
            : base(name, handler)
        {
            OwnerDraw = true;
        }

        public CustomDrawMenuItem(string name, MenuItem[] items)
            : base(name, items)
        {
            OwnerDraw = true;
        }

        /// <summary>
        /// Built on first read with MakeCheck(true) and then reused from the static field.
        /// </summary>
        static Image CheckGlyph
        {
            get
            {
                if (null == checkGlyph)
                {
                    checkGlyph = MakeCheck(true);
                }
                return checkGlyph;
            }
        }

        /// <summary>
        /// Built on first read and then reused from radioGlyph.
        /// </summary>
        static Image RadioGlyph
        {
            get
            {
                if (null == radioGlyph)
                {
                    radioGlyph = MakeCheck(true);
                }
                return radioGlyph;
            }
        }

        /// <summary>
        /// Draws a checkmark when check is true and a bullet when it is false, onto a bitmap of the
        /// system menu check size. MakeTransparent then makes the bitmap's background color
        /// transparent. The caller keeps the bitmap.
        /// </summary>
        static Image MakeCheck(bool check)
        {
            Size size = SystemInformation.MenuCheckSize;
            Rectangle chkRect = new Rectangle(0, 0, size.Width, size.Height);
            Bitmap bmp = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                if (check)
                    ControlPaint.DrawMenuGlyph(g, chkRect, MenuGlyph.Checkmark);
                else
                    ControlPaint.DrawMenuGlyph(g, chkRect, MenuGlyph.Bullet);
                bmp.MakeTransparent();
            }
            return bmp;
        }

        /// <summary>
        /// Submenu items with a shortcut yield Text, a tab, then shortcutText. Top-level items, and
        /// items with no shortcut, yield Text alone.
        /// </summary>
        string FullMenuText
        {
            get
            {
                String menuTxt = Text;
                // An item counts as top-level only when its parent is the MainMenu itself, that
                // is, an entry on the menu bar.
                bool isTopLevel = (Parent == GetMainMenu());
                if (!isTopLevel && shortcutText != null)
                {
                    menuTxt = Text + "\t" + shortcutText;
                }
                return menuTxt;
            }
        }

        // Properties
        public new Shortcut Shortcut
        {
            // This property hides the inner Shortcut property of MenuItem
            get
            {
                return base.Shortcut;
            }
            set
            {
                base.Shortcut = value;
                // Shortcut values are Keys combinations, so the cast is valid, and the Keys type
                // converter supplies the display string. Shortcut.None stores null, so no shortcut
                // column is drawn.
                shortcutText = (value == Shortcut.None) ? null : TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)value);
            }
        }

        public ImageList Glyph
        {
            get
            {
                return imageList;
            }
            set
            {
                imageList = value;
            }
        }

        public int ImageIndex
        {
            get
            {
                return imageIndex;
            }
            set
            {
                imageIndex = value;
            }
        }

        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        // Functions
        public override MenuItem CloneMenu()
        {
            // The base CloneMenu(this) copies the MenuItem state. The lines after it copy the
            // custom fields, so the ImageList reference is shared with the source item.
            CustomDrawMenuItem newItem = new CustomDrawMenuItem();
            newItem.CloneMenu(this);
            newItem.Glyph = Glyph;
            newItem.Tag = Tag;
            ((MenuItem)newItem).Shortcut = Shortcut;
            newItem.ImageIndex = ImageIndex;
            return newItem;
        }
        /// <summary>
        /// Shows the underlined mnemonic unless the draw state carries NoAccelerator. Measuring
        /// passes 0, so it always measures with prefixes shown. The caller disposes the result.
        /// </summary>
        StringFormat CreateStringFormat(DrawItemState state)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.HotkeyPrefix = HotkeyPrefix.Show;
            if ((state & DrawItemState.NoAccelerator) == DrawItemState.NoAccelerator)
                stringFormat.HotkeyPrefix = HotkeyPrefix.Hide;
            return stringFormat;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (!Visible) return;   // Mono asks hidden items to draw too (in no height)

            Font menuFont = SystemInformation.MenuFont;
            DrawItemState state = e.State;

            bool isTopLevel = (Parent == GetMainMenu());

            bool isSelected = (state & DrawItemState.Selected) == DrawItemState.Selected;
            bool isDisabled = (state & DrawItemState.Disabled) == DrawItemState.Disabled;
            bool isGrayed = (state & DrawItemState.Grayed) == DrawItemState.Grayed;
            bool isHotLight = (state & DrawItemState.HotLight) == DrawItemState.HotLight;
            bool isInactive = (state & DrawItemState.Inactive) == DrawItemState.Inactive;

            // Any of these three states switches the text to GrayText.
            bool isInactiveOrDisabled = isDisabled || isGrayed || isInactive;

            // Menu separators are items whose text is exactly "-".
            bool isSeparator = Text == "-";

            // Takes the shared width snapshot described at the field. OnDrawItem does not read it
            // again; WinXPDrawMenuText uses it for tab stops.
            if (!isMaxMenuTextWidthSet)
            {
                maxMenuTextWidth = sharedMaxMenuTextWidth;
                isMaxMenuTextWidthSet = true;
            }

            Size iconSize = SystemInformation.SmallIconSize;
            Graphics g = e.Graphics;

            // Submenu rows get a Window-colored body and a left column icon width + 8 wide. For
            // example, 16 px icons give a 24 px column.
            if (!isTopLevel)
            {
                using (Brush iconBrush = new SolidBrush(XpSystemColors.ControlColor))
                using (Brush background = new SolidBrush(SystemColors.Window))
                {
                    g.FillRectangle(background, e.Bounds);
                    g.FillRectangle(iconBrush, new Rectangle(e.Bounds.X, e.Bounds.Y, iconSize.Width + 8, e.Bounds.Height));
                }


            }
            else
            {
                // On the bar, a selected item, meaning its dropdown is open, is filled with the
                // control color. Any other bar item gets the menu bar color.
                if (isSelected)
                {
                    using (Brush iconBrush = new SolidBrush(XpSystemColors.ControlColor))
                    using (Brush background = new SolidBrush(SystemColors.Window))
                    {
                        g.FillRectangle(background, e.Bounds);
                        g.FillRectangle(iconBrush, e.Bounds);
                    }
                }
                else
                {
                    using (Brush background = new SolidBrush(MenuBarColor))
                    {
                        g.FillRectangle(background, e.Bounds);
                    }
                }
            }

            // Separators stop after the background and a mid-height line. With 16 px icons the
            // line starts at x + 26, 2 px right of the icon column.
            if (isSeparator)
            {
                using (Pen separatorPen = new Pen(SystemColors.ControlDark))
                {
                    separatorPen.Width = 1.0f;
                    g.DrawLine(separatorPen, new Point(e.Bounds.X + iconSize.Width + 10, e.Bounds.Y + e.Bounds.Height / 2),
                        new Point(e.Bounds.X + e.Bounds.Width - 5, e.Bounds.Y + e.Bounds.Height / 2));
                }
                return;
            }


            // Shrunk by one pixel because DrawRectangle covers width + 1 pixels. For example, a
            // 100 px row is outlined from x to x + 99.
            Rectangle itemBounds = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1,
                e.Bounds.Height - 1);

            // Text starts 2 px in, and submenu text also skips the icon column: 2 + 16 + 8 = 26 px
            // with 16 px icons.
            int textX = e.Bounds.X + widthSpacing;
            if (!isTopLevel)
                textX += iconSize.Width + 8;

            // Highlights a selected submenu item, or a bar item under the mouse (HotLight).
            // Disabled items never get the highlight. Above 8 bits the row also gets the selection
            // fill; otherwise it gets only the border.
            if ((isSelected && !isTopLevel) || (isTopLevel && isHotLight != false))
            {

                if (!isDisabled)
                {
                    using (Brush fillColor = new SolidBrush(SystemColors.Window))
                        g.FillRectangle(fillColor, e.Bounds);
                    if (BitDepth > 8)
                        using (Brush selectColor = new SolidBrush(XpSystemColors.SelectionColor))
                            g.FillRectangle(selectColor, itemBounds);
                    using (Pen borderColor = new Pen(SystemColors.Highlight))
                        g.DrawRectangle(borderColor, itemBounds);
                }
            }

            Brush textBrush = null;
            if (!isInactiveOrDisabled)
                textBrush = new SolidBrush(SystemColors.MenuText);
            else
                textBrush = new SolidBrush(SystemColors.GrayText);



            // An open bar item gets its left, top and right edges drawn and its bottom edge left
            // undrawn.
            if (isTopLevel)
            {
                if (isSelected)
                {
                    using (Pen borderPen = new Pen(SystemColors.ControlDark))
                    {
                        g.DrawLine(borderPen, itemBounds.X, itemBounds.Y + itemBounds.Height,
                            itemBounds.X, itemBounds.Y);
                        g.DrawLine(borderPen, itemBounds.X, itemBounds.Y, itemBounds.X + itemBounds.Width,
                            itemBounds.Y);
                        g.DrawLine(borderPen, itemBounds.X + itemBounds.Width, itemBounds.Y,
                            itemBounds.X + itemBounds.Width, itemBounds.Y + itemBounds.Height);
                    }
                }
            }
            // The bounds are inset 2 px at the top and bottom. The width is the row width minus 8
            // whatever textX is.
            Rectangle textBounds = new Rectangle(textX, e.Bounds.Y + 2, e.Bounds.Width - 8, e.Bounds.Height - 4);

            //
            // Draw the text figuring out state and hot keys.
            //

            StringFormat stringFormat;

            stringFormat = CreateStringFormat(e.State);
            // Bar items draw centered FullMenuText, which for them is just Text. Submenu items
            // draw Text left-aligned, then the shortcut right-aligned in the same rectangle with X
            // moved to 0, so the shortcut ends at Bounds.Width - 8.
            if (isTopLevel)
            {
                stringFormat.Alignment = StringAlignment.Center;
                g.DrawString(FullMenuText, menuFont, textBrush, textBounds, stringFormat);
            }
            else
            {
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Near;
                g.DrawString(Text, menuFont, textBrush, textBounds, stringFormat);
                stringFormat.Alignment = StringAlignment.Far;
                textBounds.X = 0;
                g.DrawString(shortcutText, menuFont, textBrush, textBounds, stringFormat);
            }

            // Items are all owner drawn.  The following draws the images and check marks.

            //
            // Draw the checked background around the image if we're not a top level item.
            //
            Rectangle glyphRect;

            // Glyphs are drawn only in submenus. A checked, enabled item first gets a box icon
            // width + 8 by icon width + 6 (24 by 22 for 16 px icons). The glyph is then centered
            // in the full-height icon column.
            if (!isTopLevel)
            {
                if (Checked && !isDisabled)
                {
                    glyphRect = new Rectangle(e.Bounds.X, e.Bounds.Y, iconSize.Width + 8,
                        iconSize.Width + 6);
                    OfficeXPDrawCheckBackground(g, glyphRect, isSelected);
                }
                OfficeXPDrawMenuGlyph(g, new Rectangle(e.Bounds.X, e.Bounds.Y, iconSize.Width + 8,
                    e.Bounds.Height), !isDisabled, isSelected);
            }

            textBrush.Dispose();
            stringFormat.Dispose();
        }

        /// <summary>
        /// Runs once per item. Each item reports the running maxima so far, so items measured later
        /// carry the widest values found in that menu.
        /// </summary>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);

            int index = 0;
            Font menuFont = SystemInformation.MenuFont;

            bool isTopLevel = (Parent == GetMainMenu());

            // the following code sets the width of the menu to a single width if it has
            // got submenus.
            for (int i = 0; i < Parent.MenuItems.Count; i++)
            {
                if (Parent.MenuItems[i].Visible)
                {
                    index = i;
                    break;
                }
            }

            // Measuring the first visible item begins a new pass: the shared maxima go back to
            // zero and this item's snapshot flag is cleared.
            if (e.Index == index)
            {
                sharedMaxMenuTextWidth = 0;
                sharedMaxMenuShortCutWidth = 0;
                isMaxMenuTextWidthSet = false;
            }

            // Separators get a fixed 5 by 4 size and return before touching the shared maxima.
            if (Text == "-")
            {
                e.ItemHeight = 5;
                e.ItemWidth = 4;
                return;
            }

            StringFormat stringFormat = CreateStringFormat(0);
            Size textSize;

            Size checkSize = SystemInformation.MenuCheckSize;
            Size size = SystemInformation.SmallIconSize;

            textSize = e.Graphics.MeasureString(Text, menuFont, new PointF(0, 0),
                stringFormat).ToSize();
            // Submenu text width includes the icon column: 16 + 8 = 24 px with 16 px icons.
            if (!isTopLevel)
            {
                textSize.Width += size.Width + 8;
            }

            sharedMaxMenuTextWidth = Math.Max(sharedMaxMenuTextWidth, textSize.Width);

            int itemheight = textSize.Height;

            // Reuses textSize for the shortcut, so from here on it holds the shortcut size. For
            // bar items it still holds the text size.
            if (!isTopLevel)
            {
                textSize = e.Graphics.MeasureString(shortcutText, menuFont, new PointF(0, 0),
                    stringFormat).ToSize();

                sharedMaxMenuShortCutWidth = Math.Max(sharedMaxMenuShortCutWidth, textSize.Width);
                itemheight = Math.Max(itemheight, textSize.Height);

            }

            // Rows are at least icon height + 6 tall, for example 22 px with 16 px icons;
            // heightSpacing adds 0.
            e.ItemHeight = Math.Max(itemheight, size.Height + 6) + heightSpacing;

            if (isTopLevel)
            {
                e.ItemWidth = textSize.Width + 4;
            }
            else
            {
                // Worked example: text 56 + 24 = 80, shortcut 40, check 13 and icon 16 give 80 +
                // 40 + (16 - 13) + 8 + 13 = 144.
                e.ItemWidth = sharedMaxMenuTextWidth + sharedMaxMenuShortCutWidth;
                if (checkSize.Width < size.Width)
                {
                    e.ItemWidth = e.ItemWidth + (size.Width - checkSize.Width);
                }
                e.ItemWidth += widthSpacing * 4;
                e.ItemWidth += checkSize.Width;
            }
        }

        /// <summary>
        /// Builds a fresh glyph bitmap on every call, draws it 2 px from the left and centered
        /// vertically, and disposes both GDI objects in the finally block. The drawn area is square
        /// at the check width.
        /// </summary>
        void WinXPDrawMenuCheckMark(Graphics g, Rectangle bounds, bool radioCheck,
             bool selected, bool disabled)
        {
            // Calc the size of the bullet or checkmark
            Size size = SystemInformation.MenuCheckSize;

            // Create the image
            Graphics bulletGraphics = null;
            Bitmap bulletImage = null;
            Rectangle chkRect = new Rectangle(0, 0, size.Width, size.Height);
            try
            {
                bulletImage = new Bitmap(size.Width, size.Height);

                bulletGraphics = Graphics.FromImage(bulletImage);

                // Erase the background
                bulletGraphics.Clear(Color.Transparent);

                if (radioCheck)
                    ControlPaint.DrawMenuGlyph(bulletGraphics, chkRect, MenuGlyph.Bullet);
                else
                    ControlPaint.DrawMenuGlyph(bulletGraphics, chkRect, MenuGlyph.Checkmark);

                // Make it transparent.
                bulletImage.MakeTransparent();

                // Calc the rect to draw it into
                int x = bounds.Left + 2;
                // Integer-centered. For example, a 22 px row with a 13 px check gives top + 11 - 6
                // = top + 5.
                int y = bounds.Top + bounds.Height / 2 - size.Height / 2;
                Rectangle drawBounds = new Rectangle(x, y,
                    size.Width, size.Width);

                // A disabled mark is drawn grayed on the Menu color. Otherwise it is recolored so
                // the glyph's black becomes MenuText.
                if (disabled)
                    ControlPaint.DrawImageDisabled(g, bulletImage, drawBounds.Left, drawBounds.Top, SystemColors.Menu);
                else
                {
                    Win2KDrawImageColorized(g, bulletImage, drawBounds, SystemColors.MenuText);
                }
            }
            finally
            {
                if (bulletGraphics != null)
                    bulletGraphics.Dispose();
                if (bulletImage != null)
                    bulletImage.Dispose();
            }
        }

        /// <summary>
        /// Draws the image 3 px from the left, centered vertically in a square of the icon width.
        /// It is grayed against HighlightText when disabled.
        /// </summary>
        void WinXPDrawMenuImage(Image image, Graphics g,
            Rectangle bounds, bool selected, bool disabled)
        {
            Size size = SystemInformation.SmallIconSize;

            int x = bounds.Left + widthSpacing + 1;
            int y = bounds.Top + bounds.Height / 2 - size.Height / 2;
            Rectangle drawBounds = new Rectangle(x, y, size.Width, size.Width);
            if (disabled)
                ControlPaint.DrawImageDisabled(g, image, drawBounds.Left, drawBounds.Top, SystemColors.HighlightText);
            else
                g.DrawImage(image, drawBounds);
        }


        /// <summary>
        /// Fills the row with the menu color and draws a 1 px line at mid height from X + 1 to 2 px
        /// short of the right edge.
        /// </summary>
        void WinXPDrawMenuSeperator(Graphics g, Rectangle bounds)
        {
            Brush menuBack = SystemBrushes.Menu;
            using (Pen separatorPen = new Pen(SystemColors.ControlDark))
            {
                separatorPen.Width = 1.0f;
                g.FillRectangle(menuBack, bounds);
                g.DrawLine(separatorPen,
                    new Point(bounds.X + 1, bounds.Y + bounds.Height / 2),
                    new Point(bounds.X + bounds.Width - widthSpacing, bounds.Y + bounds.Height / 2));
            }

        }


        /// <summary>
        /// Takes the same width snapshot as OnDrawItem, then sets a tab stop at that width + 2. The
        /// tab inside FullMenuText then puts every item's shortcut in one aligned column.
        /// </summary>
        void WinXPDrawMenuText(string menuText, Graphics g, Rectangle bounds,
            bool selected, bool disabled, bool inactive, bool hotTrack, bool topLevel, DrawItemState state)
        {
            if (!isMaxMenuTextWidthSet)
            {
                maxMenuTextWidth = sharedMaxMenuTextWidth;
                isMaxMenuTextWidthSet = true;
            }

            Font font = SystemInformation.MenuFont;

            Rectangle backgroundRect = bounds;
            // Submenus inset the background by 2 px on the left and trim 4 px of width in all. Bar
            // items reset it to the full bounds below.
            backgroundRect.Width -= 4;
            backgroundRect.X += widthSpacing;

            using (StringFormat format = CreateStringFormat(state))
            {
                int textX;
                Brush textBrush;

                Rectangle textRect;

                if (topLevel)
                {
                    backgroundRect = bounds;
                    format.Alignment = StringAlignment.Center;
                }
                else
                {
                    format.SetTabStops(maxMenuTextWidth + widthSpacing, new float[1]);
                }

                textX = bounds.X + 4;
                if (!topLevel)
                    textX += 20; // glyph is 16 px,   2px + 16px gives 4px from the column

                textBrush = null;

                textRect = new Rectangle(textX, backgroundRect.Y + widthSpacing,
                    backgroundRect.Width - (textX - backgroundRect.X),
                    backgroundRect.Height - 4);

                //
                // Draw the selected background
                //
                if (selected)
                {
                    // The two 50-alpha layers, ActiveCaption then white, produce a lightened
                    // caption tint over the menu fill. The border uses width - 1 and height - 1
                    // for the same pixel-inclusive reason as itemBounds.
                    Brush menuBack = SystemBrushes.Menu;
                    Pen selectedPen = SystemPens.FromSystemColor(SystemColors.ActiveCaption);
                    using (Brush scendBrush = new SolidBrush(Color.FromArgb(50, SystemColors.ActiveCaption)))
                    using (Brush whiteBrush = new SolidBrush(Color.FromArgb(50, Color.White)))
                    {
                        g.FillRectangle(menuBack, bounds);
                        g.FillRectangle(scendBrush, backgroundRect);
                        g.FillRectangle(whiteBrush, backgroundRect);
                        g.DrawRectangle(selectedPen, backgroundRect.X, backgroundRect.Y,
                            backgroundRect.Width - 1, backgroundRect.Height - 1);
                    }
                }
                else
                {
                    g.FillRectangle(SystemBrushes.Menu, bounds);
                }

                // Disabled or inactive text uses MenuText at alpha 120 in a new brush. The other
                // case uses a shared SystemBrushes brush, which must not be disposed, so only the
                // disabled case disposes the brush.
                if (disabled || inactive)
                    textBrush = new SolidBrush(Color.FromArgb(120,
                        SystemColors.MenuText.R, SystemColors.MenuText.G,
                        SystemColors.MenuText.B));
                else
                    textBrush = SystemBrushes.FromSystemColor(SystemColors.MenuText);

                // Hot-tracked rows get a 75-alpha white wash over the whole row before the text is
                // drawn.
                if (hotTrack)
                    using (Brush whiteBrush = new SolidBrush(Color.FromArgb(75, Color.White)))
                        g.FillRectangle(whiteBrush, bounds);
                g.DrawString(FullMenuText, font, textBrush, textRect, format);

                if (disabled)
                    textBrush.Dispose();
            }
        }

        /// <summary>
        /// Draws the whole source image into destination through a color matrix that turns black
        /// into replaceBlack and white into White.
        /// </summary>
        void Win2KDrawImageColorized(Graphics g, Image image, Rectangle destination, Color replaceBlack)
        {
            ColorMatrix cmatrix = RemapBlackAndWhitePreserveTransparentMatrix(replaceBlack,
                Color.White);
            using (ImageAttributes attr = new ImageAttributes())
            {
                attr.SetColorMatrix(cmatrix);
                g.DrawImage(image, destination,
                    0, 0, image.Width, image.Height,
                    GraphicsUnit.Pixel, attr);
            }
        }

        /// <summary>
        /// Each output color channel c equals R·(−black_c) + G·white_c + black_c, and alpha passes
        /// through unchanged. For example, with black red 0.2 a black pixel gives 0.2, and a white
        /// pixel gives −0.2 + white_c + 0.2 = white_c.
        /// </summary>
        ColorMatrix RemapBlackAndWhitePreserveTransparentMatrix(Color replaceBlack, Color replaceWhite)
        {
            float nRBlack, nGBlack, nBBlack, nABlack;
            nRBlack = (float)replaceBlack.R / (float)0xff;
            nGBlack = (float)replaceBlack.G / (float)0xff;
            nBBlack = (float)replaceBlack.B / (float)0xff;
            nABlack = (float)replaceBlack.A / (float)0xff;
            float nRWhite, nGWhite, nBWhite, nAWhite;
            nRWhite = (float)replaceWhite.R / (float)0xff;
            nGWhite = (float)replaceWhite.G / (float)0xff;
            nBWhite = (float)replaceWhite.B / (float)0xff;
            nAWhite = (float)replaceWhite.A / (float)0xff;

            ColorMatrix cmatrix = new ColorMatrix();
            cmatrix.Matrix00 = -nRBlack;
            cmatrix.Matrix01 = -nGBlack;
            cmatrix.Matrix02 = -nBBlack;
            cmatrix.Matrix10 = nRWhite;
            cmatrix.Matrix11 = nGWhite;
            cmatrix.Matrix12 = nBWhite;
            cmatrix.Matrix33 = 1;
            cmatrix.Matrix40 = nRBlack;
            cmatrix.Matrix41 = nGBlack;
            cmatrix.Matrix42 = nBBlack;
            cmatrix.Matrix44 = 1;
            return cmatrix;
        }

        /// <summary>
        /// The box is inset 1 px on the top and left and 2 px on the right and bottom. Above 8 bits
        /// it gets a Window base, a pressed or checked tint chosen by selection, and a highlight
        /// border. At 8 bits or less only selected items get the Window fill, and the border is
        /// always drawn.
        /// </summary>
        private void OfficeXPDrawCheckBackground(Graphics g, Rectangle bounds, bool selected)
        {
            Rectangle checkRect
                = new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 3, bounds.Height - 3);

            if (BitDepth > 8)
            {
                using (Brush background = new SolidBrush(SystemColors.Window))
                    g.FillRectangle(background, checkRect);
                using (Brush checkFill = new SolidBrush(selected ?
                       XpSystemColors.PressedColor : XpSystemColors.CheckedColor))
                    g.FillRectangle(checkFill, checkRect);
                using (Pen hilightPen = new Pen(SystemColors.Highlight))
                    g.DrawRectangle(hilightPen, checkRect);
            }
            else
            {
                if (selected)
                {
                    using (Brush background = new SolidBrush(SystemColors.Window))
                        g.FillRectangle(background, checkRect);
                }
                using (Pen hilightPen = new Pen(SystemColors.Highlight))
                    g.DrawRectangle(hilightPen, checkRect);
            }
        }

        /// <summary>
        /// An assigned image list takes priority over the check glyph. An unchecked item without a
        /// list draws nothing. The glyph is drawn unscaled, or grayed on the Menu color when not
        /// enabled.
        /// </summary>
        private void OfficeXPDrawMenuGlyph(Graphics g, Rectangle glyphBounds, bool enabled, bool selected)
        {
            Image glyph = null;

            if (imageList != null)
                glyph = imageList.Images[imageIndex];
            else if (Checked)
                glyph = CheckGlyph;
            if (glyph != null)
            {
                // Centers the glyph in the column. For example, a 24 by 22 column with a 16 by 16
                // glyph gives x = 4 and y = 3.
                int y = (glyphBounds.Height - glyph.Height) / 2;
                int x = (glyphBounds.Width - glyph.Width) / 2;
                if (enabled)
                {
                    if (Checked)
                        g.DrawImageUnscaled(glyph, glyphBounds.X + x, glyphBounds.Y + y);
                    else
                        g.DrawImageUnscaled(glyph, glyphBounds.X + x, glyphBounds.Y + y);
                }
                else
                    ControlPaint.DrawImageDisabled(g, glyph, glyphBounds.X + x, glyphBounds.Y + y, SystemColors.Menu);
            }

        }
    }
}
