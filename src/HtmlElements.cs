using System;
using System.Collections;
using System.Collections.Generic;

namespace SolvaVo.Library.Web
{
	/// <summary>
	/// 라디오 컨트롤의 값 리스트
	/// </summary>
	public struct HtmlRadio
	{
		/// <summary>
		/// 컨트롤의 이름
		/// </summary>
		public string Name;
		/// <summary>
		/// 해당 컨트롤에 존재하는 라디오 버튼 리스트
		/// </summary>
		public List<string> Values;

		/// <summary>
		/// 해당 라디오 컨트롤이 겹치는 인풋 이름을 가지고 있을 수 있으므로 오버라이드 합니다.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Values are joined with commas, and the trailing comma is dropped only when there was
			// at least one value; an empty list gives "Radio:name=".
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach (string optionValue in this.Values)
			{
				sb.Append(optionValue);
				sb.Append(",");
			}

			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			return string.Format("Radio:{0}={1}", this.Name, sb.ToString());
		}
	}

	/// <summary>
	/// HTML 인풋 컨트롤입니다. 입력형, 첨부파일형(?) 컨트롤을 나타냅니다.
	/// </summary>
	public struct HtmlInput
	{
		/// <summary>
		/// 컨트롤의 이름
		/// </summary>
		public string Name;
		/// <summary>
		/// 인풋 컨트롤의 타입
		/// </summary>
		public HtmlInputType TheInputType;
		/// <summary>
		/// 인풋 컨트롤의 설정된 값
		/// </summary>
		public string Value;

		/// <summary>
		/// 해당 인풋 컨트롤의 모든 정보를 표시합니다.
		/// </summary>
		/// <returns>타입과 이름, 값을 묶어서 반환합니다.</returns>
		public override string ToString()
		{
			return string.Format("Type={0}, {1}={2}", this.TheInputType, this.Name, this.Value);
		}
	}

	/// <summary>
	/// HTML 인풋 컨트롤 컬렉션
	/// </summary>
	public class HtmlInputCollection : ICollection<HtmlInput>
	{
		/// <summary>
		/// 컬렉션 인스턴스를 문자열로 리턴합니다.
		/// </summary>
		/// <returns>컬렉션이 담고 있는 컨트롤의 숫자 정보를 포함하는 문자열</returns>
		public override string ToString()
		{
			return string.Format("Count={0}", this.InnerData.Count);
		}

		/// <summary>
		/// 인풋 값을 설정합니다.
		/// </summary>
		/// <param name="name">인풋 이름.</param>
		/// <returns>설정된 인풋 값.</returns>
		public string this[string name]
		{
			// The getter throws KeyNotFoundException for an unknown name, while the setter ignores
			// unknown names.
			get { return this.InnerData[name].Value; }
			set
			{
				if (InnerData.ContainsKey(name))
				{
					// HtmlInput is a struct, so the copy from the dictionary is changed and stored
					// back again; changing it alone would not update the entry.
					HtmlInput input = InnerData[name];
					InnerData.Remove(name);

					input.Value = value;

					InnerData.Add(name, input);
				}
			}
		}

		/// <summary>
		/// Entries are keyed by Name, so two inputs with the same name cannot both be kept.
		/// </summary>
		private Dictionary<string, HtmlInput> InnerData
			= new Dictionary<string, HtmlInput>();

		#region ICollection<HtmlInput> Members

		/// <summary>
		/// 인풋 컨트롤을 추가합니다.
		/// </summary>
		/// <param name="item">HtmlInput</param>
		public void Add(HtmlInput item)
		{
			// 이미 있으면 제거
			if (InnerData.ContainsKey(item.Name))
				InnerData.Remove(item.Name);

			InnerData.Add(item.Name, item);
		}

		/// <summary>
		/// 컨트롤을 모두 제거합니다.
		/// </summary>
		public void Clear()
		{
			InnerData.Clear();
		}

		/// <summary>
		/// 해당 인풋이 리스트에 존재하는지 반환합니다.
		/// </summary>
		/// <param name="item">HtmlInput</param>
		/// <returns>존재여부</returns>
		public bool Contains(HtmlInput item)
		{
			// Only Name is compared; an input with the same name but a different value counts as
			// contained.
			return InnerData.ContainsKey(item.Name);
		}

		/// <summary>
		/// 배열을 만듭니다.
		/// </summary>
		/// <param name="array">복사할 배열</param>
		/// <param name="arrayIndex">복사 시작 인덱스</param>
		public void CopyTo(HtmlInput[] array, int arrayIndex)
		{
			InnerData.Values.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// 컬렉션의 총 길이입니다.
		/// </summary>
		public int Count
		{
			get { return InnerData.Count; }
		}

		/// <summary>
		/// 컬렉션이 읽기 전용인가?
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// 인풋 컨트롤을 제거합니다.
		/// </summary>
		/// <param name="item">HtmlInput(Name 속성만 사용됩니다.)</param>
		/// <returns></returns>
		public bool Remove(HtmlInput item)
		{
			return InnerData.Remove(item.Name);
		}

		#endregion

		#region IEnumerable<HtmlInput> Members

		/// <summary>
		/// 반복자를 가져옵니다.
		/// </summary>
		/// <returns>반복자</returns>
		public IEnumerator<HtmlInput> GetEnumerator()
		{
			// The order of enumeration follows the dictionary, so the form fields are posted in
			// that order.
			foreach (KeyValuePair<string,HtmlInput> kvp in this.InnerData)
			{
				yield return kvp.Value;
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
