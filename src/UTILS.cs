/*
 * Writes and reads shorts, ints, single bytes and UTF-8 text at an offset in a byte buffer, and
 * joins values into a log line. The plain variants use the machine byte order of BitConverter; the
 * _C variants use network (big-endian) order. Each setter returns the offset just past what it
 * wrote, so calls can chain.
 */
using System.Net;
using System;
using System.Text;

/*
 * Utils
*/
public static class UTILS
{
    /*
     *  Little-endian format
     */
    //设置buf short数据
    public static int SetShort(byte[] buf, int index, short sValue)
    {
        Array.Copy(BitConverter.GetBytes(sValue), 0, buf, index, 2);
        return index + 2;
    }

    /*
     *  Big-endian format
     */ 
    public static int SetShort_C(byte[] buf, int index, short sValue)
    {
        // Converting to network order first puts the high byte first in buf, so 0x0102 is stored
        // as 0x01 then 0x02.
        short value = IPAddress.HostToNetworkOrder(sValue);
        Array.Copy(BitConverter.GetBytes(value), 0, buf, index, 2);
        return index + 2;
    }

    /*
     *  Little-endian format
     */
    //设置buf long数据
    public static int SetLong(byte[] buf, int index, int lValue)
    {
        Array.Copy(BitConverter.GetBytes(lValue), 0, buf, index, 4);
        return index + 4;
    }
    /*
     *  Big-endian format
     */ 
    public static int SetLong_C(byte[] buf, int index, int lValue)
    {
        int value = IPAddress.HostToNetworkOrder(lValue);
        Array.Copy(BitConverter.GetBytes(value), 0, buf, index, 4);
        return index + 4;
    }

    //设置buf byte数据
    public static int SetByte(byte[] buf, int index, byte bValue)
    {
        buf[index] = bValue;
        return index + 1;
    }

    //设置buf String数据
    public static int SetString(byte[] buf, int index, string aStr)
    {
        // Writes only the UTF-8 bytes, with no length or terminator, and returns index plus the
        // byte count, which exceeds aStr.Length for non-ASCII text: "é" advances the index by 2.
        return index + Encoding.UTF8.GetBytes(aStr, 0, aStr.Length, buf, index);
    }

    // buf小端到short
    public static short GetShort(byte[] buf, int index)
    {
        return (BitConverter.ToInt16(buf, index));
    }

    // buf小端到int
    public static int GetLong(byte[] buf, int index)
    {
        return (BitConverter.ToInt32(buf, index));
    }


    //从buffer获取数据 short
    public static short GetShort_C(byte[] buf, int index)
    {
        return IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buf, index));
    }
    //从buffer获取数据 int
    public static int GetLong_C(byte[] buf, int index)
    {
        return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, index));
    }

    //打印log
    public static void Log(params object[] list)
    {
        if (list.Length == 0)
            return;

        // 组合字符串
        string log = "" + list[0];
        for (int i = 1; i < list.Length; i++)
        {
            log += " " + list[i];
        }
        UnityEngine.Debug.Log(log);
    }
}
