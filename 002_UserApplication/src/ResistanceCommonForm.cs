/*
 * Edits a set of motor drive parameters held as strings in the shared CommonEntity.Instance
 * object. The constructor builds the controls, attaches focus-leave handlers through DataInit, and
 * subscribes to Load. On Load, RefreshCurrentActiveForm registers each box with CommonComponent,
 * passing a getter, a validator and a Chinese or English error text chosen by
 * StartupForm.isChinese. It then sets isFormLoaded, which the DataInit handlers check before doing
 * anything. The two resistance boxes also have their own leave handlers, which check both values
 * together before writing either one back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace UserApplication
{
    public class ResistanceCommonForm : Form
    {
        /// <summary>
        /// Created in the constructor and passed only to the subdivision and standby-current leave
        /// helpers.
        /// </summary>
        private readonly NormalForm _normalForm;
        /// <summary>
        /// Stays false until RefreshCurrentActiveForm finishes, so every handler added in DataInit
        /// does nothing while the form is still being built and bound. The textBox2 and textBox3
        /// leave handlers do not check this flag.
        /// </summary>
        private Boolean isFormLoaded = false;  // 添加表单加载状态标志

        #region MyRegion
        private Label label4;
        private Label label9;
        private Label label7;
        private Label label3;
        private Label label10;
        private Label label1;
        private Label label5;
        private Label label6;
        private TextBox textBox1;
        public TextBox textBox2;
        public TextBox textBox4;
        public ComboBox comboBox1;
        public TextBox textBox3;
        public TextBox textBox6;
        public ComboBox comboBox2;
        private Label label11;
        private Label label8;
        private TextBox textBox5;
        public TextBox textBox8;
        private TextBox textBox7;
        private Label label2;
        private MyButtonCheck myButtonCheck1;
        private Label label12;
        #endregion

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run before DataInit, because DataInit subscribes to events on
        /// the controls it creates.
        /// </summary>
        public ResistanceCommonForm()
        {
            InitializeComponent();
            // Replaces the Font scaling mode that InitializeComponent sets, so the form scales by
            // DPI instead.
            this.AutoScaleMode = AutoScaleMode.Dpi;
            DataInit(); 
            // This runs after DataInit, but the handlers read _normalForm only when an event
            // fires, so they see the assigned instance.
            _normalForm = new NormalForm();
            this.Load += ResistanceCommonForm_Load;  // 添加加载事件处理
        }

        // 表单加载完成后执行
        private void ResistanceCommonForm_Load(object sender, EventArgs e)
        {
            RefreshCurrentActiveForm();  // 执行统一初始化逻辑
        }

        // 通用绑定逻辑（所有 ResistanceCommonForm 实例都执行）
        public void RefreshCurrentActiveForm()
        {
            // 1. 绑定电机电流框 textBox1
            CommonComponent.InitTextBox(
                textBox1,
                () =>
                {
                    // PWM_VAL is shown as amps by dividing by 375, to two decimals. For example
                    // 750 becomes "2.00" and 375 becomes "1.00". A value that does not parse as an
                    // integer shows "0.00".
                    if (int.TryParse(CommonEntity.Instance.PWM_VAL, out int pwmValue))
                    {
                        
                        return (pwmValue / 375f).ToString("F2");
                    }
                    return "0.00";
                },
                input => float.TryParse(input, out float val)
                         && val >= 0 && val <= 2f,
                () => StartupForm.isChinese
                      ? "电机电流范围必须是0.00-2.00A"
                      : "Motor current range must be 0.00-2.00A"
            );
            // 绑定最小电阻框 textBox2
            CommonComponent.InitTextBox(
                textBox2,
                () => CommonEntity.Instance.SPD_R_MIN,
                input => int.TryParse(input, out int iv) && iv >= 0,
                () => StartupForm.isChinese
                      ? "最小电阻必须是大于0的整数"
                      : "Minimum resistance must be a positive integer"
            );

            // 绑定最大电阻框 textBox3
            CommonComponent.InitTextBox(
                textBox3,
                () => CommonEntity.Instance.SPD_R_MAX,
                input => int.TryParse(input, out int iv) && iv >= 0,
                () => StartupForm.isChinese
                      ? "最大电阻必须是大于0的整数"
                      : "Maximum resistance must be a positive integer"
            );


            // 绑定最小速度框 textBox4
            CommonComponent.InitTextBox(
                textBox4,
                () => CommonEntity.Instance.MIN_SPD,
                input =>
                {
                    // The minimum speed is checked against the MAX_SPD value currently stored, not
                    // the text in textBox5. If MAX_SPD does not parse, the limit falls back to
                    // 10000. For example, input 500 with MAX_SPD "300" is rejected.
                    if (!int.TryParse(input, out int minSpd)) return false;
                    if (minSpd < 0) return false;
                    // 同时满足 max >= min
                    int maxSpd = int.TryParse(CommonEntity.Instance.MAX_SPD, out var m)
                                   ? m
                                   : 10000;
                    return minSpd <= maxSpd;
                },
                () => StartupForm.isChinese
                      ? "最小速度必须≥0且≤最大速度"
                      : "Minimum speed must be ≥0 and ≤ maximum speed"
            );

            // 绑定最大速度框 textBox5
            CommonComponent.InitTextBox(
                textBox5,
                () => CommonEntity.Instance.MAX_SPD,
                input =>
                {
                    // Mirrors the minimum check, comparing against the stored MIN_SPD and falling
                    // back to 0 if it does not parse. For example, input 200 with MIN_SPD "300" is
                    // rejected.
                    if (!int.TryParse(input, out int maxSpd)) return false;
                    if (maxSpd < 0) return false;
                    // 同时满足 max >= min
                    int minSpd = int.TryParse(CommonEntity.Instance.MIN_SPD, out var m)
                                   ? m
                                   : 0;
                    return maxSpd >= minSpd;
                },
                () => StartupForm.isChinese
                      ? "最大速度必须≥0且≥最小速度"
                      : "Maximum speed must be ≥0 and ≥ minimum speed"
            );

            // 绑定加速度框 textBox6
            CommonComponent.InitTextBox(
                textBox6,
                () => CommonEntity.Instance.acceleration,
                input => int.TryParse(input, out int iv) && iv >= 0,
                () => StartupForm.isChinese
                      ? "加速度必须是大于0的整数"
                      : "Acceleration must be a positive integer"
            );

            // 绑定减速度框 textBox7
            CommonComponent.InitTextBox(
                textBox7,
                () => CommonEntity.Instance.deceleration,
                input => int.TryParse(input, out int iv) && iv >= 0,
                () => StartupForm.isChinese
                      ? "减速度必须是大于0的整数"
                      : "Deceleration must be a positive integer"
            );

            // 绑定静音模式切换点 textBox8
            CommonComponent.InitTextBox(
                textBox8,
                () => CommonEntity.Instance.SPEED_MODE,
                input =>
                {
                    // Accepts integers from 0 to 1048575, both ends included. Text that is not an
                    // integer is rejected.
                    if (!int.TryParse(input, out int v)) return false;
                    // 只允许 0~1048575
                    return v >= 0 && v <= 1048575;
                },
                () => StartupForm.isChinese
                      ? "静音模式切换点必须是0~1048575之间的整数"
                      : "Speed mode switch point must be 0~1048575"
            );

            // 绑定电流细分下拉 comboBox1
            CommonComponent.InitComboBox(
                comboBox1,
                StartupForm.isChinese
                    ? CommonEntity.Instance.SubdivisionItemsCn
                    : CommonEntity.Instance.SubdivisionItemsEn,
                () =>
                {
                    // SUBDIVISION holds the selected list index as a string. If it does not parse,
                    // the first item (index 0) is selected. The setter below writes the chosen
                    // index back as a string. Which item list is used depends on the language at
                    // the time of binding.
                    if (int.TryParse(CommonEntity.Instance.SUBDIVISION, out int curIdx))
                    {
                        return curIdx;
                    }
                    return 0;
                },
                idx =>
                {
                    CommonEntity.Instance.SUBDIVISION = idx.ToString();
                }
            );

            // 绑定待机电流下拉 comboBox2
            CommonComponent.InitComboBox(
                comboBox2,
                CommonEntity.Instance.StandbyCurrentItems,
                () =>
                {
                    // Works the same way for STANDBY_CURRENT, except the item list is the same in
                    // both languages.
                    if (int.TryParse(CommonEntity.Instance.STANDBY_CURRENT, out int curIdx))
                    {
                        return curIdx;
                    }
                    return 0;
                },
                idx =>
                {
                    CommonEntity.Instance.STANDBY_CURRENT = idx.ToString();
                }
            );

            // 初始化完成后才启用失焦事件（失焦事件已在构造时绑定一次）
            isFormLoaded = true;
        }

        /// <summary>
        /// 数据初始化
        /// </summary>
        public void DataInit()
        {
            // 在电机电流失去焦点时绑定逻辑
            textBox1.Leave += (sender, e) =>
            {
                // Each leave handler below returns early until isFormLoaded is set. Otherwise it
                // forwards the event to a CommonComponent helper along with a fallback that always
                // returns "0".
                if (!isFormLoaded) return;
                CommonComponent.MotorCurrentLeave(sender, e, tb => "0");
            };
            // 在电流细分失去焦点时绑定逻辑
            comboBox1.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                // The subdivision and standby-current helpers receive _normalForm in place of a
                // fallback function.
                CommonComponent.SUBDIVISIONLeave(sender, e, _normalForm);
            };
            // 在待机电流失去焦点时绑定逻辑
            comboBox2.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.STANDBYCURRENTSLeave(sender, e, _normalForm);
            };

            // Minimum-speed leave handler, gated on isFormLoaded like the others.
            textBox4.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.MinSpeedLeave(sender, e, tb => "0");
            };

            // Maximum-speed leave handler, gated on isFormLoaded.
            textBox5.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.MaxSpeedLeave(sender, e, tb => "0");
            };

            textBox6.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.AccelerationLeave(sender, e, tb => "0");
            };

            textBox7.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.DecelerationLeave(sender, e, tb => "0");
            };

            textBox8.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.SPEED_MODELeave(sender, e, tb => "0");
            };
        }

        /// <summary>
        /// 检查最小电阻文本框输入值的合法性并将有效数值写入公共实体
        /// </summary>
        /// <param name="sender">事件源对象</param>
        /// <param name="e">事件参数</param>
        private void textBox2_Leave(object sender, EventArgs e)
        {
            // Both boxes are parsed, so text that is not an integer in either one throws. The
            // catch then shows a message box whose caption is the exception message, and nothing
            // is stored. The accepted range of 50 to 10000 is narrower than the ≥0 check given to
            // InitTextBox.
            try
            {
                // 尝试将输入值转换为整数类型
                int spdRMin = int.Parse(textBox2.Text);
                int spdRMax = int.Parse(textBox3.Text);

                // 检查输入值是否在允许的范围内（50~10000）
                if (spdRMin < 50 || spdRMin > 10000)
                {
                    // 弹出警告提示用户输入超出范围
                    MessageBox.Show("SPD_R_MIN Input data out of range.");
                    return;
                }
                // For example, a minimum of 600 with a maximum of 500 shows a warning and leaves
                // SPD_R_MIN unchanged.
                if (spdRMin > spdRMax)
                {
                    // 弹出警告提示最小值大于最大值
                    MessageBox.Show("The value of SPD_R_MIN is greater than that of SPD_R_MAX.");
                    return;
                }
                // 将有效输入值存储到公共实体类的最小电阻属性中
                CommonEntity.Instance.SPD_R_MIN = spdRMin.ToString();
            }
            catch (Exception ex)
            {
                // 捕获转换异常并弹出错误提示
                MessageBox.Show("SPD_R_MIN value is error", ex.Message);
            }
        }

        // 检查最大电阻文本框输入值的合法性并将有效数值写入公共实体
        private void textBox3_Leave(object sender, EventArgs e)
        {
            // Same checks as textBox2_Leave, but only SPD_R_MAX is written. An out-of-range
            // maximum is reported before the min/max order is checked.
            try
            {
                int spdRMin = int.Parse(textBox2.Text);
                int spdRMax = int.Parse(textBox3.Text);

                // 检查输入值是否在允许的范围内（50~10000）
                if (spdRMax < 50 || spdRMax > 10000)
                {
                    // 弹出警告提示用户输入超出范围
                    MessageBox.Show("SPD_R_MAX Input data out of range.");
                    return;
                }
                if (spdRMin > spdRMax)
                {
                    // 弹出警告提示最大值小于最小值
                    MessageBox.Show("The value of SPD_R_MAX  is smaller than that of SPD_R_MIN.");
                    return;
                }
                // 将有效输入值存储到公共实体类的最大电阻属性中
                CommonEntity.Instance.SPD_R_MAX = spdRMax.ToString();
            }
            catch (Exception ex)
            {
                // 捕获转换异常并弹出错误提示
                MessageBox.Show("SPD_R_MAX value is error", ex.Message);
            }
        }

        /// <summary>
        /// base.Dispose releases the form and the controls added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the controls are created. ApplyResources loads each control's
        /// localized properties from the form's resource file, keyed by the control's name. The
        /// textBox2 and textBox3 leave handlers are attached here, separately from the ones
        /// DataInit adds.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResistanceCommonForm));
            this.label4 = new Label();
            this.label9 = new Label();
            this.label7 = new Label();
            this.label3 = new Label();
            this.label10 = new Label();
            this.label1 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.textBox1 = new TextBox();
            textBox2 = new TextBox();
            textBox4 = new TextBox();
            comboBox1 = new ComboBox();
            textBox3 = new TextBox();
            this.label11 = new Label();
            textBox6 = new TextBox();
            this.label8 = new Label();
            this.textBox5 = new TextBox();
            comboBox2 = new ComboBox();
            this.textBox7 = new TextBox();
            textBox8 = new TextBox();
            this.label2 = new Label();
            this.myButtonCheck1 = new MyButtonCheck();
            this.label12 = new Label();
            this.SuspendLayout();
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // textBox2
            // 
            resources.ApplyResources(textBox2, "textBox2");
            textBox2.Name = "textBox2";
            textBox2.Leave += textBox2_Leave;
            // 
            // textBox4
            // 
            resources.ApplyResources(textBox4, "textBox4");
            textBox4.Name = "textBox4";
            // 
            // comboBox1
            // 
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.FormattingEnabled = true;
            comboBox1.Name = "comboBox1";
            // 
            // textBox3
            // 
            resources.ApplyResources(textBox3, "textBox3");
            textBox3.Name = "textBox3";
            textBox3.Leave += textBox3_Leave;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // textBox6
            // 
            resources.ApplyResources(textBox6, "textBox6");
            textBox6.Name = "textBox6";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // textBox5
            // 
            resources.ApplyResources(this.textBox5, "textBox5");
            this.textBox5.Name = "textBox5";
            // 
            // comboBox2
            // 
            resources.ApplyResources(comboBox2, "comboBox2");
            comboBox2.FormattingEnabled = true;
            comboBox2.Name = "comboBox2";
            // 
            // textBox7
            // 
            resources.ApplyResources(this.textBox7, "textBox7");
            this.textBox7.Name = "textBox7";
            // 
            // textBox8
            // 
            resources.ApplyResources(textBox8, "textBox8");
            textBox8.Name = "textBox8";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // myButtonCheck1
            // 
            resources.ApplyResources(this.myButtonCheck1, "myButtonCheck1");
            this.myButtonCheck1.BackColor = Color.Transparent;
            this.myButtonCheck1.Checked = true;
            this.myButtonCheck1.CheckStyleX = CheckStyle.style3;
            this.myButtonCheck1.Name = "myButtonCheck1";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // ResistanceCommonForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label12);
            this.Controls.Add(this.myButtonCheck1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox7);
            this.Controls.Add(textBox8);
            this.Controls.Add(comboBox2);
            this.Controls.Add(this.textBox5);
            this.Controls.Add(this.label8);
            this.Controls.Add(textBox6);
            this.Controls.Add(this.label11);
            this.Controls.Add(textBox3);
            this.Controls.Add(comboBox1);
            this.Controls.Add(textBox4);
            this.Controls.Add(textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label4);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ResistanceCommonForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
