/*
 * Command-line entry point that takes an input .wav or .mp3 path and an output folder, optionally
 * followed by 1-based start and end frame numbers. It runs the matching AudioToCSV load and prints
 * either the returned error message or "Successful".
 */
using System;
using System.IO;

namespace ConsoleApp1
{
    class Program
    {
        static void Main(string[] args)
        {
            AudioToCSV audioToCSV = new AudioToCSV();
            string fileName = "", ext = "", filePath = "";
            
            // Only exactly 2 or 4 arguments are handled; any other count prints "Unknown command".
            switch (args.Length)
            {
                case 2:
                    try
                    {
                        fileName = args[0];
                        ext = Path.GetExtension(args[0]);
                        filePath = args[1];
                    }
                    catch (Exception exc) { Console.WriteLine(exc.Message); }
                    // The extension match is case-sensitive, and any other extension falls through
                    // without printing anything.
                    switch(ext)
                    {
                        case ".wav":
                            // Passing 0, 0 makes AudioToCSV convert the whole file.
                            var e =  audioToCSV.LoadFromWav(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), 0, 0);
                            if (e != null) { Console.WriteLine(e.Message); break; }
                            else Console.WriteLine("Successful");
                            break;
                        case ".mp3":
                            var e2 = audioToCSV.LoadFromMp3(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), 0, 0);
                            if (e2 != null) { Console.WriteLine(e2.Message); break; }
                            else Console.WriteLine("Successful");
                            break;
                    }

                    break;
                case 4:
                    int start = 0, end = 0;
                    try
                    {
                        fileName = args[0];
                        ext = Path.GetExtension(args[0]);
                        filePath = args[1];
                        // A non-numeric value makes Convert.ToInt32 throw. The message is printed,
                        // and break leaves the case before any conversion runs.
                        start = Convert.ToInt32(args[2]);
                        end = Convert.ToInt32(args[3]);
                    }
                    catch (Exception exc) { Console.WriteLine(exc.Message); break; }
                    // A reversed range is swapped, so arguments 20 10 become frames 10 to 20.
                    // Passing 0 0 here still selects the whole file.
                    if (end < start) { int t = 0; t = end; end = start; start = t; }
                    switch (ext)
                    {
                        case ".wav":
                            var e3 = audioToCSV.LoadFromWav(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), start, end);
                            if (e3 != null) { Console.WriteLine(e3.Message); break; }
                            else Console.WriteLine("Successful");
                            break;
                        case ".mp3":
                            var e4 = audioToCSV.LoadFromMp3(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), start, end);
                            if (e4 != null) { Console.WriteLine(e4.Message); break; }
                            else Console.WriteLine("Successful");
                            break;
                    }

                    break;
                default:
                    Console.WriteLine("Unknown command");
                    break;
            }
            // Waits for a key so the console output stays visible before the program exits.
            Console.ReadKey();
        }
    }
}
