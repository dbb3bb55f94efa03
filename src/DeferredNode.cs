/*
 * The base for nodes that stand for a storage location. Each reports itself as both a wrapper and
 * indirect, and subclasses supply Store and GetAddress.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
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
	}
}
