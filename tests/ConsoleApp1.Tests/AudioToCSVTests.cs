/*
 * Tests for AudioToCSV that feed it a generated WAV or a tone.mp3 through Convert and then read
 * back the CSV files written under dir/<input name>/ and the entry list of dir/<input name>.zip.
 * Output names follow bits_rate_channel_first_last.csv, with 1-based channels and sample numbers.
 * Failures come back as the returned exception rather than being thrown. Every test owns a fresh
 * temporary directory, so directory listings see only that test's output.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

using NAudio.Wave;
using Xunit;

namespace ConsoleApp1.Tests
{
    public class AudioToCSVTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty directory; the
        /// missing-input test relies on it starting empty.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Recursive delete removes the per-name folders and zips left by Convert.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        // A stereo 16-bit WAV at 4 samples a second: channel 1 holds 1000, 2000, ..., channel 2 holds -7, -14, ...
        private string WriteWav(int frames, out float[][] channels)
        {
            string input = Path.Combine(dir, "tone.wav");
            channels = new[] { new float[frames], new float[frames] };
            using (var writer = new WaveFileWriter(input, new WaveFormat(4, 16, 2)))
            {
                for (int i = 0; i < frames; i++)
                {
                    short left = (short)(1000 * (i + 1)), right = (short)(-7 * (i + 1));
                    writer.WriteSamples(new[] { left, right }, 0, 2);
                    // Expected values are the samples scaled by 1/32768, e.g. 1000 becomes about
                    // 0.0305 and -7 about -0.000214.
                    channels[0][i] = left / 32768f;
                    channels[1][i] = right / 32768f;
                }
            }
            return input;
        }

        /// <summary>
        /// Extension picks the loader; the output name is the file name without extension, so both
        /// "tone.wav" and "tone.mp3" write to dir/tone and dir/tone.zip. "tone.mp3" is relative,
        /// resolved from the working directory.
        /// </summary>
        private Exception Convert(string input, int first, int last) => Path.GetExtension(input) == ".wav"
            ? new AudioToCSV().LoadFromWav(input, dir, Path.GetFileNameWithoutExtension(input), first, last)
            : new AudioToCSV().LoadFromMp3(input, dir, Path.GetFileNameWithoutExtension(input), first, last);

        private string[] Rows(string name, string csv) => File.ReadAllLines(Path.Combine(dir, name, csv));

        private string[] Zipped(string name)
        {
            using (var zip = ZipFile.OpenRead(Path.Combine(dir, name + ".zip")))
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void WholeWavFile_WritesEachChannelWrappedAtTheSampleRate_AndZipsThem()
        {
            string input = WriteWav(10, out var channels);

            Assert.Null(Convert(input, 0, 0));

            for (int c = 0; c < 2; c++)
            {
                // Row k holds every sample whose index mod 4 is k, so 10 frames at rate 4 give
                // rows of indices 0,4,8 / 1,5,9 / 2,6 / 3,7, joined with semicolons.
                var expected = Enumerable.Range(0, 4).Select(k => string.Join(";", channels[c].Where((s, i) => i % 4 == k)));
                Assert.Equal(expected, Rows("tone", $"16_4_{c + 1}_1_10.csv"));
            }
            Assert.Equal(new[] { "16_4_1_1_10.csv", "16_4_2_1_10.csv" }, Zipped("tone"));
        }

        [Fact]
        public void WavRange_WritesExactlyThoseSamples()
        {
            string input = WriteWav(10, out var channels);

            // The range is 1-based and inclusive: 3..6 is indices 2 to 5, four samples that land
            // one per row.
            Assert.Null(Convert(input, 3, 6));

            for (int c = 0; c < 2; c++)
                Assert.Equal(channels[c].Skip(2).Take(4).Select(s => s.ToString()), Rows("tone", $"16_4_{c + 1}_3_6.csv"));
        }

        [Fact]
        public void WholeMp3File_WritesTheToneAndTheSilentChannel_AndZipsThem()
        {
            Assert.Null(Convert("tone.mp3", 0, 0));

            var files = Directory.GetFiles(Path.Combine(dir, "tone")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Equal(files, Zipped("tone"));
            for (int c = 0; c < 2; c++)
            {
                var name = files[c].Split('_');
                Assert.Equal(new[] { "32", "16000", (c + 1).ToString(), "1" }, name.Take(4));
                var rows = Rows("tone", files[c]);
                // There is one row per sample-rate slot even when shorter input leaves rows empty,
                // which is why blank rows are filtered before parsing.
                Assert.Equal(16000, rows.Length);
                var samples = rows.Where(r => r != "").SelectMany(r => r.Split(';')).Select(float.Parse).ToArray();
                // The last name field is the sample count.
                Assert.Equal(int.Parse(Path.GetFileNameWithoutExtension(name[4])), samples.Length);
                if (c == 0) Assert.Contains(samples, s => Math.Abs(s) > 0.1f);
                else Assert.All(samples, s => Assert.True(Math.Abs(s) < 0.001f));
            }
        }

        [Fact]
        public void Mp3RangeFromTheFirstSample_TakesEachChannelsOwnSamples()
        {
            Assert.Null(Convert("tone.mp3", 0, 0));
            // The decoded length isn't fixed here, so the whole-file run supplies the real
            // last-sample number through its file name.
            string last = Directory.GetFiles(Path.Combine(dir, "tone"), "32_16000_1_1_*.csv").Single();

            Assert.Null(Convert("tone.mp3", 1, 3));

            for (int c = 1; c <= 2; c++)
            {
                var whole = Rows("tone", Path.GetFileName(last).Replace("_1_1_", $"_{c}_1_"));
                var range = Rows("tone", $"32_16000_{c}_1_3.csv");
                // Each channel's range rows must match the first column of that same channel's
                // whole-file rows; the rest stay blank.
                Assert.Equal(whole.Take(3).Select(r => r.Split(';')[0]), range.Take(3));
                Assert.All(range.Skip(3), r => Assert.Equal("", r));
            }
        }

        [Fact]
        public void Errors_AreReturned_AndMissingInputWritesNothing()
        {
            Assert.IsType<FileNotFoundException>(Convert(Path.Combine(dir, "missing.wav"), 0, 0));
            Assert.IsType<FileNotFoundException>(Convert(Path.Combine(dir, "missing.mp3"), 0, 0));
            // A missing input leaves no folder or zip behind.
            Assert.Empty(Directory.GetFileSystemEntries(dir));

            string input = WriteWav(10, out _);
            // A last sample past the 10 frames yields a returned error.
            Assert.NotNull(Convert(input, 5, 11));
        }
    }
}
