/*
 * Folds compile-time operations on a 64-bit integer constant. It converts the constant to an enum,
 * to narrower or wider integer kinds, to floating point and to native integers, with wrapping,
 * checked signed and checked unsigned variants. It also combines the constant with a second
 * operand for arithmetic, bitwise and shift operations. Each operation reads this instance's Data
 * and returns a new node. Binary operations first unwrap the operand with Resolve. They then
 * accept it only when IsParameter holds, and otherwise throw InvalidStackStateException. Checked
 * variants let C# checked arithmetic raise OverflowException when the result is out of range.
 */
using System;


namespace DynamicIL
{
    partial class DynamicEmitHelpers
    {
        partial class Int64Value : ConstantNode
        {
            /// <summary>
            /// Enum.GetUnderlyingType picks which view of Data goes to Enum.ToObject, so the boxed
            /// enum gets the right storage width. A type that is not an enum makes that call throw.
            /// Any underlying type not matched falls back to the long view.
            /// </summary>
            internal object ConvertToEnum(Type a)
            {
                Type underlyingType = Enum.GetUnderlyingType(a);
                if (underlyingType == typeof(int))
                    return Enum.ToObject(a, Data.IntValue);
                if (underlyingType == typeof(uint))
                    return Enum.ToObject(a, Data.UIntValue);
                if (underlyingType == typeof(short))
                    return Enum.ToObject(a, Data.ShortValue);
                if (underlyingType == typeof(ushort))
                    return Enum.ToObject(a, Data.UShortValue);
                if (underlyingType == typeof(byte))
                    return Enum.ToObject(a, Data.ByteValue);
                if (underlyingType == typeof(sbyte))
                    return Enum.ToObject(a, Data.SByteValue);
                if (underlyingType == typeof(long))
                    return Enum.ToObject(a, Data.LongValue);
                if (underlyingType == typeof(ulong))
                    return Enum.ToObject(a, Data.ULongValue);
                // For a char-backed enum the int view is narrowed to ushort. In an unchecked
                // context this keeps the low 16 bits, so 0x10041 becomes 0x41.
                if (underlyingType == typeof(char))
                    return Enum.ToObject(a, (ushort)Data.IntValue);
                return Enum.ToObject(a, Data.LongValue);
            }

            /// <summary>
            /// Any nonzero value becomes exactly 1, so both 5 and -1 give 1.
            /// </summary>
            public override Int32Value ToBoolean()
            {
                return new Int32Value(this.IsZero() ? 0 : 1);
            }

            internal override bool HasValue()
            {
                return this.IsNonZero();
            }

            /// <summary>
            /// Unlike ToBoolean, this keeps the sign-extended SByteValue view rather than
            /// normalizing it to 0 or 1. The result is tagged as a Boolean kind.
            /// </summary>
            public Int32Value ToSByteAsBoolean()
            {
                return new Int32Value((int)Data.SByteValue, ElementKind.Boolean);
            }

            public override Int32Value ToSByte()
            {
                return new Int32Value((int)Data.SByteValue, ElementKind.SByte);
            }

            /// <summary>
            /// The uint cast zero-extends the byte view, so the stored bits are never negative.
            /// </summary>
            public override Int32Value ToByte()
            {
                return new Int32Value((uint)Data.ByteValue, ElementKind.Byte);
            }

            public override Int32Value ToInt16()
            {
                return new Int32Value((int)Data.ShortValue, ElementKind.Int16);
            }

            public override Int32Value ToUInt16()
            {
                // Zero-extends the UInt16 view through the uint constructor, in the same way
                // ToByte does.
                return new Int32Value((uint)Data.UShortValue, ElementKind.UInt16);
            }

            public override Int32Value ToInt32()
            {
                return new Int32Value(Data.IntValue, ElementKind.Int32);
            }

            public override Int32Value ToUInt32()
            {
                return new Int32Value(Data.UIntValue, ElementKind.UInt32);
            }

            public override Int64Value ToInt64()
            {
                // Both 64-bit targets reuse the raw value and only change the ElementKind tag.
                return new Int64Value(Data.LongValue, ElementKind.Int64);
            }

