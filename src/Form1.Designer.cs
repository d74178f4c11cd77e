namespace LDSymbolic
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton16 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton12 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton17 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton13 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton14 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton15 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox3 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox2 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox5 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox4 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel7 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox6 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel9 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox8 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel6 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBox1 = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel8 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox7 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel10 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox9 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel11 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBox10 = new System.Windows.Forms.ToolStripTextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton3, this.toolStripButton2, this.toolStripButton1, this.toolStripProgressBar1,
            this.toolStripSeparator1, this.toolStripButton4, this.toolStripButton16, this.toolStripButton5,
            this.toolStripButton6, this.toolStripButton7, this.toolStripButton8, this.toolStripButton11,
            this.toolStripButton9, this.toolStripButton10, this.toolStripButton12, this.toolStripButton17, this.toolStripButton13,
            this.toolStripButton14, this.toolStripButton15});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripButton3 .. toolStripButton17: each shows its text only
            // 
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Text = "Check theta";
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Text = "Check gamma";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Text = "Check delta";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 22);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Text = "Simulate r²";
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            this.toolStripButton12.Name = "toolStripButton12";
            this.toolStripButton12.Text = "Simulate r² (allele proportions)";
            this.toolStripButton12.Click += new System.EventHandler(this.toolStripButton12_Click);
            this.toolStripButton17.Name = "toolStripButton17";
            this.toolStripButton17.Text = "Identity coefficients (allele proportions)";
            this.toolStripButton17.Click += new System.EventHandler(this.toolStripButton12_Click);
            this.toolStripButton16.Name = "toolStripButton16";
            this.toolStripButton16.Text = "Identity coefficients";
            this.toolStripButton16.Click += new System.EventHandler(this.toolStripButton4_Click);
            this.toolStripButton11.Name = "toolStripButton11";
            this.toolStripButton11.Text = "Derive theta";
            this.toolStripButton11.Click += new System.EventHandler(this.toolStripButtonDerive_Click);
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Text = "Derive gamma";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButtonDerive_Click);
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Text = "Derive gamma12";
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButtonDerive_Click);
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Text = "s1";
            this.toolStripButton6.Click += new System.EventHandler(this.toolStripButton6_Click);
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Text = "s2";
            this.toolStripButton5.Click += new System.EventHandler(this.toolStripButton5_Click);
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Text = "s3";
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Text = "Merge s3";
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            this.toolStripButton13.Name = "toolStripButton13";
            this.toolStripButton13.Text = "s4";
            this.toolStripButton13.Click += new System.EventHandler(this.toolStripButton13_Click);
            this.toolStripButton14.Name = "toolStripButton14";
            this.toolStripButton14.Text = "s5";
            this.toolStripButton14.Click += new System.EventHandler(this.toolStripButton14_Click);
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Text = "s6";
            this.toolStripButton15.Click += new System.EventHandler(this.toolStripButton15_Click);
            // 
            // toolStrip2: each label names the value in the box after it
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1, this.toolStripTextBox1, this.toolStripLabel3, this.toolStripTextBox3,
            this.toolStripLabel2, this.toolStripTextBox2, this.toolStripLabel5, this.toolStripTextBox5,
            this.toolStripLabel4, this.toolStripTextBox4, this.toolStripLabel7, this.toolStripTextBox6,
            this.toolStripLabel9, this.toolStripTextBox8, this.toolStripLabel6, this.toolStripComboBox1,
            this.toolStripLabel8, this.toolStripTextBox7, this.toolStripLabel10, this.toolStripTextBox9,
            this.toolStripLabel11, this.toolStripTextBox10});
            this.toolStrip2.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.TabIndex = 1;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "F";
            this.toolStripTextBox1.Name = "toolStripTextBox1";
            this.toolStripTextBox1.Size = new System.Drawing.Size(40, 25);
            this.toolStripTextBox1.Text = "20";
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Text = "M";
            this.toolStripTextBox3.Name = "toolStripTextBox3";
            this.toolStripTextBox3.Size = new System.Drawing.Size(40, 25);
            this.toolStripTextBox3.Text = "20";
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Text = "v";
            this.toolStripTextBox2.Name = "toolStripTextBox2";
            this.toolStripTextBox2.Size = new System.Drawing.Size(30, 25);
            this.toolStripTextBox2.Text = "4";
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Text = "c";
            this.toolStripTextBox5.Name = "toolStripTextBox5";
            this.toolStripTextBox5.Size = new System.Drawing.Size(40, 25);
            this.toolStripTextBox5.Text = "0.1";
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Text = "nrep";
            this.toolStripTextBox4.Name = "toolStripTextBox4";
            this.toolStripTextBox4.Size = new System.Drawing.Size(50, 25);
            this.toolStripTextBox4.Text = "100";
            this.toolStripLabel7.Name = "toolStripLabel7";
            this.toolStripLabel7.Text = "ng";
            this.toolStripTextBox6.Name = "toolStripTextBox6";
            this.toolStripTextBox6.Size = new System.Drawing.Size(40, 25);
            this.toolStripTextBox6.Text = "10";
            this.toolStripLabel9.Name = "toolStripLabel9";
            this.toolStripLabel9.Text = "L";
            this.toolStripTextBox8.Name = "toolStripTextBox8";
            this.toolStripTextBox8.Size = new System.Drawing.Size(40, 25);
            this.toolStripTextBox8.Text = "10";
            this.toolStripLabel6.Name = "toolStripLabel6";
            this.toolStripLabel6.Text = "mating system";
            this.toolStripComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Items.AddRange(new object[] { "HS", "MS", "ME", "DR", "DH" });
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Size = new System.Drawing.Size(60, 25);
            this.toolStripLabel8.Name = "toolStripLabel8";
            this.toolStripLabel8.Text = "threads";
            this.toolStripTextBox7.Name = "toolStripTextBox7";
            this.toolStripTextBox7.Size = new System.Drawing.Size(30, 25);
            this.toolStripTextBox7.Text = "2";
            this.toolStripLabel10.Name = "toolStripLabel10";
            this.toolStripLabel10.Text = "allele proportions";
            this.toolStripTextBox9.Name = "toolStripTextBox9";
            this.toolStripTextBox9.Size = new System.Drawing.Size(60, 25);
            this.toolStripTextBox9.Text = "1,3";
            this.toolStripLabel11.Name = "toolStripLabel11";
            this.toolStripLabel11.Text = "sep";
            this.toolStripTextBox10.Name = "toolStripTextBox10";
            this.toolStripTextBox10.Size = new System.Drawing.Size(30, 25);
            this.toolStripTextBox10.Text = "2";
            // 
            // splitContainer1: textBox1 (input) above, splitContainer2 below
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.textBox1);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(1200, 600);
            this.splitContainer1.SplitterDistance = 150;
            this.splitContainer1.TabIndex = 2;
            // 
            // splitContainer2: textBox2 (output) left, textBox3 right
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.textBox2);
            this.splitContainer2.Panel2.Controls.Add(this.textBox3);
            this.splitContainer2.SplitterDistance = 800;
            this.splitContainer2.TabIndex = 0;
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.TabIndex = 0;
            this.textBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox2.TabIndex = 0;
            this.textBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox3.Multiline = true;
            this.textBox3.Name = "textBox3";
            this.textBox3.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox3.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 660);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("細明體", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Display LD of RILD";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStripButton toolStripButton16;
        private System.Windows.Forms.ToolStripButton toolStripButton17;
    }
}
