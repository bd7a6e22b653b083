using System.IO;

namespace SolvaVo.Library.Web
{
	#region structs
	/// <summary>
	/// 웹서버에서 다운로드한 첨부파일
	/// </summary>
	public struct AttatchmentInfo
	{
		/// <summary>
		/// 첨부파일의 이름
		/// </summary>
		public string Filename;
		/// <summary>
		/// 첨부파일의 길이
		/// </summary>
		public long FileSize;
		/// <summary>
		/// 첨부파일의 스트림
		/// </summary>
		public Stream AttatchmentStream;
	}
	#endregion
}
