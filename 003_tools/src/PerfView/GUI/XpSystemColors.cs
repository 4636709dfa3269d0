using System;
using System.Drawing;

namespace talrolor
{
	/// <summary>
	/// Office XP style colors for the owner drawn menus and toolbar, mixed from the system colors.
	/// </summary>
	public class XpSystemColors
	{
		static Color Mix(Color a, Color b, int percentA)
		{
			return Color.FromArgb((a.R * percentA + b.R * (100 - percentA)) / 100,
				(a.G * percentA + b.G * (100 - percentA)) / 100,
				(a.B * percentA + b.B * (100 - percentA)) / 100);
		}

		public static Color SelectionColor			{ get { return Mix(SystemColors.Highlight, SystemColors.Window, 30); } }
		public static Color PressedColor			{ get { return Mix(SystemColors.Highlight, SystemColors.Window, 50); } }
		public static Color CheckedColor			{ get { return Mix(SystemColors.Highlight, SystemColors.Window, 20); } }
		public static Color SelectionBorderColor	{ get { return SystemColors.Highlight; } }
		public static Color ControlColor			{ get { return Mix(SystemColors.Control, SystemColors.Window, 80); } }
	}
}
