using System;
using System.Net;
using System.IO;
using System.Text;

namespace SolvaVo.Library.Web
{
	/// <summary>
	/// 멀티파트폼 형식으로 전송할 요청을 생성합니다.
	/// </summary>
	public class MultipartPost : IPost
	{
		MemoryStream Buffer;
		Encoding TheEncoding;

		/// <summary>
		/// 요청의 길이를 확인합니다.
		/// </summary>
		public int Length
		{
			// The length includes the closing boundary only after WriteToRequestStream has
			// appended it.
			get { return (int)this.Buffer.Length; }
		}

		/// <summary>
		/// 요청을 인코딩된 원본 문자열로 확인합니다.
		/// </summary>
		public string RawString
		{
			get
			{
				return TheEncoding.GetString(Buffer.ToArray());
			}
		}

		/// <summary>
		/// The boundary is fixed, so a field value or file that holds this text would split the
		/// body wrongly.
		/// </summary>
		private string Boundary = @"---------------------------7d73502dc011e";

		/// <summary>
		/// 멀티파트폼 포스트 요청을 생성합니다.
		/// </summary>
		/// <param name="enc"></param>
		public MultipartPost(Encoding enc)
		{
			TheEncoding = enc;
			Buffer = new MemoryStream();
		}

		/// <summary>
		/// 멀티파트폼 포스트 요청을 생성합니다.
		/// </summary>
		/// <param name="encodingName">인코딩이름. 예를 들어 euc-kr</param>
		public MultipartPost(string encodingName)
		{
			TheEncoding = Encoding.GetEncoding(encodingName);
			Buffer = new MemoryStream();
		}

		/// <summary>
		/// 멀티파트폼 포스트 요청을 생성합니다.
		/// </summary>
		public MultipartPost()
		{
			TheEncoding = Encoding.UTF8;
			Buffer = new MemoryStream();
		}

		/// <summary>
		/// 요청에 HTML 인풋 컨트롤 컬렉션을 추가합니다.
		/// </summary>
		/// <param name="inputs">HtmlInputCollection</param>
		public void AddItemRange(HtmlInputCollection inputs)
		{
			foreach (HtmlInput input in inputs)
			{
				this.AddItem(input.Name, input.Value, true);
			}
		}

		/// <summary>
		/// 요청을 값 없는 아이템으로 추가합니다.
		/// </summary>
		/// <param name="name">아이템이름</param>
		public void AddItem(string name)
		{
			// With a null value StringBuilder appends nothing, so the part is sent with an empty
			// body.
			this.AddItem(name, null, false);
		}

		/// <summary>
		/// HTML 인풋 컨트롤을 요청에 추가합니다.
		/// </summary>
		/// <param name="input">HtmlInput</param>
		public void AddItem(HtmlInput input)
		{
			this.AddItem(input.Name, input.Value, true);
		}

		/// <summary>
		/// 선택된 옵션을 반영하여 HTML 셀렉트 컨트롤을 추가합니다.
		/// </summary>
		/// <param name="sel">셀렉트 컨트롤</param>
		/// <param name="selectedOption">인덱스</param>
		public void AddItem(HtmlSelect sel, int selectedOption)
		{
			this.AddItem(sel.Name, sel.Options[selectedOption].Value, true);
		}

		/// <summary>
		/// 선택된 인덱스를 반영하여 HTML 라디오 컨트롤을 추가합니다.
		/// </summary>
		/// <param name="radio">HtmlRadio</param>
		/// <param name="selectedIndex">선택된 인덱스</param>
		public void AddItem(HtmlRadio radio, int selectedIndex)
		{
			this.AddItem(radio.Name, radio.Values[selectedIndex], true);
		}

		/// <summary>
		/// 값과 이름 쌍이 연결되도록 추가합니다.
		/// </summary>
		/// <param name="name">아이템이름</param>
		/// <param name="value">값</param>
		public void AddItem(string name, int value)
		{
			this.AddItem(name, value.ToString(), false);
		}

		/// <summary>
		/// 값과 이름 쌍이 연결되도록 추가합니다.
		/// </summary>
		/// <param name="name">아이템이름</param>
		/// <param name="value">값</param>
		public void AddItem(string name, string value)
		{
			this.AddItem(name, value, true);
		}

