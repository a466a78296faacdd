using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Every reader takes the offset by ref and moves it past what it read, so reads must follow the
/// writer's field order exactly. Values use BitConverter's machine byte order, so both ends need
/// the same endianness.
/// </summary>
public static class SerializationHelpers
{
    /// <summary>
    /// Writes 12 bytes: x, y and z as 4-byte floats, in the order BytesToVector3 reads them.
    /// </summary>
    public static byte[] Vector3ToBytes(this Vector3 vec3)
    {
        /* ToArray is an extension from system, be careful when converting below to list */
        byte[] xBytes = BitConverter.GetBytes(vec3.x);
        byte[] yBytes = BitConverter.GetBytes(vec3.y);
        byte[] zBytes = BitConverter.GetBytes(vec3.z);

        return xBytes.Concat(yBytes).Concat(zBytes).ToArray();
    }

    /// <summary>
    /// Serializes the object to Bytes.
    /// </summary>
    /// <returns>The object to bytes.</returns>
    /// <param name="input">Input.</param>
    public static byte[] SerializeToBytes(this string input)
    {
        Encoding utf8 = Encoding.UTF8;
        // The prefix is the UTF-8 byte count, not the character count. For example, "é" gives
        // prefix 2 followed by 2 bytes.
        byte[] stringLength = BitConverter.GetBytes(utf8.GetByteCount(input));
        byte[] stringBytes = utf8.GetBytes(input);

        return stringLength.Concat(stringBytes).ToArray();
    }

    /// <summary>
    /// Bytes to int.
    /// </summary>
    /// <returns>The to int.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static int BytesToInt(this byte[] byteArray, ref int index)
    {
        int retVal = BitConverter.ToInt32(byteArray, index);
        index += sizeof(int);

        return retVal;
    }

    /// <summary>
    /// Bytes to float.
    /// </summary>
    /// <returns>The to float.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static float BytesToFloat(this byte[] byteArray, ref int index)
    {
        float retVal = BitConverter.ToSingle(byteArray, index);
        index += sizeof(float);

        return retVal;
    }

    /// <summary>
    /// Bytes to bool.
    /// </summary>
    /// <returns>The to bool.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static bool BytesToBool ( this byte[] byteArray, ref int index )
    {
        bool retVal = BitConverter.ToBoolean(byteArray, index);
        // Reads one byte, and any nonzero byte reads as true.
        index += sizeof(bool);

        return retVal;
    }

    /// <summary>
    /// Bytes to long.
    /// </summary>
    /// <returns>The to long.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static long BytesToLong ( this byte[] byteArray, ref int index )
    {
        long retVal = BitConverter.ToInt64(byteArray, index);
        index  += sizeof(long);

        return retVal;
    }    
    
