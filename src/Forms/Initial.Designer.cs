namespace NFSSABooster.Forms
{
    partial class Initial
    {
        private System.ComponentModel.IContainer components = null;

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
            this.folderLabel = new System.Windows.Forms.Label();
            this.folderBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // folderLabel
            // 
            this.folderLabel.Location = new System.Drawing.Point(12, 9);
            this.folderLabel.Name = "folderLabel";
            this.folderLabel.Size = new System.Drawing.Size(360, 34);
            this.folderLabel.Text = "Game folder (the folder that holds mods\\deathmatch\\resources):";
            // 
            // folderBox
            // 
            this.folderBox.Location = new System.Drawing.Point(12, 46);
            this.folderBox.Name = "folderBox";
            this.folderBox.Size = new System.Drawing.Size(360, 20);
            this.folderBox.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(297, 76);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // Initial
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(384, 111);
            this.Controls.Add(this.folderLabel);
            this.Controls.Add(this.folderBox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Initial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NFS:SA Booster setup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label folderLabel;
        internal System.Windows.Forms.TextBox folderBox;
        internal System.Windows.Forms.Button okButton;
    }
}
