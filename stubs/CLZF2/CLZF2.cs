// Stand-in for the CLZF2 compressor (global namespace): real LZF compression and decompression (the public-domain LZF format), written here.
using System;
using System.IO;

/// <summary>
/// LZF: a stream of runs. A control byte below 32 starts a run of (control + 1) literal bytes.
/// Otherwise its top 3 bits hold the match length minus 2 (7 means a length byte follows and is
/// added) and its low 5 bits, with the next byte, the distance back minus 1.
/// </summary>
public static class CLZF2
{
    private const int HashLog = 14;
    private const int HashSize = 1 << HashLog;
    private const int MaxLiteral = 1 << 5;        // 32 bytes per literal run
    private const int MaxOffset = 1 << 13;        // 8192 bytes back
    private const int MaxReference = (1 << 8) + (1 << 3); // 264 bytes per match

    public static byte[] Compress(byte[] inputBytes)
    {
        if (inputBytes == null)
        {
            throw new ArgumentNullException("inputBytes");
        }

        int length = inputBytes.Length;
        // Worst case: one control byte per 32 literals.
        byte[] output = new byte[length + length / MaxLiteral + 2];
        int outPos = 0;
        int[] table = new int[HashSize];
        for (int i = 0; i < HashSize; i++)
        {
            table[i] = -1;
        }

        int literalStart = 0;
        int pos = 0;
        while (pos + 2 < length)
        {
            int hash = Hash(inputBytes, pos);
            int candidate = table[hash];
            table[hash] = pos;

            int offset = pos - candidate - 1;
            if (candidate >= 0 && offset < MaxOffset &&
                inputBytes[candidate] == inputBytes[pos] &&
                inputBytes[candidate + 1] == inputBytes[pos + 1] &&
                inputBytes[candidate + 2] == inputBytes[pos + 2])
            {
                int maxLength = Math.Min(MaxReference, length - pos);
                int matchLength = 3;
                while (matchLength < maxLength && inputBytes[candidate + matchLength] == inputBytes[pos + matchLength])
                {
                    matchLength++;
                }

                outPos = WriteLiterals(inputBytes, literalStart, pos, output, outPos);

                int lengthCode = matchLength - 2;
                if (lengthCode < 7)
                {
                    output[outPos++] = (byte)((lengthCode << 5) | (offset >> 8));
                }
                else
                {
                    output[outPos++] = (byte)((7 << 5) | (offset >> 8));
                    output[outPos++] = (byte)(lengthCode - 7);
                }
                output[outPos++] = (byte)(offset & 0xff);

                // Index the positions inside the match so later data can refer to them.
                int end = pos + matchLength;
                for (int p = pos + 1; p < end && p + 2 < length; p++)
                {
                    table[Hash(inputBytes, p)] = p;
                }
                pos = end;
                literalStart = pos;
            }
            else
            {
                pos++;
            }
        }

        outPos = WriteLiterals(inputBytes, literalStart, length, output, outPos);

        byte[] result = new byte[outPos];
        Buffer.BlockCopy(output, 0, result, 0, outPos);
        return result;
    }

    public static byte[] Decompress(byte[] inputBytes)
    {
        if (inputBytes == null)
        {
            throw new ArgumentNullException("inputBytes");
        }

        byte[] output = new byte[Math.Max(16, inputBytes.Length * 2)];
        int outPos = 0;
        int pos = 0;
        while (pos < inputBytes.Length)
        {
            int control = inputBytes[pos++];
            if (control < MaxLiteral)
            {
                int count = control + 1;
                if (pos + count > inputBytes.Length)
                {
                    throw new InvalidDataException("LZF data ends inside a literal run.");
                }
                EnsureCapacity(ref output, outPos + count);
                Buffer.BlockCopy(inputBytes, pos, output, outPos, count);
                pos += count;
                outPos += count;
            }
            else
            {
                int matchLength = control >> 5;
                if (matchLength == 7)
                {
                    if (pos >= inputBytes.Length)
                    {
                        throw new InvalidDataException("LZF data ends inside a back reference.");
                    }
                    matchLength += inputBytes[pos++];
                }
                matchLength += 2;

                if (pos >= inputBytes.Length)
                {
                    throw new InvalidDataException("LZF data ends inside a back reference.");
                }
                int from = outPos - ((control & 0x1f) << 8) - inputBytes[pos++] - 1;
                if (from < 0)
                {
                    throw new InvalidDataException("LZF back reference points before the start of the data.");
                }

                EnsureCapacity(ref output, outPos + matchLength);
                // Byte by byte: a match may overlap the bytes it is producing.
                for (int i = 0; i < matchLength; i++)
                {
                    output[outPos++] = output[from++];
                }
            }
        }

        byte[] result = new byte[outPos];
        Buffer.BlockCopy(output, 0, result, 0, outPos);
        return result;
    }

    /// <summary>
    /// This hash differs from the library's, so the same input can compress to other bytes than the
    /// library gives; the format is the same LZF.
    /// </summary>
    private static int Hash(byte[] data, int pos)
    {
        uint v = (uint)((data[pos] << 16) | (data[pos + 1] << 8) | data[pos + 2]);
        return (int)(unchecked(v * 2654435761u) >> (32 - HashLog));
    }

    private static int WriteLiterals(byte[] input, int start, int end, byte[] output, int outPos)
    {
        while (start < end)
        {
            int count = Math.Min(MaxLiteral, end - start);
            output[outPos++] = (byte)(count - 1);
            Buffer.BlockCopy(input, start, output, outPos, count);
            outPos += count;
            start += count;
        }
        return outPos;
    }

    private static void EnsureCapacity(ref byte[] buffer, int needed)
    {
        if (needed <= buffer.Length)
        {
            return;
        }
        int size = buffer.Length;
        while (size < needed)
        {
            size *= 2;
        }
        Array.Resize(ref buffer, size);
    }
}
