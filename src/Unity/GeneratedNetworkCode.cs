/*
 * Writes and reads string arrays for UNET as a UInt16 count followed by each string in order. A
 * null array is written as count 0, so it reads back as an empty array, not null.
 */
using UnityEngine;
using UnityEngine.Networking;
namespace Unity{


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class GeneratedNetworkCode
{
    public static void _WriteArrayString_None(UnityEngine.Networking.NetworkWriter writer, string[] value)
    {
        if (value == null)
        {
            writer.Write((System.UInt16)0);
            return;
        }
        // The cast keeps only the low 16 bits of the length, so 65536 becomes 0.
        System.UInt16 length = (System.UInt16)value.Length;
        writer.Write(length);
        for (System.UInt16 i = 0; i < value.Length;i++)
        {
            writer.Write(value[i]);
        }
    }

    public static string[] _ReadArrayString_None(UnityEngine.Networking.NetworkReader reader)
    {
        System.UInt16 num = reader.ReadUInt16();
        if (num == 0)
            return new string[0];
        // Reading has to mirror the write order: the count first, then num strings.
        string[] value = new string[num];
        for (System.UInt16 i = 0; i < num;i++)
        {
            value[i] = reader.ReadString();
        }
        return value;
    }
}
}
