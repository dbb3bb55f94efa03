/*
 * Folds 32-bit integer operations where the receiver is a constant: division and remainder,
 * bitwise logic, shifts, and signed and unsigned comparisons, plus match and compatibility checks
 * against other argument values. Each binary method first unwraps a wrapper operand once with
 * Resolve. When the operand is a constant, it computes the result straight from the two stored bit
 * patterns. When the operand is a reference, it hands the work to that operand's NativeIntNode and
 * passes this value across. Any other operand kind ends in InvalidStackStateException. The shown
 * operations build a new Int32Value for their result rather than assigning to Bits.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;
using App.Licensing;
namespace DynamicIL {
    internal partial class DynamicEmitHelpers {
        partial class Int32Value : DynamicEmitHelpers.ConstantNode
        {
            /// <summary>
            /// Performs signed 32-bit division, this value divided by a. C#
            /// truncates toward zero, so 7 / -2 gives -3. A zero divisor throws
            /// DivideByZeroException, and int.MinValue / -1 throws OverflowException.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue Divide(DynamicEmitHelpers.ArgumentValue a)
            {
                // A wrapper is unwrapped once so the checks below see the value it stands for;
                // Resolve on an Int32Value returns the same instance.
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // The cast assumes any constant reaching this point is an Int32Value; another
                    // constant type would raise InvalidCastException here.
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue / ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    // A reference operand takes over the division through its NativeIntNode, which
                    // receives this value. A From method is called here, rather than the plain
                    // operation as in the bitwise methods, because operand order matters for
                    // division.
                    return ((DynamicEmitHelpers.NativeIntNode)a).DivideFrom(this);
                }
                // Anything left after unwrapping that is neither a constant nor a reference cannot
                // take part and is reported as a bad stack state.
                throw new DynamicEmitHelpers.InvalidStackStateException();
            }

            public override DynamicEmitHelpers.ArgumentValue DivideUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // Both bit patterns are read as uint. So -1 / 2 becomes 4294967295 / 2 =
                    // 2147483647, where the signed Divide gives 0. A zero divisor still throws
                    // DivideByZeroException.
                    return new DynamicEmitHelpers.Int32Value(Bits.UIntValue / ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).DivideUnsignedFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue Remainder(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // The result of C# remainder takes the sign of the dividend: -7 % 2 gives -1
                    // and 7 % -2 gives 1. A zero divisor throws DivideByZeroException.
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue % ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).RemainderFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue RemainderUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // The same bits read as uint give different results: -7 is 4294967289, and
                    // 4294967289 % 2 gives 1 rather than -1.
                    return new DynamicEmitHelpers.Int32Value(Bits.UIntValue % ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).RemainderUnsignedFrom(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue BitwiseAnd(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue & ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    // AND is commutative, so the node's own BitwiseAnd can take this value
                    // directly with the operands swapped, and no From variant is needed.
                    return ((DynamicEmitHelpers.NativeIntNode)a).BitwiseAnd(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue BitwiseOr(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue | ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    // OR is commutative, so the node's BitwiseOr is called with the operands
                    // swapped.
                    return ((DynamicEmitHelpers.NativeIntNode)a).BitwiseOr(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue BitwiseNot()
            {
                // Flips all 32 bits; since ~x equals -x - 1, 0 becomes -1 and 5 becomes -6. No
                // operand checks are needed for this unary operation.
                return new DynamicEmitHelpers.Int32Value(~this.Bits.IntValue);
            }

            public override DynamicEmitHelpers.ArgumentValue BitwiseXor(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue ^ ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    // XOR is commutative, so the swapped call gives the same result as this ^ a.
                    return ((DynamicEmitHelpers.NativeIntNode)a).BitwiseXor(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue ShiftLeft(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // For int, C# uses only the low five bits of the shift count. A count of 33
                    // shifts by 1, and 1 << 32 stays 1.
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue << ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).ShiftLeftFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue ShiftRight(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // A right shift of a signed int copies the sign bit in, so -8 >> 1 gives -4.
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue >> ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).ShiftRightFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override DynamicEmitHelpers.ArgumentValue ShiftRightUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    // The left side is read as uint so zeros shift in: -8, read as 4294967288, >>
                    // 1 gives 2147483644. The count is the signed value, still masked to its low
                    // five bits.
                    return new DynamicEmitHelpers.Int32Value(Bits.UIntValue >> ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).ShiftRightUnsignedFrom(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override string ToString()
            {
                // The listed kinds print the signed reading and every other kind prints the
                // unsigned one. So the all-ones pattern shows as -1 for Int32 but as 4294967295
                // otherwise.
                switch (Kind)
                {
                    case DynamicEmitHelpers.ElementKind.SByte:
                    case DynamicEmitHelpers.ElementKind.Int16:
                    case DynamicEmitHelpers.ElementKind.Int32:
                    case DynamicEmitHelpers.ElementKind.Boolean:
                        return this.Bits.IntValue.ToString();
                    default:
                        return this.Bits.UIntValue.ToString();
                }
            }

            internal override DynamicEmitHelpers.ArgumentValue Resolve()
            {
                // A constant is already its own final value, so the Resolve calls in Matches and
                // IsCompatibleWith leave a constant operand unchanged.
                return this;
            }

            internal override bool IsComposite()
            {
                // Returning true lets an Int32Value pass the IsComposite gate in Matches and
                // IsCompatibleWith when it is the resolved operand.
                return true;
            }

            internal override bool Matches(DynamicEmitHelpers.ArgumentValue a)
            {
                // Object and wrapper operands are checked before any resolving, and each decides
                // the match itself with this constant passed in.
                if (a.IsObject()) {
                    return ((DynamicEmitHelpers.ObjectArgument)a).Matches(this);
                }
                if (a.IsWrapper()) {
                    return ((DynamicEmitHelpers.DeferredNode)a).Matches(this);
                }
                DynamicEmitHelpers.ArgumentValue resolved = a.Resolve();

                // Non-composite and parameter values never match this constant, whatever they
                // resolve to.
                if (!resolved.IsComposite()) {
                    return false;
                }
                if (resolved.IsParameter()) {
                    return false;
                }
                if (resolved.IsConstant()) {
                    // Two constants match when their signed values are equal; for 32 bits this is
                    // the same as equal bit patterns, so -1 matches only -1.
                    return this.Bits.IntValue == ((DynamicEmitHelpers.Int32Value)resolved).Bits.IntValue;
                }
                // Any remaining composite value is treated as a native-int node and asked to match
                // against this constant.
                return ((DynamicEmitHelpers.NativeIntNode)resolved).Matches(this);

            }

            /// <summary>
            /// Returns a itself when it is a ConstantNode, or else the constant a wrapper resolves
            /// to. Anything else, including a wrapper that resolves to a non-constant, yields null.
            /// </summary>
            static DynamicEmitHelpers.ConstantNode AsConstant(DynamicEmitHelpers.ArgumentValue a) {
                DynamicEmitHelpers.ConstantNode constant = a as DynamicEmitHelpers.ConstantNode;

                if (constant == null && a.IsWrapper()) {
                    constant = (a.Resolve() as DynamicEmitHelpers.ConstantNode);
                }
                return constant;
            }

            internal override bool IsCompatibleWith(DynamicEmitHelpers.ArgumentValue a)
            {
                // An object operand is never compatible with this integer constant, and a wrapper
                // decides for itself with this value passed in.
                if (a.IsObject()) {
                    return false;
                }
                if (a.IsWrapper()) {
                    return ((DynamicEmitHelpers.DeferredNode)a).IsCompatibleWith(this);
                }
                DynamicEmitHelpers.ArgumentValue resolved = a.Resolve();

                if (!resolved.IsComposite()) {
                    return false;
                }
                if (resolved.IsParameter()) {
                    return false;
                }
                if (resolved.IsConstant()) {
                    // For two constants the result is true only when their unsigned bit patterns
                    // differ: 5 against 6 gives true, 5 against 5 gives false.
                    return !(this.Bits.UIntValue == ((DynamicEmitHelpers.Int32Value)resolved).Bits.UIntValue);
                }

                // Other composite values are cast to NativeIntNode and answer the check
                // themselves, with this value passed in.
                return ((DynamicEmitHelpers.NativeIntNode)resolved).IsCompatibleWith(this);
            }

            public override bool IsGreaterOrEqual(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    return this.Bits.IntValue >= ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue;
                }

                if (a.IsReference()) {
                    // The comparison is mirrored because the operands are swapped: this >= a holds
                    // exactly when a <= this, so the node's IsLessOrEqual is asked.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsLessOrEqual(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsGreaterOrEqualUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    // The unsigned reading changes the order of negative patterns: -1 >= 1 is
                    // false in the signed method but true here, as 4294967295 >= 1.
                    return this.Bits.UIntValue >= ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue;
                }

                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsLessOrEqualUnsigned(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsGreaterThan(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    return this.Bits.IntValue > ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue;
                }

                if (a.IsReference()) {
                    // Mirrored the same way: this > a holds exactly when a < this.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsLessThan(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsGreaterThanUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    // Unsigned, so -1 > 1 is true here, since the left side reads as 4294967295.
                    return this.Bits.UIntValue > ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue;
                }

                if (a.IsReference()) {
                    // Mirrored unsigned check: this > a holds exactly when a < this.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsLessThanUnsigned(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsLessOrEqual(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    return this.Bits.IntValue <= ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue;
                }

                if (a.IsReference()) {
                    // Mirrored: this <= a holds exactly when a >= this.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsGreaterOrEqual(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsLessOrEqualUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    return this.Bits.UIntValue <= ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue;
                }

                if (a.IsReference()) {
                    // Mirrored unsigned check: this <= a holds exactly when a >= this.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsGreaterOrEqualUnsigned(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsLessThan(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    return this.Bits.IntValue < ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue;
                }

                if (a.IsReference()) {
                    // Mirrored: this < a holds exactly when a > this.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsGreaterThan(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            public override bool IsLessThanUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    // Unsigned, so 1 < -1 is true here, because -1 reads as 4294967295.
                    return this.Bits.UIntValue < ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue;
                }

                if (a.IsReference()) {
                    // Mirrored unsigned check: this < a holds exactly when a > this.
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsGreaterThanUnsigned(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }
        }
    }
}
