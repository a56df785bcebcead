/*
 * Computes a Modbus CRC16 over the bytes parsed from a hex string and returns it as four hex
 * digits.
 */
using System;

namespace JalsaTo
{
    public class CRC
    {
        // Modbus CRC16，返回4位16进制字符串，低字节在前，可直接接在命令后面
        public static string ToModbusCRC16(string hex)
        {
            int crc = 0xFFFF;
            foreach (byte b in FormatConvert.StrToHexByte(hex))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    // The check uses the reflected polynomial 0xA001: shift right, then XOR
                    // whenever the bit shifted out was 1.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return (crc & 0xFF).ToString("X2") + (crc >> 8).ToString("X2");
        }
    }
}
