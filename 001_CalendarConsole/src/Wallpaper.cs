/*
 * Sets the desktop wallpaper on Windows. It first writes style values under the current user's
 * Control Panel\Desktop registry key, then calls the user32 SystemParametersInfo function with the
 * image path.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Calendar.Console
{
	public static class Wallpaper
	{
		const int SPI_SETDESKWALLPAPER = 20;
		const int SPIF_UPDATEINIFILE = 0x01;
		const int SPIF_SENDWININICHANGE = 0x02;

		/// <summary>
		/// CharSet.Auto marshals the path string in the platform's native character set.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

		/// <summary>
		/// A wallpaper's style.
		/// </summary>
		public enum Style : int
		{
			Tiled,
			Centered,
			Stretched
		};

		/// <summary>
		/// Set a wallpaper.
		/// </summary>
		/// <param name="file">A path to an image file.</param>
		public static void Set(string file)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
			{
				key.SetValue(@"WallpaperStyle", "10");
				key.SetValue(@"TileWallpaper", "0");
			}

			// The flags make Windows save the setting to the user profile and broadcast the change
			// so it takes effect at once.
			SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, file, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
		}
	}
}
