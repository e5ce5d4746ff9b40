/*
 * Probes the serial ports at startup for a device and, when one answers, opens the shared port on
 * it and switches to the main window. The constructor lays out a centred loading label, then
 * starts StartPortScanAsync, which gathers port names, exits if there are none, and awaits
 * SendAndRead on a worker thread. SendAndRead writes checkMessage to each port in turn and, on a
 * matching reply, points SerialTool.serialPort at that port and sets isConnect. StartPortScanAsync
 * then reads isConnect to either open MainForm or exit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FactoryApplication
{
    public class StartupForm : Form
    {
        public static bool isRegister;
        private ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 20 };

        /// <summary>
        /// Written by SendAndRead on the worker thread once the shared port is opened, and read by
        /// StartPortScanAsync after that await. It also stops a later answering port from replacing
        /// the first.
        /// </summary>
        bool isConnect = false;
        private readonly byte[] RequestData = new byte[] { 0xAA, 0x55, 0x00, 0x01 }; // 请求数据
        /// <summary>
        /// Only its length (four) and contents are used: ReadResponseAsync stops once four bytes
        /// are buffered, and IsValidResponse compares the first four.
        /// </summary>
        private readonly byte[] ExpectedResponse = new byte[] { 0xBB, 0x66, 0x00, 0x01 }; // 期望的响应头
        /// <summary>
        /// Probe frame written unchanged to each port by both SendAndRead and ScanPortsAsync.
        /// </summary>
        private byte[] checkMessage = new byte[] { 0xF6, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x56 };
        private System.ComponentModel.IContainer components = null;

        public StartupForm()
        {
            // Must run before BootPage, which centres its label from the 800x450 ClientSize set
            // here: (800-200)/2 = 300 and (450-50)/2 = 200.
            InitializeComponent();


            BootPage();

            // 初始化事件
            StartPortScanAsync();

        }

        private void BootPage()
        {
            var loadingLabel = new Label
            {
                Text = "系统加载中。。。",
                Font = new System.Drawing.Font("微软雅黑", 15),
                AutoSize = false,
                Size = new System.Drawing.Size(200, 50),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            loadingLabel.Location = new System.Drawing.Point(   
                                        (this.ClientSize.Width - loadingLabel.Width) / 2,
                                        (this.ClientSize.Height - loadingLabel.Height) / 2
                                        );
            this.Controls.Add(loadingLabel);
        }

        private async Task StartPortScanAsync()
        {
            progressBar.Style = ProgressBarStyle.Marquee;

            byte[] responseData = new byte[8];
            // Filled through Distinct, so a name reported twice is probed only once.
            string[] ports;
            // 将检测到的端口放到数组里

            ports = SerialPort.GetPortNames().Distinct().ToArray();


            // 检查端口数组是否为空
            if (ports.Length == 0)
            {
                // The constructor gets here before Application.Run; Exit ends the loop only once
                // it runs.
                await Task.Yield();
                System.Windows.Forms.MessageBox.Show("未检测到任何串口设备！");
                System.Windows.Forms.Application.Exit();
                return;
            }

            try
            {
                // 发送数据并读取响应
                responseData = await SendAndRead(ports);

            }
            catch (OperationCanceledException)
            {
                System.Windows.Forms.MessageBox.Show("设备扫描超时！");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("扫描错误: " + ex.Message);
            }


            // Errors above only show a message and control still reaches this check, so without a
            // claimed port the no-device message and exit follow.
            if (isConnect)
            {
                Invoke(new Action(() =>
                {
                    var mainForm = new MainForm();
                    mainForm.Show();
                    this.Hide();

                }));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("未找到有效设备，请检查连接！");
                System.Windows.Forms.Application.Exit();
            }
        }




        /// <summary>
        /// Probes ports one after another on the thread pool, and each one costs at least the
        /// two-second wait, so three ports take about six seconds. A port that throws is logged and
        /// skipped. What matters to the caller is the effect on SerialTool.serialPort and
        /// isConnect, not the returned buffer, which holds the last port's reply.
        /// </summary>
        private async Task<byte[]> SendAndRead(string[] ports, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    byte[] readBuffer = Array.Empty<byte>();
                    for (int i = 0; i < ports.Length; i++)
                        try
                        {
                            using SerialPort serial = new SerialPort();
                            SerialTool.SerialPortConfig(serial);
                            serial.PortName = ports[i];
                            if (!serial.IsOpen) serial.Open();
                            serial.Write(checkMessage, 0, checkMessage.Length);
                            // With the default token passed by StartPortScanAsync, this wait
                            // cannot be cancelled.
                            await Task.Delay(2000, cancellationToken);
                            var bytesToRead = serial.BytesToRead;
                            readBuffer = new byte[bytesToRead];
                            serial.Read(readBuffer, 0, bytesToRead);
                            // The probe lets the port go before the shared port opens it.
                            serial.Close();

                            // Accepts a reply of exactly 11 bytes with 0xF6 at index 1. If two
                            // ports both answer, !isConnect leaves the shared port on the earlier
                            // one in the array.
                            if (readBuffer.Length == 11 && !isConnect && readBuffer[1] == 0xF6)
                            {
                                SerialTool.serialPort.PortName = ports[i];
                                if (!SerialTool.serialPort.IsOpen) SerialTool.serialPort.Open();
                                isConnect = true;
                            }
                           }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error in SendAndRead: " + ex.Message);
                        }
                    return readBuffer;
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

        private async Task<byte[]> ReadFromSerialPortAsync(SerialPort serialPort, System.Threading.CancellationToken cancellationToken)
        {
            var buffer = new List<byte>();
            var bytesToRead = serialPort.BytesToRead;
            byte[] readBuffer = new byte[bytesToRead];
            serialPort.Read(readBuffer, 0, bytesToRead);
            buffer.AddRange(readBuffer);

            await Task.Delay(50, cancellationToken); // 控制读取频率

            return buffer.ToArray(); // 返回完整响应
        }

        /// <summary>
        /// Probes all ports at once, each on its own SerialPort, and collects the names whose reply
        /// passes IsValidResponse, ignoring per-port exceptions. ConcurrentBag keeps no order, so
        /// with several valid ports any one may come back; null means none matched.
        /// </summary>
        private async Task<string?> ScanPortsAsync(string[] ports, System.Threading.CancellationToken token)
        {
            var result = new ConcurrentBag<string>();

            await Parallel.ForEachAsync(ports, async (portName, ct) =>
            {
                try
                {
                    var serialPort = new SerialPort();
                    SerialTool.SerialPortConfig(serialPort);
                    serialPort.PortName = portName;

                    if (!serialPort.IsOpen) serialPort.Open();
                    serialPort.Write(checkMessage, 0, checkMessage.Length);

                    var response = await ReadResponseAsync(serialPort, ct);
                    if (IsValidResponse(response)) result.Add(portName);
                }
                catch { /* 忽略单个端口异常 */ }
            });

            return result.TryTake(out var validPort) ? validPort : null;
        }
        /// <summary>
        /// Polls every 50 ms until at least four bytes are buffered or the token is cancelled, and
        /// on cancellation returns the partial bytes instead of throwing. For example, chunks of 2
        /// and then 3 bytes give 5 ≥ 4, so it returns 5 bytes.
        /// </summary>
        private async Task<byte[]> ReadResponseAsync(SerialPort port, System.Threading.CancellationToken token)
        {
            var buffer = new List<byte>();
            try
            {
                while (!token.IsCancellationRequested)
                {
                    if (port.BytesToRead > 0)
                    {
                        byte[] readBuffer = new byte[port.BytesToRead];
                        int bytesRead = port.Read(readBuffer, 0, readBuffer.Length);

                        Debug.WriteLine("[DEBUG] 收到数据：" + BitConverter.ToString(readBuffer, 0, bytesRead));
                        // Take(bytesRead) keeps only the bytes Read actually filled.
                        buffer.AddRange(readBuffer.Take(bytesRead));

                        if (buffer.Count >= ExpectedResponse.Length)
                            break;
                    }
                    await Task.Delay(50, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                Debug.WriteLine("[DEBUG] 读取操作已取消");
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// For example, a 6-byte reply whose first four bytes equal ExpectedResponse is valid and
        /// its trailing bytes are ignored, while a null or 3-byte reply is not.
        /// </summary>
        private bool IsValidResponse(byte[] response)
        {
            return response != null
                && response.Length >= ExpectedResponse.Length
                && response.Take(ExpectedResponse.Length)
                           .SequenceEqual(ExpectedResponse);
        }

        /// <summary>
        /// The form is hidden only when a port was found, but the progress bar is hidden in both
        /// cases.
        /// </summary>
        private void HandleScanResult(string? validPort)
        {
            if (validPort != null)
            {
                System.Windows.Forms.MessageBox.Show($"找到有效设备：{validPort}");
                this.Hide();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("未检测到有效设备，请检查连接！");
            }

            ResetUI();
        }

        private void ResetUI()
        {
            progressBar.Visible = false;
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "Form1";
        }

    }

}
