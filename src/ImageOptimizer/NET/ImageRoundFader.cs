/*
 * Blends the edges of a copied bitmap toward a chosen colour, strongest at the outer edge and
 * fading out inward. FadeAroundTo sets the band width from a percentage of the shorter side, then
 * sweeps four passes, left, right, top and bottom, over that band. The loop counters x and y and
 * the target colour are fields, so each pass sets them and SetColor reads them to recolour one
 * pixel. The passes split each corner roughly along its diagonal. Picture holds the result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
namespace TORLANEX.ImageOptimizer.NET
{
    class ImageRoundFader
    {
        private enum eSide
        {
            Left,
            Right,
            Top,
            Buttom
        }

        private int FadeWidth;
        private int ImageWidth;
        private int ImageHeight;

        private Color FadeToColor;

        /// <summary>
        /// Shared cursor: the passes in FadeAroundTo set it and SetColor reads it, so it is only
        /// meaningful during a pass.
        /// </summary>
        private int x;
        private int y;

        public Bitmap Picture;

        private Color CurrentPixel;

        public ImageRoundFader(Bitmap img)
        {
            
                // The fade works on this copy, so the bitmap passed in is never changed.
                Picture = new Bitmap(img);
                ImageHeight = img.Height;
                ImageWidth = img.Width;
            
        }


        public void FadeAround()
        {
            // Default fade: white, 5 percent of the shorter side, at most 30 px.
            this.FadeAroundTo(Color.White, 5, 30);
        }
        public void FadeAroundTo(Color FadeTo_Color, int FadeWidthPercent, int MaxFadeWidth)
        {
			// A percentage of 0 returns at once and leaves Picture an unchanged copy.
			if(FadeWidthPercent == 0)
				return;
				
            if (FadeWidthPercent < 1 || FadeWidthPercent > 100)
                throw new ApplicationException("FadeWidthPercent for ImageRoundFader should be between 0 and 100");

            // The band width is a percentage of the shorter side, capped at MaxFadeWidth. For a
            // 400x300 image at 5 percent, that is 300*5/100 = 15 px, below a 30 px cap.
            FadeWidth = Math.Min(ImageWidth, ImageHeight);

            FadeWidth = Math.Min(Convert.ToInt32(((double)FadeWidthPercent * FadeWidth) / 100.0), MaxFadeWidth);

            this.FadeToColor = FadeTo_Color;

            for (x = 0; x < FadeWidth; x++)
            {
                // Nearness falls off with the square of the distance: 1 at the edge, 0.75 halfway
                // across the band, and near 0 at its inner side.
                double Nearness = 1.0 - Math.Pow((double)x / (double)FadeWidth, 2.0);

                // The row range narrows by one at each end for every column inward, so the left
                // pass covers a trapezoid and leaves the corner triangles mostly to the top and
                // bottom passes.
                for (y = x; y < (ImageHeight - x); y++)
                {
                    this.SetColor(Nearness);
                }

            }

            //Right Side
            for (x = (ImageWidth - FadeWidth);
                     x < ImageWidth; x++)
            {
                // Distance here is counted as ImageWidth - x, which is 1 at the outermost column.
                // That column therefore gets 1 - (1/FadeWidth)^2 rather than exactly 1.
                double Nearness =
                      1.0 - Math.Pow(((double)(ImageWidth - x)) / (double)FadeWidth, 2.0);

                for (y = (ImageWidth - x);
                         y < (ImageHeight - (ImageWidth - x) + 1); y++)
                {
                    this.SetColor(Nearness);
                }

            }

            //Top Side
            for (y = 0; y < FadeWidth; y++)
            {
                double Nearness = 1.0 - Math.Pow((double)y / (double)FadeWidth, 2.0);

                for (x = y; x < (ImageWidth - y); x++)
                {
                    this.SetColor(Nearness);

                }
            }

            //Bottom Side
            for (y = (ImageHeight - FadeWidth);
                     y < ImageHeight; y++)
            {
                double Nearness =
                     1.0 - Math.Pow(((double)(ImageHeight - y)) / (double)FadeWidth, 2.0);

                // Mirrors the right pass: distance from the bottom is ImageHeight - y, and the
                // column range shrinks by that amount at each end.
                for (x = (ImageHeight - y);
                         x < (ImageWidth - (ImageHeight - y)); x++)
                {
                    this.SetColor(Nearness);
                }
            }
        }
        /// <summary>
        /// Each channel moves toward the target by Nearness squared, because the weighted
        /// difference is multiplied by Nearness twice. With Nearness 0.5, a red of 100 and a target
        /// of 255, the result is 100 + 0.25*155 = 138.75, truncated to 138.
        /// </summary>
        private void SetColor(double Nearness)
        {
            this.CurrentPixel = Picture.GetPixel(x, y);

            double weightedDifference = Nearness *
                (FadeToColor.R - CurrentPixel.R);
            byte r = (byte)(CurrentPixel.R + weightedDifference * Nearness);
            weightedDifference = Nearness*(FadeToColor.G - CurrentPixel.G);
            byte g = (byte)(CurrentPixel.G +
              (weightedDifference) * Nearness);
            weightedDifference = Nearness *
                  (FadeToColor.B - CurrentPixel.B);
            byte b = (byte)(CurrentPixel.B +
                 (weightedDifference * Nearness));

            // FromArgb with three channels gives a fully opaque colour, so the original alpha of a
            // faded pixel is dropped.
            this.CurrentPixel = Color.FromArgb(r, g, b);
            Picture.SetPixel(x, y, CurrentPixel);
        }
    }
}
