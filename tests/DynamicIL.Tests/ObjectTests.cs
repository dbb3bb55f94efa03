/*
 * Sample methods exercise fields, arrays, boxing, casts, struct copies, references, delegates and
 * generics. Almost every fact passes a sample and its argument lists to Run.Same or Throws, so a
 * normal reflection call and DynamicEmitHelpers.Invoke must return equal results or throw the same
 * exception type. The nested types supply a class, a mutable struct behind an interface, a
 * byte-based enum and nested value fields. The last fact instead closes generic samples over each
 * argument's runtime type before comparing.
 */
using System;
using System.Reflection;
using Xunit;

namespace DynamicIL.Tests
{
    public class ObjectTests
    {
        /// <summary>
        /// Its static fields keep their values between calls, including between the native and
        /// interpreted run of one sample, so samples that use them assign them before reading.
        /// </summary>
        class Counter
        {
            public static int Created;
            public static volatile int Flag;
            public int Value;
            public string Name;
            public Point Spot;
            public override string ToString() => Name + "#" + Value;
        }

        interface IMove { void Move(int d); int Sum { get; } }

        /// <summary>
        /// Mutable struct that also implements IMove, so samples can tell whether a call changed
        /// the original, a copy or a box. Move shifts X up and Y down by the same amount, and Sum
        /// packs both as X*10+Y, e.g. (3,-3) gives 27.
        /// </summary>
        struct Point : IMove
        {
            public int X, Y;
            public void Move(int d) { X += d; Y -= d; }
            public int Sum => X * 10 + Y;
            public int Plus(int a) => X + a;
            public override string ToString() => X + ";" + Y;
        }

        /// <summary>
        /// Blue follows Green = 5, so (int)Color.Blue is 6.
        /// </summary>
        enum Color : byte { Red, Green = 5, Blue }

        static void Bump(ref int x) => x += 7;
        static void SetByte(ref byte b, int x) => b = (byte)x;
        static void MoveRef(ref Point p, int d) => p.Move(d);

        /// <summary>
        /// Each inner array is the argument list for one comparison.
        /// </summary>
        static void Same(string name, params object[][] cases) => Run.Same(typeof(ObjectTests), name, cases);

        /// <summary>
        /// Assert.Throws requires exactly T, not a derived type, from both runs.
        /// </summary>
        static void Throws<T>(string name, params object[] arguments) where T : Exception
        {
            Assert.Throws<T>(() => Run.Native(typeof(ObjectTests), name, arguments));
            Assert.Throws<T>(() => Run.Interpreted(typeof(ObjectTests), name, arguments));
        }


        static string Fields(int start, string name)
        {
            // Resetting first gives both runs the same count: Fields(1, "a") has Value 6 and
            // Created 1, so it returns "a61".
            Counter.Created = 0;
            Counter c = new Counter();
            Counter.Created++;
            c.Value = start;
            c.Value += 5;
            c.Name = name;
            return c.Name + c.Value + Counter.Created;
        }

        static string Arrays(int n, int at)
        {
            int[] ints = new int[n];
            byte[] bytes = new byte[n];
            string[] strings = new string[n];
            for (int i = 0; i < ints.Length; i++)
            {
                ints[i] = i * 100;
                // The cast truncates: for n = 5, i = 3 and 4 store 44 and 144, so Arrays(5, 0)
                // sums 1000 from ints and 488 from bytes and returns "1488:s0,s1,s2,s3,s4:0".
                bytes[i] = (byte)(i * 100);
                strings[i] = "s" + i;
            }
            int sum = 0;
            foreach (int x in ints) sum += x;
            foreach (byte x in bytes) sum += x;
            // at must lie in 0..n-1; Arrays(3, 3) throws IndexOutOfRangeException here, after the
            // loops have run.
            int last = ints[at];
            return sum + ":" + string.Join(",", strings) + ":" + last;
        }

        static string Boxing(int n, Color c)
        {
            object o = n;
            object e = c;
            // Left-to-right evaluation adds 1 before any string joins: Boxing(4, Color.Green)
            // gives "5:Green:TrueTrueFalse", since a boxed int is not a Color.
            return (int)o + 1 + ":" + (Color)e + ":" + (o is int) + (e is Color) + (o is Color);
        }

