namespace ImageDither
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

		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.txtPfad = new System.Windows.Forms.TextBox();
			this.chkComp = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(791, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 20);
			this.button1.TabIndex = 0;
			this.button1.Text = "Go";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// txtPfad
			// 
			this.txtPfad.Location = new System.Drawing.Point(12, 13);
			this.txtPfad.Name = "txtPfad";
			this.txtPfad.Size = new System.Drawing.Size(742, 20);
			this.txtPfad.TabIndex = 1;
			// 
			// chkComp
			// 
			this.chkComp.AutoSize = true;
			this.chkComp.Checked = true;
			this.chkComp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkComp.Location = new System.Drawing.Point(791, 43);
			this.chkComp.Name = "chkComp";
			this.chkComp.Size = new System.Drawing.Size(80, 17);
			this.chkComp.TabIndex = 2;
			this.chkComp.Text = "Komprimiert";
			this.chkComp.UseVisualStyleBackColor = true;
			// 
			// Form1
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(882, 624);
			this.Controls.Add(this.chkComp);
			this.Controls.Add(this.txtPfad);
			this.Controls.Add(this.button1);
			this.Name = "Form1";
			this.Text = "Image 16Bit Dither";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.Form1_DragOver);
			this.DragLeave += new System.EventHandler(this.Form1_DragLeave);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox txtPfad;
		private System.Windows.Forms.CheckBox chkComp;
	}
}
