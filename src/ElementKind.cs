namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// The element type a value is read as. Names that differ only in spelling are one kind.
        /// Every kind but Pointer has a bit of 226 (0xE2), so ArgumentReference stores the resolved
        /// value into a local of such a kind, while a Pointer local (by-ref or unmanaged pointer)
        /// keeps the reference handed to it.
        /// </summary>
        internal enum ElementKind
        {
            Pointer = 0x01,
            Boolean = 0x20,
            Char = 0x21,
            Char16 = Char,
            SByte = 0x22,
            Int8 = SByte,
            Byte = 0x23,
            Uint8 = Byte,
            UInt8 = Byte,
            Int16 = 0x24,
            UInt16 = 0x25,
            Uint16 = UInt16,
            Int32 = 0x26,
            UInt32 = 0x27,
            Uint32 = UInt32,
            Int64 = 0x28,
            UInt64 = 0x29,
            Uint64 = UInt64,
            NativeInt = 0x2A,
            NativeUInt = 0x2B,
            Single = 0x2C,
            Double = 0x2D,
            Object = 0x2E
        }
    }
}
