using System.Windows.Forms;

namespace EllaVanLib.Controls
{
    /// <summary>
    /// A small help picture that shows its text as a tool tip when the mouse rests on it.
    /// </summary>
    public class HelpIcon : PictureBox
    {
        private readonly ToolTip toolTip = new ToolTip();
        private string toolTipText = string.Empty;

        public HelpIcon()
        {
            SizeMode = PictureBoxSizeMode.CenterImage;
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value ?? string.Empty;
                toolTip.SetToolTip(this, toolTipText);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
