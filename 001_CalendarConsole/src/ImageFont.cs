/*
 * Maps characters to glyph images, loaded from one PNG per symbol, and draws strings or single
 * glyphs by blitting them side by side onto a target BufferImage. A character without a glyph
 * advances the pen by the space width, and every character, drawn or not, adds the spacing.
 * GetStringWidth follows the same rule, so measured and drawn widths agree. The centered overloads
 * measure first and then call the positioned ones.
 */
using System;
using System.Collections.Generic;

namespace Calendar.Console
{
	public class ImageFont
	{
		private readonly Dictionary<char, BufferImage> m_images = new Dictionary<char, BufferImage>();
		private readonly int m_spaceWidth;
		private readonly int m_spacing;

		public ImageFont(string folder, string prefix, int spaceWidth, int spacing, char[] symbols)
		{
			m_spaceWidth = spaceWidth;
			m_spacing = spacing;

			for (int i = 0; i < symbols.Length; ++i)
			{
				// A file is named folder/prefix plus the symbol, for example font/big_7.png; a
				// repeated symbol replaces the earlier glyph.
				string file = folder + "/" + prefix + symbols[i] + ".png";
				m_images[symbols[i]] = new BufferImage(file);
			}
		}

		public ImageFont(string folder, string prefix, int spaceWidth, int spacing, short[] indexes)
		{
			m_spaceWidth = spaceWidth;
			m_spacing = spacing;

			for (int i = 0; i < indexes.Length; ++i)
			{
				string file = folder + "/" + prefix + indexes[i] + ".png";
				// The number is written in decimal into the file name, as in month_12.png, but
				// stored under the char with that code, which is how WriteImage and GetImageWidth
				// look it up.
				m_images[(char)indexes[i]] = new BufferImage(file);
			}
		}

		public void WriteString(BufferImage target, int x, int y, string str, byte alpha)
		{
			int currentX = x;
			for (int x1 = 0; x1 < str.Length; ++x1)
			{
				BufferImage image;
				if (m_images.TryGetValue(str[x1], out image))
				{
					// Glyphs are top-aligned at y; only x advances.
					image.BlitTo(target, 0, 0, image.Width, image.Height, currentX, y, alpha);
					currentX += image.Width;
				}
				else currentX += m_spaceWidth;
				currentX += m_spacing;
			}
		}

		public void WriteString(BufferImage target, int left, int top, int width, int height, string str, byte alpha)
		{
			int totalWidth = 0;
			int totalHeight = 0;
			int totalOffset = 0;
			for (int x1 = 0; x1 < str.Length; ++x1)
			{
				BufferImage image;
				if (m_images.TryGetValue(str[x1], out image))
				{
					totalWidth += image.Width;
					totalHeight += image.Height;
					totalOffset++;
				}
				else totalWidth += m_spaceWidth;
				totalWidth += m_spacing;
			}

			// Centers horizontally on the measured width, and vertically on the average height of
			// the drawn glyphs. Two glyphs of heights 40 and 60 give 50, so y = (height - 50) / 2
			// + top.
			int x = (width - totalWidth) / 2 + left;
			int y = (height - totalHeight / totalOffset) / 2 + top;

			WriteString(target, x, y, str, alpha);
		}

		public int WriteImage(BufferImage target, int x, int y, short index, byte alpha)
		{
			BufferImage image;
			if (m_images.TryGetValue((char)index, out image))
			{
				image.BlitTo(target, 0, 0, image.Width, image.Height, x, y, alpha);
				// Returns the x just past the glyph so callers can place the next item after it,
				// as MainClass does with the month name and year.
				return image.Width + x;
			}
			return x;
		}

		public int WriteImage(BufferImage target, int left, int top, int width, int height, short index, byte alpha)
		{
			BufferImage image;
			if (m_images.TryGetValue((char)index, out image))
			{
				int imageX = (width - image.Width) / 2 + left;
				int imageY = (height - image.Height) / 2 + top;

				image.BlitTo(target, 0, 0, image.Width, image.Height, imageX, imageY, alpha);
				return image.Width + imageX;
			}
			// With no glyph, nothing is drawn and left is returned unchanged.
			return left;
		}

		public int GetImageWidth(short index)
		{
			BufferImage image;
			if (m_images.TryGetValue((char)index, out image))
				return image.Width;

			return 0;
		}

		public int GetStringWidth(string str)
		{
			int stringWidth = 0;

			for (int x1 = 0; x1 < str.Length; ++x1)
			{
				BufferImage image;
				if (m_images.TryGetValue(str[x1], out image))
				{
					stringWidth += image.Width;
				}
				else stringWidth += m_spaceWidth;
				stringWidth += m_spacing;
			}

			return stringWidth;
		}
	}
}
