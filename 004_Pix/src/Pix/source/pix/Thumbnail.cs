/*
 * A panel that shows an image above a caption and, on a left click, sets a target combo box's
 * selection to the thumbnail's own Index, so the combo box holds the selection. Clicks on either
 * child control go to one handler. SetSize scales the picture box so the image's longer side
 * equals maxSize, keeping its aspect ratio. The panel itself is always sized to a maxSize square
 * plus the label height. Uniqueness and Level are only stored here for callers.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// Summary description for Thumbnail.
    /// </summary>
    public class Thumbnail : System.Windows.Forms.Panel
    {
        PictureBox _PictureBox;
        private Label _Label;
        private int _Index;
        /// <summary>
        /// The combo box whose SelectedIndex a left click sets; it is given once in the
        /// constructor.
        /// </summary>
        private ComboBox _Target;
        private uint _Uniqueness;
        private int _Level;

        public string Caption 
        {
            get
            {
                return _Label.Text;
            }
            set
            {
                _Label.Text = value;
            }
        }

        public int Index 
        {
            get
            {
                return _Index;
            }
            set
            {
                _Index = value;
            }
        }

        public Image Display 
        {
            get
            {
                return _PictureBox.Image;
            }
            set
            {
                _PictureBox.Image = value;
            }
        }

        [System.CLSCompliant(false)]
        public uint Uniqueness 
        {
            get
            {
                return _Uniqueness;
            }
            set
            {
                _Uniqueness = value;
            }
        }

        public int Level 
        {
            get
            {
                return _Level;
            }
            set
            {
                _Level = value;
            }
        }

        public Thumbnail(ComboBox target)
        {
            _Target = target;
            // 
            // _PictureBox
            // 
            _PictureBox = new System.Windows.Forms.PictureBox();
            _PictureBox.Location = new System.Drawing.Point(0,0);
            _PictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            _PictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;

            // 
            // _Label
            // 
            _Label = new System.Windows.Forms.Label();
            _Label.Location = new System.Drawing.Point(0, _PictureBox.Height);
            _Label.Font = new System.Drawing.Font(new FontFamily("Times New Roman"), 8f);
            _Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _Label.Dock = System.Windows.Forms.DockStyle.Bottom;
            
            Controls.Add(_Label);
            Controls.Add(_PictureBox);
            _PictureBox.MouseDown += new MouseEventHandler(Thumbnail_MouseDown);
            _Label.MouseDown += new MouseEventHandler(Thumbnail_MouseDown);
            // Starting height fits the default picture box plus the label, until SetSize is
            // called.
            Height = _PictureBox.Height + _Label.Height;
        }

        /// <summary>
        /// The child controls cover the panel, so both forward their MouseDown here; right and
        /// middle clicks are ignored.
        /// </summary>
        void Thumbnail_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                _Target.SelectedIndex = _Index;
        }

        /// <summary>
        /// Example: a 200x100 image with maxSize 80 gives ratio 0.4, so the box is 80x40; a 50x400
        /// image with maxSize 100 gives ratio 0.25, so the box is 12x100 after truncation.
        /// </summary>
        public void SetSize(int maxSize)
        {
            Image image = _PictureBox.Image;
            if (image == null)
            {
                // With no image, a full-width strip one pixel high stands in for the picture.
                _PictureBox.Width = maxSize;
                _PictureBox.Height = 1;
            }
            else
            {
                float ratio;
                // A square image takes the else branch and fills maxSize by maxSize.
                if (image.Height > image.Width)
                {
                    ratio = (float)maxSize / (float)image.Height;
                    _PictureBox.Height = maxSize;
                    _PictureBox.Width = (int)(image.Width * ratio);
                    // Truncation can reach zero for very narrow images, so at least one pixel is
                    // kept.
                    if (_PictureBox.Width < 1)
                        _PictureBox.Width = 1;
                }
                else
                {
                    ratio = (float)maxSize / (float)image.Width;
                    _PictureBox.Width = maxSize;
                    _PictureBox.Height = (int)(image.Height * ratio);
                    if (_PictureBox.Height < 1)
                        _PictureBox.Height = 1;
                }
            }
            // The outer size does not depend on aspect ratio, so thumbnails with the same maxSize
            // all have the same footprint.
            Width = maxSize;
            Height = maxSize + _Label.Height;

        }

    }
}
