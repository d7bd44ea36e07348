/*
 * Reads a value of a chosen primitive type from a byte sequence at a given offset. LEndTo chooses
 * a branch by typeof(T). Single bytes are taken with ElementAt. Wider integers and bool are
 * decoded by BitConverter from an array copy of the sequence. The result goes through
 * Convert.ChangeType so it can be cast back to T, and any other T throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Extension
{
    public static class BufferExtension
    {
        /// <summary>
        /// Conversione standard del buffer
        /// </summary>
        public static T LEndTo<T>(this IEnumerable<byte> buffer)
        {
            // Reads from offset 0. The frame constructors use this to decode a two-byte buffer as
            // one ushort.
            return buffer.LEndTo<T>(0);
        }

        public static T LEndTo<T>(this IEnumerable<byte> buffer, int startByte)
        {
            T value;

            if (typeof(T) == typeof(sbyte))
            {
                // Convert.ChangeType gets a value already of type T, so it only boxes it for the
                // cast to T.
                value = (T)Convert.ChangeType(LittleEndToSByte(buffer, startByte), typeof(T));
            }
            else if (typeof(T) == typeof(byte))
            {
                value = (T)Convert.ChangeType(LittleEndToByte(buffer, startByte), typeof(T));
            }
            else if (typeof(T) == typeof(ushort))
            {
                // BitConverter uses the machine's byte order and throws if fewer than two bytes
                // remain from startByte. ToArray copies the whole sequence on each call.
                value = (T)Convert.ChangeType(BitConverter.ToUInt16(buffer.ToArray(), startByte), typeof(T));
            }
            else if (typeof(T) == typeof(short))
            {
                value = (T)Convert.ChangeType(BitConverter.ToInt16(buffer.ToArray(), startByte), typeof(T));
            }
            else if (typeof(T) == typeof(uint))
            {
                value = (T)Convert.ChangeType(BitConverter.ToUInt32(buffer.ToArray(), startByte), typeof(T));
            }
            else if (typeof(T) == typeof(int))
            {
                value = (T)Convert.ChangeType(BitConverter.ToInt32(buffer.ToArray(), startByte), typeof(T));
            }
            else if (typeof(T) == typeof(ulong))
            {
                value = (T)Convert.ChangeType(BitConverter.ToUInt64(buffer.ToArray(), startByte), typeof(T));
            }
            else if (typeof(T) == typeof(long))
            {
                value = (T)Convert.ChangeType(BitConverter.ToInt64(buffer.ToArray(), startByte), typeof(T));
            }
            else if (typeof(T) == typeof(bool))
            {
                value = (T)Convert.ChangeType(BitConverter.ToBoolean(buffer.ToArray(), startByte), typeof(T));
            }
            else
            {
                // Types such as float, double or char reach this branch.
                throw new ArgumentException();
            }

            return value;
        }

        private static sbyte LittleEndToSByte(IEnumerable<byte> buffer, int startByte)
        {
            // Reinterprets the byte as signed: 0xFF gives -1.
            return (sbyte)buffer.ElementAt<byte>(startByte);
        }

        private static byte LittleEndToByte(IEnumerable<byte> buffer, int startByte)
        {
            // ElementAt throws ArgumentOutOfRangeException when startByte is past the end.
            return buffer.ElementAt<byte>(startByte);
        }
    }
}