            public override Int64Value ToUInt64()
            {
                return new Int64Value(Data.ULongValue, ElementKind.UInt64);
            }

            /// <summary>
            /// The Get* overrides are fixed aliases, each forwarding to one To* conversion above.
            /// Here it is ToSByte, GetUnsignedValue uses ToInt16, GetSignedHigh uses ToInt32 and
            /// GetWideAlt uses ToInt64.
            /// </summary>
            public override Int32Value GetSignedValue()
            {
                return this.ToSByte();
            }

            public override Int32Value GetUnsignedValue()
            {
                return this.ToInt16();
            }

            public override Int32Value GetSignedHigh()
            {
                return this.ToInt32();
            }

            public override Int64Value GetWideAlt()
            {
                return this.ToInt64();
            }

            /// <summary>
            /// The remaining aliases map GetUnsignedLowBits to ToByte, GetAltHigh to ToUInt16,
            /// GetUnsignedNative to ToUInt32 and GetAltWide to ToUInt64.
            /// </summary>
            public override Int32Value GetUnsignedLowBits()
            {
                return this.ToByte();
            }

            public override Int32Value GetAltHigh()
            {
                return this.ToUInt16();
            }

            public override Int32Value GetUnsignedNative()
            {
                return this.ToUInt32();
            }

            public override Int64Value GetAltWide()
            {
                return this.ToUInt64();
            }

            /// <summary>
            /// Reads the value as signed, so it throws OverflowException outside -128..127. For
            /// example, -5 passes and 200 throws.
            /// </summary>
            public override Int32Value ToSByteChecked()
            {
                return new Int32Value((int)checked((sbyte)Data.LongValue), ElementKind.SByte);
            }

            /// <summary>
            /// Reads the value as unsigned, so a stored -1 is 18446744073709551615 and throws. Only
            /// 0..127 succeed.
            /// </summary>
            public override Int32Value ToSByteCheckedUnsigned()
            {
                return new Int32Value((int)checked((sbyte)Data.ULongValue), ElementKind.SByte);
            }

            public override Int32Value ToInt16Checked()
            {
                return new Int32Value((int)checked((short)Data.LongValue), ElementKind.Int16);
            }

            public override Int32Value ToInt16CheckedUnsigned()
            {
                return new Int32Value((int)checked((short)Data.ULongValue), ElementKind.Int16);
            }

            public override Int32Value ToInt32Checked()
            {
                return new Int32Value(checked((int)Data.LongValue), ElementKind.Int32);
            }

            public override Int32Value ToInt32CheckedUnsigned()
            {
                return new Int32Value(checked((int)Data.ULongValue), ElementKind.Int32);
            }

            /// <summary>
            /// A long-to-long conversion cannot overflow, so no checked cast is needed.
            /// </summary>
            public override Int64Value ToInt64Checked()
            {
                return new Int64Value(Data.LongValue, ElementKind.Int64);
            }

            /// <summary>
            /// Throws whenever the top bit is set, meaning the unsigned value is above
            /// long.MaxValue.
            /// </summary>
            public override Int64Value ToInt64CheckedUnsigned()
            {
                return new Int64Value(checked((long)Data.ULongValue), ElementKind.Int64);
            }

            public override Int32Value ToByteChecked()
            {
                // For example, 255 passes, while 256 and -1 throw OverflowException.
                return new Int32Value((int)checked((byte)Data.LongValue), ElementKind.Byte);
            }

            public override Int32Value ToByteCheckedUnsigned()
            {
                return new Int32Value((int)checked((byte)Data.ULongValue), ElementKind.Byte);
            }

            public override Int32Value ToUInt16Checked()
            {
                return new Int32Value((int)checked((ushort)Data.LongValue), ElementKind.UInt16);
            }

            public override Int32Value ToUInt16CheckedUnsigned()
            {
                return new Int32Value((int)checked((ushort)Data.ULongValue), ElementKind.UInt16);
            }

