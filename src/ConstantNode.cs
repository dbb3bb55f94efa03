/*
 * Abstract numeric value on the interpreter's evaluation stack. The interpreter's arithmetic,
 * conversion, comparison and branch cases resolve the left operand through Number and call one of
 * these members on it, passing the right operand as the argument; each concrete subclass supplies
 * the result for its own width. ConvertTo turns an element kind into the matching unchecked
 * conversion. The alias methods at the end only call those conversions, so overriding one To
 * method changes both of its names.
 */
namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// A number on the evaluation stack: Int32Value, Int64Value, NativeIntNode or
        /// DoubleArgument. Each operation and conversion is named after the instruction it runs:
        /// Checked marks the .ovf form and Unsigned the .un form.
        /// </summary>
        private abstract class ConstantNode : ArgumentValue
        {
            protected ConstantNode()
            {
            }

            /// <summary>
            /// Passes the value's kind on to ArgumentValue; the parameterless form leaves the base
            /// default.
            /// </summary>
            protected ConstantNode(ValueKind kind) : base(kind)
            {
            }

            /// <summary>
            /// A fresh node with the same value; Interpreter.Copy relies on it so that a value
            /// loaded through a reference does not follow a later store.
            /// </summary>
            public abstract ConstantNode Clone();

            public abstract bool IsZero();

            public abstract bool IsNonZero();

            /// <summary>
            /// The value as the given element kind, through the unchecked conversions.
            /// </summary>
            public virtual ArgumentValue ConvertTo(ElementKind a)
            {
                // Char and UInt16 share ToUInt16 because both are 16-bit unsigned; Object and any
                // other kind not listed throw with ArgumentError.InvalidConversion.
                switch (a)
                {
                    case ElementKind.Boolean:
                        return ToBoolean();
                    case ElementKind.Char:
                    case ElementKind.UInt16:
                        return ToUInt16();
                    case ElementKind.SByte:
                        return ToSByte();
                    case ElementKind.Byte:
                        return ToByte();
                    case ElementKind.Int16:
                        return ToInt16();
                    case ElementKind.Int32:
                        return ToInt32();
                    case ElementKind.UInt32:
                        return ToUInt32();
                    case ElementKind.Int64:
                        return ToInt64();
                    case ElementKind.UInt64:
                        return ToUInt64();
                    case ElementKind.NativeInt:
                        return ToNativeInt();
                    case ElementKind.NativeUInt:
                        return ToNativeUInt();
                    case ElementKind.Single:
                        return ToSingle();
                    case ElementKind.Double:
                        return ToDouble();
                    // A pointer target keeps the number as it is, only as a separate node.
                    case ElementKind.Pointer:
                        return Clone();
                    default:
                        throw new System.Exception(ArgumentError.InvalidConversion.ToString());
                }
            }

            /// <summary>
            /// Assigning a number copies the other value into this node through the base CopyFrom.
            /// </summary>
            internal virtual void AssignFrom(ArgumentValue a)
            {
                CopyFrom(a);
            }

            /// <summary>
            /// Stores a value at the address this number holds; only a native int holds one.
            /// </summary>
            internal virtual void WriteValue(ArgumentValue a)
            {
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Each binary operation takes the right operand as its argument: for 7 - 2 the
            /// interpreter pops 2 first, then calls Subtract(2) on the node for 7. The argument may
            /// still be a wrapper, which implementations such as DoubleArgument resolve before use.
            /// </summary>
            public abstract ArgumentValue Add(ArgumentValue a);
            public abstract ArgumentValue AddChecked(ArgumentValue a);
            public abstract ArgumentValue AddCheckedUnsigned(ArgumentValue a);
            public abstract ArgumentValue Subtract(ArgumentValue a);
            public abstract ArgumentValue SubtractChecked(ArgumentValue a);
            public abstract ArgumentValue SubtractCheckedUnsigned(ArgumentValue a);
            public abstract ArgumentValue Multiply(ArgumentValue a);
            public abstract ArgumentValue MultiplyChecked(ArgumentValue a);
            public abstract ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a);
            /// <summary>
            /// Division and remainder have plain and Unsigned forms but no checked form, matching
            /// div, div.un, rem and rem.un.
            /// </summary>
            public abstract ArgumentValue Divide(ArgumentValue a);
            public abstract ArgumentValue DivideUnsigned(ArgumentValue a);
            public abstract ArgumentValue Remainder(ArgumentValue a);
            public abstract ArgumentValue RemainderUnsigned(ArgumentValue a);
            public abstract ArgumentValue BitwiseAnd(ArgumentValue a);
            public abstract ArgumentValue BitwiseOr(ArgumentValue a);
            public abstract ArgumentValue BitwiseNot();
            public abstract ArgumentValue BitwiseXor(ArgumentValue a);
            /// <summary>
            /// The shift amount is the argument and the shifted value is this node.
            /// </summary>
            public abstract ArgumentValue ShiftLeft(ArgumentValue a);
            public abstract ArgumentValue ShiftRight(ArgumentValue a);
            public abstract ArgumentValue ShiftRightUnsigned(ArgumentValue a);
            public abstract ArgumentValue Negate();

            /// <summary>
            /// Comparisons return a plain bool: the interpreter wraps it in an Int32Value for cgt
            /// and clt, or passes it straight to Branch for the conditional branches. The Unsigned
            /// forms are the .un instructions, unsigned for integers and unordered for floats.
            /// </summary>
            public abstract bool IsGreaterOrEqual(ArgumentValue a);
            public abstract bool IsGreaterOrEqualUnsigned(ArgumentValue a);
            public abstract bool IsGreaterThan(ArgumentValue a);
            public abstract bool IsGreaterThanUnsigned(ArgumentValue a);
            public abstract bool IsLessOrEqual(ArgumentValue a);
            public abstract bool IsLessOrEqualUnsigned(ArgumentValue a);
            public abstract bool IsLessThan(ArgumentValue a);
            public abstract bool IsLessThanUnsigned(ArgumentValue a);

            public abstract Int32Value ToBoolean();
            public abstract Int32Value ToSByte();
            public abstract Int32Value ToByte();
            public abstract Int32Value ToInt16();
            public abstract Int32Value ToUInt16();
            public abstract Int32Value ToInt32();
            public abstract Int32Value ToUInt32();
            public abstract Int64Value ToInt64();
            public abstract Int64Value ToUInt64();
            public abstract DoubleArgument ToSingle();
            public abstract DoubleArgument ToDouble();
            public abstract DoubleArgument ToDoubleUnsigned();
            public abstract NativeIntNode ToNativeInt();
            public abstract NativeIntNode ToNativeUInt();

            /// <summary>
            /// By the instructions' definition, the CheckedUnsigned forms read the source as
            /// unsigned before the range test, so conv.ovf.i4.un on -1 sees its unsigned bit
            /// pattern and is out of range.
            /// </summary>
            public abstract Int32Value ToSByteChecked();
            public abstract Int32Value ToSByteCheckedUnsigned();
            public abstract Int32Value ToInt16Checked();
            public abstract Int32Value ToInt16CheckedUnsigned();
            public abstract Int32Value ToInt32Checked();
            public abstract Int32Value ToInt32CheckedUnsigned();
            public abstract Int64Value ToInt64Checked();
            public abstract Int64Value ToInt64CheckedUnsigned();
            public abstract Int32Value ToByteChecked();
            public abstract Int32Value ToByteCheckedUnsigned();
            public abstract Int32Value ToUInt16Checked();
            public abstract Int32Value ToUInt16CheckedUnsigned();
            public abstract Int32Value ToUInt32Checked();
            public abstract Int32Value ToUInt32CheckedUnsigned();
            public abstract Int64Value ToUInt64Checked();
            public abstract Int64Value ToUInt64CheckedUnsigned();
            /// <summary>
            /// Native-int results are NativeIntNode for signed and unsigned forms alike; the
            /// signedness lies in which method is called, not in the result type.
            /// </summary>
            public abstract NativeIntNode ToNativeIntChecked();
            public abstract NativeIntNode ToNativeUIntChecked();
            public abstract NativeIntNode ToNativeIntCheckedUnsigned();
            public abstract NativeIntNode ToNativeUIntCheckedUnsigned();

            /// <summary>
            /// Second names of the unchecked conversions: i1, i2, i4, i8, u1, u2, u4, u8.
            /// </summary>
            public virtual Int32Value GetSignedValue()
            {
                return ToSByte();
            }

            /// <summary>
            /// Each alias only calls its To method, so a subclass that overrides the To method
            /// changes both names at once, unless it also overrides the alias.
            /// </summary>
            public virtual Int32Value GetUnsignedValue()
            {
                return ToInt16();
            }

            public virtual Int32Value GetSignedHigh()
            {
                return ToInt32();
            }

            public virtual Int64Value GetWideAlt()
            {
                return ToInt64();
            }

            public virtual Int32Value GetUnsignedLowBits()
            {
                return ToByte();
            }

            public virtual Int32Value GetAltHigh()
            {
                return ToUInt16();
            }

            public virtual Int32Value GetUnsignedNative()
            {
                return ToUInt32();
            }

            public virtual Int64Value GetAltWide()
            {
                return ToUInt64();
            }
        }
    }
}
