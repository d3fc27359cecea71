/*
 * Fixed-size modal dialog prefilled with a user name; the caller shows it and, on OK, reads the
 * typed values from the two public text boxes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>
    /// Asks for the account (user name and password) a task is to run under.
    /// </summary>
    public class CredentialForm : Form
    {
        public TextBox ctrlUserName;
        public TextBox ctrlPasswd;

        public CredentialForm(string caption, string userName)
        {
            ctrlUserName = new TextBox { Location = new Point(100, 12), Width = 200, Text = userName, Name = "ctrlUserName" };
            // The password box shows the system mask character instead of the typed text.
            ctrlPasswd = new TextBox { Location = new Point(100, 40), Width = 200, UseSystemPasswordChar = true, Name = "ctrlPasswd" };
            // Each button's DialogResult closes a modal form with that result, so no click
            // handlers are needed.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(144, 72) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(225, 72) };

            SuspendLayout();
            Text = caption;
            ClientSize = new Size(312, 106);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label { Text = "User name:", Location = new Point(10, 15), AutoSize = true });
            Controls.Add(ctrlUserName);
            Controls.Add(new Label { Text = "Password:", Location = new Point(10, 43), AutoSize = true });
            Controls.Add(ctrlPasswd);
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            // Layout was suspended while the controls were added at fixed positions; false skips
            // an immediate layout pass.
            ResumeLayout(false);
        }
    }
}
