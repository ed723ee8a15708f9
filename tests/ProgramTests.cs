using System;
using System.Reflection;
using Xunit;

namespace GarvoVan.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Returns the largest value Random.NextDouble can return.
        /// </summary>
        private class HighestRandom : Random
        {
            public override double NextDouble()
            {
                return (int.MaxValue - 1) / (double) int.MaxValue;
            }
        }

        [Fact]
        public void MathRandomStaysBelowOne()
        {
            FieldInfo field = typeof(Program).GetField("_random", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = field.GetValue(null);
            field.SetValue(null, new HighestRandom());
            try
            {
                // Callers index arrays with (int)(MathRandom() * length), so 1.0 would run past the end.
                Assert.True(Program.MathRandom() < 1.0f);
            }
            finally
            {
                field.SetValue(null, saved);
            }
        }
    }
}
