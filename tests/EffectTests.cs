/*
 * Exercises the shadow and fade effects by optimising solid-colour bitmaps and sampling single
 * pixels. The sampled coordinates rely on a 400x300 source halving to 200x150 under a 200x200
 * maximum.
 */
using System.Drawing;
using Xunit;
using static TORLANEX.ImageOptimizer.NET.Tests.ImageOptimizerTests;

namespace TORLANEX.ImageOptimizer.NET.Tests
{
    public class EffectTests
    {
        [Fact]
        public void Shadow_PutsPictureInMiddleOfResizedShadowFrame()
        {
            Bitmap picture = Picture(400, 300, Color.Blue);
            // Paints the left half red, so after halving, the picture is red for x 0 to 99 and
            // blue for x 100 to 199.
            using (Graphics graph = Graphics.FromImage(picture))
                graph.FillRectangle(Brushes.Red, 0, 0, 200, 300);
            ImageOptimizer optimizer = new ImageOptimizer(200, 200, 80);
            optimizer.SpecialEffect = SpecialEffect.Shadow;

            Bitmap result = (Bitmap)optimizer.Optimize(picture);

            // The 32x32 frame with 4-pixel borders grows so its inner 24x24 holds 200x150:
            // 200 / 24 * 32 = 266 wide, 150 / 24 * 32 = 200 high, the picture at (33, 25).
            Assert.Equal(new Size(266, 200), result.Size);
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(33 + 5, 25 + 5).ToArgb());
            // Offset 194 lies in the scaled picture's blue half. Offset 203 is past its 200-pixel
            // width, so it falls on the frame and must not be blue.
            Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(33 + 194, 25 + 5).ToArgb());
            Assert.NotEqual(Color.Blue.ToArgb(), result.GetPixel(33 + 203, 25 + 5).ToArgb());
        }

        [Fact]
        public void FadeAround_BlendsEveryChannelAlikeTowardFadeColour()
        {
            // Fades toward white with width 20. The edge pixel must become fully white, while the
            // centre stays untouched.
            Bitmap result = (Bitmap)new ImageOptimizer(800, 800, 90, Color.White, 20).Optimize(Picture(400, 300, Grey));

            Assert.Equal(Color.White.ToArgb(), result.GetPixel(0, 150).ToArgb());
            Color band = result.GetPixel(40, 150);
            // Grey starts at 128, so a red value strictly between 128 and 255 means a partial
            // blend, neither none nor a full replacement.
            Assert.True(band.R > 128 && band.R < 255);
            Assert.Equal(band.R, band.G);
            Assert.Equal(band.R, band.B);
            Assert.Equal(Grey.ToArgb(), result.GetPixel(200, 100).ToArgb());
        }

        [Fact]
        public void FadeAround_ZeroPercentLeavesPictureAsItWas()
        {
            // With width 0, the edge pixel that turned white above keeps its original grey.
            Bitmap result = (Bitmap)new ImageOptimizer(800, 800, 90, Color.White, 0).Optimize(Picture(400, 300, Grey));
            Assert.Equal(Grey.ToArgb(), result.GetPixel(0, 150).ToArgb());
        }
    }
}
