/*
 * Runs the console program through the shared Apps fixture, each time under a fresh HOME, and
 * checks what it leaves behind: the drawn tile images, the wallpaper line it prints and the
 * registry values it writes, and the notification it starts on a month change. Settings are seeded
 * beforehand by saving them with SettingsWrapper into the calendar folder inside that HOME. Run
 * waits for the program to exit, then closes any notification it started, and only after that
 * reads its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Calendar.Console;
using Xunit;

namespace Calendar.Tests
{
	[Collection("apps")]
	public class ConsoleTests
	{
		/// <summary>
		/// Reference backgrounds and glyph images that the drawn tiles are compared against.
		/// </summary>
		private static readonly string Images = Path.Combine(Apps.Folder, "Assets/scale_100/");

		private readonly Apps m_apps;

		public ConsoleTests(Apps apps)
		{
			m_apps = apps;
		}

		/// <summary>
		/// Saves the key into the calendar folder of the given home so that the next Run of the
		/// program reads it.
		/// </summary>
		private static void Store(string home, string key, object value)
		{
			SettingsWrapper settings = new SettingsWrapper(Apps.CalendarFolder(home));
			settings.Values[key] = value;
			settings.Save();
		}

		/// <summary>
		/// Runs Calendar.Console.exe and returns what it printed; the command line of each
		/// notification that it started goes into notifications, and the notification is closed.
		/// </summary>
		private string Run(string home, string lang, List<string> notifications)
		{
			using (Process process = m_apps.Start("Calendar.Console.exe", "", home, lang))
			{
				// The 60-second limit makes a hanging program fail the test instead of blocking
				// it.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
				foreach (string proc in Directory.GetDirectories("/proc"))
				{
					int pid;
					// Only numeric entries in /proc are processes; the rest are skipped.
					if (!int.TryParse(Path.GetFileName(proc), out pid)) continue;
					try
					{
						string command = File.ReadAllText(proc + "/cmdline").Replace('\0', ' ').Trim();
						// Matching this run's HOME in the environment picks only the notification
						// this test started; the trailing NUL stops a longer HOME path from
						// matching as a prefix.
						if (command.Contains("Calendar.Notification.exe") && File.ReadAllText(proc + "/environ").Contains("HOME=" + home + "\0"))
						{
							// Keeps the text from the exe name onward, so the mono path is dropped
							// and "Calendar.Notification.exe 3" is what gets compared.
							notifications.Add(command.Substring(command.IndexOf("Calendar.Notification.exe")));
							Process.GetProcessById(pid).Kill();
						}
					}
					catch (IOException)
					{
					}
				}
				// The notification held the output open until it was closed.
				return process.StandardOutput.ReadToEnd().Trim();
			}
		}

		private static int[] Pixels(string file)
		{
			int width, height;
			return ImageHelper.GetImagePixels(file, out width, out height);
		}

		[Theory]
		// A stored lang picks the week start; with none, or an unknown one, LANG decides, and a
		// language other than en, ru and uk gives ru-ru.
		[InlineData(null, "en_US.UTF-8", false)]
		[InlineData("en-us", "ru_RU.UTF-8", false)]
		[InlineData("ru-ru", "en_US.UTF-8", true)]
		[InlineData("xx-xx", "C.UTF-8", true)]
		public void ARunDrawsTheTilesWithTodayInBoldInItsWeekdayColumn(string storedLang, string lang, bool mondayWeek)
		{
			// A fresh home means no settings are left over from another test.
			string home = Apps.NewHome();
			if (storedLang != null) Store(home, "lang", storedLang);
			Run(home, lang, new List<string>());
			string folder = Apps.CalendarFolder(home);

			// Each tile is also written to a second file, which must hold the same bytes.
			Assert.Equal(File.ReadAllBytes(folder + "calendar_wide.png"), File.ReadAllBytes(folder + "calendar_wide2.png"));
			Assert.Equal(File.ReadAllBytes(folder + "calendar_small.png"), File.ReadAllBytes(folder + "calendar_small2.png"));
			using (Bitmap wide = new Bitmap(folder + "calendar_wide.png"))
			using (Bitmap small = new Bitmap(folder + "calendar_small.png"))
			{
				Assert.Equal(new Bitmap(Images + "back_wide.png").Size, wide.Size);
				Assert.Equal(new Bitmap(Images + "back_small.png").Size, small.Size);
			}

			// The grid's columns are 69 wide from x 415; the placeholder glyphs are flat colours.
			int bold = Pixels(Images + "font/bold_0.png")[0];
			int regular = Pixels(Images + "font/regular_0.png")[0];
			int[] pixels = Pixels(folder + "calendar_wide.png");
			// DayOfWeek counts Sunday as 0; for a Monday-first week, adding 6 modulo 7 maps Monday
			// to 0 and Sunday to 6.
			int today = ((int)DateTime.Now.DayOfWeek + (mondayWeek ? 6 : 0)) % 7;
			// The pixels run row by row in a 930-wide image, so i % 930 is x; a bold pixel at x
			// 500 falls in column (500 - 415) / 69 = 1, and only today's column may hold bold
			// pixels.
			int[] boldColumns = Enumerable.Range(0, pixels.Length).Where(i => i % 930 >= 415 && pixels[i] == bold).Select(i => (i % 930 - 415) / 69).Distinct().ToArray();
			Assert.Equal(new[] { today }, boldColumns);
			// The regular colour must appear somewhere, showing the other days were drawn.
			Assert.Contains(regular, pixels);
			// The small tile has no grid.
			Assert.DoesNotContain(regular, Pixels(folder + "calendar_small.png"));
		}

		[Fact]
		public void TheFirstRunSetsTheWallpaperAndTheNextInTheSameMonthDoesNothingMore()
		{
			string home = Apps.NewHome();
			List<string> notifications = new List<string>();
			// Invariant English month name in lower case: month 4 gives april.jpg.
			string image = Path.Combine(Apps.Folder, "Assets/images/" + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month).ToLower() + ".jpg");

			Assert.Equal("SystemParametersInfo 20 " + image, Run(home, "en_US.UTF-8", notifications));
			Dictionary<string, string> desktop = XDocument.Load(Path.Combine(home, ".mono/registry/CurrentUser/control panel/desktop/values.xml"))
				.Root.Elements("value").ToDictionary(value => (string)value.Attribute("name"), value => value.Value);
			Assert.Equal("10", desktop["WallpaperStyle"]);
			Assert.Equal("0", desktop["TileWallpaper"]);

			// A second run in the same month prints nothing and starts no notification.
			Assert.Equal("", Run(home, "en_US.UTF-8", notifications));
			Assert.Empty(notifications);
		}

		[Fact]
		public void AMonthChangeStartsTheNotificationWithThisMonthAndSetsTheWallpaper()
		{
			string home = Apps.NewHome();
			// Stores the next month as the last one seen, so 12 becomes 1 and 5 becomes 6; it
			// never equals the current month.
			Store(home, "last_month", DateTime.Now.Month % 12 + 1);
			List<string> notifications = new List<string>();

			Assert.StartsWith("SystemParametersInfo 20 ", Run(home, "en_US.UTF-8", notifications));
			// The notification is given the current month minus one, so January gives 0.
			Assert.Equal(new[] { "Calendar.Notification.exe " + (DateTime.Now.Month - 1) }, notifications);
			Assert.Equal(DateTime.Now.Month, new SettingsWrapper(Apps.CalendarFolder(home)).Values["last_month"]);
		}
	}
}
