using Xunit;
namespace DynamicIL.Tests
{
    public class SmokeTests
    {
        static int Factorial(int n) { int r = 1; while (n > 1) { r *= n; n--; } return r; }
        [Fact]
        public void Smoke() { Run.Same(typeof(SmokeTests), "Factorial", new object[] { 5 }, new object[] { 10 }); }
    }
}
