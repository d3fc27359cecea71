namespace sessioninterfaces
{
	partial class WaitingForm
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Releases the resources used by the form.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitingForm));
			this.labelWait = new System.Windows.Forms.Label();
			this.labelStatus = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.progressIndicator = new ProgressIndicator();
			this.SuspendLayout();
			// 
			// labelWait
			// 
			this.labelWait.AutoSize = true;
			this.labelWait.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelWait.Location = new System.Drawing.Point(88, 9);
			this.labelWait.Name = "labelWait";
			this.labelWait.Size = new System.Drawing.Size(96, 21);
			this.labelWait.TabIndex = 0;
			this.labelWait.Text = "";
			// 
			// labelStatus
			// 
			this.labelStatus.AutoEllipsis = true;
			this.labelStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelStatus.Location = new System.Drawing.Point(88, 36);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(181, 21);
			this.labelStatus.TabIndex = 2;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(189, 68);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Visible = false;
			// 
			// progressIndicator
			// 
			this.progressIndicator.AnimationSpeed = 50;
			this.progressIndicator.AutoStart = true;
			this.progressIndicator.BackColor = System.Drawing.SystemColors.Control;
			this.progressIndicator.CircleColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.progressIndicator.Location = new System.Drawing.Point(3, 12);
			this.progressIndicator.Name = "progressIndicator";
			this.progressIndicator.Size = new System.Drawing.Size(79, 79);
			this.progressIndicator.TabIndex = 1;
			this.progressIndicator.Text = "progressIndicator";
			// 
			// WaitingForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(276, 101);
			this.ControlBox = false;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.progressIndicator);
			this.Controls.Add(this.labelWait);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WaitingForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WaitingForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label labelWait;
		private ProgressIndicator progressIndicator;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.Button buttonCancel;
	}
}
