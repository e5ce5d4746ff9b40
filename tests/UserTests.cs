/*
 * Exercises the user program two ways: against the stub device through its private Main, or with
 * forms and SerialTool driven directly. A Pty lets the test itself play the device byte for byte.
 * The checks cover the status bar, the register table, the pages' edits and validation, the frames
 * Save sends, how replies are announced, and the speed conversions. The static state is shared
 * between tests: SerialTool.serialPort, configList, CommonEntity.Instance, StartupForm.isChinese
 * and StartupForm.DeviceId. So each test first sets what it reads, with SetEntity or a new
 * NormalForm that fills an empty configList.
 */
using System.Drawing;
using System.IO.Ports;
using UserApplication;

namespace Tests
{
    public class UserTests
    {
        /// <summary>
        /// Main is private, so the type is fetched by name and invoked through Ui.RunMain.
        /// </summary>
        static readonly Type Program = typeof(MainForm).Assembly.GetType("UserApplication.Program");

        /// <summary>Starts the program and waits until the page of the device's type is shown.</summary>
        static (Task ui, MainForm main, Control page) Connect(string culture, string page)
        {
            // The culture is set on the UI thread before Main runs; the tests expect zh-CN to give
            // Chinese texts and en-US English ones.
            var ui = Ui.RunMain(Program, culture);
            var main = Ui.Find<MainForm>();
            // The search is recursive because the page sits inside MainForm's page panel. It waits
            // for ShowPage, which runs only after the first reply has been read.
            var shown = Ui.WaitFor(() => Ui.On(main, () => main.Controls.Find(page, true).FirstOrDefault()));
            return (ui, main, shown);
        }

        static void Close(Task ui, MainForm main)
        {
            // Closing MainForm closes the port and calls Application.Exit, so Main returns and the
            // task ends.
            Ui.On(main, main.Close);
            Assert.True(ui.Wait(10000));
        }

        /// <summary>
        /// Only direct children of the page are looked up by name, and they are read on the UI
        /// thread.
        /// </summary>
        static string[] Texts(Control page, params string[] names) =>
            Ui.On(page, () => names.Select(name => page.Controls[name].Text).ToArray());

        static void Open(Pty pty)
        {
            // The pty's terminal end becomes the program's shared port, set up as the program sets
            // it up, so SerialTool can run without StartupForm.
            SerialTool.serialPort = new SerialPort(pty.PortName);
            SerialTool.SerialPortConfig(SerialTool.serialPort);
            SerialTool.serialPort.Open();
        }

        static void SetEntity()
        {
            // MIN_SPD 60 and MAX_SPD 300 are the bounds the speed checks compare against.
            // SUBDIVISION "4" maps to 16, which makes 60 rpm equal 4474 in VACTUAL.
            var entity = CommonEntity.Instance;
            entity.PWM_VAL = "450";
            entity.SUBDIVISION = "4";
            entity.STANDBY_CURRENT = "7";
            entity.SPEED_MODE = "120";
            entity.MIN_SPD = "60";
            entity.MAX_SPD = "300";
            entity.acceleration = "100";
            entity.deceleration = "100";
            entity.SPD_R_MIN = "100";
            entity.SPD_R_MAX = "5000";
        }

        [Fact]
        public void ConnectShowsTypeAndConfiguredState()
        {
            using (new Device("--type 5 --brush 3"))
            {
                // Type 5 gets the resistance page; brush state 3 is expected to show both the
                // factory and the user label.
                var (ui, main, page) = Connect("zh-CN", "ResistanceCommonForm");
                Assert.Equal(new[] { "电阻型", "工厂已配置", "用户已配置" },
                    Ui.On(main, () => new[] { MainForm.label3.Text, MainForm.label4.Text, MainForm.label5.Text }));
                Assert.Equal("最小电阻(Ω, 50-10000)", Texts(page, "label3")[0]);
                Close(ui, main);
            }
        }

