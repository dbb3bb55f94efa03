using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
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
	}
}
