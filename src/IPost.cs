using System.Net;

namespace SolvaVo.Library.Web
{
	/// <summary>
	/// POST 요청 핸들러 인터페이스
	/// </summary>
	public interface IPost
	{
		/// <summary>
		/// 요청을 요청 스트림에 씁니다. POST 메서드를 HttpWebRequest.Method에 설정합니다.
		/// </summary>
		/// <param name="req">HttpWebRequest</param>
		void WriteToRequestStream(HttpWebRequest req);
		/// <summary>
		/// 포스트 요청을 비웁니다.
		/// </summary>
		void Clear();
	}
}
