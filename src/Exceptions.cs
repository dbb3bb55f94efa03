/*
 * Defines the two exception types raised while evaluating values; each constructor runs
 * TrialGuard.CheckTrialExpiry after the base Exception constructor has stored any message.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
	internal partial class DynamicEmitHelpers
	{
		private class EvaluationException : Exception
		{
			public EvaluationException(string message) : base(message)
			{
				TrialGuard.CheckTrialExpiry();
			}
		}

		private class InvalidStackStateException : Exception
		{
			public InvalidStackStateException()
			{
				TrialGuard.CheckTrialExpiry();
			}

			public InvalidStackStateException(string message) : base(message)
			{
				TrialGuard.CheckTrialExpiry();
			}
		}
	}
}
