using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VALSANO.UI;
using Xunit;

namespace VALSANO.Tests
{
	// Against a server on this machine, which the program's API and IP settings point at.
	[Collection("App")]
	public class NetworkTests : AppTest, IDisposable
	{
		private readonly HttpListener server = new HttpListener();
		private readonly string address;

		public NetworkTests(App app) : base(app)
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			server.Prefixes.Add(address);
			server.Start();
			server.BeginGetContext(Serve, null);
			Environment.SetEnvironmentVariable("VALSANO_API", address + "api/");
			Environment.SetEnvironmentVariable("VALSANO_IP_SERVICE", address + "ip");
		}
		private void Serve(IAsyncResult result)
		{
			HttpListenerContext context;
			try { context = server.EndGetContext(result); } catch (Exception) { return; }
			server.BeginGetContext(Serve, null);
			string path = context.Request.Url.AbsolutePath;
			byte[] body = Encoding.ASCII.GetBytes(path == "/ip" ? "<body>Current IP Address: 127.0.0.1</body>" : new string('x', 200000));
			if (path.StartsWith("/file"))
				context.Response.AddHeader("Content-Disposition", "attachment; filename=\"remote.bin\"");
			context.Response.StatusCode = path.EndsWith("missing") ? 404 : 200;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
		public void Dispose()
		{
			server.Close();
		}

		[Fact]
		public void DownloadsFromTheApiWithProgress()
		{
			Assert.True(js.download("_data", 7, "d"));
			app.Page("onDownloadProgress(7,");
			Assert.Contains(new string('x', 200000), app.Page("onDownload(7,200,"));
			js.download("_missing", 8, "m");
			app.Page("onDownload(8,404,null,\"m\");");
		}

		[Fact]
		public void DownloadsFilesUnderTheRemoteName()
		{
			string dir = app.In("downloads");
			js.downloadFile(address + "file", 9, dir, null, "f");
			Assert.Contains("remote.bin", app.Page("onDownload(9,"));
			Assert.Equal(200000, new FileInfo(Path.Combine(dir, "remote.bin")).Length);
			js.downloadFile(address + "file", 10, dir, "local", "g");
			app.Page("onDownload(10,");
			Assert.True(File.Exists(Path.Combine(dir, "local.bin")));
			js.downloadFile(address + "file", 11, dir, "local.txt", "h");
			Assert.Contains("\\\"path\\\":\\\"\\\"", app.Page("onDownload(11,"));
			Assert.False(File.Exists(Path.Combine(dir, "local.txt")));
		}

		[Fact]
		public void ReadsThePublicAddress()
		{
			Assert.Equal("127.0.0.1", js.getIPAddress());
			server.Stop();
			Assert.Equal("Unknown", js.getIPAddress());
		}

		[Fact]
		public void TracksTheServerFromInitialize()
		{
			js.initialize("{\"server\":\"" + address + "\"}");
			Assert.Contains("\\\"firstLaunch\\\":", app.Page("onInit("));
			app.Page("onServerReachable();");
		}

		[Fact]
		public void ProgressIsReportedByQuantisationSteps()
		{
			AsyncRequestData data = new AsyncRequestData(1, "", 10);
			Assert.False(data.needsUpdate(5));
			Assert.True(data.needsUpdate(10));
			Assert.False(data.needsUpdate(19));
			Assert.True(data.needsUpdate(35));
		}
	}
}
