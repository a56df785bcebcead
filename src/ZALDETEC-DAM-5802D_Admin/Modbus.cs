/*
 * Writes raw bytes to a serial port and reads back a reply of an expected length, returning
 * whatever arrived before the timeouts ran out.
 */
using System;
using System.IO.Ports;

namespace JalsaTo
{
    public class Modbus
    {
        public void sendData(SerialPort serialPort, byte[] data, int offset)
        {
            // Sends everything from offset to the end of the array.
            serialPort.Write(data, offset, data.Length - offset);
        }

        // 接收到len个字节，或等待超时（开始500ms，字节之间50ms）后返回收到的数据
        public byte[] revData(SerialPort serialPort, int len)
        {
            byte[] buffer = new byte[len];
            int count = 0;
            serialPort.ReadTimeout = 500;
            try
            {
                while (count < len)
                {
                    count += serialPort.Read(buffer, count, len - count);
                    // Once data starts arriving, a shorter timeout ends the read quickly if the
                    // reply stalls.
                    serialPort.ReadTimeout = 50;
                }
            }
            catch (TimeoutException)
            {
            }
            // Trims the buffer to the bytes actually received, so a silent device yields an empty
            // array.
            Array.Resize(ref buffer, count);
            return buffer;
        }
    }
}
