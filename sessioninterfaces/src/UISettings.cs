/*
 * Supplies the suite's standard Tahoma 9-point font, its bold variant and an accent colour. Each
 * font getter builds a new Font on every call, so a caller that keeps one owns it and is
 * responsible for disposing it.
 */
using System.Drawing;

namespace sessioninterfaces
{
	/// <summary>
	/// This class contains color and font settings used in UI.
	/// </summary>
	public static class UISettings
	{
		/// <summary>
		/// Default font.
		/// </summary>
	    public static Font Font
	    {
            get { return new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204))); }
	    }

		/// <summary>
		/// Bold font.
		/// </summary>
        public static Font FontBold
        {
            get { return new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204))); }
        }

		/// <summary>
		/// Color.
		/// </summary>
        public static Color Color
        {
            // Color is a value type, so this needs no disposal.
            get { return Color.FromArgb(0, 102, 204);}
        }
	}
}
