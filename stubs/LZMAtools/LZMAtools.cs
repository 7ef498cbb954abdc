// Stand-in for the LZMAtools helper (7-Zip SDK LZMA on byte arrays), handing on to SharpCompress's
// LZMA. Layout of the 7-Zip SDK's .lzma form: 5 property bytes, the uncompressed length as an
// 8-byte little-endian integer, then the compressed data.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

/// <summary>Compresses and decompresses byte arrays in the .lzma layout.</summary>
public static class LZMAtools
{
    private const int PropertiesSize = 5;
    private const int HeaderSize = PropertiesSize + 8;

    public static byte[] CompressByteArrayToLZMAByteArray(byte[] inputBytes)
    {
        using (var output = new MemoryStream())
        {
            // Header room first; the properties are known once the encoder exists. No end marker:
            // the length in the header tells where the data ends.
            output.Write(new byte[HeaderSize], 0, HeaderSize);
            byte[] properties;
            using (var encoder = new LzmaStream(new LzmaEncoderProperties(false), false, output))
            {
                properties = encoder.Properties;
                encoder.Write(inputBytes, 0, inputBytes.Length);
            }

            byte[] result = output.ToArray();
            Array.Copy(properties, 0, result, 0, PropertiesSize);
            WriteInt64LittleEndian(result, PropertiesSize, inputBytes.Length);
            return result;
        }
    }

    public static byte[] DecompressLZMAByteArrayToByteArray(byte[] inputBytes)
    {
        if (inputBytes == null || inputBytes.Length < HeaderSize)
        {
            throw new InvalidDataException("LZMA data is shorter than its header.");
        }

        var properties = new byte[PropertiesSize];
        Array.Copy(inputBytes, 0, properties, 0, PropertiesSize);
        long outputSize = ReadInt64LittleEndian(inputBytes, PropertiesSize);
        long inputSize = inputBytes.Length - HeaderSize;
        if (outputSize == 0)
        {
            return new byte[0];
        }

        using (var input = new MemoryStream(inputBytes, HeaderSize, (int) inputSize))
        using (var decoder = new LzmaStream(properties, input, inputSize, outputSize))
        using (var output = new MemoryStream())
        {
            // A length of -1 means "unknown": the data then ends with an end marker.
            decoder.CopyTo(output);
            return output.ToArray();
        }
    }

    private static void WriteInt64LittleEndian(byte[] buffer, int offset, long value)
    {
        for (int i = 0; i < 8; i++)
        {
            buffer[offset + i] = (byte) (value >> (8 * i));
        }
    }

    private static long ReadInt64LittleEndian(byte[] buffer, int offset)
    {
        long value = 0;
        for (int i = 0; i < 8; i++)
        {
            value |= (long) buffer[offset + i] << (8 * i);
        }

        return value;
    }
}
