/*
 * Converts between image files and the flat ARGB int arrays BufferImage uses, through
 * System.Drawing bitmaps locked as 32-bit ARGB.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Calendar.Console
{
	public static class ImageHelper
	{
		public static int[] GetImagePixels(string file, out int width, out int height)
		{
			using (Bitmap image = new Bitmap(file))
			{
				width = image.Width;
				height = image.Height;
				BitmapData imageData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				// Stride is measured in bytes, so dividing by 4 gives ints per row, times the row
				// count.
				int[] pixels = new int[imageData.Stride * imageData.Height / 4];
				Marshal.Copy(imageData.Scan0, pixels, 0, pixels.Length);
				image.UnlockBits(imageData);

				return pixels;
			}
		}

		public static void PutImagePixels(string file, int[] data, int width, int height)
		{
			using (Bitmap image = new Bitmap(width, height))
			{
				BitmapData imageData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				// The copy length comes from data, so the array must hold width*height pixels in
				// the same row layout.
				Marshal.Copy(data, 0, imageData.Scan0, data.Length);
				image.UnlockBits(imageData);
				image.Save(file);
			}
		}
	}
}
