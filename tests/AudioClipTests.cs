using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace GarvoVan.Tests
{
    public class AudioClipTests
    {
        [Fact]
        public void WavHeaderSizesMatchTheClip()
        {
            TestData.UseRepoRoot();
            var clip = new AudioClip("data/goa.au");
            var stream = (MemoryStream)typeof(AudioClip).GetField("_stream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(clip);
            byte[] wav = stream.ToArray();

            // 28 bytes of .au header in, two bytes per u-law sample out, after 44 bytes of WAV header.
            Assert.Equal((new FileInfo("data/goa.au").Length - 28) * 2, wav.Length - 44);
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
        }
    }
}
