/*
 * Loads, checks and stores motor settings for the settings pages. Two initializers fill a TextBox
 * or ComboBox from CommonEntity.Instance through caller-supplied delegates, and three validators
 * test text against a range or for emptiness. A set of Leave handlers checks a control's text and
 * writes the accepted value into CommonEntity.Instance. The subdivision, standby-current and
 * speed-mode handlers also splice that value into one 32-bit word of SerialTool.configList,
 * rewriting its byte fields and its "0x"-prefixed hex Total, then call RowLoadData on a
 * NormalForm. Message language follows StartupForm.isChinese.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserApplication
{
    internal class CommonComponent
    {
        #region 公用数据
        /// <summary>
        /// Set to true by SUBDIVISIONLeave and STANDBYCURRENTSLeave once they have rewritten a
        /// configList word; nothing in this class sets it back to false.
        /// </summary>
        public static bool dataChange = false;
        #endregion
        #region 公用组件

        /// <summary>
        /// The two label arrays and subs line up by position: entry i pairs with code subs[i],
        /// which is 8 - i, so "256" goes with 8 and the full-step label with 0.
        /// </summary>
        public static readonly string[] subStr = { "256", "128", "64", "32", "16", "8", "4", "2", "全步" };
        public static readonly string[] subStrEn = { "256", "128", "64", "32", "16", "8", "4", "2", "Full_step" };
        public static readonly byte[] subs = { 8, 7, 6, 5, 4, 3, 2, 1, 0 };

        /// <summary>
        /// 静止电流选择项
        /// </summary>
        public static readonly string[] STANDBYCURRENTS = {"1/32","2/32","3/32","4/32","5/32","6/32","7/32",
        "8/32","9/32","10/32","11/32","12/32","13/32","14/32","15/32",
        "16/32","17/32","18/32","19/32","20/32","21/32","22/32","23/32",
        "24/32","25/32","26/32","27/32","28/32","29/32","30/32","31/32","32/32"};

        /// <summary>
        /// 初始化文本框
        /// </summary>
        /// <param name="textBox">要初始化的文本框控件</param>
        /// <param name="getDataFromEntity">从当前实体取数据方法（例如：() => Entity.Instance.PWM_VAL）</param>
        /// <param name="validationRule">校验规则方法（例如：val => val>=0&&val<=101）</param>
        /// <param name="errorMsg">弹框消息（例如：() => StartupForm.isChinese ? "超出范围！" : "overrange!"）</param>
        public static void InitTextBox(TextBox textBox, Func<string> getDataFromEntity,
            Func<string, bool> validationRule, Func<string> errorMsg)
        {
            // The entity is read through the delegate at the moment of the call; an empty or null
            // result is shown as "0" rather than left blank.
            string data = getDataFromEntity();//取数据
            textBox.Text = string.IsNullOrEmpty(data) ? "0" : data;

            //添加键盘输入检查处理事件
            textBox.KeyPress += TextBox_KeyPress;

            //初始化检查
            var msg = textBox.Text.Trim();
            // The rule sees the trimmed text. On failure the box is reset to the raw entity value,
            // not to "0": with an empty entity and a rule of 1 to 100, the box first shows "0",
            // fails, and ends up empty.
            if (!(validationRule(msg)))
            {
                // errorMsg is a delegate, so the message text, and with it the language, is chosen
                // when the check fails rather than when the caller builds the arguments.
                MessageBox.Show(errorMsg());
                textBox.Text = getDataFromEntity() ?? string.Empty;
            }
        }

        /// <summary>
        /// 初始化下拉框控件
        /// </summary>
        /// <param name="comboBox">要初始化的组合框</param>
        /// <param name="items">下拉框的显示项</param>
        /// <param name="getIndexFromEntity">从当前实体取当前选项索引方法（例如：() => (int)Entity.Instance.SPILE）</param>
        /// <param name="setIndexToEntity">将当前文本框的索引设置到实体中方法（例如：index => Entity.Instance.SPILE = index）</param>
        public static void InitComboBox(ComboBox comboBox, List<string> items,
            Func<int> getIndexFromEntity, Action<int> setIndexToEntity)
        {
            // 添加下拉选项框内容
            comboBox.Items.Clear();
            // Existing items are cleared first, so calling this again on the same box replaces the
            // list rather than appending to it.
            comboBox.Items.AddRange(items.ToArray());
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList; // 设置为仅下拉列表形式（不允许输入）

            // 初始化
            try
            {
                int nowIndex = getIndexFromEntity();
                // A stored index outside the list is pulled to the nearest end without writing
                // back: with nine items, a stored 12 selects index 8 and a stored -3 selects 0,
                // while the entity keeps 12 or -3.
                nowIndex = Math.Clamp(nowIndex, 0, items.Count - 1);
                // Assigning SelectedIndex raises SelectedIndexChanged for any handler already
                // attached to the box.
                comboBox.SelectedIndex = nowIndex;
            }
            catch
            {
                // Only this path writes back: if the getter throws, for example while parsing a
                // stored value, the first item is selected and 0 is saved to the entity.
                comboBox.SelectedIndex = 0;
                setIndexToEntity(0);
            }
        }

        /// <summary>
        /// 正整数数据校验
        /// </summary>
        /// <param name="input">待校验的数据</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns>true表示通过校验，false表示未通过</returns>
        public static bool IntRangeValidation(string input, int min, int max)
        {
            // Bounds are inclusive, and parsing follows the current culture's integer rules, which
            // allow surrounding whitespace and a leading sign: " 42 " passes for 0 to 100, while
            // "4.2" fails.
            if ((String.IsNullOrEmpty(input))) return false;
            var isNumeric = Int32.TryParse(input, out int num);
            if (isNumeric && num >= min && num <= max) return true;
            else return false;
        }

        /// <summary>
        /// 浮点数校验
        /// </summary>
        /// <param name="input">待校验的数据</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns>true表示通过校验，false表示未通过</returns>
        public static bool FloatRangeValidation(string input, float min, float max)
        {
            if ((String.IsNullOrEmpty(input))) return false;
            // float.TryParse uses the current culture, so the decimal separator it accepts depends
            // on system settings; min and max themselves pass.
            var isNumeric = float.TryParse(input, out float num);
            if (isNumeric && num >= min && num <= max) return true;
            else return false;
        }

        /// <summary>
        /// 字符串非空校验
        /// </summary>
        /// <param name="input">待校验的数据</param>
        /// <returns>true表示通过校验，false表示未通过</returns>
        public static bool NotEmptyValidation(string input)
        {
            // Whitespace-only text counts as empty: "   " fails, " 0 " passes.
            return !String.IsNullOrEmpty(input.Trim());
        }

        /// <summary>
        /// 工作电流设置 标准模式共用
        /// </summary>
        /// <param name="sender">传入this</param>
        /// <param name="e">传入默认事件</param>
        /// <param name="onErrorSetValue">错误时回调函数</param>
        public static void MotorCurrentLeave(object sender, EventArgs e, Func<TextBox, string> onErrorSetValue = null)
        {
            if (sender is not TextBox rtb) return;
            if (string.IsNullOrEmpty(rtb.Text))
            {
                MessageBox.Show("The current value is null");
                return;
            }
            float num;
            // "0" is matched as text and needs no parse; any other text goes through float.Parse
            // with the current culture.
            if (rtb.Text.Equals("0"))
                num = 0;
            else
                num = float.Parse(rtb.Text);
            // The accepted range is 0 to 2.00 inclusive; on rejection the box text comes from
            // onErrorSetValue and PWM_VAL keeps its old value.
            if (num < 0 || num > 2.00)
            {
                MessageBox.Show("STANDBY_CURRENT  data range is incorrect. The range should be 0.00-2.00");
                rtb.Text = onErrorSetValue(rtb);
            }
            else
            {
                //计算
                float grade = 3.75f;
                // The current is scaled by 375 and rounded, with halves going to the even
                // neighbour: 1.2 gives 450, 2.00 gives 750, and 0.5 gives 187.5, stored as 188.
                float value = num * grade * 100;
                int int_value = (int)Math.Round(value);
                CommonEntity.Instance.PWM_VAL = int_value.ToString();
            }
        }

        /// <summary>
        /// CPWM_MOT_SMAEL_REG 细分设置 标准模式共用  0x6c
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="normalForm">主界面传this来控制写入</param>
        public static void SUBDIVISIONLeave(object sender, EventArgs e, NormalForm normalForm)
        {
            if (sender is not ComboBox comBox) return;
            // -1 means no item is selected; returning leaves both the entity and word 14
            // untouched.
            if (comBox.SelectedIndex == -1) return;

            #region 细分处理
            // The entity gets the index as text, "0" for "256" through "8" for full step.
            int index = comBox.SelectedIndex;
            //对实体类赋值
            CommonEntity.Instance.SUBDIVISION = index.ToString();

            //将index转换到 0x6c
            // Index 0 through 8 fits in the top byte of word 14. Note this is the raw index, not
            // the value from subs.
            byte newbyte = (byte)index;
            SerialTool.configList[14].Highh = $"0x{newbyte:X2}";
            //将数据转成字符串，输入框中显示此数据
            string str = SerialTool.configList[14].Total;
            // An empty Total is treated as zero so the splice below still has a base.
            if (string.IsNullOrEmpty(str))
            {
                str = "0x00000000";
            }
            // The hex digits after "0x" are parsed, the low 24 bits kept and the top byte
            // replaced: Total "0x12345678" with index 3 becomes "0x03345678", matching the Highh
            // value set above.
            int data = int.Parse((str.Substring(2)), System.Globalization.NumberStyles.HexNumber);
            uint lowBits = ((uint)(data & 0x00ffffff));
            uint highByte = ((uint)newbyte) << 24;
            uint newTotal = lowBits | highByte;
            SerialTool.configList[14].Total = $"0x{newTotal:X8}";
            // The entity, Highh and Total are all updated before the flag is raised and
            // RowLoadData is called.
            dataChange = true;

            normalForm.RowLoadData(14, 6);
            #endregion
        }

        /// <summary>
        /// 电机静止电流设置 标准模式共用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="normalForm">主界面传this来控制写入</param>
        public static void STANDBYCURRENTSLeave(object sender, EventArgs e, NormalForm normalForm)
        {

            if (sender is not ComboBox cmbSTANDBYCURRENTS) return;
            #region 静止电流设置
            // The index comes from finding the combo text in STANDBYCURRENTS rather than from
            // SelectedIndex, so "1/32" gives 0 and "32/32" gives 31.
            var index = Array.IndexOf(STANDBYCURRENTS, cmbSTANDBYCURRENTS.Text);
            //对实体类赋值
            CommonEntity.Instance.STANDBY_CURRENT = index.ToString();
            //将index转换到 0x10
            int newbyte = index & 0xff;
            SerialTool.configList[7].Lowl = $"0x{newbyte:X2}";

            //将数据转成字符串，输入框中显示此数据
            string str = SerialTool.configList[7].Total;
            if (string.IsNullOrEmpty(str))
            {
                str = "0x00000000";
            }
            int data = int.Parse((str.Substring(2)), System.Globalization.NumberStyles.HexNumber);
            // Only the low byte is replaced: Total "0x00000A05" with "5/32" selected (index 4)
            // becomes "0x00000A04", with Lowl holding "0x04".
            data = (data & ~0xff) | newbyte;
            SerialTool.configList[7].Total = $"0x{data:X8}";
            dataChange = true;

            normalForm.RowLoadData(7, 12);
            #endregion
        }
        #endregion

        #region 启动速度  标准模式
        /// <summary>
        /// 启动速度模式调整点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="onErrorSetValue">错误时回调函数</param>
        public static void SPEED_MODELeave(object sender, EventArgs e, Func<TextBox, string> onErrorSetValue = null)
        {
            if (sender is not TextBox rtb) return;
            try
            {
                // An empty box only shows a message and returns; SPEED_MODE and word 10 keep their
                // previous values.
                if (string.IsNullOrEmpty(rtb.Text))
                {
                    rtb.Text = string.Empty;
                    if (StartupForm.isChinese)
                        MessageBox.Show("静音模式切换点数据不能为空");
                    else
                        MessageBox.Show("speed_mode data is null,please check!");
                    return;
                }
                // int.Parse throws on text that is not an integer; that and an out-of-range value
                // reach the catch below before anything is stored.
                int val = int.Parse(rtb.Text);
                int vs = Utils.GetVACTUAL(val);
                // The converted value must fit in 20 bits, 0 to 1048575.
                if (vs < 0 || vs > 0xFFFFF)
                    throw new ArgumentOutOfRangeException("speedModeVactual", "值必须是0~0xFFFFF之间的20位整数");
                //计算
                CommonEntity.Instance.SPEED_MODE = rtb.Text;
                // SPEED_MODE is already stored at this point, so a Total that cannot be parsed
                // leaves the entity updated while word 10 stays as it was.
                int total = int.Parse((SerialTool.configList[10].Total.Substring(2)), System.Globalization.NumberStyles.HexNumber);
                // The top 12 bits of word 10 are kept and the 20-bit value fills the rest: Total
                // "0xABC12345" with a value of 0x400 gives 0xABC00400.
                uint highBits = (uint)(total & 0xfff00000);//取高12位
                uint newTotal = highBits | (uint)vs;//与次低的20位相或，形成最后结果
                // All four byte fields are rebuilt from the new word so they agree with Total; for
                // 0xABC00400, Lowl is 0x00, Lowh 0x04, Highl 0xC0 and Highh 0xAB.
                byte byte0v = (byte)(newTotal & 0xFF);
                byte byte1v = (byte)((newTotal >> 8) & 0xFF);
                byte byte2v = (byte)((newTotal >> 16) & 0xFF);
                byte byte3v = (byte)((newTotal >> 24) & 0xFF);
                SerialTool.configList[10].Lowl = $"0x{byte0v:X2}";
                SerialTool.configList[10].Lowh = $"0x{byte1v:X2}";
                SerialTool.configList[10].Highl = $"0x{byte2v:X2}";
                SerialTool.configList[10].Highh = $"0x{byte3v:X2}";
                SerialTool.configList[10].Total = $"0x{newTotal:X8}";
                // No page hands its NormalForm here; the table is reached through the type.
                new NormalForm().RowLoadData(10, 4);
            }
            catch (Exception ex)
            {
                // With two arguments, MessageBox.Show puts ex.Message in the caption, not the
                // body.
                MessageBox.Show("speed_mode value is error", ex.Message);
            }
        }

        /// <summary>
        /// 最小转速
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="onErrorSetValue">错误时回调函数</param>
        public static void MinSpeedLeave(object sender, EventArgs e, Func<TextBox, string> onErrorSetValue = null)
        {
            if (sender is not TextBox rtb) return;
            // An empty box is accepted without a message and without touching MIN_SPD.
            if (string.IsNullOrEmpty(rtb.Text))
            {
                rtb.Text = string.Empty;
                return;
            }
            if (!int.TryParse(rtb.Text, out int minSpeed))
            {
                MessageBox.Show(StartupForm.isChinese ? "最小速度必须是整数" : "The minimum speed must be an integer.");
                rtb.Text = onErrorSetValue(rtb);
                return;
            }
            // MAX_SPD starts empty; until it is set, 10000 bounds the minimum, as on the pages.
            int maxSpeed = int.TryParse(CommonEntity.Instance.MAX_SPD, out int max) ? max : 10000;
            // Negative values are checked first, then values above the maximum; a minimum equal to
            // the maximum is accepted, so with MAX_SPD "3000", 3500 is refused and 3000 is stored.
            if (minSpeed < 0)
            {
                if (StartupForm.isChinese)
                    MessageBox.Show("最小速度不能小于0");
                else
                    MessageBox.Show("The minimum speed cannot be less than 0");

                rtb.Text = onErrorSetValue(rtb);
            }
            else if (minSpeed > maxSpeed)
            {
                if (StartupForm.isChinese)
                    MessageBox.Show("最小速度不能大于最大速度");
                else
                    MessageBox.Show("Minimum speed cannot be greater than maximum speed.");

                rtb.Text = onErrorSetValue(rtb);
            }
            else
            {
                // Each accepted minimum also resets MIN_CONSTANT_SPEED to "0", whatever value was
                // entered.
                CommonEntity.Instance.MIN_SPD = rtb.Text;

                CommonEntity.Instance.MIN_CONSTANT_SPEED = "0";
            }
        }

        /// <summary>
        /// 最大转速
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="onErrorSetValue">未使用</param>
        public static void MaxSpeedLeave(object sender, EventArgs e, Func<TextBox, string> onErrorSetValue = null)
        {
            if (sender is not TextBox rtb) return;
            int maxSpeed;
            // An empty box sets nothing: maxSpeed becomes 0, but none of the branches below run,
            // so MAX_SPD keeps its old value.
            if (string.IsNullOrEmpty(rtb.Text))
            {
                maxSpeed = 0;
            }
            else
            {
                if (!int.TryParse(rtb.Text, out maxSpeed))
                {
                    MessageBox.Show(StartupForm.isChinese ? "最大速度必须是整数" : "The maximum speed must be an integer.");
                    // Every rejection in this handler resets the box to "0" directly;
                    // onErrorSetValue is not called.
                    rtb.Text = "0";
                    return;
                }

                // MIN_SPD starts empty; until it is set, it counts as 0, as on the pages.
                int minSpeed = int.TryParse(CommonEntity.Instance.MIN_SPD, out int min) ? min : 0;
                if (maxSpeed < 0)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("最大速度不能小于0");
                    else
                        MessageBox.Show("Maximum speed cannot be less than 0.");

                    rtb.Text = "0";
                }
                else if (minSpeed > maxSpeed)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("最大速度不能小于最小速度");
                    else
                        MessageBox.Show("Maximum speed cannot be less than minimum speed.");

                    rtb.Text = "0";
                }
                else
                {
                    // MAX_CONSTANT_SPEED receives the same text, so both hold the same value after
                    // each accepted edit here.
                    CommonEntity.Instance.MAX_SPD = rtb.Text;

                    CommonEntity.Instance.MAX_CONSTANT_SPEED = rtb.Text;
                }
            }
        }

        /// <summary>
        /// 加速度模式调整点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="onErrorSetValue">未使用</param>
        public static void AccelerationLeave(object sender, EventArgs e, Func<TextBox, string> onErrorSetValue = null)
        {
            if (sender is not TextBox rtb) return;
            // Only the exact text "0" is refused here; "00" gets past and fails the value check
            // below. Accepted text is saved as typed, so "015" stays "015".
            if (string.IsNullOrEmpty(rtb.Text) || rtb.Text == "0")
            {
                if (StartupForm.isChinese)
                    MessageBox.Show("加速时间不能为空或0");
                else
                    MessageBox.Show("Acceleration time cannot be empty or 0.");

                rtb.Text = "";
            }
            else
            {
                // Text containing a decimal point passes the key filter, so it is refused here.
                if (!int.TryParse(rtb.Text, out int int_value))
                {
                    MessageBox.Show(StartupForm.isChinese ? "加速度必须是整数" : "Acceleration must be an integer.");
                    rtb.Text = "";
                }
                else if (int_value <= 0)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("加速度时间不能小于或等于0");
                    else
                        MessageBox.Show("Acceleration  cannot be less than or equal to 0.");

                    rtb.Text = "";
                }
                else CommonEntity.Instance.acceleration = rtb.Text;
            }
        }

        /// <summary>
        /// 减速度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="onErrorSetValue">未使用</param>
        public static void DecelerationLeave(object sender, EventArgs e, Func<TextBox, string> onErrorSetValue = null)
        {
            if (sender is not TextBox rtb) return;
            if (string.IsNullOrEmpty(rtb.Text) || rtb.Text == "0")
            {
                if (StartupForm.isChinese)
                    MessageBox.Show("加速时间不能为空或0");
                else
                    MessageBox.Show("Acceleration time cannot be empty or 0.");

                rtb.Text = "";
            }
            else
            {
                // Unlike acceleration, the saved value is the parsed number's text, so "015" is
                // stored as "15".
                if (!int.TryParse(rtb.Text, out int int_value))
                {
                    MessageBox.Show(StartupForm.isChinese ? "减速度必须是整数" : "Deceleration must be an integer.");
                    rtb.Text = "";
                }
                else if (int_value <= 0)
                {
                    if (StartupForm.isChinese)
                        MessageBox.Show("减速度不能小于或等于0");
                    else
                        MessageBox.Show("Deceleration   cannot be less than or equal to 0.");

                    rtb.Text = "";
                }
                else CommonEntity.Instance.deceleration = int_value.ToString();
            }
        }

        #endregion

        #region 内部私有处理
        private static void TextBox_KeyPress(object? sender, KeyPressEventArgs e)
        {
            if (sender is not TextBox rtb)
                return;
            // Backspace is let through before the digit test, which would otherwise drop it as a
            // non-digit.
            if (e.KeyChar == '\b') // 退格键
            {
                e.Handled = false;
            }
            else if (!char.IsDigit(e.KeyChar) && e.KeyChar != '.')
            {
                // Everything except digits and '.' is dropped, including '-', so a negative number
                // cannot be typed into a filtered box.
                e.Handled = true; // 阻止非数字字符的输入
            }
            else if (e.KeyChar == '.')
            {
                // 如果已经包含小数点，则阻止输入
                if (rtb.Text.Contains('.'))
                {
                    // The test looks at the whole text, so "1.2" plus '.' stays "1.2", while "12"
                    // plus '.' becomes "12."; on an empty box the '.' is refused too, so a number
                    // can never start with it.
                    e.Handled = true;
                }
                else if (string.IsNullOrEmpty(rtb.Text))
                {
                    // 如果空字符串时输入小数点，则阻止输入
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
        }
        #endregion 内部私有处理
    }
}
