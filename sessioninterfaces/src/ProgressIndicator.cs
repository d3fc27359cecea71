/*
 * An animated "busy" indicator: a ring of circles whose brightest circle moves round every
 * AnimationSpeed milliseconds. With AutoStart it starts as soon as its window exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace sessioninterfaces
{
    /// <summary>
    /// Draws eight circles on a ring sized to the smaller side of the control and fades each one by
    /// how many steps it trails the current position; a Windows Forms timer advances that position
    /// and repaints.
    /// </summary>
    public class ProgressIndicator : Control
    {
        private const int CircleCount = 8;
        private readonly Timer _timer = new Timer();
        private int _position;
        private Color _circleColor = Color.DarkBlue;

        public ProgressIndicator()
        {
            // User painting with double buffering keeps the animation from flickering, and
            // ResizeRedraw repaints the ring whenever the control changes size.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            _timer.Interval = 100;
            _timer.Tick += delegate
            {
                _position = (_position + 1) % CircleCount;
                Invalidate();
            };
        }

        /// <summary>
        /// Milliseconds between two steps of the animation.
        /// </summary>
        public int AnimationSpeed
        {
            get { return _timer.Interval; }
            // Passed straight to the Windows Forms timer, which rejects values below 1.
            set { _timer.Interval = value; }
        }

        public bool AutoStart { get; set; }

        public Color CircleColor
        {
            get { return _circleColor; }
            set { _circleColor = value; Invalidate(); }
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // AutoStart is read only here, so setting it after the handle exists does not start
            // the animation.
            if (AutoStart)
                Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            float size = Math.Min(Width, Height);
            // For a 50 by 50 control each circle is 10 wide and the circle centres lie 20 from the
            // middle, so the outermost circles just touch the edges.
            float circle = size / 5f;
            float radius = (size - circle) / 2f;
            for (int i = 0; i < CircleCount; i++)
            {
                double angle = 2 * Math.PI * i / CircleCount;
                // The circle at the current position has age 0 and alpha 255; the one just after
                // it has age 7 and, with integer division, alpha 255 - 1400 / 8 = 80, the
                // faintest.
                int age = (_position - i + CircleCount) % CircleCount;
                int alpha = 255 - age * 200 / CircleCount;
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, _circleColor)))
                {
                    e.Graphics.FillEllipse(brush,
                        (float)(Width / 2f + radius * Math.Cos(angle) - circle / 2f),
                        (float)(Height / 2f + radius * Math.Sin(angle) - circle / 2f),
                        circle, circle);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed with the control, so no later tick invalidates a disposed
            // control.
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
