namespace SolvaVo.Library.Web
{
	#region HTML 컨트롤 타입

	/// <summary>
	/// HTML 인풋 컨트롤 타입
	/// </summary>
	public enum HtmlInputType
	{
		/// <summary>
		/// 텍스트상자
		/// </summary>
		Text,
		/// <summary>
		/// 체크박스
		/// </summary>
		CheckBox,
		/// <summary>
		/// 폼의 숨겨진 요소
		/// </summary>
		Hidden,
		/// <summary>
		/// 패스워드 상자
		/// </summary>
		Password,
		/// <summary>
		/// 알려지지 않은 요소
		/// </summary>
		Unknown
	}
	#endregion
}
