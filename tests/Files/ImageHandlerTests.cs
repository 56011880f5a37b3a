/*
 * Tests ImageHandler by drawing small images, passing them through it and checking the output size
 * and sampled pixel colours. Resize fits an image into a box keeping its aspect ratio, can centre
 * it on a white box-sized canvas or crop it to fill the box, turns EXIF-rotated photos upright and
 * creates missing output folders. SaveAsJpeg puts transparent areas on white, and
 * CreateIndexedImage reproduces an 8-bit paletted image. Unreadable input gives false or null from
 * the resizers but an exception from CreateIndexedImage.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DORNEFEN.Core;
using Xunit;

namespace DORNEFEN.Tests.Files;

// ImageHandler through System.Drawing.Common on libgdiplus, on images made per test.
public class ImageHandlerTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance per test, so each test gets its own folder, removed in Dispose.
	/// </summary>
	private readonly string dir = Directory.CreateTempSubdirectory("img").FullName;
	private readonly ImageHandler handler = new ImageHandler();

	public void Dispose() => Directory.Delete(dir, true);

	private string P(string name) => Path.Combine(dir, name);

	// A red landscape JPEG, 400x200 unless told.
	private string LandscapeJpeg(string name, int width = 400) {
		using var bmp = new Bitmap(width, 200);
		using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
		bmp.Save(P(name), ImageFormat.Jpeg);
		return P(name);
	}

	/// <summary>
	/// Thresholds leave room for JPEG compression shifting the colours.
	/// </summary>
	private static bool White(Color c) => c.R > 235 && c.G > 235 && c.B > 235;
	private static bool Red(Color c) => c.R > 200 && c.G < 60 && c.B < 60;

	[Fact]
	public void Resize_IntoBox_KeepsRatio_CanvasGivesTheBox_CropFills() {
		var src = LandscapeJpeg("in.jpg");
		// The tighter side decides the scale: 400 to 100 is 0.25, and 200 × 0.25 gives 50, so
		// 100x50. The out folder does not exist beforehand.
		Assert.True(handler.Resize(src, P("out/fit.jpg"), 100, 100));
		using (var fit = new Bitmap(P("out/fit.jpg"))) Assert.Equal(new Size(100, 50), fit.Size);

		// resizeCanvas puts the 100x50 result on a 100x100 canvas, leaving 25 rows above and
		// below.
		Assert.True(handler.Resize(src, P("canvas.jpg"), 100, 100, 90, resizeCanvas: true));
		using (var canvas = new Bitmap(P("canvas.jpg"))) {
			Assert.Equal(new Size(100, 100), canvas.Size);
			// Letterboxed: the image is centred with white borders above and below.
			Assert.True(White(canvas.GetPixel(50, 5)) && White(canvas.GetPixel(50, 94)));
			Assert.True(Red(canvas.GetPixel(50, 50)));
		}

		// With crop the image covers the whole box, so even pixels near the corners are red rather
		// than white.
		Assert.True(handler.Resize(src, P("crop.jpg"), 100, 100, 90, resizeCanvas: true, crop: true));
		using (var crop = new Bitmap(P("crop.jpg"))) {
			Assert.Equal(new Size(100, 100), crop.Size);
			Assert.True(Red(crop.GetPixel(50, 2)) && Red(crop.GetPixel(2, 97)));
		}
	}

	[Fact]
	public void Resize_ExifOrientation6_ComesOutUpright() {
		// An APP1 segment after SOI: "Exif", a little-endian TIFF header and one IFD entry 0x0112 = 6.
		var jpg = File.ReadAllBytes(LandscapeJpeg("in.jpg", 300));
		byte[] app1 = [0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
			(byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0];
		// The segment goes right after the two SOI bytes, ahead of the encoder's own segments.
		File.WriteAllBytes(P("exif6.jpg"), [.. jpg[..2], .. app1, .. jpg[2..]]);
		Assert.True(handler.Resize(P("exif6.jpg"), P("up.jpg"), 120, 120));
		using var up = new Bitmap(P("up.jpg"));
		// Orientation 6 turns 300x200 into 200x300 before fitting; 120 / 300 = 0.4 gives 80x120.
		Assert.Equal(new Size(80, 120), up.Size);
	}

	[Fact]
	public void Resize_ToBareFileName_WritesInCurrentDirectory() {
		var src = LandscapeJpeg("in.jpg");
		var cwd = Directory.GetCurrentDirectory();
		// The current directory is process-wide, so it is restored in finally even if the assert
		// fails.
		Directory.SetCurrentDirectory(dir);
		try { Assert.True(handler.Resize(src, "klein.jpg", 100, 100)); }
		finally { Directory.SetCurrentDirectory(cwd); }
		Assert.True(File.Exists(P("klein.jpg")));
	}

	[Theory]
	[InlineData(1, RotateFlipType.RotateNoneFlipNone)]
	[InlineData(2, RotateFlipType.RotateNoneFlipX)]
	[InlineData(3, RotateFlipType.Rotate180FlipNone)]
	[InlineData(4, RotateFlipType.Rotate180FlipX)]
	[InlineData(5, RotateFlipType.Rotate90FlipX)]
	[InlineData(6, RotateFlipType.Rotate90FlipNone)]
	[InlineData(7, RotateFlipType.Rotate270FlipX)]
	[InlineData(8, RotateFlipType.Rotate270FlipNone)]
	[InlineData(9, RotateFlipType.RotateNoneFlipNone)]
	public void ExifOrientation_MapsToRotateFlip(int orientation, RotateFlipType expected) {
		// Values outside 1 to 8, such as 9, give no rotation or flip.
		Assert.Equal(expected, ImageHandler.GetRotateFlipTypeByExifOrientationData(orientation));
	}

	[Fact]
	public void SaveAsJpeg_TransparentPng_BecomesWhite() {
		using (var bmp = new Bitmap(20, 20, PixelFormat.Format32bppArgb)) {
			using (var g = Graphics.FromImage(bmp)) {
				// The left half stays fully transparent; JPEG has no alpha, so the handler must
				// paint it white.
				g.Clear(Color.Transparent);
				g.FillRectangle(Brushes.Blue, 10, 0, 10, 20);
			}
			bmp.Save(P("t.png"), ImageFormat.Png);
		}
		// The sub folder does not exist yet; SaveAsJpeg makes it.
		using (var png = Image.FromFile(P("t.png"))) Assert.True(handler.SaveAsJpeg(png, P("sub/t.jpg")));
		using var jpg = new Bitmap(P("sub/t.jpg"));
		Assert.True(White(jpg.GetPixel(3, 10)));
		var blue = jpg.GetPixel(16, 10);
		Assert.True(blue.B > 200 && blue.R < 60 && blue.G < 60);
	}

	[Theory]
	[InlineData("i.gif")]
	[InlineData("i.png")]
	public void CreateIndexedImage_CopiesSizeFormatPaletteAndPixels(string name) {
		// 10 wide, so each row is padded to a stride of 12 bytes.
		using (var bmp = new Bitmap(10, 7, PixelFormat.Format8bppIndexed)) {
			var pal = bmp.Palette;
			// Every palette entry gets its own colour, so a lost or reordered palette changes the
			// sampled pixels.
			for (int i = 0; i < pal.Entries.Length; i++) pal.Entries[i] = Color.FromArgb(255, i, 255 - i, (i * 7) & 255);
			bmp.Palette = pal;
			var data = bmp.LockBits(new Rectangle(0, 0, 10, 7), ImageLockMode.WriteOnly, bmp.PixelFormat);
			for (int y = 0; y < 7; y++)
				for (int x = 0; x < 10; x++) System.Runtime.InteropServices.Marshal.WriteByte(data.Scan0, y * data.Stride + x, (byte)(y * 10 + x));
			bmp.UnlockBits(data);
			bmp.Save(P(name), name.EndsWith("gif") ? ImageFormat.Gif : ImageFormat.Png);
		}
		using var original = new Bitmap(P(name));
		using var copy = (Bitmap)ImageHandler.CreateIndexedImage(P(name));
		Assert.Equal(original.Size, copy.Size);
		// Confirms the saved file reloads as indexed, so the format comparison below means
		// something.
		Assert.Equal(PixelFormat.Format8bppIndexed, original.PixelFormat);
		Assert.Equal(original.PixelFormat, copy.PixelFormat);
		Assert.Equal(original.Palette.Entries, copy.Palette.Entries);
		// (9,6) is the last pixel, index 69, and (3,2) holds 23.
		Assert.Equal(original.GetPixel(9, 6), copy.GetPixel(9, 6));
		Assert.Equal(original.GetPixel(3, 2), copy.GetPixel(3, 2));
	}

	[Fact]
	public void NotAnImage_GivesFalseOrNull_CreateIndexedImageThrows() {
		File.WriteAllText(P("fake.jpg"), "not an image");
		// The failed load gives false and leaves no output file behind.
		Assert.False(handler.Resize(P("fake.jpg"), P("o.jpg"), 100, 100));
		Assert.Null(handler.ResizeImage(P("fake.jpg"), 100, 100));
		Assert.False(File.Exists(P("o.jpg")));
		// CreateIndexedImage has no catch: the failed load comes through.
		Assert.ThrowsAny<Exception>(() => ImageHandler.CreateIndexedImage(P("fake.jpg")));
	}
}
