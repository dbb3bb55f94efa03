/*
 * A reference to one element of an Array. The element is chosen by Index, or by Indices when the
 * array has more than one dimension. Each read fetches the element anew with GetValue and wraps it
 * for the array's element type. Each write converts the value to that element type and calls
 * SetValue.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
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
					// Indices is shared with the other reference, not copied.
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
				// A new node is built on every call from the element's current content. Changing
				// the returned node does not change the array; only Store writes back.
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
				// Matching needs the same array instance and the same Index. Indices is not
				// compared, so two elements of a multi-dimensional array that have equal Index
				// values match.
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
				// For two element references this is the negation of Matches. A non-wrapper value,
				// or a wrapper of another kind, always counts as compatible.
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
	}
}