        [Fact]
        public void ConnectWithoutAnAnsweringDeviceSaysSoAndEnds()
        {
            using (new Device("--factory"))
            {
                // A device that only answers the factory probe leaves the user program without a
                // device, so it reports this and ends with the port released.
                var ui = Ui.RunMain(Program);
                Assert.Equal("未找到有效设备，请检查连接！", Ui.AnswerBox());
                Assert.True(ui.Wait(10000));
                Assert.Equal(0, Ui.OpenCount("/dev/ttyUSB0"));
            }
        }

        [Fact]
        public void OtherCulturesGetEnglish()
        {
            using (new Device("--type 3 --brush 1"))
            {
                var (ui, main, page) = Connect("en-US", "VoltageCommonForm");
                // With brush state 1, label5 is expected to stay empty: factory configured only.
                Assert.Equal(new[] { "Voltage Type", "The factory has been configured.", "", "Save" },
                    Ui.On(main, () => new[] { MainForm.label3.Text, MainForm.label4.Text, MainForm.label5.Text, main.Controls.Find("saveButton", true)[0].Text }));
                Assert.Equal("Min voltage (V, 0-3)", Texts(page, "label3")[0]);
                Close(ui, main);
            }
            Ui.Run(() =>
            {
                var menu = new MenuStrip { Name = "menu" };
                var file = new ToolStripMenuItem { Name = "file" };
                file.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripMenuItem { Name = "open" }, new ToolStripSeparator() });
                menu.Items.AddRange(new ToolStripItem[] { file, new ToolStripSeparator() });
                var form = new Form();
                form.Controls.Add(menu);
                serialPortUpperComputer.LanguageHelper.SetLang(false, form, typeof(StartupForm));
            }).Wait();
        }

        [Fact]
        public void TableAndPageShowWhatTheDeviceHolds()
        {
            using (new Device("--type 3"))
            {
                var (ui, main, page) = Connect("zh-CN", "VoltageCommonForm");
                // Row 14's Total 0x04000053 is split into Highh 0x04 in column 6 and Lowl 0x53 in
                // column 12; row 10's Total sits in column 4.
                Assert.Equal(new object[] { "0x04000053", "0x04", "0x53", "0x000022F4" },
                    Ui.On(main, () => new[] { 4, 6, 12 }.Select(col => NormalForm.dataGridView1.Rows[14].Cells[col].Value)
                        .Append(NormalForm.dataGridView1.Rows[10].Cells[4].Value).ToArray()));
                Assert.Equal(new[] { "1.20", "1", "10", "60", "200", "300", "100", "100", "120", "16", "8/32" },
                    Texts(page, "textBox1", "textBox2", "textBox3", "textBox4", "textBox5", "textBox6", "textBox7", "textBox8", "textBox9", "comboBox1", "comboBox2"));
                Close(ui, main);
            }
        }

        [Fact]
        public void FrameWithBadCrcIsReportedAndNotApplied()
        {
            using (var pty = new Pty())
            {
                Open(pty);
                CommonEntity.Instance.SPD_R_MAX = "5000";
                // Eight bytes are given, so Frame keeps 0x00 as the CRC instead of computing one,
                // and then pads to 10 bytes.
                pty.Send(0xEC, 0x05, 0x51, 0x00, 0x00, 0x00, 0x07, 0x00);
                Ui.WaitFor(() => SerialTool.serialPort.BytesToRead == 10 ? "" : null);
                // ReadMessage runs on the UI thread because it shows a modal box, which AnswerBox
                // then closes.
                var ui = Ui.Run(SerialTool.ReadMessage);
                Assert.Equal("Data crc check error", Ui.AnswerBox());
                Assert.True(ui.Wait(10000));
                Assert.Equal("5000", CommonEntity.Instance.SPD_R_MAX);

                // A read that ends inside a frame applies the whole frames and keeps the tail.
                var frames = Pty.Frame(0xEC, 0x05, 0x51, 0, 0, 0, 0x07).Concat(Pty.Frame(0xEC, 0x05, 0x50, 0, 0, 0, 0x2A)).ToArray();
                pty.Write(frames.Take(15).ToArray());
                Ui.WaitFor(() => SerialTool.serialPort.BytesToRead == 15 ? "" : null);
                Ui.Run(SerialTool.ReadMessage).Wait();
                // Only the complete first frame applies: item 0x51 with value 7.
                Assert.Equal("7", CommonEntity.Instance.SPD_R_MAX);
                pty.Write(frames.Skip(15).ToArray());
                Ui.WaitFor(() => SerialTool.serialPort.BytesToRead == 10 ? "" : null);
                Ui.Run(SerialTool.ReadMessage).Wait();
                // Once the second frame is complete, item 0x50 with 0x2A is applied as 42.
                Assert.Equal("42", CommonEntity.Instance.SPD_R_MIN);
                SerialTool.SafeCloseSerialPort();
            }
        }

        [Fact]
        public void PageEditsCheckStoreAndMarkTheTable()
        {
            SetEntity();
            StartupForm.isChinese = true;
            // This unshown NormalForm only fills configList with zeroed rows; no grid is built,
            // since its Load never runs.
            Ui.Run(() => new NormalForm()).Wait();
            // Known Totals make the bits each edit replaces visible.
            SerialTool.configList[14].Total = "0x12345678";
            SerialTool.configList[7].Total = "0xAABBCCDD";
            SerialTool.configList[10].Total = "0xABC12345";
            var ui = Ui.Run(() =>
            {
                var table = new NormalForm();
                // The shown table builds the static grid that the page marks.
                table.Show();
                var shown = new ResistanceCommonForm();
                // A second, unshown page exists here too; the Leave checks below rely on each
                // handler still running once.
                new ResistanceCommonForm();
                Application.Run(shown);
                table.Close();
            });
            var page = Ui.Find<ResistanceCommonForm>();
            // A filled comboBox2 shows the page has loaded its values.
            Ui.WaitFor(() => Ui.On(page, () => page.comboBox2.Items.Count > 0 ? "" : null));
            Assert.Equal("100", Ui.On(page, () => page.textBox2.Text));
            Ui.On(page, () =>
            {
                // Leave is raised by hand, since no focus moves in the test.
                page.comboBox1.SelectedIndex = 3;
                Ui.Leave(page.comboBox1);
                page.comboBox2.SelectedIndex = 15;
                Ui.Leave(page.comboBox2);
                page.textBox8.Text = "60";
                Ui.Leave(page.textBox8);
                page.textBox2.Text = "200";
                Ui.Leave(page.textBox2);
            });
            var rows = SerialTool.configList;
            // Index 3 becomes row 14's top byte, and index 15 becomes row 7's low byte. Row 10
            // keeps its bits above the low 20 and takes GetVACTUAL(60) below them. textBox2 stores
            // 200 into SPD_R_MIN.
            Assert.Equal(new[] { "0x03345678", "0x03", "0xAABBCC0F", "0x0F", $"0x{0xABC00000 | (uint)Utils.GetVACTUAL(60):X8}", "200" },
                new[] { rows[14].Total, rows[14].Highh, rows[7].Total, rows[7].Lowl, rows[10].Total, CommonEntity.Instance.SPD_R_MIN });
            // Each edited cell is yellow, while row 14's untouched Lowl keeps no colour.
            Assert.Equal(new[] { Color.Yellow, Color.Yellow, Color.Yellow, Color.Empty },
                Ui.On(page, () => new[] { (14, 6), (7, 12), (10, 4), (14, 12) }.Select(cell => NormalForm.dataGridView1.Rows[cell.Item1].Cells[cell.Item2].Style.BackColor).ToArray()));

            Ui.On(page, () => page.textBox2.Text = "20");
            // BeginInvoke keeps the test thread free to answer the box that Leave shows; On would
            // block until the box closed.
            page.BeginInvoke(new Action(() => Ui.Leave(page.textBox2)));
            Assert.Equal("SPD_R_MIN Input data out of range.", Ui.AnswerBox());
            Assert.Equal("200", CommonEntity.Instance.SPD_R_MIN);
            // Each Leave handler runs once: a second run would store the reset box.
            Ui.On(page, () => page.textBox4.Text = "400");
            // 400 is above MAX_SPD 300, so it is refused.
            page.BeginInvoke(new Action(() => Ui.Leave(page.textBox4)));
            Assert.Equal("最小速度不能大于最大速度", Ui.AnswerBox());
            Ui.On(page, page.Close);
            Assert.True(ui.Wait(10000));
            // MIN_SPD still holds the 60 that textBox8 stored earlier.
            Assert.Equal("60", CommonEntity.Instance.MIN_SPD);

            // So also after the step page is refreshed.
            ui = Ui.Run(() => Application.Run(new StepCommonForm()));
            var step = Ui.Find<StepCommonForm>();
            // textBox1's range is 0.00-2.00, so 3 is refused after the refresh.
            Ui.On(step, () => { step.RefreshCurrentActiveForm(); step.textBox1.Text = "3"; });
            step.BeginInvoke(new Action(() => Ui.Leave(step.textBox1)));
            Assert.Equal("STANDBY_CURRENT  data range is incorrect. The range should be 0.00-2.00", Ui.AnswerBox());
            Ui.On(step, step.Close);
            Assert.True(ui.Wait(10000));
            Assert.Equal("450", CommonEntity.Instance.PWM_VAL);
        }

        [Fact]
        public void SaveWritesTheEditsToTheDevice()
        {
            using (var device = new Device("--type 3 --brush 1"))
            {
                var (ui, main, page) = Connect("zh-CN", "VoltageCommonForm");
                var voltage = (VoltageCommonForm)page;
                Ui.On(main, () =>
                {
                    // "2" is stored as SPD_V_MIN. Save scales it by 1000, giving 0x07D0 for item
                    // 0x30.
                    voltage.textBox2.Text = "2";
                    Ui.Leave(voltage.textBox2);
                    // Index 5 replaces the top byte of register 0x6C, so the device's 0x04000053
                    // becomes 0x05000053.
                    voltage.comboBox1.SelectedIndex = 5;
                    Ui.Leave(voltage.comboBox1);
                });
                var save = (Button)Ui.On(main, () => main.Controls.Find("saveButton", true)[0]);
                main.BeginInvoke(new Action(save.PerformClick));
                Assert.Equal("保存成功", Ui.AnswerBox());
                // The expected lines carry the frames the stub received, in hex.
                Assert.Contains("<- EC 03 30 00 00 07 D0", device.Printed);
                Assert.Contains("<- ED 03 6C 05 00 00 53", device.Printed);
                // After the commit is accepted, the status bar is expected to show the
                // user-configured text.
                Ui.WaitFor(() => Ui.On(main, () => MainForm.label5.Text) == "用户已配置" ? "" : null);
                Close(ui, main);
            }
        }

        [Fact]
        public void SaveSendsRegistersScaledItemsAndCommit()
        {
            using (var pty = new Pty())
            {
                Open(pty);
                // DeviceId goes into byte 1 of every frame Send builds.
                StartupForm.DeviceId = 5;
                SetEntity();
                var entity = CommonEntity.Instance;
                // An empty item must be skipped by SendItem.
                entity.CONSTANT_SPEED = "";
                // 50.0 / 100 × 32768 = 16384, and 10 V × 1000 = 10000.
                entity.MINPWMDuty = "50.0";
                entity.SPD_V_MAX = "10";
                Ui.Run(() => new NormalForm()).Wait();
                // Each Total carries its row index, so a register frame's value tells which row
                // was sent.
                for (int i = 0; i < SerialTool.configList.Count; i++) SerialTool.configList[i].Total = $"0x{0x11000000 + i:X8}";

                // MainForm's Load sends the read request; here no StartupForm runs first.
                var ui = Ui.Run(() => Application.Run(new MainForm()));
                var main = Ui.Find<MainForm>();
                Assert.Equal(new byte[] { 0xED, 0, 0, 0, 0, 0, 0, 0x0C }, pty.ReadUntil(0xED)[0]);
                Ui.On(main, () => ((Button)main.Controls.Find("saveButton", true)[0]).PerformClick());
                // This collects every frame up to and including the commit.
                var frames = pty.ReadUntil(0xEE);

                Assert.All(frames, frame => Assert.Equal(SerialTool.CalculateCRC(frame), frame[7]));
                Assert.All(frames, frame => Assert.Equal(5, frame[1]));
                var registers = frames.Where(frame => frame[0] == 0xED).ToList();
                // Registers go out in DownloadConfigByteAddr order.
                Assert.Equal(SerialTool.DownloadConfigByteAddr, registers.Select(frame => frame[2]));
                // Each register's value is the Total of the row where its address sits in
                // ByteAddr.
                Assert.Equal(registers.Select(frame => 0x11000000 + Array.IndexOf(SerialTool.ByteAddr, frame[2])), registers.Select(Value));
                var items = frames.Where(frame => frame[0] == 0xEC).ToDictionary(frame => frame[2], Value);
                // 0xF3 carries MIN_SPD 60 rpm as 4474 at subdivision 4; PWM_VAL and SPD_R_MIN are
                // sent as stored.
                Assert.Equal(new[] { 450, 4474, 16384, 10000, 100 }, new byte[] { 0xF0, 0xF3, 0x20, 0x31, 0x50 }.Select(item => items[item]));
                Assert.False(items.ContainsKey(0x1E));
                Assert.Equal(0xEE, frames.Last()[0]);
                Close(ui, main);
            }
        }

        /// <summary>
        /// Bytes 3 to 6 form a big-endian 32-bit value.
        /// </summary>
        static int Value(byte[] frame) => frame[3] << 24 | frame[4] << 16 | frame[5] << 8 | frame[6];

        [Fact]
        public void SaveRepliesAreAnnounced()
        {
            // The mismatch message names this as the configuration's type, and the frame's device
            // byte 5 as the current type.
            MainForm.parsedDeviceName = "电压型";
            var ui = Ui.Run(() =>
            {
                // isChinese is flipped so that one commit reply is announced in each language.
                StartupForm.isChinese = false;
                SerialTool.ProcessingData(new byte[] { 0xEE, 0x03, 0, 0, 0, 0, 0, 0 });
                StartupForm.isChinese = true;
                SerialTool.ProcessingData(new byte[] { 0xEE, 0x03, 0, 0, 0, 0, 0, 0 });
                SerialTool.ProcessingData(new byte[] { 0xEF, 0x05, 0xF4, 0, 0, 0, 0, 0 });
                // On a failure reply, byte 3 is appended to the message as the code.
                SerialTool.ProcessingData(new byte[] { 0xEF, 0x03, 0x00, 0x07, 0, 0, 0, 0 });
            });
            // Each ProcessingData call shows a modal box that blocks the UI thread, so the boxes
            // are answered in call order.
            Assert.Equal("save success", Ui.AnswerBox());
            Assert.Equal("保存成功", Ui.AnswerBox());
            Assert.Equal("设备类型不匹配,当前设备类型是：电阻型配置文件设备类型是：电压型", Ui.AnswerBox());
            Assert.Equal("保存配置信息失败,7", Ui.AnswerBox());
            Assert.True(ui.Wait(10000));
        }

        [Fact]
        public void ClosingClosesThePortAndEnds()
        {
            using (new Device("--type 1"))
            {
                var (ui, main, page) = Connect("zh-CN", "StepCommonForm");
                var port = SerialTool.serialPort;
                Close(ui, main);
                Assert.False(port.IsOpen);
                // Closing also clears the shared field, so a later start opens a new port.
                Assert.Null(SerialTool.serialPort);
            }
        }

        [Fact]
        public void ProcessingDataAppliesEachFrameType()
        {
            Ui.Run(() => new NormalForm()).Wait();
            // Address 0x6C updates row 14: Total from bytes 3 to 6, and each byte in its own
            // column.
            SerialTool.ProcessingData(new byte[] { 0xED, 0x03, 0x6C, 0x80, 0x00, 0x00, 0x01, 0 });
            Assert.Equal(new[] { "0x80000001", "0x80", "0x00", "0x00", "0x01" },
                new[] { SerialTool.configList[14].Total, SerialTool.configList[14].Highh, SerialTool.configList[14].Highl, SerialTool.configList[14].Lowh, SerialTool.configList[14].Lowl });

            SerialTool.ProcessingData(new byte[] { 0xEC, 0x03, 0xF1, 0, 0, 0, 4, 0 });
            // 0x117A is 4474, which reads back as 60 rpm at subdivision 4.
            SerialTool.ProcessingData(new byte[] { 0xEC, 0x03, 0xF3, 0, 0, 0x11, 0x7A, 0 });
            // Only the low 16 bits are kept: 0x5678 is 22136.
            SerialTool.ProcessingData(new byte[] { 0xEC, 0x03, 0xF0, 0x12, 0x34, 0x56, 0x78, 0 });
            // 0x4000 is 16384, which is 50.0 percent of 32768.
            SerialTool.ProcessingData(new byte[] { 0xEC, 0x03, 0x20, 0, 0, 0x40, 0x00, 0 });
            // 0x0DAC is 3500, expected as "3" volts.
            SerialTool.ProcessingData(new byte[] { 0xEC, 0x03, 0x30, 0, 0, 0x0D, 0xAC, 0 });
            // A 0xFB frame sets BrushState from byte 2.
            SerialTool.ProcessingData(new byte[] { 0xFB, 0x03, 0x02, 0, 0, 0, 0, 0 });
            var entity = CommonEntity.Instance;
            // F1 follows the current culture's decimal separator, as ProcessingData's text does.
            Assert.Equal(new[] { "4", "60", "22136", 50.0.ToString("F1"), "3" },
                new[] { entity.SUBDIVISION, entity.MIN_SPD, entity.PWM_VAL, entity.MINPWMDuty, entity.SPD_V_MIN });
            Assert.Equal(2, StartupForm.BrushState);
        }

        [Fact]
        public void ValidationRulesHoldTheirBounds()
        {
            // Both bounds are inclusive, and a decimal or empty text is no integer.
            Assert.True(CommonComponent.IntRangeValidation("10", 0, 10));
            Assert.False(CommonComponent.IntRangeValidation("11", 0, 10));
            Assert.False(CommonComponent.IntRangeValidation("1.5", 0, 10));
            Assert.False(CommonComponent.IntRangeValidation("", 0, 10));
            // The float text is written in the current culture, so it parses the same way.
            Assert.True(CommonComponent.FloatRangeValidation(1.5f.ToString(), 0, 2));
            Assert.False(CommonComponent.FloatRangeValidation("2.5", 0, 2));
            Assert.False(CommonComponent.NotEmptyValidation("  "));
        }

        [Fact]
        public void SpeedBoxesRefuseCrossedLimits()
        {
            SetEntity();
            StartupForm.isChinese = true;
            // The gear limits are set so their unchanged values can be checked afterwards.
            CommonEntity.Instance.LOW_GEAR_MAX_SPD = CommonEntity.Instance.HIGH_GEAR_MAX_SPD = "300";
            TextBox min = null, max = null, acceleration = null;
            VoltageCommonForm voltage = null;
            var ui = Ui.Run(() =>
            {
                min = new TextBox { Text = "400" };
                max = new TextBox { Text = "50" };
                acceleration = new TextBox { Text = "0" };
                // 400 exceeds MAX_SPD 300, and 50 is below MIN_SPD 60; both are refused and their
                // boxes reset.
                CommonComponent.MinSpeedLeave(min, EventArgs.Empty, box => "0");
                CommonComponent.MaxSpeedLeave(max, EventArgs.Empty);
                // A zero time is refused and the box is emptied.
                CommonComponent.AccelerationLeave(acceleration, EventArgs.Empty);
                // Decimals pass the key filter but are no whole speeds or times.
                acceleration.Text = "1.5";
                CommonComponent.AccelerationLeave(acceleration, EventArgs.Empty);
                // The voltage page's textBox5 and textBox6 take whole speeds, so 2.5 and 3.5 are
                // refused and reset to 0.
                voltage = new VoltageCommonForm();
                voltage.textBox5.Text = "2.5";
                Ui.Leave(voltage.textBox5);
                voltage.textBox6.Text = "3.5";
                Ui.Leave(voltage.textBox6);
            });
            // Each refusal's modal box blocks the UI thread until it is answered, so the texts
            // arrive in call order.
            Assert.Equal("最小速度不能大于最大速度", Ui.AnswerBox());
            Assert.Equal("最大速度不能小于最小速度", Ui.AnswerBox());
            Assert.Equal("加速时间不能为空或0", Ui.AnswerBox());
            Assert.Equal("加速度必须是整数", Ui.AnswerBox());
            Assert.Equal("最大速度必须是整数", Ui.AnswerBox());
            Assert.Equal("最大速度必须是整数", Ui.AnswerBox());
            Assert.True(ui.Wait(10000));
            // None of the refused inputs reached the entity, which keeps the values SetEntity and
            // the gear line gave it.
            Assert.Equal(new[] { "0", "0", "", "0", "0", "60", "300", "100", "300", "300" },
                new[] { min.Text, max.Text, acceleration.Text, voltage.textBox5.Text, voltage.textBox6.Text, CommonEntity.Instance.MIN_SPD, CommonEntity.Instance.MAX_SPD,
                    CommonEntity.Instance.acceleration, CommonEntity.Instance.LOW_GEAR_MAX_SPD, CommonEntity.Instance.HIGH_GEAR_MAX_SPD });

            // Either speed may be set first: an unset other bound does not stop it.
            CommonEntity.Instance.MAX_SPD = "";
            Ui.Run(() => CommonComponent.MinSpeedLeave(new TextBox { Text = "50" }, EventArgs.Empty, box => "0")).Wait();
            Assert.Equal("50", CommonEntity.Instance.MIN_SPD);
            CommonEntity.Instance.MIN_SPD = "";
            Ui.Run(() => CommonComponent.MaxSpeedLeave(new TextBox { Text = "250" }, EventArgs.Empty)).Wait();
            Assert.Equal("250", CommonEntity.Instance.MAX_SPD);
        }

        [Fact]
        public void SpeedConversionsFollowTheSubdivision()
        {
            SetEntity();
            Assert.Equal(16, Utils.GetSUBDIVISION("4"));
            // An unknown subdivision text falls back to 256.
            Assert.Equal(256, Utils.GetSUBDIVISION("x"));
            Assert.Equal(4474, Utils.GetVACTUAL(60));
            Assert.Equal(60, Utils.GetRpm(4474));
            // 22370 is GetVACTUAL(300), five times 4474. The expected acceleration is the span
            // from MIN_SPD to MAX_SPD divided by 10.
            Assert.Equal((22370 - 4474) / 10, Utils.GetAcceleration(10));
            CommonEntity.Instance.SUBDIVISION = "8";
            // Subdivision "8" gives 280, about a sixteenth of the 4474 that "4" gives.
            Assert.Equal(280, Utils.GetVACTUAL(60));
        }
    }
}
