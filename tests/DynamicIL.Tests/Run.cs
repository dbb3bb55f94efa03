/*
 * Finds a sample method by name and runs it either by reflection or through
 * DynamicEmitHelpers.Invoke, so tests can compare the two results or exceptions.
 */
using System;
using System.Reflection;
using Xunit;

namespace DynamicIL.Tests
{
    /// <summary>
    /// Runs a method of the samples both natively and through the interpreter.
    /// </summary>
    static class Run
    {
        internal static MethodBase Method(Type type, string name)
        {
            // The first member with that name wins, so sample names must not be overloaded; an
            // unknown name throws IndexOutOfRangeException.
            return (MethodBase)type.GetMember(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)[0];
        }

        internal static object Interpreted(Type type, string name, params object[] arguments)
        {
            return DynamicEmitHelpers.Invoke(Method(type, name), arguments);
        }

        internal static object Native(Type type, string name, params object[] arguments)
        {
            MethodBase method = Method(type, name);
            try
            {
                // An instance method takes its target from the first argument.
                return method.IsStatic ? method.Invoke(null, arguments) : method.Invoke(arguments[0], Rest(arguments));
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping lets Assert.Throws see the method's own exception type.
                throw e.InnerException;
            }
        }

        static object[] Rest(object[] arguments)
        {
            object[] rest = new object[arguments.Length - 1];
            Array.Copy(arguments, 1, rest, 0, rest.Length);
            return rest;
        }

        /// <summary>
        /// The interpreted result equals the native one, for each set of arguments.
        /// </summary>
        internal static void Same(Type type, string name, params object[][] cases)
        {
            foreach (object[] arguments in cases)
            {
                // Shallow clones give each run its own array, so values reflection writes back for
                // ref or out parameters cannot reach the other run; the objects inside are still
                // shared.
                Assert.Equal(Native(type, name, (object[])arguments.Clone()), Interpreted(type, name, (object[])arguments.Clone()));
            }
        }
    }
}
