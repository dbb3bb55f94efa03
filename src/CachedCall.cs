/*
 * Plain data holders for one method's decoded body. ILReader.Read fills them in and the
 * interpreter only reads them: the instruction list, the IL argument descriptors, the local slots
 * and the exception regions, all indexed by instruction position rather than byte offset. Each
 * constructor first calls TrialGuard.CheckTrialExpiry.
 */
using System;
using System.Collections.Generic;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		internal class ParameterDescriptor
		{
			public ParameterDescriptor()
			{
				TrialGuard.CheckTrialExpiry();
			}

			/// <summary>
			/// Index in IL argument order, so for an instance method 0 is the instance and the
			/// declared parameters start at 1.
			/// </summary>
			public int Position;

			public bool IsFinal;

			/// <summary>
			/// Element kind from ILReader.KindOf; Invoke writes an argument back to its caller only
			/// when this is Pointer.
			/// </summary>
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

			/// <summary>
			/// Slot in Interpreter.Locals, taken from the local's reflection index.
			/// </summary>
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

			/// <summary>
			/// Inclusive first and last instruction indices of the protected range.
			/// </summary>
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

			/// <summary>
			/// Inclusive instruction indices of the handler, on the same scale as TryStart and
			/// TryEnd.
			/// </summary>
			public int HandlerStart;

			public int HandlerEnd;

			public byte Kind;

			/// <summary>
			/// Set only for a catch clause, as FilterStart is set only for a filter clause;
			/// otherwise both keep their defaults.
			/// </summary>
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

			/// <summary>
			/// One frame for each IL instruction in order; branch and switch operands hold indices
			/// into this list.
			/// </summary>
			internal List<ExecutionFrame> Instructions;

			internal ParameterDescriptor[] Parameters;

			internal List<LocalDescriptor> Locals;

			internal List<ExceptionHandlerInfo> Regions;
		}
	}
}
