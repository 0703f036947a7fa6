/*
 * Places a source bitmap in the centre of a frame bitmap. putInFrame first scales the frame so
 * that its inner area, the frame size minus a border on each side, matches the source size. It
 * then copies the source pixel by pixel onto the middle of the scaled frame and returns that
 * frame. The border sizes, the source and the frame sit in fields shared by both steps, so the
 * resize has to run before the copy. The constructor copies the frame but keeps the source bitmap
 * by reference.
 */
using System.Drawing;
using System.Resources;
using System.Web;
using System.Drawing.Imaging;
using System.Windows.Forms;
namespace TORLANEX.ImageOptimizer.NET
{
    class ImageInFramer
    {
        int _FrameWidthBorder;
        int _FrameHeightBorder;
        Bitmap _SourceImage;
        Bitmap _Frame;
        public ImageInFramer(Bitmap source, Bitmap frame , int frameWidth , int frameHeight)
        {
            _SourceImage = source;
            // Works on a copy, so the caller may dispose the frame it passed in; the optimizer
            // does this right after construction.
            _Frame = new Bitmap(frame);
            _FrameWidthBorder = frameWidth;
            _FrameHeightBorder = frameHeight;


        }
        public int FrameWidthBorder
        {
            set
            {
                _FrameWidthBorder = value;

            }
            get
            {
                return _FrameWidthBorder;
            }

        }
        public int FrameHeightBorder
        {
            set
            {
                _FrameHeightBorder = value;

            }
            get
            {
                return _FrameHeightBorder;
            }
        }
        public Bitmap SourceImage
        {
            set
            {
                _SourceImage = value;
            }
            get
            {
                return _SourceImage;
            }
        }
        public Bitmap Frame
        {
            set
            {
                _Frame = value;
            }
            get
            {
                return _Frame;
            }
        }
        public Image putInFrame()
        {
            // The copy relies on the resized frame, because the centring offsets are computed from
            // its new size.
            this.resizeFrame();
            this.MixFrameWith_SourceImage();
            return _Frame;
        }
        private void resizeFrame()
        { 
            int _ImageWidth = _SourceImage.Width;
            int _ImageHeight = _SourceImage.Height;
            int _FrameWidth = _Frame.Width;
            int _FrameHeight = _Frame.Height;
            int newWidth;
            int newHeight;
            // Each ratio is the source size over the frame's inner size. For example, a 200x100
            // source in a 300x300 frame with 50 px borders gives 200/200 = 1 and 100/200 = 0.5, so
            // the frame becomes 300x150. Its borders scale to 50 and 25, leaving an inner area of
            // 200x100 that matches the source.
            double widthRatio = ((double)(_ImageWidth));
            widthRatio /= _FrameWidth - 2 * _FrameWidthBorder;
         double heightRatio = ((double)(_ImageHeight)) ;
         heightRatio /= _FrameHeight - 2 * _FrameHeightBorder;
         newWidth = (int)(widthRatio * _FrameWidth);
         newHeight = (int)(heightRatio * _FrameHeight);
         // Disposes the unscaled frame once the scaled copy exists, so only the new bitmap stays
         // referenced.
         using(Bitmap oldFrame = _Frame)
             _Frame = new Bitmap(oldFrame , newWidth , newHeight);



        }
        private void MixFrameWith_SourceImage()
        {
            int _XPositionPixelOfSource_inFrame;
            int _YPositionPixelOfSource_inFrame;
            // Integer halving of the leftover space. After the resize this is roughly the scaled
            // border on each side.
            _XPositionPixelOfSource_inFrame = (_Frame.Width - _SourceImage.Width) / 2;
            _YPositionPixelOfSource_inFrame = (_Frame.Height - _SourceImage.Height) / 2;
            // Copies every source pixel one at a time with GetPixel and SetPixel; the frame pixels
            // outside that rectangle keep their original colours.
            for (int i = 0; i < _SourceImage.Width; i++)
            {
                for (int y = 0; y < _SourceImage.Height; y++)
                { 
                    Color pixelInSourceImage;
                    pixelInSourceImage = _SourceImage.GetPixel(i, y);
                    _Frame.SetPixel((_XPositionPixelOfSource_inFrame + i), (_YPositionPixelOfSource_inFrame + y), pixelInSourceImage);
                }
            
            }


        }



    }
   

}
