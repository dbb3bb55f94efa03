/*
 * Checks that small C# samples give the same results run natively and interpreted. The samples
 * cover loops, arithmetic, conversions, branching, calls, ref and out write-back, checked
 * overflow, division by zero, unsigned and NaN comparisons, and native-int math. Each [Fact]
 * passes a sample's name and argument arrays to Run.Same, or to the local helpers. Throws expects
 * one exception type from both runs, and SameWrittenBack also compares the argument arrays after
 * by-ref parameters were written back.
 */
using System;
using Xunit;

namespace DynamicIL.Tests
{
    /// <summary>
    /// The jobs a new user tries first, each run natively and through Invoke, then the rules they
    /// rest on.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// A base class whose Kind is virtual, so Calls can reach either override through a Counter
        /// variable; total persists across Add calls on one instance.
        /// </summary>
        class Counter
        {
            int total;
            public Counter(int start) { total = start; }
            public int Add(int n) { total += n; return total; }
            public virtual string Kind() { return "counter"; }
        }

        class Doubler : Counter
        {
            /// <summary>
            /// The base constructor receives twice the start, so Doubler(7) begins with total 14.
            /// </summary>
            public Doubler(int start) : base(start * 2) { }
            public override string Kind() { return "doubler"; }
            /// <summary>
            /// base.Kind() must be called non-virtually, so the result is "counter/doubler" rather
            /// than "doubler/doubler".
            /// </summary>
            public string Both() { return base.Kind() + "/" + Kind(); }
        }

        /// <summary>
        /// For n = 3 the parts are True, 3, 3 and then 3 appended, giving "True 3 33". For n = 0, m
        /// is empty, giving "False -1 5" followed by 0.
        /// </summary>
        static string Empty(int n) { int? m = n > 0 ? n : (int?)null; int? k = n; return m.HasValue + " " + m.GetValueOrDefault(-1) + " " + (m ?? 5) + k.Value; }

        /// <summary>
        /// 12! = 479001600 still fits in int; the multiplication is unchecked, so a larger n would
        /// wrap silently.
        /// </summary>
        static int FactorialInt(int n) { int r = 1; for (int i = 2; i <= n; i++) r *= i; return r; }
        /// <summary>
        /// 20! = 2432902008176640000 is the largest factorial that fits in long.
        /// </summary>
        static long FactorialLong(long n) { long r = 1; for (long i = 2; i <= n; i++) r *= i; return r; }

        /// <summary>
        /// g stays float while g / d and the final sum are computed in double, so a narrowing to
        /// float must be done at the right step to match.
        /// </summary>
        static double Mixed(float f, double d) { float g = f * 1.5f + 0.1f; return g / d - f * 3 + (float)d; }

        static int Sign(int x) { if (x > 0) return 1; else if (x < 0) return -1; else return 0; }

        /// <summary>
        /// Trace for n = 9: residues 1,0,3,2,1,0,3,2,1 take r through 0,1,6,4,12,13,14,12,36, so
        /// the result is 36. For n = 0 the loop never runs and 0 is returned.
        /// </summary>
        static int SwitchWhile(int n)
        {
            int r = 0;
            while (n > 0)
            {
                switch (n % 4)
                {
                    case 0: r += 1; break;
                    case 1: r *= 3; break;
                    case 2: r -= 2; break;
                    default: r ^= n; break;
                }
                n--;
            }
            return r;
        }

        /// <summary>
        /// All casts are unchecked. For v = -1 they give sbyte -1, byte 255, ushort 65535, uint
        /// 4294967295, and (long)(uint)v 4294967295. Double-to-integer casts truncate toward zero,
        /// so 100.75 becomes 100 and 3.99 becomes 3.
        /// </summary>
        static string Widths(long v, double d)
        {
            return string.Join(" ", (sbyte)v, (byte)v, (short)v, (ushort)v, (int)v, (uint)v, (ulong)v, (double)v, (double)(ulong)v, (double)(uint)v, (long)(uint)v,
                (sbyte)d, (byte)d, (short)d, (ushort)d, (int)d, (uint)d, (long)d, (ulong)d, (float)d);
        }

        /// <summary>
        /// Each checked conversion throws OverflowException when the value falls outside the
        /// target's range, for example 1L &lt;&lt; 40 for int, -1 for byte, or 3e9 for int.
        /// </summary>
        static int CheckedInt(long v) { return checked((int)v); }
        static byte CheckedByte(int v) { return checked((byte)v); }
        static int CheckedFromDouble(double d) { return checked((int)d); }
        static long CheckedFromUlong(ulong v) { return checked((long)v); }

        static int Twice(int n) { return n * 2; }
        /// <summary>
        /// Even n builds a Counter and odd n a Doubler. For n = 4 the result is "counter" + (4 + 8)
        /// = "counter12"; for n = 7 it is "doubler" + (14 + 14) = "doubler28".
        /// </summary>
        static string Calls(int n)
        {
            Counter c = n % 2 == 0 ? new Counter(n) : new Doubler(n);
            return c.Kind() + c.Add(Twice(n));
        }

