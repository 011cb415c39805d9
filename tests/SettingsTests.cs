/*
 * Checks the settings store without starting any program. Values saved through SettingsWrapper
 * must be read back by a new wrapper on the same folder. A calendar.bin holding a type the reader
 * does not allow must make the constructor throw SerializationException.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Calendar.Console;
using Xunit;

namespace Calendar.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void WhatMainStoresIsReadByTheNextRun()
		{
			string folder = Apps.CalendarFolder(Apps.NewHome());
			SettingsWrapper settings = new SettingsWrapper(folder);
			settings.Values["last_date"] = "2026_12_13_en-us_100";
			settings.Values["last_month"] = 12;
			settings.Save();

			SettingsWrapper next = new SettingsWrapper(folder);
			Assert.Equal("2026_12_13_en-us_100", next.Values["last_date"]);
			Assert.Equal(12, next.Values["last_month"]);
		}

		[Fact]
		public void ADisallowedTypeStopsTheRead()
		{
			string folder = Apps.CalendarFolder(Apps.NewHome());
			using (Stream stream = File.Create(folder + "calendar.bin"))
			{
				// The file is written directly, holding a List<int> under the lang key.
				new BinaryFormatter().Serialize(stream, new Dictionary<string, object> { { "lang", new List<int>() } });
			}

			Assert.Throws<SerializationException>(() => new SettingsWrapper(folder));
		}
	}
}