    /// <summary>
    /// Bytes to Vector3.
    /// </summary>
    /// <returns>Vector3.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static Vector3 BytesToVector3(this byte[] byteArray, ref int index)
    {
        float x = BytesToFloat(byteArray, ref index);
        float y = BytesToFloat(byteArray, ref index);
        float z = BytesToFloat(byteArray, ref index);

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// return the deserialized string
    /// </summary>
    /// <returns>The from bytes.</returns>
    /// <param name="bytes">Bytes.</param>
    /// <param name="index">Index.</param>
    public static string DeserializeToString(this byte[] bytes, ref int bytesIndex)
    {
        Encoding utf8 = Encoding.UTF8;
        // Reads the 4-byte prefix that SerializeToBytes writes.
        int stringLength = BitConverter.ToInt32(bytes, bytesIndex);
        bytesIndex += sizeof(int); // we just read something from "bytes" 4 bytes ahead
        // A negative prefix, or one longer than the bytes left, throws ArgumentOutOfRangeException
        // before anything is allocated.
        CheckLengthPrefix(bytes, bytesIndex, stringLength, sizeof(byte));
        
        var stringBytes = new byte[stringLength];
        Array.Copy(bytes, bytesIndex, stringBytes, 0, stringLength);
        bytesIndex += stringLength;
        
        return utf8.GetString(stringBytes);
    }

    /// <summary>
    /// Colors to bytes.
    /// </summary>
    /// <returns>The to bytes.</returns>
    /// <param name="color">Color.</param>
    public static byte[] ColorToBytes(this Color color)
    {
        /* ToArray is an extension from system, be careful when converting below to list */
        byte[] rBytes = BitConverter.GetBytes(color.r);
        byte[] gBytes = BitConverter.GetBytes(color.g);
        byte[] bBytes = BitConverter.GetBytes(color.b);
        byte[] aBytes = BitConverter.GetBytes(color.a);

        // Writes 16 bytes in r, g, b, a order, matching BytesToColor.
        return rBytes.Concat(gBytes).Concat(bBytes).Concat(aBytes).ToArray();
    }

    /// <summary>
    /// Bytes to color.
    /// </summary>
    /// <returns>The to color.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static Color BytesToColor ( byte[] byteArray, ref int index )
    {
        float r = BytesToFloat(byteArray, ref index);
        float g = BytesToFloat(byteArray, ref index);
        float b = BytesToFloat(byteArray, ref index);
        float a = BytesToFloat(byteArray, ref index);
        
        return new Color(r, g, b, a);
    }

    /// <summary>
    /// Bytes to generic enum list.
    /// T must be an enum type
    /// </summary>
    /// <returns>The the enum list.</returns>
    /// <param name="byteArray">Byte array.</param>
    /// <param name="index">Index.</param>
    public static List<T> BytesToEnumList<T>(this byte[] byteArray, ref int index) where T : struct, IConvertible
    {
        if( !typeof(T).IsEnum )
        {
            throw new System.ArgumentException("T must be an enumerated type");
        }

        List<T> retVal = new List<T>();
    
        int count = BytesToInt(byteArray, ref index);
        // count elements of 4 bytes each must fit in what remains. For example, 10 bytes left
        // allows at most 2.
        CheckLengthPrefix(byteArray, index, count, sizeof(int));
        for ( int i = 0; i < count; ++i )
        {
            // Unboxing the int to T works only when T's underlying type is int. Otherwise it
            // throws InvalidCastException.
            retVal.Add((T)(object)BytesToInt(byteArray, ref index));
        }

        return retVal;
    }

    /// <summary>
    /// Enums to bytes.
    /// T must be an enum type
    /// </summary>
    /// <returns>The to bytes.</returns>
    /// <param name="list">List.</param>
    /// <param name="eType">E type.</param>
    public static byte[] EnumListToBytes<T>(this List<T> list) where T : struct, IConvertible
    {
        Type eType = typeof(T);

        if( eType.IsEnum == false )
        {
            // Unlike BytesToEnumList, which throws, this logs a warning and returns null for a
            // non-enum T.
            TORBENIADebug.LogWarningFormat("[SH:r] SerializationHelpers.EnumListToBytes : Type {0} is not an enum", typeof(T).ToString());
            return null;
        }

        List<byte> retVal = new List<byte>();
        // Layout is a 4-byte count followed by one 4-byte int per element.
        retVal.AddRange(BitConverter.GetBytes(list.Count));
        for ( int i = 0; i < list.Count; ++i )
        {
            // For an int-based enum this is its numeric value, which BytesToEnumList casts back.
            int intValue = list[i].GetHashCode();
            retVal.AddRange(BitConverter.GetBytes(intValue));
        }
        return retVal.ToArray();
    }
    
    public static List<int> BytesToIntList(this byte[] byteArray, ref int index)
    {
        List<int> retVal = new List<int>();
        
        int count = BytesToInt(byteArray, ref index);
        CheckLengthPrefix(byteArray, index, count, sizeof(int));
        for ( int i = 0; i < count; ++i )
        {
            retVal.Add(BytesToInt(byteArray, ref index));
        }
        
        return retVal;
    }
    
    public static byte[] IntListToBytes(this List<int> list)
    {
        List<byte> retVal = new List<byte>();
        retVal.AddRange(BitConverter.GetBytes(list.Count));
        for ( int i = 0; i < list.Count; ++i )
        {
            int intValue = list[i].GetHashCode();
            retVal.AddRange(BitConverter.GetBytes(intValue));
        }
        return retVal.ToArray();
    }
    
    public static byte[] DeserializeByteArray(this byte[] byteArray, ref int index)
    {
        List<byte> retList = new List<byte>();
        int length = BytesToInt(byteArray, ref index);
        CheckLengthPrefix(byteArray, index, length, sizeof(byte));
        for ( int i = 0; i < length; ++i)
        {
            // Indexes relative to the current offset. index itself moves once, after the loop.
            retList.Add(byteArray[index + i]);
        }
        index += length;
        return retList.ToArray();
    }
    
    public static byte[] SerializeByteArray(this byte[] byteSource)
    {
        List<byte> retVal = new List<byte>();
        retVal.AddRange(BitConverter.GetBytes(byteSource.Length));
        retVal.AddRange(byteSource);
        
        return retVal.ToArray();
    }

    /// <summary>
    /// Dividing the remaining length instead of multiplying count avoids int overflow for a huge
    /// count. The index check keeps that subtraction non-negative.
    /// </summary>
    private static void CheckLengthPrefix(byte[] byteArray, int index, int count, int elementSize)
    {
        if (count < 0 || index < 0 || index > byteArray.Length || count > (byteArray.Length - index) / elementSize)
        {
            throw new ArgumentOutOfRangeException("count", "Length prefix exceeds the remaining data.");
        }
    }

}
