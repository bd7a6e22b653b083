using System;
using System.IO;
using System.Net;
using System.Text;
using System.IO.Compression;

namespace SolvaVo.Library.Web
{
	/// <summary>
	/// 웹사이트에 정보를 요청하는 HTTP 클라이언트 에이전트입니다.
	/// </summary>
	public class SWebAgent
	{
		// 속성 디폴트 값을 지정합니다.
		private string _UserAgent =
			@"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727)";
		private string _AcceptLanguage = @"en-us";
		private string _Accept = 
			@"image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/vnd.ms-excel, application/msword, application/x-shockwave-flash, */*";
		private string _AcceptEncoding =
			@"deflate, gzip, x-gzip, identity, *;q=0";

		private HttpWebRequest _Req;
		private CookieContainer _TheCookies;
		private IPost _ThePostHandler;
		private HttpWebResponse _Res;
		private Encoding _TheEncoding;
		protected WebProxy _TheProxy;

		public CookieContainer TheCookies
		{ get { return _TheCookies; } }

		public HttpWebRequest Req
		{ get { return _Req; } }

		public IPost ThePostHandler
		{
			get { return _ThePostHandler; }
			set { _ThePostHandler = value;}
		}

		public HttpWebResponse Res
		{ get { return _Res; } }

		public string UserAgent
		{
			get { return _UserAgent; }
			set {_UserAgent = value;}
		}

		public string AcceptLanguage
		{
			get { return _AcceptLanguage; }
			set { _AcceptLanguage = value; }
		}

		public string Accept
		{
			get { return _Accept; }
			set { _Accept = value; }
		}

		public string AcceptEncoding
		{
			get { return _AcceptEncoding; }
			set { _AcceptEncoding = value; }
		}

		public WebProxy TheProxy
		{
			get { return _TheProxy; }
			set
			{
				// A request already built picks up the new proxy at once; later requests copy
				// _TheProxy when they are created.
				if (_Req != null)
					_Req.Proxy = value;

				_TheProxy = value;
			}
		}

		#region 생성자

		/// <summary>
		/// 웹 에이전트를 생성합니다.
		/// </summary>
		/// <param name="url">연결할 주소</param>
		public SWebAgent(string url)
		{
			// Only this constructor sets the UTF-8 default before navigating; the string and
			// Encoding overloads assign their encoding after GoToNext.
			_TheEncoding = Encoding.UTF8;

			GoToNext(url);
		}

		/// <summary>
		/// 웹 에이전트를 생성합니다.
		/// </summary>
		/// <param name="url">연결할 주소</param>
		/// <param name="encodingName">인코딩할 인코딩 문자열. 예(euc-kr)</param>
		public SWebAgent(string url, string encodingName)
		{
			GoToNext(url, encodingName);
		}


		public SWebAgent(string url, Encoding enc)
		{
			GoToNext(url, enc);
		}

		/// <summary>
		/// 웹 에이전트를 생성합니다.
		/// </summary>
		/// <param name="enc">인코딩될 인코딩</param>
		public SWebAgent(Encoding enc)
		{
			_TheEncoding = enc;
		}

		/// <summary>
		/// 웹 에이전트를 생성합니다.
		/// </summary>
		public SWebAgent()
		{
			_TheEncoding = Encoding.UTF8;
		}

		#endregion

		#region GoNext 계열 메서드

		/// <summary>
		/// Each navigation closes the previous response, drops any post handler and builds a fresh
		/// request that shares one cookie container, so session cookies carry over between pages.
		/// </summary>
		void CommonTasksForGotoNext(string url)
		{
			// 현재 응답을 닫음.
			if (_Res != null)
				_Res.Close();

			// 포스트 핸들러는 매번 리셋.
			_ThePostHandler = null;

			// 쿠키 처리.
			if (_TheCookies == null)
			{
				_TheCookies = new CookieContainer();
			}

			// 요청 생성
			HttpWebRequest newReq = (HttpWebRequest)WebRequest.Create(url);
			newReq.CookieContainer = _TheCookies;
			newReq.UserAgent = _UserAgent;
			newReq.Accept = _Accept;
			// The Referer is the previous request's URI; there is none on the first request.
			if (_Req != null)
				newReq.Referer = _Req.RequestUri.AbsoluteUri;

			// 프록시 설정.
			if (_TheProxy != null)
			{
				newReq.Proxy = _TheProxy;
			}

			// 헤더 처리.
			newReq.Headers.Add("Accept-Language", _AcceptLanguage);
			newReq.Headers.Add("accept-encoding", _AcceptEncoding);

			// 연결 유지
			newReq.KeepAlive = true;

			// 요청 오브젝트를 멤버변수에 넣는다.
			_Req = newReq;
		}