        static string Cast(object o, bool cast)
        {
            // as yields null for a non-string, while the explicit cast below throws
            // InvalidCastException for 5 with cast true.
            string s = o as string;
            if (cast) s = (string)o;
            return s ?? "null";
        }

        /// <summary>
        /// Gives "CounterInt32[]True" for "x" and ends in False for a boxed int.
        /// </summary>
        static string TypeNames(object o) => typeof(Counter).Name + typeof(int[]).Name + (o.GetType() == typeof(string));

        static string Struct(int d)
        {
            Point p = new Point { X = 1, Y = 2 };
            p.Move(d);
            // q is a copy: Struct(3) moves p to 4;-1, then q alone to 7;-4.
            Point q = p;
            q.Move(d);
            return p + " " + q;
        }

        static int Lambda(int k)
        {
            Func<int, int> square = x => x * x + 1;
            // add captures k and square captures nothing; Lambda(2) is 5 + 5 = 10.
            Func<int, int> add = x => x + k;
            return square(k) + add(3);
        }

        [Fact]
        public void CreatesAnObjectAndUsesItsFields() => Same("Fields", new object[] { 1, "a" }, new object[] { -8, "bc" });

        [Fact]
        public void FillsAndSumsArrays()
        {
            Same("Arrays", new object[] { 3, 2 }, new object[] { 5, 0 });
            Throws<IndexOutOfRangeException>("Arrays", 3, 3);
        }

        [Fact]
        public void BoxesAndUnboxes() => Same("Boxing", new object[] { 4, Color.Green }, new object[] { -1, Color.Blue });

        [Fact]
        public void FailedCastThrowsWhileAsGivesNull()
        {
            Same("Cast", new object[] { "ab", true }, new object[] { 5, false });
            Throws<InvalidCastException>("Cast", 5, true);
        }

        [Fact]
        public void UsesTypeOf() => Same("TypeNames", new object[] { "x" }, new object[] { 1 });

        [Fact]
        public void MutatesAndCopiesALocalStruct() => Same("Struct", new object[] { 3 }, new object[] { -2 });

        [Fact]
        public void CallsALambda() => Same("Lambda", new object[] { 2 }, new object[] { 9 });


        static string FieldReferences(int k)
        {
            Counter c = new Counter { Value = k };
            // Setting both statics from k gives each run the same start. FieldReferences(1) ends
            // with Value 1+3+7 = 11, Created 8, p 2;7, Spot 1;-1 and Flag 1+8 = 9.
            Counter.Created = k;
            Counter.Flag = k;
            Point p = new Point();
            // Writes through r and through Bump's ref parameter must land in the field itself, not
            // in a copy.
            ref int r = ref c.Value;
            r += 3;
            Bump(ref c.Value);
            Bump(ref Counter.Created);
            ref int x = ref p.X;
            x = k * 2;
            Bump(ref p.Y);
            c.Spot.Move(k);
            Counter.Flag += Counter.Created;
            return c.Value + " " + Counter.Created + " " + p + " " + c.Spot + " " + Counter.Flag;
        }

        [Fact]
        public void FieldReferencesWriteTheField() => Same("FieldReferences", new object[] { 1 }, new object[] { 40 });

        static unsafe double Elements(int k)
        {
            sbyte[] i1 = { (sbyte)-k };
            short[] i2 = { (short)(k * 300) };
            char[] u2 = { (char)('a' + k) };
            uint[] u4 = { (uint)-k };
            long[] i8 = { k * 10000000000L };
            float[] r4 = { k / 4f };
            double[] r8 = { k / 8.0 };
            IntPtr[] i = { (IntPtr)k };
            Point[] s = { default, new Point { X = k } };
            Color[] e = { Color.Blue };
            int[] init = { 2, 3, 5, 7, 11, k };
            object[] o = { k };
            Point p = s[1];
            // The sum stays long until r4[0] adds a float, so the large i8 term is rounded to
            // float before r8 widens it to double, and both runs must round alike. Among the
            // constants, (int)Color.Blue is 6, init.Length is 6 and sizeof(Point) is 8.
            return i1[0] + i2[0] + u2[0] + u4[0] + i8[0] + r4[0] + r8[0] + (long)i[0] + p.X + (int)e[0] + init[5] + init.Length + (int)o[0] + sizeof(Point);
        }