        /// <summary>
        /// count = 3 becomes 4, square 16L, text "a" becomes "a4", and the result is 8. The cast to
        /// long happens before the multiply, so the square is computed in 64 bits.
        /// </summary>
        static int RefOut(ref int count, out long square, ref string text)
        {
            count++;
            square = (long)count * count;
            text += count;
            return count * 2;
        }

        static void Bump(ref int x) { x += 10; }
        /// <summary>
        /// Takes addresses of a parameter, a local and an array element. For total 1 and "42":
        /// total becomes 11, local 11, cells[1] 16, parsed 42, and the result is 1116. A failed
        /// TryParse writes 0 to parsed.
        /// </summary>
        static int PassOn(ref int total, string s, out int parsed)
        {
            int local = 1;
            int[] cells = new int[] { 5, 6 };
            Bump(ref total);
            Bump(ref local);
            Bump(ref cells[1]);
            int.TryParse(s, out parsed);
            return local * 100 + cells[1];
        }

        static int AddChecked(int a, int b) { return checked(a + b); }
        static long MulChecked(long a, long b) { return checked(a * b); }
        static uint SubCheckedUnsigned(uint a, uint b) { return checked(a - b); }

        /// <summary>
        /// Integer division truncates toward zero, so -7 / 2 is -3.
        /// </summary>
        static int Divide(int a, int b) { return a / b; }
        static long Remainder(long a, long b) { return a % b; }
        /// <summary>
        /// Unsigned division gives uint.MaxValue / 2 = 2147483647, where a signed divide of the
        /// same bits (-1 / 2) would give 0.
        /// </summary>
        static uint DivideUnsigned(uint a, uint b) { return a / b; }

        /// <summary>
        /// a &lt; b widens a to ulong, while (uint)b truncates b. For a = uint.MaxValue and b = 3
        /// the result is 4. For a = b = 0x80000000 it is 2 + 4 = 6, which depends on unsigned
        /// rather than signed comparison.
        /// </summary>
        static int Unsigned(uint a, ulong b)
        {
            int r = 0;
            if (a < 5u) r += 1;
            if (b > 5ul) r += 2;
            if (a >= (uint)b) r += 4;
            bool less = a < b;
            return less ? r + 8 : r;
        }

        /// <summary>
        /// Any comparison with NaN is false, so NaN on either side returns 2.
        /// </summary>
        static int NanLess(double x, double y) { if (x < y) return 1; return 2; }
        /// <summary>
        /// The same test as NanLess: a Debug build compiles NanLess to clt, and this to bge.un.
        /// </summary>
        static int NanNotLess(double x, double y) { return !(x < y) ? 2 : 1; }

        /// <summary>
        /// For p = 1000 and i = 3: 1003 * 3 - 8000 / 4 = 1009. For p = -5 and i = 1: -4 - (-10 / 2)
        /// = 1.
        /// </summary>
        static nint NativeMix(nint p, int i) { return (p + i) * i - (p << i) / (i + 1); }

        static void Throws<T>(string name, params object[] arguments) where T : Exception
        {
            // Each run gets its own copy of the arguments, so values written back by one run
            // cannot feed the other.
            Assert.Throws<T>(() => Run.Native(typeof(CoreTests), name, (object[])arguments.Clone()));
            Assert.Throws<T>(() => Run.Interpreted(typeof(CoreTests), name, (object[])arguments.Clone()));
        }

        /// <summary>
        /// The result and the arguments array after the call are the same natively and interpreted.
        /// </summary>
        static void SameWrittenBack(string name, object[] arguments)
        {
            object[] native = (object[])arguments.Clone();
            object[] interpreted = (object[])arguments.Clone();
            // Both calls finish before the arrays are compared, and Assert.Equal compares the
            // arrays element by element.
            Assert.Equal(Run.Native(typeof(CoreTests), name, native), Run.Interpreted(typeof(CoreTests), name, interpreted));
            Assert.Equal(native, interpreted);
        }

        [Fact]
        public void FactorialLoopOnIntAndLong()
        {
            Run.Same(typeof(CoreTests), "FactorialInt", new object[] { 0 }, new object[] { 5 }, new object[] { 12 });
            Run.Same(typeof(CoreTests), "FactorialLong", new object[] { 1L }, new object[] { 20L });
        }

        [Fact]
        public void MixedFloatDoubleArithmetic()
        {
            Run.Same(typeof(CoreTests), "Mixed", new object[] { 1.25f, 3.0 }, new object[] { -7.1f, 0.3 }, new object[] { 1e30f, 1e-10 });
        }

        [Fact]
        public void IfElse()
        {
            Run.Same(typeof(CoreTests), "Sign", new object[] { 7 }, new object[] { -3 }, new object[] { 0 });
        }

        [Fact]
        public void SwitchInWhileLoop()
        {
            Run.Same(typeof(CoreTests), "SwitchWhile", new object[] { 0 }, new object[] { 9 }, new object[] { 30 });
        }

