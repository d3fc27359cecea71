/*
 * A link label that flips its background between two colors on each tick of a Windows Forms timer,
 * every 300 ms by default. Start and Stop only run or halt the timer, so stopping leaves whichever
 * color was showing, and Dispose stops and releases the timer.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace sessioninterfaces
{
    [DesignTimeVisible(true)]
    public class BlinkingLabel : LinkLabel
    {
        private Timer _tmrBlinker = new Timer();
        private Color _blinkColor = SystemColors.Control;
        private Color _AlternatingBlinkColor = Color.LightPink;

        public BlinkingLabel()
        {
            BackColor = _blinkColor;
            _tmrBlinker.Interval = 300;
            _tmrBlinker.Tick += new System.EventHandler(tmrBlinker_Tick);
        }

        public int Interval
        {
            get { return _tmrBlinker.Interval; }
            set { _tmrBlinker.Interval = value; }
        }

        public Color BlinkColor
        {
            get { return _blinkColor; }
            set { _blinkColor = value; }
        }

        public Color BlinkColorAlt
        {
            get { return _AlternatingBlinkColor; }
            set { _AlternatingBlinkColor = value; }
        }

        public void Start()
        {
            _tmrBlinker.Start();
        }

        public void Stop()
        {
            _tmrBlinker.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tmrBlinker.Stop();
                _tmrBlinker.Dispose();
            }
            base.Dispose(disposing);
        }

        //tmrBlinker
        //timer to fire in interval to alter the color
        private void tmrBlinker_Tick(object sender, System.EventArgs e)
        {
            // Only an exact BlinkColor match switches to BlinkColorAlt; any other color, including
            // a stale one left after BlinkColor is changed, resets to BlinkColor.
            BackColor = BackColor == _blinkColor ? _AlternatingBlinkColor : _blinkColor;
        }
    }
}
