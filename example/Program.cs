/*
 * Calls Factorial, TryHalve and Describe once through reflection and once through
 * DynamicEmitHelpers.Invoke. For each call it prints both results and both argument arrays as they
 * stand after the call, so any out-parameter writes are visible.
 */
using System;
using System.Reflection;

namespace DynamicIL.Example
{
    /// <summary>
    /// Runs three small methods through the interpreter and prints each result beside the result
    /// of the method called natively.
    /// </summary>
    static class Program
    {
        static long Factorial(int n)
        {
            long result = 1;
            for (int i = 2; i <= n; i++)
            {
                result *= i;
            }
            return result;
        }

        static bool TryHalve(int value, out int half)
        {
            half = value / 2;
            return value % 2 == 0;
        }

        static string Describe(double x)
        {
            return x < 0 ? "negative " + Math.Abs(x) : "not negative " + Math.Sqrt(x);
        }

        static void Show(string name, params object[] arguments)
        {
            MethodInfo method = typeof(Program).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
            // Reflection writes out parameters back into the array it is given, so the native call
            // gets its own copy of the arguments.
            object[] nativeArguments = (object[])arguments.Clone();
            object native = method.Invoke(null, nativeArguments);
            object interpreted = DynamicEmitHelpers.Invoke(method, arguments);
            Console.WriteLine("{0}({1}): interpreted {2} [{3}], native {4} [{5}]", name, arguments[0],
                interpreted, string.Join(", ", arguments), native, string.Join(", ", nativeArguments));
        }

        static void Main()
        {
            Show("Factorial", 10);
            // 20! is 2432902008176640000, which is below long.MaxValue; 21! would not be.
            Show("Factorial", 20);
            // The trailing 0 fills the out slot. Natively, 42 leaves 21 there and returns true,
            // while 7 leaves 3 and returns false.
            Show("TryHalve", 42, 0);
            Show("TryHalve", 7, 0);
            Show("Describe", -2.5);
            Show("Describe", 16.0);
        }
    }
}
