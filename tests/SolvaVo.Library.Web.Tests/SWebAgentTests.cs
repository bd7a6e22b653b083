/*
 * Runs SWebAgent against the in-process site from SiteFixture, which serves files under www and
 * echoes every other request back as its request line, headers, a blank line and the body bytes.
 * Assertions on that echo check the method, Content-Type, Cookie and Referer headers, and the
 * exact bodies written by StringPost and MultipartPost. Send is the shared route: it sets the
 * target with GoToNext, sets the post handler and reads the reply. A null post is sent as a GET,
 * as the proxy test shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace SolvaVo.Library.Web.Tests
{
	public class SWebAgentTests : IClassFixture<SiteFixture>
	{
		/// <summary>
		/// The multipart tests expect this boundary literally, both in Content-Type and between the
		/// parts.
		/// </summary>
		const string Boundary = "---------------------------7d73502dc011e";
		/// <summary>
		/// The fixture's URL ends in a slash, so page names append directly.
		/// </summary>
		readonly string Site;

		public SWebAgentTests(SiteFixture site)
		{
			Site = site.Url;
		}

		static string WwwFile(string name)
		{
			return Path.Combine(AppContext.BaseDirectory, "www", name);
		}

		static string Send(SWebAgent agent, string url, IPost post)
		{
			agent.GoToNext(url);
			agent.ThePostHandler = post;
			return agent.SendRequestAndReadAllHtml();
		}

		// The site answers in gzip for the default Accept-Encoding, else in deflate, else plain.
		[Theory]
		[InlineData(null)]
		[InlineData("deflate")]
		[InlineData("identity")]
		public void FetchesAPageWhateverItsContentEncoding(string acceptEncoding)
		{
			SWebAgent agent = new SWebAgent();
			if (acceptEncoding != null)
				agent.AcceptEncoding = acceptEncoding;
			agent.GoToNext(Site + "login.html");

			string html = agent.SendRequestAndReadAllHtml();

			// The page only matches the file if the agent undid whichever compression the site
			// chose.
			Assert.Equal(File.ReadAllText(WwwFile("login.html")), html);
		}

		[Fact]
		public void PostsAParsedFormWithTheSessionCookie()
		{
			// Passing the URL to the constructor sets the first target without GoToNext. This
			// first fetch also receives the page cookie.
			SWebAgent agent = new SWebAgent(Site + "login.html");
			string html = agent.SendRequestAndReadAllHtml();
			HtmlForm login = new HtmlFormParser(ref html, false)["login"];
			// AddItemRange URL-encodes values, so the space is expected as "kim+lee".
			login.InputElements["userid"] = "kim lee";

			StringPost post = new StringPost();
			post.AddItemRange(login.InputElements);
			// Index 1 picks the second radio value and the second select option.
			post.AddItem(login.RadioElements[0], 1);
			post.AddItem(login.SelectElements[0], 1);
			// An empty name is ignored by AddItem, so neither "&" nor "dropped" reaches the body.
			post.AddItem("", "dropped");
			string echo = Send(agent, Site + "login", post);

			Assert.StartsWith("POST /login\r\n", echo);
			Assert.Contains("\r\nContent-Type: application/x-www-form-urlencoded\r\n", echo);
			// The cookie comes from the Set-Cookie header on login.html. The Referer is the page
			// fetched before.
			Assert.Contains("\r\nCookie: page=login.html\r\n", echo);
			Assert.Contains("\r\nReferer: " + Site + "login.html\r\n", echo);
			// A field with no value still appears, as "passwd=".
			Assert.EndsWith("\r\n\r\nuserid=kim+lee&token=a1b2c3&passwd=&remember=yes&go=Log+in&lang=en&site=mobile", echo);
		}

		[Fact]
		public void PostsJsonModeAndRefusesToSwitchModeOnceItemsExist()
		{
			StringPost post = new StringPost();
			// UseJSon must be set while the buffer is empty, and setting it writes "jsondata={" at
			// once.
			post.UseJSon = true;
			post.AddItem("a", "1");
			post.AddItem("b", "x y");

			// Once items exist, switching mode throws and the buffer stays in JSON form.
			Assert.Throws<InvalidOperationException>(() => post.UseJSon = false);
			string echo = Send(new SWebAgent(), Site + "json", post);
			// The first item gets no comma after "{", later items get one, and values are still
			// URL-encoded inside their quotes. WriteToRequestStream adds the closing brace and the
			// fixed suffix.
			Assert.EndsWith("\r\n\r\njsondata={\"a\":\"1\",\"b\":\"x+y\"}&_=0.856358549557", echo);
		}

		[Fact]
		public void UploadsFieldsAndFilesAsMultipart()
		{
			string textFile = Path.GetTempFileName();
			string binaryFile = Path.GetTempFileName();
			// The bytes run 255 down to 0, so every byte value appears, and any text decoding on
			// the way would alter some of them.
			byte[] binary = new byte[256];
			for (int i = 0; i < binary.Length; i++)
				binary[i] = (byte)(255 - i);
			File.WriteAllText(textFile, "line one\r\nline two");
			File.WriteAllBytes(binaryFile, binary);

			MultipartPost post = new MultipartPost();
			post.AddItem("title", "hello");
			post.AddFileItem("doc", textFile, "text/plain");
			post.AddFileItem("data", binaryFile, "application/octet-stream");
			// Latin-1 maps every byte to one char, so the echo's bytes can be compared.
			string echo = Send(new SWebAgent(Encoding.Latin1), Site + "upload", post);

			// The expected header has no space after the semicolon.
			Assert.Contains("\r\nContent-Type: multipart/form-data;boundary=" + Boundary + "\r\n", echo);
			// Each part has a boundary line and a Content-Disposition line. File parts add the
			// full path as filename and a Content-Type line. Then come a blank line, the content
			// and CRLF. The closing boundary ends in "--".
			Assert.EndsWith(
				"\r\n\r\n--" + Boundary + "\r\nContent-Disposition: form-data; name=\"title\"\r\n\r\nhello\r\n" +
				"--" + Boundary + "\r\nContent-Disposition: form-data; name=\"doc\"; filename=\"" + textFile + "\"\r\n" +
				"Content-Type: text/plain\r\n\r\nline one\r\nline two\r\n" +
				"--" + Boundary + "\r\nContent-Disposition: form-data; name=\"data\"; filename=\"" + binaryFile + "\"\r\n" +
				"Content-Type: application/octet-stream\r\n\r\n" + Encoding.Latin1.GetString(binary) + "\r\n" +
				"--" + Boundary + "--\r\n", echo);

			File.Delete(textFile);
			File.Delete(binaryFile);
		}

		[Fact]
		public void UploadsAndReadsKoreanInEucKr()
		{
			// One ASCII letter first, so a two-byte character straddles the file's 1024-byte chunks.
			string text = "a" + string.Concat(Enumerable.Repeat("홍길동", 200));
			string textFile = Path.GetTempFileName();
			File.WriteAllBytes(textFile, Encoding.GetEncoding("euc-kr").GetBytes(text));
			// The post and the agent both use euc-kr, so Korean written into the body and echoed
			// back decodes to the same text.
			MultipartPost post = new MultipartPost("euc-kr");
			post.AddItem("name", "홍길동");
			post.AddFileItem("doc", textFile, "text/plain");

			SWebAgent agent = new SWebAgent(Site + "upload", "euc-kr");
			agent.ThePostHandler = post;
			string echo = agent.SendRequestAndReadAllHtml();

			Assert.Contains("name=\"name\"\r\n\r\n홍길동\r\n", echo);
			// The whole file text must survive, including the character split across the chunk
			// boundary.
			Assert.Contains("Content-Type: text/plain\r\n\r\n" + text + "\r\n", echo);
			File.Delete(textFile);
		}

		[Fact]
		public void DownloadsAnAttachmentAndReportsNoneForAPage()
		{
			SWebAgent agent = new SWebAgent(Site + "notice.txt");
			// notice.txt is not .html, so the site sends it with Content-Disposition and
			// Content-Length, and the agent reports the name and size from these.
			AttatchmentInfo ai = agent.SendRequestAndDownloadFile();
			MemoryStream got = new MemoryStream();
			ai.AttatchmentStream.CopyTo(got);
			// The caller owns AttatchmentStream and closes it.
			ai.AttatchmentStream.Close();

			byte[] expected = File.ReadAllBytes(WwwFile("notice.txt"));
			Assert.Equal("notice.txt", ai.Filename);
			Assert.Equal(expected.Length, ai.FileSize);
			Assert.Equal(expected, got.ToArray());

			agent.GoToNext(Site + "login.html");
			// An HTML page has no attachment header. The result is then an empty filename, a size
			// of -1 and a null stream, rather than an exception.
			AttatchmentInfo none = agent.SendRequestAndDownloadFile();
			Assert.Equal("", none.Filename);
			Assert.Equal(-1, none.FileSize);
			Assert.Null(none.AttatchmentStream);
		}

		[Fact]
		public void KeepsTheSessionCookieUntilCleared()
		{
			SWebAgent agent = new SWebAgent(Site + "login.html");
			// The body is discarded, but the cookie from this response stays in the agent.
			agent.SendRequestAndClose();

			Assert.Contains("\r\nCookie: page=login.html\r\n", Send(agent, Site + "echo", null));

			agent.ClearCookies();
			// After ClearCookies no Cookie header is sent at all.
			Assert.DoesNotContain("Cookie:", Send(agent, Site + "echo", null));
		}

		[Fact]
		public void GoesThroughTheProxy()
		{
			SWebAgent agent = new SWebAgent();
			// The proxy is the site itself. A proxied request puts the absolute URL in its request
			// line, and the echo shows it.
			agent.TheProxy = new WebProxy(Site);

			Assert.StartsWith("GET " + Site + "via-proxy\r\n", Send(agent, Site + "via-proxy", null));
		}

		[Fact]
		public void SendingBeforeAnyGoToNextThrows()
		{
			// No target has been set, so sending throws ApplicationException.
			Assert.Throws<ApplicationException>(() => new SWebAgent().SendRequestAndReadAllHtml());
		}
	}
}
