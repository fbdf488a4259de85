namespace ATRIdentifier
{
    partial class Downloadform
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
            this.progressoDownload = new System.Windows.Forms.ProgressBar();
            this.lblPorcentagem = new System.Windows.Forms.Label();
            this.lblBaixados = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressoDownload
            // 
            this.progressoDownload.Location = new System.Drawing.Point(12, 12);
            this.progressoDownload.Name = "progressoDownload";
            this.progressoDownload.Size = new System.Drawing.Size(360, 23);
            // 
            // lblPorcentagem
            // 
            this.lblPorcentagem.AutoSize = true;
            this.lblPorcentagem.Location = new System.Drawing.Point(12, 45);
            this.lblPorcentagem.Name = "lblPorcentagem";
            this.lblPorcentagem.Text = "0%";
            // 
            // lblBaixados
            // 
            this.lblBaixados.AutoSize = true;
            this.lblBaixados.Location = new System.Drawing.Point(120, 45);
            this.lblBaixados.Name = "lblBaixados";
            this.lblBaixados.Text = "0.00 MB's / 0.00 MB's";
            // 
            // Downloadform
            // 
            this.ClientSize = new System.Drawing.Size(384, 75);
            this.Controls.Add(this.progressoDownload);
            this.Controls.Add(this.lblPorcentagem);
            this.Controls.Add(this.lblBaixados);
            this.Name = "Downloadform";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Download do middleware";
            this.Shown += new System.EventHandler(this.Downloadform_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ProgressBar progressoDownload;
        private System.Windows.Forms.Label lblPorcentagem;
        private System.Windows.Forms.Label lblBaixados;
    }
}
