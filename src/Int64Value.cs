/*
 * Holds a 64-bit constant as raw bits in a PrimitiveUnion, plus a second kind, Kind2, that tells
 * how those bits are read. ValueKind is Int64 whatever the width. Each constructor calls
 * TrialGuard.CheckTrialExpiry first, then stores the bits through LongValue or ULongValue.
 * ConvertTo and ReadValue read that same union, and when no target type is given Kind2 chooses the
 * signed, unsigned or narrower view.
 */
using System;
using App.Licensing;

namespace DynamicIL {
    internal partial class DynamicEmitHelpers {
        partial class Int64Value : DynamicEmitHelpers.ConstantNode
        {
            /// <summary>
            /// Shared storage for every width: narrower kinds keep their value in the low-order
            /// bytes of these eight.
            /// </summary>
            public DynamicEmitHelpers.PrimitiveUnion Data;

            /// <summary>
            /// The element kind the bits are read as. ToString and IsZero treat only Int64 as
            /// signed.
            /// </summary>
            public DynamicEmitHelpers.ElementKind Kind2;

            /// <summary>
            /// Copies the bits and Kind2 from another Int64Value; a source of any other type fails
            /// the cast with InvalidCastException.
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
            /// Copying LongValue moves all eight bytes, so a value built from a ulong keeps its
            /// bits exactly.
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

            /// <summary>
            /// Lets the caller label the bits with a narrower or unsigned kind. For example, 255
            /// labelled Byte is boxed as a byte by ReadValue.
            /// </summary>
            public Int64Value(long a, DynamicEmitHelpers.ElementKind b)
            {
                TrialGuard.CheckTrialExpiry();
                this.Kind = DynamicEmitHelpers.ValueKind.Int64;
                this.Data.LongValue = a;
                this.Kind2 = b;
            }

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
            /// Dispatches on the target kind. Aliases such as Int8 or UInt8 share values with SByte
            /// or Byte and land in the same cases. Char goes to ToSByteAsBoolean and Pointer
            /// returns a clone. Single, Double, NativeInt, NativeUInt and Object throw an Exception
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

            /// <summary>
            /// A by-ref target is read as its element type, so int&amp; yields a boxed int.
            /// </summary>
            internal override object ReadValue(System.Type a)
            {
                if (a != null && a.IsByRef)
                {
                    a = a.GetElementType();
                }
                // With no target type, or object, Kind2 picks the box. A Byte value with bits
                // 0x1FF returns byte 255 on little-endian hardware, and Boolean returns whether
                // any bit is set.
                if (a == null || a == typeof(object))
                {
                    switch (Kind2)
                    {
                        case DynamicEmitHelpers.ElementKind.Int64:
                            return Data.LongValue;
                        case DynamicEmitHelpers.ElementKind.UInt64:
                            return Data.ULongValue;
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
                        // Char takes the low 32 bits and the cast keeps the low 16, so 0x10041
                        // becomes 'A'.
                        case DynamicEmitHelpers.ElementKind.Char:
                            return (char)Data.IntValue;
                        // Kinds without a case here, Pointer included, box the full signed 64-bit
                        // value.
                        default:
                            return Data.LongValue;
                    }
                }
                // A concrete target type overrides Kind2 and reads that width straight from the
                // union, so bits of -1 read as uint give 4294967295.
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
                // Casts the full long, which keeps the same low 16 bits as the Char case above.
                if (a == typeof(char))
                {
                    return (char)Data.LongValue;
                }
                // Enums go through ConvertToEnum; any other type, such as float or string, throws
                // InvalidStackStateException.
                if (a.IsEnum)
                {
                    return this.ConvertToEnum(a);
                }

                throw new DynamicEmitHelpers.InvalidStackStateException();
            }
        }
    }
}
