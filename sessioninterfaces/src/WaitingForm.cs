/*
 * Shows a fixed dialog with no control box, holding an animated progress indicator, a status line
 * and a cancel button that is hidden by default. Callers set DescriptionText and ShowCancel.
 * CancelClicked hands subscribers straight to the button's Click event. Closing the form stops the
 * animation.
 */
using System;
using System.Windows.Forms;

namespace sessioninterfaces
{
	/// <summary>
	/// This form is used to show "wait" state of a module.
	/// </summary>
	public partial class WaitingForm: Form
	{
		/// <summary>
		/// Initializes a new instance of the WaitingForm class.
		/// </summary>
        public WaitingForm()
        {
            InitializeComponent();            
        }

		/// <summary>
		/// Set to true to show cancel button.
		/// </summary>
		public bool ShowCancel 
		{
			get
			{
				return buttonCancel.Visible;
			}
			set
			{
				// The button starts hidden, so callers set this to true to offer cancelling.
				buttonCancel.Visible = value;
			}
		}

		/// <summary>
		/// Occurs when cancel button is clicked.
		/// </summary>
		public event EventHandler CancelClicked
		{
			add
			{
				this.buttonCancel.Click += value;
			}
			remove
			{
				this.buttonCancel.Click -= value;
			}
		}

		/// <summary>
		/// The description text to be shown.
		/// </summary>
		public string DescriptionText
		{
			get
			{
				return this.labelStatus.Text;
			}
			set
			{
				this.labelStatus.Text = value;
			}
		}

		private void WaitingForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The indicator starts animating on its own, so it is stopped here before the form
			// goes away.
			progressIndicator.Stop();
		}
	}
}
