using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using VALSANO.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALSANO.Tests
{
	// The program as Main starts it: window, bridge and worker, with the window's message loop on its own thread.
	public class App : IDisposable
	{
		public HTMLForm Form;
		public JavaScript Bridge;
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "valsano-tests-" + Guid.NewGuid().ToString("N"));

		public App()
		{
			Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"); // present on every Windows
			ManualResetEvent shown = new ManualResetEvent(false);
			System.Threading.Thread ui = new System.Threading.Thread(() =>
			{
				Form = Program.Start(false);
				Form.Shown += (s, e) => shown.Set();
				Application.Run(Form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			shown.WaitOne(20000);
			Bridge = Form.javascript;
			Bridge.setLoaded();
		}

		// Waits for the program to run a script on the page that starts with call, and returns it.
		public string Page(string call)
		{
			for (int i = 0; i < 200; ++i)
			{
				lock (Form.browser.Scripts)
				{
					string script = Form.browser.Scripts.FirstOrDefault(s => s.StartsWith(call));
					if (script != null)
					{
						Form.browser.Scripts.Remove(script);
						return script;
					}
				}
				System.Threading.Thread.Sleep(50);
			}
			throw new TimeoutException("the page was not called: " + call);
		}
		public string In(string name)
		{
			return System.IO.Path.Combine(Dir, name);
		}

		public void Dispose()
		{
			Form.Invoke(new Action(Form.Close));
			FileSystem.Worker.Stop();
			if (Directory.Exists(Dir))
				Directory.Delete(Dir, true);
		}
	}

	public abstract class AppTest
	{
		protected readonly App app;
		protected readonly JavaScript js;
		protected AppTest(App app)
		{
			this.app = app;
			js = app.Bridge;
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<App> { }
}
