/*
 * Delegate shapes for code built at run time; Interpreter.Invoker compiles each exact call into an
 * InvokeDelegate that takes the target and the argument array and returns the boxed result.
 */
using System;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        private delegate object InvokeDelegate(object target, object[] parameters);

        private delegate void InitBlockAction(IntPtr address, byte value, int count);

        private delegate object BoxingDelegate(object target);

        private delegate void CopyBlockAction(IntPtr source, IntPtr target, uint count);
    }
}
