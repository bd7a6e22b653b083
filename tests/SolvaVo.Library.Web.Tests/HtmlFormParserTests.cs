/*
 * Checks that HtmlFormParser, given a page as a string, finds only the forms in the body that sit
 * outside script, style and HTML comments, and reads their inputs, radios and selects in document
 * order. Each test builds a parser through Parse and then asserts on its forms, looked up by index
 * or by name. Strict mode is the default, and one test sets tolerant mode to show it keeping forms
 * that strict parsing drops.
 */
using System;
using System.Linq;
using Xunit;

namespace SolvaVo.Library.Web.Tests
{
	public class HtmlFormParserTests
	{
		/// <summary>
		/// Three decoy forms sit in head: inside a script string, a style comment and an HTML
		/// comment. Only the two body forms should count. The login form mixes every input kind
		/// with a radio group and a select.
		/// </summary>
		const string Page =
			"<html><head>\n" +
			"<script>var s = \"<form name='inscript'><input type='text' name='x'></form>\";</script>\n" +
			"<style>/* <form name=\"instyle\"><input type=\"text\" name=\"y\"></form> */</style>\n" +
			"<!-- <form name=\"incomment\"><input type=\"text\" name=\"z\"></form> -->\n" +
			"</head><body>\n" +
			"<form name=\"login\" id=\"f1\" method=\"post\">\n" +
			"<input type=\"text\" name=\"user\" value=\"u1\">\n" +
			"<input type=\"hidden\" name=\"token\" value=\"t1\">\n" +
			"<input type=\"password\" name=\"pw\" value=\"p1\"><input type=\"checkbox\" name=\"keep\" value=\"y\">\n" +
			"<input type=\"submit\" name=\"go\" value=\"Go\">\n" +
			"<input type=\"radio\" name=\"r\" value=\"a\"><input type=\"radio\" name=\"r\" value=\"b\">\n" +
			"<select name=\"s\"><option value=\"1\">One</option><option value=\"2\">Two</option></select>\n" +
			"</form>\n" +
			"<form name=\"search\"><input type=\"text\" name=\"q\" value=\"\"></form>\n" +
			"</body></html>";

		/// <summary>
		/// The constructor takes the page by ref. The tolerant flag defaults to false, so tests
		/// parse strictly unless they ask otherwise.
		/// </summary>
		static HtmlFormParser Parse(string html, bool tolerant = false)
		{
			return new HtmlFormParser(ref html, tolerant);
		}

		[Fact]
		public void ReadsOnlyTheRealFormsWithTheirInputsRadiosAndSelects()
		{
			HtmlFormParser parser = Parse(Page);

			Assert.Equal(2, parser.FormCount);
			Assert.Equal(new[] { "login", "search" }, parser.Select(f => f.Name));

			HtmlForm login = parser["login"];
			Assert.Equal("f1", login.ID);
			Assert.Equal(new[] { "user=u1", "token=t1", "pw=p1", "keep=y", "go=Go" }, login.InputElements.Select(i => i.Name + "=" + i.Value));
			// The submit input is still listed with its value, but its type is expected as
			// Unknown.
			Assert.Equal(
				new[] { HtmlInputType.Text, HtmlInputType.Hidden, HtmlInputType.Password, HtmlInputType.CheckBox, HtmlInputType.Unknown },
				login.InputElements.Select(i => i.TheInputType));
			// The two radio inputs named r merge into one radio element that holds both values in
			// page order.
			Assert.Equal("r", Assert.Single(login.RadioElements).Name);
			Assert.Equal(new[] { "a", "b" }, login.RadioElements[0].Values);
			HtmlSelect select = Assert.Single(login.SelectElements);
			Assert.Equal("s", select.Name);
			Assert.Equal(new[] { "1:One", "2:Two" }, select.Options.Select(o => o.Value + ":" + o.Text));

			Assert.Equal("search", parser[1].Name);
			Assert.Equal("q", Assert.Single(parser[1].InputElements).Name);
		}

		// A quote inside a script comment opens no string, and "</" still ends a line comment.
		[Theory]
		[InlineData("/* 2 * 3 isn't 6 */\nvar a;")]
		[InlineData("// it's one\nvar a;")]
		[InlineData("var a; // it's one")]
		public void ScriptCommentsDoNotHideTheFormsAfterThem(string script)
		{
			HtmlFormParser parser = Parse("<html><body><script>" + script + "</script><form name=\"f\"><input type=\"text\" name=\"a\"></form></body></html>");

			Assert.Equal("a", Assert.Single(Assert.Single(parser).InputElements).Name);
		}

		[Fact]
		public void ReadsOptionsWhoseEndTagsAreOmitted()
		{
			// The first option has no end tag, so its text must stop at the next <option> to give
			// "One".
			HtmlFormParser parser = Parse("<html><body><form name=\"f\"><select name=\"s\"><option value=\"1\">One<option value=\"2\">Two</select></form></body></html>");

			Assert.Equal(new[] { "1:One", "2:Two" }, parser[0].SelectElements[0].Options.Select(o => o.Value + ":" + o.Text));
		}

		[Fact]
		public void KeepsUnclosedFormsAndFormsOutsideBodyOnlyWhenTolerant()
		{
			// One form lies in head, and the body form has no </form> before </body>.
			string html =
				"<html><head><form name=\"outside\"><input type=\"text\" name=\"a\" value=\"1\"></form></head>" +
				"<body><form name=\"open\"><input type=\"text\" name=\"b\" value=\"2\"></body></html>";

			// Strict parsing drops both forms.
			Assert.Equal(0, Parse(html).FormCount);

			HtmlFormParser tolerant = Parse(html, true);
			Assert.Equal(new[] { "outside", "open" }, tolerant.Select(f => f.Name));
			// Indexing InputElements by name returns the value string itself.
			Assert.Equal("2", tolerant["open"].InputElements["b"]);
		}

		[Fact]
		public void IndexPastTheEndThrowsAndUnknownNameGivesAnEmptyForm()
		{
			HtmlFormParser parser = Parse(Page);

			// Page has two forms, so index 2 is past the end, and the message gives the valid
			// range 0 to 1.
			ArgumentOutOfRangeException ex = Assert.Throws<ArgumentOutOfRangeException>(() => parser[2]);
			Assert.Contains("index should be 0 to 1", ex.Message);

			// An unknown name gives a form whose Name and InputElements are null rather than
			// throwing, so callers must check before using it.
			HtmlForm unknown = parser["nothere"];
			Assert.Null(unknown.Name);
			Assert.Null(unknown.InputElements);
		}

		[Fact]
		public void SettingAnInputByNameKeepsTheOrderAndIgnoresUnknownNames()
		{
			HtmlInputCollection inputs = Parse(Page)["login"].InputElements;

			// Setting by name changes the value in place; an unknown name adds nothing and does
			// not throw.
			inputs["user"] = "me";
			inputs["nothere"] = "x";

			Assert.Equal(new[] { "user=me", "token=t1", "pw=p1", "keep=y", "go=Go" }, inputs.Select(i => i.Name + "=" + i.Value));
		}
	}
}
