// Stand-in for WebPWrapper.WebP (a wrapper of the native libwebp), written for SYRIREL.
// The WebP decoding is handed to the NuGet package SixLabors.ImageSharp 2.1.13, which is
// fully managed and so runs under Mono; the decoded RGBA pixels are copied into a
// System.Drawing.Bitmap (Format32bppArgb) with LockBits.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.PixelFormats;

namespace WebPWrapper
{
	/// <summary>Decodes WebP images into System.Drawing bitmaps, as src/PictureBoxEx.cs uses it.</summary>
	public sealed class WebP : IDisposable
	{
		private bool disposed;

		/// <summary>
		/// Reads a WebP image (lossy, lossless, with or without alpha; the first frame of
		/// an animation) from <paramref name="stream"/>. The bitmap returned owns its
		/// pixels: the stream may be closed afterwards.
		/// </summary>
		public Bitmap Load(Stream stream)
		{
			if (disposed) throw new ObjectDisposedException(nameof(WebP));
			if (stream == null) throw new ArgumentNullException(nameof(stream));

			using (Image<Rgba32> image = SixLabors.ImageSharp.Image.Load<Rgba32>(stream, new WebpDecoder()))
			{
				int width = image.Width, height = image.Height;
				var pixels = new Rgba32[width * height];
				image.CopyPixelDataTo(pixels);

				var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				try
				{
					// Format32bppArgb is B, G, R, A in memory, row after row, each row Stride bytes apart.
					var row = new byte[width * 4];
					for (int y = 0; y < height; y++)
					{
						int o = y * width;
						for (int x = 0; x < width; x++)
						{
							Rgba32 p = pixels[o + x];
							row[x * 4] = p.B;
							row[x * 4 + 1] = p.G;
							row[x * 4 + 2] = p.R;
							row[x * 4 + 3] = p.A;
						}
						Marshal.Copy(row, 0, IntPtr.Add(data.Scan0, y * data.Stride), row.Length);
					}
				}
				finally
				{
					bitmap.UnlockBits(data);
				}
				return bitmap;
			}
		}

		/// <summary>Nothing native is held; after this, Load throws ObjectDisposedException.</summary>
		public void Dispose() => disposed = true;
	}
}
