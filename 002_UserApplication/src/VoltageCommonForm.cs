/*
 * Shows and edits the motor settings held as strings in CommonEntity.Instance: current, voltage
 * bounds, speeds, acceleration, deceleration, speed-mode switch point, subdivision and standby
 * current. When the form loads, RefreshCurrentActiveForm binds each control through
 * CommonComponent.InitTextBox or InitComboBox, giving it a getter, a validator and a localized
 * error message. The first refresh also runs DataInit, whose Leave handlers hand edits to
 * CommonComponent routines, with _normalForm passed to the two combo boxes. The voltage and
 * gear-speed boxes use Leave handlers in this class that check ranges and write accepted values
 * back to CommonEntity.
 */
using System;
using System.Linq;
using System.Threading.Channels;
using System.Windows.Forms;

namespace UserApplication
{
    public partial class VoltageCommonForm : Form
    {
        /// <summary>
        /// Created once per form and handed to the subdivision and standby-current Leave routines.
        /// </summary>
        private readonly NormalForm _normalForm;
        /// <summary>
        /// Starts false and becomes true at the end of the first RefreshCurrentActiveForm; it
        /// decides whether DataInit runs and lets the DataInit handlers act.
        /// </summary>
        private bool isFormLoaded = false;
        public VoltageCommonForm()
        {
            InitializeComponent();
            // 添加字体缩放设置
            this.AutoScaleMode = AutoScaleMode.Dpi;
            // Replaces the Font scaling mode set in InitializeComponent, so scaling follows screen
            // DPI.
            _normalForm = new NormalForm();

            // RefreshCurrentActiveForm is public, so other code can call it again after the first
            // load to reload the controls from CommonEntity.
            this.Load += VoltageCommonForm_Load;
        }
        private void VoltageCommonForm_Load(object sender, EventArgs e)
        {
            RefreshCurrentActiveForm();
        }

