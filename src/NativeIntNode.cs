/*
 * Performs native-width integer arithmetic and comparisons on interpreter values, choosing the
 * width at each call from IntPtr.Size. A 64-bit host computes on the long or ulong views of both
 * sides. A 32-bit host computes on the int or uint views and widens the result into the
 * constructor. Every binary operation first resolves a wrapper operand, then accepts an Int32Value
 * or another NativeIntNode, and throws InvalidStackStateException for anything else. Arithmetic
 * always returns a new node and leaves this one as it was. Conversions are forwarded to Inner.
 */
using System;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        private partial class NativeIntNode : ConstantNode
        {
            /// <summary>
            /// Addition without an overflow check. The operand rules are those of Divide: a
            /// wrapper is resolved, an Int32Value is widened through ToInt64 on a 64-bit host,
            /// another NativeIntNode is read at the native width, and any other operand throws.
            /// </summary>
            public override ArgumentValue Add(ArgumentValue a)
            {
                // Resolving first means a wrapper such as a reference to a slot is computed on the
                // value it currently holds. The kind tests below therefore see that value, not the
                // wrapper.
                a = a.IsWrapper() ? a.Resolve() : a;
                // The cast assumes that only an Int32Value reports IsConstant; any other type
                // reporting it would fail with InvalidCastException before the kind check can
                // throw. On a 32-bit host the sum is formed in int with no checked block, so it
                // wraps before the widening cast: 2147483647 + 1 gives -2147483648, which is
                // sign-extended into the long.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue + ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue + ((Int32Value)a).Bits.IntValue));
                // IsReference marks another NativeIntNode, and both sides are read at the same
                // width: on a 64-bit host, 5 + -7 gives -2.
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue + ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue + ((NativeIntNode)a).ToInt32().Bits.IntValue));
                // Reached for any resolved operand that reports neither kind. No partial result is
                // built.
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Checked signed addition: OverflowException past the long range on a 64-bit host and
            /// past the int range on a 32-bit host.
            /// </summary>
            public override ArgumentValue AddChecked(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // The checked block covers only the arithmetic, and the later int-to-long widening
                // cannot overflow. On a 32-bit host 2147483647 + 1 therefore throws, while the
                // same sum on a 64-bit host gives 2147483648.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.LongValue + ((Int32Value)a).ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(this.ToInt32().Bits.IntValue + ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.LongValue + ((NativeIntNode)a).ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(this.ToInt32().Bits.IntValue + ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Checked addition of the unsigned views, so -1 + 1 overflows.
            /// </summary>
            public override ArgumentValue AddCheckedUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // On a 32-bit host the uint sum is cast to ulong, which zero-extends it before the
                // ulong constructor overload runs. A sum of 4294967295 is passed as 4294967295,
                // not as the -1 that the signed variants would pass.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.ULongValue + ((Int32Value)a).ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.ToInt32().Bits.UIntValue + ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.ULongValue + ((NativeIntNode)a).ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.ToInt32().Bits.UIntValue + ((NativeIntNode)a).ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Subtract(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // The order is this node minus a, and SubtractFrom gives the reverse. With no
                // checked block, long.MinValue - 1 on a 64-bit host wraps to long.MaxValue.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue - ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue - ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue - ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue - ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue SubtractChecked(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Only signed overflow throws. On a 32-bit host -2147483648 - 1 throws, while 0 -
                // 1 gives -1; compare SubtractCheckedUnsigned.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.LongValue - ((Int32Value)a).ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(this.ToInt32().Bits.IntValue - ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.LongValue - ((NativeIntNode)a).ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(this.ToInt32().Bits.IntValue - ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Checked subtraction of the unsigned views, so 0 - 1 overflows.
            /// </summary>
            public override ArgumentValue SubtractCheckedUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // A difference that fits is widened to ulong as in AddCheckedUnsigned. So on a
                // 32-bit host 3 - 2 passes 1 to the ulong constructor, while 2 - 3 throws.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.ULongValue - ((Int32Value)a).ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.ToInt32().Bits.UIntValue - ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.ULongValue - ((NativeIntNode)a).ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.ToInt32().Bits.UIntValue - ((NativeIntNode)a).ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Multiply(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // On a 32-bit host the product keeps only its low 32 bits before widening: 65536 *
                // 65536 gives 0 there, whereas the 64-bit path gives 4294967296.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue * ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue * ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue * ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue * ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue MultiplyChecked(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // The check is signed. On a 32-bit host 65536 * 32768 = 2147483648 exceeds
                // int.MaxValue and throws, while -65536 * 32768 = -2147483648 fits.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.LongValue * ((Int32Value)a).ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(this.ToInt32().Bits.IntValue * ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.LongValue * ((NativeIntNode)a).ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(this.ToInt32().Bits.IntValue * ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Both views are unsigned, so a negative operand counts as a very large value. On
                // a 32-bit host -1 * 2 is 4294967295 * 2 and throws, while 65536 * 32768 =
                // 2147483648 fits in uint.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.ULongValue * ((Int32Value)a).ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.ToInt32().Bits.UIntValue * ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(this.ToInt64().Data.ULongValue * ((NativeIntNode)a).ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(this.ToInt32().Bits.UIntValue * ((NativeIntNode)a).ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Operands are reversed here: the result is a minus this node.
            /// </summary>
            public ArgumentValue SubtractFrom(ArgumentValue a)
            {
                // Not an override, so a caller needs a reference typed as NativeIntNode to reach
                // it. The operand kinds are handled as in Subtract. Example on a 64-bit host: this
                // node 3 and a = 10 gives 7.
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((Int32Value)a).ToInt64().Data.LongValue - this.ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(((Int32Value)a).Bits.IntValue - this.ToInt32().Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((NativeIntNode)a).ToInt64().Data.LongValue - this.ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(((NativeIntNode)a).ToInt32().Bits.IntValue - this.ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Reversed checked signed subtraction: a minus this node.
            /// </summary>
            public ArgumentValue CheckedSubtractFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // The overflow test is the signed one, in the reversed order: on a 32-bit host, a
                // = -2147483648 and this node 1 throws OverflowException.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((Int32Value)a).ToInt64().Data.LongValue - this.ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(((Int32Value)a).Bits.IntValue - this.ToInt32().Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((NativeIntNode)a).ToInt64().Data.LongValue - this.ToInt64().Data.LongValue))
                        : new NativeIntNode((long)checked(((NativeIntNode)a).ToInt32().Bits.IntValue - this.ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Reversed checked subtraction of the unsigned views: a minus this node.
            /// </summary>
            public ArgumentValue CheckedSubtractFromUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Throws whenever a is below this node in the unsigned view. With a = 2 and this
                // node 3 it throws; with a = 3 and this node 2 it gives 1.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((Int32Value)a).ToInt64().Data.ULongValue - this.ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(((Int32Value)a).Bits.UIntValue - this.ToInt32().Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(checked(((NativeIntNode)a).ToInt64().Data.ULongValue - this.ToInt64().Data.ULongValue))
                        : new NativeIntNode((ulong)checked(((NativeIntNode)a).ToInt32().Bits.UIntValue - this.ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            public override ArgumentValue Negate()
            {
                // Takes no operand, so nothing is resolved and no operand check can throw. With no
                // checked block, negating -2147483648 on a 32-bit host leaves -2147483648 before
                // widening, and long.MinValue on a 64-bit host stays long.MinValue.
                return System.IntPtr.Size == 8
                    ? new NativeIntNode(-this.ToInt64().Data.LongValue)
                    : new NativeIntNode((long)-this.ToInt32().Bits.IntValue);
            }

            /// <summary>
            /// Each comparison reads this node against a. Int32Value hands its own comparisons here
            /// mirrored, with itself as a.
            /// </summary>
            public override bool IsGreaterOrEqual(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // This is the signed view: on a 64-bit host, -1 >= 1 is false.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue >= ((Int32Value)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue >= ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue >= ((NativeIntNode)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue >= ((NativeIntNode)a).ToInt32().Bits.IntValue;
                // The comparisons handle operands like the arithmetic does. A resolved operand
                // that is neither an Int32Value nor a NativeIntNode throws here instead of giving
                // false, unlike Matches.
                throw new InvalidStackStateException();
            }

            public override bool IsGreaterOrEqualUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // In the unsigned view -1 reads as the largest value, so -1 >= 1 is true here but
                // false in IsGreaterOrEqual.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue >= ((Int32Value)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue >= ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue >= ((NativeIntNode)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue >= ((NativeIntNode)a).ToInt32().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsGreaterThan(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Equal operands give false; of the two signed greater-than tests, only
                // IsGreaterOrEqual accepts them.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue > ((Int32Value)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue > ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue > ((NativeIntNode)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue > ((NativeIntNode)a).ToInt32().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsGreaterThanUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Zero is the smallest unsigned value, so with this node 0 the result is false for
                // every operand.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue > ((Int32Value)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue > ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue > ((NativeIntNode)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue > ((NativeIntNode)a).ToInt32().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessOrEqual(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Signed: -5 <= 3 is true.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue <= ((Int32Value)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue <= ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue <= ((NativeIntNode)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue <= ((NativeIntNode)a).ToInt32().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessOrEqualUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Unsigned: -5 <= 3 is false, since -5 reads as a value near the top of the range.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue <= ((Int32Value)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue <= ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue <= ((NativeIntNode)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue <= ((NativeIntNode)a).ToInt32().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessThan(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Strict test: equal operands give false.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue < ((Int32Value)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue < ((Int32Value)a).Bits.IntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue < ((NativeIntNode)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue < ((NativeIntNode)a).ToInt32().Bits.IntValue;
                throw new InvalidStackStateException();
            }

            public override bool IsLessThanUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // Unsigned strict test: 0 < -1 is true, because -1 reads as the largest value.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue < ((Int32Value)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue < ((Int32Value)a).Bits.UIntValue;
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.ULongValue < ((NativeIntNode)a).ToInt64().Data.ULongValue
                        : this.ToInt32().Bits.UIntValue < ((NativeIntNode)a).ToInt32().Bits.UIntValue;
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Null and wrapper operands decide the result themselves with this node passed in.
            /// Otherwise only an Int32Value, widened as in the operations, or another NativeIntNode
            /// can match, by equal bits at the native width; any other operand gives false.
            /// </summary>
            internal override bool Matches(ArgumentValue a)
            {
                if (a.IsObject())
                    return ((ObjectArgument)a).Matches(this);
                if (a.IsWrapper())
                    return ((DeferredNode)a).Matches(this);
                ArgumentValue b = a.Resolve();
                // On a 32-bit host only the 32-bit views are compared, matching the width the
                // arithmetic uses.
                if (b.IsConstant())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue == ((Int32Value)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue == ((Int32Value)a).Bits.IntValue;
                if (b.IsReference())
                    return System.IntPtr.Size == 8
                        ? this.ToInt64().Data.LongValue == ((NativeIntNode)a).ToInt64().Data.LongValue
                        : this.ToInt32().Bits.IntValue == ((NativeIntNode)a).ToInt32().Bits.IntValue;
                // Unlike the arithmetic and comparisons, an unsupported operand gives false here
                // rather than an exception.
                return false;
            }

            /// <summary>
            /// A null operand always gives false, unlike Matches. Wrappers decide for themselves.
            /// For an Int32Value or a NativeIntNode the result is true exactly when the bits
            /// differ; any other operand gives false.
            /// </summary>
            internal override bool IsCompatibleWith(ArgumentValue a)
            {
                if (a.IsObject())
                    return false;
                if (a.IsWrapper())
                    return ((DeferredNode)a).IsCompatibleWith(this);
                ArgumentValue b = a.Resolve();
                // The unsigned views are read, but bit equality does not depend on signedness. For
                // both kinds the result is therefore the negation of the equality test in Matches:
                // 5 against 5 gives false, and 5 against 6 gives true.
                if (b.IsConstant())
                    return System.IntPtr.Size == 8
                        ? !(this.ToInt64().Data.ULongValue == ((Int32Value)a).ToInt64().Data.ULongValue)
                        : !(this.ToInt32().Bits.UIntValue == ((Int32Value)a).Bits.UIntValue);
                if (b.IsReference())
                    return System.IntPtr.Size == 8
                        ? !(this.ToInt64().Data.ULongValue == ((NativeIntNode)a).ToInt64().Data.ULongValue)
                        : !(this.ToInt32().Bits.UIntValue == ((NativeIntNode)a).ToInt32().Bits.UIntValue);
                return false;
            }

            /// <summary>
            /// This and every conversion below forward unchanged to Inner. Their ranges, overflow
            /// behaviour and result come from Inner, not from the IntPtr.Size logic above.
            /// </summary>
            public override Int32Value ToInt32CheckedUnsigned()
            {
                return Inner.ToInt32CheckedUnsigned();
            }

            public override Int64Value ToInt64Checked()
            {
                return Inner.ToInt64Checked();
            }

            public override Int64Value ToInt64CheckedUnsigned()
            {
                return Inner.ToInt64CheckedUnsigned();
            }

            public override Int32Value ToByteChecked()
            {
                return Inner.ToByteChecked();
            }

            public override Int32Value ToByteCheckedUnsigned()
            {
                return Inner.ToByteCheckedUnsigned();
            }

            public override Int32Value ToUInt16Checked()
            {
                return Inner.ToUInt16Checked();
            }

            public override Int32Value ToUInt16CheckedUnsigned()
            {
                return Inner.ToUInt16CheckedUnsigned();
            }

            public override Int32Value ToUInt32Checked()
            {
                return Inner.ToUInt32Checked();
            }

            public override Int32Value ToUInt32CheckedUnsigned()
            {
                return Inner.ToUInt32CheckedUnsigned();
            }

            public override Int64Value ToUInt64Checked()
            {
                return Inner.ToUInt64Checked();
            }

            public override Int64Value ToUInt64CheckedUnsigned()
            {
                return Inner.ToUInt64CheckedUnsigned();
            }

            /// <summary>
            /// The floating conversions are forwarded the same way. None of them reads IntPtr.Size
            /// here.
            /// </summary>
            public override DoubleArgument ToSingle()
            {
                return Inner.ToSingle();
            }

            public override DoubleArgument ToDouble()
            {
                return Inner.ToDouble();
            }

            public override DoubleArgument ToDoubleUnsigned()
            {
                return Inner.ToDoubleUnsigned();
            }

            public override NativeIntNode ToNativeInt()
            {
                return Inner.ToNativeInt();
            }

            public override NativeIntNode ToNativeUInt()
            {
                return Inner.ToNativeUInt();
            }

            /// <summary>
            /// The checked native conversions also return whatever node Inner produces. Overflow,
            /// if any, is raised there.
            /// </summary>
            public override NativeIntNode ToNativeIntChecked()
            {
                return Inner.ToNativeIntChecked();
            }

            public override NativeIntNode ToNativeUIntChecked()
            {
                return Inner.ToNativeUIntChecked();
            }

            public override NativeIntNode ToNativeIntCheckedUnsigned()
            {
                return Inner.ToNativeIntCheckedUnsigned();
            }

            public override NativeIntNode ToNativeUIntCheckedUnsigned()
            {
                return Inner.ToNativeUIntCheckedUnsigned();
            }
        }
    }
}
