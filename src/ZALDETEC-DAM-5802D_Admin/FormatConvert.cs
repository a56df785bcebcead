/*
 * Parses hex text into a byte array, which the CRC routine uses as its input.
 */
using System;

namespace JalsaTo
{
    public class FormatConvert
    {
        // 16进制字符串转字节数组
        public static byte[] StrToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            // Integer division drops an odd trailing digit: "0A 1" becomes "0A1" and yields the
            // single byte 0x0A.
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }
    }
}
