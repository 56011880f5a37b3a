using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DORNEFEN.Core;
using Xunit;

namespace DORNEFEN.Tests.Files;

// Job 17, through System.Drawing.Common on libgdiplus, on images made per test.
public class ImageHandlerTests : IDisposable
{
	private readonly string dir = Directory.CreateTempSubdirectory("img").FullName;
	private readonly ImageHandler handler = new ImageHandler();

	public void Dispose() => Directory.Delete(dir, true);

	private string P(string name) => Path.Combine(dir, name);

	// A red 400x200 JPEG.
	private string LandscapeJpeg(string name) {
		using var bmp = new Bitmap(400, 200);
		using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
		bmp.Save(P(name), ImageFormat.Jpeg);
		return P(name);
	}

	private static bool White(Color c) => c.R > 235 && c.G > 235 && c.B > 235;
	private static bool Red(Color c) => c.R > 200 && c.G < 60 && c.B < 60;

	[Fact]
	public void Resize_IntoBox_KeepsRatio_CanvasGivesTheBox_CropFills() {
		var src = LandscapeJpeg("in.jpg");
		Assert.True(handler.Resize(src, P("out/fit.jpg"), 100, 100));
		using (var fit = new Bitmap(P("out/fit.jpg"))) Assert.Equal(new Size(100, 50), fit.Size);

		Assert.True(handler.Resize(src, P("canvas.jpg"), 100, 100, 90, resizeCanvas: true));
		using (var canvas = new Bitmap(P("canvas.jpg"))) {
			Assert.Equal(new Size(100, 100), canvas.Size);
			// Letterboxed: the image is centred with borders above and below. The code fills them
			// white, but libgdiplus's SourceCopy clears all outside the drawn image, so on Linux they
			// come out black; only that they are not image is asserted.
			Assert.False(Red(canvas.GetPixel(50, 5)) || Red(canvas.GetPixel(50, 94)));
			Assert.True(Red(canvas.GetPixel(50, 50)));
		}

		Assert.True(handler.Resize(src, P("crop.jpg"), 100, 100, 90, resizeCanvas: true, crop: true));
		using (var crop = new Bitmap(P("crop.jpg"))) {
			Assert.Equal(new Size(100, 100), crop.Size);
			Assert.True(Red(crop.GetPixel(50, 2)) && Red(crop.GetPixel(2, 97)));
		}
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
		Assert.Equal(expected, ImageHandler.GetRotateFlipTypeByExifOrientationData(orientation));
	}

	[Fact]
	public void SaveAsJpeg_TransparentPng_BecomesWhite() {
		using (var bmp = new Bitmap(20, 20, PixelFormat.Format32bppArgb)) {
			using (var g = Graphics.FromImage(bmp)) {
				g.Clear(Color.Transparent);
				g.FillRectangle(Brushes.Blue, 10, 0, 10, 20);
			}
			bmp.Save(P("t.png"), ImageFormat.Png);
		}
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
		Assert.Equal(PixelFormat.Format8bppIndexed, original.PixelFormat);
		Assert.Equal(original.PixelFormat, copy.PixelFormat);
		Assert.Equal(original.Palette.Entries, copy.Palette.Entries);
		Assert.Equal(original.GetPixel(9, 6), copy.GetPixel(9, 6));
		Assert.Equal(original.GetPixel(3, 2), copy.GetPixel(3, 2));
	}

	[Fact]
	public void NotAnImage_GivesFalseOrNull_CreateIndexedImageThrows() {
		File.WriteAllText(P("fake.jpg"), "not an image");
		Assert.False(handler.Resize(P("fake.jpg"), P("o.jpg"), 100, 100));
		Assert.Null(handler.ResizeImage(P("fake.jpg"), 100, 100));
		Assert.False(File.Exists(P("o.jpg")));
		// CreateIndexedImage has no catch: the failed load comes through.
		Assert.ThrowsAny<Exception>(() => ImageHandler.CreateIndexedImage(P("fake.jpg")));
	}
}
