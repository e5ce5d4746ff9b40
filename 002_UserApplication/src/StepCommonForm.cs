/*
 * Edits four settings in CommonEntity.Instance: a current shown in amps, a speed-mode switch
 * point, a subdivision index and a standby-current index. RefreshCurrentActiveForm fills two text
 * boxes and two combo boxes through CommonComponent helpers. Each helper gets a getter for the
 * stored value; the text boxes also get a validator and an error text whose language follows
 * StartupForm.isChinese. On the first refresh DataInit adds Leave handlers that pass each edited
 * control to CommonComponent, with the combo-box handlers also receiving a NormalForm created by
 * this form. isFormLoaded keeps those handlers idle until the first fill has finished.
 */
using System.Windows.Forms;

namespace UserApplication{
    public class StepCommonForm : Form
    {
        /// <summary>
        /// Created in the constructor and given only to the combo-box Leave helpers.
        /// </summary>
        NormalForm _normalForm;
        bool isFormLoaded = false;
        private Label label5;
        private Label label2;
        private Label label4;
        private Label label1;
        private Label label3;
        private Label label6;
        private MyButtonCheck myButtonCheck2;
        /// <summary>
        /// Public so code outside this form can reach the edit controls.
        /// </summary>
        public TextBox textBox1;
        public TextBox textBox2;
        public ComboBox comboBox2;
        public ComboBox comboBox1;
        private System.ComponentModel.IContainer components = null;

        public StepCommonForm()
        {
            InitializeComponent();
            AutoScaleMode = AutoScaleMode.Dpi;

            _normalForm = new NormalForm();
            // The first fill runs on Load; RefreshCurrentActiveForm is public so it can be called
            // again to reload the stored values.
            Load += StepCommonForm_Load;
        }

        private void StepCommonForm_Load(object sender, System.EventArgs e)
        {
            RefreshCurrentActiveForm();
        }

        public void RefreshCurrentActiveForm()
        {
            CommonComponent.InitTextBox(textBox1,
                                                () =>
                                                {
                                                    if (int.TryParse(CommonEntity.Instance.PWM_VAL, out int result))
                                                    {
                                                        // The stored integer string is divided by 375 and
                                                        // shown with two decimals: "750" gives "2.00", "400"
                                                        // gives "1.07". A value that does not parse shows
                                                        // "0.00".
                                                        return (result / 375.0f).ToString("F2");
                                                    }
                                                    else
                                                        return "0.00";
                                                }
                                                ,
                                               (string input) =>
                                               {
                                                   // Accepts 0 to 2 inclusive, parsed with the current
                                                   // culture; "2.5" and "abc" are rejected.
                                                   return float.TryParse(input, out float result) && result >= 0 && result <= 2;
                                               },
                                                () =>
                                                StartupForm.isChinese ? "电机电流范围必须是0.00-2.00A" : "Motor current range must be 0.00-2.00A");
            // The stored string is shown unchanged.
            CommonComponent.InitTextBox(textBox2,
                                                () => CommonEntity.Instance.SPEED_MODE,
                                                (string input) =>
                                                {
                                                    if (int.TryParse(input, out int result))
                                                    {
                                                        // Accepts integers 0 to 1048575 (2^20 − 1); "-1" and
                                                        // "1048576" are rejected.
                                                        return result >= 0 && result <= 1048575;
                                                    }
                                                    return false;
                                                },
                                                () =>
                                                StartupForm.isChinese ? "静音模式切换点必须是0~1048575之间的整数" : "Speed mode switch point must be 0~1048575");

            // The item list is chosen by language when this runs. The stored string is used as the
            // selected index, falling back to 0, and a new selection is written back as its index
            // string.
            CommonComponent.InitComboBox(comboBox1,
                                                StartupForm.isChinese ? CommonEntity.Instance.SubdivisionItemsCn : CommonEntity.Instance.SubdivisionItemsEn,
                                                () =>
                                                {
                                                    if (int.TryParse(CommonEntity.Instance.SUBDIVISION, out int result))
                                                    {
                                                        return result;
                                                    }
                                                    else
                                                        return 0;
                                                },
                                                (int idx) =>
                                                {
                                                    CommonEntity.Instance.SUBDIVISION = idx.ToString();
                                                });
            // Same pattern as comboBox1, but one item list serves both languages.
            CommonComponent.InitComboBox(comboBox2,
                                    CommonEntity.Instance.StandbyCurrentItems,
                                    () =>
                                    {
                                        if (int.TryParse(CommonEntity.Instance.STANDBY_CURRENT, out int result))
                                        {
                                            return result;
                                        }
                                        else
                                            return 0;
                                    },
                                    (int idx) =>
                                    {
                                        CommonEntity.Instance.STANDBY_CURRENT = idx.ToString();
                                    });
            // The Leave handlers are added on the first call only. The flag is set only after all
            // four controls are filled, so filling them cannot trigger the Leave handling.
            if (!isFormLoaded) DataInit();
            isFormLoaded = true;
        }


