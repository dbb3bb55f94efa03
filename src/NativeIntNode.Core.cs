/*
 * Models a native-sized integer that doubles as an address. The number lives in Inner, which is an
 * Int64Value when IntPtr.Size is 8 and an Int32Value otherwise, so each reader branches on
 * IntPtr.Size and casts Inner to the matching type. Mode records signedness and decides what
 * ReadValue boxes when no target type is given. WriteValue and CopyFrom treat the held number as
 * an address and write another value through it, while Assign either rebinds to another
 * reference's Inner or falls through to WriteValue. The narrowing conversions pass straight
 * through to Inner.
 */
using System;
using App.Licensing;

namespace DynamicIL {
    internal partial class DynamicEmitHelpers {
        private partial class NativeIntNode : ConstantNode {
            /// <summary>
            /// Holds the number; its concrete type is fixed by process bitness at construction, and
            /// the direct casts elsewhere assume that, so storing the other width here makes those
            /// casts throw InvalidCastException.
            /// </summary>
            public ConstantNode Inner;
            /// <summary>
            /// Signedness tag: with no target type, ReadValue returns IntPtr only when Mode is
            /// NativeInt and UIntPtr for any other Mode; the two-argument constructors set it
            /// independently of Kind.
            /// </summary>
            public ElementKind Mode;
            /// <summary>
            /// Assigning from another reference rebinds this node to the same Inner instance, Mode
            /// and Kind. It does not write through memory. Any other value is stored at the address
            /// this node holds.
            /// </summary>
            internal override void Assign(ArgumentValue a) {
                // A reference argument is assumed to be a NativeIntNode, so any other reference
                // type makes the cast throw InvalidCastException; Inner is shared, not cloned,
                // unlike Clone.
                if (a.IsReference()) {
                    Inner = ((NativeIntNode)a).Inner;
                    Mode = ((NativeIntNode)a).Mode;
                    Kind = a.Kind;
                    return;
                }
                WriteValue(a);
            }
            internal override unsafe void WriteValue(ArgumentValue a) {
                IntPtr b, c;
                // A reference source stores the other node's held address into the memory at this
                // node's address, 8 bytes wide on 64-bit processes.
                if (a.IsReference()) {
                    if (IntPtr.Size == 8) {
                        nint x = new IntPtr(((Int64Value)Inner).Data.LongValue);
                        b = new IntPtr(((Int64Value)((NativeIntNode)a).Inner).Data.LongValue);
                        *(long*)(void*)(nint)x = b.ToInt64();
                        return;
                    }
                    // 32-bit path: the same pointer store, 4 bytes wide, using the Int32Value
                    // bits.
                    nint y = new IntPtr(((Int32Value)Inner).Bits.IntValue);
                    c = new IntPtr(((Int32Value)((NativeIntNode)a).Inner).Bits.IntValue);
                    *(int*)(void*)(nint)y = c.ToInt32();
                    return;
                }
                // Other sources are boxed with no requested type and dispatched on their runtime
                // type; a null box writes nothing and returns quietly.
                object o = a.ReadValue(null);
                if (o == null) {
                    return;
                }
                // s is the destination address, read from Inner the same way ToIntPtr does.
                nint s;
                if (IntPtr.Size == 8) {
                    s = new IntPtr(((Int64Value)Inner).Data.LongValue);
                } else {
                    s = new IntPtr(((Int32Value)Inner).Bits.IntValue);
                }
                Type t = o.GetType();
                // Strings are skipped, leaving the target memory unchanged.
                if (t == typeof(string)) {
                    return;
                }
                if (t == typeof(byte)) {
                    *(byte*)(void*)(nint)s = (byte)o;
                    return;
                }
                if (t == typeof(sbyte)) {
                    *(sbyte*)(void*)(nint)s = (sbyte)o;
                    return;
                }
                if (t == typeof(short)) {
                    *(short*)(void*)(nint)s = (short)o;
                    return;
                }
                if (t == typeof(ushort)) {
                    *(ushort*)(void*)(nint)s = (ushort)o;
                    return;
                }
                if (t == typeof(int)) {
                    *(int*)(void*)(nint)s = (int)o;
                    return;
                }
                // Unsigned values are stored bit for bit as the signed type of the same width; in
                // the default unchecked context uint 4294967295 becomes int -1, the same four
                // bytes.
                if (t == typeof(uint)) {
                    *(int*)(void*)(nint)s = (int)(uint)o;
                    return;
                }
                if (t == typeof(long)) {
                    *(long*)(void*)(nint)s = (long)o;
                    return;
                }
                if (t == typeof(ulong)) {
                    *(long*)(void*)(nint)s = (long)(ulong)o;
                    return;
                }
                if (t == typeof(float)) {
                    *(float*)(void*)(nint)s = (float)o;
                    return;
                }
                if (t == typeof(double)) {
                    *(double*)(void*)(nint)s = (double)o;
                    return;
                }
                // In unsafe code a bool occupies one byte, so only one byte at s is written.
                if (t == typeof(bool)) {
                    *(bool*)(void*)(nint)s = (bool)o;
                    return;
                }
                if (t == typeof(nint)) {
                    *(nint*)(void*)(nint)s = (nint)o;
                    return;
                }
                if (t == typeof(nuint)) {
                    *(nint*)(void*)(nint)s = (nint)(nuint)o;
                    return;
                }
                // A char is written as two bytes.
                if (t == typeof(char)) {
                    *(char*)(void*)(nint)s = (char)o;
                    return;
                }
                // Any other boxed type, such as decimal or a struct, throws
                // InvalidStackStateException after the address is read but before anything is
                // written.
                throw new InvalidStackStateException();
            }
            /// <summary>
            /// Unlike Assign, this never rebinds: even a reference source is written through
            /// memory.
            /// </summary>
            internal override void CopyFrom(ArgumentValue a) {
                WriteValue(a);
            }
            /// <summary>
            /// Kind and Mode both become NativeInt, and the width of Inner follows IntPtr.Size.
            /// </summary>
            public NativeIntNode(IntPtr a) {
                // Each constructor calls TrialGuard.CheckTrialExpiry before any field is set.
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(a.ToInt64());
                    Mode = ElementKind.NativeInt;
                    return;
                }
                Inner = new Int32Value(a.ToInt32());
                Mode = ElementKind.NativeInt;
            }
            /// <summary>
            /// On 64-bit the value is passed as a ulong to Int64Value; on 32-bit ToUInt32 supplies
            /// it to Int32Value.
            /// </summary>
            public NativeIntNode(System.UIntPtr a) {
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeUInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(a.ToUInt64());
                    Mode = ElementKind.NativeUInt;
                    return;
                }
                Inner = new Int32Value(a.ToUInt32());
                Mode = ElementKind.NativeUInt;
            }
            /// <summary>
            /// Gives a signed zero; Clone relies on this constructor and then overwrites all three
            /// fields.
            /// </summary>
            public NativeIntNode() {
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(0L);
                    Mode = ElementKind.NativeInt;
                    return;
                }
                Inner = new Int32Value(0);
                Mode = ElementKind.NativeInt;
            }
            /// <summary>
            /// Deep copy: Inner is cloned, so the copy does not share the number object, unlike
            /// Assign.
            /// </summary>
            public override ConstantNode Clone() {
                return new NativeIntNode {
                    Inner = Inner.Clone(),
                    Mode = Mode,
                    Kind = Kind
                };
            }
            /// <summary>
            /// On 32-bit the long goes through a plain (int) cast, which in the default unchecked
            /// context keeps the low 32 bits; 4294967301 (2^32 + 5) becomes 5.
            /// </summary>
            public NativeIntNode(long a) {
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(a);
                    Mode = ElementKind.NativeInt;
                    return;
                }
                Inner = new Int32Value((int)a);
                Mode = ElementKind.NativeInt;
            }
            /// <summary>
            /// Same as the long constructor, except that Mode comes from b; Kind stays NativeInt
            /// whatever b is.
            /// </summary>
            public NativeIntNode(long a, ElementKind b) {
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(a);
                    Mode = b;
                    return;
                }
                Inner = new Int32Value((int)a);
                Mode = b;
            }
            /// <summary>
            /// On 32-bit, (uint)a keeps only the low 32 bits of the value.
            /// </summary>
            public NativeIntNode(ulong a) {
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeUInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(a);
                    Mode = ElementKind.NativeUInt;
                    return;
                }
                Inner = new Int32Value((uint)a);
                Mode = ElementKind.NativeUInt;
            }
            /// <summary>
            /// Kind stays NativeUInt whatever b is; only Mode follows b.
            /// </summary>
            public NativeIntNode(ulong a, ElementKind b) {
                TrialGuard.CheckTrialExpiry();
                Kind = ValueKind.NativeUInt;
                if (IntPtr.Size == 8) {
                    Inner = new Int64Value(a);
                    Mode = b;
                    return;
                }
                Inner = new Int32Value((uint)a);
                Mode = b;
            }
            /// <summary>
            /// Zero tests delegate to Inner, and HasValue reports true for any non-zero held
            /// number.
            /// </summary>
            public override bool IsZero() {
                return Inner.IsZero();
            }
            public override bool IsNonZero() {
                return !IsZero();
            }
            internal override bool HasValue() {
                return IsNonZero();
            }
            /// <summary>
            /// Reported as indirect for every instance, in line with WriteValue treating the number
            /// as an address.
            /// </summary>
            internal override bool IsIndirect() {
                return true;
            }
            /// <summary>
            /// Both native kinds return this node itself, so the result aliases it, while Pointer
            /// returns a clone; other listed kinds go through Inner's conversions, and unlisted
            /// kinds throw.
            /// </summary>
            public override ArgumentValue ConvertTo(ElementKind a) {
                switch (a) {
                case ElementKind.NativeInt:
                    return this;
                case ElementKind.NativeUInt:
                    return this;
                case ElementKind.Char:
                    return ToBoolean();
                case ElementKind.Int8:
                    return ToSByte();
                case ElementKind.UInt8:
                    return ToByte();
                case ElementKind.Int16:
                    return ToInt16();
                case ElementKind.UInt16:
                    return ToUInt16();
                case ElementKind.Int32:
                    return ToInt32();
                case ElementKind.UInt32:
                    return ToUInt32();
                case ElementKind.Int64:
                    return ToInt64();
                case ElementKind.UInt64:
                    return ToUInt64();
                case ElementKind.Pointer:
                    return Clone();
                default:
                    throw new Exception(ArgumentError.UnsupportedConversion.ToString());
                }
            }
            /// <summary>
            /// Returns the held number as an address, read with the same width check as WriteValue.
            /// </summary>
            internal nint ToIntPtr() {
                if (IntPtr.Size == 8) {
                    return new IntPtr(((Int64Value)Inner).Data.LongValue);
                }
                return new IntPtr(((Int32Value)Inner).Bits.IntValue);
            }
            /// <summary>
            /// A by-ref type is unwrapped to its element type first, so a ref IntPtr request is
            /// handled as IntPtr.
            /// </summary>
            internal override object ReadValue(System.Type a) {
                if (a != null && a.IsByRef) {
                    a = a.GetElementType();
                }
                // An explicit IntPtr or UIntPtr target overrides Mode and reinterprets the same
                // stored bits.
                if (a == typeof(nint)) {
                    if (IntPtr.Size == 8) {
                        return new IntPtr(((Int64Value)Inner).Data.LongValue);
                    }
                    return new IntPtr(((Int32Value)Inner).Bits.IntValue);
                }
                if (a == typeof(nuint)) {
                    if (IntPtr.Size == 8) {
                        return new System.UIntPtr(((Int64Value)Inner).Data.ULongValue);
                    }
                    return new System.UIntPtr(((Int32Value)Inner).Bits.UIntValue);
                }
                // With no target or an object target, Mode chooses the boxed type; a node built
                // from ulong keeps NativeUInt and comes back as UIntPtr.
                if (a == null || a == typeof(object)) {
                    if (IntPtr.Size == 8) {
                        if (Mode == ElementKind.NativeInt) {
                            return new IntPtr(((Int64Value)Inner).Data.LongValue);
                        }
                        return new System.UIntPtr(((Int64Value)Inner).Data.ULongValue);
                    }
                    if (Mode == ElementKind.NativeInt) {
                        return new IntPtr(((Int32Value)Inner).Bits.IntValue);
                    }
                    return new System.UIntPtr(((Int32Value)Inner).Bits.UIntValue);
                }
                // Any other requested type throws InvalidStackStateException.
                throw new InvalidStackStateException();
            }
            /// <summary>
            /// These conversions pass straight to Inner, so their results depend only on the stored
            /// bits and width, never on Mode.
            /// </summary>
            public override Int32Value ToBoolean() {
                return Inner.ToBoolean();
            }
            public override Int32Value ToSByte() {
                return Inner.ToSByte();
            }
            public override Int32Value ToByte() {
                return Inner.ToByte();
            }
            public override Int32Value ToInt16() {
                return Inner.ToInt16();
            }
            public override Int32Value ToUInt16() {
                return Inner.ToUInt16();
            }
            public override Int32Value ToInt32() {
                return Inner.ToInt32();
            }
            public override Int32Value ToUInt32() {
                return Inner.ToUInt32();
            }
            public override Int64Value ToInt64() {
                return Inner.ToInt64();
            }
            public override Int64Value ToUInt64() {
                return Inner.ToUInt64();
            }
            /// <summary>
            /// Each of these accessors forwards to one fixed conversion above, so changing one of
            /// those conversions changes its accessor too.
            /// </summary>
            public override Int32Value GetSignedValue() {
                return ToSByte();
            }
            public override Int32Value GetUnsignedValue() {
                return ToInt16();
            }
            public override Int32Value GetSignedHigh() {
                return ToInt32();
            }
            public override Int64Value GetWideAlt() {
                return ToInt64();
            }
            public override Int32Value GetUnsignedLowBits() {
                return ToByte();
            }
            public override Int32Value GetAltHigh() {
                return ToUInt16();
            }
            public override Int32Value GetUnsignedNative() {
                return ToUInt32();
            }
            public override Int64Value GetAltWide() {
                return ToUInt64();
            }
            /// <summary>
            /// Checked variants likewise delegate to Inner, which decides what happens on overflow.
            /// </summary>
            public override Int32Value ToSByteChecked() {
                return Inner.ToSByteChecked();
            }
            public override Int32Value ToSByteCheckedUnsigned() {
                return Inner.ToSByteCheckedUnsigned();
            }
            public override Int32Value ToInt16Checked() {
                return Inner.ToInt16Checked();
            }
            public override Int32Value ToInt16CheckedUnsigned() {
                return Inner.ToInt16CheckedUnsigned();
            }
            public override Int32Value ToInt32Checked() {
                return Inner.ToInt32Checked();
            }
        }
    }
}
