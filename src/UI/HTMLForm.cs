using CefSharp.WinForms;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VALSANO.Utils;

namespace VALSANO.UI
{
	// The main window: the page in its browser, the bridge the page calls, the menu of shortcuts and the status item.
	public class HTMLForm : Form, IMaster, Thread.IDelegate
	{
		public ChromiumWebBrowser browser;
		public JavaScript javascript;
		private Menu menu = new Menu();
		private NotifyIcon statusItem = new NotifyIcon();
		private StringBuilder logs = new StringBuilder();
		private string settingsPath = FileSystem.PathToUserSupportFolder("settings.json");
		private string notificationData;
		private bool login, firstLaunch, urlEventsEnabled, statusItemEnabled, statusItemVisible = true;

		public HTMLForm(string url, bool login = false)
		{
			this.login = login;
			firstLaunch = !FileSystem.Has(settingsPath);
			Text = FileSystem.Id;
			Icon = new Icon(FileSystem.PathToApplicationResFolder("icon.ico"));
			Size = new Size(1024, 720);
			javascript = new JavaScript(this, FileSystem.Id, Application.ProductVersion);
			FormClosing += javascript.OnClosing;

			WebBrowserKeyboardHandler keyboard = new WebBrowserKeyboardHandler();
			keyboard.OnKeyDown += keys => InvokeRequired ? (bool)Invoke(new Func<bool>(() => menu.PerformActionForKeys(keys))) : menu.PerformActionForKeys(keys);
			WebBrowserDragHandler drag = new WebBrowserDragHandler();
			drag.OnDragBegin += files => { javascript.call("onDrop", (object)files); return true; };
			browser = new ChromiumWebBrowser(url) { Dock = DockStyle.Fill, KeyboardHandler = keyboard, DragHandler = drag };
			browser.JavascriptObjectRepository.Register("bridge", javascript);

			ToolStripMenuItem app = new ToolStripMenuItem(FileSystem.Id);
			app.DropDownItems.Add(new ToolStripMenuItem("Preferences...", null, (s, e) => javascript.OnSettings()) { ShortcutKeys = Keys.Control | Keys.Oemcomma });
			app.DropDownItems.Add(new ToolStripMenuItem("Export Debug Data", null, (s, e) => javascript.ExportDebugData()));
			app.DropDownItems.Add(new ToolStripMenuItem("Quit", null, (s, e) => Close()) { ShortcutKeys = Keys.Control | Keys.Q });
			menu.Items.Add(app);
			Controls.Add(browser);
			Controls.Add(menu);
			MainMenuStrip = menu;

			statusItem.Icon = Icon;
			statusItem.Text = FileSystem.Id;
			statusItem.DoubleClick += (s, e) => setVisible(true);
			statusItem.BalloonTipClicked += (s, e) => javascript.call("onNotification", notificationData);
			FormClosed += (s, e) => statusItem.Dispose();
		}

		// Reports a queued job's end to the page.
		public void OnMessageProcessed(object sender, Message msg)
		{
			if (msg.Is(Message.Command.RUN))
				javascript.OnRunCommand(msg);
			else
				javascript.OnFileOperation(msg);
		}

		public void log(string str, string type = null)
		{
			string line = "[" + DateTime.Now.ToString("s") + "]" + (string.IsNullOrEmpty(type) ? " " : "[" + type + "] ") + str;
			lock (logs)
				logs.AppendLine(line);
			if (FileSystem.Debug)
				Console.WriteLine(line);
		}
		public string getLog()
		{
			lock (logs)
				return logs.ToString();
		}
		public void notify(string title, string text, string data)
		{
			notificationData = data;
			statusItem.ShowBalloonTip(5000, title, text, ToolTipIcon.None);
		}
		public string toBase64(string str)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
		}
		public string GetWindowsThemeName()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes"))
				return Path.GetFileNameWithoutExtension((key == null ? null : key.GetValue("CurrentTheme") as string) ?? "");
		}
		// Shows the page once it has loaded, unless started at login.
		public void Reveal()
		{
			if (InvokeRequired)
				BeginInvoke(new Action(Reveal));
			else if (!login)
			{
				setVisible(true);
				Activate();
			}
		}

		public object getSettings()
		{
			return FileSystem.Has(settingsPath) ? javascript.fromJSON(FileSystem.Read(settingsPath)) : new Dictionary<string, object>();
		}
		public void setSettings(string settings)
		{
			FileSystem.Write(settings, settingsPath);
		}
		public object getIdentifiers()
		{
			return new Dictionary<string, object> { { "system", FingerPrint.System() }, { "user", FingerPrint.User() } };
		}
		public bool isFirstLaunch()
		{
			return firstLaunch;
		}

		public void CloseMenu()
		{
			menu.PerformActionForKeys(Keys.Escape);
		}
		public void setVisible(bool mode)
		{
			Visible = mode;
		}
		public bool isVisible()
		{
			return Visible;
		}
		public void setURLEventsEnabled(bool mode)
		{
			urlEventsEnabled = mode;
		}

		public void setStatusItemEnabled(bool mode)
		{
			statusItemEnabled = mode;
			setStatusItemVisible(statusItemVisible);
		}
		public void setStatusItemVisible(bool mode)
		{
			statusItemVisible = mode;
			statusItem.Visible = statusItemEnabled && statusItemVisible;
		}
		public void setStatusItemImage(string name)
		{
			statusItem.Icon = new Icon(FileSystem.PathToApplicationResFolder(name));
		}
	}
}
