/*
 * Starts the notification program with a month number and a language under a fresh HOME. It then
 * clicks the balloon whose text names that month, waits for the window titled with the app name,
 * clicks OK, and expects the process to end within 30 seconds.
 */
using System.Diagnostics;
using Xunit;

namespace Calendar.Tests
{
	[Collection("apps")]
	public class NotificationTests
	{
		private readonly Apps m_apps;

		public NotificationTests(Apps apps)
		{
			m_apps = apps;
		}

		[Theory]
		// Any language other than en, ru and uk shows the English strings.
		[InlineData("C.UTF-8", 3, "^(New in your calendar: April pictures|April pictures are here|Take a look at April pictures)$", "^Desktop Calendar$")]
		[InlineData("uk_UA.UTF-8", 11, "^(Нове в календарі: |Уже тут: |Погляньте: )картинки грудня$", "^Календар на робочому столі$")]
		public void ItsBalloonCarriesTheMonthAndAClickShowsTheMessageThenEnds(string lang, int month, string balloon, string appName)
		{
			// The month argument counts from zero, so 3 shows April and 11 shows December, as the
			// patterns require.
			using (Process process = m_apps.Start("Calendar.Notification.exe", month.ToString(), Apps.NewHome(), lang))
			{
				m_apps.Click(m_apps.WaitForWindow(balloon));
				m_apps.WaitForWindow(appName);
				m_apps.Click(m_apps.WaitForWindow("^OK$"));
				Assert.True(process.WaitForExit(30000));
			}
		}
	}
}
