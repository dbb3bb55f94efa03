/*
 * Folds arithmetic, bitwise and shift operations on a native-sized integer constant node into new
 * NativeIntNode results. Each binary method first replaces a wrapper operand with its resolved
 * value. It then accepts either a constant operand, read as an Int32Value, or a reference operand,
 * read as another NativeIntNode, and any other operand raises InvalidStackStateException.
 * IntPtr.Size picks the width at run time: on a 64-bit host both operands are read through
 * ToInt64, otherwise through ToInt32, and the 32-bit result is widened to long for the new node.
 * Methods ending in From swap the operands, so the argument becomes the left-hand side.
 */
using System;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        private partial class NativeIntNode : ConstantNode
        {
            /// <summary>
            /// Computes this / a, truncating toward zero as C# integer division does, so 7 / -2
            /// gives -3. A zero divisor in either branch throws DivideByZeroException, not
            /// InvalidStackStateException.
            /// </summary>
            public override ArgumentValue Divide(ArgumentValue a)
            {
                // Resolving first means the IsConstant and IsReference tests below see the
                // underlying value rather than the wrapper around it.
                a = a.IsWrapper() ? a.Resolve() : a;
                // A constant operand must be an Int32Value, or the cast throws
                // InvalidCastException. On a 64-bit host it is read through ToInt64 before
                // the operation.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue / ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue / ((Int32Value)a).Bits.IntValue));
                // A reference operand is cast to NativeIntNode, so any other reference type throws
                // InvalidCastException here. On a 32-bit host both sides go through ToInt32.
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue / ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue / ((NativeIntNode)a).ToInt32().Bits.IntValue));
                // Reached when the resolved operand is neither constant nor reference, so no
                // result is produced for that case.
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Mirror of Divide with the operands swapped: the result is a / this, so this node is
            /// the divisor and a zero value here throws DivideByZeroException. Example: a = 20 and
            /// this = 6 give 3.
            /// </summary>
            public ArgumentValue DivideFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                // The constant operand is cast to Int32Value and, on a 64-bit host, widened
                // through ToInt64 before it is divided by this node.
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((Int32Value)a).ToInt64().Data.LongValue / this.ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(((Int32Value)a).Bits.IntValue / this.ToInt32().Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((NativeIntNode)a).ToInt64().Data.LongValue / this.ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(((NativeIntNode)a).ToInt32().Bits.IntValue / this.ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Treats both operands as unsigned. The 64-bit path divides ULongValue views and the
            /// 32-bit path divides UIntValue views, so the 32-bit quotient is a uint and widening
            /// it always gives a value from 0 to 4294967295, never a negative one.
            /// </summary>
            public override ArgumentValue DivideUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.ULongValue / ((Int32Value)a).ToInt64().Data.ULongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.UIntValue / ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.ULongValue / ((NativeIntNode)a).ToInt64().Data.ULongValue)
                        : new NativeIntNode((ulong)(this.ToInt32().Bits.UIntValue / ((NativeIntNode)a).ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Unsigned a / this, with this node as the divisor, so a zero unsigned view of this
            /// node throws DivideByZeroException.
            /// </summary>
            public ArgumentValue DivideUnsignedFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((Int32Value)a).ToInt64().Data.ULongValue / this.ToInt64().Data.ULongValue)
                        : new NativeIntNode((long)(((Int32Value)a).Bits.UIntValue / this.ToInt32().Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((NativeIntNode)a).ToInt64().Data.ULongValue / this.ToInt64().Data.ULongValue)
                        : new NativeIntNode((ulong)(((NativeIntNode)a).ToInt32().Bits.UIntValue / this.ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Signed remainder this % a. In C# the result takes the sign of the dividend, so -7 %
            /// 3 gives -1 and 7 % -3 gives 1.
            /// </summary>
            public override ArgumentValue Remainder(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue % ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue % ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue % ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue % ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Computes a % this, so the sign of the result follows a, the dividend: a = -7 and
            /// this = 3 give -1.
            /// </summary>
            public ArgumentValue RemainderFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((Int32Value)a).ToInt64().Data.LongValue % this.ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(((Int32Value)a).Bits.IntValue % this.ToInt32().Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((NativeIntNode)a).ToInt64().Data.LongValue % this.ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(((NativeIntNode)a).ToInt32().Bits.IntValue % this.ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Unsigned counterpart of Remainder. In the 32-bit path both operands are uint, so the
            /// widened result is never negative.
            /// </summary>
            public override ArgumentValue RemainderUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.ULongValue % ((Int32Value)a).ToInt64().Data.ULongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.UIntValue % ((Int32Value)a).Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.ULongValue % ((NativeIntNode)a).ToInt64().Data.ULongValue)
                        : new NativeIntNode((ulong)(this.ToInt32().Bits.UIntValue % ((NativeIntNode)a).ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Unsigned a % this, reading both operands through ULongValue on a 64-bit host and
            /// through UIntValue otherwise.
            /// </summary>
            public ArgumentValue RemainderUnsignedFrom(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((Int32Value)a).ToInt64().Data.ULongValue % this.ToInt64().Data.ULongValue)
                        : new NativeIntNode((long)(((Int32Value)a).Bits.UIntValue % this.ToInt32().Bits.UIntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(((NativeIntNode)a).ToInt64().Data.ULongValue % this.ToInt64().Data.ULongValue)
                        : new NativeIntNode((ulong)(((NativeIntNode)a).ToInt32().Bits.UIntValue % this.ToInt32().Bits.UIntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Combines the bits of both operands at native width. On a 32-bit host the int result
            /// keeps its sign when widened to long, so a result with bit 31 set becomes a negative
            /// long.
            /// </summary>
            public override ArgumentValue BitwiseAnd(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue & ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue & ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue & ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue & ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Same operand handling as BitwiseAnd, but with inclusive OR, so 0x0F | 0xF0 gives
            /// 0xFF.
            /// </summary>
            public override ArgumentValue BitwiseOr(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue | ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue | ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue | ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue | ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Unary, so no operand is resolved or checked. The complement is taken at native
            /// width, so 0 becomes -1 on either host.
            /// </summary>
            public override ArgumentValue BitwiseNot()
            {
                return System.IntPtr.Size == 8
                    ? new NativeIntNode(~this.ToInt64().Data.LongValue)
                    : new NativeIntNode((long)~this.ToInt32().Bits.IntValue);
            }

            /// <summary>
            /// XOR of the two operands at native width, so x ^ x gives 0 and x ^ -1 gives ~x.
            /// </summary>
            public override ArgumentValue BitwiseXor(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue ^ ((Int32Value)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue ^ ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue ^ ((NativeIntNode)a).ToInt64().Data.LongValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue ^ ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Shift counts are always read as a 32-bit int. C# masks the count to its low six bits
            /// for a long and its low five bits for an int, so a count of 65 shifts a 64-bit value
            /// by 1 and a count of 33 shifts a 32-bit value by 1.
            /// </summary>
            public override ArgumentValue ShiftLeft(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue << ((Int32Value)a).Bits.IntValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue << ((Int32Value)a).Bits.IntValue));
                // For a reference operand on a 64-bit host, the count comes from the IntValue view
                // of the operand's ToInt64 data, not from its full 64-bit value.
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue << ((NativeIntNode)a).ToInt64().Data.IntValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue << ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Arithmetic shift: the signed long or int keeps its sign, so -8 &gt;&gt; 1 gives -4.
            /// Counts are masked as in ShiftLeft.
            /// </summary>
            public override ArgumentValue ShiftRight(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue >> ((Int32Value)a).Bits.IntValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue >> ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.LongValue >> ((NativeIntNode)a).ToInt64().Data.IntValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.IntValue >> ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Logical shift: the value is read as ulong or uint, so zeros fill from the left and
            /// the widened 32-bit result is never negative.
            /// </summary>
            public override ArgumentValue ShiftRightUnsigned(ArgumentValue a)
            {
                a = a.IsWrapper() ? a.Resolve() : a;
                if (a.IsConstant())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.ULongValue >> ((Int32Value)a).Bits.IntValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.UIntValue >> ((Int32Value)a).Bits.IntValue));
                if (a.IsReference())
                    return System.IntPtr.Size == 8
                        ? new NativeIntNode(this.ToInt64().Data.ULongValue >> ((NativeIntNode)a).ToInt64().Data.IntValue)
                        : new NativeIntNode((long)(this.ToInt32().Bits.UIntValue >> ((NativeIntNode)a).ToInt32().Bits.IntValue));
                throw new InvalidStackStateException();
            }

            /// <summary>
            /// Takes an Int32Value directly, without resolving wrappers or checking host size, and
            /// shifts a right by this node's value. The shift is always done on 32 bits, so the
            /// count is masked to five bits and the uint result widens to a non-negative long.
            /// Example: a = 16 and this = 2 give 4.
            /// </summary>
            public ArgumentValue ShiftRightUnsignedFrom(Int32Value a)
            {
                return new NativeIntNode((long)(a.Bits.UIntValue >> this.ToInt32().Bits.IntValue));
            }

            /// <summary>
            /// Arithmetic 32-bit shift of a by this node's value, with the count taken from the
            /// IntValue view of ToInt64 data. Example: a = -16 and this = 2 give -4.
            /// </summary>
            public ArgumentValue ShiftRightFrom(Int32Value a)
            {
                return new NativeIntNode((long)(a.Bits.IntValue >> this.ToInt64().Data.IntValue));
            }

            /// <summary>
            /// 32-bit left shift of a by this node's value, done before widening, so bits pushed
            /// past bit 31 are lost. Example: a = 1 and this = 31 give -2147483648.
            /// </summary>
            public ArgumentValue ShiftLeftFrom(Int32Value a)
            {
                return new NativeIntNode((long)(a.Bits.IntValue << this.ToInt64().Data.IntValue));
            }

            /// <summary>
            /// Delegates to Inner's ToString, so the node prints exactly as Inner does.
            /// </summary>
            public override string ToString()
            {
                return Inner.ToString();
            }

            /// <summary>
            /// Returns the node itself, so resolving a NativeIntNode never swaps it for another
            /// value.
            /// </summary>
            internal override ArgumentValue Resolve()
            {
                return this;
            }

            /// <summary>
            /// Always reports the node as composite, whatever its value.
            /// </summary>
            internal override bool IsComposite()
            {
                return true;
            }
        }
    }
}