        /// <summary>
        /// RefreshCurrentActiveForm calls this only while isFormLoaded is false, so from there the
        /// handlers are added once.
        /// </summary>
        public void DataInit()
        {
            textBox1.Leave += (object sender, System.EventArgs e) =>
            {
                // Each handler does nothing until the first fill has completed.
                if (!isFormLoaded) return;
                // The callback passed here returns "0" for whatever text box it receives.
                CommonComponent.MotorCurrentLeave(sender, e,
                       (textBox) =>
                       {
                           return "0";
                       });
            };


            comboBox1.Leave += (object sender, System.EventArgs e) =>
            {
                if (!isFormLoaded) return;
                // The combo-box handlers pass _normalForm, unlike the text-box handlers.
                CommonComponent.SUBDIVISIONLeave(sender, e, _normalForm);
            };
            comboBox2.Leave += (object sender, System.EventArgs e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.STANDBYCURRENTSLeave(sender, e, _normalForm);
            };

           
            textBox2.Leave += (object sender, System.EventArgs e) =>
            {
                if (!isFormLoaded) return;
                // Same pattern as textBox1, using the speed-mode helper.
                CommonComponent.SPEED_MODELeave(sender, e,
                      (textBox) =>
                      {
                          return "0";
                      });
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and applies position and text from the StepCommonForm resources;
        /// the constructor then switches AutoScaleMode to Dpi.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepCommonForm));
            label5 = new Label();
            label2 = new Label();
            textBox1 = new TextBox();
            comboBox1 = new ComboBox();
            label4 = new Label();
            textBox2 = new TextBox();
            label1 = new Label();
            label3 = new Label();
            comboBox2 = new ComboBox();
            label6 = new Label();
            myButtonCheck2 = new MyButtonCheck();
            SuspendLayout();
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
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
            // comboBox1
            // 
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.FormattingEnabled = true;
            comboBox1.Name = "comboBox1";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // textBox2
            // 
            resources.ApplyResources(textBox2, "textBox2");
            textBox2.Name = "textBox2";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // comboBox2
            // 
            resources.ApplyResources(comboBox2, "comboBox2");
            comboBox2.FormattingEnabled = true;
            comboBox2.Name = "comboBox2";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // myButtonCheck2
            // 
            resources.ApplyResources(myButtonCheck2, "myButtonCheck2");
            myButtonCheck2.BackColor = System.Drawing.Color.Transparent;
            myButtonCheck2.Checked = true;
            myButtonCheck2.CheckStyleX = CheckStyle.style3;
            myButtonCheck2.Name = "myButtonCheck2";
            // 
            // StepCommonForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(myButtonCheck2);
            Controls.Add(label6);
            Controls.Add(comboBox2);
            Controls.Add(label1);
            Controls.Add(comboBox1);
            Controls.Add(textBox2);
            Controls.Add(textBox1);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label5);
            Name = "StepCommonForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
