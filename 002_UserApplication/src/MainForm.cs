using System;
using System.Globalization;
using System.Windows.Forms;

namespace UserApplication
{
    /// <summary>
    /// Main window: the settings page of the device's type, the register table, a Save button and
    /// a status bar with the device type and configured state. StartupForm creates it, sets
    /// DeviceId and BrushState, then shows it; closing it closes the port and ends the program.
    /// </summary>
    public class MainForm : Form
    {
        public static Label label3;
        public static Label label4;
        public static Label label5;
        /// <summary>
        /// Name of the connected device's type, shown when a save is refused for a type mismatch.
        /// </summary>
        public static string parsedDeviceName = string.Empty;

        private readonly NormalForm normalForm;
        private readonly Panel pagePanel = new Panel { Dock = DockStyle.Left, AutoScroll = true };
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        private bool pageShown = false;

        public MainForm()
        {
            Text = StartupForm.isChinese ? "步进电机驱动器配置" : "Stepper Motor Driver Settings";
            ClientSize = new Size(1240, 560);
            StartPosition = FormStartPosition.CenterScreen;

            label3 = new Label { AutoSize = true };
            label4 = new Label { AutoSize = true };
            label5 = new Label { AutoSize = true };
            var statusBar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 26, BorderStyle = BorderStyle.FixedSingle };
            statusBar.Controls.AddRange(new Control[] { label3, label4, label5 });

            var saveButton = new Button
            {
                Name = "saveButton",
                Text = StartupForm.isChinese ? "保存" : "Save",
                Size = new Size(100, 30),
                Location = new Point(10, 5)
            };
            saveButton.Click += SaveButton_Click;
            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            buttonPanel.Controls.Add(saveButton);

            normalForm = new NormalForm { TopLevel = false, Dock = DockStyle.Fill };
            Controls.Add(normalForm);
            Controls.Add(pagePanel);
            Controls.Add(buttonPanel);
            Controls.Add(statusBar);
            normalForm.Show();

            // Mono raises no DataReceived, so replies are polled on the UI thread.
            timer.Tick += Timer_Tick;
            Load += MainForm_Load;
            FormClosing += (sender, e) =>
            {
                timer.Stop();
                SerialTool.SafeCloseSerialPort();
            };
            FormClosed += (sender, e) => Application.Exit();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            parsedDeviceName = SerialTool.GetDeviceName(StartupForm.DeviceId);
            // Read request: the device reports every register, its parameter items and its state.
            SerialTool.SendMessage(new byte[] { 0xED, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (SerialTool.serialPort.BytesToRead == 0) return;
            SerialTool.ReadMessage();
            if (!pageShown)
            {
                pageShown = true;
                ShowPage();
            }
        }

        /// <summary>
        /// Embeds the page of the device's type once its values have been read; PWM and current
        /// devices have no page, only the table.
        /// </summary>
        private void ShowPage()
        {
            Form page;
            switch (StartupForm.DeviceId)
            {
                case 1:
                    page = new StepCommonForm();
                    break;
                case 3:
                    page = new VoltageCommonForm();
                    break;
                case 5:
                    page = new ResistanceCommonForm();
                    break;
                default:
                    return;
            }
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            pagePanel.Width = page.Width;
            pagePanel.Controls.Add(page);
            page.Show();
        }

        /// <summary>
        /// Writes the registers and the parameter items to the device, then commits them.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            foreach (byte addr in SerialTool.DownloadConfigByteAddr)
            {
                string total = SerialTool.configList[Array.IndexOf(SerialTool.ByteAddr, addr)].Total;
                Send(0xED, addr, int.Parse(total.Substring(2), NumberStyles.HexNumber));
            }

            // Each item is scaled back the way ProcessingData scales it in.
            CommonEntity entity = CommonEntity.Instance;
            Func<string, int> asStored = int.Parse;
            Func<string, int> rpm = text => Utils.GetVACTUAL(int.Parse(text));
            Func<string, int> volts = text => int.Parse(text) * 1000;
            Func<string, int> duty = text => (int)Math.Round(double.Parse(text) / 100 * 32768);
            SendItem(0x1E, entity.CONSTANT_SPEED, asStored);
            SendItem(0xF0, entity.PWM_VAL, asStored);
            SendItem(0xF1, entity.SUBDIVISION, asStored);
            SendItem(0xF2, entity.STANDBY_CURRENT, asStored);
            SendItem(0xF3, entity.MIN_SPD, rpm);
            SendItem(0xF4, entity.MAX_SPD, rpm);
            SendItem(0xF5, entity.SPEED_MODE, rpm);
            SendItem(0xF6, entity.acceleration, asStored);
            SendItem(0xF7, entity.deceleration, asStored);
            SendItem(0xF8, entity.DEFAULT_ROTATION.ToString(), asStored);
            SendItem(0x20, entity.MINPWMDuty, duty);
            SendItem(0x21, entity.MAXPWMDuty, duty);
            SendItem(0x30, entity.SPD_V_MIN, volts);
            SendItem(0x31, entity.SPD_V_MAX, volts);
            SendItem(0x32, entity.LOW_GEAR_MAX_SPD, rpm);
            SendItem(0x33, entity.HIGH_GEAR_MAX_SPD, rpm);
            SendItem(0x40, entity.SPD_I_MIN, asStored);
            SendItem(0x41, entity.SPD_I_MAX, asStored);
            SendItem(0x50, entity.SPD_R_MIN, asStored);
            SendItem(0x51, entity.SPD_R_MAX, asStored);

            Send(0xEE, 0x00, 0);
        }

        private static void SendItem(byte item, string value, Func<string, int> scale)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Send(0xEC, item, scale(value));
            }
        }

        private static void Send(byte cmd, byte addr, int value)
        {
            SerialTool.SendMessage(new byte[] { cmd, StartupForm.DeviceId, addr, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value, 0x00 });
        }
    }
}
