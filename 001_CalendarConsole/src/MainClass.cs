/*
 * Renders today's calendar into two PNG images in the user's documents folder and switches the
 * desktop wallpaper when the month changes. Main reads the language and the stored month from
 * SettingsWrapper and picks a language folder. It then draws a wide and a small layout with
 * CreateWideCalendar, copies each output to a second file name, and writes the date and month back
 * to settings. CreateWideCalendar composes each image from a background, the logo and glyph fonts
 * for digits and for weekday and month names, plus a grid of days in the wide and big layouts.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace Calendar.Console
{
	internal class MainClass
	{
		private static readonly string CalendarFolder =
			Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
			Path.DirectorySeparatorChar + "Velrilor Calendar" + Path.DirectorySeparatorChar;

		private static readonly string[] s_images = new string[]
		{
			  "january.jpg",  "february.jpg",  "march.jpg",   "april.jpg",
			  "may.jpg",      "june.jpg",      "july.jpg",    "august.jpg",
			  "september.jpg", "october.jpg",  "november.jpg", "december.jpg",
		};

		private static readonly string[] s_languages = new string[]
		{
            "ru-ru", "en-us", "ua-uk",
		};

		private static readonly string[] s_scales = new string[]
		{
			"100", "140", "180"
		};

		public MainClass()
		{
		}

		/// <summary>
		/// Scales a coordinate from a reference dimension to the real one using integer math: a
		/// design value of 415 at width 930 becomes 830 on a background 1860 wide.
		/// </summary>
		private static int ScaledValue(int actualWidth, int maxWidth, int value)
		{
			return value * actualWidth / maxWidth;
		}

		private static void CreateWideCalendar(string folder, string outFile, bool mondayWeek, bool wide, bool small, string lang)
		{
			// The wide flag picks back_wide.png; otherwise small picks back_small.png or
			// back_big.png. Every layout position below is derived from this image's size.
			BufferImage imgOut = new BufferImage(folder + (!wide ? (!small ? "/back_big.png" : "/back_small.png") : "/back_wide.png"));

			int offsetX = ScaledValue(imgOut.Width, 930, 415);
			int columnWidth = ScaledValue(imgOut.Width, 930, 69);

			int headerHeight = ScaledValue(imgOut.Height, 450, !wide && !small ? 90 : 30);
			int lineHeight = ScaledValue(imgOut.Height, 450, 50);
			int startY = headerHeight + lineHeight;
			int endY = imgOut.Height - lineHeight / 2;

			int offsetFromLeft = ScaledValue(imgOut.Width, 930, 30);
			int verticalMargin = ScaledValue(imgOut.Width, 930, 20);

			// The small layout gives the big day number the full width minus both margins; the
			// others keep it to a left column.
			int bigWidth = !wide && small ? imgOut.Width - offsetFromLeft * 2 : ScaledValue(imgOut.Width, 930, 360);
			int bigHeight = imgOut.Height - lineHeight * 3 - headerHeight;
			lang = "/" + lang;

			ImageFont fontBig = new ImageFont(folder + "/font", "big_", verticalMargin * 5, verticalMargin / 2, new char[] {
				'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
			});

			ImageFont fontBold = new ImageFont(folder + "/font", "bold_", verticalMargin, verticalMargin / 10, new char[] {
				'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
			});

			ImageFont fontSmall = new ImageFont(folder + "/font", "regular_", verticalMargin, verticalMargin / 10, new char[] {
				'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
			});


			ImageFont fontDayWeek = new ImageFont(folder + "/font" + lang, "day_", verticalMargin, verticalMargin / 10, new short[] {
				0, 1, 2, 3, 4, 5, 6
			});

			ImageFont fontDayWeekShort = new ImageFont(folder + "/font" + lang, "day_short_", verticalMargin, verticalMargin / 10, new short[] {
				0, 1, 2, 3, 4, 5, 6
			});

			ImageFont fontMonth = new ImageFont(folder + "/font" + lang, "month_", verticalMargin, verticalMargin / 10, new short[] {
				1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12
			});




			BufferImage imgLogo = new BufferImage(folder + "/velrilor_logo.png");

			DateTime now = DateTime.Now;

			// The big month title appears only in the big layout, which is also the only one with
			// the taller header.
			if (!wide && !small)
			{
				ImageFont fontBigMonth = new ImageFont(folder + "/font" + lang, "big_month_",
					verticalMargin, verticalMargin / 10, new short[] {
						1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12
					});
				fontBigMonth.WriteImage(imgOut, 0, 0, imgOut.Width, headerHeight, (short)now.Month, 0xff);
			}
			imgLogo.BlitTo(imgOut, 0, 0, imgLogo.Width, imgLogo.Height, imgOut.Width - imgLogo.Width - offsetFromLeft, imgOut.Height - imgLogo.Height - offsetFromLeft, 128);

			fontBig.WriteString(imgOut, offsetFromLeft, headerHeight, bigWidth, bigHeight, now.Day.ToString(), 0xff);
			fontDayWeek.WriteImage(imgOut, offsetFromLeft, headerHeight + bigHeight, bigWidth, lineHeight, (short)now.DayOfWeek, 0xff);

			int monthWidth = fontMonth.GetImageWidth((short)now.Month);
			// Centers the month name, a gap and the year inside the left column; lastMonthX
			// carries the month name's right edge so the year can be placed after it.
			int startMonth = (bigWidth - (fontBold.GetStringWidth(now.Year.ToString()) + verticalMargin + monthWidth)) / 2;

			int lastMonthX = fontMonth.WriteImage(imgOut, offsetFromLeft + startMonth, bigHeight + headerHeight + lineHeight - ScaledValue(imgOut.Width, 930, 2), (short)now.Month, 0xff);
			fontBold.WriteString(imgOut, lastMonthX + verticalMargin, bigHeight + headerHeight + lineHeight, now.Year.ToString(), 0xff);

			// The day grid is drawn for the wide and big layouts, not for the small one.
			if (wide || !small)
			{
				short[] indexes;
				// Weekday indexes follow DayOfWeek, where 0 is Sunday; Monday-first weeks move
				// Sunday to the last column.
				if (mondayWeek) indexes = new short[] { 1, 2, 3, 4, 5, 6, 0 };
				else indexes = new short[] { 0, 1, 2, 3, 4, 5, 6 };

				for (int i = 0; i < indexes.Length; ++i)
				{
					int imageWidth = fontDayWeekShort.GetImageWidth(indexes[i]);
					fontDayWeekShort.WriteImage(imgOut, offsetX + columnWidth * i + (columnWidth - imageWidth) / 2, headerHeight * 20 / 17, indexes[i], 200);
				}

				DateTime firstDay = new DateTime(now.Year, now.Month, 1);

				int daysInMonth = DateTime.DaysInMonth(now.Year, now.Month);
				// The grid starts on the first day of the week that contains the 1st, and
				// daysInMonth becomes the number of cells up to the month's last day. With Sunday
				// weeks and a 31-day month starting on Wednesday, firstWeek is 4, so the grid
				// starts 3 days earlier and covers 34 cells, which fills 5 rows.
				int firstWeek = (int)firstDay.DayOfWeek + 1;

				firstDay = firstDay.AddDays(1 - firstWeek);
				daysInMonth += firstWeek - 1;
				if (mondayWeek)
				{
					firstDay = firstDay.AddDays(1);
					--daysInMonth;
					// A month starting on Sunday would otherwise begin on the 2nd, so the grid
					// goes back a week: 31 days become 37 cells and 6 rows.
					if (firstWeek == 1)
					{
						// On sunday first
						firstDay = firstDay.AddDays(-7);
						daysInMonth += 7;
					}
				}

				int weeks = daysInMonth / 7;
				if (daysInMonth % 7 != 0)
				{
					weeks += 1;
				}

				int itemHeight = (endY - startY) / weeks;

				for (int y = 0; y < weeks; ++y)
				{
					for (int x = 0; x < indexes.Length; ++x)
					{
						bool inMonth = firstDay.Month == now.Month;
						bool inYear = firstDay.Year == now.Year;
						// Today is drawn bold, and days from neighbouring months are drawn at half
						// opacity.
						ImageFont font = inYear && inMonth && firstDay.Day == now.Day ? fontBold : fontSmall;
						font.WriteString(imgOut, offsetX + columnWidth * x, startY + itemHeight * y,
						columnWidth, itemHeight, firstDay.Day.ToString(), inMonth ? (byte)255 : (byte)128);
						firstDay = firstDay.AddDays(1);
					}
				}
			}

			imgOut.Save(outFile);
		}


		private static void SendNotification(int month)
		{
			System.Diagnostics.Process.Start("Calendar.Notification.exe", month.ToString());
		}

		public static void Main(string[] args)
		{
			Directory.CreateDirectory(CalendarFolder);
			// Asset paths below are relative, so the working directory is set to the executable's
			// folder.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

			SettingsWrapper settings = new SettingsWrapper(CalendarFolder);

			object value;

			string lang = "";
			string scale = "";

			if (settings.Values.TryGetValue("lang", out value)) lang = value.ToString();
			if (settings.Values.TryGetValue("scale", out value)) scale = value.ToString();

			// A missing or unknown stored language falls back to the installed UI language, and
			// then to the first entry of s_languages.
			if (string.IsNullOrEmpty(lang) || Array.IndexOf(s_languages, lang) == -1)
			{
				lang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
				switch (lang)
				{
					case "en": lang = "en-us"; break;
					case "ru": lang = "ru-ru"; break;
					case "uk": lang = "ua-uk"; break;
					default: lang = s_languages[0]; break;
				}
			}

			// The stored scale is overwritten here, so only the scale_100 assets are used.
			scale = "100";
			string curDate = DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + lang + "_" + scale;

			// Every language except en-us gets Monday as the first weekday.
			CreateWideCalendar("Assets/scale_" + scale, CalendarFolder + "calendar_wide.png", lang != "en-us", true, false, lang);
			CreateWideCalendar("Assets/scale_" + scale, CalendarFolder + "calendar_small.png", lang != "en-us", false, true, lang);

			File.Copy(CalendarFolder + "calendar_wide.png", CalendarFolder + "calendar_wide2.png", true);
			File.Copy(CalendarFolder + "calendar_small.png", CalendarFolder + "calendar_small2.png", true);

			settings.Values["last_date"] = curDate;
			
			object lastmonth;
			// The notification starts only when a stored month exists and differs from the current
			// one; the wallpaper below also changes on the first run, when no month is stored.
			if (settings.Values.TryGetValue("last_month", out lastmonth))
				if ((int)lastmonth != DateTime.Now.Month)
			{
				SendNotification(DateTime.Now.Month - 1);
			}

			if (lastmonth == null || (int)lastmonth != DateTime.Now.Month)
				Wallpaper.Set(Path.GetFullPath("Assets/images/" + s_images[DateTime.Now.Month - 1]));
			// The current month is stored so that later runs change the wallpaper only after the
			// month turns.
			settings.Values["last_month"] = DateTime.Now.Month;

			settings.Save();
		}
	}
}
