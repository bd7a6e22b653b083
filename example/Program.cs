// The library's example: dotnet run --project example -- <site url> <user id> <file to upload>
using System;
using System.IO;
using System.Text;
using SolvaVo.Library.Web;

class Program
{
	static void Main(string[] args)
	{
		// Paths are appended directly to site, so the URL given must end with a slash.
		string site = args[0];
		// Registers the code-page encodings, which .NET Core lacks by default, before any page is
		// read.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		// Open the login page and read its forms.
		SWebAgent agent = new SWebAgent(site + "login.html");
		string html = agent.SendRequestAndReadAllHtml();
		HtmlFormParser parser = new HtmlFormParser();
		// TolerateStupidity is left off, so only forms inside a body under an html element are
		// found.
		parser.Parse(ref html);

		foreach (HtmlForm form in parser)
		{
			Console.WriteLine("Form " + form);
			foreach (HtmlInput input in form.InputElements)
				Console.WriteLine("  " + input);
			foreach (HtmlRadio radio in form.RadioElements)
				Console.WriteLine("  " + radio);
			foreach (HtmlSelect select in form.SelectElements)
				Console.WriteLine("  Select " + select + ": " + string.Join(", ", select.Options));
		}

		// Fill in the login form and post it.
		HtmlForm login = parser["login"];
		string textInput = null;
		// When several text inputs exist, the name of the last one is kept.
		foreach (HtmlInput input in login.InputElements)
			if (input.TheInputType == HtmlInputType.Text)
				textInput = input.Name;
		login.InputElements[textInput] = args[1];

		StringPost post = new StringPost();
		post.AddItemRange(login.InputElements);
		// Index 0 assumes the login form has at least one radio group and one select; indexing
		// into an empty list throws.
		post.AddItem(login.RadioElements[0], 0);
		post.AddItem(login.SelectElements[0], 0);
		// The same agent is reused for every request that follows.
		agent.GoToNext(site + "login");
		agent.ThePostHandler = post;
		Console.WriteLine();
		Console.WriteLine(agent.SendRequestAndReadAllHtml());

		// Upload a file beside one field.
		MultipartPost upload = new MultipartPost();
		upload.AddItem("title", "example upload");
		upload.AddFileItem("file", args[2], "application/octet-stream");
		agent.GoToNext(site + "upload");
		agent.ThePostHandler = upload;
		Console.WriteLine();
		Console.WriteLine(agent.SendRequestAndReadAllHtml());

		// Download an attachment.
		agent.GoToNext(site + "notice.txt");
		AttatchmentInfo notice = agent.SendRequestAndDownloadFile();
		// Disposing the reader also disposes the attachment stream.
		using (StreamReader reader = new StreamReader(notice.AttatchmentStream))
		{
			Console.WriteLine();
			Console.WriteLine("Downloaded " + notice.Filename + ", " + notice.FileSize + " bytes:");
			Console.WriteLine(reader.ReadToEnd());
		}
	}
}
