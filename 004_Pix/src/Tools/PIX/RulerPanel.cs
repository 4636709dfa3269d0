/*
 * A panel that draws a horizontal time ruler and converts between pixel positions and times.
 * SetScale must be called with the timeline width and scroll offset before GetPos, GetTime or
 * painting give useful results, since the scale field starts at zero. OnPaint picks a tick spacing
 * from a 1-2-5 series, alternates labelled and unlabelled ticks, and records every drawn tick's x
 * position in Tics for other code to line up with. LeftPad, RightPad and RightTime feed both the
 * scale and the painting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace Pix
{
	public class RulerPanel : Panel
	{
		/// <summary>
		/// Horizontal scroll offset in pixels, added to every computed position.
		/// </summary>
		private int _RulerOffset = 0;
		private float _Scale;
		private int _TopPad = 3;
		private int _BottomPad = 2;
		private float _LeftTime = 0f;
		private Pen _RulerPen;
		private StringFormat _RulerFormat;
		private int _TimelineWidth;
		private int _LeftPad = 200;
		private int _RightPad = 20;
		private float _RightTime;

		// Gratuitous ticks that line up with expected tree location.
		// A little flakey since it uses tree's character positions to calculate line position
		ArrayList _Tics;

		// Gratuitous accessors
		public int LeftPad { get { return _LeftPad; } set { _LeftPad = value; } }
		public int RightPad { get { return _RightPad; } set { _RightPad = value; } }
		public float RightTime { get { return _RightTime; } set { _RightTime = value; } }
		public ArrayList Tics { get { return _Tics; } }

		public RulerPanel()
			: base()
		{
			_RulerPen = new Pen(ForeColor);
			_Tics = new ArrayList();
			// Makes the panel repaint on every resize.
			ResizeRedraw = true;
			_RulerFormat = new StringFormat();
			_RulerFormat.Alignment = StringAlignment.Center;
			RightTime = .017f; // 60 Hz
		}

		public void SetScale(int width, int offset)
		{
			float oldScale = _Scale;
			_RulerOffset = offset;
			_TimelineWidth = width;
			// Pixels per nanosecond. For example, width 1220 with pads 200 and 20 gives 1000 px
			// over 0.017 s, about 5.88e-5, so GetPos(17,000,000) is 1200 plus the offset.
			_Scale = (_TimelineWidth - _RightPad - _LeftPad) * 1e-9f / (_RightTime - _LeftTime);
			
			// Only a change in scale triggers a repaint here.
			if (_Scale != oldScale)
				Invalidate();
		}

		public int GetPos(float time)
		{
			return (int)(_Scale * time) + _LeftPad + _RulerOffset;
		}

		/// <summary>
		/// Converts time from pixel position
		/// </summary>
		public float GetTime(int pixel)
		{
			// Inverse of GetPos, returning nanoseconds.
			return ((float)pixel - _LeftPad - _RulerOffset) / _Scale;
		}

		protected override void OnPaint(PaintEventArgs pea)
		{
			Graphics g = pea.Graphics;
			int bottom = ClientRectangle.Bottom - _BottomPad;
			int right = _TimelineWidth - _RightPad;

			// Goal.  Spread tics 80 pixels apart.  Calculate optimal base10 range (80 is about the right
			// size to demark tics without crowding.

			int pixelSpacing = 80; // 80 pixels
			// At least one slot, so the division below never uses zero slots.
			int ticSlots = Math.Max(1, (right - _LeftPad) / pixelSpacing);
			float span = (_RightTime - _LeftTime) / ticSlots;
			
			// Find base
			float magnitude = 1e-9f; // initial units: nanoseconds.
			float shift = 1;

			// Steps through 1, 2, 5, 10, 20, 50 and so on of nanoseconds until the step covers
			// span. For example, 1000 px gives 12 slots, a span of about 1.42 ms, and a chosen
			// step of 2 ms.
			while (magnitude * shift < span)
			{
				// Increase span until smallest multiple of base units.  Span becomes shift 
				// of magnitude units.
				if (shift == 1)
					shift = 2;
				else if (shift == 2)
					shift = 5;
				else
				{
					shift = 1;
					magnitude *= 10f;
				}
			}

			span = magnitude * shift;
			_Tics.Clear();

			bool bigTic = true;
			// Ticks are placed every half step, with the labelled ones at 0, 2 ms, 4 ms and so on.
			float subTicSpan = span / 2;
			float lt = _LeftTime;

			while (lt <= _RightTime)
			{
				int pos = (int)(_LeftPad + (right - _LeftPad) * lt/(_RightTime - _LeftTime)) + _RulerOffset;
				// Ticks off the left edge or more than 100 px past the width are neither drawn nor
				// recorded, and they do not flip bigTic.
				if (pos < 0 || pos > Width + 100)
				{
					// nop
				}
				else
				{
					_Tics.Add(pos);
					if (bigTic)
					{
						string text = String.Empty;
						string units = string.Empty;
						double value;
						float sub;

						// Figure out units.
						if (lt == 0)
						{
							value = 0;
							sub = 0;
						}
						else if (lt < 999e-9f)
						{
							value = lt * 1e9f;
							units = " ns";
							sub = span * 1e9f;
						}
						else if (lt < 999e-6f)
						{
							value = lt * 1e6f;
							units = " us";
							sub = span * 1e6f;
						}
						else if (lt < .999f)
						{
							value = lt * 1e3f;
							units = " ms";
							sub = span * 1e3f;
						}
						else
						{
							value = lt;
							units = " s";
							sub = span;
						}
						
						// Find smallest sig digits
						int sd = 7;
						// Finds the highest precision, from 7 down to 1, at which value and
						// value+sub print the same, then uses one more digit so that neighbouring
						// labels differ. For 2 ms with sub 2, no precision matches, so sd ends at
						// 0 and "n1" gives "2.0", which the trim below reduces to "2".
						for (; sd > 0; sd--)
						{
							text = String.Format("n{0}", sd);
							string left = value.ToString(text);
							string right_string = (value + sub).ToString(text);
							if (left == right_string)
								break;
						}

						// minimize number 
						text = String.Format("n{0}", sd + 1);
						string out_value = value.ToString(text);

						// Trailing zeros and a bare point are removed, but only when the number
						// contains a decimal point.
						while(out_value.IndexOf(".") >= 0 &&
							  (out_value.EndsWith("0") || out_value.EndsWith(".")))
						{
							out_value = out_value.Substring(0, out_value.Length - 1);
						}

						// Labelled ticks draw a 3 px mark with the text beneath it; unlabelled
						// ones draw a 9 px mark.
						g.DrawLine(_RulerPen, pos, _TopPad, pos, _TopPad + 3);
						g.DrawString(out_value + units, Font, Brushes.Black, pos, _TopPad + 5, _RulerFormat);
					}
					else
					{
						g.DrawLine(_RulerPen, pos, _TopPad, pos, _TopPad + 9);
					}
					bigTic = !bigTic;
				}

				lt += subTicSpan;
			}

			// Baseline, clamped at x=0 when scrolled left.
			g.DrawLine(_RulerPen, Math.Max(0, _LeftPad + _RulerOffset), _TopPad, right, _TopPad);
		}


	}
}
