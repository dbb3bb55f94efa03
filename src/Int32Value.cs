/*
 * Models a 32-bit integer constant as raw bits in Bits plus an ElementKind tag that says how to
 * read them, such as signed, unsigned, bool or char. ReadValue turns the bits into a boxed CLR
 * object for a requested type. The To* methods build new nodes for each narrowing, widening,
 * floating or native-size conversion, in plain, overflow-checked and checked-from-unsigned forms.
 * Arithmetic folds two constants directly, or hands the work to NativeIntNode when the operand is
 * a reference. Every operation returns a new node except CopyFrom, which overwrites this one.
 */
using System;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		private partial class Int32Value : ConstantNode
		{
			internal override object ReadValue(Type a)
			{
				// A by-ref type is stripped before Nullable is unwrapped, so a ref to int? becomes
				// int? and then int; in the other order the by-ref wrapper would hide the
				// nullable.
				if (a != null && a.IsByRef)
				{
					a = a.GetElementType();
				}
				if (a != null && Nullable.GetUnderlyingType(a) != null)
				{
					a = Nullable.GetUnderlyingType(a);
				}
				// With no usable target type, the boxed type comes from Kind. For example, a
				// Boolean kind holding 7 boxes true, and an Int64 kind widens the 32 bits with a
				// sign.
				if (a == null || a == typeof(object))
				{
					switch (Kind)
					{
					case ElementKind.Int32:
						return Bits.IntValue;
					case ElementKind.UInt32:
						return Bits.UIntValue;
					case ElementKind.Boolean:
						// Any nonzero pattern counts as true, not just 1.
						return IsNonZero();
					case ElementKind.SByte:
						return Bits.SByteValue;
					case ElementKind.Int16:
						return Bits.ShortValue;
					case ElementKind.Byte:
						return Bits.ByteValue;
					case ElementKind.UInt16:
						return Bits.UShortValue;
					case ElementKind.Char:
						return (char)Bits.IntValue;
					case ElementKind.Int64:
						return (long)Bits.IntValue;
					case ElementKind.UInt64:
						return (ulong)Bits.UIntValue;
					// Kinds not listed here box as a plain int.
					default:
						return Bits.IntValue;
					}
				}
				if (a == typeof(int))
				{
					return Bits.IntValue;
				}
				if (a == typeof(uint))
				{
					return Bits.UIntValue;
				}
				if (a == typeof(short))
				{
					return Bits.ShortValue;
				}
				if (a == typeof(ushort))
				{
					return Bits.UShortValue;
				}
				if (a == typeof(byte))
				{
					return Bits.ByteValue;
				}
				if (a == typeof(sbyte))
				{
					return Bits.SByteValue;
				}
				// The same nonzero rule as the object case, so 2 reads as true.
				if (a == typeof(bool))
				{
					return !IsZero();
				}
				if (a == typeof(long))
				{
					return (long)Bits.IntValue;
				}
				if (a == typeof(ulong))
				{
					return (ulong)Bits.UIntValue;
				}
				if (a == typeof(char))
				{
					return (char)Bits.IntValue;
				}
				if (a == typeof(IntPtr))
				{
					return new IntPtr(Bits.IntValue);
				}
				if (a == typeof(UIntPtr))
				{
					return new UIntPtr(Bits.UIntValue);
				}
				// Enums are tested last. A type that is neither a listed primitive nor an enum,
				// such as string, reaches the throw below.
				if (a.IsEnum)
				{
					return ConvertToEnum(a);
				}
				throw new InvalidStackStateException();
			}

			/// <summary>
			/// Picks which view of Bits to pass to Enum.ToObject from the enum's underlying type.
			/// For 64-bit enums, the signed view is sign-extended and the unsigned view is
			/// zero-extended.
			/// </summary>
			internal object ConvertToEnum(Type a)
			{
				Type underlyingType = Enum.GetUnderlyingType(a);
				if (underlyingType == typeof(int))
				{
					return Enum.ToObject(a, Bits.IntValue);
				}
				if (underlyingType == typeof(uint))
				{
					return Enum.ToObject(a, Bits.UIntValue);
				}
				if (underlyingType == typeof(short))
				{
					return Enum.ToObject(a, Bits.ShortValue);
				}
				if (underlyingType == typeof(ushort))
				{
					return Enum.ToObject(a, Bits.UShortValue);
				}
				if (underlyingType == typeof(byte))
				{
					return Enum.ToObject(a, Bits.ByteValue);
				}
				if (underlyingType == typeof(sbyte))
				{
					return Enum.ToObject(a, Bits.SByteValue);
				}
				if (underlyingType == typeof(long))
				{
					return Enum.ToObject(a, (long)Bits.IntValue);
				}
				if (underlyingType == typeof(ulong))
				{
					return Enum.ToObject(a, (ulong)Bits.UIntValue);
				}
				if (underlyingType == typeof(char))
				{
					// A char-based enum is given the value as a ushort.
					return Enum.ToObject(a, (ushort)Bits.IntValue);
				}
				// Any other underlying type falls back to the signed 32-bit view.
				return Enum.ToObject(a, Bits.IntValue);
			}

			public override Int32Value ToBoolean()
			{
				// Collapses any nonzero value to 1. The int constructor used here tags the result
				// Int32, not Boolean.
				return new Int32Value(IsZero() ? 0 : 1);
			}

			internal override bool HasValue()
			{
				return IsNonZero();
			}

			public override Int32Value ToSByte()
			{
				// Each plain To* conversion truncates through the matching view of Bits without
				// any overflow check, then stores the result with the new kind tag.
				return new Int32Value((int)Bits.SByteValue, ElementKind.SByte);
			}

			public Int32Value CharValue()
			{
				return new Int32Value(Bits.IntValue, ElementKind.Char);
			}

			public override Int32Value ToByte()
			{
				return new Int32Value((uint)Bits.ByteValue, ElementKind.Byte);
			}

			public override Int32Value ToInt16()
			{
				return new Int32Value((int)Bits.ShortValue, ElementKind.Int16);
			}

			public override Int32Value ToUInt16()
			{
				return new Int32Value((uint)Bits.UShortValue, ElementKind.UInt16);
			}

			public override Int32Value ToInt32()
			{
				return new Int32Value(Bits.IntValue, ElementKind.Int32);
			}

			public override Int32Value ToUInt32()
			{
				return new Int32Value(Bits.UIntValue, ElementKind.UInt32);
			}

			public override Int64Value ToInt64()
			{
				// Widening from the signed view keeps the sign, so -1 stays -1L. ToUInt64 below
				// widens the unsigned view, so the same bits give 4294967295.
				return new Int64Value((long)Bits.IntValue, ElementKind.Int64);
			}

			public override Int64Value ToUInt64()
			{
				return new Int64Value((ulong)Bits.UIntValue, ElementKind.UInt64);
			}

			/// <summary>
			/// These eight forwarders map as follows: GetSignedValue to ToSByte, GetUnsignedValue
			/// to ToInt16, GetSignedHigh to ToInt32, GetWideAlt to ToInt64, GetUnsignedLowBits to
			/// ToByte, GetAltHigh to ToUInt16, GetUnsignedNative to ToUInt32 and GetAltWide to
			/// ToUInt64. The native-size conversions below rely on this mapping.
			/// </summary>
			public override Int32Value GetSignedValue()
			{
				return ToSByte();
			}

			public override Int32Value GetUnsignedValue()
			{
				return ToInt16();
			}

			public override Int32Value GetSignedHigh()
			{
				return ToInt32();
			}

			public override Int64Value GetWideAlt()
			{
				return ToInt64();
			}

			public override Int32Value GetUnsignedLowBits()
			{
				return ToByte();
			}

			public override Int32Value GetAltHigh()
			{
				return ToUInt16();
			}

			public override Int32Value GetUnsignedNative()
			{
				return ToUInt32();
			}

			public override Int64Value GetAltWide()
			{
				return ToUInt64();
			}

			public override Int32Value ToSByteChecked()
			{
				// Checked casts throw OverflowException when out of range. For example, 200 fails
				// here, while -1 passes.
				return new Int32Value((int)checked((sbyte)Bits.IntValue), ElementKind.SByte);
			}

			public override Int32Value ToSByteCheckedUnsigned()
			{
				// The Unsigned variants read the bits as uint first. So -1, seen as 4294967295,
				// throws here even though ToSByteChecked accepts it.
				return new Int32Value((int)checked((sbyte)Bits.UIntValue), ElementKind.SByte);
			}

			public override Int32Value ToInt16Checked()
			{
				return new Int32Value((int)checked((short)Bits.IntValue), ElementKind.Int16);
			}

			public override Int32Value ToInt16CheckedUnsigned()
			{
				return new Int32Value((int)checked((short)Bits.UIntValue), ElementKind.Int16);
			}

			public override Int32Value ToInt32Checked()
			{
				// Any int fits in int, so this copies the value and cannot throw.
				return new Int32Value(Bits.IntValue, ElementKind.Int32);
			}

			/// <summary>
			/// Unsigned values above int.MaxValue, which are the negative bit patterns, throw here.
			/// ToInt32Checked above copies the bits without a check.
			/// </summary>
			public override Int32Value ToInt32CheckedUnsigned()
			{
				return new Int32Value(checked((int)Bits.UIntValue), ElementKind.Int32);
			}

			public override Int64Value ToInt64Checked()
			{
				// Both 64-bit checked widenings cannot overflow, so they never throw.
				return new Int64Value((long)Bits.IntValue, ElementKind.Int64);
			}

			public override Int64Value ToInt64CheckedUnsigned()
			{
				return new Int64Value((long)Bits.UIntValue, ElementKind.Int64);
			}

			public override Int32Value ToByteChecked()
			{
				return new Int32Value((int)checked((byte)Bits.IntValue), ElementKind.Byte);
			}

			public override Int32Value ToByteCheckedUnsigned()
			{
				return new Int32Value((int)checked((byte)Bits.UIntValue), ElementKind.Byte);
			}

			public override Int32Value ToUInt16Checked()
			{
				return new Int32Value((int)checked((ushort)Bits.IntValue), ElementKind.UInt16);
			}

			public override Int32Value ToUInt16CheckedUnsigned()
			{
				return new Int32Value((int)checked((ushort)Bits.UIntValue), ElementKind.UInt16);
			}

			/// <summary>
			/// Negative values throw because uint has no sign. ToUInt32CheckedUnsigned below
			/// reinterprets the same bits without a check.
			/// </summary>
			public override Int32Value ToUInt32Checked()
			{
				return new Int32Value(checked((uint)Bits.IntValue), ElementKind.UInt32);
			}

			public override Int32Value ToUInt32CheckedUnsigned()
			{
				return new Int32Value(Bits.UIntValue, ElementKind.UInt32);
			}

			/// <summary>
			/// A negative value throws here as well. ToUInt64CheckedUnsigned below zero-extends the
			/// unsigned view instead.
			/// </summary>
			public override Int64Value ToUInt64Checked()
			{
				return new Int64Value(checked((ulong)Bits.IntValue), ElementKind.UInt64);
			}

			public override Int64Value ToUInt64CheckedUnsigned()
			{
				return new Int64Value((ulong)Bits.UIntValue, ElementKind.UInt64);
			}

			public override DoubleArgument ToSingle()
			{
				// Large magnitudes lose precision in float. For example, 16777217 becomes
				// 16777216.
				return new DoubleArgument((float)Bits.IntValue);
			}

			public override DoubleArgument ToDouble()
			{
				return new DoubleArgument((double)Bits.IntValue);
			}

			public override DoubleArgument ToDoubleUnsigned()
			{
				// Reads the bits as unsigned, so the pattern of -1 becomes 4294967295.0.
				return new DoubleArgument((double)Bits.UIntValue);
			}

			/// <summary>
			/// A 64-bit process widens through Int64Value to fill the native size. A 32-bit process
			/// uses the 32 bits as they are. Each ToNativeInt variant keeps the sign or zero extension
			/// of the conversion it calls.
			/// </summary>
			public override NativeIntNode ToNativeInt()
			{
				if (IntPtr.Size == 8)
				{
					// For example, -1 becomes the native value -1 here, while ToNativeUInt turns
					// the same bits into 4294967295.
					return new NativeIntNode(GetWideAlt().Data.LongValue);
				}
				return new NativeIntNode((long)GetSignedHigh().Bits.IntValue);
			}

			public override NativeIntNode ToNativeUInt()
			{
				if (IntPtr.Size == 8)
				{
					return new NativeIntNode(GetAltWide().Data.ULongValue);
				}
				return new NativeIntNode((ulong)GetUnsignedNative().Bits.UIntValue);
			}

			public override NativeIntNode ToNativeIntChecked()
			{
				// The checked native forms reuse the checked 32-bit and 64-bit conversions, so
				// they throw under the same inputs as those.
				if (IntPtr.Size == 8)
				{
					return new NativeIntNode(ToInt64Checked().Data.LongValue);
				}
				return new NativeIntNode((long)ToInt32Checked().Bits.IntValue);
			}

			public override NativeIntNode ToNativeUIntChecked()
			{
				if (IntPtr.Size == 8)
				{
					return new NativeIntNode(ToUInt64Checked().Data.ULongValue);
				}
				return new NativeIntNode((ulong)ToUInt32Checked().Bits.UIntValue);
			}

			public override NativeIntNode ToNativeIntCheckedUnsigned()
			{
				if (IntPtr.Size == 8)
				{
					return new NativeIntNode(ToInt64CheckedUnsigned().Data.LongValue);
				}
				return new NativeIntNode((long)ToInt32CheckedUnsigned().Bits.IntValue);
			}

			public override NativeIntNode ToNativeUIntCheckedUnsigned()
			{
				if (IntPtr.Size == 8)
				{
					return new NativeIntNode(ToUInt64CheckedUnsigned().Data.ULongValue);
				}
				return new NativeIntNode((ulong)ToUInt32CheckedUnsigned().Bits.UIntValue);
			}

			public override ArgumentValue Negate()
			{
				// Signed-style kinds negate the int view. Any other kind negates the unsigned view
				// in long arithmetic and then truncates. For example, a UInt32 holding 4294967295
				// becomes -4294967295, which wraps to 1. The result is always tagged Int32.
				switch (Kind)
				{
				case ElementKind.SByte:
				case ElementKind.Int16:
				case ElementKind.Int32:
				case ElementKind.Boolean:
				case ElementKind.Char:
					return new Int32Value(-Bits.IntValue);
				default:
					return new Int32Value(unchecked((int)(-(long)Bits.UIntValue)));
				}
			}

			public override ArgumentValue Add(ArgumentValue a)
			{
				// A wrapper is resolved first, so the constant and reference tests see the
				// underlying node.
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					// A constant operand is cast to Int32Value, and the cast throws for any other
					// node type. Unchecked addition wraps, so int.MaxValue + 1 gives int.MinValue.
					return new Int32Value(Bits.IntValue + ((Int32Value)a).Bits.IntValue);
				}
				if (a.IsReference())
				{
					// A reference operand does the work itself with this value as its argument, so
					// the result type comes from NativeIntNode.
					return ((NativeIntNode)a).Add(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue AddChecked(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					// Signed overflow throws OverflowException instead of wrapping.
					return new Int32Value(checked(Bits.IntValue + ((Int32Value)a).Bits.IntValue));
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).AddChecked(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue AddCheckedUnsigned(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					// Adds as uint, so 4294967295 + 1 throws. The uint constructor tags the result
					// UInt32.
					return new Int32Value(checked(Bits.UIntValue + ((Int32Value)a).Bits.UIntValue));
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).AddCheckedUnsigned(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue Subtract(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					return new Int32Value(Bits.IntValue - ((Int32Value)a).Bits.IntValue);
				}
				if (a.IsReference())
				{
					// Subtraction is not commutative, so the native node is asked to compute this
					// minus itself rather than to subtract this.
					return ((NativeIntNode)a).SubtractFrom(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue SubtractChecked(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					return new Int32Value(checked(Bits.IntValue - ((Int32Value)a).Bits.IntValue));
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).CheckedSubtractFrom(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue SubtractCheckedUnsigned(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					// Checked unsigned subtraction throws whenever the operand is larger, so 0
					// minus 1 throws.
					return new Int32Value(checked(Bits.UIntValue - ((Int32Value)a).Bits.UIntValue));
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).CheckedSubtractFromUnsigned(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue Multiply(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					return new Int32Value(Bits.IntValue * ((Int32Value)a).Bits.IntValue);
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).Multiply(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue MultiplyChecked(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					return new Int32Value(checked(Bits.IntValue * ((Int32Value)a).Bits.IntValue));
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).MultiplyChecked(this);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsConstant())
				{
					// For example, 65536 times 65536 exceeds uint and throws.
					return new Int32Value(checked(Bits.UIntValue * ((Int32Value)a).Bits.UIntValue));
				}
				if (a.IsReference())
				{
					return ((NativeIntNode)a).MultiplyCheckedUnsigned(this);
				}
				throw new InvalidStackStateException();
			}

			/// <summary>
			/// Every conversion and arithmetic step reads the 32 bits through the views of this
			/// field: IntValue, UIntValue and the narrower ones.
			/// </summary>
			public RawIntegerBits Bits;

			/// <summary>
			/// The element type the 32 bits are read as; it hides ArgumentValue.Kind, which is
			/// Int32 for every Int32Value.
			/// </summary>
			public new ElementKind Kind;

			/// <summary>
			/// Each constructor passes ValueKind.Int32 to the base. Only the tag in Kind differs:
			/// Int32 for int, UInt32 for uint and Boolean for bool.
			/// </summary>
			public Int32Value(int a) : this(a, ElementKind.Int32)
			{
			}

			public Int32Value(int a, ElementKind b) : base(ValueKind.Int32)
			{
				Bits.IntValue = a;
				Kind = b;
			}

			public Int32Value(uint a) : this(a, ElementKind.UInt32)
			{
			}

			public Int32Value(uint a, ElementKind b) : base(ValueKind.Int32)
			{
				Bits.UIntValue = a;
				Kind = b;
			}

			/// <summary>
			/// Booleans are stored as 1 or 0, so IsZero and IsNonZero work on them as on numbers.
			/// </summary>
			public Int32Value(bool a) : this(a ? 1 : 0, ElementKind.Boolean)
			{
			}

			public override ConstantNode Clone()
			{
				// Copies the bits and tag into a new node, so a later CopyFrom on either node
				// leaves the other unchanged.
				return new Int32Value(Bits.IntValue, Kind);
			}

			public override bool IsZero()
			{
				// Zero is tested on the full 32-bit int view, whatever Kind says.
				return Bits.IntValue == 0;
			}

			public override bool IsNonZero()
			{
				return !IsZero();
			}

			/// <summary>
			/// Takes the bits and kind of another 32-bit value; a cast throws for any other node.
			/// </summary>
			internal override void CopyFrom(ArgumentValue a)
			{
				// The source is resolved first, so a wrapper around an Int32Value is accepted.
				Int32Value other = (Int32Value)a.Resolve();
				Bits = other.Bits;
				Kind = other.Kind;
			}
		}
	}
}
