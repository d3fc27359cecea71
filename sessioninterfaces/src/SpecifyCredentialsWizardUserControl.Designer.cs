namespace sessioninterfaces
{
    partial class SpecifyCredentialsWizardUserControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the resources used by the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.radioButton_DefaultAccount = new System.Windows.Forms.RadioButton();
            this.radioButton_SpecifiedAccount = new System.Windows.Forms.RadioButton();
            this.label_Title = new System.Windows.Forms.Label();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.textBox_user = new System.Windows.Forms.TextBox();
            this.label_User = new System.Windows.Forms.Label();
            this.label_Password = new System.Windows.Forms.Label();
            this.label_Separator = new System.Windows.Forms.Label();
            this.label_Description = new System.Windows.Forms.Label();
            this.label_DefaultAccountNote = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // radioButton_DefaultAccount
            // 
            this.radioButton_DefaultAccount.AutoSize = true;
            this.radioButton_DefaultAccount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioButton_DefaultAccount.Location = new System.Drawing.Point(9, 64);
            this.radioButton_DefaultAccount.Name = "radioButton_DefaultAccount";
            this.radioButton_DefaultAccount.Size = new System.Drawing.Size(79, 19);
            this.radioButton_DefaultAccount.TabIndex = 2;
            this.radioButton_DefaultAccount.TabStop = true;
            this.radioButton_DefaultAccount.Text = "";
            this.radioButton_DefaultAccount.UseVisualStyleBackColor = true;
            this.radioButton_DefaultAccount.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButton_SpecifiedAccount
            // 
            this.radioButton_SpecifiedAccount.AutoSize = true;
            this.radioButton_SpecifiedAccount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioButton_SpecifiedAccount.Location = new System.Drawing.Point(9, 114);
            this.radioButton_SpecifiedAccount.Name = "radioButton_SpecifiedAccount";
            this.radioButton_SpecifiedAccount.Size = new System.Drawing.Size(76, 19);
            this.radioButton_SpecifiedAccount.TabIndex = 3;
            this.radioButton_SpecifiedAccount.TabStop = true;
            this.radioButton_SpecifiedAccount.Text = "";
            this.radioButton_SpecifiedAccount.UseVisualStyleBackColor = true;
            this.radioButton_SpecifiedAccount.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // label_Title
            // 
            this.label_Title.AutoSize = true;
            this.label_Title.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_Title.Location = new System.Drawing.Point(6, 6);
            this.label_Title.Name = "label_Title";
            this.label_Title.Size = new System.Drawing.Size(130, 15);
            this.label_Title.TabIndex = 4;
            this.label_Title.Text = "";
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(102, 166);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(203, 20);
            this.textBox_password.TabIndex = 5;
            this.textBox_password.UseSystemPasswordChar = true;
            // 
            // textBox_user
            // 
            this.textBox_user.Location = new System.Drawing.Point(102, 140);
            this.textBox_user.Name = "textBox_user";
            this.textBox_user.Size = new System.Drawing.Size(203, 20);
            this.textBox_user.TabIndex = 4;
            // 
            // label_User
            // 
            this.label_User.AutoSize = true;
            this.label_User.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_User.Location = new System.Drawing.Point(24, 142);
            this.label_User.Name = "label_User";
            this.label_User.Size = new System.Drawing.Size(66, 15);
            this.label_User.TabIndex = 8;
            this.label_User.Text = "";
            // 
            // label_Password
            // 
            this.label_Password.AutoSize = true;
            this.label_Password.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_Password.Location = new System.Drawing.Point(24, 168);
            this.label_Password.Name = "label_Password";
            this.label_Password.Size = new System.Drawing.Size(60, 15);
            this.label_Password.TabIndex = 9;
            this.label_Password.Text = "";
            // 
            // label_Separator
            // 
            this.label_Separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_Separator.Location = new System.Drawing.Point(112, 12);
            this.label_Separator.Name = "label_Separator";
            this.label_Separator.Size = new System.Drawing.Size(391, 2);
            this.label_Separator.TabIndex = 140;
            this.label_Separator.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_Description
            // 
            this.label_Description.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_Description.Location = new System.Drawing.Point(6, 25);
            this.label_Description.Name = "label_Description";
            this.label_Description.Size = new System.Drawing.Size(487, 35);
            this.label_Description.TabIndex = 141;
            this.label_Description.Text = "";
            // 
            // label_DefaultAccountNote
            // 
            this.label_DefaultAccountNote.AutoSize = true;
            this.label_DefaultAccountNote.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_DefaultAccountNote.Location = new System.Drawing.Point(24, 86);
            this.label_DefaultAccountNote.Name = "label_DefaultAccountNote";
            this.label_DefaultAccountNote.Size = new System.Drawing.Size(359, 15);
            this.label_DefaultAccountNote.TabIndex = 142;
            this.label_DefaultAccountNote.Text = "";
            // 
            // SpecifyCredentialsWizardUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label_DefaultAccountNote);
            this.Controls.Add(this.label_Description);
            this.Controls.Add(this.label_Password);
            this.Controls.Add(this.label_User);
            this.Controls.Add(this.textBox_user);
            this.Controls.Add(this.textBox_password);
            this.Controls.Add(this.label_Title);
            this.Controls.Add(this.radioButton_SpecifiedAccount);
            this.Controls.Add(this.radioButton_DefaultAccount);
            this.Controls.Add(this.label_Separator);
            this.Name = "SpecifyCredentialsWizardUserControl";
            this.Size = new System.Drawing.Size(515, 286);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton radioButton_DefaultAccount;
        private System.Windows.Forms.RadioButton radioButton_SpecifiedAccount;
        private System.Windows.Forms.Label label_Title;
        private System.Windows.Forms.TextBox textBox_password;
        private System.Windows.Forms.TextBox textBox_user;
        private System.Windows.Forms.Label label_User;
        private System.Windows.Forms.Label label_Password;
        private System.Windows.Forms.Label label_Separator;
        private System.Windows.Forms.Label label_Description;
        private System.Windows.Forms.Label label_DefaultAccountNote;
    }
}
