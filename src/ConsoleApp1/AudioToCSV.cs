/*
 * Converts a WAV or MP3 file into per-channel CSV files and zips them. A Load method decodes the
 * whole file into fields: a list of frames for WAV, or one interleaved float array for MP3. It
 * then calls its matching save method, which reads those fields and the reader's WaveFormat, so a
 * save can only follow its own load. The save step folds the chosen frame range into SampleRate
 * rows per channel, writes one CSV per channel into filePath/file, and zips that folder beside it.
 * Reading and sampling failures come back as a returned Exception, and null means success.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NAudio.Wave;

namespace ConsoleApp1
{
    class AudioToCSV
    {
        private WaveFileReader wavefr;
        private Mp3FileReader mpfr;
        /// <summary>
        /// One entry per WAV frame; samples[i][j] is channel j of frame i.
        /// </summary>
        private List<float[]> samples;
        /// <summary>
        /// Decoded MP3 audio as interleaved floats, so stereo is stored as L0, R0, L1, R1 and so
        /// on.
        /// </summary>
        private float[] mp3Samples;


        /// <summary>
        /// start and end are 1-based inclusive frame numbers. Passing both as 0 converts the whole
        /// file, since they reach saveCsv as -1.
        /// </summary>
        public Exception LoadFromWav(string fileName, string filePath, string file, int start, int end)
        {
            try
            {
                wavefr = new WaveFileReader(fileName);
                samples = new List<float[]>();
            }
            catch (Exception exc) { return exc; }


            // ReadNextSampleFrame returns null at the end of the stream, which ends the loop.
            while (true)
            {
                float[] newSamples = new float[wavefr.WaveFormat.Channels];
                try
                {
                    newSamples = wavefr.ReadNextSampleFrame();
                }
                catch (Exception exc) { return exc; }

                if (newSamples == null) break;

                samples.Add(newSamples);
            }
            return saveCsv(filePath, file, start - 1, end - 1);
        }

        private Exception saveCsv(string filePath, string file, int start, int end)
        {

            // -1/-1 is the whole-file sentinel. Any other pair is used as 0-based inclusive frame
            // indexes, and an index past the data throws inside the try below and is returned.
            if (end == -1 && start == -1)
            {
                end = Convert.ToInt32(wavefr.SampleCount - 1);
                start = 0;
            }
            // For each channel, an array of SampleRate rows, each a list of values.
            List<List<object>[]> SamplesInCSV = new List<List<object>[]>();
            for (int i = 0; i < wavefr.WaveFormat.Channels; i++)
                SamplesInCSV.Add(new List<object>[wavefr.WaveFormat.SampleRate]);

            int k = 0;
            for (int i = 0; i < wavefr.WaveFormat.Channels; i++)
            {
                for (int j = 0; j < wavefr.WaveFormat.SampleRate; j++)
                    SamplesInCSV[i][j] = new List<object>();
            }

            try
            {
                for (int i = start; i <= end; i++)
                {
                    // k wraps every SampleRate frames, so row k collects frames k, k+SampleRate,
                    // k+2*SampleRate and so on. Each CSV line therefore holds one row position
                    // across successive blocks of SampleRate frames. For example, at 44100 Hz,
                    // frames 0..88199 give 44100 lines of two values each.
                    if (k % wavefr.WaveFormat.SampleRate == 0) { k = 0; }
                    for (int j = 0; j < wavefr.WaveFormat.Channels; j++)
                    {
                        SamplesInCSV[j][k].Add(samples[i][j]);
                    }
                    k++;
                }
            }
            catch (Exception exc) { return exc; }

            
            DirectoryInfo dir = Directory.CreateDirectory(filePath + Path.DirectorySeparatorChar + file);
            for (int i = 0; i < wavefr.WaveFormat.Channels; i++)
            {
                using (StreamWriter writer = new StreamWriter(new FileStream(dir.FullName + Path.DirectorySeparatorChar + wavefr.WaveFormat.BitsPerSample + "_" + wavefr.WaveFormat.SampleRate + "_" + (i + 1) + "_" + (start + 1) + "_" + (end + 1) + ".csv", FileMode.Create, FileAccess.Write)))
                {
                    // Rows never filled, as when the range is shorter than SampleRate, are still
                    // written as empty lines.
                    foreach (var item in SamplesInCSV[i])
                    {
                        writer.WriteLine(string.Join(";", item));
                    }
                }
            }
            // ZipFile.CreateFromDirectory throws if the archive already exists, so any previous
            // zip is removed first.
            File.Delete(dir.FullName + ".zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(dir.FullName, dir.FullName + ".zip");
            return null;
        }

        private Exception saveMp3Csv(string filePath, string file, int start, int end)
        {
            int s1, s2;
            if (end == -1 && start == -1)
            {
                // Here end is an index into the interleaved array, while s2 is the frame count
                // used in the file name.
                end = mp3Samples.Length - 1;
                start = 0;
                s1 = start + 1;
                s2 = mp3Samples.Length / mpfr.WaveFormat.Channels;
            }
            else
            {
                // Frame numbers become interleaved indexes. With 2 channels, user frames 10..20
                // arrive as 9..19, giving indexes 18..39: the first channel of frame 9 through the
                // last channel of frame 19. The file name keeps 10_20.
                s1 = start + 1;
                s2 = end + 1;
                start *= mpfr.WaveFormat.Channels;
                end *= mpfr.WaveFormat.Channels;
                end += (mpfr.WaveFormat.Channels - 1);
            }
            List<List<object>[]> SamplesInCSV = new List<List<object>[]>();
            for (int i = 0; i < mpfr.WaveFormat.Channels; i++)
                SamplesInCSV.Add(new List<object>[mpfr.WaveFormat.SampleRate]);

            int k = 0;
            for (int i = 0; i < mpfr.WaveFormat.Channels; i++)
            {
                for (int j = 0; j < mpfr.WaveFormat.SampleRate; j++)
                    SamplesInCSV[i][j] = new List<object>();
            }

            try
            {
                // i advances once per channel inside the inner loop, so each outer pass consumes
                // one whole frame.
                for (int i = start; i <= end;)
                {
                    if (k % mpfr.WaveFormat.SampleRate == 0) { k = 0; }
                    for (int j = 0; j < mpfr.WaveFormat.Channels; j++)
                    {
                        SamplesInCSV[j][k].Add(mp3Samples[i++]);
                    }
                    k++;
                }
            }
            catch (Exception exc) { return exc; }

            DirectoryInfo dir = Directory.CreateDirectory(filePath + Path.DirectorySeparatorChar + file);
            for (int i = 0; i < mpfr.WaveFormat.Channels; i++)
            {
                using (StreamWriter writer = new StreamWriter(new FileStream(dir.FullName + Path.DirectorySeparatorChar + mpfr.WaveFormat.BitsPerSample + "_" + mpfr.WaveFormat.SampleRate + "_" + (i + 1) + "_" + s1.ToString() + "_" + s2.ToString() + ".csv", FileMode.Create, FileAccess.Write)))
                {
                    foreach (var item in SamplesInCSV[i])
                    {
                        writer.WriteLine(string.Join(";", item));
                    }
                }
            }
            File.Delete(dir.FullName + ".zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(dir.FullName, dir.FullName + ".zip");
            return null;
        }

        public Exception LoadFromMp3(string fileName, string filePath, string file, int start, int end)
        {
            int readSamples;
            try
            {
                mpfr = new Mp3FileReader(fileName);
                ISampleProvider toPCM = mpfr.ToSampleProvider();
                // The buffer gets mpfr.Length elements and is filled by a single Read call.
                // Array.Resize below then trims it to the count Read returned.
                mp3Samples = new float[mpfr.Length];
                readSamples = toPCM.Read(mp3Samples, 0, mp3Samples.Length);
            }
            catch (Exception exc) { return exc; }
            Array.Resize(ref mp3Samples, readSamples);

            // Uses the same -1 whole-file sentinel convention as LoadFromWav.
            return saveMp3Csv(filePath, file, start - 1, end - 1);
        }
    }
}
