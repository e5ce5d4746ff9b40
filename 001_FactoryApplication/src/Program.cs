/*
 * Starts the application as a single instance and chooses the first window from the registration
 * check. A machine-wide named mutex detects a second launch, which only shows a message and exits.
 */
namespace FactoryApplication
{
    internal static class Program
    {
        private static Mutex? _mutex = null;

        [STAThread]
        private static void Main()
        {
            // With the Global prefix the name is shared across sessions, and createdNew is false
            // if another process already holds it.
            _mutex = new Mutex(true, @"Global\MySerialPortScannerApp", out bool createdNew);
            if (createdNew)
            {
                ApplicationConfiguration.Initialize();

                if (KeyManager.CheckRegistry())    // 看注册表
                {
                    Application.Run(new StartupForm());
                }
                else
                {
                    Application.Run(new LoadForm());
                }

                // Keeps the mutex reachable until the message loop ends, so the single-instance
                // claim lasts for the app's whole run.
                GC.KeepAlive(_mutex);
            }
            else
            {
                MessageBox.Show("程序已经在运行！");
            }
        }
    }
}
