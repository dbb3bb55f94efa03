using System;
using System.Collections.Generic;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		private partial class DoubleArgument : ConstantNode
		{
			public override bool IsGreaterOrEqual(ArgumentValue other)
			{
				// A wrapped operand is resolved first, so a reference compares by the value it
				// currently points at. Any operand that is not a field after that throws.
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return this.Value >= ((DoubleArgument)other).Value;
				}
				throw new InvalidStackStateException();
			}

			/// <summary>
			/// The unordered form (bge.un): a comparison involving NaN is true here, where
			/// IsGreaterOrEqual gives false.
			/// </summary>
			public override bool IsGreaterOrEqualUnsigned(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return !(this.Value < ((DoubleArgument)other).Value);
				}
				throw new InvalidStackStateException();
			}

			public override bool IsGreaterThan(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return this.Value > ((DoubleArgument)other).Value;
				}
				throw new InvalidStackStateException();
			}

			public override bool IsGreaterThanUnsigned(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return !(this.Value <= ((DoubleArgument)other).Value);
				}
				throw new InvalidStackStateException();
			}

			public override bool IsLessOrEqual(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return this.Value <= ((DoubleArgument)other).Value;
				}
				throw new InvalidStackStateException();
			}

			public override bool IsLessOrEqualUnsigned(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return !(this.Value > ((DoubleArgument)other).Value);
				}
				throw new InvalidStackStateException();
			}

			public override bool IsLessThan(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return this.Value < ((DoubleArgument)other).Value;
				}
				throw new InvalidStackStateException();
			}

			public override bool IsLessThanUnsigned(ArgumentValue other)
			{
				if (other.IsWrapper())
				{
					other = other.Resolve();
				}
				if (other.IsDouble())
				{
					return !(this.Value >= ((DoubleArgument)other).Value);
				}
				throw new InvalidStackStateException();
			}
		}

		/// <summary>
		/// Every object constructed in this file runs the trial check first, including exceptions,
		/// so even reporting an error can trip the expiry check.
		/// </summary>
		private class EvaluationException : Exception
		{
			public EvaluationException(string message) : base(message)
			{
				TrialGuard.CheckTrialExpiry();
			}
		}

		private class InvalidStackStateException : Exception
		{
			public InvalidStackStateException()
			{
				TrialGuard.CheckTrialExpiry();
			}

			public InvalidStackStateException(string message) : base(message)
			{
				TrialGuard.CheckTrialExpiry();
			}
		}

		internal class ExecutionFrame
		{
			public ExecutionFrame()
			{
				TrialGuard.CheckTrialExpiry();
				// A new frame starts as Nop until the caller sets a real kind.
				this.Kind = OpCode.Nop;
			}

			public override string ToString()
			{
				// When an operand is present, it follows the kind after an 'H' separator.
				if (this.Operand != null)
				{
					return this.Kind.ToString() + 'H'.ToString() + this.Operand.ToString();
				}
				return this.Kind.ToString();
			}

			internal OpCode Kind;

			internal object Operand;
		}

		/// <summary>
		/// Every reference kind is both a wrapper and indirect. None of the shown kinds hands out a
		/// raw address, so reads and writes must go through Resolve and Store.
		/// </summary>
		internal abstract class DeferredNode : ArgumentValue
		{
			public DeferredNode()
			{
				TrialGuard.CheckTrialExpiry();
			}

			internal override bool IsWrapper()
			{
				return true;
			}

			internal override bool IsIndirect()
			{
				return true;
			}

			internal abstract IntPtr GetAddress();

			internal abstract void Store(ArgumentValue value);
		}

		internal class ArgumentReference : DeferredNode
		{
			public ArgumentReference(int index, Interpreter frame)
			{
				TrialGuard.CheckTrialExpiry();
				this.frame = frame;
				this.Index = index;
				this.Kind = ValueKind.Reference;
			}

			/// <summary>
			/// Assigning another argument reference retargets this one to the other's frame and
			/// index. Any other value is written into the slot it points at.
			/// </summary>
			internal override void Assign(ArgumentValue value)
			{
				if (value is ArgumentReference)
				{
					this.frame = ((ArgumentReference)value).frame;
					this.Index = ((ArgumentReference)value).Index;
					return;
				}
				LocalDescriptor local = this.frame.Body.Locals[this.Index];
				// When the local's flags share any bit with the mask 226 and the incoming value is
				// itself a reference, the slot stores the value it resolves to, not the reference.
				if (value is DeferredNode && ((byte)local.Flags & 226) > 0)
				{
					ArgumentValue resolved = (value as DeferredNode).Resolve();
					this.Store(resolved);
					return;
				}
				this.Store(value);
			}

			internal override void CopyFrom(ArgumentValue value)
			{
				this.Store(value);
			}

			internal override IntPtr GetAddress()
			{
				throw new NotSupportedException();
			}

			internal override void Store(ArgumentValue value)
			{
				this.frame.Locals[this.Index] = value;
			}

			internal override object ReadValue(Type type)
			{
				// An empty slot reads as null, and Resolve turns it into a null object argument,
				// so callers never get a null ArgumentValue.
				if (this.frame.Locals[this.Index] == null)
				{
					return null;
				}
				return this.Resolve().ReadValue(type);
			}

			internal override ArgumentValue Resolve()
			{
				if (this.frame.Locals[this.Index] == null)
				{
					return new ObjectArgument(null);
				}
				return this.frame.Locals[this.Index].Resolve();
			}

			internal override bool IsComposite()
			{
				return this.Resolve().IsComposite();
			}

			internal override bool Matches(ArgumentValue value)
			{
				// Matches compares the index alone, so references to the same index in different
				// frames count as matching.
				return value.IsWrapper() && value is ArgumentReference && ((ArgumentReference)value).Index == this.Index;
			}

			internal override bool IsCompatibleWith(ArgumentValue value)
			{
				// This is always the exact negation of Matches.
				return !value.IsWrapper() || !(value is ArgumentReference) || ((ArgumentReference)value).Index != this.Index;
			}

			internal override bool HasValue()
			{
				return this.Resolve().HasValue();
			}

			private Interpreter frame;

			internal int Index;
		}

		internal class ArrayElementReference : DeferredNode
		{
			public ArrayElementReference(int index, Array array)
			{
				TrialGuard.CheckTrialExpiry();
				this.array = array;
				this.Index = index;
				this.Kind = ValueKind.Reference;
			}

			internal override IntPtr GetAddress()
			{
				throw new NotSupportedException();
			}

			internal override void Assign(ArgumentValue value)
			{
				if (value is ArrayElementReference)
				{
					this.array = ((ArrayElementReference)value).array;
					this.Index = ((ArrayElementReference)value).Index;
					this.Indices = ((ArrayElementReference)value).Indices;
					return;
				}
				this.Store(value);
			}

			internal override void CopyFrom(ArgumentValue value)
			{
				this.Store(value);
			}

			internal override void Store(ArgumentValue value)
			{
				// The value is read as the element type first, so a narrow value fits a byte, short
				// or char element. Array.SetValue throws when the index is out of range.
				if (this.Indices != null)
				{
					this.array.SetValue(value.ReadValue(this.array.GetType().GetElementType()), this.Indices);
					return;
				}
				this.array.SetValue(value.ReadValue(this.array.GetType().GetElementType()), this.Index);
			}

			internal override object ReadValue(Type type)
			{
				return this.Resolve().ReadValue(type);
			}

			internal override ArgumentValue Resolve()
			{
				// The element is read again on every call, so the result reflects writes made to
				// the array by any path.
				return ArgumentValue.Create(this.array.GetType().GetElementType(), this.Indices != null ? this.array.GetValue(this.Indices) : this.array.GetValue(this.Index));
			}

			internal override bool IsComposite()
			{
				return this.Resolve().IsComposite();
			}

			internal override bool Matches(ArgumentValue value)
			{
				if (!value.IsWrapper())
				{
					return false;
				}
				if (!(value is ArrayElementReference))
				{
					return false;
				}
				ArrayElementReference other = (ArrayElementReference)value;
				return other.Index == this.Index && !(other.array != this.array);
			}

			internal override bool IsCompatibleWith(ArgumentValue value)
			{
				if (!value.IsWrapper())
				{
					return true;
				}
				if (!(value is ArrayElementReference))
				{
					return true;
				}
				ArrayElementReference other = (ArrayElementReference)value;
				return other.Index != this.Index || other.array != this.array;
			}

			internal override bool HasValue()
			{
				return this.Resolve().HasValue();
			}

			private Array array;

			internal int Index;

			/// <summary>
			/// The indices of an element of a multi-dimensional array; null for a one-dimensional one.
			/// </summary>
			internal int[] Indices;
		}

		internal class FieldReference : DeferredNode
		{
			public FieldReference(System.Reflection.FieldInfo field, object target)
			{
				TrialGuard.CheckTrialExpiry();
				this.Field = field;
				this.Target = target;
				this.Kind = ValueKind.Reference;
			}

			internal override IntPtr GetAddress()
			{
				throw new NotSupportedException();
			}

			internal override void Store(ArgumentValue value)
			{
				// A target held as an interpreter value is unwrapped on every access, and a struct
				// read from it is stored back through it. A null target is passed straight to
				// reflection, which is how static fields are reached.
				if (this.Target != null && this.Target is ArgumentValue)
				{
					object target = ((ArgumentValue)this.Target).ReadValue(null);
					this.Field.SetValue(target, Interpreter.ReadArgument(value, this.Field.FieldType));
					if (this.Field.DeclaringType.IsValueType)
					{
						((ArgumentValue)this.Target).Assign(ArgumentValue.Create(this.Field.DeclaringType, target));
					}
					return;
				}
				this.Field.SetValue(this.Target, Interpreter.ReadArgument(value, this.Field.FieldType));
			}

			internal override void Assign(ArgumentValue value)
			{
				if (value is FieldReference)
				{
					this.Field = ((FieldReference)value).Field;
					this.Target = ((FieldReference)value).Target;
					return;
				}
				this.Store(value);
			}

			internal override void CopyFrom(ArgumentValue value)
			{
				this.Store(value);
			}

			internal override object ReadValue(Type type)
			{
				return this.Resolve().ReadValue(type);
			}

			internal override ArgumentValue Resolve()
			{
				if (this.Target != null && this.Target is ArgumentValue)
				{
					return ArgumentValue.Create(this.Field.FieldType, this.Field.GetValue(((ArgumentValue)this.Target).ReadValue(null)));
				}
				return ArgumentValue.Create(this.Field.FieldType, this.Field.GetValue(this.Target));
			}

			internal override bool IsComposite()
			{
				return this.Resolve().IsComposite();
			}

			internal override bool Matches(ArgumentValue value)
			{
				if (!value.IsWrapper())
				{
					return false;
				}
				if (!(value is FieldReference))
				{
					return false;
				}
				FieldReference other = (FieldReference)value;
				// Targets are compared by reference, so two equal but distinct objects do not
				// match.
				return other.Field == this.Field && !(other.Target != this.Target);
			}

			internal override bool IsCompatibleWith(ArgumentValue value)
			{
				if (!value.IsWrapper())
				{
					return true;
				}
				if (!(value is FieldReference))
				{
					return true;
				}
				FieldReference other = (FieldReference)value;
				return other.Field != this.Field || other.Target != this.Target;
			}

			internal override bool HasValue()
			{
				return this.Resolve().HasValue();
			}

			internal System.Reflection.FieldInfo Field;

			internal object Target;
		}

		internal class LocalReference : DeferredNode
		{
			public LocalReference(int index, Interpreter frame)
			{
				TrialGuard.CheckTrialExpiry();
				this.frame = frame;
				this.Index = index;
				this.Kind = ValueKind.Reference;
			}

			internal override IntPtr GetAddress()
			{
				throw new NotSupportedException();
			}

			internal override void Assign(ArgumentValue value)
			{
				if (value is LocalReference)
				{
					this.frame = ((LocalReference)value).frame;
					this.Index = ((LocalReference)value).Index;
					return;
				}
				this.Store(value);
			}

			internal override void CopyFrom(ArgumentValue value)
			{
				this.Store(value);
			}

			internal override void Store(ArgumentValue value)
			{
				// The slot is replaced, not updated in place. Every reference to the same index
				// sees the new value.
				this.frame.Arguments[this.Index] = value;
			}

			internal override object ReadValue(Type type)
			{
				if (this.frame.Arguments[this.Index] == null)
				{
					return null;
				}
				return this.Resolve().ReadValue(type);
			}

			internal override ArgumentValue Resolve()
			{
				if (this.frame.Arguments[this.Index] == null)
				{
					return new ObjectArgument(null);
				}
				return this.frame.Arguments[this.Index].Resolve();
			}

			internal override bool IsComposite()
			{
				return this.Resolve().IsComposite();
			}

			internal override bool Matches(ArgumentValue value)
			{
				return value.IsWrapper() && value is LocalReference && ((LocalReference)value).Index == this.Index;
			}

			internal override bool IsCompatibleWith(ArgumentValue value)
			{
				return !value.IsWrapper() || (!(value is LocalReference) || ((LocalReference)value).Index != this.Index);
			}

			internal override bool HasValue()
			{
				return this.Resolve().HasValue();
			}

			private Interpreter frame;

			internal int Index;
		}

		internal class BoxedReceiver : DeferredNode
		{
			public BoxedReceiver(ArgumentValue inner, Type targetType)
			{
				TrialGuard.CheckTrialExpiry();
				this.inner = inner;
				this.targetType = targetType;
				this.Kind = ValueKind.Reference;
			}

			internal override IntPtr GetAddress()
			{
				throw new NotSupportedException();
			}

			internal override void Assign(ArgumentValue value)
			{
				if (value is BoxedReceiver)
				{
					this.targetType = ((BoxedReceiver)value).targetType;
					this.inner = ((BoxedReceiver)value).inner;
					return;
				}
				// A plain value is assigned through the inner value, while Store and CopyFrom
				// replace the inner value outright.
				this.inner.Assign(value);
			}

			internal override void CopyFrom(ArgumentValue value)
			{
				this.Store(value);
			}

			internal override void Store(ArgumentValue value)
			{
				this.inner = value;
			}

			internal override object ReadValue(Type type)
			{
				if (this.inner == null)
				{
					return null;
				}
				// With no type or with object requested, the inner value is read as the receiver's
				// target type, so the stored value comes back in that type.
				if (type == null || type == typeof(object))
				{
					return this.inner.ReadValue(this.targetType);
				}
				return this.inner.ReadValue(type);
			}

			internal override ArgumentValue Resolve()
			{
				if (this.inner == null)
				{
					return new ObjectArgument(null);
				}
				return this.inner.Resolve();
			}

			internal override bool IsComposite()
			{
				return this.Resolve().IsComposite();
			}

			internal override bool Matches(ArgumentValue value)
			{
				if (!value.IsWrapper())
				{
					return false;
				}
				if (!(value is BoxedReceiver))
				{
					return false;
				}
				BoxedReceiver other = (BoxedReceiver)value;
				if (other.targetType != this.targetType)
				{
					return false;
				}
				// Two receivers with no inner value match. One empty and one filled never match.
				if (this.inner == null)
				{
					return other.inner == null;
				}
				return this.inner.Matches(other.inner);
			}

			internal override bool IsCompatibleWith(ArgumentValue value)
			{
				if (!value.IsWrapper())
				{
					return true;
				}
				if (!(value is BoxedReceiver))
				{
					return true;
				}
				BoxedReceiver other = (BoxedReceiver)value;
				if (other.targetType != this.targetType)
				{
					return true;
				}
				if (this.inner == null)
				{
					return other.inner != null;
				}
				return this.inner.IsCompatibleWith(other.inner);
			}

			internal override bool HasValue()
			{
				return this.Resolve().HasValue();
			}

			private ArgumentValue inner;

			private Type targetType;
		}

		internal class ParameterDescriptor
		{
			public ParameterDescriptor()
			{
				TrialGuard.CheckTrialExpiry();
			}

			public int Position;

			public bool IsFinal;

			public ElementKind State;
		}

		internal class LocalDescriptor
		{
			public LocalDescriptor()
			{
				TrialGuard.CheckTrialExpiry();
				// A local that is never given a type is treated as object.
				this.LocalType = typeof(object);
			}

			public int Index;

			public ElementKind Flags;

			public bool IsPinned;

			public Type LocalType;
		}

		internal class ExceptionHandlerInfo
		{
			public ExceptionHandlerInfo()
			{
				TrialGuard.CheckTrialExpiry();
			}

			public int TryStart;

			public int TryEnd;

			public HandlerTarget Clause;
		}

		internal class HandlerTarget
		{
			public HandlerTarget()
			{
				TrialGuard.CheckTrialExpiry();
			}

			public int HandlerStart;

			public int HandlerEnd;

			public byte Kind;

			public Type CatchType;

			public int FilterStart;

			public System.Reflection.ExceptionHandlingClauseOptions Flags;
		}

		internal class CachedCall
		{
			public CachedCall()
			{
				TrialGuard.CheckTrialExpiry();
			}

			/// <summary>
			/// This holds one method's decoded body: its instruction frames, parameters, locals and
			/// exception regions.
			/// </summary>
			internal System.Reflection.MethodBase Method;

			internal List<ExecutionFrame> Instructions;

			internal ParameterDescriptor[] Parameters;

			internal List<LocalDescriptor> Locals;

			internal List<ExceptionHandlerInfo> Regions;
		}

		private class ByRefWriteback
		{
			/// <summary>
			/// This pairs a field with an offset so the value can be written back after the call.
			/// </summary>
			public ByRefWriteback(System.Reflection.FieldInfo field, int offset)
			{
				TrialGuard.CheckTrialExpiry();
				this.Field = field;
				this.Offset = offset;
			}

			internal System.Reflection.FieldInfo Field;

			internal int Offset;
		}
	}
}
