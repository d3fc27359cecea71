/*
 * Shows a wizard page with two radio buttons: one to use a default account, whose name appears in
 * its caption, and one to enter a user name and password. The constructor stores the default name,
 * builds the controls, then selects the default option. A shared CheckedChanged handler keeps both
 * text boxes enabled only while the second option is selected. Callers read UseDefaultAccount,
 * UserName and Password when the wizard moves on. The text boxes keep their text while disabled.
 */
using System;
using System.Windows.Forms;

namespace sessioninterfaces
{
	/// <summary>
	/// This class provides wizard pane which is used to select and/or specify the user account that 
	/// will be used by the data proxy to connect to remote computers and pull collected data.
	/// </summary>
    public partial class SpecifyCredentialsWizardUserControl : UserControl
    {
        /// <summary>
        /// True only while InitialiseData is setting the radio buttons from code; IsLoadingData
        /// exposes it.
        /// </summary>
        private bool _isLoadingData = false;
        /// <summary>
        /// May be null; InitialiseData shows an empty name in the caption in that case.
        /// </summary>
        private string _defaultAccountName = null;

		/// <summary>
		/// Initializes a new instance of the SpecifyCredentialsWizardUserControl class. 
		/// </summary>
        public SpecifyCredentialsWizardUserControl()
            : this(null)
        {
        }

		/// <summary>
		/// Initializes a new instance of the SpecifyCredentialsWizardUserControl class. 
		/// </summary>
		/// <param name="defaultAccountName">The name of the account that should be used as a default one.</param>
        public SpecifyCredentialsWizardUserControl(string defaultAccountName)
        {
            // Stored before the controls are built so InitialiseData can put it in the caption.
            _defaultAccountName = defaultAccountName;
            // InitializeComponent creates the radio buttons and text boxes, so it must run before
            // InitialiseData writes to them.
            InitializeComponent();            
            InitialiseData();            
        }

        private void InitialiseData()
        {
            _isLoadingData = true;

            // Null and empty both become an empty string, so the caption reads "Use the default
            // account ()".
            string accountToShow = !String.IsNullOrEmpty(_defaultAccountName) ? _defaultAccountName : string.Empty;

            radioButton_DefaultAccount.Text = String.Format("Use the default account ({0})", accountToShow);            
            // Checking this button raises CheckedChanged, which disables the user and password
            // boxes when the page first appears.
            radioButton_DefaultAccount.Checked = true;
            radioButton_SpecifiedAccount.Checked = false;

            _isLoadingData = false;
        }

		/// <summary>
		/// The name of the account that should be used as a default one.
		/// </summary>
        public string DefaultAccountName
        {
            get
            { 
				return _defaultAccountName; 
			}
            set
            {
                _defaultAccountName = value;
                // String.Format writes a null name as empty text, so a null value gives the same
                // caption that InitialiseData produces.
                radioButton_DefaultAccount.Text = String.Format("Use the default account ({0})", 
					_defaultAccountName);
            }
        }

		/// <summary>
		/// Indicates if the default account should be used or not.
		/// </summary>
        public bool UseDefaultAccount
        {
            get
            { 
				return radioButton_DefaultAccount.Checked; 
			}
            set
            { 
                // Both buttons are set so they never disagree; each change raises CheckedChanged,
                // which enables or disables the text boxes.
                radioButton_DefaultAccount.Checked = value;
                radioButton_SpecifiedAccount.Checked = !value;
            }
        }

		/// <summary>
		/// The name of the user account entered by user.
		/// </summary>
        public string UserName
        {
            get
            { 
				// Returns the typed text even when the default account is selected, so callers
				// check UseDefaultAccount first.
				return textBox_user.Text; 
			}
            set
            { 
				textBox_user.Text = value; 
			}
        }

		/// <summary>
		/// The password of the user account entered by user.
		/// </summary>
        public string Password
        {
            get
            { 
				return textBox_password.Text; 
			}
            set
            { 
				textBox_password.Text = value; 
			}
        }

        private bool IsLoadingData()
        {
            return _isLoadingData;
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler. It reads only the specified-account button,
            // so the result is the same whichever button raised it.
            textBox_user.Enabled = radioButton_SpecifiedAccount.Checked;
            textBox_password.Enabled = radioButton_SpecifiedAccount.Checked;
        }
    }
}
