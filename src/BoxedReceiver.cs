/*
 * Holds an inner value together with a target type. A read that asks for no type, or for object,
 * reads the inner value as the target type. Resolve, HasValue and IsComposite pass through to the
 * inner value, and a null inner value acts as a null object. Assign from another BoxedReceiver
 * copies both fields; Store and CopyFrom replace the inner node.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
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
				// This writes through the existing inner node, unlike Store, which swaps the node
				// out.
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
				// For example, with a float target and an inner DoubleArgument of 1.5,
				// ReadValue(null) returns the float 1.5 instead of a double.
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
				// Two null inner values are not compatible. A null inner value is compatible with
				// any non-null one.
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
	}
}
