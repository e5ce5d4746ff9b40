using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Drives the programs from the test thread: their forms run on a UI thread of their own, and
    /// message boxes are answered here and their text returned.
    /// </summary>
    static class Ui
    {
        static readonly Type BoxType = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm");
        static readonly FieldInfo BoxText = BoxType.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        /// <summary>
        /// One UI thread runs every program in turn, and makes every control: Mono posts await
        /// continuations to the thread that made the first control, whichever it was.
        /// </summary>
        static Ui()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in Work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs start on the UI thread; the task ends with it.</summary>
        public static Task Run(Action start, string culture = "zh-CN")
        {
            var done = new TaskCompletionSource<bool>();
            Work.Add(() =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                // The context a program's own UI thread has; xunit's came in with the thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try
                {
                    start();
                    // A program that ended by Application.Exit may leave its quit message queued.
                    Application.DoEvents();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Runs a program's Main, private as it is, on the UI thread.</summary>
        public static Task RunMain(Type program, string culture = "zh-CN") =>
            Run(() => program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null), culture);

        public static T WaitFor<T>(Func<T> probe, int seconds = 30) where T : class
        {
            for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(100))
            {
                try
                {
                    var value = probe();
                    if (value != null) return value;
                }
                catch (InvalidOperationException)
                {
                    // The UI thread changed the open forms meanwhile.
                }
            }
            throw new TimeoutException("waited " + seconds + " s in vain");
        }

        public static T Find<T>() where T : Form =>
            WaitFor(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && f.Visible));

        /// <summary>Waits for a message box, closes it, waits until it is gone and returns its text.</summary>
        public static string AnswerBox()
        {
            var box = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(
                f => f.GetType() == BoxType && f.IsHandleCreated && f.Visible));
            box.BeginInvoke(new Action(box.Close));
            WaitFor(() => box.IsHandleCreated ? null : box);
            return (string)BoxText.GetValue(box);
        }

        public static T On<T>(Control control, Func<T> func) => (T)control.Invoke(func);

        public static void On(Control control, Action action) => control.Invoke(action);

        /// <summary>Raises Leave, as moving the focus away does.</summary>
        public static void Leave(Control control) =>
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

        [DllImport("libc")] static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        static string Link(string path)
        {
            var buffer = new byte[256];
            return Encoding.ASCII.GetString(buffer, 0, Math.Max(0, (int)readlink(path, buffer, (IntPtr)buffer.Length)));
        }

        /// <summary>How many files this process holds open on the device that path links to.</summary>
        public static int OpenCount(string path)
        {
            var device = Link(path);
            return Directory.GetFiles("/proc/self/fd").Count(fd => Link(fd) == device);
        }

        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "device.py"))) dir = dir.Parent;
                return dir.FullName;
            }
        }
    }

    /// <summary>stubs/device.py on /dev/ttyUSB0, with what it printed.</summary>
    sealed class Device : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Device(string options)
        {
            process = Process.Start(new ProcessStartInfo("python3", Path.Combine(Ui.Root, "stubs", "device.py") + " " + options)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            Ui.WaitFor(() => Printed.Contains("ready") ? "" : null, 10);
        }

        public string Printed
        {
            get { lock (output) return output.ToString(); }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete("/dev/ttyUSB0");
        }
    }

    /// <summary>A pseudo-terminal whose far end the test plays the device on, byte for byte.</summary>
    sealed class Pty : IDisposable
    {
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        readonly int master;
        public readonly string PortName;

        public Pty()
        {
            master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            grantpt(master);
            unlockpt(master);
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
        }

        /// <summary>A device frame: 8 bytes with their CRC, then two zero bytes.</summary>
        public static byte[] Frame(params byte[] frame)
        {
            var data = frame.Concat(new byte[10 - frame.Length]).ToArray();
            if (frame.Length < 8) data[7] = UserApplication.SerialTool.CalculateCRC(data);
            return data;
        }

        public void Send(params byte[] frame) => Write(Frame(frame));

        public void Write(byte[] data) => write(master, data, (IntPtr)data.Length);

        /// <summary>Reads the host's 8-byte frames until one starts with last.</summary>
        public List<byte[]> ReadUntil(byte last)
        {
            var bytes = new List<byte>();
            var buffer = new byte[4096];
            while (bytes.Count < 8 || bytes[bytes.Count / 8 * 8 - 8] != last)
            {
                bytes.AddRange(buffer.Take((int)read(master, buffer, (IntPtr)buffer.Length)));
            }
            return Enumerable.Range(0, bytes.Count / 8).Select(i => bytes.Skip(i * 8).Take(8).ToArray()).ToList();
        }

        public void Dispose() => close(master);
    }
}