		/// <summary>
		/// 지정된 주소로 이동합니다.
		/// </summary>
		/// <param name="url">이동할 주소.</param>
		public void GoToNext(string url)
		{
			this.CommonTasksForGotoNext(url);
		}

		/// <summary>
		/// 주어진 인코딩 문자열을 이용하여 이동합니다.
		/// </summary>
		/// <param name="url">이동할 주소</param>
		public void GoToNext(string url, string encodingName)
		{
			this.CommonTasksForGotoNext(url);

			// The encoding is set after the request is built; it applies to reading this response.
			_TheEncoding = Encoding.GetEncoding(encodingName);
		}

		/// <summary>
		/// 주어진 인코딩을 이용하여 이동합니다.
		/// </summary>
		/// <param name="url">이동할 주소</param>
		/// <param name="enc">인코딩할 인코딩</param>
		public void GoToNext(string url, Encoding enc)
		{
			this.CommonTasksForGotoNext(url);
			_TheEncoding = enc;
		}
		#endregion

		/// <summary>
		/// 쿠키를 모두 제거합니다.
		/// </summary>
		public void ClearCookies()
		{
			// A new container only affects requests created after this call; the current _Req
			// still holds the old one.
			_TheCookies = new CookieContainer();
		}

		/// <summary>
		/// Throws unless a GoToNext has run first. A post handler writes its body here, before
		/// GetResponse, because the request stream must be written and closed before a response is
		/// asked for.
		/// </summary>
		void CommonTasksForSendRequest()
		{
			// 우선 req 핸들을 확인한다.
			if (_Req == null)
			{
				throw new ApplicationException("Go to a url first.");
			}

			// 포스팅 핸들러가 있으면
			if (_ThePostHandler != null)
			{
				// 포스팅 핸들러가 쓰기.
				_ThePostHandler.WriteToRequestStream(_Req);
			}
		}

		/// <summary>
		/// 요청을 보내고 HTML을 문자열로 읽어들입니다.
		/// </summary>
		/// <returns>HTML문자열</returns>
		public string SendRequestAndReadAllHtml()
		{
			this.CommonTasksForSendRequest();
			_Res = (HttpWebResponse)_Req.GetResponse();

			// ContentEncoding is empty rather than null when the header is missing, so ToLower is
			// fine; gzip is checked before deflate.
			string resContentEncoding = _Res.ContentEncoding.ToLower();

			Stream srm = _Res.GetResponseStream();
			StreamReader sr;

			if (resContentEncoding.Contains("gzip"))
			{
				sr = new StreamReader(new GZipStream(srm, CompressionMode.Decompress), _TheEncoding);
			}
			else if (resContentEncoding.Contains("deflate"))
			{
				sr = new StreamReader(new DeflateStream(srm, CompressionMode.Decompress), _TheEncoding);
			}
			else
			{
				sr = new StreamReader(srm, _TheEncoding);
			}
			
			string returnString = sr.ReadToEnd();

			sr.Close();
			srm.Close();
			_Res.Close();

			return returnString;
		}

		/// <summary>
		/// 요청을 보내고, 첨부파일을 스트림으로 변환합니다.
		/// </summary>
		/// <returns>첨부파일 정보</returns>
		public AttatchmentInfo SendRequestAndDownloadFile()
		{
			this.CommonTasksForSendRequest();
			AttatchmentInfo ai = new AttatchmentInfo();

			_Res = (HttpWebResponse)_Req.GetResponse();

			// 파일 길이 받아오기.
			ai.FileSize = this._Res.ContentLength;

			string disposition = _Res.Headers["Content-Disposition"];
			// The match ignores case, so "filename=" also matches; an absent header gives -1.
			int indexOfFilename = disposition == null ? -1 : disposition.IndexOf("fileName=", StringComparison.CurrentCultureIgnoreCase);

			// With no filename the response is closed at once and FileSize is set to -1,
			// overriding the Content-Length read above.
			if (indexOfFilename < 0)
			{
				ai.Filename = string.Empty;
				ai.FileSize = -1;
				ai.AttatchmentStream = null;

				_Res.Close();
			}
			else
			{
				// The value after "fileName=", up to the next parameter and without its quotes.
				ai.Filename = disposition.Substring(indexOfFilename + "fileName=".Length).Split(';')[0].Trim().Trim('"');
				// The response stays open; the caller owns this stream and must close it.
				ai.AttatchmentStream = _Res.GetResponseStream();
			}

			
			return ai;
		}


		/// <summary>
		/// 요청을 보내고 소켓을 바로 닫습니다.
		/// </summary>
		public void SendRequestAndClose()
		{
			this.CommonTasksForSendRequest();
			// The response is closed without reading it, so only side effects such as cookies are
			// kept.
			this._Req.GetResponse().Close();
		}
	}
}
