using System.Drawing;
using System.IO;
using VALSANO.UI;
using Xunit;

namespace VALSANO.Tests
{
	[Collection("App")]
	public class FileTests : AppTest
	{
		public FileTests(App app) : base(app) { }

		[Fact]
		public void WritesCopiesMovesAndDeletes()
		{
			string dir = app.In("basic");
			Assert.True(js.preparePath(dir + "/a/b/"));
			Assert.True(js.isDirectory(dir + "/a/b"));
			Assert.True(js.writeFile("hello", dir + "/a/one.txt"));
			Assert.Equal("hello", js.readFile(dir + "/a/one.txt"));
			Assert.True(js.copyFile(dir + "/a", dir + "/c"));
			Assert.True(js.moveFile(dir + "/c/one.txt", dir + "/c/b/two.txt"));
			Assert.False(js.hasFile(dir + "/c/one.txt"));
			Assert.Equal("hello", js.readFile(dir + "/c/b/two.txt"));
			Assert.Equal(5, js.fileSize(dir + "/c"));
			Assert.True(js.deleteFile(dir + "/c"));
			Assert.False(js.hasFile(dir + "/c"));
		}

		[Fact]
		public void ZipsUnzipsAndCaches()
		{
			string dir = app.In("zip");
			js.writeFile("zipped", dir + "/src/sub/f.txt");
			string zip = js.zipFile(dir + "/src");
			Assert.Equal(dir + "/src.zip", zip);
			Assert.Equal(dir + "/out", js.unzipFile(zip, dir + "/out"));
			Assert.Equal("zipped", js.readFile(dir + "/out/sub/f.txt"));
			string cached = js.cacheFile(dir + "/out/sub/f.txt");
			Assert.Equal(js.pathToCacheFolder("f.txt"), cached);
			Assert.Equal("zipped", File.ReadAllText(cached));
		}

		[Fact]
		public void ListsFilesByPatternAndDepth()
		{
			string dir = app.In("list");
			foreach (string f in new[] { "/a.txt", "/b.log", "/sub/c.txt", "/sub/deep/ad.txt" })
				js.writeFile("", dir + f);
			Assert.Equal(js.toJSON(new[] { dir + "/a.txt" }), js.getFiles(dir, "*.txt", 1));
			Assert.Equal(js.toJSON(new[] { dir + "/a.txt", dir + "/sub/c.txt", dir + "/sub/deep/ad.txt" }), js.getFiles(dir, "*.txt"));
			Assert.Equal(js.toJSON(new[] { dir + "/a.txt", dir + "/sub/deep/ad.txt" }), js.getFiles(dir, "a*.txt"));
			Assert.Equal(js.toJSON(new[] { dir + "/sub/c.txt" }), js.getFiles(dir, "sub/c*"));
			Assert.Equal(js.toJSON(new[] { dir + "/sub/" }), js.getDirectories(dir));
			Assert.Equal("[]", js.getFiles(dir + "/none"));
		}

		[Fact]
		public void FingerprintsFilesAndPaths()
		{
			string dir = app.In("prints");
			js.writeFile("abc", dir + "/abc.txt");
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", js.fingerprintFile(dir + "/abc.txt"));
			js.fingerprintPaths(js.toJSON(new[] { dir }));
			Assert.Equal("onFingerPrinting(" + js.toJSON(dir + "/abc.txt") + ",\"900150983cd24fb0d6963f7d28e17f72\");", app.Page("onFingerPrinting("));
		}

		[Fact]
		public void QueuedFileJobsReportToThePage()
		{
			string dir = app.In("async");
			js.writeFile("x", dir + "/one.txt");
			js.copyFilesAsync(js.toJSON(new[] { dir + "/one.txt", dir + "/two.txt", dir + "/none", dir + "/three.txt" }), "copy");
			Assert.Contains("\\\"answer\\\":[\\\"OK\\\",\\\"NO\\\"]", app.Page("onFileOperation("));
			js.moveFilesAsync(js.toJSON(new[] { dir + "/two.txt", dir + "/moved.txt" }), "move");
			Assert.Contains("\\\"userData\\\":\\\"move\\\",\\\"answer\\\":[\\\"OK\\\"]", app.Page("onFileOperation("));
			Assert.True(js.hasFile(dir + "/moved.txt"));
			js.zipFile(dir + "/moved.txt");
			js.unzipFileAsync(js.toJSON(new[] { dir + "/moved.txt.zip", dir + "/unzipped" }), "unzip");
			js.cacheFilesAsync(js.toJSON(new[] { dir + "/one.txt", "queued.txt" }), "cache");
			js.writeFileAsync("w", dir + "/written.txt");
			js.deleteFilesAsync(js.toJSON(new[] { dir + "/one.txt" }), "delete");
			Assert.Contains("\\\"cmd\\\":9", app.Page("onFileOperation("));
			Assert.Contains("\\\"cmd\\\":11", app.Page("onFileOperation("));
			Assert.Contains("\\\"cmd\\\":6", app.Page("onFileOperation("));
			Assert.Equal("x", js.readFile(dir + "/unzipped/moved.txt"));
			Assert.Equal("x", js.readFile(js.pathToCacheFolder("queued.txt")));
			Assert.False(js.hasFile(dir + "/one.txt"));
			Assert.Equal("w", js.readFile(dir + "/written.txt"));
		}

		[Fact]
		public void ExtractsTheProgramIcon()
		{
			string dst = app.In("icons/program");
			Assert.True(js.extractIcon(typeof(Program).Assembly.Location, dst));
			using (Bitmap png = new Bitmap(dst + ".png"))
				Assert.Equal(48, png.Width);
		}
	}
}
