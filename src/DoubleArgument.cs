using System;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		private partial class DoubleArgument : ConstantNode
		{
			public double Value;

			/// <summary>
			/// True when the value came from a float. An operation on two such values rounds its
			/// result to float precision, as float32 arithmetic does.
			/// </summary>
			public bool IsSingle;

			public DoubleArgument(float a) : base(ValueKind.Double)
			{
				Value = a;
				IsSingle = true;
			}

			public DoubleArgument(double a) : base(ValueKind.Double)
			{
				Value = a;
			}

			public override ConstantNode Clone()
			{
				return new DoubleArgument(Value) { IsSingle = IsSingle };
			}

			/// <summary>
			/// NaN is not zero, so it counts as having a value.
			/// </summary>
			public override bool IsZero()
			{
				return Value == 0.0;
			}

			public override bool IsNonZero()
			{
				return !IsZero();
			}

			internal override bool HasValue()
			{
				return IsNonZero();
			}

			internal override ArgumentValue Resolve()
			{
				return this;
			}

			internal override bool IsComposite()
			{
				return true;
			}

			/// <summary>
			/// Takes the value and width of another floating value; a cast throws for any other node.
			/// </summary>
			internal override void CopyFrom(ArgumentValue a)
			{
				DoubleArgument other = (DoubleArgument)a.Resolve();
				Value = other.Value;
				IsSingle = other.IsSingle;
			}

			/// <summary>
			/// Strips by-ref first, then Nullable. With no target, or object, the value comes back as a
			/// double even when it came from a float. Any type other than float and double throws
			/// InvalidStackStateException.
			/// </summary>
			internal override object ReadValue(Type a)
			{
				if (a != null && a.IsByRef)
				{
					a = a.GetElementType();
				}
				if (a != null && Nullable.GetUnderlyingType(a) != null)
				{
					a = Nullable.GetUnderlyingType(a);
				}
				if (a == null || a == typeof(object))
				{
					return Value;
				}
				if (a == typeof(float))
				{
					return (float)Value;
				}
				if (a == typeof(double))
				{
					return Value;
				}
				throw new InvalidStackStateException();
			}

			public override string ToString()
			{
				return Value.ToString();
			}

			/// <summary>
			/// Null and wrapper operands decide the result themselves with this value passed in.
			/// Otherwise only another floating value can match, and NaN matches nothing.
			/// </summary>
			internal override bool Matches(ArgumentValue a)
			{
				if (a.IsObject())
				{
					return ((ObjectArgument)a).Matches(this);
				}
				if (a.IsWrapper())
				{
					return ((DeferredNode)a).Matches(this);
				}
				ArgumentValue b = a.Resolve();
				if (!b.IsDouble())
				{
					return false;
				}
				return Value == ((DoubleArgument)b).Value;
			}

			/// <summary>
			/// A null operand is never compatible, and a wrapper decides for itself. For two floating
			/// values this is the negation of ==, so NaN on either side gives true, as bne.un does.
			/// </summary>
			internal override bool IsCompatibleWith(ArgumentValue a)
			{
				if (a.IsObject())
				{
					return false;
				}
				if (a.IsWrapper())
				{
					return ((DeferredNode)a).IsCompatibleWith(this);
				}
				ArgumentValue b = a.Resolve();
				if (!b.IsDouble())
				{
					return false;
				}
				return !(Value == ((DoubleArgument)b).Value);
			}

			/// <summary>
			/// When both operands came from floats the result is rounded to float. Any operand that is
			/// not a floating value after unwrapping throws InvalidStackStateException.
			/// </summary>
			public override ArgumentValue Add(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsDouble())
				{
					DoubleArgument other = (DoubleArgument)a;
					if (IsSingle && other.IsSingle)
					{
						return new DoubleArgument((float)(Value + other.Value));
					}
					return new DoubleArgument(Value + other.Value);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue Subtract(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsDouble())
				{
					DoubleArgument other = (DoubleArgument)a;
					if (IsSingle && other.IsSingle)
					{
						return new DoubleArgument((float)(Value - other.Value));
					}
					return new DoubleArgument(Value - other.Value);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue Multiply(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsDouble())
				{
					DoubleArgument other = (DoubleArgument)a;
					if (IsSingle && other.IsSingle)
					{
						return new DoubleArgument((float)(Value * other.Value));
					}
					return new DoubleArgument(Value * other.Value);
				}
				throw new InvalidStackStateException();
			}

			/// <summary>
			/// Division by zero gives an infinity or NaN rather than throwing.
			/// </summary>
			public override ArgumentValue Divide(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsDouble())
				{
					DoubleArgument other = (DoubleArgument)a;
					if (IsSingle && other.IsSingle)
					{
						return new DoubleArgument((float)(Value / other.Value));
					}
					return new DoubleArgument(Value / other.Value);
				}
				throw new InvalidStackStateException();
			}

			/// <summary>
			/// The remainder takes the sign of the dividend, as C# % on doubles does.
			/// </summary>
			public override ArgumentValue Remainder(ArgumentValue a)
			{
				if (a.IsWrapper())
				{
					a = a.Resolve();
				}
				if (a.IsDouble())
				{
					DoubleArgument other = (DoubleArgument)a;
					if (IsSingle && other.IsSingle)
					{
						return new DoubleArgument((float)(Value % other.Value));
					}
					return new DoubleArgument(Value % other.Value);
				}
				throw new InvalidStackStateException();
			}

			public override ArgumentValue Negate()
			{
				if (IsSingle)
				{
					return new DoubleArgument((float)-Value);
				}
				return new DoubleArgument(-Value);
			}

			/// <summary>
			/// The overflow-checked, unsigned, bitwise and shift operations have no floating form
			/// in IL, so they reject the stack.
			/// </summary>
			public override ArgumentValue AddChecked(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue AddCheckedUnsigned(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue SubtractChecked(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue SubtractCheckedUnsigned(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue MultiplyChecked(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue MultiplyCheckedUnsigned(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue DivideUnsigned(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue RemainderUnsigned(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue BitwiseAnd(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue BitwiseOr(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue BitwiseXor(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue ShiftLeft(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue ShiftRight(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue ShiftRightUnsigned(ArgumentValue a)
			{
				throw new InvalidStackStateException();
			}

			public override ArgumentValue BitwiseNot()
			{
				throw new InvalidStackStateException();
			}

			public override Int32Value ToBoolean()
			{
				return new Int32Value(IsZero() ? 0 : 1);
			}

			/// <summary>
			/// The unchecked conversions truncate toward zero. A value outside the target range, or NaN,
			/// gives whatever the C# cast gives.
			/// </summary>
			public override Int32Value ToSByte()
			{
				return new Int32Value((int)unchecked((sbyte)Value), ElementKind.SByte);
			}

			public override Int32Value ToByte()
			{
				return new Int32Value((uint)unchecked((byte)Value), ElementKind.Byte);
			}

			public override Int32Value ToInt16()
			{
				return new Int32Value((int)unchecked((short)Value), ElementKind.Int16);
			}

			public override Int32Value ToUInt16()
			{
				return new Int32Value((uint)unchecked((ushort)Value), ElementKind.UInt16);
			}

			public override Int32Value ToInt32()
			{
				return new Int32Value(unchecked((int)Value), ElementKind.Int32);
			}

			public override Int32Value ToUInt32()
			{
				return new Int32Value(unchecked((uint)Value), ElementKind.UInt32);
			}

			public override Int64Value ToInt64()
			{
				return new Int64Value(unchecked((long)Value), ElementKind.Int64);
			}

			public override Int64Value ToUInt64()
			{
				return new Int64Value(unchecked((ulong)Value), ElementKind.UInt64);
			}

			public override DoubleArgument ToSingle()
			{
				return new DoubleArgument((float)Value);
			}

			public override DoubleArgument ToDouble()
			{
				return new DoubleArgument(Value);
			}

			public override DoubleArgument ToDoubleUnsigned()
			{
				return new DoubleArgument(Value);
			}

			public override NativeIntNode ToNativeInt()
			{
				return new NativeIntNode(unchecked((long)Value));
			}

			public override NativeIntNode ToNativeUInt()
			{
				return new NativeIntNode(unchecked((ulong)Value));
			}

			/// <summary>
			/// The checked conversions truncate toward zero and throw OverflowException for NaN and for
			/// any value outside the target range. The .un forms convert the same way as the signed
			/// ones.
			/// </summary>
			public override Int32Value ToSByteChecked()
			{
				return new Int32Value((int)checked((sbyte)Value), ElementKind.SByte);
			}

			public override Int32Value ToSByteCheckedUnsigned()
			{
				return new Int32Value((int)checked((sbyte)Value), ElementKind.SByte);
			}

			public override Int32Value ToInt16Checked()
			{
				return new Int32Value((int)checked((short)Value), ElementKind.Int16);
			}

			public override Int32Value ToInt16CheckedUnsigned()
			{
				return new Int32Value((int)checked((short)Value), ElementKind.Int16);
			}

			public override Int32Value ToInt32Checked()
			{
				return new Int32Value(checked((int)Value), ElementKind.Int32);
			}

			public override Int32Value ToInt32CheckedUnsigned()
			{
				return new Int32Value(checked((int)Value), ElementKind.Int32);
			}

			public override Int64Value ToInt64Checked()
			{
				return new Int64Value(checked((long)Value), ElementKind.Int64);
			}

			public override Int64Value ToInt64CheckedUnsigned()
			{
				return new Int64Value(checked((long)Value), ElementKind.Int64);
			}

			public override Int32Value ToByteChecked()
			{
				return new Int32Value((int)checked((byte)Value), ElementKind.Byte);
			}

			public override Int32Value ToByteCheckedUnsigned()
			{
				return new Int32Value((int)checked((byte)Value), ElementKind.Byte);
			}

			public override Int32Value ToUInt16Checked()
			{
				return new Int32Value((int)checked((ushort)Value), ElementKind.UInt16);
			}

			public override Int32Value ToUInt16CheckedUnsigned()
			{
				return new Int32Value((int)checked((ushort)Value), ElementKind.UInt16);
			}

			public override Int32Value ToUInt32Checked()
			{
				return new Int32Value(checked((uint)Value), ElementKind.UInt32);
			}

			public override Int32Value ToUInt32CheckedUnsigned()
			{
				return new Int32Value(checked((uint)Value), ElementKind.UInt32);
			}

			public override Int64Value ToUInt64Checked()
			{
				return new Int64Value(checked((ulong)Value), ElementKind.UInt64);
			}

			public override Int64Value ToUInt64CheckedUnsigned()
			{
				return new Int64Value(checked((ulong)Value), ElementKind.UInt64);
			}

			public override NativeIntNode ToNativeIntChecked()
			{
				return new NativeIntNode(checked((long)Value));
			}

			public override NativeIntNode ToNativeUIntChecked()
			{
				return new NativeIntNode(checked((ulong)Value));
			}

			public override NativeIntNode ToNativeIntCheckedUnsigned()
			{
				return new NativeIntNode(checked((long)Value));
			}

			public override NativeIntNode ToNativeUIntCheckedUnsigned()
			{
				return new NativeIntNode(checked((ulong)Value));
			}
		}
	}
}
