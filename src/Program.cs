/*
 * Converts a font sheet image into a gzip-compressed file of packed 2-bit glyph pixels, taking the
 * image path and the output path as the first two arguments. Cells are read left to right, 16 per
 * row, and each pixel's exact color becomes a code: white 0, black 1, gray 2. Pixel pairs are
 * first stored one pair per byte in a memory buffer. That buffer is then repacked at four pixels
 * per byte and gzipped to the output path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Drawing;

namespace planet_laika_font_in
{
    class Program
    {
        static void Main(string[] args)
        {
            // Fewer than two arguments makes these indexings throw IndexOutOfRangeException.
            string picPath = args[0];
            string binPath = args[1];

            //System metrics
            const int TotalCharacters = 1024;
            const int TileXPixels = 12;     //Single character width in pixels
            const int TileYPixels = 16;     //Single character height in pixels
            const int CellXPixels = 12;     //Single cell width in pixel
            const int CellYPixels = 16;     //Single cell height in pixel

            //Calculate other sizes
            int bitmapXPixels = CellXPixels * 16;
            // For 1024 characters this is 64 rows with no partial row, so 64 × 16 = 1024 pixels
            // high.
            int bitmapYPixels = ((TotalCharacters / 16) + (TotalCharacters % 16 > 0 ? 1 : 0)) * CellYPixels;

            //Open source bitmap to buffer 
            Bitmap source = new Bitmap(picPath);
            // Holds one byte per two pixels, which is 96 bytes per character (12 × 16 / 2).
            MemoryStream tempStream = new MemoryStream();

            //Scan all cells
            bool isFirstDot = true;
            byte tempByte = 0x00;
            int CellCoordX = 0;
            int CellCoordY = 0;
            for (int CharacterCounter = 1; CharacterCounter <= TotalCharacters; CharacterCounter++)
            {
                //Build character
                for (int Line = CellCoordY; Line < (CellCoordY + TileYPixels); Line++)
                {
                    for (int Col = CellCoordX; Col < (CellCoordX + TileXPixels); Col++)
                    {
                        // The first pixel of a pair sets tempByte outright, clearing the previous
                        // pair. The second pixel ORs its code into the high nibble.
                        if (isFirstDot == true)
                        {
                            //Read first dot
                            Color testColor1 = source.GetPixel(Col, Line);
                            // Colors are compared by their full ARGB value, so a pixel that
                            // differs even slightly or in alpha throws.
                            if (testColor1.ToArgb() == Color.Black.ToArgb())
                                tempByte = 0x01;
                            else if (testColor1.ToArgb() == Color.Gray.ToArgb())
                                tempByte = 0x02;
                            else if (testColor1.ToArgb() == Color.White.ToArgb())
                                tempByte = 0x00;
                            else
                                throw new Exception("Color shouldn't exist!" + "X: " + Col.ToString() + ", Y: " + Line.ToString()); //Exception here cause: You see a color that shouldn't exist!
                        }
                        else
                        {
                            //Read second dot
                            Color testColor2 = source.GetPixel(Col, Line);
                            if (testColor2.ToArgb() == Color.Black.ToArgb())
                                tempByte |= 0x10;
                            else if (testColor2.ToArgb() == Color.Gray.ToArgb())
                                tempByte |= 0x20;
                            else if (testColor2.ToArgb() == Color.White.ToArgb())
                                tempByte |= 0x00;
                            else
                                throw new Exception("Color shouldn't exist!" + "X: " + Col.ToString() + ", Y: " + Line.ToString()); //Exception here cause: You see a color that shouldn't exist!

                            //When two dots have been read, save them to file
                            tempStream.WriteByte(tempByte);
                        }
                        // Flips on every pixel. The tile width of 12 is even, so a pair never
                        // spans two rows or two characters.
                        isFirstDot = !isFirstDot;
                    }
                }

                //Update cell coords
                CellCoordX += CellXPixels;
                // After every 16th character, the next cell starts one cell row down at the left
                // edge, so character 17 is read from (0, 16).
                if ((CharacterCounter % 16) == 0)
                {
                    CellCoordY += CellYPixels;
                    CellCoordX = 0;
                }
            }

            //Build final bin file
            tempStream.Seek(0x00, SeekOrigin.Begin);
            MemoryStream targetStream = new MemoryStream();
            for (int Character = 0; Character < TotalCharacters; Character++)
            {
                // Each character's 96 buffered bytes become 48 output bytes.
                for (int OutByteIndex = 0; OutByteIndex < 48; OutByteIndex++)
                {
                    // The earlier buffered byte fills the low 8 bits.
                    uint tempUint = (uint)(tempStream.ReadByte() | (tempStream.ReadByte() << 8));
                    // Gathers the 2-bit codes from bits 0, 4, 8 and 12 into bits 0, 2, 4 and 6, so
                    // the first pixel lands lowest. For example, buffered bytes 0x21 and 0x10 give
                    // 0x1021, which becomes 0x40 + 0x00 + 0x08 + 0x01 = 0x49.
                    uint outByte = ((tempUint >> 6) & 0xC0) + ((tempUint >> 4) & 0x30) + ((tempUint >> 2) & 0x0C) + (tempUint & 0x03);
                    targetStream.WriteByte((byte)outByte);
                }
            }
            // Rewinds the stream; otherwise CopyTo would start at the end and write nothing.
            targetStream.Seek(0x00, SeekOrigin.Begin);

            //Compress it with GZip
            if (File.Exists(binPath))
                File.Delete(binPath);
            using (FileStream compressedFileStream = File.Create(binPath))
            {
                // Disposing the gzip stream before the file stream writes the gzip trailer into
                // the file.
                using (var compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                {
                    targetStream.CopyTo(compressionStream);
                }
            }
        }
    }
}
