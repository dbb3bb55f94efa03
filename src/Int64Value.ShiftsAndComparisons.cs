/*
 * Implements shifts and ordered comparisons for a 64-bit constant whose bits live in the Data
 * union. Each method first resolves a wrapper operand, then takes an operand for which IsParameter
 * holds as another Int64Value. Shifts also accept an Int32 or native int operand through ToInt32.
 * Signed variants read LongValue and unsigned ones read ULongValue from the same bits. An operand
 * of any other kind throws InvalidStackStateException.
 */
using System;
using System.Reflection;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using App.Licensing;
#nullable disable warnings
namespace DynamicIL {
    internal partial class DynamicEmitHelpers {
        private partial class Int64Value : ConstantNode {
            /// <summary>
            /// Arithmetic shift on LongValue, so the sign bit is copied in: -8 shifted by 1 gives
            /// -4. The count is the operand's low 32 bits, and C# uses only the low 6 bits of the
            /// count for a long, so a count of 65 shifts by 1.
            /// </summary>
            public override ArgumentValue ShiftRight(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                // The cast below relies on IsParameter holding only for an Int64Value operand.
                if (a.IsParameter()) {
                    return new Int64Value(Data.LongValue >> ((Int64Value)a).Data.IntValue);
                }
                // A 32-bit or native int count is first converted through ToInt32, and its
                // IntValue bits become the shift count.
                if (a.IsInt32OrNativeInt()) {
                    return new Int64Value(Data.LongValue >> ((ConstantNode)a).ToInt32().Bits.IntValue);
                }
                throw new InvalidStackStateException();
            }
            /// <summary>
            /// Logical right shift of the same bits read as unsigned: zeros are shifted in, so
            /// 0xFFFFFFFFFFFFFFF8 &gt;&gt; 1 gives 0x7FFFFFFFFFFFFFFC. The operand rules match
            /// ShiftRight.
            /// </summary>
            public override ArgumentValue ShiftRightUnsigned(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return new Int64Value(Data.ULongValue >> ((Int64Value)a).Data.IntValue);
                }
                if (a.IsInt32OrNativeInt()) {
                    return new Int64Value(Data.ULongValue >> ((ConstantNode)a).ToInt32().Bits.IntValue);
                }
                throw new InvalidStackStateException();
            }
            /// <summary>
            /// Kind2 picks the reading: only Int64 prints signed. All-ones bits print -1 as Int64
            /// but 18446744073709551615 for UInt64 or any narrower kind.
            /// </summary>
            public override string ToString() {
                if (Kind2 == ElementKind.Int64) {
                    return Data.LongValue.ToString();
                }
                return Data.ULongValue.ToString();
            }
            /// <summary>
            /// An Int64Value is already a final value, so resolving it yields itself.
            /// </summary>
            internal override ArgumentValue Resolve() {
                return this;
            }
            internal override bool IsComposite() {
                return true;
            }
            /// <summary>
            /// Object and wrapper operands decide the match themselves, with this value passed in.
            /// Otherwise the resolved operand must satisfy IsParameter, and all 64 bits are
            /// compared whatever either side's Kind2 is.
            /// </summary>
            internal override bool Matches(ArgumentValue a) {
                if (a.IsObject()) {
                    return ((ObjectArgument)a).Matches(this);
                }
                if (a.IsWrapper()) {
                    return ((DeferredNode)a).Matches(this);
                }
                ArgumentValue b = a.Resolve();
                if (!b.IsParameter()) {
                    return false;
                }
                return Data.LongValue == ((Int64Value)b).Data.LongValue;
            }
            /// <summary>
            /// Returns the operand as a ConstantNode and tries the resolved value only for a
            /// wrapper. Yields null when neither is a ConstantNode.
            /// </summary>
            private static ConstantNode AsPointerNode(ArgumentValue a) {
                ConstantNode b = a as ConstantNode;
                if (b == null && a.IsWrapper()) {
                    b = a.Resolve() as ConstantNode;
                }
                return b;
            }
            /// <summary>
            /// Object operands give false at once, and wrappers decide through DeferredNode with
            /// this value passed in.
            /// </summary>
            internal override bool IsCompatibleWith(ArgumentValue a) {
                if (a.IsObject()) {
                    return false;
                }
                if (a.IsWrapper()) {
                    return ((DeferredNode)a).IsCompatibleWith(this);
                }
                ArgumentValue b = a.Resolve();
                if (!b.IsParameter()) {
                    return false;
                }
                return !(Data.ULongValue == ((Int64Value)b).Data.ULongValue);
            }
            /// <summary>
            /// Unlike the shifts, comparisons accept only an operand for which IsParameter holds
            /// after resolving. An Int32 operand throws here rather than being widened.
            /// </summary>
            public override bool IsGreaterOrEqual(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.LongValue >= ((Int64Value)a).Data.LongValue;
                }
                throw new InvalidStackStateException();
            }
            /// <summary>
            /// Both sides are read as ULongValue. With this at -1 and the operand at 1 the result
            /// is true, because -1 becomes 18446744073709551615, while IsGreaterOrEqual gives
            /// false.
            /// </summary>
            public override bool IsGreaterOrEqualUnsigned(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.ULongValue >= ((Int64Value)a).Data.ULongValue;
                }
                throw new InvalidStackStateException();
            }
            public override bool IsGreaterThan(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.LongValue > ((Int64Value)a).Data.LongValue;
                }
                throw new InvalidStackStateException();
            }
            public override bool IsGreaterThanUnsigned(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.ULongValue > ((Int64Value)a).Data.ULongValue;
                }
                throw new InvalidStackStateException();
            }
            public override bool IsLessOrEqual(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.LongValue <= ((Int64Value)a).Data.LongValue;
                }
                throw new InvalidStackStateException();
            }
            public override bool IsLessOrEqualUnsigned(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.ULongValue <= ((Int64Value)a).Data.ULongValue;
                }
                throw new InvalidStackStateException();
            }
            public override bool IsLessThan(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.LongValue < ((Int64Value)a).Data.LongValue;
                }
                throw new InvalidStackStateException();
            }
            /// <summary>
            /// With this at -1 and the operand at 1, IsLessThan returns true but this returns
            /// false, since the unsigned reading of -1 is the largest ulong.
            /// </summary>
            public override bool IsLessThanUnsigned(ArgumentValue a) {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsParameter()) {
                    return Data.ULongValue < ((Int64Value)a).Data.ULongValue;
                }
                throw new InvalidStackStateException();
            }
        }
    }
}
