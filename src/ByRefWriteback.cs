/*
 * Pairs a reflected field with an integer offset; ByRefArgumentSet compares and finds writebacks
 * by these two values.
 */
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		private class ByRefWriteback
		{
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
