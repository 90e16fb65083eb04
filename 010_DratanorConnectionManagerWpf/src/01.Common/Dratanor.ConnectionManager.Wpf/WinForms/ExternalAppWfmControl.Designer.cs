namespace Dratanor.ConnectionManager.Wpf.WinForms
{
    partial class ExternalAppWfmControl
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Name = "ExternalAppWfmControl";
            this.ResumeLayout(false);
            this.Resize += new System.EventHandler(this.ExternalAppWfmControl_Resize);
        }
    }
}
