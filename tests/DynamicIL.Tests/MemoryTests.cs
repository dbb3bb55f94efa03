/*
 * Checks the interpreter's handling of unmanaged memory. The samples cover stackalloc blocks,
 * stores and loads of each width through pointers, pointer arithmetic, addresses of locals and
 * array elements, and native addresses used where a by-ref parameter is expected. Most samples are
 * compared with Run.Same. Buffers from Marshal.AllocHGlobal are freed in finally blocks, and
 * Stored reads back all 8 bytes, so a store of the wrong width shows. Two tests inspect a sample's
 * IL bytes for a block opcode. One drives DynamicEmitHelpers.Interpreter directly to watch its
 * localloc list.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace DynamicIL.Tests
{
    public unsafe class MemoryTests
    {
        /// <summary>
        /// Sums 3i + 1 for i below n, so n = 10 gives 145 and n = 1 gives 1. The second loop walks
        /// a pointer to p + n.
        /// </summary>
        static int StackallocSum(int n)
        {
            int* p = stackalloc int[n];
            for (int i = 0; i < n; i++) p[i] = i * 3 + 1;
            int sum = 0;
            for (int* q = p; q < p + n; q++) sum += *q;
            return sum;
        }

        static int ConstantBytesSum()
        {
            // The sum is 45. The test expects the initializer to compile to cpblk (FE 17), copying
            // from a constant data block.
            byte* p = stackalloc byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            int sum = 0;
            for (int i = 0; i < 9; i++) sum += p[i];
            return sum;
        }

        static int EqualBytesSum()
        {
            // All eight bytes are equal, so the test expects initblk (FE 18), a fill rather than a
            // copy; the sum is 56.
            byte* p = stackalloc byte[] { 7, 7, 7, 7, 7, 7, 7, 7 };
            int sum = 0;
            for (int i = 0; i < 8; i++) sum += p[i];
            return sum;
        }

        /// <summary>
        /// The int goes at offset 0 and the long at offset 8, so the test's 16-byte buffer holds
        /// both.
        /// </summary>
        static void WriteIntAndLong(IntPtr p, int i, long l)
        {
            *(int*)p = i;
            *(long*)((byte*)p + 8) = l;
        }

        /// <summary>
        /// OR-ing every element is 0 only if the block was zero-filled, which the interpreter must
        /// do when the method asks for its locals initialized.
        /// </summary>
        static int UnfilledSum(int n)
        {
            int* p = stackalloc int[n];
            int sum = 0;
            for (int i = 0; i < n; i++) sum |= p[i];
            return sum;
        }

        /// <summary>
        /// For n = 6: 5 elements * 100 + 40 bytes + 5 + 1000 = 1545. For n = 1: last equals p,
        /// leaving only 5.
        /// </summary>
        static long PointerDistance(int n)
        {
            long* p = stackalloc long[n];
            long* last = p + n - 1;
            *last = 5;
            return (last - p) * 100 + ((byte*)last - (byte*)p) + *(p + (n - 1)) + (last > p ? 1000 : 0);
        }

        /// <summary>
        /// Forms 0 to 9 write 1, 1, 2, 2, 4, 4, 8, 4, 8 and pointer-size bytes, so each leaves a
        /// different number of the buffer's 0xFF bytes untouched.
        /// </summary>
        static void Store(IntPtr p, int form)
        {
            switch (form)
            {
                case 0: *(sbyte*)p = -2; break;
                case 1: *(byte*)p = 2; break;
                case 2: *(short*)p = -2; break;
                case 3: *(char*)p = 'A'; break;
                case 4: *(int*)p = -2; break;
                case 5: *(uint*)p = 2; break;
                case 6: *(long*)p = 2; break;
                case 7: *(float*)p = 1.5f; break;
                case 8: *(double*)p = 1.5; break;
                case 9: *(IntPtr*)p = (IntPtr)2; break;
            }
        }

        /// <summary>
        /// Form 3 reads the two bytes as ushort, so they are zero-extended where form 2
        /// sign-extends them. Every form above 8 reads a pointer.
        /// </summary>
        static object Load(IntPtr p, int form)
        {
            switch (form)
            {
                case 0: return *(sbyte*)p;
                case 1: return *(byte*)p;
                case 2: return *(short*)p;
                case 3: return *(ushort*)p;
                case 4: return *(int*)p;
                case 5: return *(uint*)p;
                case 6: return *(long*)p;
                case 7: return *(float*)p;
                case 8: return *(double*)p;
                default: return *(IntPtr*)p;
            }
        }

        /// <summary>
        /// For v = -1: the pointer reads give -1, -1, 0, -3, -0.5 and -0.25, and the direct reads
        /// repeat them, totalling -11.5. array[1] adds -1, r and s each have length 3, and the
        /// result is 2990.5.
        /// </summary>
        static double ThroughAddresses(int v)
        {
            sbyte a = 0; short b = 0; int c = 0; long d = 0; float e = 0; double f = 0;
            sbyte* pa = &a; short* pb = &b; int* pc = &c; long* pd = &d; float* pe = &e; double* pf = &f;
            *pa = (sbyte)v; *pb = (short)v; *pc = v; *pd = v * 3L; *pe = v / 2f; *pf = v / 4.0;
            *pc += 1;
            int[] array = new int[2];
            fixed (int* q = &array[1]) *q = v;
            string s = null;
            // r aliases s, so assigning through r sets s as well; otherwise s.Length in the return
            // would fail on null.
            ref string r = ref s;
            r = "x" + v;
            return *pa + *pb + *pc + *pd + *pe + *pf + a + b + c + d + e + f + array[1] + r.Length * 1000 + s.Length;
        }

        [Fact]
        public void StackallocFilledThroughAPointerSums()
        {
            Run.Same(typeof(MemoryTests), "StackallocSum", new object[] { 1 }, new object[] { 10 });
        }

        [Fact]
        public void StackallocOfConstantBytesSums()
        {
            Assert.Contains("FE-17", BitConverter.ToString(Body("ConstantBytesSum")));
            Run.Same(typeof(MemoryTests), "ConstantBytesSum");
        }

        [Fact]
        public void StackallocOfEqualBytesSums()
        {
            Assert.Contains("FE-18", BitConverter.ToString(Body("EqualBytesSum")));
            Run.Same(typeof(MemoryTests), "EqualBytesSum");
        }

        [Fact]
        public void WritesThroughTheCallersIntPtr()
        {
            foreach (var (i, l) in new[] { (7, 1L), (-3, -0x123456789AL) })
            {
                IntPtr p = Marshal.AllocHGlobal(16);
                try
                {
                    Run.Interpreted(typeof(MemoryTests), "WriteIntAndLong", p, i, l);
                    Assert.Equal(i, Marshal.ReadInt32(p));
                    Assert.Equal(l, Marshal.ReadInt64(p, 8));
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        [Fact]
        public void LocallocMemoryIsFreedWhenTheRunEnds()
        {
            // Reads the sample's IL and starts an interpreter with one int argument, 4, without
            // the Run helpers, so its AllocatedPointers list can be inspected.
            var interpreter = new DynamicEmitHelpers.Interpreter(new DynamicEmitHelpers.ILReader().Read(Run.Method(typeof(MemoryTests), "StackallocSum")),
                new[] { DynamicEmitHelpers.ArgumentValue.Create(typeof(int), 4) });
            interpreter.ResumeExecution();
            // One localloc was run, so exactly one block is recorded. Release frees the block and
            // sets the list to null.
            Assert.Single(interpreter.AllocatedPointers);
            interpreter.Release();
            Assert.Null(interpreter.AllocatedPointers);
        }

        [Fact]
        public void LocallocIsZeroedWhenTheBodyInitializesLocals()
        {
            Run.Same(typeof(MemoryTests), "UnfilledSum", new object[] { 1 }, new object[] { 64 });
        }

        [Fact]
        public void PointerArithmeticScalesAndCompares()
        {
            Run.Same(typeof(MemoryTests), "PointerDistance", new object[] { 1 }, new object[] { 6 });
        }

        [Fact]
        public void EachStindFormStoresItsWidth()
        {
            for (int form = 0; form < 10; form++)
            {
                Assert.Equal(Stored(Run.Native, form), Stored(Run.Interpreted, form));
            }
        }

        [Fact]
        public void EachLdindFormReadsItsWidthAndSign()
        {
            IntPtr p = Marshal.AllocHGlobal(8);
            try
            {
                // Bytes 0xF0 to 0xF7 all have the top bit set, so signed forms come out negative
                // and any missed sign extension shows.
                for (int i = 0; i < 8; i++) Marshal.WriteByte(p, i, (byte)(0xF0 + i));
                for (int form = 0; form < 10; form++)
                {
                    Assert.Equal(Run.Native(typeof(MemoryTests), "Load", p, form), Run.Interpreted(typeof(MemoryTests), "Load", p, form));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        [Fact]
        public void LoadsAndStoresThroughAddressesOfVariables()
        {
            Run.Same(typeof(MemoryTests), "ThroughAddresses", new object[] { -1 }, new object[] { 300 });
        }

        /// <summary>
        /// Move changes both fields through this, so calling it on p-&gt; must write to the
        /// stackalloc memory.
        /// </summary>
        struct Point { public int X, Y; public void Move(int d) { X += d; Y -= d; } }

        /// <summary>
        /// Passes native addresses where by-ref parameters are expected: this for Move, out *q for
        /// TryParse. new string(c) reads up to the '\0' in c[2]. For 7 and "42", p-&gt;X becomes 8
        /// and *q 42.
        /// </summary>
        static string Native(int n, string s)
        {
            Point* p = stackalloc Point[2];
            p->X = n; p[1].Y = 6; p->Move(1);
            int* q = stackalloc int[1];
            int.TryParse(s, out *q);
            byte* b = stackalloc byte[2]; b[0] = 200;
            double* d = stackalloc double[1]; *d = n / 4.0;
            char* c = stackalloc char[3]; c[0] = 'o'; c[1] = 'k'; c[2] = '\0';
            return p->X + " " + p->Y + " " + p[1].Y + " " + *q + " " + b[0] + " " + (*d).ToString() + " " + new string(c);
        }

        [Fact]
        public void ANativeAddressServesWhereAManagedPointerIsTaken()
        {
            Run.Same(typeof(MemoryTests), "Native", new object[] { 7, "42" }, new object[] { -2, "x" });
        }

        /// <summary>
        /// float.TryParse writes its out value to the address m. The float at m + 4 and the int 77
        /// at m + 8 must be unchanged afterwards, which holds only if exactly four bytes are
        /// written.
        /// </summary>
        static string FloatAtAddress(float v, string s)
        {
            byte* m = stackalloc byte[16];
            *(float*)(m + 4) = v;
            *(int*)(m + 8) = 77;
            string a = (*(float*)(m + 4)).ToString();
            float.TryParse(s, out *(float*)m);
            return a + " " + *(float*)m + " " + *(float*)(m + 4) + " " + *(int*)(m + 8);
        }

        [Fact]
        public void AFloatWrittenBackToANativeAddressTakesFourBytes() => Run.Same(typeof(MemoryTests), "FloatAtAddress", new object[] { 1.25f, "2.25" });

        /// <summary>
        /// A bool store must touch only m[0], so m[1] stays 5. A char store must touch two bytes,
        /// so c[0] keeps 'Ω' when c[1] is parsed.
        /// </summary>
        static string BoolAndCharAtAddress(bool v, string s)
        {
            byte* m = stackalloc byte[4];
            *(bool*)m = v;
            m[1] = 5;
            char* c = stackalloc char[2];
            c[0] = 'Ω';
            c[1] = 'x';
            char.TryParse(s, out c[1]);
            return (*(bool*)m).ToString() + " " + m[1] + " " + c[0].ToString() + c[1];
        }

        [Fact]
        public void ABoolOrCharAtANativeAddressIsReadAtItsOwnWidth() => Run.Same(typeof(MemoryTests), "BoolAndCharAtAddress", new object[] { false, "y" }, new object[] { true, "Ω" });

        /// <summary>
        /// The width of the store comes only from T, which is bound at run time by
        /// MakeGenericMethod.
        /// </summary>
        static void Put<T>(T* p, T v) where T : unmanaged { *p = v; }

        [Fact]
        public void AGenericStoreAtANativeAddressKeepsTheWidthOfItsType()
        {
            foreach (object v in new object[] { true, 'Ω', 1.5f })
            {
                // Put is closed over bool, char and float in turn. The lambdas ignore the type,
                // name and form that Stored passes and call Put with the buffer as a[0]: once by
                // reflection, once through DynamicEmitHelpers.Invoke.
                MethodBase put = ((MethodInfo)Run.Method(typeof(MemoryTests), "Put")).MakeGenericMethod(v.GetType());
                Assert.Equal(Stored((t, n, a) => put.Invoke(null, new[] { a[0], v }), 0), Stored((t, n, a) => DynamicEmitHelpers.Invoke(put, new[] { a[0], v }), 0));
            }
        }

        /// <summary>
        /// The raw IL of a sample, searched as hyphenated hex by the block-opcode tests.
        /// </summary>
        static byte[] Body(string name)
        {
            return Run.Method(typeof(MemoryTests), name).GetMethodBody().GetILAsByteArray();
        }

        /// <summary>
        /// The 8 bytes of a buffer of 0xFF after Store wrote one value at its start.
        /// </summary>
        static long Stored(Func<Type, string, object[], object> run, int form)
        {
            IntPtr p = Marshal.AllocHGlobal(8);
            try
            {
                // -1 fills all 8 bytes with 0xFF, so any byte Store writes differs from the
                // untouched ones.
                Marshal.WriteInt64(p, -1);
                run(typeof(MemoryTests), "Store", new object[] { p, form });
                return Marshal.ReadInt64(p);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
