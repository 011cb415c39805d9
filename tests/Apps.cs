using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Calendar.Console;
using Xunit;

namespace Calendar.Tests
{
	/// <summary>
	/// Starts both programs from the folder they are built into, under an Xvfb display of the
	/// tests' own, and finds and clicks their windows with xdotool.
	/// </summary>
	public sealed class Apps : IDisposable
	{
		public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../bin"));

		private readonly Process m_xvfb;
		private readonly string m_display;

		public Apps()
		{
			// -displayfd prints the number of a free display once the server is ready.
			m_xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
			m_display = ":" + m_xvfb.StandardOutput.ReadLine();
		}

		public static string NewHome()
		{
			// The registry key that Windows always has and Wallpaper.Set opens.
			string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(home, ".mono/registry/CurrentUser/control panel/desktop"));
			return home;
		}

		// The program's calendar folder, moved from the tests' own HOME into the given one.
		public static string CalendarFolder(string home)
		{
			string own = (string)typeof(SettingsWrapper).Assembly.GetType("Calendar.Console.MainClass")
				.GetField("CalendarFolder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			string folder = Path.Combine(home, Path.GetFileName(Path.GetDirectoryName(own))) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(folder);
			return folder;
		}

		public Process Start(string exe, string arguments, string home, string lang)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + arguments) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true };
			info.EnvironmentVariables["HOME"] = home;
			info.EnvironmentVariables["LANG"] = lang;
			info.EnvironmentVariables["DISPLAY"] = m_display;
			return Process.Start(info);
		}

		private string XDoTool(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
			info.EnvironmentVariables["DISPLAY"] = m_display;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output.Trim();
			}
		}

		/// <summary>Waits up to 30 s for a window whose name matches the pattern.</summary>
		public string WaitForWindow(string pattern)
		{
			for (int i = 0; i < 60; ++i)
			{
				// xdotool's own search does not match non-ASCII names, so names are matched here.
				foreach (string window in XDoTool("search --name .").Split('\n'))
				{
					if (window.Length > 0 && Regex.IsMatch(XDoTool("getwindowname " + window), pattern)) return window;
				}
				Thread.Sleep(500);
			}
			throw new Xunit.Sdk.XunitException("No window matches " + pattern);
		}

		public void Click(string window)
		{
			XDoTool("mousemove --window " + window + " 5 5 click 1");
		}

		public void Dispose()
		{
			m_xvfb.Kill();
		}
	}

	[CollectionDefinition("apps")]
	public class AppsCollection : ICollectionFixture<Apps>
	{
	}
}
