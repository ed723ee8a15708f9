/*
 * Holds the entry point and the static helpers the demo relies on: wall-clock milliseconds,
 * per-frame timing and random numbers. EndFrame must be called once per frame so that Delta
 * reflects the length of the last frame.
 */
using System;

namespace GarvoVan
{
    public class Program
    {
        private static readonly DateTime _jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static Random _random      = new Random();
        private static long   _lastFrameTime = 0L;
        private static float  _delta         = 0.0f;
        

        public static long CurrentTimeMillis()
        {
            // Milliseconds since the Unix epoch, measured in UTC.
            return (long) (DateTime.UtcNow - _jan1st1970).TotalMilliseconds;
        }

        public static float Delta(float multiplier = 30.0f)
        {
            // Scales the last frame's milliseconds; with the default multiplier of 30, a 33 ms
            // frame gives 0.99. Before any call to EndFrame it returns 0.
            return _delta / 1000.0f * multiplier;
        }

        public static void EndFrame()
        {
            var time = CurrentTimeMillis();
            // On the first call _lastFrameTime is still 0, so _delta becomes the full
            // CurrentTimeMillis value.
            _delta = time - _lastFrameTime;
            _lastFrameTime = time;
        }

        public static float MathRandom()
        {
            // A double within 2^-25 of 1 rounds up to 1.0f; the largest float below 1 takes its place.
            return Math.Min((float) _random.NextDouble(), 0.99999994f);
        }

        public static void ArrayCopy(System.Array sourceArray, long sourceIndex, System.Array destinationArray,
            long destinationIndex, long length)
        {
            // Forwards to Array.Copy, keeping the long index and length overload.
            Array.Copy(sourceArray, sourceIndex, destinationArray, destinationIndex, length);
        }

        static void Main(string[] args)
        {
            var demo = new apex.Demo();

            // Init must run before Run.
            demo.Init();
            demo.Run();
        }
    }
}
