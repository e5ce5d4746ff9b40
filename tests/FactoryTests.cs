/*
 * Exercises the factory program in four ways. It starts the program's private Main or a
 * StartupForm on Ui's single UI thread, drives the forms, answers the message boxes, and checks
 * registration, encryption, JSON, CRC and the port scan. The scan tests play the device with
 * stubs/device.py through Device on /dev/ttyUSB0, and use OpenCount to see whether the port was
 * let go. StartProgram releases the program's static mutex after each run, so the next test can
 * start the program again.
 */
using System.Reflection;
using System.Security.Cryptography;
using FactoryApplication;
using Microsoft.Win32;

namespace Tests
{
    public class FactoryTests
    {
        /// <summary>
        /// Program is reached by name from KeyManager's assembly; Main and _mutex are non-public
        /// statics of it.
        /// </summary>
        static readonly Type Program = typeof(KeyManager).Assembly.GetType("FactoryApplication.Program");

        /// <summary>
        /// Runs Program.Main, then releases the mutex it keeps, so the next start is a first one.
        /// </summary>
        static Task StartProgram() => Ui.Run(() =>
        {
            try
            {
                // Main is static and takes no arguments, so both target and arguments are null;
                // anything it throws arrives wrapped in a TargetInvocationException.
                Program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                // This is read in finally, so the mutex is freed even when Main throws.
                var mutex = (Mutex)Program.GetField("_mutex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                try
                {
                    // ReleaseMutex throws ApplicationException when this thread does not own the
                    // mutex.
                    mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Another start held it.
                }
                mutex.Dispose();
            }
        });

        [Fact]
        public void StartWhileRunningSaysSo()
        {
            // Taking the named mutex first makes the program's start find it held. created must be
            // true, or another process already owns the name.
            using (var running = new Mutex(true, @"Global\MySerialPortScannerApp", out bool created))
            {
                Assert.True(created);
                var ui = StartProgram();
                // AnswerBox closes the box, after which Main returns and the task completes.
                Assert.Equal("程序已经在运行！", Ui.AnswerBox());
                Assert.True(ui.Wait(10000));
                // The test thread owns it from the constructor's initiallyOwned, so it releases it
                // before disposing.
                running.ReleaseMutex();
            }
        }

        [Fact]
        public void UnregisteredMachineGetsLoadFormWithItsMachineCode()
        {
            // This holds only while no valid registration exists here; otherwise the program would
            // skip LoadForm.
            Assert.False(KeyManager.CheckRegistry());
            var ui = StartProgram();
            var form = Ui.Find<LoadForm>();
            Assert.Equal(KeyManager.GetCpuID() + "+" + KeyManager.GetDiskID(),
                Ui.On(form, () => form.Controls.OfType<TextBox>().Single().Text));
            // Closing the only form ends the message loop, so Main returns.
            Ui.On(form, form.Close);
            Assert.True(ui.Wait(10000));
        }

        [Fact]
        public void RegistrationForAnotherMachineIsRefused()
        {
            // The registration holds a machine code that is not this computer's, encrypted with an
            // all-zero salt and stored as JSON with its password.
            string message = KeyManager.Encrypt("BFEBFBFF000906EA+Samsung SSD 970", "secret", new byte[16]);
            KeyManager.SaveToRegistry(KeyManager.REGISTRY_KEY,
                JsonTool.SerializeJSON(new KeyManager.RegistryEntity { Password = "secret", RegistryMessage = message }));
            try
            {
                Assert.False(KeyManager.CheckRegistry());
            }
            finally
            {
                // false means no exception if the key is already gone. Removing it keeps the
                // unregistered test's precondition true.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\UpperComputer", false);
            }
        }

        [Fact]
        public void EncryptionRoundTripsOnlyWithItsPassword()
        {
            var salt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            string cipher = KeyManager.Encrypt("cpu+disk", "secret", salt);

            // The cipher text is base64 of the 16-byte salt followed by the encrypted bytes.
            Assert.Equal(salt, Convert.FromBase64String(cipher).Take(16));
            Assert.Equal("cpu+disk", KeyManager.Decrypt(cipher, "secret"));
            string other = null;
            try
            {
                // A wrong password may throw on padding or decrypt to other text; either way other
                // is not the plain text.
                other = KeyManager.Decrypt(cipher, "wrong");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("cpu+disk", other);
            // Ten bytes are fewer than the 16-byte salt, so Decrypt refuses the input before
            // decrypting.
            var noSalt = Assert.Throws<CryptographicException>(() => KeyManager.Decrypt(Convert.ToBase64String(new byte[10]), "secret"));
            Assert.Equal("无效的密文：盐值缺失", noSalt.Message);
        }

        [Fact]
        public void JsonToolRoundTripsAndStampsChinaTime()
        {
            var entity = JsonTool.DeserializeJSON<KeyManager.RegistryEntity>(
                JsonTool.SerializeJSON(new KeyManager.RegistryEntity { Password = "p", RegistryMessage = "m" }));
            Assert.Equal("p", entity.Password);
            Assert.Equal("m", entity.RegistryMessage);
            // A timestamp of 0 for 08:00 on 1970-01-01 shows the conversion reads the DateTime as
            // UTC+8.
            Assert.Equal(0, JsonTool.ConvertToTimeStamp(new DateTime(1970, 1, 1, 8, 0, 0)));
        }

        [Fact]
        public void CrcCoversTheFirstSevenBytesLikeTheUserProgram()
        {
            // The ninth byte lies outside the seven bytes the CRC covers, so it cannot change the
            // result.
            byte[] probe = { 0xF6, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xAB };
            Assert.Equal(0x56, FactoryApplication.SerialTool.CalculateCRC(probe));
            byte[] frame = { 0xED, 0x03, 0x6C, 0x04, 0x00, 0x00, 0x53, 0x00 };
            // Both programs must compute the same CRC, or frames from one would fail the other's
            // check.
            Assert.Equal(UserApplication.SerialTool.CalculateCRC(frame), FactoryApplication.SerialTool.CalculateCRC(frame));
        }

        [Fact]
        public void ScanOpensMainFormOnTheAnsweringPort()
        {
            using (new Device("--factory"))
            {
                var ui = Ui.Run(() => Application.Run(new StartupForm()));
                var main = Ui.Find<MainForm>();
                // Controls[0] is the port label MainForm adds first.
                Assert.Contains("/dev/ttyUSB0", Ui.On(main, () => main.Controls[0].Text));
                // The shared port is open there, and the probe has let it go.
                Assert.True(FactoryApplication.SerialTool.serialPort.IsOpen);
                // A single descriptor means the probe's own opens were closed and only the shared
                // port remains.
                Assert.Equal(1, Ui.OpenCount("/dev/ttyUSB0"));
                Ui.On(main, main.Close);
                Assert.True(ui.Wait(10000));
                // Closing this MainForm does not close the shared port, so the test closes it
                // before the stub goes.
                FactoryApplication.SerialTool.serialPort.Close();
            }
        }

        [Fact]
        public void ScanWithoutAFactoryAnswerSaysNoDevice()
        {
            using (new Device("--type 1"))
            {
                var ui = Ui.Run(() => Application.Run(new StartupForm()));
                Assert.Equal("未找到有效设备，请检查连接！", Ui.AnswerBox());
                Assert.True(ui.Wait(10000));
                // After a failed scan, the process holds nothing open on the device.
                Assert.Equal(0, Ui.OpenCount("/dev/ttyUSB0"));
            }
        }
    }
}
