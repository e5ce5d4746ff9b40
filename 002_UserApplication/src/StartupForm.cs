/*
 * Shows a loading screen with a scrolling progress bar and picks the interface language from the
 * current culture. It then writes a fixed 8-byte probe to each serial port in turn and waits two
 * seconds for a reply. The first port whose reply has at least three bytes and starts with 0xF6
 * stays open as SerialTool.serialPort. Bytes 1 and 2 of that reply go into the static DeviceId and
 * BrushState, then MainForm is shown and this form is hidden. If there are no ports, or none
 * answers this way, a message is shown and the application exits.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using serialPortUpperComputer;

namespace UserApplication
{
    public class StartupForm : Form
    {
        /// <summary>
        /// Static so other forms can read it, as StepCommonForm does when choosing message texts;
        /// DefaultLanguage sets it.
        /// </summary>
        public static bool isChinese = false;
        private ProgressBar progressBar = new ProgressBar() { Dock = DockStyle.Bottom, Height = 20 };

        public static byte DeviceId;
        public static byte BrushState;
        /// <summary>
        /// Set on the worker thread inside SendAndRead; it both stops any later port from being
        /// accepted and tells StartPortScanAsync whether to open MainForm.
        /// </summary>
        bool isConnect = false;
        byte[] checkMessage = new byte[] { 0xF6, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x56 };
        private System.ComponentModel.IContainer components = null;

        public StartupForm()
        {
            // Loads the icon from the assembly's embedded resources, scoped by StartupForm's
            // namespace.
            Icon = new Icon(typeof(StartupForm), "motor.ico");
            InitializeComponent();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            DefaultLanguage();
            BootPage();
            // Not awaited, so the constructor returns at the scan's first await and
            // Application.Run can show this form while the scan goes on.
            StartPortScanAsync();
        }

        private void BootPage()
        {
            Label label = new Label
            {
                Text = "系统加载中。。。",
                Font = new Font("微软雅黑", 15),
                AutoSize = false,
                Size = new Size(290, 70),
                TextAlign = ContentAlignment.MiddleCenter
            };
            label.Location = new Point((this.ClientSize.Width - label.Width) / 2, (this.ClientSize.Height - label.Height) / 2);
            Controls.Add(label);
            Controls.Add(progressBar);
        }

        private async Task StartPortScanAsync()
        {
            progressBar.Style = ProgressBarStyle.Marquee; // 循环滚动效果

            // Replaced by the result of SendAndRead, which is empty when no port matched; when
            // isConnect is true it holds at least three bytes, so indexes 1 and 2 exist.
            byte[] readBuffer = new byte[8];
            string[] portNames = SerialPort.GetPortNames().Distinct().ToArray();
            if (portNames.Length == 0)
            {
                // The constructor gets here before Application.Run; Exit ends the loop only once
                // it runs.
                await Task.Yield();
                MessageBox.Show("未检测到任何串口设备！");
                Application.Exit();
                return;
            }
            try
            {
                readBuffer = await SendAndRead(portNames);
            }
            catch (OperationCanceledException)
            {
                MessageBox.Show("设备扫描超时！");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"扫描错误: {ex.Message}");
            }

            // The decision rests on isConnect, not on the length of the returned buffer.
            if (isConnect)
            {
                // Each value is stored before the matching LanguageHelper call, so the status text
                // reflects it.
                Invoke(new Action(() =>
                {
                    MainForm mainForm = new MainForm();
                    DeviceId = readBuffer[1];
                    LanguageHelper.ChangeDeviceName();//修改下侧状态栏次设备名

                    BrushState = readBuffer[2];
                    LanguageHelper.ChangeBrushState();
                    mainForm.Show();
                    this.Hide();
                }));

            }
            else
            {
                MessageBox.Show("未找到有效设备，请检查连接！");
                Application.Exit();
            }
        }

        private void DefaultLanguage()
        {
            // 检查语言类型
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Only the exact name "zh-CN" selects Chinese; for example "zh-TW" or "en-US" both
            // select English.
            if ("zh-CN".Equals(culture.Name))
            {
                isChinese = true;
                LanguageHelper.SetLang(isChinese, this, typeof(StartupForm));
            }
            else
            {
                isChinese = false;
                LanguageHelper.SetLang(isChinese, this, typeof(StartupForm));
            }

        }

        /// <summary>
        /// The token defaults to one that never cancels, so the delay runs its full two seconds for
        /// each port that opens.
        /// </summary>
        private async Task<byte[]> SendAndRead(string[] ports, CancellationToken cancellationToken = default)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    byte[] readBuffer = Array.Empty<byte>();
                    for (var i = 0; i < ports.Length; i++)
                    {
                        // A new port object per attempt, configured by SerialTool before the name
                        // is set and the port opened.
                        SerialPort serial = new();
                        try
                        {
                            SerialTool.SerialPortConfig(serial);
                            serial.PortName = ports[i];
                            if (!serial.IsOpen)
                            {
                                serial.Open();
                            }
                            serial.Write(checkMessage, 0, checkMessage.Length);
                            await Task.Delay(2000, cancellationToken);

                            // Takes whatever arrived within the delay, so a reply can be longer or
                            // shorter than 8 bytes; bytes arriving later are not seen.
                            int bytesToRead = serial.BytesToRead;
                            readBuffer = new byte[bytesToRead];
                            serial.Read(readBuffer, 0, bytesToRead);
                            // A reply counts only if it holds the type and state bytes and starts
                            // with 0xF6, the same first byte as the probe.
                            if (readBuffer.Length >= 3 && isConnect == false && readBuffer[0] == 0xF6)
                            {
                                // The accepted port is not closed here; it is handed to SerialTool
                                // for later use.
                                SerialTool.serialPort = serial;
                                if (!SerialTool.serialPort.IsOpen)//串口开启
                                    SerialTool.serialPort.Open();
                                isConnect = true;
                                return readBuffer;
                            }
                            // A port that gave no valid reply is closed before the next one is
                            // tried.
                            serial.Close();
                        }
                        catch (Exception ex)
                        {
                            // Failures on one port, such as a port that cannot be opened, are
                            // written to the console and the loop moves on.
                            serial.Close();
                            Console.WriteLine("Error in SendAndRead: " + ex.Message);
                        }
                    }
                    return Array.Empty<byte>();
                });
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("Operation was canceled.");
                return Array.Empty<byte>();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SendAndRead: " + ex.Message);
                return Array.Empty<byte>();
            }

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
        /// Applies layout from the StartupForm resources; the constructor then switches
        /// AutoScaleMode to Dpi.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupForm));
            SuspendLayout();
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "StartupForm";
            ResumeLayout(false);
        }
    }
}
