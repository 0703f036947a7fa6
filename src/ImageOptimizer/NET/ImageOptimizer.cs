/*
 * A component that shrinks an image to fit within MaxWidth by MaxHeight, applies at most one
 * effect and writes the result with a Quality encoder parameter. Every public Optimize overload
 * ends in Optimize(Image). That method copies the input and stamps demo text on it when
 * Settings.IsLicensed returns false. It then scales the copy with its aspect ratio kept and runs
 * the fade, frame or shadow step. Each step returns a new bitmap and disposes the one it replaces.
 * The file and upload overloads decode the input, dispose it after processing and encode with the
 * encoder at index 1 of the installed list. Frame and shadow bitmaps and their border sizes come
 * from embedded resources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.IO;
using System.Web;

namespace TORLANEX.ImageOptimizer.NET
{
    [ToolboxBitmap(typeof(System.Windows.Forms.PictureBox))]
    public class ImageOptimizer : Component
	{
		private int _MaxWidth = 800;
		private int _MaxHeight = 800;
		private int _ImgQuality = 50;
		private Color _FadeAround_Color = Color.White; 
		private FrameType _FrameType = FrameType.Frame1;
		private SpecialEffect _SpecialEffect = SpecialEffect.None;
		private int _FadeWidthPercent = 5;
		/// <summary>
		/// Writes the fields directly, so the ImgQuality range check does not apply to imgquality
		/// here.
		/// </summary>
		public ImageOptimizer(int maxwidth, int maxheight, int imgquality)
		{
			_MaxHeight = maxheight;
			_MaxWidth = maxwidth;
			_ImgQuality = imgquality;
			this.SpecialEffect = SpecialEffect.None;
		}

		// ***************** For FadeAround SpecialEffect *********************
		public ImageOptimizer(int maxwidth, int maxheight, int imgquality,Color fadecolor ,int fadewidthpercent)
		{
			_MaxHeight = maxheight;
			_MaxWidth = maxwidth;
			_ImgQuality = imgquality;
			this.SpecialEffect = SpecialEffect.FadeAround;
			_FadeAround_Color = fadecolor;
			_FadeWidthPercent = fadewidthpercent;
		}
		/// <summary>
		/// Keeps the field defaults: an 800x800 limit, quality 50, white fade at 5 percent, Frame1
		/// and no effect.
		/// </summary>
		public ImageOptimizer()
		{
		}
	
		[Description("Maximum width of optimized image. Image will be resized so that its width doesn't exceed this value."),
		Category("Appearance"),
		Bindable(true)]
		public int MaxWidth
		{
			get { return _MaxWidth; }
			set { _MaxWidth = value; }
		}
		[Description("Maximum height of optimized image. Image will be resized so that its height doesn't exceed this value."),
		Category("Appearance"),
		Bindable(true)]
		public int MaxHeight
		{
			get { return _MaxHeight; }
			set { _MaxHeight = value; }
		}

		[Description("Maximum quality of optimized image."),
		Category("Appearance"),
		Bindable(true)]
		public int ImgQuality
		{
			get { return _ImgQuality; }
			// Values outside 2..100 fall back to 60; for example, 0 or 150 both store 60, while 2
			// and 100 are kept.
			set { if (value < 2 || value > 100)
					_ImgQuality = 60;
				else
				_ImgQuality = value;}
		}
		[Description("the fade color of the final optimized image"),
		Category("Appearance"),
		Bindable(true)]
		public Color FadeAround_Color
		{
			get { return _FadeAround_Color; }
			set { _FadeAround_Color = value; }
		}
		[Description("Frame Dype description."), 
		Category("Appearance"),
		Bindable(true),
		DefaultValue(FrameType.Frame1)]
		public FrameType FrameType
		{
			get { return _FrameType; }
			set { _FrameType = value; }
		}

		[Description("Special effect description."), 
		Category("Appearance"),
		Bindable(true)]
		public SpecialEffect SpecialEffect
		{
			get { return _SpecialEffect; }
			// An assignment of PutInFrame is stored as None; the other values pass through
			// unchanged.
			set { if (value == SpecialEffect.PutInFrame) 
				    _SpecialEffect = SpecialEffect.None;
				else
				  _SpecialEffect = value; }
		}
		[Description("the percentage that the optimized image will be faded around between 0-100."), 
		Category("Appearance"),
		Bindable(true)]
		public int FadeWidthPercent
		{
			get { return _FadeWidthPercent; }
			// Clamps the value, so -5 stores 0 and 150 stores 100. A value of 0 later makes the
			// fader return without changing anything.
			set { if(value<0)
				  _FadeWidthPercent = 0;
				else if (value > 100)
					_FadeWidthPercent = 100;
				else
				 _FadeWidthPercent = value; }
		}



		// ******* For Frame Special Effect ********

		private Image putInFrame(Image source)
		{
			Image frame;
			string findStr = Enum.GetName(typeof(FrameType), _FrameType);
			string FH;
			string FW;
			 System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("NorraRa.FrameImages", typeof(ImageInFramer).Assembly );
		        FH = _resourceManager.GetObject(findStr+".Height").ToString();
				FW = _resourceManager.GetObject(findStr+".Width").ToString();
				frame = (Image)_resourceManager.GetObject(findStr+".Image");
        
            // The width is parsed as Int16 and the height as Int32. The frame can be disposed
            // straight away because ImageInFramer keeps its own copy.
            ImageInFramer im = new ImageInFramer((Bitmap)source , (Bitmap)frame , Int16.Parse(FW) ,Int32.Parse(FH));
            frame.Dispose();

			// Returns the new framed bitmap; the source is left for Optimize to dispose.
			return im.putInFrame();
		}


		// ******** For Shadow Effect ********

		private Image Shadow(Image source)
		{
			Image frame;
			string findStr = "Shadow";
			string FH;
			string FW;
			 System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("NorraRa.FrameImages", typeof(ImageInFramer).Assembly );
		        FH = _resourceManager.GetObject(findStr+".Height").ToString();
				FW = _resourceManager.GetObject(findStr+".Width").ToString();
				frame = (Image)_resourceManager.GetObject(findStr+".Image");
        
            ImageInFramer im = new ImageInFramer((Bitmap)source , (Bitmap)frame , Int16.Parse(FW) ,Int32.Parse(FH));
            frame.Dispose();

			return im.putInFrame();
		}

	

		// ******* For FadeAround Effect ********

		private Image FadeAroundImage(Image source, Color FadeColor , int fadeWidth)
        {
            ImageRoundFader fader = new ImageRoundFader((Bitmap)source);
            fader.FadeAroundTo(FadeColor, fadeWidth, int.MaxValue);
            return fader.Picture;
        }





		public Image Optimize(System.Drawing.Image sourceImage)
		{
			// Reload image , because Optimize may be called for gif which is animator and uses events of animations
			// to draw frames, so optimizing it outside of event crashes because it tries to get current dimension
			// of animation , while called outside animation event and this causes CRASH !!!!!!
			Image sourceImage_Reloaded = new Bitmap(sourceImage);

			// The sign is drawn before scaling, so it shrinks along with the image.
			if(!Settings.IsLicensed())
			{
				AddDemoSignTo(sourceImage_Reloaded);
			}
			
			
			// Scaling keeps the aspect ratio and multiplies before dividing in integers. A
			// 1600x1200 image with an 800x800 limit becomes 800 by 1200*800/1600 = 600. A 600x1800
			// image passes the width check, then becomes 600*800/1800 = 266 by 800.
			int photoWidth = sourceImage.Width;
			int photoHeight = sourceImage.Height;
			
			// Resize
			if(photoWidth > MaxWidth)
			{
				photoHeight = photoHeight * MaxWidth / photoWidth;
				photoWidth = MaxWidth;
			}
			
			if(photoHeight > MaxHeight)
			{
				photoWidth = photoWidth * MaxHeight / photoHeight;
				photoHeight = MaxHeight;
			}
			
			// Resamples only when a size changed; otherwise the unscaled copy goes on to the
			// effects.
			if(photoWidth != sourceImage.Width || photoHeight != sourceImage.Height)
			{
				// Each step returns a new bitmap, so the one it replaces is disposed.
				using(Image previous = sourceImage_Reloaded)
					sourceImage_Reloaded = new System.Drawing.Bitmap(previous, photoWidth, photoHeight);
			}
		

			// ************ Apply Effects
			
			// FadeAround Effect
			if (this.SpecialEffect == SpecialEffect.FadeAround)
			{
				using(Image previous = sourceImage_Reloaded)
					sourceImage_Reloaded = this.FadeAroundImage(previous,_FadeAround_Color,_FadeWidthPercent);
			}

			
			// Frame Effect
				if(_FrameType != FrameType.None
					& this.SpecialEffect == SpecialEffect.PutInFrame )
				{
					using(Image previous = sourceImage_Reloaded)
						sourceImage_Reloaded = this.putInFrame(previous);
				}

			// Shadow Special Effect
				if(this.SpecialEffect == SpecialEffect.Shadow)
				{
					using(Image previous = sourceImage_Reloaded)
						sourceImage_Reloaded = this.Shadow(previous);
				}

			
			// The caller owns the returned bitmap; the sourceImage passed in is neither changed
			// nor disposed here.
			return sourceImage_Reloaded;
		}
	
		

		/// <summary>
		/// Draws onto the bitmap in place. The font size is the smallest of width/30, height/2 and
		/// 26: a 900x600 image gives 30, 300 and 26, so 26 is used. The text is centred
		/// horizontally and sits 5 px above the bottom edge.
		/// </summary>
		private void AddDemoSignTo(System.Drawing.Image source)
		{
			string sign = "Trying www.tools-vendor.example...";
			Graphics graph = Graphics.FromImage(source);
			graph.TextRenderingHint = TextRenderingHint.AntiAlias;
			int sizeByWidth = source.Width / 30;
			int sizeByHeight = source.Height / 2;
			int fontSize =  Math.Min(sizeByHeight , sizeByWidth);
			fontSize = Math.Min(fontSize , 26);
			Font f = new Font("Comic Sans MS", fontSize, FontStyle.Bold);
			SizeF signsize = graph.MeasureString(sign , f);
			float x = (source.Width - signsize.Width) / 2;
			float y = source.Height - signsize.Height - 5;
			// Two maroon copies, offset down-right and up-left, sit behind the white text and give
			// it a dark edge on light backgrounds.
			graph.DrawString(sign, f , Brushes.Maroon, x + 2, y + 2);
			graph.DrawString(sign, f , Brushes.Maroon, x - 1, y - 1);
			graph.DrawString(sign, f , Brushes.White, x, y);
			f.Dispose();
			graph.Dispose();
		
		}
	
	
		public void Optimize(string OriginalImagePath, string OptimizedImagePath)
		{
			Image sourceImage;
			try
			{
				// Image.FromFile keeps the file locked until the image is disposed, which is why
				// the source is disposed before saving. That lets Optimize(string) overwrite the
				// same path.
				sourceImage = System.Drawing.Image.FromFile(OriginalImagePath);
			}
			catch
			{
				// The load exception is replaced; its message depends only on whether the file
				// exists.
				if(!File.Exists(OriginalImagePath))
				{
					throw new Exception("File " + OriginalImagePath + " doesn't exist, optimization failed.");
				}
				else
				{
					throw new Exception("File " + OriginalImagePath + " is not a valid image file or No read permission on that file, optimization failed.");
				}
			}

			Image processed;
			try
			{
				processed = this.Optimize(sourceImage);
			}
			finally
			{
				// Runs even when processing throws, so the source file is released in every case.
				sourceImage.Dispose();
			}
			EncoderParameters encoderParams = new EncoderParameters();
			// The quality setting is passed to the encoder as a long.
			EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)ImgQuality);
			encoderParams.Param[0] = encoderParam;
			// Takes whichever encoder is at index 1 of the installed list; the inline comment
			// marks it as JPEG.
			ImageCodecInfo jpegEncoder = ImageCodecInfo.GetImageEncoders()[1]; // *** JPEG ***

			try
			{
				processed.Save(OptimizedImagePath, jpegEncoder, encoderParams);
			}
			catch(Exception ex)
			{
				string windowsAccount;
				try
				{
					// The account name is added to the error text because write permission is a
					// likely cause. When the name cannot be read or is empty, two service account
					// names are suggested instead.
					windowsAccount = Environment.UserName;
				}
				catch
				{
					windowsAccount = null;
				}
				if(windowsAccount == null || windowsAccount.Length == 0)
					windowsAccount = "'ASPNET' or 'Network Service'";
				windowsAccount += " windows account";

				throw new Exception("Could not save optimized image to " + OptimizedImagePath + ", optimization failed.\r\n" + ex.Message + "\nTry the following:\r\n" +
					"1. Ensure that " + OptimizedImagePath + " is a valid file path.\r\n" + 
					"2. Ensure that the file " + OptimizedImagePath + " is not already being used by another process.\r\n" + 
					"3. Ensure that " + windowsAccount + " has write/modify permission on " + OptimizedImagePath + " file.\r\n" + 
					"If the problem still exists please contact info@tools-vendor.example.");
			}
			finally
			{
				// The processed bitmap is disposed whether or not the save succeeded.
				processed.Dispose();
			}
		}
		public byte[] Optimize(HttpPostedFile postedFile)
		{
			// An empty upload returns an empty array without any decoding.
			if(postedFile.ContentLength == 0)
				return new byte[]{};
        
			Image sourceImage = Image.FromStream(postedFile.InputStream);
			Image processed;
			try
			{
				processed = this.Optimize(sourceImage);
			}
			finally
			{
				sourceImage.Dispose();
			}
			EncoderParameters encoderParams = new EncoderParameters();
			EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)ImgQuality);
			encoderParams.Param[0] = encoderParam;
			ImageCodecInfo jpegEncoder = ImageCodecInfo.GetImageEncoders()[1]; // *** JPEG ***
			System.IO.MemoryStream resizedMemoryStream = new System.IO.MemoryStream();
			byte[] tempPostedFileData;
			try
			{
				processed.Save(resizedMemoryStream, jpegEncoder, encoderParams);
				// Copies the encoded bytes out before the stream is closed in finally.
				tempPostedFileData = resizedMemoryStream.ToArray();
			}
			finally
			{
				processed.Dispose();
				resizedMemoryStream.Close();
			}
			return tempPostedFileData;
		}  
		public void Optimize(string ImagePath)
		{
			// Overwrites the image in place, which works because the path overload releases the
			// source file before saving.
			this.Optimize(ImagePath, ImagePath);
		}  
		public void Optimize(HttpPostedFile postedFile, string OptimizedImagePath)
		{   
			// The raw upload is written first and then optimized in place, so if optimization
			// throws, the unprocessed upload stays at that path.
			postedFile.SaveAs(OptimizedImagePath);
			this.Optimize(OptimizedImagePath);
		}  
	}
}
