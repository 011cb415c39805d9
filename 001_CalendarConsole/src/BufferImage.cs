/*
 * Holds a decoded image as a flat array of packed ARGB ints, stored row after row with the width
 * as stride. It offers the operations the calendar renderer needs: loading and saving through
 * ImageHelper, alpha-blending a rectangle onto another image, and bilinear resizing into a new
 * image. BlitTo passes each pixel pair through BackgroundBlend and writes the result into the
 * target's array in place. Resize leaves the source untouched and returns a fresh instance built
 * by the private constructor.
 */
using System;

namespace Calendar.Console
{
	public class BufferImage
	{
		private readonly int m_width;
		private readonly int m_height;
		/// <summary>
		/// Pixels are indexed as y * width + x, each int holding alpha in the top byte, then red,
		/// green and blue.
		/// </summary>
		private readonly int[] m_data;

		public BufferImage(string file)
		{
			m_data = ImageHelper.GetImagePixels(file, out m_width, out m_height);	
		}

		private BufferImage(int width, int height, int[] data)
		{
			this.m_width = width;
			this.m_height = height;
			this.m_data = data;
		}

		internal int Stride
		{
			get { return m_width; }
		}

		public int Width
		{
			get { return m_width; }
		}

		public int Height
		{
			get { return m_height; }
		}

		internal int[] Data
		{
			get { return m_data; }
		}

		public void Save(string file)
		{
			ImageHelper.PutImagePixels(file, m_data, m_width, m_height);
		}

		/// <summary>
		/// Blends newPixel over oldPixel by newPixel's own alpha, optionally scaled by nalpha, and
		/// returns an opaque pixel whenever it mixes. For example, nalpha 128 and source alpha 255
		/// give (128*255)&gt;&gt;8 = 127, and a red channel of 200 over 0 then becomes (0*128 +
		/// 200*127)/255 = 99.
		/// </summary>
		private static int BackgroundBlend(int oldPixel, int newPixel, int nalpha)
		{
			int alpha = newPixel >> 24 & 0xff;

			// 255 is treated as "no scaling", since (255*a)>>8 would drop a to a-1.
			if (nalpha != 255) alpha = (nalpha * alpha) >> 8;

			if (alpha <= 0) return oldPixel;
			if (alpha >= 255) return newPixel;

			int result = unchecked((int)0xff000000);
			// i takes the values 16, 8 and 0, mixing red, green and blue; the alpha of a mixed
			// result stays fixed at 0xff.
			for (int i = 16; i >= 0; i -= 8)
			{
				int combine = (((oldPixel >> i) & 0xff) * (255 - alpha) + ((newPixel >> i) & 0xff) * (alpha)) / 255;
				if (combine > 255) combine = 255;
				result |= combine << i;
			}

			return result;
		}

		/// <summary>
		/// No bounds are checked: both rectangles must lie inside their images, or the array access
		/// throws. The alpha argument is a whole-image opacity passed to BackgroundBlend, and 255
		/// leaves each pixel's own alpha in charge.
		/// </summary>
		public void BlitTo(BufferImage target, int sourceX, int sourceY, int width, int height, int targetX, int targetY, byte alpha)
		{
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					int sourcePixel = Data[(sourceY + y) * Stride + (x + sourceX)];
					int targetPixel = target.Data[(targetY + y) * target.Stride + (targetX + x)];
					target.Data[(targetY + y) * target.Stride + (targetX + x)] = BackgroundBlend(targetPixel, sourcePixel, alpha);
				}
			}
		}

		/// <summary>
		/// Bilinear resampling maps each output pixel to the source point (j * width ratio, i *
		/// height ratio) and mixes the four surrounding pixels by the fractional parts. Shrinking
		/// 100 columns to 50 gives a ratio of 2, so column 3 reads source x 6 exactly. Growing 50
		/// columns to 100 gives 0.5, so column 3 reads x 1.5, half of pixels 1 and 2.
		/// </summary>
		public BufferImage Resize(int width, int height)
		{
			int[] newData = new int[width * height];
			float Ratio_X = (float)this.m_width / width;
			float Ratio_Y = (float)this.m_height / height;
			float fraction_x, fraction_y, one_minus_x, one_minus_y, X, Y, newA, newR, newG, newB;
			int pix;
			byte A, R, G, B, A1, R1, G1, B1, A2, R2, G2, B2, A3, R3, G3, B3;
			int index = 0;

			for (int i = 0; i < height; ++i)
			{
				for (int j = 0; j < width; ++j)
				{
					X = j * Ratio_X;
					Y = i * Ratio_Y;

					int xFloor = (int)X;
					int yFloor = (int)Y;
					fraction_x = X - xFloor;
					fraction_y = Y - yFloor;

					one_minus_x = 1.0f - fraction_x;
					one_minus_y = 1.0f - fraction_y;

					int x2 = xFloor + 1;
					int y2 = yFloor + 1;

					// On the last column or row, the neighbour is clamped to the pixel itself so
					// reads stay inside the source.
					if (x2 >= this.m_width) { x2 = xFloor; }
					if (y2 >= this.m_height) { y2 = yFloor; }

					pix = m_data[yFloor * m_width + xFloor];
					A = (byte)(pix >> 24);
					R = (byte)(pix >> 16);
					G = (byte)(pix >> 8);
					B = (byte)(pix);

					pix = m_data[yFloor * m_width + x2];
					A1 = (byte)(pix >> 24);
					R1 = (byte)(pix >> 16);
					G1 = (byte)(pix >> 8);
					B1 = (byte)(pix);

					pix = m_data[y2 * m_width + xFloor];
					A2 = (byte)(pix >> 24);
					R2 = (byte)(pix >> 16);
					G2 = (byte)(pix >> 8);
					B2 = (byte)(pix);

					pix = m_data[y2 * m_width + x2];
					A3 = (byte)(pix >> 24);
					R3 = (byte)(pix >> 16);
					G3 = (byte)(pix >> 8);
					B3 = (byte)(pix);


					float fa = one_minus_x * A + fraction_x * A1;
					float fa2 = one_minus_x * A2 + fraction_x * A3;
					newA = (byte)(one_minus_y * fa + fraction_y * fa2);

					float fr = one_minus_x * R + fraction_x * R1;
					float fr2 = one_minus_x * R2 + fraction_x * R3;
					newR = one_minus_y * fr + fraction_y * fr2;

					float fg = one_minus_x * G + fraction_x * G1;
					float fg2 = one_minus_x * G2 + fraction_x * G3;
					newG = one_minus_y * fg + fraction_y * fg2;

					float fb = one_minus_x * B + fraction_x * B1;
					float fb2 = one_minus_x * B2 + fraction_x * B3;
					newB = one_minus_y * fb + fraction_y * fb2;

					byte oR = (byte)newR;
					byte oG = (byte)newG;
					byte oB = (byte)newB;

					// Channels are truncated, not rounded, when they are packed back into an int.
					newData[index++] = unchecked((int)newA << 24) | oR << 16 | oG << 8 | oB;
				}
			}

			return new BufferImage(width, height, newData);
		}
	}
}