            public override Int32Value ToUInt32Checked()
            {
                // The checked cast to uint rejects negatives and values above 4294967295. It then
                // goes through the uint constructor.
                return new Int32Value(checked((uint)Data.LongValue), ElementKind.UInt32);
            }

            public override Int32Value ToUInt32CheckedUnsigned()
            {
                return new Int32Value(checked((uint)Data.ULongValue), ElementKind.UInt32);
            }

            public override Int64Value ToUInt64Checked()
            {
                // Any negative signed value throws OverflowException, for example -1.
                return new Int64Value(checked((ulong)Data.LongValue), ElementKind.UInt64);
            }

            public override Int64Value ToUInt64CheckedUnsigned()
            {
                // Unsigned to unsigned at the same width never overflows.
                return new Int64Value(Data.ULongValue, ElementKind.UInt64);
            }

            public override DoubleArgument ToSingle()
            {
                // The float cast can round large values. For example, 16777217 becomes 16777216.
                return new DoubleArgument((float)Data.LongValue);
            }

            public override DoubleArgument ToDouble()
            {
                return new DoubleArgument((double)Data.LongValue);
            }

            public override DoubleArgument ToDoubleUnsigned()
            {
                // Uses the unsigned view, so a stored -1 becomes about 1.8446744073709552E19
                // rather than -1.0.
                return new DoubleArgument((double)Data.ULongValue);
            }

            /// <summary>
            /// The path depends on the host pointer size. On 64-bit hosts the full value is kept.
            /// On 32-bit hosts ToInt32 truncates to the int view, and that view is sign-extended
            /// back to long.
            /// </summary>
            public override NativeIntNode ToNativeInt()
            {
                if (IntPtr.Size == 8)
                    return new NativeIntNode(this.GetWideAlt().Data.LongValue);
                return new NativeIntNode((long)this.GetSignedHigh().Bits.IntValue);
            }

            /// <summary>
            /// On 32-bit hosts the uint view is zero-extended to ulong, not sign-extended.
            /// </summary>
            public override NativeIntNode ToNativeUInt()
            {
                if (IntPtr.Size == 8)
                    return new NativeIntNode(this.GetAltWide().Data.ULongValue);
                return new NativeIntNode((ulong)this.GetUnsignedNative().Bits.UIntValue);
            }

            /// <summary>
            /// On 64-bit hosts this never throws. On 32-bit hosts, values outside the int range
            /// raise OverflowException from ToInt32Checked.
            /// </summary>
            public override NativeIntNode ToNativeIntChecked()
            {
                if (IntPtr.Size == 8)
                    return new NativeIntNode(this.ToInt64Checked().Data.LongValue);
                return new NativeIntNode((long)this.ToInt32Checked().Bits.IntValue);
            }

            /// <summary>
            /// Negative values throw on either host width. On 32-bit hosts, values above 4294967295
            /// also throw.
            /// </summary>
            public override NativeIntNode ToNativeUIntChecked()
            {
                if (IntPtr.Size == 8)
                    return new NativeIntNode(this.ToUInt64Checked().Data.ULongValue);
                return new NativeIntNode((ulong)this.ToUInt32Checked().Bits.UIntValue);
            }

            /// <summary>
            /// On 64-bit hosts it throws when the unsigned value exceeds long.MaxValue. On 32-bit
            /// hosts it throws when the value exceeds int.MaxValue.
            /// </summary>
            public override NativeIntNode ToNativeIntCheckedUnsigned()
            {
                if (IntPtr.Size == 8)
                    return new NativeIntNode(this.ToInt64CheckedUnsigned().Data.LongValue);
                return new NativeIntNode((long)this.ToInt32CheckedUnsigned().Bits.IntValue);
            }

            /// <summary>
            /// Builds the node from the unsigned view directly instead of calling a helper. Only
            /// the 32-bit branch checks range, throwing above uint.MaxValue.
            /// </summary>
            public override NativeIntNode ToNativeUIntCheckedUnsigned()
            {
                if (IntPtr.Size == 8)
                    return new NativeIntNode(Data.ULongValue);
                return new NativeIntNode((ulong)checked((uint)Data.ULongValue));
            }

