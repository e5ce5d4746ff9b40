namespace FactoryApplication
{
    /// <summary>
    /// Main window, opened by StartupForm once a device answered the probe; closing it ends the
    /// program, since StartupForm is only hidden.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "工厂配置";
            ClientSize = new Size(800, 450);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label
            {
                Name = "portLabel",
                Text = "设备已连接：" + SerialTool.serialPort.PortName,
                Location = new Point(20, 20),
                AutoSize = true
            });
            FormClosed += (sender, e) => Application.Exit();
        }
    }
}
