/*
 * Sends and receives fixed-layout byte frames over one shared serial port. Bytes 0 to 6 of a frame
 * are covered by an 8-bit CRC stored in byte 7. SendMessage fills in that CRC and opens the port
 * on first use. ReadMessage drains whatever is buffered and checks the CRC only for frames whose
 * first byte is 0xEF. SerialPortConfig must be applied, and a port name set elsewhere, before the
 * first send.
 */
using System.IO.Ports;

namespace FactoryApplication
{
    internal class SerialTool
    {
        /// <summary>
        /// This single static port is used by every caller; volatile only affects how the reference
        /// is read, not access to the port itself.
        /// </summary>
        public static volatile SerialPort serialPort = new SerialPort();

        private static readonly int timeout = 6000;

        // 计算CRC
        public static byte CalculateCRC(byte[] message)
        {
            byte crc = 0x00;

            // Only the first 7 bytes are covered, so a message must have at least 7 bytes.
            // Starting from 0, bytes of all zeros give a CRC of 0.
            for (int i = 0; i < 7; i++)
            {
                crc ^= message[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x80) != 0)   // 最高位是1
                    {
                        // The shift is processed most significant bit first. For example, crc 0x80
                        // shifts to 0x100, XOR with 0x31 gives 0x131, and the byte cast keeps
                        // 0x31.
                        crc = (byte)((crc << 1) ^ 0x31);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return crc;
        }

        // 串口初始化
        public static void SerialPortConfig(SerialPort serial)
        {
            serial.BaudRate = 19200;
            serial.DataBits = 8;
            serial.StopBits = StopBits.One;
            serial.Parity = Parity.None;
            // Six seconds is the limit for Read and Write calls that block.
            serial.ReadTimeout = timeout;
            serial.WriteTimeout = timeout;
        }

        // 发送消息
        public static void SendMessage(byte[] message)
        {
            if (!(serialPort.IsOpen))
                serialPort.Open();

            try
            {
                byte crc = CalculateCRC(message);
                // This writes into the caller's array, which must be at least 8 bytes long.
                message[7] = crc;
                serialPort.Write(message, 0, message.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error with port {serialPort.PortName}: {ex.Message}");
                throw;
            }
        }

        public static byte[] ReadMessage()
        {
            try
            {
                // Reads only what has already arrived, without waiting. If nothing is buffered,
                // indexing the empty array throws, and the catch returns an empty array.
                int bytesToRead = serialPort.BytesToRead;
                byte[] responseData = new byte[bytesToRead];
                serialPort.Read(responseData, 0, bytesToRead);

                #region 头标校验
                if (responseData[0] == 0XEF)
                {
                    byte newCRC = CalculateCRC(responseData);
                    // A checked frame needs at least 8 bytes, and a CRC mismatch returns an empty
                    // array rather than throwing.
                    if (newCRC != responseData[7]) return Array.Empty<byte>();
                }
                #endregion

                return responseData;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error with port {serialPort.PortName}: {ex.Message}");
                // An empty array covers every failure here, so callers check its length instead of
                // catching exceptions.
                return Array.Empty<byte>();
            }
        }
    }
}
