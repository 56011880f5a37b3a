/*
 * Resizes, rotates and re-encodes images with System.Drawing and writes them as JPEG files. The
 * public Resize overloads get a Bitmap clone that they own and pass it to Save. Save calls the
 * private Bitmap ResizeImage and encodes the result with a quality setting. The public ResizeImage
 * overloads return the resized image instead of writing it. The private ResizeImage turns the
 * image upright by its EXIF orientation tag and changes the Bitmap it receives, so each caller
 * hands it a clone. FlattenToRgb and SaveAsJpeg form a separate path that paints the image over
 * white before encoding.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;


namespace DORNEFEN.Core
{
    public class ImageHandler
    {
        /// <summary>
        /// Kernel32 block copy that CreateIndexedImage uses to move a whole locked pixel buffer in
        /// one call; length is a byte count, so the caller works it out from stride and height.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern void CopyMemory(IntPtr dest, IntPtr src, uint length);

        /// <summary>
        /// Returns true only after the JPEG file is written; any exception from resizing, creating
        /// the directory or encoding is caught and becomes false. When ResizeImage returns null,
        /// the using accepts it but the Save call on it throws, so that case also ends as false.
        /// </summary>
        private bool Save(Bitmap image, int maxWidth, int maxHeight, int quality, string filePath, bool resizeCanvas, bool crop = false)
        {
            try
            {
                using (var resizedImage = ResizeImage(image, maxWidth, maxHeight, quality, resizeCanvas, crop))
                {
                    // Get the JPEG codec
                    var codec = GetEncoderInfo(ImageFormat.Jpeg);
                    var encoder = System.Drawing.Imaging.Encoder.Quality;
                    using (var encoderParameters = new EncoderParameters(1))
                    {
                        using (var encoderParameter = new EncoderParameter(encoder, quality))
                        {
                            // Save the image as JPEG
                            var directory = System.IO.Path.GetDirectoryName(filePath);
                            // GetDirectoryName gives an empty string for a bare file name and null
                            // for a root path, and then nothing is created; CreateDirectory on a
                            // folder that already exists does nothing.
                            if (!string.IsNullOrEmpty(directory)) System.IO.Directory.CreateDirectory(directory);
                            // The one parameter slot must be filled before Save is called; the
                            // enclosing using disposes the parameter right after the save.
                            encoderParameters.Param[0] = encoderParameter;
                            resizedImage.Save(filePath, codec, encoderParameters);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //do nothing
            }
            return false;
        }

        /// <summary>
        /// Fits the image into maxWidth by maxHeight, keeping its aspect ratio, after making it
        /// upright; returns a new 24bpp Bitmap that the caller must dispose, or null when anything
        /// in the second try block throws. With resizeCanvas the output is exactly maxWidth by
        /// maxHeight: letterboxed on white, or with crop filling the box and cutting the overflow
        /// evenly. Without resizeCanvas the output has the scaled size and crop has no effect.
        /// </summary>
        private Image ResizeImage(Bitmap image, int maxWidth, int maxHeight, int quality = 100, bool resizeCanvas = false, bool crop = false)
        {
            // EXIF orientation tag; its value from 1 to 8 tells how the stored pixels must be
            // rotated or mirrored to appear upright.
            const int orientationId = 274; // 0x0112
            // Stays 1, meaning no change, when the tag is absent or reading it throws, because the
            // empty catch swallows that.
            int orientation = 1;

            try
            {
                CheckJpg(image);
                if (image.PropertyItems.Any(p => p.Id == orientationId))
                {
                    // Takes the first byte of the raw property value as the orientation number.
                    orientation = image.GetPropertyItem(orientationId).Value[0];
                }
            }
            catch
            {
            }

            try
            {
                Bitmap img = null;

                var rotateFlipType = GetRotateFlipTypeByExifOrientationData(orientation);
                if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
                {
                    // RotateFlip changes the passed bitmap itself; removing the tag afterwards
                    // means a second pass over the same bitmap finds no tag, keeps orientation 1
                    // and does not rotate it again.
                    image.RotateFlip(rotateFlipType);
                    image.RemovePropertyItem(orientationId);
                }

                // Read after the rotation, so for orientations 5 to 8 width and height are already
                // swapped and the fit uses the upright size.
                int originalWidth = image.Width;
                int originalHeight = image.Height;
                decimal resizeFactorWidth = (decimal)maxWidth / (decimal)originalWidth;
                decimal resizeFactorHeight = (decimal)maxHeight / (decimal)originalHeight;
                // Taking the smaller factor makes the whole image fit in the box. Example: 4000 by
                // 3000 into 800 by 800 gives factors 0.2 and 0.2667, so 0.2 wins and the result is
                // 800 by 600. A factor above 1 enlarges small images.
                decimal resizeFactor = Math.Min(resizeFactorWidth, resizeFactorHeight);
                if (resizeCanvas && crop)
                {
                    // Crop takes the larger factor so the image covers the box on both axes; in
                    // the example above 0.2667 gives 1067 by 800, and the extra width is cut off.
                    resizeFactor = Math.Max(resizeFactorWidth, resizeFactorHeight);
                }
                // decimal.Round without a mode rounds halves to even; 4000 times 800/3000 is
                // 1066.67 and becomes 1067. A zero maxWidth or maxHeight gives a zero size, and
                // the Bitmap constructor below then throws, which ends in null.
                int newWidth = (int)(decimal.Round(originalWidth * resizeFactor));
                int newHeight = (int)(decimal.Round(originalHeight * resizeFactor));

                int moveWidth = 0;
                int moveHeight = 0;
                if (resizeCanvas && crop)
                {
                    if (newWidth > maxWidth)
                    {
                        // A negative offset centres the oversized image so equal parts fall off
                        // both sides; for 1067 into 800 it is -(267 / 2) = -133, and integer
                        // division puts the odd pixel on the right.
                        moveWidth = (newWidth - maxWidth) / 2 * -1;
                    }
                    if (newHeight > maxHeight)
                    {
                        moveHeight = (newHeight - maxHeight) / 2 * -1;
                    }
                }
                else
                {
                    if (newWidth < maxWidth)
                    {
                        // A positive offset centres the image on the larger canvas; 800 by 600 in
                        // 800 by 800 gives a height offset of 100, leaving white bands of 100 rows
                        // above and below.
                        moveWidth = (maxWidth - newWidth) / 2;
                    }
                    if (newHeight < maxHeight)
                    {
                        moveHeight = (maxHeight - newHeight) / 2;
                    }
                }

                // The canvas is the full box only with resizeCanvas; otherwise it is exactly the
                // scaled size, and the offsets are zeroed below.
                img = new Bitmap(resizeCanvas ? maxWidth : newWidth, resizeCanvas ? maxHeight : newHeight, PixelFormat.Format24bppRgb);
                using (Graphics gfx = Graphics.FromImage(img))
                {
                    // The white fill stays visible wherever the drawn image does not reach, which
                    // is the letterbox bands in the fit case.
                    gfx.FillRectangle(Brushes.White, 0, 0, resizeCanvas ? maxWidth : newWidth, resizeCanvas ? maxHeight : newHeight);
                    gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.AssumeLinear;
                    // SourceCopy writes source pixels as they are instead of blending them over
                    // the white fill.
                    gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    gfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    // Without resizeCanvas the offsets drop to zero. Both are then moved back by 1
                    // while the drawn size grows by 2, so the image reaches one pixel past the
                    // scaled area on every side. Example: offset 100 becomes 99, and a 600-row
                    // image is drawn 602 rows high, covering rows 99 to 700.
                    moveWidth = (resizeCanvas ? moveWidth : 0) - 1;
                    moveHeight = (resizeCanvas ? moveHeight : 0) - 1;
                    // The source rectangle is the whole image after rotation, so DrawImage does
                    // the scaling from the source size to the destination rectangle.
                    gfx.DrawImage(image, new Rectangle(moveWidth, moveHeight, newWidth + 2, newHeight + 2), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                }
                return img;
            }
            catch (Exception ex)
            {
            }
            // Reached only when an exception was swallowed; the caller gets null and no bitmap.
            return null;
        }

        /// <summary>  
        /// Returns the image codec for the given image format  
        /// </summary>
        public ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            // SingleOrDefault gives null when no codec has the requested format id, and it throws
            // when several do.
            return ImageCodecInfo.GetImageDecoders().SingleOrDefault(c => c.FormatID == format.Guid);
        }

        /// <summary>
        /// Image.FromFile keeps the file open until the image is disposed, so the using releases it
        /// before returning; any load or save failure returns false.
        /// </summary>
        public bool Resize(string inputJpg, string outputJpg, int maxWidth, int maxHeight, int quality = 100, bool resizeCanvas = false, bool crop = false)
        {
            try
            {
                // The second argument turns on embedded colour management while loading.
                using (var image = Image.FromFile(inputJpg, true))
                {
                    // Clones the image, property items included, so that rotation by the EXIF
                    // orientation happens on a copy that this method owns.
                    using (var bitmap = (Bitmap)image.Clone())
                    {
                        return Save(bitmap, maxWidth, maxHeight, quality, outputJpg, resizeCanvas, crop);
                    }
                }
            }
            catch (Exception ex)
            {
                //do nothing
            }
            return false;
        }
        /// <summary>
        /// Same flow as the path overload, but the caller keeps owning the stream; the clone is
        /// taken while the stream is still open, because an image read from a stream needs that
        /// stream for its lifetime.
        /// </summary>
        public bool Resize(System.IO.Stream inputJpg, string outputJpg, int maxWidth, int maxHeight, int quality = 100, bool resizeCanvas = false, bool crop = false)
        {
            try
            {
                using (var image = Image.FromStream(inputJpg, true))
                {
                    using (var bitmap = (Bitmap)image.Clone())
                    {
                        return Save(bitmap, maxWidth, maxHeight, quality, outputJpg, resizeCanvas, crop);
                    }
                }
            }
            catch (Exception ex)
            {
                //do nothing
            }
            return false;
        }
        /// <summary>
        /// The caller keeps ownership of image; only the clone is rotated and disposed here. A
        /// non-Bitmap image such as a metafile makes the cast throw and returns false.
        /// </summary>
        public bool Resize(Image image, string outputJpg, int maxWidth, int maxHeight, int quality = 100, bool resizeCanvas = false, bool crop = false)
        {
            try
            {
                    using (var bitmap = (Bitmap)image.Clone())
                    {
                        return Save(bitmap, maxWidth, maxHeight, quality, outputJpg, resizeCanvas, crop);
                    }
            }
            catch (Exception ex)
            {
                //do nothing
            }
            return false;
        }

        /// <summary>
        /// Returns the resized image for the caller to dispose instead of writing a file, or null
        /// on failure; the result is a new Bitmap, so disposing the loaded file and its clone here
        /// does not affect it.
        /// </summary>
        public Image ResizeImage(string inputJpg, int maxWidth, int maxHeight, int quality = 100, bool resizeCanvas = false, bool crop = false)
        {
            try
            {
                using (var image = Image.FromFile(inputJpg, true))
                {
                    using (var bitmap = (Bitmap)image.Clone())
                    {
                        // bitmap is typed Bitmap, so this resolves to the private Bitmap overload
                        // rather than to this public method.
                        return ResizeImage(bitmap, maxWidth, maxHeight, quality, resizeCanvas, crop);
                    }
                }
            }
            catch (Exception ex)
            {
                //do nothing
            }
            return null;
        }

        /// <summary>
        /// Works on a clone so the caller's image is not rotated; the Bitmap-typed clone selects
        /// the private overload, so this method does not call itself.
        /// </summary>
        public Image ResizeImage(Image image, int maxWidth, int maxHeight, int quality = 100, bool resizeCanvas = false, bool crop = false)
        {
            try
            {

                using (var bitmap = (Bitmap)image.Clone())
                {
                    return ResizeImage(bitmap, maxWidth, maxHeight, quality, resizeCanvas, crop);
                }
            }
            catch (Exception ex)
            {
                //do nothing
            }
            return null;
        }


        /// <summary>
        /// Maps EXIF orientation values 1 to 8 onto the rotation and flip that make the image
        /// upright; 1 and any unknown value mean no change. Example: 6 maps to Rotate90FlipNone, a
        /// clockwise quarter turn.
        /// </summary>
        public static RotateFlipType GetRotateFlipTypeByExifOrientationData(int orientation)
        {
            switch (orientation)
            {
                case 1:
                    return RotateFlipType.RotateNoneFlipNone;
                case 2:
                    return RotateFlipType.RotateNoneFlipX;
                case 3:
                    return RotateFlipType.Rotate180FlipNone;
                case 4:
                    return RotateFlipType.Rotate180FlipX;
                case 5:
                    return RotateFlipType.Rotate90FlipX;
                case 6:
                    return RotateFlipType.Rotate90FlipNone;
                case 7:
                    return RotateFlipType.Rotate270FlipX;
                case 8:
                    return RotateFlipType.Rotate270FlipNone;
                default:
                    return RotateFlipType.RotateNoneFlipNone;
            }
        }
        private static void CheckJpg(Image image)
        {
            try
            {
                if (image.RawFormat == System.Drawing.Imaging.ImageFormat.Jpeg)
                    return;
                using (var mem = new System.IO.MemoryStream())
                {
                    image.Save(mem, System.Drawing.Imaging.ImageFormat.Jpeg);
                    mem.Position = 0;
                    image = System.Drawing.Image.FromStream(mem);
                }
            }
            catch
            {
            }
        }



        /// <summary>
        /// Maak een 24bpp RGB kopie van de afbeelding met witte achtergrond.
        /// Eventuele transparantie wordt daarbij platgelegd op wit.
        /// </summary>
        public Bitmap FlattenToRgb(System.Drawing.Image source)
        {
            // Behoud zoveel mogelijk de originele resolutie (DPI) van de afbeelding
            float dpiX = source.HorizontalResolution > 0 ? source.HorizontalResolution : 96f;
            // A non-positive resolution falls back to 96 DPI so that SetResolution always receives
            // a positive value.
            float dpiY = source.VerticalResolution > 0 ? source.VerticalResolution : 96f;

            // 24bpp has no alpha channel, so the copy is fully opaque; the caller owns the
            // returned bitmap and must dispose it.
            var flat = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            flat.SetResolution(dpiX, dpiY);

            using (var g = Graphics.FromImage(flat))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Clearing to white before drawing lets the default blending mix partly
                // transparent pixels with white, so a fully transparent pixel ends up white.
                g.Clear(Color.White);
                // Drawing into a rectangle of the source's pixel size keeps the pixels one to one,
                // whatever resolutions the two bitmaps have.
                g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            }
            return flat;
        }

        /// <summary>
        /// Sla een System.Drawing.Image op als JPEG.
        /// Maakt eerst een 24bpp RGB kopie met witte achtergrond zodat transparantie gecorrigeerd wordt.
        /// </summary>
        public bool SaveAsJpeg(System.Drawing.Image image, string outputJpg, int quality = 100)
        {
            // Returns true only after the file is written; failures in flattening, creating the
            // directory or encoding are caught and return false. The caller keeps ownership of
            // image, and only the flattened copy is disposed here.
            try
            {
                using (var flat = FlattenToRgb(image))
                {
                    var directory = System.IO.Path.GetDirectoryName(outputJpg);
                    if (!string.IsNullOrEmpty(directory)) System.IO.Directory.CreateDirectory(directory);
                    var codec = GetEncoderInfo(ImageFormat.Jpeg);
                    using (var parameters = new EncoderParameters(1))
                    using (var qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
                    {
                        parameters.Param[0] = qualityParam;
                        flat.Save(outputJpg, codec, parameters);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns a new bitmap with the file's size, pixel format, pixel bytes and palette that no
        /// longer depends on the file, which is released when the original is disposed. Unlike the
        /// other methods it has no catch, so load, cast and lock failures reach the caller.
        /// </summary>
        public static Image CreateIndexedImage(string path) // Bestandspad als argument
        {
            using (var original = (Bitmap)Image.FromFile(path)) // Originele afbeelding
            {
                // Nieuw bitmap met zelfde afmetingen en pixel format als origineel
                var indexed = new Bitmap(original.Width, original.Height, original.PixelFormat);

                // Alle pixels (sourceRect) van beide afbeeldingen 'locken'
                // 'Lock': tijdelijk de nodige stukken geheugen beschikbaar maken voor manipulatie
                var sourceData = original.LockBits(new Rectangle(0, 0, original.Width, original.Height),
                            ImageLockMode.ReadOnly, original.PixelFormat);
                // Both locks use the same rectangle and pixel format, so the two buffers share one
                // layout and the single byte copy below lines them up.
                var destData = indexed.LockBits(new Rectangle(0, 0, original.Width, original.Height),
                            ImageLockMode.WriteOnly, indexed.PixelFormat);

                // Copieer pixels van de ene naar de andere afbeelding
                // Pixel 0 van sourceData.Scan0 naar destData.Scan0 en sourceData.Stride * sourceData.Height aantal bytes
                CopyMemory(destData.Scan0, sourceData.Scan0, (uint)(sourceData.Stride * sourceData.Height));

                // Beide 'Locks' opheffen
                original.UnlockBits(sourceData);
                // Unlocking the write-only lock commits the copied bytes to the new bitmap before
                // its palette is set.
                indexed.UnlockBits(destData);

                // Palette van origneel naar bitmap kopiëren
                indexed.Palette = original.Palette;

                // For indexed formats the copied bytes are indices into the palette assigned just
                // above, so the pixels and the palette match.
                return indexed;
            }
        }
    }
}