            /// <summary>
            /// In an unchecked context, negating long.MinValue wraps back to long.MinValue.
            /// </summary>
            public override ArgumentValue Negate()
            {
                return new Int64Value(-Data.LongValue);
            }

            /// <summary>
            /// The operand is resolved first, so a wrapped constant folds like a direct one. Only
            /// operands passing IsParameter reach the cast to Int64Value. Unlike the conversions,
            /// results here use the single-argument constructor, without an ElementKind.
            /// </summary>
            public override ArgumentValue Add(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue + ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Throws OverflowException on signed overflow, for example long.MaxValue + 1.
            /// </summary>
            public override ArgumentValue AddChecked(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(checked(Data.LongValue + ((Int64Value)a).Data.LongValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Adds both operands as ulong. A stored -1 plus 1 overflows, because -1 is read as
            /// ulong.MaxValue.
            /// </summary>
            public override ArgumentValue AddCheckedUnsigned(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(checked(Data.ULongValue + ((Int64Value)a).Data.ULongValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Subtract(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue - ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Throws OverflowException on signed overflow, for example long.MinValue - 1.
            /// </summary>
            public override ArgumentValue SubtractChecked(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(checked(Data.LongValue - ((Int64Value)a).Data.LongValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Throws whenever the right operand is larger as unsigned, for example 0 - 1.
            /// </summary>
            public override ArgumentValue SubtractCheckedUnsigned(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(checked(Data.ULongValue - ((Int64Value)a).Data.ULongValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Multiply(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue * ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Throws OverflowException when the signed product leaves the long range, for example
            /// long.MaxValue * 2.
            /// </summary>
            public override ArgumentValue MultiplyChecked(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(checked(Data.LongValue * ((Int64Value)a).Data.LongValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Multiplies the unsigned views. Any product above ulong.MaxValue throws
            /// OverflowException.
            /// </summary>
            public override ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(checked(Data.ULongValue * ((Int64Value)a).Data.ULongValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Signed division truncates toward zero, so -7 / 2 gives -3. A zero divisor throws
            /// DivideByZeroException, and long.MinValue / -1 throws OverflowException.
            /// </summary>
            public override ArgumentValue Divide(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue / ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Divides the unsigned views. For example, a stored -1 divided by 2 gives
            /// 9223372036854775807.
            /// </summary>
            public override ArgumentValue DivideUnsigned(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.ULongValue / ((Int64Value)a).Data.ULongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// The sign of the result follows the dividend, so -7 % 3 gives -1. A zero divisor
            /// throws.
            /// </summary>
            public override ArgumentValue Remainder(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue % ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Uses the unsigned views, so a stored -7 % 3 gives 0.
            /// </summary>
            public override ArgumentValue RemainderUnsigned(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.ULongValue % ((Int64Value)a).Data.ULongValue);
                throw new InvalidStackStateException();
            }

            public override ArgumentValue BitwiseAnd(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue & ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            public override ArgumentValue BitwiseOr(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue | ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Flips all 64 bits, so 0 becomes -1.
            /// </summary>
            public override ArgumentValue BitwiseNot()
            {
                return new Int64Value(~Data.LongValue);
            }

            public override ArgumentValue BitwiseXor(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue ^ ((Int64Value)a).Data.LongValue);
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// C# masks a long shift count to its low 6 bits, so shifting by 65 acts like shifting
            /// by 1. With a 64-bit operand, the count comes from its int view.
            /// </summary>
            public override ArgumentValue ShiftLeft(ArgumentValue a)
            {
                if (a.IsWrapper()) a = a.Resolve();
                if (a.IsParameter())
                    return new Int64Value(Data.LongValue << ((Int64Value)a).Data.IntValue);
                // A 32-bit or native-int operand supplies its count through ToInt32, which narrows
                // it to the int view.
                if (a.IsInt32OrNativeInt())
                    return new Int64Value(Data.LongValue << (int)((ConstantNode)a).ToInt32().Bits.IntValue);
                throw new InvalidStackStateException();
            }
        }
    }
}