        static void StoreOutside(int at)
        {
            int[] a = new int[2];
            a[at] = 1;
        }

        /// <summary>
        /// A string[] passed as object[] keeps its runtime type, so storing a boxed int throws
        /// ArrayTypeMismatchException.
        /// </summary>
        static void StoreWrongType(object[] a) => a[0] = 1;

        [Fact]
        public void EachElementTypeRoundTrips()
        {
            Same("Elements", new object[] { 1 }, new object[] { 3 });
            Throws<IndexOutOfRangeException>("StoreOutside", -1);
            Throws<ArrayTypeMismatchException>("StoreWrongType", (object)new string[1]);
        }

        static string ElementReferences(int x)
        {
            byte[] bytes = new byte[3];
            short[] shorts = new short[1];
            char[] chars = new char[1];
            ref byte e = ref bytes[0];
            // Stores truncate to the element type: ElementReferences(300) returns "44,45,1,300,r",
            // where 'q' incremented is 'r'.
            e = (byte)x;
            SetByte(ref bytes[1], x + 1);
            bytes[2]++;
            ref short s = ref shorts[0];
            s = (short)x;
            ref char c = ref chars[0];
            c = 'q';
            c++;
            return bytes[0] + "," + bytes[1] + "," + bytes[2] + "," + shorts[0] + "," + chars[0];
        }

        [Fact]
        public void AnElementReferenceWriteTakesTheElementType() => Same("ElementReferences", new object[] { 300 }, new object[] { 65 });

        static string Copies(int d)
        {
            Point p = new Point { X = 1 };
            Point[] array = { p };
            Point r = array[0];
            r.Move(d);
            // r and boxed are copies taken while p is 1;0. Copies(2) returns "1;0 3;-2 3 3;-2 2;-1
            // 1;0": the interface call changes the box itself, while each unboxing copies out of
            // it.
            object boxed = p;
            p.Move(d);
            Point unboxed = (Point)boxed;
            unboxed.Move(1);
            // Unboxed before the interface call, so second keeps 1;0.
            Point second = (Point)boxed;
            ((IMove)boxed).Move(d);
            return array[0] + " " + boxed + " " + ((Point)boxed).X + " " + p + " " + unboxed + " " + second;
        }

        static string InPlace(int d)
        {
            Point[] array = new Point[1];
            array[0].Move(d);
            Counter c = new Counter();
            c.Spot.Move(d);
            Point p = default;
            MoveRef(ref p, d);
            // The element, the field and the ref parameter were all moved in place. InPlace(2)
            // returns "3;-3 2;-2 2;-2 2;-2 36": read copied the element before the write through
            // r, and m boxes p, so moving m leaves p at 2;-2 while Sum reads 4;-4 as 36.
            ref Point r = ref array[0];
            Point read = r;
            r = p;
            r.Move(1);
            IMove m = p;
            m.Move(d);
            return array[0] + " " + c.Spot + " " + p + " " + read + " " + m.Sum;
        }

        [Fact]
        public void StructCopiesAreIndependent()
        {
            Same("Copies", new object[] { 2 }, new object[] { -5 });
            Same("InPlace", new object[] { 2 }, new object[] { -5 });
        }

        static string Casts(object o)
        {
            IMove m = o as IMove;
            object back = (ValueType)o;
            object n = o as int?;
            object none = (int?)null;
            // Casts gives "20FalseTrueFalsex" for a Point with X = 2, "-False4TrueFalsex" for 4,
            // "-FalseTrueTrueGreen" for Color.Green and "-TrueTrueFalsex" for null. as int? yields
            // null, printed as empty, for anything but a boxed int.
            return (m == null ? "-" : m.Sum.ToString()) + (back == null) + n + (none == null) + (o is Enum) + (o is Color c ? c + "" : "x");
        }

        /// <summary>
        /// Unboxing needs the exact boxed type: a boxed int throws InvalidCastException and null
        /// throws NullReferenceException.
        /// </summary>
        static long UnboxWrong(object o) => (long)o;

        [Fact]
        public void CastsFollowTheRuntimeType()
        {
            Same("Casts", new object[] { new Point { X = 2 } }, new object[] { 4 }, new object[] { Color.Green }, new object[] { null });
            Throws<InvalidCastException>("UnboxWrong", 5);
            Throws<NullReferenceException>("UnboxWrong", new object[] { null });
        }

