using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using VALSANO.UI;
using Xunit;

namespace VALSANO.Tests
{
	[Collection("App")]
	public class WindowTests : AppTest
	{
		public WindowTests(App app) : base(app) { }
		private static void WaitFor(System.Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); ++i)
				System.Threading.Thread.Sleep(50);
			Assert.True(condition());
		}

		[Fact]
		public void StartsOnTheResourcePageWithTheBridge()
		{
			Assert.EndsWith("/res/index.html", app.Form.browser.Text);
			Assert.Same(js, app.Form.browser.JavascriptObjectRepository.Objects["bridge"]);
			Assert.True(FileSystem.Worker.worker.IsAlive);
			Assert.True(js.isWindowVisible());
		}

		[Fact]
		public void HidesAndShowsTheWindow()
		{
			js.hideWindow();
			WaitFor(() => !js.isWindowVisible());
			js.showWindow();
			WaitFor(() => js.isWindowVisible());
		}

		[Fact]
		public void ShortcutsRunMenuItems()
		{
			bool shortcut = false;
			IKeyboardHandler keyboard = app.Form.browser.KeyboardHandler;
			Assert.True(keyboard.OnPreKeyEvent(null, null, KeyType.RawKeyDown, (int)Keys.Oemcomma, 0, CefEventFlags.ControlDown, false, ref shortcut));
			Assert.True(shortcut);
			app.Page("openPreferences();");
			Assert.False(keyboard.OnPreKeyEvent(null, null, KeyType.RawKeyDown, (int)Keys.Oemcomma, 0, CefEventFlags.ShiftDown, false, ref shortcut));
			Assert.False(keyboard.OnPreKeyEvent(null, null, KeyType.KeyUp, (int)Keys.Q, 0, CefEventFlags.ControlDown, false, ref shortcut));
		}

		private class Drop : IDragData
		{
			public IList<string> FileNames { get; } = new List<string> { "/a/one.txt", "/b" };
		}
		[Fact]
		public void DroppedFilesGoToThePage()
		{
			Assert.False(app.Form.browser.DragHandler.OnDragEnter(null, null, new Drop(), CefSharp.Enums.DragOperationsMask.Every));
			app.Page("onDrop([\"/a/one.txt\",\"/b\"]);");
		}

		[Fact]
		public void StatusItemAndNotification()
		{
			app.Form.Invoke(new MethodInvoker(() =>
			{
				js.setStatusItemEnabled(true);
				js.setStatusItemImage("icon.ico");
				js.setStatusItemVisible(true);
				js.notify("Title", "Text", "data");
				js.setStatusItemEnabled(false);
			}));
		}

		[Fact]
		public void SettingsAreKeptAcrossStarts()
		{
			js.storeSettings("{\"volume\":3}");
			HTMLForm next = new HTMLForm("about:blank");
			next.javascript.initialize("{}");
			Assert.Contains("\\\"settings\\\":{\\\"volume\\\":3}", next.browser.Scripts[0]);
			Assert.Contains("\\\"firstLaunch\\\":false", next.browser.Scripts[0]);
			next.Dispose();
			new JavaScript(app.Form); // the network reports to the last bridge made: back to the program's window
		}

		[Fact]
		public void RegistryAndLoginItem()
		{
			js.writeRegistry(@"Software\VALSANO\Test", "key", "value", true);
			Assert.Equal("value", js.readRegistry(@"Software\VALSANO\Test", "key", true));
			js.deleteRegistry(@"Software\VALSANO", "Test", true);
			Assert.Equal("", js.readRegistry(@"Software\VALSANO\Test", "key", true));
			js.makeLoginItem(true);
			Assert.True(LoginLauncher.willLaunchAtLogin());
			js.makeLoginItem(false);
			Assert.False(LoginLauncher.willLaunchAtLogin());
		}
	}
}
