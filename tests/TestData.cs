using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using GarvoVan.apex;
using GarvoVan.apex10;
using GarvoVan.apex6;
using GarvoVan.apex8;
using Xunit;

// The parts share static state (scene graph, renderer, frame timing), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvoVan.Tests
{
    /// <summary>
    /// Locates the repository root, the first folder above the test assembly that holds data/.
    /// The program opens its files as data/... relative to the working directory, so tests that
    /// load shipped data run from there.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// CodeBase is used because the xunit runner shadow-copies the test assembly elsewhere.
        /// </summary>
        public static string Root { get; } = FindRoot();

        public static void UseRepoRoot()
        {
            Environment.CurrentDirectory = Root;
            // DataInputStream opens files unshared and never closes them; collecting the streams
            // of an earlier test lets this one open the same meshes again.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private static string FindRoot()
        {
            var dir = Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(dir, "data")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>
    /// What Demo's constructor builds for the parts, with a Demo that shows no dialog: it has no
    /// back buffer of its own, so its Paint does nothing and only the parts draw.
    /// </summary>
    internal class DemoStage
    {
        public readonly RenderBackBuffer BackBuffer = new RenderBackBuffer(400, 225);
        public readonly ProjectionInfo Projection = new ProjectionInfo(5f, 1024f, 1.047198f);
        public readonly IRenderer Renderer;
        public readonly SceneGraph SceneGraph;
        public readonly DemoContext Context;
        public readonly Demo Demo = (Demo)FormatterServices.GetUninitializedObject(typeof(Demo));

        public DemoStage()
        {
            TestData.UseRepoRoot();
            BackBuffer.AllocateSpanBuffer();
            Renderer = new SpanRenderer(BackBuffer, 1000, 1000);
            SceneGraph = new SceneGraph(0, 0, 400, 225, Projection, Renderer);
            Context = new DemoContext(BackBuffer);
            SceneGraph._lensFlareRenderer = new LensFlareRenderer(100, BackBuffer, Context);
        }

        /// <summary>
        /// Starts the show clock as Demo.Run does and runs perform on its own thread, ending a
        /// frame every 30 ms. After the given time the clock is moved back so that a part playing
        /// until its cue time stops after a whole frame; a part that plays on is aborted. An
        /// exception the part threw is rethrown.
        /// </summary>
        public void Play(Action perform, int milliseconds)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    perform();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
            });
            Program.EndFrame();
            Demo._startTime = Program.CurrentTimeMillis();
            thread.Start();
            while (thread.IsAlive && Program.CurrentTimeMillis() < Demo._startTime + milliseconds)
            {
                Thread.Sleep(30);
                Program.EndFrame();
            }
            Demo._startTime -= 1000000L;
            if (!thread.Join(2500))
            {
                thread.Abort();
                thread.Join();
            }
            if (failure != null)
            {
                throw new Exception("The part failed.", failure);
            }
        }

        /// <summary>
        /// A drawn frame holds a colour that is neither the black the buffer starts with nor the
        /// white of a renderer that found nothing to draw.
        /// </summary>
        public void AssertDrawn()
        {
            Assert.Contains(BackBuffer._imageBuffer, pixel => (pixel & 0xFFFFFF) != 0 && (pixel & 0xFFFFFF) != 0xFFFFFF);
        }
    }
}
