/*
 * Keeps a photo from Path as a GDI bitmap with its own device context and renders a preview bitmap
 * sized to PhotoBounds on demand. Adjustment methods and setters only store settings and set
 * RedrawImage. Reading ImageHDC runs DrawImage, which stretches the zoomed part of the original
 * onto the preview, applies one combined PhotoPropChanger matrix, and overlays the crop selection
 * and red-eye preview. Resize swaps in a resampled original and rescales CropRect and the zoom
 * rectangle through ScaleW and ScaleH. Red-eye removals are stored in full-size coordinates so
 * each reload from disk reapplies them, and GetImageForSaving renders the cropped original at its
 * current resolution.
 */
namespace VirtualPhotoOrganizer.Photo
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using VirtualPhotoOrganizer.Gdi32;

    class VPOBitmap
    {
        private HDC hdcOrigImage;

        private HDC hdcWorkingImage;
				
				private HBITMAP _Image;

				/// <summary>
				/// Source for every render: after Resize it is a resampled copy of the file,
				/// otherwise the file as loaded with the stored red-eye fixes applied.
				/// </summary>
				private HBITMAP OrigImage;

				private Resizer Resizer;

				/// <summary>
				/// Pixel size of the file on disk, fixed at construction; ScaleW and ScaleH are
				/// measured against it.
				/// </summary>
				private int OrigImageWidth;

				private int OrigImageHeight;

				#region Image adjustment properties

				private int Brightness;
				
				private int Contrast;
				
				private int Saturation;

				private int Gamma;

        private bool Grayscale;

        private bool Sepia;

        private bool invert;

				#endregion

				private bool _Cropping;

				private Rectangle _PhotoBounds;

				private Rectangle _ZoomRect;

				/// <summary>
				/// Size the image is shown at: the crop size after Crop, or the requested size
				/// after Resize.
				/// </summary>
				private Rectangle _ImageRect;

				/// <summary>
				/// Crop area in the coordinates of the current OrigImage, which change whenever
				/// Resize resamples it.
				/// </summary>
				private Rectangle CropRect;

        /// <summary>
        /// Crop selection in preview-bitmap coordinates, drawn only while _Cropping is set.
        /// </summary>
        private Rectangle _ImgCropRect;

				private bool RedrawImage;

				/// <summary>
				/// Ratio of file size to current OrigImage size: 1 until Resize, and 2 once the
				/// original is halved.
				/// </summary>
				private double ScaleW;

				private double ScaleH;

				private bool Resized;

        private bool _AntiRedEyePreview;

        private bool previewSizeChanged;

				private string Path;

				private SolidBrush BrSelectionFrame;

        private AntiRedEye RedEyeRemover;

        /// <summary>
        /// Applied red-eye fixes in file coordinates, replayed by LoadOriginalImage.
        /// </summary>
        private List<AntiRedEye.AntiRedEyeArea> AntiRedEyeAreas;

        private AntiRedEye.AntiRedEyeArea CurrAREPreview;

				public VPOBitmap(string path)
				{
						Path = path;
                
            // The remover and the area list must exist before LoadOriginalImage, which walks the
            // list; the list is empty here, so nothing is replayed.
            RedEyeRemover = new AntiRedEye();
            
            AntiRedEyeAreas = new List<AntiRedEye.AntiRedEyeArea>();
            LoadOriginalImage();
            
            OrigImageWidth = OrigImage.Width;
            OrigImageHeight = OrigImage.Height;
            
            Resizer = new Resizer();

						BrSelectionFrame = new SolidBrush(Color.FromArgb(100, 128, 128, 128));

						RedrawImage = true;
            
            // Needs OrigImage loaded, because it sizes _ImageRect and CropRect from it.
            ResetValues();
				}

				private void LoadOriginalImage()
				{
						if (OrigImage != null)
						{
								OrigImage.Dispose();
						}
            
						Bitmap origImage = LoadOrigImageFromDisk();
    
            OrigImage = new HBITMAP(origImage);

						// The device context is created once and afterwards reused by selecting
						// the new bitmap into it.
						if (hdcOrigImage == null)
						{
								hdcOrigImage = HDC.FromBitmap(OrigImage);
						}
						else
						{
								hdcOrigImage.SelectBitmap(OrigImage);
						}


            origImage.Dispose();

            // The stored areas are in file coordinates, which match this freshly loaded full-size
            // image.
            foreach (AntiRedEye.AntiRedEyeArea area in AntiRedEyeAreas)
            {
                area.RemoveRedEyeEffect(OrigImage, RedEyeRemover);
            }
            
            return;
				}

				private Bitmap LoadOrigImageFromDisk()
				{
						// Load the image
						return (Bitmap)Bitmap.FromFile(Path);
				}

				private void DrawImage()
				{
						// Rebuilds the preview bitmap at the new PhotoBounds size and selects it
						// into the working context.
						if (previewSizeChanged)
						{
								if (_Image != null)
								{
										_Image.Dispose();
								}

								_Image = new HBITMAP(_PhotoBounds.Width, _PhotoBounds.Height, OrigImage.PixelFormat);

								if (hdcWorkingImage != null)
								{
										hdcWorkingImage.SelectBitmap(_Image);
								}
								else
								{
										hdcWorkingImage = HDC.FromBitmap(_Image);
								}
						}

						// Compares pixel counts: an 800x600 preview (480000) over a 640x480 photo
						// (307200) takes the first branch. Otherwise the blit shrinks the image
						// first and only the smaller preview is adjusted.
						if (_PhotoBounds.Width * _PhotoBounds.Height > OrigImage.Width * OrigImage.Height)
						{
								// If the viewing space is bigger than the image, change the
								// adjustments on the original image and not to the current one, to avoid
								// quality lose (to avoid applying the changes to an upscaled image)
								HBITMAP tempImage = new HBITMAP(OrigImage);
								ApplyChanges(tempImage);

								HDC hdcTempImage = HDC.FromBitmap(tempImage);

								// tempImage is a copy of OrigImage, so _ZoomRect still addresses
								// the right pixels.
								GetCurrentImage(hdcTempImage, hdcWorkingImage, _Image);

								hdcTempImage.Dispose();
								tempImage.Dispose();
						}
						else
						{
								GetCurrentImage(hdcOrigImage, hdcWorkingImage, _Image);

								ApplyChanges(_Image);
						}

						if (_Cropping)
						{
								// Get handle to the destination HDC
								Graphics g = Graphics.FromHdc(hdcWorkingImage.Handle);

								ControlPaint.DrawFocusRectangle(g, _ImgCropRect,
										Color.White, Color.Black);

								// Darken the remaining of the image
								Region restOfImage = new Region(
										new Rectangle(0, 0, _PhotoBounds.Width, _PhotoBounds.Height));

								restOfImage.Exclude(_ImgCropRect);

								// BrSelectionFrame is translucent gray (alpha 100), shading
								// everything outside the selection.
								g.FillRegion(BrSelectionFrame, restOfImage);

								restOfImage.Dispose();

								g.Dispose();
						}

            if (_AntiRedEyePreview)
            {
                // The preview area is drawn onto the preview bitmap after the color changes and
                // crop overlay, so it does not touch OrigImage.
                CurrAREPreview.RemoveRedEyeEffect(_Image, RedEyeRemover);
            }

						RedrawImage = false;
				}

				private void GetCurrentImage(HDC srcImage, HDC hdcDestImage, HBITMAP destImage)
				{
						Rectangle destImageRect =
								new Rectangle(0, 0, destImage.Width, destImage.Height);

						// Stretches the _ZoomRect part of the source over the whole destination
						// bitmap.
						hdcDestImage.StretchBlt(srcImage, destImageRect, _ZoomRect);
				}

				/// <summary>
				/// Moves the zoom rectangle from displayed coordinates into OrigImage coordinates.
				/// With CropRect at (100, 50) and _ImageRect equal to the crop size, zoom (0, 0,
				/// 600, 400) becomes (100, 50, 600, 400); width and height shrink only by any gap
				/// between _ImageRect and CropRect.
				/// </summary>
				private void AdjustZoomRect()
				{
						_ZoomRect.X = _ZoomRect.X + CropRect.Left;

						_ZoomRect.Y = _ZoomRect.Y + CropRect.Top;

						_ZoomRect.Width = _ZoomRect.Width - (_ImageRect.Width - CropRect.Width);

						_ZoomRect.Height = _ZoomRect.Height - (_ImageRect.Height - CropRect.Height);
				}

				/// <summary>
				/// Multiplies position and size by the factors with rounding; with boundsChecking,
				/// only width and height are clamped to _ImageRect and the position is left as is.
				/// </summary>
				private void ResizeCropRect(double scaleW, double scaleH,
						bool boundsChecking)
				{
						CropRect.X = (int)Math.Round(CropRect.X * scaleW);

						CropRect.Y = (int)Math.Round(CropRect.Y * scaleH);

						CropRect.Width = (int)Math.Round(CropRect.Width * scaleW);

						CropRect.Height = (int)Math.Round(CropRect.Height * scaleH);

						if (boundsChecking)
						{
								if (CropRect.Width > _ImageRect.Width)
								{
										CropRect.Width = _ImageRect.Width;
								}

								if (CropRect.Height > _ImageRect.Height)
								{
										CropRect.Height = _ImageRect.Height;
								}
						}
				}

				/// <summary>
				/// Scales the same way as ResizeCropRect, but the clamp limits the zoom size to
				/// CropRect.
				/// </summary>
				private void ResizeZoomRect(double scaleW, double scaleH, bool boundsChecking)
				{
						_ZoomRect.X = (int)Math.Round(_ZoomRect.X * scaleW);

						_ZoomRect.Y = (int)Math.Round(_ZoomRect.Y * scaleH);

						_ZoomRect.Width = (int)Math.Round(_ZoomRect.Width * scaleW);

						_ZoomRect.Height = (int)Math.Round(_ZoomRect.Height * scaleH);

						if (boundsChecking)
						{
								if (_ZoomRect.Width > CropRect.Width)
								{
										_ZoomRect.Width = CropRect.Width;
								}

								if (_ZoomRect.Height > CropRect.Height)
								{
										_ZoomRect.Height = CropRect.Height;
								}
						}
				}

        /// <summary>
        /// Restores the defaults and sets the crop and displayed size to the full OrigImage, so it
        /// must run after any reload.
        /// </summary>
        private void ResetValues()
        {
            ScaleW = 1;
            ScaleH = 1;

            Brightness = 0;
            Contrast = 0;
            Saturation = 0;
            Gamma = 0;

            Grayscale = false;

            Sepia = false;
            
            invert = false;

            _Cropping = false;

            Resized = false;

            RedrawImage = true;

            _AntiRedEyePreview = false;

            _ImageRect = new Rectangle(0, 0, OrigImage.Width, OrigImage.Height);

            CropRect = new Rectangle(0, 0, OrigImage.Width, OrigImage.Height);
        }

				private void ApplyChanges(HBITMAP image)
				{
						// Starts as null so the first enabled adjustment passes through
						// CombineMatrices unchanged. The chain order (gray, sepia, contrast,
						// brightness, saturation, gamma) is the order in which the colors are
						// transformed.
						float[][] matrix = null;
            
						if (Grayscale)
						{
								matrix = PhotoPropChanger.GetGrayscaleMatrix();
						}

						if (Sepia)
						{
								matrix = PhotoPropChanger.CombineMatrices(matrix,
                    PhotoPropChanger.GetSepiaMatrix());
						}

						if (Contrast != 0)
						{
								matrix = PhotoPropChanger.CombineMatrices(matrix,
                PhotoPropChanger.GetContrastMatrix(Contrast));
						}

						if (Brightness != 0)
						{
								matrix = PhotoPropChanger.CombineMatrices(matrix,
                PhotoPropChanger.GetBrightnessMatrix(Brightness));
						}

						if (Saturation != 0)
						{
								matrix = PhotoPropChanger.CombineMatrices(matrix,
                PhotoPropChanger.GetSaturationMatrix(Saturation));
						}

						if (Gamma != 0)
						{
								matrix = PhotoPropChanger.CombineMatrices(matrix,
                PhotoPropChanger.GetGammaMatrix(Gamma));
						}

						// With no adjustment enabled, the image is left untouched.
						if (matrix != null)
						{
								image.ApplyColorMatrix(matrix);
						}

            // Inversion is a separate pass after the combined matrix, so it acts on the already
            // adjusted colors.
            if (invert)
            {
                image.ApplyColorMatrix(PhotoPropChanger.GetInvertMatrix());
            }
				}

				public void Reset()
				{

						// Reloading is needed only when OrigImage differs from the file; clearing
						// the list first keeps the reload from replaying the removed fixes.
						if (Resized || AntiRedEyeAreas.Count > 0)
						{
                AntiRedEyeAreas = new List<AntiRedEye.AntiRedEyeArea>();
								LoadOriginalImage();
						}

            ResetValues();

            RedrawImage = true;
        }

				public void Resize(int width, int height, InterpolationMode interpolationMode)
				{
						_ImageRect.Width = width;

						_ImageRect.Height = height;

						// Calculate a new proportional size for the original photo
						width = (int)Math.Round(OrigImageWidth /
								(((double)CropRect.Width / (double)width) * ScaleW));

						height = (int)Math.Round(OrigImageHeight /
								(((double)CropRect.Height / (double)height) * ScaleH));

						// Converts the crop and zoom rectangles back to file coordinates before
						// the scale factors change.
						ResizeCropRect(ScaleW, ScaleH, false);

						ResizeZoomRect(ScaleW, ScaleH, false);

						Bitmap badOrigImage;

						// Resampling starts from the full-size file rather than from an earlier
						// resampled copy.
						if (Resized)
						{
								// Reloads with the stored red-eye areas applied again.
								LoadOriginalImage();
						}

						badOrigImage = OrigImage.GetGdiPlusBitmap();

						// Get the resized original image
						Bitmap origImage = Resizer.Resize(badOrigImage, width, height,
                interpolationMode);

						badOrigImage.Dispose();

            OrigImage.Dispose();

						OrigImage = new HBITMAP(origImage);

						hdcOrigImage.SelectBitmap(OrigImage);

						origImage.Dispose();

						// Continuing the example, ScaleW becomes 2 and the crop rectangle below
						// shrinks to 1000 wide, clamped to _ImageRect.
						ScaleW = (double)OrigImageWidth / (double)width;

						ScaleH = (double)OrigImageHeight / (double)height;

						ResizeCropRect(1 / ScaleW, 1 / ScaleH, true);

						ResizeZoomRect(1 / ScaleW, 1 / ScaleH, true);

						RedrawImage = true;

						Resized = true;
				}

				public void Crop(Rectangle cropArea)
				{
						// cropArea is relative to the current crop, so its offset is added while
						// its size replaces the crop size.
						CropRect.X += cropArea.Left;

						CropRect.Y += cropArea.Top;

						CropRect.Width = cropArea.Width;

						CropRect.Height = cropArea.Height;

						_ImageRect.Width = CropRect.Width;

						_ImageRect.Height = CropRect.Height;

						// _ImageRect already equals the new crop size here, so AdjustZoomRect only
						// shifts the zoom rectangle by the crop offset.
						AdjustZoomRect();

						RedrawImage = true;

            _Cropping = false;
				}

        /// <summary>
        /// Needs CurrAREPreview to have been set by PreviewAntiRedEyeEffect first.
        /// </summary>
        public void ChangeAntiRedEyePreview(Rectangle newArea)
        {
            CurrAREPreview.SelArea = newArea;
            
            _AntiRedEyePreview = true;

            RedrawImage = true;
        }

        public void EndAntiRedEyePreview()
        {
            EndAntiRedEyePreview(false);
        }

        public void EndAntiRedEyePreview(bool endCropping)
        {
            CurrAREPreview = null;

            _AntiRedEyePreview = false;

            if (endCropping)
            {
                _Cropping = false;
            }

            RedrawImage = true;
        }

        public void PreviewAntiRedEyeEffect(Rectangle selArea,
            int tolerance, int saturation)
        {
            CurrAREPreview = new AntiRedEye.AntiRedEyeArea(selArea,
              tolerance, saturation);

            _AntiRedEyePreview = true;

            RedrawImage = true;
        }
    
				public void RemoveRedEyeEffect(Rectangle selArea, int tolerance, int saturation)
				{
            // selArea arrives relative to the crop; adding the offset of CropRect gives OrigImage
            // coordinates for the immediate fix.
            selArea.X = selArea.X + CropRect.X;
            selArea.Y = selArea.Y + CropRect.Y;

						RedEyeRemover.RemoveRedEyeEffect(OrigImage,
								selArea, tolerance, saturation);

            // Scaling by ScaleW and ScaleH stores the area in file coordinates: with ScaleW 2, X
            // 10 is kept as 20.
            selArea.X = (int)Math.Round(selArea.X * ScaleW);
            selArea.Y = (int)Math.Round(selArea.Y * ScaleH);
            selArea.Width = (int)Math.Round(selArea.Width * ScaleW);
            selArea.Height = (int)Math.Round(selArea.Height * ScaleH);

						AntiRedEye.AntiRedEyeArea area = 
                new AntiRedEye.AntiRedEyeArea(selArea,
                tolerance, saturation);
            
						AntiRedEyeAreas.Add(area);

						RedrawImage = true;

            // Clears the preview and the crop overlay once the fix is applied.
            EndAntiRedEyePreview(true);
				}

				public void AdjustBrightness(int percent)
				{
						Brightness = percent;

						RedrawImage = true;
				}

				public void AdjustContrast(int percent)
				{
						Contrast = percent;

						RedrawImage = true;
				}

				public void AdjustSaturation(int percent)
				{
						Saturation = percent;

						RedrawImage = true;
				}

        /// <summary>
        /// Each call flips the setting; InvertImage and ConvertToSepia work the same way.
        /// </summary>
        public void ConvertToGrayscale()
        {
            if (Grayscale == false)
            {
                Grayscale = true;
            }
            else
            {
                Grayscale = false;
            }

            RedrawImage = true;
        }

        public void InvertImage()
        {
            if (invert == false)
            {
                invert = true;
            }
            else
            {
                invert = false;
            }

            RedrawImage = true;
        }

        public void ConvertToSepia()
        {
            if (Sepia == false)
            {
                Sepia = true;
            }
            else
            {
                Sepia = false;
            }

            RedrawImage = true;
        }

				public void AdjustGamma(int percent)
				{
						Gamma = percent;

						RedrawImage = true;
				}

        public void Dispose()
        {
            if (hdcWorkingImage != null)
            {
                hdcWorkingImage.Dispose();
            }
            // The original context and bitmap exist from construction, so only the preview objects
            // are checked for null.
            hdcOrigImage.Dispose();
            BrSelectionFrame.Dispose();
            if (_Image != null)
            {
                _Image.Dispose();
            }
            OrigImage.Dispose();
        }

        /// <summary>
        /// Works on OrigImage at its current resolution, not on the preview. It crops by CropRect
        /// and applies the color changes, without the crop overlay or red-eye preview; the returned
        /// Bitmap belongs to the caller.
        /// </summary>
        public Bitmap GetImageForSaving()
        {
            HBITMAP img = Resizer.Crop(hdcOrigImage, CropRect, OrigImage.PixelFormat);

            ApplyChanges(img);

            Bitmap ret = img.GetGdiPlusBitmap();

            img.Dispose();

            return ret;
        }

				/// <summary>
				/// Renders lazily: DrawImage runs only when a change has set RedrawImage since the
				/// last render.
				/// </summary>
				public HDC ImageHDC
				{
						get
						{
								if (RedrawImage)
								{
										DrawImage();
								}

								return hdcWorkingImage;
						}
				}

				public int Width
				{
						get
						{
								return _ImageRect.Width;
						}
				}

				public int Height
				{
						get
						{
								return _ImageRect.Height;
						}
				}

        /// <summary>
        /// Only a real change marks the preview for a rebuild at the new size.
        /// </summary>
        public Rectangle PhotoBounds
        {
            set
            {
                if (value != _PhotoBounds)
                {
                    this._PhotoBounds = value;
                    
                    RedrawImage = true;

                    previewSizeChanged = true;

                }
            }
            get
            {
                return _PhotoBounds;
            }
        }

				/// <summary>
				/// The setter stores the value and converts it through AdjustZoomRect, so the
				/// getter returns the converted rectangle, not the one assigned.
				/// </summary>
				public Rectangle ZoomRect
				{
						get
						{
								return _ZoomRect;
						}
						set
						{
								if (value != _ZoomRect)
								{
										_ZoomRect = value;
										
                    AdjustZoomRect();

										RedrawImage = true;
								}
						}
				}

				public Rectangle ImageRect
				{
						get
						{
								return _ImageRect;
						}
				}

				/// <summary>
				/// Assigning a selection switches the crop overlay on.
				/// </summary>
				public Rectangle ImgCropRect
				{
						get
						{
								return _ImgCropRect;
						}
						set
						{
								_ImgCropRect = value;

								_Cropping = true;

								RedrawImage = true;
						}
				}

				public bool Cropping
				{
						get
						{
								return _Cropping;
						}
						set
						{
								_Cropping = value;

								RedrawImage = true;
						}
				}

        public bool AntiRedEyePreview
        {
            get
            {
                return _AntiRedEyePreview;
            }
            set
            {
                _AntiRedEyePreview = value;

                RedrawImage = true;
            }
        }
    }
}
