namespace Dratanor.ConnectionManager.Wpf.WinForms
{
    partial class RdpWfmControl
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.AxHost msRdpClient;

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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RdpWfmControl";
            this.Size = new System.Drawing.Size(150, 234);
            this.ResumeLayout(false);
        }
    }
}
