using System.Diagnostics;
using System.IO;
using VALSANO.UI;
using Xunit;

namespace VALSANO.Tests
{
	[Collection("App")]
	public class CommandTests : AppTest
	{
		public CommandTests(App app) : base(app) { }

		[Fact]
		public void RunsCommandsDirectAndQueued()
		{
			Assert.Equal("{\"code\":0,\"text\":\"a b\\n\"}", js.runCommand("/bin/echo", "[\"a\",\"b\"]", false, 0, ""));
			Assert.Equal("", js.runCommand("/bin/sh", "[\"-c\",\"echo out; exit 3\"]", false, 0, "job"));
			Assert.Equal("onRunCommand(3,\"out\\n\",\"job\");", app.Page("onRunCommand("));
		}

		[Fact]
		public void CommandOverItsTimeoutAnswersMinusOne()
		{
			Assert.Equal("{\"code\":-1,\"text\":\"\"}", js.runCommand("/bin/sleep", "[\"5\"]", false, 0.2f, ""));
		}

		[Fact]
		public void RunsOwnCommandFromResources()
		{
			string tool = Path.Combine(FileSystem.ResPath, "bin", "tool.sh");
			js.writeFile("#!/bin/sh\necho own $1\n", tool);
			Process.Start("chmod", "+x " + tool).WaitForExit();
			Assert.Equal("{\"code\":0,\"text\":\"own x\\n\"}", js.runOwnCommand("tool.sh", "[\"x\"]", false, 0, "", "1"));
		}

		[Fact]
		public void FindsRunningProcessPath()
		{
			using (Process sleep = Process.Start("sleep", "5"))
			{
				// The new process takes its name and path only once it has loaded sleep.
				for (int i = 0; i < 100 && !js.isRunning("sleep").EndsWith("/sleep"); ++i)
					System.Threading.Thread.Sleep(50);
				Assert.EndsWith("/sleep", js.isRunning("sleep"));
				sleep.Kill();
			}
			Assert.Equal("", js.isRunning("no-such-process"));
		}

		[Fact]
		public void EncryptsAndDecrypts()
		{
			string secret = js.encrypt("secret");
			Assert.NotEqual("secret", secret);
			Assert.Equal("secret", js.decrypt(secret));
			Assert.Equal("secret", js.decrypt(js.encrypt("secret", true), true));
			Assert.Null(js.decrypt(secret.Substring(4)));
		}

		[Fact]
		public void ConvertsJSON()
		{
			Assert.Equal("{\"a\":[1,\"b\"]}", js.toJSON(js.fromJSON("{\"a\":[1,\"b\"]}")));
		}
	}
}