        struct Pair { public long A; public Point P; }
        class Node { public Pair Data; }

        static string Nested(int n)
        {
            var h = new Node();
            h.Data.A = 5;
            h.Data.P.X = n;
            // Move must act on the struct stored two field levels inside h, so Nested(7) returns
            // "5 9 -2".
            h.Data.P.Move(2);
            return h.Data.A + " " + h.Data.P.X + " " + h.Data.P.Y;
        }

        [Fact]
        public void AWriteThroughNestedStructFieldsReachesTheObject() => Same("Nested", new object[] { 7 });

        unsafe class Held { public float F; public float? N; public UIntPtr U; public int* P; public static float S; }
        struct Single1 { public float F; }

        static unsafe string FloatFields(float v, string s)
        {
            var h = new Held { F = v, N = v, U = (UIntPtr)7 };
            ref float r = ref h.F;
            r += 1;
            // The pointer field is only written through the ref, never printed.
            ref int* p = ref h.P;
            p = (int*)16;
            Single1[] w = new Single1[2];
            w[1].F = v;
            w[1].F += 1;
            // The out argument is the static field itself. On "x" TryParse fails and stores 0, so
            // Held.S is set on every call.
            bool ok = float.TryParse(s, out Held.S);
            return h.F.ToString() + " " + h.N.ToString() + " " + h.U.ToString() + " " + w[1].F + " " + ok + " " + Held.S;
        }

        [Fact]
        public void AWriteThroughAFieldTakesTheFieldType() => Same("FloatFields", new object[] { 1.5f, "2.25" }, new object[] { 0.5f, "x" });

        static string Grid(int n)
        {
            int[,] m = new int[2, 3];
            m[1, 2] = n;
            m[1, 2] += 1;
            Point[,] p = new Point[1, 1];
            p[0, 0].X = n;
            p[0, 0].Move(1);
            // Grid(7) returns "8 8 -1 6"; Length counts all 2*3 elements.
            return m[1, 2] + " " + p[0, 0].X + " " + p[0, 0].Y + " " + m.Length;
        }

        [Fact]
        public void AMultiDimensionalElementIsReachedByItsAddress() => Same("Grid", new object[] { 7 });

        static string Delegates(Counter c)
        {
            // Binds to Counter's override, giving "n#1" for the first case; fromObject reaches the
            // same override through object.
            Func<string> virt = c.ToString;
            // The delegate type selects the Convert.ToString(object) overload.
            Func<object, string> fromStatic = Convert.ToString;
            // The delegate targets a boxed copy of the Point, so add(2) returns 5.
            Func<int, int> add = new Point { X = 3 }.Plus;
            object o = c;
            Func<string> fromObject = o.ToString;
            return virt() + fromStatic(1.5) + add(2) + fromObject();
        }

        [Fact]
        public void MethodGroupsMakeDelegates() => Same("Delegates", new object[] { new Counter { Name = "n", Value = 1 } }, new object[] { new Counter { Name = "m" } });

        static string Show<T>(T x)
        {
            T[] items = { x, x };
            return typeof(T).Name + ":" + x.ToString() + items[1].ToString();
        }

        static int MoveTwice<T>(T p) where T : IMove
        {
            // p is the caller's copy, and both calls must change it in place: for new Point() it
            // ends at 3;-3 with Sum 27, while calls on a fresh box each time would leave Sum at 0.
            p.Move(1);
            p.Move(2);
            return p.Sum;
        }

        [Fact]
        public void ConstrainedCallsUseTheTypeArgument()
        {
            // Each pair names a generic sample and an argument whose runtime type becomes T: int,
            // Point or string.
            foreach (object[] c in new[] { new object[] { "Show", 7 }, new object[] { "Show", new Point { X = 1 } }, new object[] { "Show", "s" }, new object[] { "MoveTwice", new Point() } })
            {
                // Run.Method returns the open generic definition, which must be closed before
                // either call.
                MethodInfo method = ((MethodInfo)Run.Method(typeof(ObjectTests), (string)c[0])).MakeGenericMethod(c[1].GetType());
                Assert.Equal(method.Invoke(null, new[] { c[1] }), DynamicEmitHelpers.Invoke(method, new[] { c[1] }));
            }
        }
    }
}
