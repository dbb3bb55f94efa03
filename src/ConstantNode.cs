namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        /// <summary>
        /// A number on the evaluation stack: Int32Value, Int64Value, NativeIntNode or
        /// DoubleArgument. The operation and conversion names do not describe what they do; the
        /// reading notes map each to its instruction.
        /// </summary>
        private abstract class ConstantNode : ArgumentValue
        {
            protected ConstantNode()
            {
            }

            protected ConstantNode(ValueKind kind) : base(kind)
            {
            }

            public abstract ConstantNode Clone();

            public abstract bool IsZero();

            public abstract bool IsNonZero();

            /// <summary>
            /// The value as the given element kind, through the unchecked conversions.
            /// </summary>
            public virtual ArgumentValue ConvertTo(ElementKind a)
            {
                switch (a)
                {
                    case ElementKind.Boolean:
                        return GetLowValue();
                    case ElementKind.Char:
                    case ElementKind.UInt16:
                        return GetHighBitsUnsigned();
                    case ElementKind.SByte:
                        return GetHighValue();
                    case ElementKind.Byte:
                        return GetLowBits();
                    case ElementKind.Int16:
                        return GetHighBits();
                    case ElementKind.Int32:
                        return GetNativeValue();
                    case ElementKind.UInt32:
                        return GetNativeHigh();
                    case ElementKind.Int64:
                        return GetWideValue();
                    case ElementKind.UInt64:
                        return GetWideHigh();
                    case ElementKind.NativeInt:
                        return GetTerm();
                    case ElementKind.NativeUInt:
                        return GetTermAlt();
                    case ElementKind.Single:
                        return GetNodeKind();
                    case ElementKind.Double:
                        return GetNodeKindAlt();
                    case ElementKind.Pointer:
                        return Clone();
                    default:
                        throw new System.Exception(ArgumentError.InvalidConversion.ToString());
                }
            }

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

            public abstract ArgumentValue Add(ArgumentValue a);
            public abstract ArgumentValue AddChecked(ArgumentValue a);
            public abstract ArgumentValue AddCheckedUnsigned(ArgumentValue a);
            public abstract ArgumentValue Subtract(ArgumentValue a);
            public abstract ArgumentValue SubtractChecked(ArgumentValue a);
            public abstract ArgumentValue SubtractCheckedUnsigned(ArgumentValue a);
            public abstract ArgumentValue Multiply(ArgumentValue a);
            public abstract ArgumentValue MultiplyChecked(ArgumentValue a);
            public abstract ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a);
            public abstract ArgumentValue Divide(ArgumentValue a);
            public abstract ArgumentValue DivideUnsigned(ArgumentValue a);
            public abstract ArgumentValue Remainder(ArgumentValue a);
            public abstract ArgumentValue RemainderUnsigned(ArgumentValue a);
            public abstract ArgumentValue BitwiseAnd(ArgumentValue a);
            public abstract ArgumentValue BitwiseOr(ArgumentValue a);
            public abstract ArgumentValue BitwiseNot();
            public abstract ArgumentValue BitwiseXor(ArgumentValue a);
            public abstract ArgumentValue ShiftLeft(ArgumentValue a);
            public abstract ArgumentValue ShiftRight(ArgumentValue a);
            public abstract ArgumentValue ShiftRightUnsigned(ArgumentValue a);
            public abstract ArgumentValue Negate();

            public abstract bool IsGreaterOrEqual(ArgumentValue a);
            public abstract bool IsGreaterOrEqualUnsigned(ArgumentValue a);
            public abstract bool IsGreaterThan(ArgumentValue a);
            public abstract bool IsGreaterThanUnsigned(ArgumentValue a);
            public abstract bool IsLessOrEqual(ArgumentValue a);
            public abstract bool IsLessOrEqualUnsigned(ArgumentValue a);
            public abstract bool IsLessThan(ArgumentValue a);
            public abstract bool IsLessThanUnsigned(ArgumentValue a);

            public abstract Int32Value GetLowValue();
            public abstract Int32Value GetHighValue();
            public abstract Int32Value GetLowBits();
            public abstract Int32Value GetHighBits();
            public abstract Int32Value GetHighBitsUnsigned();
            public abstract Int32Value GetNativeValue();
            public abstract Int32Value GetNativeHigh();
            public abstract Int64Value GetWideValue();
            public abstract Int64Value GetWideHigh();
            public abstract DoubleArgument GetNodeKind();
            public abstract DoubleArgument GetNodeKindAlt();
            public abstract DoubleArgument GetNodeKindThird();
            public abstract NativeIntNode GetTerm();
            public abstract NativeIntNode GetTermAlt();

            public abstract Int32Value GetAltUnsigned();
            public abstract Int32Value GetAltCount();
            public abstract Int32Value GetCount();
            public abstract Int32Value GetOffset();
            public abstract Int32Value GetLength();
            public abstract Int32Value GetStride();
            public abstract Int64Value GetWideSecond();
            public abstract Int64Value GetWideThird();
            public abstract Int32Value GetIndex();
            public abstract Int32Value GetIndexUnsigned();
            public abstract Int32Value GetShift();
            public abstract Int32Value GetFlags();
            public abstract Int32Value GetTag();
            public abstract Int32Value GetKind();
            public abstract Int64Value GetWideUnsigned();
            public abstract Int64Value GetWideMask();
            public abstract NativeIntNode GetTermSecond();
            public abstract NativeIntNode GetTermThird();
            public abstract NativeIntNode GetTermFourth();
            public abstract NativeIntNode GetTermUnsigned();

            /// <summary>
            /// Second names of the unchecked conversions: i1, i2, i4, i8, u1, u2, u4, u8.
            /// </summary>
            public virtual Int32Value GetSignedValue()
            {
                return GetHighValue();
            }

            public virtual Int32Value GetUnsignedValue()
            {
                return GetHighBits();
            }

            public virtual Int32Value GetSignedHigh()
            {
                return GetNativeValue();
            }

            public virtual Int64Value GetWideAlt()
            {
                return GetWideValue();
            }

            public virtual Int32Value GetUnsignedLowBits()
            {
                return GetLowBits();
            }

            public virtual Int32Value GetAltHigh()
            {
                return GetHighBitsUnsigned();
            }

            public virtual Int32Value GetUnsignedNative()
            {
                return GetNativeHigh();
            }

            public virtual Int64Value GetAltWide()
            {
                return GetWideHigh();
            }
        }
    }
}
