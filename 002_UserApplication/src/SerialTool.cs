/*
 * Runs a serial link to a device that speaks in fixed 10-byte frames. Outgoing frames get a CRC in
 * byte 7, computed over bytes 0 to 6. Incoming bytes are read only as whole frames, checked
 * against that CRC and handed one by one to ProcessingData. ProcessingData chooses an action by
 * the first byte and writes the result into shared state: configList rows, CommonEntity.Instance
 * fields or StartupForm.BrushState, or shows a message box. All methods share the one static
 * serialPort; SendMessage opens it but never sets its parameters, so SerialPortConfig has to be
 * applied first. After SafeCloseSerialPort the field is null, so a new SerialPort must be assigned
 * before the next send or read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

namespace UserApplication;

class SerialTool
{
    /// <summary>
    /// The single port used by every method here; SafeCloseSerialPort disposes it and sets it to
    /// null.
    /// </summary>
    public static volatile SerialPort serialPort = new SerialPort();
    /// <summary>
    /// Milliseconds, applied by SerialPortConfig to both read and write timeouts.
    /// </summary>
    private static readonly int timeout = 6000;

    //下装配置寄存器地址
    public static string[] DownloadConfigAddr = new string[] { "0x00", "0x01", "0x03", "0x07", "0x10", "0x11", "0x13", "0x22", "0x6C", "0x70" };
    //下装配置寄存器字节型地址
    public static byte[] DownloadConfigByteAddr = new byte[] { 0x00, 0x01, 0x03, 0x07, 0x10, 0x11, 0x13, 0x22, 0x6C, 0x70 };
    /// <summary>
    /// Nineteen names, index-aligned with addrs and ByteAddr, so the name at index i belongs to the
    /// address at index i.
    /// </summary>
    public static string[] ConfigNames =
        {
         "GCONF(RW)",
         "GSTAT(R+WC)",
         "IFCNT(R)",
         "SLAVECONF(W)",
         "OTP_READ(R)",
         "IOIN(R)",
         "FACTORY_CONF(RW)",
         "IHOLD_IRUN(W)",
         "TPOWERDOWN(W)",
         "TSTEP(R)",
         "TPWMTHRS(W)",
         "VACTUAL(W)",
         "MSCNT(R)",
         "MSCURACT(R)",
         "CHOPCONF(RW)",
         "DRV_STATUS(R)",
         "PWMCONF(RW)",
         "PWM_SCALE(R)",
         "PWM_AUTO(R)"
        };
    /// <summary>
    /// Nineteen entries; ByteAddr holds the same addresses as bytes, and ProcessingData uses the
    /// position of a match in ByteAddr as the row index into configList.
    /// </summary>
    public static string[] addrs = new string[] { "0x00", "0x01", "0x02", "0x03", "0x05", "0x06", "0x07", "0x10", "0x11", "0x12", "0x13", "0x22", "0x6A", "0x6B", "0x6C", "0x6F", "0x70", "0x71", "0x72" };
    public static byte[] ByteAddr = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x05, 0x06, 0x07, 0x10, 0x11, 0x12, 0x13, 0x22, 0x6A, 0x6B, 0x6C, 0x6F, 0x70, 0x71, 0x72 };
    /// <summary>
    /// Rows are addressed by position, so the list must hold at least 19 rows in addrs order before
    /// a 0xED frame arrives; with fewer rows the indexer throws and ProcessingData shows the error
    /// instead.
    /// </summary>
    public static BindingList<Config> configList = new BindingList<Config>();
    /// <summary>
    /// Ten names, index-aligned with DownloadConfigAddr and DownloadConfigByteAddr.
    /// </summary>
    public static string[] DownloadConfigNames = new string[]
        {
         "GCONF(RW)",
         "GSTAT(R+WC)",
         "SLAVECONF(W)",
         "FACTORY_CONF(RW)",
         "IHOLD_IRUN(W)",
         "TPOWERDOWN(W)",
         "TPWMTHRS(W)",
         "VACTUAL(W)",
         "CHOPCONF(RW)",
         "PWMCONF(RW)"
        };
    /// <summary>
    /// Holds the same ten addresses, in the same order, as DownloadConfigAddr.
    /// </summary>
    public static string[] writeAndReadAddr = new string[]
        {
         "0x00",
         "0x01",
         "0x03",
         "0x07",
         "0x10",
         "0x11",
         "0x13",
         "0x22",
         "0x6C",
         "0x70"
        };
    /// <summary>
    /// CRC-8, MSB first, polynomial 0x31, start value 0, no final XOR, over bytes 0 to 6 only, so
    /// the array needs at least 7 bytes and bytes 7 onward never affect it. Example: a first byte
    /// of 0x01 is shifted up to 0x80 over seven rounds, and the eighth round gives 0x100 ^ 0x31,
    /// which is 0x31 after the byte cast.
    /// </summary>
    public static byte CalculateCRC(byte[] message)
    {
        byte crc = 0;
        for (int i = 0; i < 7; i++)
        {
            crc = (byte)(crc ^ message[i]);
            for (int j = 0; j < 8; j++)
            {
                if ((crc & 0x80) != 0)
                {
                    // The byte cast drops the bit shifted out of the top, keeping the value 8 bits
                    // wide.
                    crc = (byte)((crc << 1) ^ 0x31);
                }
                else
                {
                    crc = (byte)(crc << 1);
                }
            }
        }
        return crc;
    }


    /// <summary>
    /// Sets 19200 baud, 8 data bits, no parity and one stop bit, plus the timeouts. It does not set
    /// the port name and does not open the port.
    /// </summary>
    public static void SerialPortConfig(SerialPort serial)
    {
        serial.BaudRate = 19200;
        serial.DataBits = 8;
        serial.StopBits = StopBits.One;
        serial.Parity = Parity.None;
        serial.ReadTimeout = timeout;
        serial.WriteTimeout = timeout;
    }

    /// <summary>
    /// The caller's array is changed in place: byte 7 is overwritten with the CRC, so it must be at
    /// least 8 bytes long. All of the array is written, so a full frame is 10 bytes. Errors are
    /// shown in a message box and not rethrown.
    /// </summary>
    public static void SendMessage(byte[] message)
    {
        try
        {
            if (!serialPort.IsOpen)
            {
                serialPort.Open();
            }
            byte crc = CalculateCRC(message);
            message[7] = crc;
            serialPort.Write(message, 0, message.Length);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error with port " + serialPort.PortName + ": " + ex.Message);
            MessageBox.Show(ex.Message);
        }
    }
    public static void ReadMessage()
    {

        try
        {
            // Reads only the whole frames already buffered; the tail of a frame still in transit
            // stays buffered for the next call.
            int num = SerialTool.serialPort.BytesToRead / 10 * 10;
            // With fewer than 10 bytes waiting, num is 0 and nothing is read. With 25 bytes
            // waiting, 20 are read and 5 stay buffered.
            byte[] received = new byte[num];
            SerialTool.serialPort.Read(received, 0, num);

            // 调用函数进行拆分
            List<byte[]> messages = SplitArrayEveryTenBytes(received);

            // 输出拆分后的结果
            for (int i = 0; i < messages.Count; i++)
            {
                // Recomputes the CRC over bytes 0 to 6 and compares it with byte 7; bytes 8 and 9
                // are not checked.
                byte crc = SerialTool.CalculateCRC(messages[i]);
                //crc方不通过的话，就弹框提示
                if (messages[i][7] != crc)
                {
                    MessageBox.Show("Data crc check error");
                    // The first bad frame stops the loop. Frames after it in this batch have
                    // already left the port buffer, so they are dropped unprocessed.
                    break;
                }
                ProcessingData(messages[i]);
            }

            // Received is a multiple of 10, so this is true whenever at least one frame was read,
            // even if it failed the CRC.
            if (received.Length >= 8)
            {
                //读取寄存器数据解析
                NormalForm normalForm = new NormalForm();
                normalForm.ResetCellBackgrounds();
            }
        }
        catch (Exception ex)
        {
            // 捕获串口操作相关异常并输出信息
            Console.WriteLine("Error with port " + SerialTool.serialPort.PortName + ": " + ex.Message);
        }
    }

    //消息解析
    public static void ProcessingData(byte[] message)
    {
        try
        {
            // Byte 0 picks the frame type, byte 2 usually names the item, and bytes 3 to 6 carry a
            // big-endian value.
            if (message[0] == 0xFB)
            {   //恒温烙铁主色海绵湿度主动上报
                StartupForm.BrushState = message[2];
                // The brush state is always stored, but the display is refreshed only when both
                // labels exist.
                if (MainForm.label3 != null && MainForm.label4 != null)
                {
                    serialPortUpperComputer.LanguageHelper.ChangeBrushState();
                }
            }
            else if (message[0] == 0xED)
            {
                //XBC和SW上位机获取出厂配置项的值
                for (int i = 0; i < addrs.Length; i++)
                {
                    // A linear search of ByteAddr; a match at position i updates configList row i.
                    // An unknown address changes nothing.
                    if (message[2] == ByteAddr[i])
                    {
                        // Big-endian assembly: bytes 12 34 56 78 give 0x12345678. A top byte of
                        // 0x80 or more makes val negative, but X8 formatting still prints the same
                        // eight hex digits.
                        int val = (message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6]);
                        SerialTool.configList[i].Total = $"0x{val:X8}";
                        SerialTool.configList[i].Highh = $"0x{message[3]:X2}";
                        SerialTool.configList[i].Highl = $"0x{message[4]:X2}";
                        SerialTool.configList[i].Lowh = $"0x{message[5]:X2}";
                        SerialTool.configList[i].Lowl = $"0x{message[6]:X2}";
                    }
                }
            }
            else if (message[0] == 0xEC)
            {
                int intValue;
                double doubleValue;
                // Codes not listed below are ignored.
                switch (message[2])
                {   //速度模式主动上报 开始
                    case 0x1E:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.CONSTANT_SPEED = intValue.ToString();
                        break;
                    case 0xF0:  //当前ADC的值
                        // Only bytes 5 and 6 are used, as a 16-bit value; bytes 3 and 4 are
                        // ignored.
                        intValue = message[5] << 8 | message[6];
                        CommonEntity.Instance.PWM_VAL = intValue.ToString();
                        break;
                    case 0xF1:  //细分数
                        // Only the last byte is used, so values range from 0 to 255.
                        intValue = message[6];
                        CommonEntity.Instance.SUBDIVISION = intValue.ToString();
                        break;
                    case 0xF2:
                        intValue = message[6];
                        CommonEntity.Instance.STANDBY_CURRENT = intValue.ToString();
                        break;
                    case 0xF3:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.MIN_SPD = Utils.GetRpm(intValue).ToString();
                        break;
                    case 0xF4:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.MAX_SPD = Utils.GetRpm(intValue).ToString();
                        break;
                    case 0xF5:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.SPEED_MODE = Utils.GetRpm(intValue).ToString();
                        break;
                    case 0xF6:
                        intValue = message[5] << 8 | message[6];
                        CommonEntity.Instance.acceleration = intValue.ToString();
                        break;
                    case 0xF7:
                        intValue = message[5] << 8 | message[6];
                        CommonEntity.Instance.deceleration = intValue.ToString();
                        break;
                    case 0xF8:
                        intValue = message[6];
                        // Stored as a byte rather than as text like the other fields.
                        CommonEntity.Instance.DEFAULT_ROTATION = (byte)(intValue);
                        break;
                    //速度模式主动上报 结束
                    //PWM模式主动上报 开始
                    case 0x20:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        // Percent of 32768 with one decimal place: a value of 16384 shows as
                        // "50.0".
                        doubleValue = (intValue / 32768.0) * 100;
                        CommonEntity.Instance.MINPWMDuty = doubleValue.ToString("F1");
                        break;
                    case 0x21:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        doubleValue = (intValue / 32768.0) * 100;
                        CommonEntity.Instance.MAXPWMDuty = doubleValue.ToString("F1");
                        break;
                    //PWM模式主动上报 结束
                    //电压模式主动上报 开始
                    case 0x30:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        // Integer division truncates: 2500 becomes "2".
                        CommonEntity.Instance.SPD_V_MIN = (intValue / 1000).ToString();
                        break;
                    case 0x31:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.SPD_V_MAX = (intValue / 1000).ToString();
                        break;
                    case 0x32:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        // Converted through Utils.GetRpm before being stored as text, like the
                        // other speed items.
                        CommonEntity.Instance.LOW_GEAR_MAX_SPD = Utils.GetRpm(intValue).ToString();
                        break;
                    case 0x33:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.HIGH_GEAR_MAX_SPD = Utils.GetRpm(intValue).ToString();
                        break;
                    //电压模式主动上报 结束
                    //电流模式主动上报 开始
                    case 0x40:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.SPD_I_MIN = intValue.ToString();
                        break;
                    case 0x41:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.SPD_I_MAX = intValue.ToString();
                        break;
                    //电流模式主动上报 结束
                    //电阻模式主动上报 开始
                    case 0x50:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.SPD_R_MIN = intValue.ToString();
                        break;
                    case 0x51:
                        intValue = message[3] << 24 | message[4] << 16 | message[5] << 8 | message[6];
                        CommonEntity.Instance.SPD_R_MAX = intValue.ToString();
                        break;
                        //电阻模式主动上报 结束

                }
            }
            else if (message[0] == 0xEE)
            {
                // Picks the confirmation text by the interface language flag.
                if (StartupForm.isChinese)
                {
                    MessageBox.Show("保存成功");
                }
                else
                {
                    MessageBox.Show("save success");
                }
            }
            else if (message[0] == 0xEF)
            {
                // Byte 2 equal to 0xF4 means a device-type mismatch, and byte 1 is the device's
                // type id. Any other code shows byte 3 in decimal as the failure detail.
                if (message[2] == 0xF4)
                {
                    MessageBox.Show("设备类型不匹配,当前设备类型是：" + GetDeviceName(message[1]) + "配置文件设备类型是：" + MainForm.parsedDeviceName);
                }
                else
                {
                    MessageBox.Show("保存配置信息失败," + message[3].ToString());
                }
            }

        }
        catch (Exception ex)
        {
            // Any exception while decoding, such as a configList shorter than the address table,
            // is shown to the user and not rethrown.
            MessageBox.Show(ex.Message);
            Console.WriteLine(ex.Message);
        }
    }
    // 将接收到的数组拆分为长度为十的数组序列
    static List<byte[]> SplitArrayEveryTenBytes(byte[] data)
    {
        // Empty input returns an empty list. A length that is not a multiple of 10 throws;
        // ReadMessage always passes a multiple of 10.
        List<byte[]> result = new List<byte[]>();

        int segmentLength = 10;
        for (int startIndex = 0; startIndex < data.Length; startIndex += segmentLength)
        {
            if (data.Length - startIndex < segmentLength)
            {
                throw new InvalidOperationException("Data length is not sufficient for a complete segment.");
            }

            byte[] segment = new byte[segmentLength];
            Array.Copy(data, startIndex, segment, 0, segmentLength);
            result.Add(segment);
        }
        return result;
    }

    /// <summary>
    /// Maps ids 1 to 5 to device-type labels; any other id returns an empty string, which then
    /// appears blank in the mismatch message.
    /// </summary>
    public static string GetDeviceName(int id)
    {
        string DeviceType = "";

        switch (id)
        {
            case 1:
                DeviceType = "脉冲型";
                break;
            case 2:
                DeviceType = "PWM型";
                break;
            case 3:
                DeviceType = "电压型";
                break;
            case 4:
                DeviceType = "电流型";
                break;
            case 5:
                DeviceType = "电阻型";
                break;
            default:
                break;
        }
        return DeviceType;
    }
    private static readonly int HW_ADC_MAX_VALUE = 4096;
    private static readonly float HW_ADC_REF = 3.0f;

    public static void SafeCloseSerialPort()
    {
        try
        {
            // The null check allows a repeated call after the field has already been cleared.
            if (serialPort != null && serialPort.IsOpen)
            {
                // Buffered data in both directions is thrown away before closing, so unread frames
                // and unsent bytes are lost.
                serialPort.DiscardInBuffer();   // 清空输入缓冲区
                serialPort.DiscardOutBuffer();  // 清空输出缓冲区
                serialPort.Close();
                Console.WriteLine("串口已成功关闭");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                StartupForm.isChinese ? $"串口关闭失败：{ex.Message}" : $"Serial port close failed: {ex.Message}",
                "错误",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }
        finally
        {
            // Runs even when Close threw or the port was never open, so the port is always
            // disposed and the field is left null.
            serialPort?.Dispose(); // 确保释放资源
            serialPort = null;
        }
    }
}
/// <summary>
/// One row of the register table. Every property starts as an empty string rather than null.
/// ProcessingData fills Total and the four byte columns with hex text such as "0x12345678" and
/// "0x12".
/// </summary>
public class Config
{
    public string Name { get; set; }
    public string Empty1 { get; set; }
    public string Address { get; set; }
    public string Empty2 { get; set; }
    public string Total { get; set; }
    public string Empty3 { get; set; }
    public string Highh { get; set; }
    public string Empty4 { get; set; }
    public string Highl { get; set; }
    public string Empty5 { get; set; }
    public string Lowh { get; set; }
    public string Empty6 { get; set; }
    public string Lowl { get; set; }
    public Config()
    {
        Name = string.Empty;
        Empty1 = string.Empty;
        Address = string.Empty;
        Empty2 = string.Empty;
        Total = string.Empty;
        Empty3 = string.Empty;
        Highh = string.Empty;
        Empty4 = string.Empty;
        Highl = string.Empty;
        Empty5 = string.Empty;
        Lowh = string.Empty;
        Empty6 = string.Empty;
        Lowl = string.Empty;
    }
}
