/*
 * Shows a one-time tray notification for a calendar month. It takes a zero-based month from the
 * first argument or from the current date, then reads that month's localized strings from an XML
 * resource file and shows them in a balloon tip. Clicking the icon or the balloon shows the
 * month's text in a message box, hides the icon and ends the message loop that Application.Run
 * started.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

namespace Calendar.Notification
{
	class MainClass
	{
		private static NotifyIcon s_icon;
		private static string s_appName;
		private static string s_notificationTicker;
		private static string s_notificationText;

		public static void Main (string[] args)
		{
			int month = -1;

			if(args.Length > 0)
				int.TryParse(args[0], out month);

			// TryParse writes 0 when parsing fails, so only a missing argument or an explicit -1
			// falls back to the current month (March gives 2).
			if(month == -1) 
				month = DateTime.Now.Month - 1;

			string lang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

			switch (lang)
			{
				case "en":
					lang = "en-us";
					break;
				case "ru":
					lang = "ru-ru";
					break;
				case "uk":
					lang = "ua-uk";
					break;
				default:
					lang = "en-us";
					break;
			}

			string packName = string.Empty;
			// Next(3) yields 0 to 2, so one of three ticker keys is chosen at random.
			string tickerResName = "notification_ticker_" + new Random().Next(3);

			XmlDocument xmlDoc = new XmlDocument();
            
			xmlDoc.Load("strings/"+lang+"/Resources.resw");
			XmlElement rootNode = xmlDoc["root"];

			foreach (XmlNode node in rootNode.ChildNodes)
			{
				if (node.Name == "data")
				{
					XmlAttribute attr = node.Attributes["name"];

					if (attr == null)
						continue;

					string value = attr.Value;
					if (value == "year_" + month)
					{
						packName = node["value"].InnerText;
					}
					else if (value == tickerResName)
					{
						s_notificationTicker = node["value"].InnerText;
					}
					else if (value == "month_" + month)
					{
						s_notificationText = node["value"].InnerText;
					}
					else if (value == "AppFullName")
					{
						s_appName = node["value"].InnerText;
					}
				}
			}

			s_icon = new NotifyIcon ();
			s_icon.BalloonTipTitle = s_appName;
			// The ticker entry is a format string with the pack name as {0}; string.Format throws
			// if no ticker entry was found.
			s_icon.BalloonTipText = string.Format (s_notificationTicker, packName);
			s_icon.MouseClick += new MouseEventHandler (HandleMouseClick);
			s_icon.BalloonTipClicked += new EventHandler (HandleBalloonTipClicked);
			s_icon.Icon = new Icon ("velrilor.ico");
			s_icon.Visible = true;
			s_icon.ShowBalloonTip (5000);

			// Runs a message loop without a form, so the process stays alive until
			// Application.Exit is called.
			Application.Run ();
		}

		private static void HandleBalloonTipClicked(object sender, EventArgs e)
		{
			// HandleMouseClick ignores its MouseEventArgs, so passing null is harmless.
			HandleMouseClick(sender, null);
		}

		private static void HandleMouseClick(object sender, MouseEventArgs e) 
		{
			MessageBox.Show (s_notificationText, s_appName, MessageBoxButtons.OK);

			s_icon.Visible = false;

			Application.Exit ();
		}
	}
}
