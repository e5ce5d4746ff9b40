namespace UserApplication
{
    partial class VoltageCommonForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VoltageCommonForm));
            label2 = new Label();
            textBox1 = new TextBox();
            label4 = new Label();
            label14 = new Label();
            label8 = new Label();
            label6 = new Label();
            label3 = new Label();
            label7 = new Label();
            label9 = new Label();
            comboBox1 = new ComboBox();
            textBox4 = new TextBox();
            textBox5 = new TextBox();
            textBox8 = new TextBox();
            label11 = new Label();
            textBox2 = new TextBox();
            label5 = new Label();
            label10 = new Label();
            textBox9 = new TextBox();
            textBox6 = new TextBox();
            comboBox2 = new ComboBox();
            textBox3 = new TextBox();
            myButtonCheck1 = new MyButtonCheck();
            label1 = new Label();
            label13 = new Label();
            textBox7 = new TextBox();
            label12 = new Label();
            SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // textBox1
            // 
            resources.ApplyResources(textBox1, "textBox1");
            textBox1.Name = "textBox1";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label14
            // 
            resources.ApplyResources(label14, "label14");
            label14.Name = "label14";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // comboBox1
            // 
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.FormattingEnabled = true;
            comboBox1.Name = "comboBox1";
            // 
            // textBox4
            // 
            resources.ApplyResources(textBox4, "textBox4");
            textBox4.Name = "textBox4";
            // 
            // textBox5
            // 
            resources.ApplyResources(textBox5, "textBox5");
            textBox5.Name = "textBox5";
            textBox5.Leave += textBox5_Leave;
            // 
            // textBox8
            // 
            resources.ApplyResources(textBox8, "textBox8");
            textBox8.Name = "textBox8";
            // 
            // label11
            // 
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            // 
            // textBox2
            // 
            resources.ApplyResources(textBox2, "textBox2");
            textBox2.Name = "textBox2";
            textBox2.Leave += textBox2_Leave;
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // label10
            // 
            resources.ApplyResources(label10, "label10");
            label10.Name = "label10";
            // 
            // textBox9
            // 
            resources.ApplyResources(textBox9, "textBox9");
            textBox9.Name = "textBox9";
            // 
            // textBox6
            // 
            resources.ApplyResources(textBox6, "textBox6");
            textBox6.Name = "textBox6";
            textBox6.Leave += textBox6_Leave;
            // 
            // comboBox2
            // 
            resources.ApplyResources(comboBox2, "comboBox2");
            comboBox2.FormattingEnabled = true;
            comboBox2.Name = "comboBox2";
            // 
            // textBox3
            // 
            resources.ApplyResources(textBox3, "textBox3");
            textBox3.Name = "textBox3";
            textBox3.Leave += textBox3_Leave;
            // 
            // myButtonCheck1
            // 
            resources.ApplyResources(myButtonCheck1, "myButtonCheck1");
            myButtonCheck1.BackColor = Color.Transparent;
            myButtonCheck1.Checked = true;
            myButtonCheck1.CheckStyleX = CheckStyle.style3;
            myButtonCheck1.Name = "myButtonCheck1";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label13
            // 
            resources.ApplyResources(label13, "label13");
            label13.Name = "label13";
            // 
            // textBox7
            // 
            resources.ApplyResources(textBox7, "textBox7");
            textBox7.Name = "textBox7";
            // 
            // label12
            // 
            resources.ApplyResources(label12, "label12");
            label12.Name = "label12";
            // 
            // VoltageCommonForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(label12);
            Controls.Add(textBox7);
            Controls.Add(label13);
            Controls.Add(label1);
            Controls.Add(myButtonCheck1);
            Controls.Add(textBox3);
            Controls.Add(comboBox2);
            Controls.Add(textBox6);
            Controls.Add(textBox9);
            Controls.Add(label10);
            Controls.Add(label5);
            Controls.Add(textBox2);
            Controls.Add(label11);
            Controls.Add(textBox8);
            Controls.Add(textBox4);
            Controls.Add(textBox5);
            Controls.Add(comboBox1);
            Controls.Add(label9);
            Controls.Add(label7);
            Controls.Add(label3);
            Controls.Add(label6);
            Controls.Add(label8);
            Controls.Add(label14);
            Controls.Add(label4);
            Controls.Add(textBox1);
            Controls.Add(label2);
            FormBorderStyle = FormBorderStyle.None;
            Name = "VoltageCommonForm";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        private Label label2;
        private TextBox textBox1;
        private Label label4;
        private Label label14;
        private Label label8;
        private Label label6;
        private Label label3;
        private Label label7;
        private Label label9;
        private Label label11;
        private Label label5;
        private Label label10;
        private MyButtonCheck myButtonCheck1;
        private Label label1;
        private Label label13;

        public ComboBox comboBox1;
        public TextBox textBox2;
        public ComboBox comboBox2;
        public TextBox textBox3;
        public TextBox textBox4;
        public TextBox textBox5;
        public TextBox textBox6;
        public TextBox textBox7;
        public TextBox textBox8;
        public TextBox textBox9;
        private Label label12;
    }
}
