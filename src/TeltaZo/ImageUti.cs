/*
 * Extension helpers over System.Drawing images: per-pixel recolouring, glow and grey-out effects,
 * HSB colour building, resizing and clipping, contrast and gamma adjustment, and saving or loading
 * as PNG, JPEG, base64, streams and URLs. The loaders and most savers work on a Duplicate copy, so
 * the result does not depend on the caller's image or on a stream disposed afterwards. Glow and
 * DisableEffect first take a mask of pixels with alpha above 128.
 */
namespace TeltaZo
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.Runtime.InteropServices;
	public static class ImageUti
	{
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(System.IntPtr hObject);
		public static string emptyImageString = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";

		/// <summary>
		/// Copies the image into a 32bpp ARGB bitmap, then tints each pixel with NewColor scaled by
		/// the pixel's brightness relative to the centre pixel, keeping its alpha. Example: centre
		/// brightness 0.5, pixel brightness 0.25 and NewColor (200,100,40) give ratio 0.5 and
		/// (100,50,20).
		/// </summary>
		public static Bitmap Recolor(this Image InputImage, Color NewColor)
		{
			Bitmap Bmp = new Bitmap(InputImage.Width, InputImage.Height, PixelFormat.Format32bppArgb);
			Bmp.SetResolution(InputImage.HorizontalResolution, InputImage.VerticalResolution);
			using (Graphics Gfx = Graphics.FromImage(Bmp))
				Gfx.DrawImage(InputImage, 0, 0, new Rectangle(0, 0, InputImage.Width, InputImage.Height), GraphicsUnit.Pixel);
			double Brightness = 0;
			Color origBase = Bmp.GetPixel(Bmp.Width/2,Bmp.Height/2);
			Brightness = origBase.GetBrightness();
			for (int R = 0; R < Bmp.Height; R++)
				for (int C = 0; C < Bmp.Width; C++)
				{
					Color newColor;
					Color origColor = Bmp.GetPixel(C, R);
					// A centre pixel of brightness 0 would divide by zero, so every pixel then
					// gets NewColor at ratio 1.
					double newBrightness = Brightness == 0 ? 1 : origColor.GetBrightness() / Brightness;
					int Alpha = origColor.A;
					int R1 = MathUti.Range((int)(newBrightness * NewColor.R), 0, 255);
					int G1 = MathUti.Range((int)(newBrightness * NewColor.G), 0, 255);
					int B1 = MathUti.Range((int)(newBrightness * NewColor.B), 0, 255);
					newColor = Color.FromArgb(Alpha, R1,G1,B1);
					Bmp.SetPixel(C, R, newColor);
				}
			return Bmp;
		}

		public static Color Multiply(this Color color, float Multiply)
		{
			return ColorMultiply(color, Multiply);
		}
		/// <summary>
		/// Shifts brightness by Multiply-1 and then scales it by Multiply, keeping hue, saturation
		/// and alpha: brightness 0.5 with 1.2 gives (0.5+0.2)*1.2 = 0.84, while 1 leaves it
		/// unchanged.
		/// </summary>
		public static Color ColorMultiply(Color color, float Multiply)
		{
			var b = color.GetBrightness() + (Multiply - 1);
			return ColorFromAhsb(color.GetHue(), color.GetSaturation(), (float)(b * Multiply), color.A);
		}
		public static double Distance(this Color color1, Color color2)
		{
			return ColorDistance(color1, color2);
		}
		/// <summary>
		/// Euclidean RGB distance with channels scaled to 0..1, so the result runs from 0 for equal
		/// colours to about 1.732 for black against white; alpha is ignored.
		/// </summary>
		public static double ColorDistance(Color color1, Color color2)
		{
			double R = (color1.R - color2.R)/255.0;
			double G = (color1.G - color2.G)/255.0;
			double B = (color1.B - color2.B)/255.0;
			return Math.Sqrt(R*R+G*G+B*B);
		}
		/// <summary>
		/// Builds a colour from hue in degrees, saturation and HSL lightness, choosing the channel
		/// order by 60-degree sextant. Trace for h=120, s=1, b=0.5: fMax=1, fMin=0, sextant 2, h
		/// becomes 0, fMid=0, giving (0,255,0).
		/// </summary>
		public static Color ColorFromAhsb(float h, float s, float b, int a = 255)
		{
			h = MathUti.Range(h, 0, 360);
			s = MathUti.Range(s, 0, 1);
			b = MathUti.Range(b, 0, 1);

			if (0 == s)
				return Color.FromArgb(a, Convert.ToInt32(b * 255), Convert.ToInt32(b * 255), Convert.ToInt32(b * 255));

			float fMax, fMid, fMin;
			int iSextant, iMax, iMid, iMin;

			// Both branches keep b as the midpoint of fMax and fMin; the spread is s*(1-b) above
			// 0.5 and s*b otherwise.
			if (0.5 < b)
			{
				fMax = b - (b * s) + s;
				fMin = b + (b * s) - s;
			}
			else
			{
				fMax = b + (b * s);
				fMin = b - (b * s);
			}

			iSextant = (int)Math.Floor(h / 60f);
			// Hues from 300 up are moved below zero, so sextant 5 yields a fraction from -1 to 0
			// like the other odd sextants.
			if (300 <= h)
			{
				h -= 360;
			}
			h /= 60;
			// After this step h is the position inside the sextant, so fMid rises from fMin to
			// fMax in even sextants and falls from fMax to fMin in odd ones.
			h -= 2 * (float)Math.Floor(((iSextant + 1f) % 6f) / 2f);
			if (0 == iSextant % 2)
			{
				fMid = h * (fMax - fMin) + fMin;
			}
			else
			{
				fMid = fMin - h * (fMax - fMin);
			}

			iMax = Convert.ToInt32(fMax * 255);
			iMid = Convert.ToInt32(fMid * 255);
			iMin = Convert.ToInt32(fMin * 255);

			// Sextant 6, reached by an h of 360, falls to default with fMid equal to fMin, so 360
			// comes out the same as 0.
			switch (iSextant)
			{
				case 1:
					return Color.FromArgb(a, iMid, iMax, iMin);
				case 2:
					return Color.FromArgb(a, iMin, iMax, iMid);
				case 3:
					return Color.FromArgb(a, iMin, iMid, iMax);
				case 4:
					return Color.FromArgb(a, iMid, iMin, iMax);
				case 5:
					return Color.FromArgb(a, iMax, iMin, iMid);
				default:
					return Color.FromArgb(a, iMax, iMid, iMin);
			}
		}

		/// <summary>
		/// Encodes the bitmap as PNG in memory and writes it to the file without its gAMA chunk.
		/// The 8-byte signature is copied, then each chunk (4-byte length, 4-byte type, data,
		/// 4-byte CRC, so 12+length bytes) is copied until IDAT or IEND, after which the rest is
		/// written at once.
		/// </summary>
		public static void SavePngNoGamma(this Bitmap image, string filename)
		{
			byte[] png;
			using (MemoryStream memory = new MemoryStream())
			{
				image.Save(memory, ImageFormat.Png);
				png = memory.ToArray();
			}
			using (FileStream stream = new FileStream(filename, FileMode.Create))
			{
				stream.Write(png, 0, 8);
				int position = 8;
				byte[] bytes = new byte[4];
				int length = 0;
				string chunkType = string.Empty;
				while (position<png.Length-12)
				{
					bytes[0] = png[position];
					bytes[1] = png[position+1];
					bytes[2] = png[position+2];
					bytes[3] = png[position+3];
					// PNG chunk lengths are big-endian, so on little-endian machines the bytes are
					// reversed before BitConverter reads them.
					if (BitConverter.IsLittleEndian)
						Array.Reverse(bytes);
					length = BitConverter.ToInt32(bytes, 0);
					chunkType = System.Text.Encoding.ASCII.GetString(png, position+4, 4);
					if (chunkType != "gAMA") 
					{
						if (chunkType == "IDAT" || chunkType == "IEND") 
						{
							stream.Write(png, position, png.Length - position);
							break;
						}
						else 
						{
							stream.Write(png, position, 12+length);
							position += 12+length;
						}
					}
					else 
					{
						// The gAMA chunk is skipped by its full 12+length size, and everything
						// after it is copied unchanged.
						position += 12 + length;
						stream.Write(png,position,png.Length-position);
						break;
					}
				}
				
				stream.Close();
			}
		}


		public static ImageCodecInfo GetEncoderInfo(String MimeType) 
		{ 
			foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders()) 
			{ 
				if (encoder.MimeType == MimeType) 
				{ 
					return encoder; 
				} 
			} 
			return null; 
		}

		/// <summary>
		/// quality is a fraction: 0.8 becomes encoder quality 80, and the cast truncates, so 0.999
		/// gives 99. A Duplicate copy is encoded and disposed, and the caller's image is not the
		/// object written.
		/// </summary>
		public static void SaveJpg(this Image image, string filename, double quality)
		{
			ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");
			EncoderParameters encoderParams = new EncoderParameters(1);
			EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)(quality*100));
			encoderParams.Param[0] = encoderParam;
			using (Bitmap duplicate = image.Duplicate())
				duplicate.Save(filename, codecInfo, encoderParams);			
		}
		public static void SaveJpg(this Image image, Stream stream, double quality)
		{
			ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");
			EncoderParameters encoderParams = new EncoderParameters(1);
			EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)(quality*100));
			encoderParams.Param[0] = encoderParam;
			using (Bitmap duplicate = image.Duplicate())
				duplicate.Save(stream, codecInfo, encoderParams);			
		}
		public static void SavePng(this Image image, string filename)
		{
			using (Bitmap duplicate = image.Duplicate())
				duplicate.Save(filename, ImageFormat.Png);			
		}
		public static void SavePng(this Image image, Stream stream)
		{
			using (Bitmap duplicate = image.Duplicate())
				duplicate.Save(stream, ImageFormat.Png);			
		}



		/// <summary>
		/// Coordinates outside the bitmap count as absent, so edge pixels see fewer neighbours.
		/// </summary>
		private static bool IsPresent(bool[,] pixels, int width, int height, int x, int y)
		{
			if (x < 0 || x >= width)
				return false;
			if (y < 0 || y >= height)
				return false;
			return pixels[x, y];
		}
		/// <summary>
		/// True when any of the four diagonal neighbours is present; orthogonal neighbours are not
		/// checked.
		/// </summary>
		private static bool IsBorder(bool[,] pixels, int width, int height, int x, int y)
		{
			if (!IsPresent(pixels, width, height, x - 1, y - 1))
				if (!IsPresent(pixels, width, height, x + 1, y - 1))
					if (!IsPresent(pixels, width, height, x - 1, y + 1))
						return IsPresent(pixels, width, height, x + 1, y + 1);
			return true;
		}
		
		/// <summary>
		/// True unless all four diagonal neighbours are present.
		/// </summary>
		private static bool IsBorder4(bool[,] pixels, int width, int height, int x, int y)
		{
			if (IsPresent(pixels, width, height, x - 1, y - 1))
				if (IsPresent(pixels, width, height, x + 1, y - 1))
					if (IsPresent(pixels, width, height, x - 1, y + 1))
						return !IsPresent(pixels, width, height, x + 1, y + 1);
			return true;
		}
		
		/// <summary>
		/// Grows a halo out from the opaque shape one ring per round for Radius rounds, with alpha
		/// fading from 150 to 20. Radius 3 gives rings at alpha 150, 85 and 20; Radius 1 gives one
		/// ring at 20 (Math.Max avoids dividing by zero); Radius 0 or less changes nothing.
		/// </summary>
		public static void Glow(this Bitmap bmp, Color Color, int Radius)
		{
			int width = bmp.Width;
			int height = bmp.Height;
			bool[,] pixels = new bool[width, height];
			for (int i = 0; i < width; i++)
				for (int j = 0; j < height; j++)
					pixels[i, j] = bmp.GetPixel(i, j).A > 128;
			for (int r = 0; r < Radius; r++)
			{
				Color color = Color.FromArgb(20 + 130 * (Radius - r - 1) / Math.Max(Radius - 1, 1), Color);
				// Marks go into a copy, so pixels painted this round only count as neighbours in
				// the next one, which keeps each ring one pixel wide.
				bool[,] Temp = (bool[,])pixels.Clone();
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++)
						if (!pixels[x, y])
							if (IsBorder(pixels, width, height, x, y))
							{
								bmp.SetPixel(x, y, color);
								Temp[x, y] = true;
							}
				pixels = Temp;
			}
		}
		
		public static void Multiply(this Bitmap bmp, double value)
		{
			int width = bmp.Width;
			int height = bmp.Height;
			for (int i = 0; i < width; i++)
				for (int j = 0; j < height; j++)
				{
					var color1 = bmp.GetPixel(i, j);
					bmp.SetPixel(i, j, ColorUti.Multiply(color1, value));
				}
		}

		public static void DisableEffect(this Bitmap bmp)
		{
			int width = bmp.Width;
			int height = bmp.Height;
			// The mask is taken before any change, and only pixels with alpha above 128 go through
			// ToGray and then Contrast with 0.3; fainter pixels keep their colour.
			bool[,] pixels = new bool[width, height];
			for (int i = 0; i < width; i++)
				for (int j = 0; j < height; j++)
					pixels[i, j] = bmp.GetPixel(i, j).A > 128;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
					if (pixels[x, y])
					{
						var color1 = bmp.GetPixel(x, y);
						color1 = ColorUti.Contrast(ColorUti.ToGray(color1), 0.3);
						bmp.SetPixel(x, y, color1);
					}
		}
		
		/// <summary>
		/// Works out a size that keeps the aspect ratio, then redraws or takes a thumbnail. A side
		/// for which IsNull holds is derived from the other: 400x200 with width 100 gives 100x50.
		/// With both sides set, 400x200 into 100x100 fits as 100x50, or under Max becomes 200x100
		/// drawn on a 100x100 canvas at x -50.
		/// </summary>
		public static Bitmap Resize(this Bitmap src, int width, int height, ImageResizeType type = ImageResizeType.Stretch)
		{
			bool padToBox = type == ImageResizeType.FitMin;
			bool alwaysRedraw = type == ImageResizeType.Min || type == ImageResizeType.FitMin;
			bool coverBox = type == ImageResizeType.Max;
			int bmpWidth = src.Width;
			int bmpHeight = src.Height;
			if (width.IsNull())
				if (height.IsNull())
					throw new InvalidOperationException("Не указаны обе стороны изображения");
			if (width.IsNull())
			{
				bmpWidth = bmpWidth * height/bmpHeight;
				bmpHeight = height;
			}
			else if (height.IsNull())
			{
				bmpHeight = bmpHeight*width/bmpWidth;
				bmpWidth = width;
			}
			else
			{
				double wr = (double) bmpWidth/width;
				double hr = (double) bmpHeight/height;
				// wr and hr tell how many times each source side exceeds the box; fitting scales
				// by the larger ratio and covering by the smaller.
				if ((wr < hr) == coverBox)
				{
					bmpWidth = width;
					bmpHeight = (int) (bmpHeight/wr);
				}
				else
				{
					bmpWidth = (int) (bmpWidth/hr);
					bmpHeight = height;
				}
			}
			// Min, FitMin and Max always redraw; Stretch redraws only when a side exceeds 80
			// pixels, and otherwise goes through GetThumbnailImage.
			if (alwaysRedraw || coverBox || bmpWidth > 80 || bmpHeight > 80)
			{
				// FitMin and Max use the requested box as the canvas and centre horizontally; only
				// FitMin also centres vertically, with transparent padding left by Clear.
				Bitmap bmp = new Bitmap(padToBox || coverBox ? width : bmpWidth, padToBox || coverBox ? height : bmpHeight, PixelFormat.Format32bppArgb);
				using (Graphics graph = Graphics.FromImage(bmp))
				{
					graph.Clear(Color.Transparent);
					graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
					graph.DrawImage(src, padToBox || coverBox ? (width - bmpWidth) / 2 : 0, padToBox ? (height - bmpHeight) / 2 : 0, bmpWidth, bmpHeight);
				}
				return bmp;
			}
			return new Bitmap(src.GetThumbnailImage(bmpWidth, bmpHeight, null, IntPtr.Zero));
		}

		public static Bitmap Clip(this Bitmap src, int x, int y, int w, int h)
		{
			return Clip(src, new Rectangle(x, y, w, h));
		}

		/// <summary>
		/// Copies the bounds region of src to the top-left corner of a new transparent 32bpp bitmap
		/// the size of bounds.
		/// </summary>
		public static Bitmap Clip(this Bitmap src, Rectangle bounds)
		{
			Bitmap bmp = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
			using (Graphics graph = Graphics.FromImage(bmp))
			{
				graph.Clear(Color.Transparent);
				graph.DrawImage(src, 0, 0, bounds, GraphicsUnit.Pixel);
			}
			return bmp;
		}
		
		/// <summary>
		/// Samples only the four corners and the centre and returns true if any is fully
		/// transparent; a null or empty bitmap gives false.
		/// </summary>
		public static bool IsTransparent(this Bitmap bmp)
		{
			if (bmp == null || bmp.Width == 0 || bmp.Height == 0)
				return false;
			if (bmp.GetPixel(0, 0).A == 0)
				return true;
			if (bmp.GetPixel(bmp.Width - 1, 0).A == 0)
				return true;
			if (bmp.GetPixel(bmp.Width - 1, bmp.Height - 1).A == 0)
				return true;
			if (bmp.GetPixel(0, bmp.Height - 1).A == 0)
				return true;
			if (bmp.GetPixel(bmp.Width / 2, bmp.Height / 2).A == 0)
				return true;
			return false;
		}

		public static string MimeType(this Image img)
		{
			// Picks the encoder whose FormatID matches the RawFormat GUID, falling back to
			// application/octet-stream.
			var encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.FormatID == img.RawFormat.Guid);
			if (encoder == null)
				return "application/octet-stream";
			return encoder.MimeType;
		}

		/// <summary>
		/// Encode Image to Base64
		/// </summary>
		/// <param name="img">Image</param>
		/// <returns>Image in Base64 encoding</returns>
		public static string EncodeBase64(this Image img)
		{
			// Formats other than JPEG and PNG are re-encoded as JPEG at the default quality.
			return img.EncodeBase64((!img.RawFormat.Equals(ImageFormat.Jpeg) && !img.RawFormat.Equals(ImageFormat.Png)) ? ImageFormat.Jpeg : img.RawFormat);
		}

		public static string EncodeBase64(this Image img, ImageFormat format, double quality = 0.95)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// JPEG goes through SaveJpg so quality applies (0.95 gives 95); other formats
				// ignore quality.
				if(format.Equals(ImageFormat.Jpeg))
					img.SaveJpg(stream, quality);
				else
				using (Bitmap bmp = img.Duplicate())
					bmp.Save(stream, format);
				return StringUti.EncodeBase64(stream.ToArray());
			}
		}

		/// <summary>
		/// Image.FromStream needs its stream for the image's lifetime, so the result is copied with
		/// Duplicate before finally disposes the stream; invalid base64 throws from
		/// Convert.FromBase64String.
		/// </summary>
		public static Bitmap BitmapFromBase64(this string imageText)
		{
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				byte[] image = System.Convert.FromBase64String(imageText);
				memoryStream.Write(image, 0, image.Length);
				memoryStream.Seek(0, SeekOrigin.Begin);
				return Image.FromStream(memoryStream).Duplicate();
			} finally
			{
				memoryStream.Dispose();
			}
		}

		public static bool IsImageIndexed(Image image)
		{
			PixelFormat flags = image.PixelFormat;
			switch (flags)
			{
				case PixelFormat.Indexed:
				case PixelFormat.Format1bppIndexed:
				case PixelFormat.Format4bppIndexed:
				case PixelFormat.Format8bppIndexed:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Any failure returns null instead of throwing; the loaded image is disposed and its copy
		/// returned, so the caller may close the stream afterwards.
		/// </summary>
		public static Image GetImageFromStream(Stream stream)
		{
			try
			{
				using (Image image = Image.FromStream(stream))
					return image.Duplicate();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// A url for which IsNull holds returns null without a request, and download or decode
		/// errors also return null.
		/// </summary>
		public static Image GetImageFromUrl(string url)
		{
			if (url.IsNull())
				return null;
			try
			{
				WebClient webClient = new WebClient();
				using (MemoryStream stream = new MemoryStream(webClient.DownloadData(url)))
					return Image.FromStream(stream).Duplicate();
			}catch
			{
				return null;
			}
		}

		/// <summary>
		/// Создание копии картинки Bitmap
		/// </summary>
		/// <param name="image">Картинка</param>
		/// <returns>Копия картинки</returns>
		public static Bitmap Duplicate(this Image image)
		{
			return new Bitmap(image);
		}

		/// <summary>
		/// The matrix multiplies R, G and B by contrast and adds brightness-1 to each, so
		/// brightness 1.2 adds 0.2 (about 51 of 255); gamma is applied as 1/gamma, and all three at
		/// 1 leave colours as they are.
		/// </summary>
		public static Bitmap Adjust(this Image image, float contrast = 1, float brightness = 1, float gamma = 1)
		{
			float adjustedBrightness = brightness - 1.0f;

			// create matrix that will brighten and contrast the image
			float[][] ptsArray =
				{
					new float[] {contrast, 0, 0, 0, 0},
					new float[] {0, contrast, 0, 0, 0},
					new float[] {0, 0, contrast, 0, 0},
					new float[] {0, 0, 0, 1, 0},
					new float[] {adjustedBrightness, adjustedBrightness, adjustedBrightness, 0, 1}
				};

			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.ClearColorMatrix();
			imageAttributes.SetColorMatrix(new ColorMatrix(ptsArray), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			imageAttributes.SetGamma(1/gamma, ColorAdjustType.Bitmap);

			Bitmap bmp = new Bitmap(image);
			using (Graphics g = Graphics.FromImage(bmp))
				g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);

			return bmp;
		}

		/// <summary>
		/// Unlike Adjust, the value goes to SetGamma as given, and the image is drawn onto a new
		/// blank bitmap rather than over a copy.
		/// </summary>
		public static Bitmap Gamma(this Image image, float value)
		{
			// Set the values in an ImageAttributes object
			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.ClearColorMatrix();
			imageAttributes.SetGamma(value, ColorAdjustType.Bitmap);

			// Create an array of points that the final image will pull values from
			Point[] points = { new Point(0, 0), new Point(image.Width, 0), new Point(0, image.Height) };

			// Declare the locations to sample things from in the source image
			Rectangle source = new Rectangle(0, 0, image.Width, image.Height);

			// Create the new image and graphics object
			Bitmap gammaImage = new Bitmap(image.Width, image.Height);
			using (Graphics g = Graphics.FromImage(gammaImage))
			{
				// Draw the image using the attributes we set
				g.DrawImage(image, points, source, GraphicsUnit.Pixel, imageAttributes);
			}

			// Return the gamma corrected image
			return gammaImage;
		}

		/// <summary>
		/// Sets how Resize treats a box with both sides given: Stretch and Min fit inside it,
		/// FitMin fits and pads to the full box, and Max covers the box, cutting off the overflow.
		/// </summary>
		public enum ImageResizeType
		{
			Stretch = 0,
			Min = 1,
			Max = 2,
			FitMin = 3,
		}
	}
}
