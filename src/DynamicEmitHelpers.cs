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
                // Unwrap first so that a wrapped constant takes the constant path below instead of
                // falling through to the exception.
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue / ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    // With a reference operand, the operand order is kept by asking the other node
                    // to divide this value by itself, rather than itself by this value.
                    return ((DynamicEmitHelpers.NativeIntNode)a).DivideFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();
            }

            /// <summary>
            /// Performs unsigned 32-bit division on the same bits. For example, -7 (0xFFFFFFF9) / 2
            /// gives 2147483644 here, where signed division gives -3. A zero divisor throws
            /// DivideByZeroException.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue DivideUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.UIntValue / ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).DivideUnsignedFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs a signed 32-bit remainder; the sign follows the dividend, so -7 % 2 gives
            /// -1. A zero divisor throws DivideByZeroException, and int.MinValue % -1 throws
            /// OverflowException.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue Remainder(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue % ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).RemainderFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs an unsigned 32-bit remainder: 0xFFFFFFF9 % 2 gives 1, where the signed form
            /// gives -1.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue RemainderUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.UIntValue % ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).RemainderUnsignedFrom(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs a bitwise AND. The operation is commutative, so the reference case can pass
            /// this value straight to the same-named method without reordering.
            /// </summary>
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
                    return ((DynamicEmitHelpers.NativeIntNode)a).BitwiseAnd(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs a bitwise OR. It is commutative, so the reference case forwards without
            /// reordering.
            /// </summary>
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
                    return ((DynamicEmitHelpers.NativeIntNode)a).BitwiseOr(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs a bitwise NOT of this value; 0 becomes -1.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue BitwiseNot()
            {
                return new DynamicEmitHelpers.Int32Value(~this.Bits.IntValue);
            }

            /// <summary>
            /// Performs a bitwise XOR. It is commutative, so the reference case forwards without
            /// reordering.
            /// </summary>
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
                    return ((DynamicEmitHelpers.NativeIntNode)a).BitwiseXor(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Shifts this value left by a. C# uses only the low 5 bits of the count, so 1 &lt;&lt;
            /// 33 gives 2, not 0.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue ShiftLeft(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue << ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).ShiftLeftFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs an arithmetic right shift, which copies the sign bit in: -8 &gt;&gt; 1
            /// gives -4. The count is masked to 5 bits.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue ShiftRight(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.IntValue >> ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).ShiftRightFrom(this);
                }
                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs a logical right shift on the unsigned view, filling with zeros: 0xFFFFFFF8
            /// &gt;&gt; 1 gives 0x7FFFFFFC (2147483644).
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue ShiftRightUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper())
                {
                    a = a.Resolve();
                }
                if (a.IsConstant())
                {
                    return new DynamicEmitHelpers.Int32Value(Bits.UIntValue >> ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue);
                }
                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).ShiftRightUnsignedFrom(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// The same bits print differently by kind. 0xFFFFFFFF prints "-1" for the signed kinds
            /// listed and Boolean, and "4294967295" for every other kind.
            /// </summary>
            public override string ToString()
            {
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
                return this;
            }

            internal override bool IsComposite()
            {
                return true;
            }

            /// <summary>
            /// Equality on the raw 32-bit pattern. Null and wrapped operands decide the result
            /// themselves with this value as the argument. Non-composite values and parameters
            /// never match.
            /// </summary>
            internal override bool Matches(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsObject()) {
                    return ((DynamicEmitHelpers.ObjectArgument)a).Matches(this);
                }
                if (a.IsWrapper()) {
                    return ((DynamicEmitHelpers.DeferredNode)a).Matches(this);
                }
                DynamicEmitHelpers.ArgumentValue resolved = a.Resolve();

                if (!resolved.IsComposite()) {
                    return false;
                }
                if (resolved.IsParameter()) {
                    return false;
                }
                if (resolved.IsConstant()) {
                    // Comparing the signed views gives the same answer as comparing the unsigned
                    // ones, because only the bits matter.
                    return this.Bits.IntValue == ((DynamicEmitHelpers.Int32Value)resolved).Bits.IntValue;
                }
                return ((DynamicEmitHelpers.NativeIntNode)resolved).Matches(this);

            }

            /// <summary>
            /// Tries a direct cast first and resolves a wrapper only if that fails. It returns null
            /// when neither gives a constant node.
            /// </summary>
            static DynamicEmitHelpers.ConstantNode AsConstant(DynamicEmitHelpers.ArgumentValue a) {
                DynamicEmitHelpers.ConstantNode constant = a as DynamicEmitHelpers.ConstantNode;

                if (constant == null && a.IsWrapper()) {
                    constant = (a.Resolve() as DynamicEmitHelpers.ConstantNode);
                }
                return constant;
            }

            /// <summary>
            /// A null operand always gives false here, unlike Matches, which hands null to the null
            /// object. Wrappers compare themselves against this value.
            /// </summary>
            internal override bool IsCompatibleWith(DynamicEmitHelpers.ArgumentValue a)
            {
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
                    // Returns true when the bit patterns differ, and false when they are equal.
                    return !(this.Bits.UIntValue == ((DynamicEmitHelpers.Int32Value)resolved).Bits.UIntValue);
                }

                return ((DynamicEmitHelpers.NativeIntNode)resolved).IsCompatibleWith(this);
            }

            /// <summary>
            /// In the reference case, each ordered comparison is mirrored (a &gt;= b becomes b
            /// &lt;= a), so the result still reads this-versus-a. The signed and unsigned variants
            /// must keep their pairing.
            /// </summary>
            public override bool IsGreaterOrEqual(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
                    return this.Bits.IntValue >= ((DynamicEmitHelpers.Int32Value)a).Bits.IntValue;
                }

                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsLessOrEqual(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }

            /// <summary>
            /// Performs an unsigned comparison: 0xFFFFFFFF &gt;= 1 is true here but false in the
            /// signed form.
            /// </summary>
            public override bool IsGreaterOrEqualUnsigned(DynamicEmitHelpers.ArgumentValue a)
            {
                if (a.IsWrapper()) {
                    a = a.Resolve();
                }
                if (a.IsConstant()) {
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
                    return this.Bits.UIntValue > ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue;
                }

                if (a.IsReference()) {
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
                    return this.Bits.UIntValue < ((DynamicEmitHelpers.Int32Value)a).Bits.UIntValue;
                }

                if (a.IsReference()) {
                    return ((DynamicEmitHelpers.NativeIntNode)a).IsGreaterThanUnsigned(this);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();

            }
        }

        partial class Int64Value : DynamicEmitHelpers.ConstantNode
        {
            /// <summary>
            /// Holds the raw 64-bit payload; Kind2 records which element type it is read as.
            /// </summary>
            public DynamicEmitHelpers.PrimitiveUnion Data;

            public DynamicEmitHelpers.ElementKind Kind2;

            /// <summary>
            /// Both casts throw InvalidCastException unless a is an Int64Value. Data and Kind2 are
            /// copied together so that they stay consistent.
            /// </summary>
            internal override void AssignFrom(DynamicEmitHelpers.ArgumentValue a)
            {
                this.Data = ((DynamicEmitHelpers.Int64Value)a).Data;
                this.Kind2 = ((DynamicEmitHelpers.Int64Value)a).Kind2;
            }

            internal override void CopyFrom(DynamicEmitHelpers.ArgumentValue a)
            {
                this.AssignFrom(a);
            }

            public Int64Value(long a)
            {
                TrialGuard.CheckTrialExpiry();
                this.Kind = DynamicEmitHelpers.ValueKind.Int64;
                this.Data.LongValue = a;
                this.Kind2 = DynamicEmitHelpers.ElementKind.Int64;
            }

            /// <summary>
            /// Copies Kind from the source rather than forcing Int64, so a clone keeps whatever
            /// argument kind the original had.
            /// </summary>
            public Int64Value(Int64Value a)
            {
                TrialGuard.CheckTrialExpiry();
                this.Kind = a.Kind;
                this.Data.LongValue = a.Data.LongValue;
                this.Kind2 = a.Kind2;
            }

            public override DynamicEmitHelpers.ConstantNode Clone()
            {
                return new DynamicEmitHelpers.Int64Value(this);
            }

            public Int64Value(long a, DynamicEmitHelpers.ElementKind b)
            {
                TrialGuard.CheckTrialExpiry();
                this.Kind = DynamicEmitHelpers.ValueKind.Int64;
                this.Data.LongValue = a;
                this.Kind2 = b;
            }

            /// <summary>
            /// Unsigned input defaults Kind2 to UInt64, which makes IsZero, ReadValue and the
            /// conversions treat it as unsigned.
            /// </summary>
            public Int64Value(ulong a)
            {
                TrialGuard.CheckTrialExpiry();
                this.Kind = DynamicEmitHelpers.ValueKind.Int64;
                this.Data.ULongValue = a;
                this.Kind2 = DynamicEmitHelpers.ElementKind.UInt64;
            }

            public Int64Value(ulong a, DynamicEmitHelpers.ElementKind b)
            {
                TrialGuard.CheckTrialExpiry();
                this.Kind = DynamicEmitHelpers.ValueKind.Int64;
                this.Data.ULongValue = a;
                this.Kind2 = b;
            }

            /// <summary>
            /// The Int64 kind is tested through the signed view, and every other kind through the
            /// unsigned view.
            /// </summary>
            public override bool IsZero()
            {
                if (this.Kind2 == DynamicEmitHelpers.ElementKind.Int64) {
                    return this.Data.LongValue == 0L;
                }

                return this.Data.ULongValue == 0ul;
            }

            public override bool IsNonZero()
            {
                return !this.IsZero();
            }

            /// <summary>
            /// Pointer yields a copy of this value. Any kind not listed throws a plain Exception
            /// whose message is the InvalidConversion name.
            /// </summary>
            public override DynamicEmitHelpers.ArgumentValue ConvertTo(DynamicEmitHelpers.ElementKind a)
            {
                switch (a)
                {
                    case DynamicEmitHelpers.ElementKind.Int64:
                        return this.ToInt64();
                    case DynamicEmitHelpers.ElementKind.UInt64:
                        return this.ToUInt64();
                    case DynamicEmitHelpers.ElementKind.Boolean:
                        return this.ToBoolean();
                    case DynamicEmitHelpers.ElementKind.Char:
                        return this.ToSByteAsBoolean();
                    case DynamicEmitHelpers.ElementKind.SByte:
                        return this.ToSByte();
                    case DynamicEmitHelpers.ElementKind.Byte:
                        return this.ToByte();
                    case DynamicEmitHelpers.ElementKind.Int16:
                        return this.ToInt16();
                    case DynamicEmitHelpers.ElementKind.UInt16:
                        return this.ToUInt16();
                    case DynamicEmitHelpers.ElementKind.Int32:
                        return this.ToInt32();
                    case DynamicEmitHelpers.ElementKind.UInt32:
                        return this.ToUInt32();
                    case DynamicEmitHelpers.ElementKind.Pointer:
                        return this.Clone();
                    default:

                        throw new System.Exception(DynamicEmitHelpers.ArgumentError.InvalidConversion.ToString());
                }
            }

            internal override object ReadValue(System.Type a)
            {
                // By-ref parameter types are reduced to their element type, so a ref long reads
                // the same way as a long.
                if (a != null && a.IsByRef)
                {
                    a = a.GetElementType();
                }
                // With no target type, or object, the boxed type follows Kind2. A caller that
                // unboxes to the exact type of its stored kind therefore succeeds.
                if (a == null || a == typeof(object))
                {
                    switch (Kind2)
                    {
                        case DynamicEmitHelpers.ElementKind.Int64:
                            return Data.LongValue;
                        case DynamicEmitHelpers.ElementKind.UInt64:
                            return Data.ULongValue;
                        // Boolean is true for any nonzero payload, not just 1.
                        case DynamicEmitHelpers.ElementKind.Boolean:
                            return IsNonZero();
                        case DynamicEmitHelpers.ElementKind.SByte:
                            return Data.SByteValue;
                        case DynamicEmitHelpers.ElementKind.Int16:
                            return Data.ShortValue;
                        case DynamicEmitHelpers.ElementKind.Int32:
                            return Data.IntValue;
                        case DynamicEmitHelpers.ElementKind.Byte:
                            return Data.ByteValue;
                        case DynamicEmitHelpers.ElementKind.UInt16:
                            return Data.UShortValue;
                        case DynamicEmitHelpers.ElementKind.UInt32:
                            return Data.UIntValue;
                        case DynamicEmitHelpers.ElementKind.Char:
                            return (char)Data.IntValue;
                        // Unknown kinds fall back to the full signed 64-bit view.
                        default:
                            return Data.LongValue;
                    }
                }
                // An explicit target type ignores Kind2 and reads the matching view of Data. For
                // example, a UInt64 value asked for as int yields only the int view.
                if (a == typeof(int))
                {
                    return Data.IntValue;
                }
                if (a == typeof(uint))
                {
                    return Data.UIntValue;
                }
                if (a == typeof(short))
                {
                    return Data.ShortValue;
                }
                if (a == typeof(ushort))
                {
                    return Data.UShortValue;
                }
                if (a == typeof(byte))
                {
                    return Data.ByteValue;
                }
                if (a == typeof(sbyte))
                {
                    return Data.SByteValue;
                }
                if (a == typeof(bool))
                {
                    return !this.IsZero();
                }
                if (a == typeof(long))
                {
                    return Data.LongValue;
                }
                if (a == typeof(ulong))
                {
                    return Data.ULongValue;
                }
                // The cast keeps the low 16 bits, so 0x10041 becomes 'A'.
                if (a == typeof(char))
                {
                    return (char)Data.LongValue;
                }
                if (a.IsEnum)
                {
                    return this.ConvertToEnum(a);
                }

                // Any other target type, including reference types other than object, throws here.
                throw new DynamicEmitHelpers.InvalidStackStateException();
            }
        }
    }
}