		/// <summary>
		/// 값과 이름 쌍이 연결되도록 요청에 추가합니다.
		/// </summary>
		/// <param name="name">아이템이름</param>
		/// <param name="value">값</param>
		/// <param name="useUrlEncode">URL 인코딩 여부</param>
		public void AddItem(string name, string value, bool useUrlEncode)
		{
			// The useUrlEncode flag is not read; values are written as given, each part as
			// "--boundary", a Content-Disposition line, a blank line, the value and CRLF.
			StringBuilder sb = new StringBuilder();

			// 헤더 구성.
			sb.Append("--");
			sb.Append(Boundary);
			sb.Append("\r\n");
			sb.Append(@"Content-Disposition: form-data; name=""");
			sb.Append(name);
			sb.Append(@"""");
			sb.Append("\r\n");
			sb.Append("\r\n");
			sb.Append(value);
			sb.Append("\r\n");

			byte[] bytes = TheEncoding.GetBytes(sb.ToString());
			this.Buffer.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// 첨부파일을 요청에 추가합니다.
		/// </summary>
		/// <param name="name">아이템이름</param>
		/// <param name="filename">파일이름</param>
		/// <param name="filetype">첨부파일의 타입</param>
		public void AddFileItem(string name, string filename, string filetype)
		{
			StringBuilder sb = new StringBuilder();

			// 헤더 구성.
			sb.Append("--");
			sb.Append(Boundary);
			sb.Append("\r\n");
			sb.Append(@"Content-Disposition: form-data; name=""");
			sb.Append(name);
			sb.Append("\"; ");
			sb.Append("filename=");
			sb.Append("\"");
			sb.Append(filename);
			sb.Append("\"");
			sb.Append("\r\n");
			sb.Append("Content-Type: ");
			sb.Append(filetype);
			sb.Append("\r\n");
			sb.Append("\r\n");

			// For text types the file is decoded with TheEncoding and re-encoded together with the
			// header; any other type is copied as raw bytes after the header is flushed.
			bool isFileUseStringAppend = false;

			// 파일 타입에 따라 txt는 스트링에 append로 바로 읽는다.
			if (filetype.Contains("text"))
				isFileUseStringAppend = true;
			else
			{
				// 아니면 바이트 배열로 변경 후 밀어 넣는다.
				byte[] bytes = TheEncoding.GetBytes(sb.ToString());
				this.Buffer.Write(bytes, 0, bytes.Length);
				sb.Length = 0;
			}

			
			// 페이로드 확인
			if (filename.Length > 0)
			{
				FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

				byte[] bytes = new byte[1024];
				int bytesRead = 0;
				// One decoder across the chunks keeps a character whose bytes straddle two chunks.
				Decoder decoder = TheEncoding.GetDecoder();
				char[] chars = new char[TheEncoding.GetMaxCharCount(bytes.Length)];

				while ((bytesRead = fs.Read(bytes, 0, bytes.Length)) > 0)
				{
					if (isFileUseStringAppend)
						sb.Append(chars, 0, decoder.GetChars(bytes, 0, bytesRead, chars, 0));
					else
						this.Buffer.Write(bytes, 0, bytesRead);
				}

				fs.Close();
			}

			sb.Append("\r\n");

			byte[] footer = TheEncoding.GetBytes(sb.ToString());
			this.Buffer.Write(footer, 0, footer.Length);
		}

		/// <summary>
		/// 주어진 핸들에 현재 요청을 작성합니다.
		/// </summary>
		/// <param name="req">핸들</param>
		public void WriteToRequestStream(HttpWebRequest req)
		{
			req.Method = "POST";
			req.ContentType = "multipart/form-data;boundary=" + Boundary;

			// Every call appends another closing boundary to the buffer, so sending the same post
			// twice without Clear gives a body with two terminators.
			string footer = "--" + Boundary + "--\r\n";
			byte[] bytes = this.TheEncoding.GetBytes(footer);
			this.Buffer.Write(bytes, 0, bytes.Length);

			// ContentLength must be set before GetRequestStream; it covers the whole buffer,
			// footer included.
			req.ContentLength = Buffer.Length;

			using (Stream stream = req.GetRequestStream())
				this.Buffer.WriteTo(stream);
		}

		/// <summary>
		/// 요청의 내용을 비운다.
		/// </summary>
		public void Clear()
		{
			// Resetting position and length lets the same buffer be reused for a new form.
			this.Buffer.Position = 0;
			this.Buffer.SetLength(0);
		}
	}//end class
}
