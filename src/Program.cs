using System;
using System.Linq;
using System.Windows.Forms;
using VALSANO.UI;

namespace VALSANO
{
	public static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			bool login = args.Contains("-login");
			HTMLForm form = Start(login);
			ApplicationContext context = login ? new ApplicationContext() : new ApplicationContext(form);
			form.FormClosed += (s, e) => context.ExitThread();
			Application.Run(context);
			FileSystem.Worker.Stop();
		}

		// Creates the window on the page of the resource folder, with its bridge, and starts the worker
		// that runs the queued jobs and reports them to the window.
		public static HTMLForm Start(bool login)
		{
			HTMLForm form = new HTMLForm(new Uri(FileSystem.PathToApplicationResFolder("index.html")).AbsoluteUri, login);
			Thread worker = FileSystem.Worker = new Thread();
			worker.SetDelegate(form);
			worker.Init(() =>
			{
				OperatingSystem.Init();
				while (worker.GoOn)
				{
					Message msg = worker.Next();
					if (msg != null)
						worker.OnProcessing(FileSystem.Execute(msg));
				}
				OperatingSystem.Quit();
			});
			worker.Sync();
			return form;
		}
	}
}
