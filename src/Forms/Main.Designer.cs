namespace NFSSABooster.Forms
{
    partial class Main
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
            this.components = new System.ComponentModel.Container();
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.qualityLabel = new System.Windows.Forms.Label();
            this.qualityBox = new System.Windows.Forms.ComboBox();
            this.autorunBox = new System.Windows.Forms.CheckBox();
            this.statusTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
            this.SuspendLayout();
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(12, 12);
            this.logoBox.Name = "logoBox";
            this.logoBox.Size = new System.Drawing.Size(320, 120);
            this.logoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.logoBox.TabStop = false;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(12, 140);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(320, 20);
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // qualityLabel
            // 
            this.qualityLabel.Location = new System.Drawing.Point(12, 172);
            this.qualityLabel.Name = "qualityLabel";
            this.qualityLabel.Size = new System.Drawing.Size(120, 21);
            this.qualityLabel.Text = "Render quality:";
            this.qualityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // qualityBox
            // 
            this.qualityBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.qualityBox.Location = new System.Drawing.Point(138, 172);
            this.qualityBox.Name = "qualityBox";
            this.qualityBox.Size = new System.Drawing.Size(194, 21);
            this.qualityBox.TabIndex = 0;
            this.qualityBox.SelectedIndexChanged += new System.EventHandler(this.qualityBox_SelectedIndexChanged);
            // 
            // autorunBox
            // 
            this.autorunBox.Location = new System.Drawing.Point(12, 204);
            this.autorunBox.Name = "autorunBox";
            this.autorunBox.Size = new System.Drawing.Size(320, 24);
            this.autorunBox.TabIndex = 1;
            this.autorunBox.Text = "Start with Windows";
            this.autorunBox.CheckedChanged += new System.EventHandler(this.autorunBox_CheckedChanged);
            // 
            // statusTimer
            // 
            this.statusTimer.Interval = 1000;
            this.statusTimer.Tick += new System.EventHandler(this.statusTimer_Tick);
            // 
            // Main
            // 
            this.ClientSize = new System.Drawing.Size(344, 240);
            this.Controls.Add(this.logoBox);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.qualityLabel);
            this.Controls.Add(this.qualityBox);
            this.Controls.Add(this.autorunBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.Text = "NFS:SA Booster";
            this.Load += new System.EventHandler(this.Main_Load);
            this.Shown += new System.EventHandler(this.Main_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label qualityLabel;
        internal System.Windows.Forms.ComboBox qualityBox;
        internal System.Windows.Forms.CheckBox autorunBox;
        private System.Windows.Forms.Timer statusTimer;
    }
}
