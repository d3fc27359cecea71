/*
 * A LinkLabel whose hover cursor follows Style. Default keeps the LinkLabel behaviour, LabelStyle
 * captures the cursor current on mouse enter and keeps showing it, and Custom shows whatever
 * HoverCursor the caller set.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace sessioninterfaces
{
	public class LabelLinkView : LinkLabel
	{
		#region Enumerators
		public enum LabelHoverStyle {Default = 0, LabelStyle, Custom}
		#endregion Enumerators

		#region Fields
		private Cursor hoverCursor;
		/// <summary>
		/// LabelStyle unless a caller sets Style.
		/// </summary>
		private LabelHoverStyle hoverStyle = LabelHoverStyle.LabelStyle;
		private IContainer components;
		#endregion Fields

		#region Constructor
		public LabelLinkView() : base()
		{
			InitializeComponent();
		}
		#endregion Constructor

		#region Overridden Methods

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Set after the base call so the chosen cursor wins on every move.
			if (hoverStyle != LabelHoverStyle.Default)
				OverrideCursor = hoverCursor;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			// Captured on enter, before any move applies it, so the link shows the cursor it had
			// on entry.
			if (hoverStyle == LabelHoverStyle.LabelStyle)
				hoverCursor = Cursor.Current;
		}

		#endregion

		#region Properties

		public LabelHoverStyle Style { get { return hoverStyle; } set { hoverStyle = value; } }
		public Cursor HoverCursor { get { return hoverCursor; } set { hoverCursor = value; } }
		#endregion
		
		#region Component Designer generated code
		/// <summary> 
                /// Clean up any resources being used.
                /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
				if(components != null)
					this.components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
