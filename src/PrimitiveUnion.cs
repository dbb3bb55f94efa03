/*
 * Overlays eight integer views on the same bytes at offset 0. Writing LongValue -1 reads back as
 * ULongValue 18446744073709551615, IntValue -1 and ByteValue 255, and on little-endian hardware
 * the narrower views see the low-order bytes.
 */
using System.Runtime.InteropServices;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        [StructLayout(LayoutKind.Explicit)]
        private struct PrimitiveUnion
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
            [FieldOffset(0)]
            public ulong ULongValue;
            [FieldOffset(0)]
            public long LongValue;
        }
    }
}
