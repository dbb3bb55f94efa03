using System;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        private partial class NativeIntNode : ConstantNode
        {
            /// <summary>
            /// Addition without an overflow check. The operand rules are those of Divide: a
            /// wrapper is resolved, an Int32Value is widened through GetWideValue on a 64-bit host,
            /// another NativeIntNode is read at the native width, and any other operand throws.
            /// </summary>
            public override ArgumentValue Add(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.GetWideValue().Data.LongValue + ((Int32Value)a).GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(this.GetNativeValue().Bits.IntValue + ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.GetWideValue().Data.LongValue + ((NativeIntNode)a).GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(this.GetNativeValue().Bits.IntValue + ((NativeIntNode)a).GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Checked signed addition: OverflowException past the long range on a 64-bit host and
            /// past the int range on a 32-bit host.
            /// </summary>
            public override ArgumentValue AddChecked(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.LongValue + ((Int32Value)a).GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(this.GetNativeValue().Bits.IntValue + ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.LongValue + ((NativeIntNode)a).GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(this.GetNativeValue().Bits.IntValue + ((NativeIntNode)a).GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Checked addition of the unsigned views, so -1 + 1 overflows.
            /// </summary>
            public override ArgumentValue AddCheckedUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.ULongValue + ((Int32Value)a).GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.GetNativeValue().Bits.UIntValue + ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.ULongValue + ((NativeIntNode)a).GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.GetNativeValue().Bits.UIntValue + ((NativeIntNode)a).GetNativeValue().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Subtract(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.GetWideValue().Data.LongValue - ((Int32Value)a).GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(this.GetNativeValue().Bits.IntValue - ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.GetWideValue().Data.LongValue - ((NativeIntNode)a).GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(this.GetNativeValue().Bits.IntValue - ((NativeIntNode)a).GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue SubtractChecked(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.LongValue - ((Int32Value)a).GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(this.GetNativeValue().Bits.IntValue - ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.LongValue - ((NativeIntNode)a).GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(this.GetNativeValue().Bits.IntValue - ((NativeIntNode)a).GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Checked subtraction of the unsigned views, so 0 - 1 overflows.
            /// </summary>
            public override ArgumentValue SubtractCheckedUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.ULongValue - ((Int32Value)a).GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.GetNativeValue().Bits.UIntValue - ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.ULongValue - ((NativeIntNode)a).GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.GetNativeValue().Bits.UIntValue - ((NativeIntNode)a).GetNativeValue().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Multiply(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.GetWideValue().Data.LongValue * ((Int32Value)a).GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(this.GetNativeValue().Bits.IntValue * ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.GetWideValue().Data.LongValue * ((NativeIntNode)a).GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(this.GetNativeValue().Bits.IntValue * ((NativeIntNode)a).GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue MultiplyChecked(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.LongValue * ((Int32Value)a).GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(this.GetNativeValue().Bits.IntValue * ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.LongValue * ((NativeIntNode)a).GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(this.GetNativeValue().Bits.IntValue * ((NativeIntNode)a).GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.ULongValue * ((Int32Value)a).GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.GetNativeValue().Bits.UIntValue * ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.GetWideValue().Data.ULongValue * ((NativeIntNode)a).GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.GetNativeValue().Bits.UIntValue * ((NativeIntNode)a).GetNativeValue().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Operands are reversed here: the result is a minus this node.
            /// </summary>
            public ArgumentValue SubtractFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((Int32Value)a).GetWideValue().Data.LongValue - this.GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(((Int32Value)a).Bits.IntValue - this.GetNativeValue().Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((NativeIntNode)a).GetWideValue().Data.LongValue - this.GetWideValue().Data.LongValue)
                        : new NativeIntNode((long)(((NativeIntNode)a).GetNativeValue().Bits.IntValue - this.GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Reversed checked signed subtraction: a minus this node.
            /// </summary>
            public ArgumentValue CheckedSubtractFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((Int32Value)a).GetWideValue().Data.LongValue - this.GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(((Int32Value)a).Bits.IntValue - this.GetNativeValue().Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((NativeIntNode)a).GetWideValue().Data.LongValue - this.GetWideValue().Data.LongValue))
                        : new NativeIntNode((long)checked(((NativeIntNode)a).GetNativeValue().Bits.IntValue - this.GetNativeValue().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Reversed checked subtraction of the unsigned views: a minus this node.
            /// </summary>
            public ArgumentValue CheckedSubtractFromUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((Int32Value)a).GetWideValue().Data.ULongValue - this.GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(((Int32Value)a).Bits.UIntValue - this.GetNativeValue().Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((NativeIntNode)a).GetWideValue().Data.ULongValue - this.GetWideValue().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(((NativeIntNode)a).GetNativeValue().Bits.UIntValue - this.GetNativeValue().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Negate()
            {
                return System.IntPtr.Size == 8
                    ? new NativeIntNode(-this.GetWideValue().Data.LongValue)
                    : new NativeIntNode((long)-this.GetNativeValue().Bits.IntValue);
            }

            /// <summary>
            /// Each comparison reads this node against a. Int32Value hands its own comparisons here
            /// mirrored, with itself as a.
            /// </summary>
            public override bool IsGreaterOrEqual(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue >= ((Int32Value)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue >= ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue >= ((NativeIntNode)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue >= ((NativeIntNode)a).GetNativeValue().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsGreaterOrEqualUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue >= ((Int32Value)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue >= ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue >= ((NativeIntNode)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue >= ((NativeIntNode)a).GetNativeValue().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsGreaterThan(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue > ((Int32Value)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue > ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue > ((NativeIntNode)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue > ((NativeIntNode)a).GetNativeValue().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsGreaterThanUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue > ((Int32Value)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue > ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue > ((NativeIntNode)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue > ((NativeIntNode)a).GetNativeValue().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessOrEqual(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue <= ((Int32Value)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue <= ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue <= ((NativeIntNode)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue <= ((NativeIntNode)a).GetNativeValue().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessOrEqualUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue <= ((Int32Value)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue <= ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue <= ((NativeIntNode)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue <= ((NativeIntNode)a).GetNativeValue().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessThan(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue < ((Int32Value)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue < ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue < ((NativeIntNode)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue < ((NativeIntNode)a).GetNativeValue().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessThanUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue < ((Int32Value)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue < ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.ULongValue < ((NativeIntNode)a).GetWideValue().Data.ULongValue
                        : this.GetNativeValue().Bits.UIntValue < ((NativeIntNode)a).GetNativeValue().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Null and wrapper operands decide the result themselves with this node passed in.
            /// Otherwise only an Int32Value, widened as in the operations, or another NativeIntNode
            /// can match, by equal bits at the native width; any other operand gives false.
            /// </summary>
            internal override bool Matches(ArgumentValue a)
            {
                if (a.IsNull())
                    return ((ObjectArgument)a).Matches(this);
                if (a.IsWrapper())
                    return ((DeferredNode)a).Matches(this);
                ArgumentValue b = a.Resolve();
                if (b.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue == ((Int32Value)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue == ((Int32Value)a).Bits.IntValue;
                if (b.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.GetWideValue().Data.LongValue == ((NativeIntNode)a).GetWideValue().Data.LongValue
                        : this.GetNativeValue().Bits.IntValue == ((NativeIntNode)a).GetNativeValue().Bits.IntValue;
                return false;
            }

            /// <summary>
            /// A null operand always gives false, unlike Matches. Wrappers decide for themselves.
            /// For an Int32Value or a NativeIntNode the result is true exactly when the bits
            /// differ; any other operand gives false.
            /// </summary>
            internal override bool IsCompatibleWith(ArgumentValue a)
            {
                if (a.IsNull())
                    return false;
                if (a.IsWrapper())
                    return ((DeferredNode)a).IsCompatibleWith(this);
                ArgumentValue b = a.Resolve();
                if (b.IsConstant())
                    return System.IntPtr.Size == 8
                        ? !(this.GetWideValue().Data.ULongValue == ((Int32Value)a).GetWideValue().Data.ULongValue)
                        : !(this.GetNativeValue().Bits.UIntValue == ((Int32Value)a).Bits.UIntValue);
                if (b.IsReference())
                    return System.IntPtr.Size == 8
                        ? !(this.GetWideValue().Data.ULongValue == ((NativeIntNode)a).GetWideValue().Data.ULongValue)
                        : !(this.GetNativeValue().Bits.UIntValue == ((NativeIntNode)a).GetNativeValue().Bits.UIntValue);
                return false;
            }

            public override Int32Value GetStride()
            {
                return Inner.GetStride();
            }

            public override Int64Value GetWideSecond()
            {
                return Inner.GetWideSecond();
            }

            public override Int64Value GetWideThird()
            {
                return Inner.GetWideThird();
            }

            public override Int32Value GetIndex()
            {
                return Inner.GetIndex();
            }

            public override Int32Value GetIndexUnsigned()
            {
                return Inner.GetIndexUnsigned();
            }

            public override Int32Value GetShift()
            {
                return Inner.GetShift();
            }

            public override Int32Value GetFlags()
            {
                return Inner.GetFlags();
            }

            public override Int32Value GetTag()
            {
                return Inner.GetTag();
            }

            public override Int32Value GetKind()
            {
                return Inner.GetKind();
            }

            public override Int64Value GetWideUnsigned()
            {
                return Inner.GetWideUnsigned();
            }

            public override Int64Value GetWideMask()
            {
                return Inner.GetWideMask();
            }

            public override DoubleArgument GetNodeKind()
            {
                return Inner.GetNodeKind();
            }

            public override DoubleArgument GetNodeKindAlt()
            {
                return Inner.GetNodeKindAlt();
            }

            public override DoubleArgument GetNodeKindThird()
            {
                return Inner.GetNodeKindThird();
            }

            public override NativeIntNode GetTerm()
            {
                return Inner.GetTerm();
            }

            public override NativeIntNode GetTermAlt()
            {
                return Inner.GetTermAlt();
            }

            public override NativeIntNode GetTermSecond()
            {
                return Inner.GetTermSecond();
            }

            public override NativeIntNode GetTermThird()
            {
                return Inner.GetTermThird();
            }

            public override NativeIntNode GetTermFourth()
            {
                return Inner.GetTermFourth();
            }

            public override NativeIntNode GetTermUnsigned()
            {
                return Inner.GetTermUnsigned();
            }
        }
    }
}
