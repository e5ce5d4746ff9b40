namespace FactoryApplication
{
    /// <summary>
    /// Shown instead of StartupForm when CheckRegistry fails: this computer is not registered, and
    /// the machine code the registration is bound to can be copied from a read-only box.
    /// </summary>
    public class LoadForm : Form
    {
        public LoadForm()
        {
            Text = "未注册";
            ClientSize = new Size(460, 150);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Controls.Add(new Label
            {
                Text = "本机尚未注册，请将以下机器码发给厂家获取注册：",
                Location = new Point(20, 25),
                Size = new Size(420, 25)
            });
            Controls.Add(new TextBox
            {
                Name = "machineCode",
                Text = KeyManager.GetCpuID() + "+" + KeyManager.GetDiskID(),
                ReadOnly = true,
                Location = new Point(20, 60),
                Size = new Size(420, 25)
            });
        }
    }
}
