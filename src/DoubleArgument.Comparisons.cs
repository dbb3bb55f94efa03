/*
 * Floating comparisons with a DoubleArgument on the left side. Each method resolves a wrapped
 * right operand, accepts only another double and otherwise throws InvalidStackStateException, so
 * an integer is never compared with a float. The ordered forms use the C# operator directly. The
 * Unsigned forms negate the opposite ordered test, which makes any comparison involving NaN come
 * out true.
 */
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
					// Ordered: false whenever either value is NaN.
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
					// Example: NaN against 2.0 gives NaN <= 2.0 false, so this returns true and
					// bgt.un branches where bgt does not.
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
					// Same pattern, !(a > b): 5.0 against 3.0 gives false, and NaN on either side
					// gives true.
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
					// Same pattern, !(a >= b): 3.0 against 3.0 gives false, while NaN against 3.0
					// gives true.
					return !(this.Value >= ((DoubleArgument)other).Value);
				}
				throw new InvalidStackStateException();
			}
		}
	}
}
