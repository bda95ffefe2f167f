using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// This classa makes it possible to save a jpeg photo with a specific quality.
	/// </summary>
	internal class JpegSaver
	{
		private ImageCodecInfo Codec;

		/// <summary>
		/// JpegSaver constructor
		/// </summary>
		public JpegSaver()
		{
			// The MIME match is made on the decoder list, and the Codec found here is later passed
			// to Image.Save as the encoder.
			ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
			foreach(ImageCodecInfo icf in codecs)
			{
				if(icf.MimeType == "image/jpeg")
				{
					Codec = icf;
					return;
				}
			}
			return;
		}

		/// <summary>
		/// Returns if the JPEG CODEC was found
		/// </summary>
		public bool FoundJpegCodec
		{
			get
			{
				if(Codec != null)
					return true;
				return false;
			}
		}
		
		/// <summary>
		/// Save an image as jpeg with a quality.
		/// </summary>
		/// <param name="path">Path to the file to be saved</param>
		/// <param name="image">The Image</param>
		/// <param name="quality">The quality, 0-100, 100 = best.</param>
		public void SaveJpeg(
			string path, Image image, int quality )
		{
			bool wasReadOnly = false;
			
			// If file is read only, remove read only property before saving
			if(File.Exists(path))
			{
				FileAttributes atts = File.GetAttributes(path);
				if((atts & FileAttributes.ReadOnly) != 0)
				{
					File.SetAttributes(path, atts & ~FileAttributes.ReadOnly);
					wasReadOnly = true;
				}
			}

			try
			{
				// With no codec found the image is saved with default JPEG settings and the quality
				// argument is ignored.
				if(Codec == null)
				{
					image.Save(path, ImageFormat.Jpeg);
				}
				else
				{
					using(EncoderParameters ep = new EncoderParameters())
					{
						// Quality is passed as a long; a value of 100 asks for the best quality and the
						// largest file.
						ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
						image.Save(path, Codec, ep);
					}
				}
			}
			finally
			{
				// If file was read only, add back read only property
				if(wasReadOnly)
					File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
			}
		}
	}
}
