/*
 * A reference to one slot of an interpreter frame's Locals array, chosen by Index. Reads resolve
 * whatever the slot currently holds, and writes replace the slot's content. Assigning another
 * ArgumentReference retargets this one instead of writing through it.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		internal class ArgumentReference : DeferredNode
		{
			public ArgumentReference(int index, Interpreter frame)
			{
				TrialGuard.CheckTrialExpiry();
				this.frame = frame;
				this.Index = index;
				this.Kind = ValueKind.Reference;
			}

			internal override void Assign(ArgumentValue value)
			{
				if (value is ArgumentReference)
				{
					this.frame = ((ArgumentReference)value).frame;
					this.Index = ((ArgumentReference)value).Index;
					return;
				}
				LocalDescriptor local = this.frame.Body.Locals[this.Index];
				// Flags is cast to byte, so only its low eight bits are tested against mask 226.
				// When any of those bits is set, a deferred value is stored as its resolved value
				// rather than as the node itself.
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
				// An unset slot reads as null here and resolves to an ObjectArgument holding null.
				// HasValue and IsComposite, which go through Resolve, therefore also work on it.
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
				// Only Index is compared, not the frame, so equal indices in two different frames
				// match.
				return value.IsWrapper() && value is ArgumentReference && ((ArgumentReference)value).Index == this.Index;
			}

			internal override bool IsCompatibleWith(ArgumentValue value)
			{
				return !value.IsWrapper() || !(value is ArgumentReference) || ((ArgumentReference)value).Index != this.Index;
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