        [Fact]
        public void ConversionsBetweenIntegerWidthsAndDouble()
        {
            Run.Same(typeof(CoreTests), "Widths", new object[] { -1L, 100.75 }, new object[] { 0x123456789ABCL, 0.5 }, new object[] { long.MinValue + 200, 3.99 });
        }

        [Fact]
        public void CheckedConversionOverflowThrows()
        {
            Run.Same(typeof(CoreTests), "CheckedInt", new object[] { -5L }, new object[] { (long)int.MaxValue });
            Throws<OverflowException>("CheckedInt", 1L << 40);
            Throws<OverflowException>("CheckedByte", -1);
            Throws<OverflowException>("CheckedFromDouble", 3e9);
            Throws<OverflowException>("CheckedFromUlong", ulong.MaxValue);
        }

        [Fact]
        public void CallsStaticInstanceVirtualAndConstructor()
        {
            Run.Same(typeof(CoreTests), "Calls", new object[] { 4 }, new object[] { 7 });
        }

        [Fact]
        public void CallRunsTheNamedMethodEvenOnAnEmptyNullable()
        {
            Run.Same(typeof(Doubler), "Both", new object[] { new Doubler(1) });
            Run.Same(typeof(CoreTests), "Empty", new object[] { 3 }, new object[] { 0 });
        }

        /// <summary>
        /// For a null argument, c is empty, which gives "||0|True". For 4, c is 5, which gives
        /// "5|4|5|False", since an int's hash code is its value.
        /// </summary>
        static string Lifted(int? a)
        {
            int? c = a + 1;
            return c.ToString() + "|" + a + "|" + c.GetHashCode() + "|" + c.Equals(null);
        }

        [Fact]
        public void AConstrainedCallRunsTheValueTypesOwnMethod() => Run.Same(typeof(CoreTests), "Lifted", new object[] { null }, new object[] { 4 });

        [Fact]
        public void RefAndOutWrittenBackIntoArguments()
        {
            // For {3, null, "a"} the expected arrays become {4, 16L, "a4"} with result 8. For {-1,
            // 99L, null} they become {0, 0L, "0"} with result 0, since concatenating a null string
            // with 0 yields "0".
            SameWrittenBack("RefOut", new object[] { 3, null, "a" });
            SameWrittenBack("RefOut", new object[] { -1, 99L, null });
        }

        [Fact]
        public void CheckedArithmeticOverflowThrows()
        {
            Run.Same(typeof(CoreTests), "AddChecked", new object[] { int.MaxValue - 1, 1 }, new object[] { int.MinValue, 0 });
            // 2^31 * 2^31 = 2^62 fits in long; 2^32 * 2^31 = 2^63 overflows.
            Run.Same(typeof(CoreTests), "MulChecked", new object[] { 1L << 31, 1L << 31 });
            Run.Same(typeof(CoreTests), "SubCheckedUnsigned", new object[] { 5u, 5u });
            Throws<OverflowException>("AddChecked", int.MaxValue, 1);
            Throws<OverflowException>("MulChecked", 1L << 32, 1L << 31);
            Throws<OverflowException>("SubCheckedUnsigned", 4u, 5u);
        }

        [Fact]
        public void DivisionByZeroThrows()
        {
            Run.Same(typeof(CoreTests), "Divide", new object[] { -7, 2 });
            Run.Same(typeof(CoreTests), "DivideUnsigned", new object[] { uint.MaxValue, 2u });
            Throws<DivideByZeroException>("Divide", 1, 0);
            Throws<DivideByZeroException>("Remainder", 1L, 0L);
            Throws<DivideByZeroException>("DivideUnsigned", 1u, 0u);
        }

        [Fact]
        public void UnsignedCompareAndBranch()
        {
            // Expected results are 11, 4 and 6, tracing Unsigned with each pair.
            Run.Same(typeof(CoreTests), "Unsigned", new object[] { 1u, ulong.MaxValue }, new object[] { uint.MaxValue, 3ul }, new object[] { 0x80000000u, 0x80000000ul });
        }

        [Fact]
        public void ByRefWriteBackThroughCalls()
        {
            // Both cases return 1116. Afterwards the arrays hold {11, "42", 42} and {-10, "x", 0};
            // the second shows parsed overwritten with 0 on a failed parse.
            SameWrittenBack("PassOn", new object[] { 1, "42", null });
            SameWrittenBack("PassOn", new object[] { -20, "x", 7 });
        }

        [Fact]
        public void NaNComparisonIsUnordered()
        {
            // The expected results are 2, 2, 1 and 2 for both samples.
            object[][] cases = { new object[] { double.NaN, 1.0 }, new object[] { 1.0, double.NaN }, new object[] { 1.0, 2.0 }, new object[] { 2.0, 1.0 } };
            Run.Same(typeof(CoreTests), "NanLess", cases);
            Run.Same(typeof(CoreTests), "NanNotLess", cases);
        }

        [Fact]
        public void NativeIntWithIntArithmetic()
        {
            Run.Same(typeof(CoreTests), "NativeMix", new object[] { (IntPtr)1000, 3 }, new object[] { (IntPtr)(-5), 1 });
        }
    }
}
