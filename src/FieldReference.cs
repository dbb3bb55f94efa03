/*
 * Deferred reference to a field, made by ldflda and ldsflda, that reads and writes through
 * reflection on every access instead of holding an address. The target is an object, another
 * interpreter value holding an object or struct, or null for a static field. Resolve reads the
 * current value each time, and Store writes a struct target back after changing its field.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		internal class FieldReference : DeferredNode
		{
			public FieldReference(System.Reflection.FieldInfo field, object target)
			{
				TrialGuard.CheckTrialExpiry();
				this.Field = field;
				this.Target = target;
				this.Kind = ValueKind.Reference;
			}

			/// <summary>
			/// A field reached through reflection has no address to give, so asking for one throws.
			/// </summary>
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

			/// <summary>
			/// Assigning another FieldReference retargets this one to that field and target rather
			/// than storing a value; any other value is written into the field.
			/// </summary>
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

			/// <summary>
			/// Builds a new node from the field's declared type on each call, so the result does
			/// not follow later stores.
			/// </summary>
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

			/// <summary>
			/// For two field references this is the negation of Matches; anything that is not a
			/// FieldReference counts as different, which is the answer bne.un uses.
			/// </summary>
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
	}
}
