namespace Daphne_OCR
{
    partial class Form1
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textBoxOCR = new System.Windows.Forms.TextBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxOCR
            // 
            this.textBoxOCR.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxOCR.Enabled = false;
            this.textBoxOCR.Location = new System.Drawing.Point(12, 12);
            this.textBoxOCR.Multiline = true;
            this.textBoxOCR.Name = "textBoxOCR";
            this.textBoxOCR.ReadOnly = true;
            this.textBoxOCR.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxOCR.Size = new System.Drawing.Size(467, 182);
            this.textBoxOCR.TabIndex = 0;
            this.textBoxOCR.TextChanged += new System.EventHandler(this.textBoxOCR_TextChanged);
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(169, 202);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(156, 23);
            this.buttonStart.TabIndex = 1;
            this.buttonStart.Text = "Start OCR Processing";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 233);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.textBoxOCR);
            this.Name = "Form1";
            this.Text = "Daphne OCR - Google Vision API Service";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox textBoxOCR;
        private System.Windows.Forms.Button buttonStart;
    }
}
