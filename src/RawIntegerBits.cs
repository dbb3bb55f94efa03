/*
 * Overlays integer fields of 1, 2 and 4 bytes on the same starting byte. Writing one field and
 * reading another reinterprets the same bits with no arithmetic conversion.
 */
using System.Runtime.InteropServices;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// Every field sits at offset 0, so the struct is four bytes wide. Writing ByteValue
        /// changes only the lowest byte that UIntValue reads, and the upper three bytes keep their
        /// earlier contents.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct RawIntegerBits
        {
            [FieldOffset(0)]
            public byte ByteValue;
            [FieldOffset(0)]
            public sbyte SByteValue;
            [FieldOffset(0)]
            public ushort UShortValue;
            [FieldOffset(0)]
            public short ShortValue;
            [FieldOffset(0)]
            public uint UIntValue;
            [FieldOffset(0)]
            public int IntValue;
        }
    }
}
