/*
 * Checks how the optimizer fits bitmaps and files within a maximum size while keeping aspect
 * ratio. It also checks the JPEG output, quality, error messages and property limits. Shared
 * helpers build solid-colour pictures, hand out temporary paths and read back the size of JPEG
 * bytes. EffectTests and UploadTests import these helpers statically.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace TORLANEX.ImageOptimizer.NET.Tests
{
    public class ImageOptimizerTests
    {
        /// <summary>
        /// Mid grey, so any light mark or fade toward white shows up as a channel value above 128.
        /// </summary>
        internal static readonly Color Grey = Color.FromArgb(128, 128, 128);

        internal static Bitmap Picture(int width, int height, Color color)
        {
            Bitmap picture = new Bitmap(width, height);
            using (Graphics graph = Graphics.FromImage(picture))
                graph.Clear(color);
            return picture;
        }

        /// <summary>
        /// Returns a unique PNG path in the temp folder. With null, no file is written, so the path
        /// can serve as a missing input or a fresh output.
        /// </summary>
        internal static string TempFile(Image picture)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            if (picture != null)
                picture.Save(path, ImageFormat.Png);
            return path;
        }

        internal static Size JpegSize(byte[] data)
        {
            // Requires the data to open with 0xFF 0xD8, the JPEG start-of-image marker. Output in
            // any other format therefore fails before it is decoded.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { data[0], data[1] });
            using (Image image = Image.FromStream(new MemoryStream(data)))
                return image.Size;
        }

        [Fact]
        public void OptimizeImage_FitsWithinMaximumKeepingRatio_AndDrawsTrialNotice()
        {
            ImageOptimizer optimizer = new ImageOptimizer(200, 200, 80);
            // The longer side sets the scale factor. For 300x600, the factor is 200/600, giving
            // 100x200. For 400x300 below, the factor is 200/400, giving 200x150.
            Assert.Equal(new Size(100, 200), optimizer.Optimize(Picture(300, 600, Grey)).Size);

            Bitmap result = (Bitmap)optimizer.Optimize(Picture(400, 300, Grey));
            Assert.Equal(new Size(200, 150), result.Size);
            // Row 40 is above the scanned notice area, so it must stay plain grey.
            Assert.Equal(Grey.ToArgb(), result.GetPixel(100, 40).ToArgb());
            // Rows 110 to 149 are scanned for any pixel with red above 200, which plain grey at
            // 128 can't produce.
            bool notice = false;
            for (int x = 0; x < result.Width; x++)
                for (int y = 110; y < result.Height; y++)
                    notice |= result.GetPixel(x, y).R > 200;
            Assert.True(notice, "the trial notice is drawn near the bottom");
        }

        [Fact]
        public void OptimizeFileToFile_WritesFittedJpegAtImgQuality()
        {
            string source = TempFile(Picture(400, 300, Color.Teal));
            string low = TempFile(null), high = TempFile(null);
            ImageOptimizer optimizer = new ImageOptimizer(200, 200, 10);
            optimizer.Optimize(source, low);
            // Quality changes between calls on the same instance, so each save uses the current
            // value. Quality 10 must give a smaller file than quality 95.
            optimizer.ImgQuality = 95;
            optimizer.Optimize(source, high);

            Assert.Equal(new Size(200, 150), JpegSize(File.ReadAllBytes(low)));
            Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
            // The source file must survive, since only the target path is written.
            Assert.True(File.Exists(source));
        }

        [Fact]
        public void OptimizeFileToFile_ErrorsNameTheCause()
        {
            ImageOptimizer optimizer = new ImageOptimizer(200, 200, 80);
            string missing = TempFile(null);
            // Assert.Throws matches the exact type, so each failure must be a plain Exception
            // carrying this exact message.
            Exception ex = Assert.Throws<Exception>(() => optimizer.Optimize(missing, TempFile(null)));
            Assert.Equal("File " + missing + " doesn't exist, optimization failed.", ex.Message);

            string text = TempFile(null);
            File.WriteAllText(text, "not a picture");
            ex = Assert.Throws<Exception>(() => optimizer.Optimize(text, TempFile(null)));
            Assert.Equal("File " + text + " is not a valid image file or No read permission on that file, optimization failed.", ex.Message);

            // TempFile(null) names a folder that doesn't exist, so saving inside it must fail.
            string unwritable = Path.Combine(TempFile(null), "out.jpg");
            ex = Assert.Throws<Exception>(() => optimizer.Optimize(TempFile(Picture(400, 300, Grey)), unwritable));
            Assert.StartsWith("Could not save optimized image to " + unwritable + ", optimization failed.", ex.Message);
            Assert.Contains("1. Ensure that " + unwritable + " is a valid file path.", ex.Message);
        }

        [Fact]
        public void OptimizeInPlace_ReplacesFileWithFittedJpeg()
        {
            string path = TempFile(Picture(300, 600, Grey));
            // The .png path is overwritten in place with JPEG data.
            new ImageOptimizer(200, 200, 80).Optimize(path);
            Assert.Equal(new Size(100, 200), JpegSize(File.ReadAllBytes(path)));
        }

        [Fact]
        public void PropertyRules()
        {
            ImageOptimizer optimizer = new ImageOptimizer();
            // Out-of-range values 1 and 101 read back 60 instead of being clamped, while 2 is
            // kept.
            optimizer.ImgQuality = 1;
            Assert.Equal(60, optimizer.ImgQuality);
            optimizer.ImgQuality = 101;
            Assert.Equal(60, optimizer.ImgQuality);
            optimizer.ImgQuality = 2;
            Assert.Equal(2, optimizer.ImgQuality);

            // Unlike quality, fade width is clamped to the range 0 to 100.
            optimizer.FadeWidthPercent = -1;
            Assert.Equal(0, optimizer.FadeWidthPercent);
            optimizer.FadeWidthPercent = 101;
            Assert.Equal(100, optimizer.FadeWidthPercent);

            // PutInFrame is not kept, and the property reads back None.
            optimizer.SpecialEffect = SpecialEffect.PutInFrame;
            Assert.Equal(SpecialEffect.None, optimizer.SpecialEffect);
        }
    }
}
