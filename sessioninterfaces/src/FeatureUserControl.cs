/*
 * Shows a 16x16 icon next to a main link and an optional extended link, and raises one LinkClicked
 * event whichever of the three the user clicks. Clicking the icon also tries to start _ExtLink as
 * a process, and traces an error if that throws InvalidOperationException. The extended link is
 * kept just right of the main link by moving it each time the main link's size changes. Style is
 * pushed to both links so they hover alike.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace sessioninterfaces
{
	public class FeatureUserControl : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox _FeatureImage;
		private LabelLinkView _TextLink;
		private LabelLinkView _ExtTextLink;
		/// <summary>
		/// Backing delegate for LinkClicked; null while nobody subscribes, so every raise checks it
		/// first.
		/// </summary>
		private EventHandler LinkClickedEvent = null;
		private string _ExtLink = string.Empty;
		public FeatureUserControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._FeatureImage = new System.Windows.Forms.PictureBox();
            this._TextLink = new LabelLinkView();
            this._ExtTextLink = new LabelLinkView();
            ((System.ComponentModel.ISupportInitialize)(this._FeatureImage)).BeginInit();
            this.SuspendLayout();
            // 
            // _FeatureImage
            // 
            this._FeatureImage.Location = new System.Drawing.Point(3, 9);
            this._FeatureImage.Name = "_FeatureImage";
            this._FeatureImage.Size = new System.Drawing.Size(16, 16);
            this._FeatureImage.TabIndex = 0;
            this._FeatureImage.TabStop = false;
            this._FeatureImage.Click += new System.EventHandler(this.OnLinkClicked);
            // 
            // _TextLink
            // 
            this._TextLink.ActiveLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(102)), ((System.Byte)(204)));
            this._TextLink.AutoSize = true;
            this._TextLink.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(102)), ((System.Byte)(204)));
            this._TextLink.Location = new System.Drawing.Point(25, 9);
            this._TextLink.Name = "_TextLink";
            this._TextLink.Size = new System.Drawing.Size(79, 15);
            this._TextLink.TabIndex = 1;
            this._TextLink.TabStop = true;
            this._TextLink.Text = "Activity Trail";
            this._TextLink.LinkClicked += new LinkLabelLinkClickedEventHandler(
                (sender, args) => { if (this.LinkClickedEvent != null) { this.LinkClickedEvent(this, EventArgs.Empty); } });
            this._TextLink.SizeChanged += new System.EventHandler(this.OnChangedTextLinkSize);
            // 
            // _ExtTextLink
            // 
            this._ExtTextLink.AutoSize = true;
            this._ExtTextLink.LinkColor = System.Drawing.Color.Red;
            this._ExtTextLink.Location = new System.Drawing.Point(100, 3);
            this._ExtTextLink.Name = "_ExtTextLink";
            this._ExtTextLink.Size = new System.Drawing.Size(0, 15);
            this._ExtTextLink.TabIndex = 3;
            this._ExtTextLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExtTextLinkClicked);
            // 
            // FeatureUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._FeatureImage);
            this.Controls.Add(this._ExtTextLink);
            this.Controls.Add(this._TextLink);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.Name = "FeatureUserControl";
            this.Size = new System.Drawing.Size(245, 34);
            ((System.ComponentModel.ISupportInitialize)(this._FeatureImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

		/// <summary>
		/// Both accessors lock on the instance, so concurrent subscribe and unsubscribe calls
		/// cannot lose a handler.
		/// </summary>
		public event EventHandler LinkClicked 
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { LinkClickedEvent = (EventHandler)System.Delegate.Combine(LinkClickedEvent, value);}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { LinkClickedEvent = (EventHandler)System.Delegate.Remove(LinkClickedEvent, value);}
		}
		
		/// <summary>
		/// Write-only; takes the 16x16 size from the icon and stores it as a bitmap in the picture
		/// box.
		/// </summary>
		public System.Drawing.Icon Image { set { System.Drawing.Image old = this._FeatureImage.Image; using (Icon icon = new Icon(value, 16, 16)) { this._FeatureImage.Image = icon.ToBitmap(); } if (old != null) old.Dispose(); } }
		public string Text { get { return this._TextLink.Text; } set { this._TextLink.Text = value; } }
		public Color ExtendedTextColor { get { return this._ExtTextLink.LinkColor; } set { this._ExtTextLink.ActiveLinkColor = value; this._ExtTextLink.LinkColor = value;} }
		/// <summary>
		/// With Custom, both links copy this control's current Cursor as their hover cursor; other
		/// styles leave HoverCursor unchanged.
		/// </summary>
		public LabelLinkView.LabelHoverStyle Style { get { return _TextLink.Style; } set { _TextLink.Style = value; _ExtTextLink.Style = value;if(value == LabelLinkView.LabelHoverStyle.Custom){_TextLink.HoverCursor = this.Cursor;_ExtTextLink.HoverCursor = this.Cursor;}} }
		public string ExtendedText { get { return this._ExtTextLink.Text; } set { this._ExtTextLink.Text = value; } }

		private void OnLinkClicked(object sender, EventArgs e)
		{
			if(LinkClickedEvent != null)
				this.LinkClickedEvent(this, e);
			try
			{
				System.Diagnostics.Process.Start(this._ExtLink);
			}
			catch(InvalidOperationException ex)
			{
				string strErr = string.Format(Shared_Strings._ERROR_LOADING_LINK_TO_WEB_PAGE,this._ExtLink,ex.ToString());
				System.Diagnostics.Trace.TraceError(strErr);
			}
		}

		private void OnExtTextLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(LinkClickedEvent != null)
				this.LinkClickedEvent(this, EventArgs.Empty);
		}

		private void OnChangedTextLinkSize(object sender, EventArgs e)
		{
			// Overlaps by 4 pixels: the main link at Left 25 with width 79 puts the extended link
			// at 25 + 79 - 4 = 100, the designer's position.
			this._ExtTextLink.Left = this._TextLink.Left + _TextLink.Width -4;
		}

	}
}
