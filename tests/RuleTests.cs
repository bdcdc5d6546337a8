using System.Collections.Generic;
using System.Web.Script.Serialization;
using Xunit;

namespace VALSANO.Tests
{
	[Collection("App")]
	public class RuleTests : AppTest
	{
		public RuleTests(App app) : base(app) { }

		[Fact]
		public void MessageAnswersAndJSON()
		{
			Message msg = new FileCopyMessage(new[] { "a", " " }, "user");
			Assert.Equal("", msg.Data[1]);
			Assert.False(msg.Check());
			msg.AppendAnswer(false);
			msg.AppendAnswer(true);
			Assert.True(msg.Check());
			Assert.Equal("OK", msg.GetAnswer(1));
			Assert.Null(msg.GetAnswer(2));
			var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(msg.GetJSON());
			Assert.Equal(7, json["cmd"]);
			Assert.Equal("user", json["userData"]);
			Assert.Equal(new object[] { "NO", "OK" }, json["answer"]);
			Assert.Equal(new object[] { "a", "" }, json["data"]);
			Assert.Equal("{\"cmd\":12,\"userData\":{},\"answer\":[],\"data\":[\"x\",\"y\"]}", new FileWriteMessage("x", "y").GetJSON());
		}

		[Fact]
		public void ProcessWaitsForTheWorkersAnswerAndDoesNotReportIt()
		{
			string path = app.In("processed.txt");
			Message msg = FileSystem.Worker.Process(new FileWriteMessage("done", path));
			Assert.Equal("OK", msg.GetAnswer());
			Assert.Equal("done", FileSystem.Read(path));
			FileSystem.Worker.Process(new FileDeleteMessage(new[] { path }, "reported?"));
			Assert.False(FileSystem.Has(path));
			lock (app.Form.browser.Scripts)
				Assert.DoesNotContain(app.Form.browser.Scripts, s => s.Contains("reported?"));
		}
	}
}
