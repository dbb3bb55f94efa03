/*
 * Stands for one slot of an interpreter frame's Arguments array rather than for a value. Reads
 * follow whatever the slot holds at the moment and writes replace it. Assigning another reference
 * of this kind points this one at the other's frame and index instead of copying a value. An empty
 * slot reads as null.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		internal class LocalReference : DeferredNode
		{
			public LocalReference(int index, Interpreter frame)
			{
				// The trial check runs before any field is set, so if it throws, no reference is
				// built.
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
				// Assign points this reference at the other's slot, so the two then share one
				// slot. CopyFrom always stores a value instead.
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
				// Only Index is compared, not frame. IsCompatibleWith returns exactly the negation
				// of this test.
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
	}
}
