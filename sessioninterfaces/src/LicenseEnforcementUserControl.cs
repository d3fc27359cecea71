/*
 * Shows a blinking warning banner with a link while license enforcement is on, and hides it
 * otherwise. The static Enforce flag is shared by all instances. Setting it raises a private
 * static event that every constructed control subscribes to, so all banners update together.
 * Disabled hides a single instance whatever the flag says. Link clicks are passed on through the
 * static LinkClick event, with ClickSender as the sender.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace sessioninterfaces
{
    /// <summary>
    /// Each constructor applies the current shared state once before subscribing, so a control
    /// created after Enforce was set still starts in the right state.
    /// </summary>
    public class LicenseEnforcementUserControl : UserControl
    {
        // Specify if license enforcement is active.
        protected static bool enforce = false;

        /// <summary>
        /// This is a main event of the user control
        /// </summary>
        private static event EventHandler enforcementEvent;
        /// <summary>
        /// Because the event is static, one subscription receives clicks from every instance.
        /// </summary>
        public static event EventHandler LinkClick;
        // Object for locking 
        static object _locker = new object();

        /// <summary>
        /// LinkClick receives this value as its sender instead of the control; it stays null unless
        /// the host sets it.
        /// </summary>
        public object ClickSender;

        // Show no warning messages depending on license.
        private bool m_Disabled = false;

        private IContainer components = null;
        private BlinkingLabel _licMessage;

        /// <summary>
        /// Create a control
        /// </summary>
        public LicenseEnforcementUserControl()
        {
            // Create the resources of the user control
            InitializeComponent();

            // Make an initial setup of the state
            LicenseEnforcementUserControl_onStateChanged(null, EventArgs.Empty);
            
            // Subscribe them on the event handlers
            enforcementEvent += LicenseEnforcementUserControl_onStateChanged;
            _licMessage.LinkClicked += _licMessage_LinkClicked;
        }


        /// <summary>
        /// Specify if license enforcement is active.
        /// All instances of the control will be affected 
        /// </summary>
        public static bool Enforce
        {
            get { return enforce; }
            set
            {
                // The event is raised inside the lock on the setter's thread. The handlers change
                // Visible and the label directly, which Windows Forms allows only on the thread
                // that created the controls.
                lock (_locker)
                {
                    enforce = value;

                    // Ensure that the event object is not a null reference
                    if (enforcementEvent != null)
                    {
                        // Send notification to all instances of the controls via the event
                        enforcementEvent(null, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Show no warning messages depending on license
        /// </summary>
        public bool Disabled
        {
            get { return m_Disabled; }
            set
            {
                m_Disabled = value;
                Visible = !m_Disabled;
            }
        }

        /// <summary>
        /// The event handler that shows/hides the control in accordance with the state.
        /// </summary>
        void LicenseEnforcementUserControl_onStateChanged(object sender, EventArgs e)
        {
            // Disabled takes priority over Enforce, so a disabled control stays hidden even while
            // enforcement is on.
            if (m_Disabled)
            {
                this.Visible = false;
            }
            else
            {
                // When enforcement is on, the control is shown and the label started; when off,
                // the label is stopped and the control hidden.
                if (enforce)
                {
                    // Show the user control of the license failure
                    this.Visible = true;
                    _licMessage.Start();
                }
                else
                {
                    // Hide the user control of the license failure
                    _licMessage.Stop();
                    this.Visible = false;
                }
            }
        }
        /// <summary>
        /// The event handler that allows to contact the vendor.
        /// </summary>
        void _licMessage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // If event handler is connected
            if (LinkClick != null)
            {
                // The label's own click arguments are passed through unchanged, so handlers can
                // read which link was clicked.
                LinkClick.Invoke(ClickSender,e);
            }
        }

        /// <summary>
        /// Clear the resource.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The base class still disposes the child label whether or not components holds
            // anything.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Create the child controls and set up the layout.
        /// </summary>
        private void InitializeComponent()
        {
            this._licMessage = new BlinkingLabel();
            this.SuspendLayout();
            // 
            // _licMessage
            // 
            this._licMessage.AutoSize = true;
            this._licMessage.BackColor = System.Drawing.SystemColors.Window;
            this._licMessage.BlinkColor = System.Drawing.SystemColors.Window;
            this._licMessage.BlinkColorAlt = System.Drawing.Color.LightPink;
            this._licMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this._licMessage.Interval = 700;
            this._licMessage.LinkArea = new System.Windows.Forms.LinkArea(55, 10);
            this._licMessage.Location = new System.Drawing.Point(6, 0);
            this._licMessage.Name = "_licMessage";
            this._licMessage.Size = new System.Drawing.Size(452, 21);
            this._licMessage.TabIndex = 119;
            this._licMessage.TabStop = true;
            this._licMessage.Text = "The number of audited objects exceeds licensed limits. Contact us.";
            this._licMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._licMessage.UseCompatibleTextRendering = true;
            // 
            // LicenseEnforcementUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._licMessage);
            this.Name = "LicenseEnforcementUserControl";
            this.Size = new System.Drawing.Size(461, 21);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