        /// <summary>
        /// The first call also runs DataInit, which adds the Leave handlers once.
        /// </summary>
        public void RefreshCurrentActiveForm()
        {
            //电机电流
            CommonComponent.InitTextBox(
                textBox1,
                () => {
                    // 尝试把 PWM_VAL 转成数值
                    if (int.TryParse(CommonEntity.Instance.PWM_VAL, out var pwmInt))
                    {
                        // 除以 375，保留两位小数，写成字符串
                        return (pwmInt / 375.0f).ToString("F2");
                    }
                    // PWM_VAL is shown as a current by dividing by 375 with two decimals, e.g. 750
                    // gives "2.00" and 100 gives "0.27"; a value that does not parse shows "0.00".
                    return "0.00";
                },
                input => {
                    // Text that is not a float fails, and a parsed value must lie between 0.00 and
                    // 2.00 inclusive.
                    if (!float.TryParse(input, out var v)) return false;
                    return v >= 0.00f && v <= 2.00f;
                },
                () => StartupForm.isChinese ? "电机电流范围必须是0.00-2.00A" : "Motor current range must be 0.00-2.00A"
            );

            //MIN
            CommonComponent.InitTextBox(
                textBox2,
                () => CommonEntity.Instance.SPD_V_MIN,
                input => int.TryParse(input, out var v) && v >= 0,
                () => StartupForm.isChinese ? "最小电压必须是大于0的整数" : "Voltage must be a positive integer."
            );

            //MAX
            CommonComponent.InitTextBox(
                textBox3,
                () => CommonEntity.Instance.SPD_V_MAX,
                input => int.TryParse(input, out var v) && v >= 0,
                () => StartupForm.isChinese ? "最大电压必须是大于0的整数" : "Voltage must be a positive integer."
            );

            //最小速度
            CommonComponent.InitTextBox(
        textBox4,
        () => CommonEntity.Instance.MIN_SPD,
        input => {
            // 1) 解析并检查非负
            if (!int.TryParse(input, out var val) || val < 0)
                return false;

            // 2) 读两级最大速度上限（若解析失败则用一个较大值）
            int lowMax = int.TryParse(CommonEntity.Instance.LOW_GEAR_MAX_SPD, out var t1)
                       ? t1 : 10000;
            int highMax = int.TryParse(CommonEntity.Instance.HIGH_GEAR_MAX_SPD, out var t2)
                       ? t2 : 10000;

            // 3) 不得大于两者中的较小者
            int totalMax = Math.Min(lowMax, highMax);
            // A gear maximum that does not parse counts as 10000. For example, LOW_GEAR_MAX_SPD
            // "3000" and HIGH_GEAR_MAX_SPD "5000" give a limit of 3000, so 3500 fails and 3000
            // passes.
            return val <= totalMax;
        },
        () => {
            return StartupForm.isChinese
                ? "最小速度必须≥0且≤最大速度"
                : "Minimum speed must be ≥0 and ≤ maximum speed";
        }
    );


            //低档最大速度
            CommonComponent.InitTextBox(
                textBox5,
                () => CommonEntity.Instance.LOW_GEAR_MAX_SPD,
                input => {
                    if (!int.TryParse(input, out var v) || v < 0) return false;
                    // A MIN_SPD that does not parse counts as 0, so then any non-negative integer
                    // passes.
                    int min = int.TryParse(CommonEntity.Instance.MIN_SPD, out var t) ? t : 0;
                    return v >= min;
                },
                () => StartupForm.isChinese
            ? "最大速度必须≥0且≥最小速度"
            : "Maximum speed must be ≥0 and ≥ minimum speed"
    );

            //高档最大速度
            CommonComponent.InitTextBox(
                textBox6,
                () => CommonEntity.Instance.HIGH_GEAR_MAX_SPD,
                input => {
                    // Same rule as the low-gear box: non-negative and not below the current
                    // MIN_SPD.
                    if (!int.TryParse(input, out var v) || v < 0) return false;
                    int min = int.TryParse(CommonEntity.Instance.MIN_SPD, out var t) ? t : 0;
                    return v >= min;
                },
                () => StartupForm.isChinese
            ? "最大速度必须≥0且≥最小速度"
            : "Maximum speed must be ≥0 and ≥ minimum speed"
    );

            //加速度
            CommonComponent.InitTextBox(
                textBox7,
                () => CommonEntity.Instance.acceleration,
                input => int.TryParse(input, out var v) && v >= 0,
                () => StartupForm.isChinese ? "加速度必须是大于0的整数" : "Acceleration must be a positive integer"
            );

            //减速度
            CommonComponent.InitTextBox(
                textBox8,
                () => CommonEntity.Instance.deceleration,
                input => int.TryParse(input, out var v) && v >= 0,
                () => StartupForm.isChinese ? "减速度必须是大于0的整数" : "Deceleration must be a positive integer"
            );

            //静音模式切换点
            CommonComponent.InitTextBox(
                textBox9,
                () => CommonEntity.Instance.SPEED_MODE,
                input =>
                {
                    // 能否解析成整数
                    if (!int.TryParse(input, out var v))
                        return false;
                    // 必须在 0~1048575 之间
                    return v >= 0 && v <= 1048575;
                },
                () => StartupForm.isChinese
                    ? "静音模式切换点必须是0~1048575之间的整数"
                    : "Speed mode switch point must be 0~1048575"
            );


            //细分
            CommonComponent.InitComboBox(
                comboBox1,
                StartupForm.isChinese
            ? CommonEntity.Instance.SubdivisionItemsCn
            : CommonEntity.Instance.SubdivisionItemsEn,
                () =>
                {
                    // SUBDIVISION holds the selected list index as text; a value that does not
                    // parse selects index 0.
                    if (int.TryParse(CommonEntity.Instance.SUBDIVISION, out var val))
                    {
                        return val;
                    }
                    return 0;
                },
                idx =>
                {
                    // 用户改变时，写 CommonEntity
                    CommonEntity.Instance.SUBDIVISION = idx.ToString();
                }
            );

            //StandbyCurrents（静止电流）
            CommonComponent.InitComboBox(
                comboBox2,
                CommonEntity.Instance.StandbyCurrentItems,
                () =>
                {
                    // STANDBY_CURRENT is stored the same way, as the index into
                    // StandbyCurrentItems, with 0 used when it does not parse.
                    if (int.TryParse(CommonEntity.Instance.STANDBY_CURRENT, out var val))
                    {
                        return val;
                    }
                    return 0;
                },
                idx =>
                {
                    // 把用户选择写回 CommonEntity
                    CommonEntity.Instance.STANDBY_CURRENT = idx.ToString();
                }
            );

            // On the first refresh isFormLoaded is still false here, so DataInit runs once and
            // later refreshes skip it.
            if (!isFormLoaded) DataInit();
            isFormLoaded = true;
        }

