using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace planet_laika_font_in.Tests
{
    public class ProgramTests
    {
        // Draws a white 192x1024 sheet with the given pixels set, saves it as PNG and runs the
        // built program on it as a user would. Returns the exit code, the output and the .bin path.
        static (int ExitCode, string Output, string BinPath) Convert(params (int X, int Y, Color Color)[] pixels)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string picPath = Path.Combine(dir, "sheet.png");
            string binPath = Path.Combine(dir, "font.bin");
            using (Bitmap sheet = new Bitmap(192, 1024))
            {
                using (Graphics g = Graphics.FromImage(sheet))
                    g.Clear(Color.White);
                foreach (var p in pixels)
                    sheet.SetPixel(p.X, p.Y, p.Color);
                sheet.Save(picPath, ImageFormat.Png);
            }

            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            start.ArgumentList.Add(picPath);
            start.ArgumentList.Add(binPath);
            using Process run = Process.Start(start)!;
            var stderr = run.StandardError.ReadToEndAsync();
            string output = run.StandardOutput.ReadToEnd() + stderr.Result;
            run.WaitForExit();
            return (run.ExitCode, output, binPath);
        }

        [Fact]
        public void ConvertsSheetToGzippedTwoBitCells()
        {
            var (exitCode, output, binPath) = Convert(
                // Cell 0, line 0, group 0: black, gray, white, white.
                (0, 0, Color.Black), (1, 0, Color.Gray),
                // Cell 17 (second row of cells, second column), line 5, group 1: gray, white, black, gray.
                (12 + 4, 16 + 5, Color.Gray), (12 + 6, 16 + 5, Color.Black), (12 + 7, 16 + 5, Color.Gray),
                // Last cell, 1023, line 15, group 2: black in its last pixel.
                (191, 1023, Color.Black));
            Assert.True(exitCode == 0, output);

            var expected = new byte[49152];
            expected[0] = 0x09;
            expected[17 * 48 + 5 * 3 + 1] = 0x92;
            expected[1023 * 48 + 15 * 3 + 2] = 0x40;
            using var unzipped = new MemoryStream();
            using (var gzip = new GZipStream(File.OpenRead(binPath), CompressionMode.Decompress))
                gzip.CopyTo(unzipped);
            Assert.Equal(expected, unzipped.ToArray());
        }

        [Fact]
        public void OffShadePixelFailsWithItsCoordinatesAndWritesNothing()
        {
            var (exitCode, output, binPath) = Convert((30, 40, Color.FromArgb(127, 127, 127)));

            Assert.NotEqual(0, exitCode);
            Assert.Contains("X: 30, Y: 40", output);
            Assert.False(File.Exists(binPath));
        }
    }
}
