using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Panel showing bucket counts, one per pixel column between the padding, with a white and a
	/// black marker the user drags to pick a range.
	/// </summary>
	public class Histogram : System.Windows.Forms.Panel
	{
		private const int _pad = 6; //The padding we give the Bitmap
		private int _White; //Horizontal position of the white-pointer
		private int _Black; //Horizontal position of the black-pointer
		private int _Selected; //Which marker is selected
		private int _Samples; //How many samples are there
		private float _Interval; //The size of an interval
		private float _Scale; //The scale of this histogram
		private bool _FirstPaint; //Markers still need their initial positions
		private float[] _Counts = null; //Bucket counts

		public Histogram()
		{
			_White = _pad;
			_Black = this.Width - _pad - 1;
			_Selected = 0;
			// Width may still change before the control is shown, so the markers are placed again
			// on the first paint.
			_FirstPaint = true;

			this.Paint += new PaintEventHandler(Histograph_Paint);
			this.MouseDown += new MouseEventHandler(Histograph_MouseDown);
			this.MouseMove += new MouseEventHandler(Histograph_MouseMove);
		}

		/// <summary>
		/// Paint covers every pixel of the client area, so the background is not erased first.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pEvent) {}

		public delegate void SelectionChangedHandler(object sender, EventArgs e);
		public event SelectionChangedHandler SelectionChanged;
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if(SelectionChanged != null)
				SelectionChanged(this, e);
		}

		public float GetWhite() { return (_White - _pad) * _Interval; }
		/// <summary>
		/// _Black is the last column inside the range, hence the +1. With Width 262, Samples is 250
		/// and the markers start at White 0 and Black 250.
		/// </summary>
		public float GetBlack() { return (_Black - _pad + 1) * _Interval; }

		//The markers and the bucket count, in buckets (one per pixel column)
		public int White { get { return _White - _pad; } }
		public int Black { get { return _Black - _pad + 1; } }
		public int Samples { get { return this.Width - _pad * 2; } }

		//Depth images have other values than colors: the markers start over
		private bool _DepthMode;
		public bool DepthMode
		{
			get { return _DepthMode; }
			set
			{
				if(_DepthMode != value)
				{
					_DepthMode = value;
					_FirstPaint = true;
					this.Invalidate();
				}
			}
		}

		//Takes the bucket counts (Samples of them) and scales them to the height
		public void SetHistogram(float[] counts)
		{
			float max = 0;
			foreach(float count in counts)
				max = Math.Max(max, count);
			_Counts = counts;
			// The tallest bucket fills the height between the pads: with Height 106 and a maximum
			// of 50 the scale is 2. Empty or all-zero counts give scale 0.
			_Scale = max > 0 ? (this.Height - _pad * 2) / max : 0;
			this.Invalidate();
		}

		private void Histograph_Paint(object sender, PaintEventArgs e)
		{
			if(_FirstPaint)
			{
				_White = _pad;
				_Black = this.Width - _pad - 1;
				_FirstPaint = false;
			}

			e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, this.Width, _pad);
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, this.Height - _pad, this.Width, _pad);

			e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, _pad, this.Height);
			e.Graphics.FillRectangle(SystemBrushes.Control, this.Width - _pad, 0, _pad, this.Height);

			e.Graphics.FillRectangle(Brushes.White, _pad, _pad, _White - _pad, this.Height - (_pad * 2) + 1);
			e.Graphics.FillRectangle(Brushes.LightGray, _White, _pad, _Black - _White, this.Height - (_pad * 2) + 1);
			e.Graphics.FillRectangle(Brushes.Black, _Black, _pad, this.Width - _pad - _Black, this.Height - (_pad * 2) + 1);

			e.Graphics.DrawLine(Pens.Black, _Black, _pad, _Black, this.Height - _pad); //Mark the limit as well
			e.Graphics.FillPolygon(Brushes.Black, new Point[] { new Point(_Black, this.Height - _pad), new Point(_Black - 4, this.Height - _pad + 8), new Point(_Black + 4, this.Height - _pad + 8) }); //Draw the Triangle
			e.Graphics.DrawLine(Pens.White, _White, _pad, _White, this.Height - _pad); //Mark the limit as well
			e.Graphics.FillPolygon(Brushes.White, new Point[] { new Point(_White, _pad), new Point(_White - 4, -2), new Point(_White + 4, -2) }); //Draw the Triangle

			if(_Counts != null)
			{
				int c;
				int d;

				// c moves one bucket per column, so counts must hold at least Samples entries.
				for(c = 0, d = _pad; d < this.Width - _pad; d++)
					if(d < _White || d > _Black)
						e.Graphics.DrawLine(Pens.Gray, d, this.Height - _pad, d, this.Height - _pad - _Counts[c++] * _Scale);
					else
						e.Graphics.DrawLine(Pens.RoyalBlue, d, this.Height - _pad, d, this.Height - _pad - _Counts[c++] * _Scale);
			}
		}

		private void Histograph_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				int dW = Math.Abs(e.X - _White);
				int dB = Math.Abs(e.X - _Black);

				// A marker is grabbed within 2 pixels. When both are that close the nearer one
				// wins, and white wins a tie.
				if(dW < 3 && dW <= dB) _Selected = 1;
				else if(dB < 3) _Selected = 2;
				else _Selected = 0;
			}
		}

		private void Histograph_MouseMove(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
				if(_Selected == 1)//White
				{
					// White stays out of the left padding and strictly left of black, so the range
					// is never empty.
					if(e.X < _Black && e.X >= _pad)
					{
						_White = e.X;
						this.Invalidate();
						// Repaint at once so the drawing follows the mouse before listeners run.
						this.Update();
						OnSelectionChanged(EventArgs.Empty);
					}
				}
				else if(_Selected == 2)//Black
				{
					// Black stays strictly right of white and inside the last sample column.
					if(e.X > _White && e.X < this.Width - _pad)
					{
						_Black = e.X;
						this.Invalidate();
						this.Update();
						OnSelectionChanged(EventArgs.Empty);
					}
				}
		}
	}
}
