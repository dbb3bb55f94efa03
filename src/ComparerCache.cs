/*
 * A generic holder with one shared Default instance and a static SortComparison that starts as
 * null. Both statics exist separately for each type argument T. CompareByKey orders exception
 * handlers by their clause Flags, using CompareTo.
 */
using System;
using App.Licensing;

namespace DynamicIL
{
    internal partial class DynamicEmitHelpers
    {
        [Serializable]
        private sealed class ComparerCache<T>
        {
            public static readonly ComparerCache<T> Default;
            public static Comparison<ExceptionHandlerInfo> SortComparison;
            static ComparerCache()
            {
                TrialGuard.CheckTrialExpiry();
                Default = new ComparerCache<T>();
            }
            public ComparerCache()
            {
                TrialGuard.CheckTrialExpiry();
            }
            internal int CompareByKey(ExceptionHandlerInfo x, ExceptionHandlerInfo y)
            {
                return x.Clause.Flags.CompareTo(y.Clause.Flags);
            }
        }
    }
}
