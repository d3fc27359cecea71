/*
 * Draws an etched separator: a dark line across the vertical middle with a light line one pixel
 * below it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib.Controls
{
    /// <summary>
    /// A horizontal separator line drawn across the middle of the control.
    /// </summary>
    public class HorizLine : Control
    {
        public HorizLine()
        {
            // The control never takes focus, and it repaints fully on resize so the line stays
            // centred.
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Height 10 puts the lines at rows 5 and 6.
            int y = ClientSize.Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, ClientSize.Width, y);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, y + 1, ClientSize.Width, y + 1);
        }
    }
}