        /// <summary>
        /// Attaches Leave handlers to the current, subdivision, standby-current, minimum-speed,
        /// acceleration, deceleration and speed-mode controls. Each call adds another set, because
        /// nothing here removes earlier handlers.
        /// </summary>
        public void DataInit()
        {
            //电机电流
            textBox1.Leave += (sender,e) =>
            {
                // The handler does nothing until the first RefreshCurrentActiveForm has finished
                // and set isFormLoaded.
                if (!isFormLoaded) return;
                // Passes a delegate that returns "0" for the box, as the other text-box handlers
                // below also do.
                CommonComponent.MotorCurrentLeave(sender, e, tb => "0");
            };

            //细分
            comboBox1.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                // Unlike the text boxes, the combo-box routines get the shared NormalForm instead
                // of a delegate.
                CommonComponent.SUBDIVISIONLeave(sender, e, _normalForm);
            };

            //StandbyCurrents（静止电流）
            comboBox2.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.STANDBYCURRENTSLeave(sender,e,_normalForm);
            };

            //最小速度
            textBox4.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.MinSpeedLeave(sender, e, tb => "0");
            };

            //加速度
            textBox7.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.AccelerationLeave(sender, e, tb => "0");
            };

            //减速度
            textBox8.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.DecelerationLeave(sender, e, tb => "0");
            };

            //静音模式切换点
            textBox9.Leave += (sender, e) =>
            {
                if (!isFormLoaded) return;
                CommonComponent.SPEED_MODELeave(sender, e, tb => "0");
            };

        }


        //最小电压设置
        private void textBox2_Leave(object sender, EventArgs e)
        {
            try
            {
                // float.Parse throws on empty or non-numeric text in either voltage box, which
                // lands in the catch below.
                float minval = float.Parse(textBox2.Text);
                float maxval = float.Parse(textBox3.Text);
                // Casting truncates toward zero, so "2.7" is stored as "2".
                int value = (int)minval;
                // The minimum voltage must lie between 0 and 3.0; on failure only a message
                // appears and CommonEntity keeps its old value.
                if (minval < 0 || minval > 3.0f)
                {
                    MessageBox.Show("SPD_V_Min Input data out of range.");
                    return;
                }

                // The check compares the untruncated values, e.g. min 2.5 and max 2.4 is refused.
                if (minval > maxval)
                {
                    MessageBox.Show("The value of SPD_V_Min is greater than that of SPD_V_max.");
                    return;
                }
                // Written only after both the range and the order checks pass.
                CommonEntity.Instance.SPD_V_MIN = value.ToString();
            }
            catch (Exception ex)
            {
                // With this MessageBox.Show overload the second argument is the caption, so
                // ex.Message appears as the window title.
                MessageBox.Show("SPD_V_Min value is error", ex.Message);
            }
        }
        //最大电压设置
        // SPD_V_Max
        private void textBox3_Leave(object sender, EventArgs e)
        {
            try
            {
                float minval = float.Parse(textBox2.Text);
                float maxval = float.Parse(textBox3.Text);
                // Truncated like the minimum, so "12.9" is stored as "12".
                int value = (int)maxval;
                // The maximum voltage range is 0 to 15.0, wider than the minimum's 0 to 3.0.
                if (maxval < 0.0f || maxval > 15.0f)
                {
                    MessageBox.Show("SPD_V_Max Input data out of range.");
                    return;
                }
                if (minval > maxval)
                {
                    MessageBox.Show("The value of SPD_V_Max  is smaller than that of SPD_V_Min.");
                    return;
                }
                // Written only after both checks pass; otherwise the old SPD_V_MAX stays.
                CommonEntity.Instance.SPD_V_MAX = value.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("SPD_V_MAX value is error", ex.Message);
            }
        }
        //低档最大速度
        private void textBox5_Leave(object sender, EventArgs e)
        {
            int value;
            // An empty box returns at once, leaving the text and LOW_GEAR_MAX_SPD unchanged.
            if (string.IsNullOrEmpty(textBox5.Text))
            {
                ///没有输入值
                value = 0;
                return;
            }
            else
            {
                // Text that is not an integer is refused; a MIN_SPD that does not parse counts as 0.
                if (!int.TryParse(textBox5.Text, out value))
                {
                    MessageBox.Show(StartupForm.isChinese ? "最大速度必须是整数" : "The maximum speed must be an integer.");
                    textBox5.Text = "0";
                    return;
                }
                // A MIN_SPD that does not parse counts as 0, so then only the sign check applies.
                int minSpeed = int.TryParse(CommonEntity.Instance.MIN_SPD, out int min) ? min : 0;

                if (value < 0)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("最大速度不能小于0");
                    else
                        MessageBox.Show("Maximum speed cannot be less than 0.");

                    // Resetting the text to "0" does not update LOW_GEAR_MAX_SPD, so the stored
                    // value stays as it was.
                    textBox5.Text = "0";
                }
                else if (minSpeed > value)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("最大速度不能小于最小速度");
                    else
                        MessageBox.Show("Maximum speed cannot be less than minimum speed.");

                    textBox5.Text = "0";
                }
                else
                {
                    // The box text is stored as typed, not the parsed number.
                    CommonEntity.Instance.LOW_GEAR_MAX_SPD = textBox5.Text;
                }
            }
        }

        //高档最大速度
        private void textBox6_Leave(object sender, EventArgs e)
        {
            int value;

            // Mirrors the low-gear handler for HIGH_GEAR_MAX_SPD: empty text is ignored, and text
            // that is not an integer, is negative or is below MIN_SPD is reset to "0".
            if (string.IsNullOrEmpty(textBox6.Text))
            {
                ///没有输入值
                value = 0;
                return;
            }
            else
            {
                if (!int.TryParse(textBox6.Text, out value))
                {
                    MessageBox.Show(StartupForm.isChinese ? "最大速度必须是整数" : "The maximum speed must be an integer.");
                    textBox6.Text = "0";
                    return;
                }
                int minSpeed = int.TryParse(CommonEntity.Instance.MIN_SPD, out int min) ? min : 0;

                if (value < 0)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("最大速度不能小于0");
                    else
                        MessageBox.Show("Maximum speed cannot be less than 0.");

                    textBox6.Text = "0";
                }
                else if (minSpeed > value)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("最大速度不能小于最小速度");
                    else
                        MessageBox.Show("Maximum speed cannot be less than minimum speed.");

                    textBox6.Text = "0";
                }
                else
                {
                    // Reached only when the value is non-negative and at least MIN_SPD, e.g. 800
                    // with MIN_SPD "500".
                    CommonEntity.Instance.HIGH_GEAR_MAX_SPD = textBox6.Text;
                }
            }
        }
    }
}
