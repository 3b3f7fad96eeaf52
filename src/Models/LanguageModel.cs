namespace SydeLix.MultiFamily.Models
{
	/// <summary>
	/// One entry in the display language list, for example a culture string "en-us".
	/// </summary>
	public class LanguageModel
	{
		///<summary>
		///显示用的字符，值为语种的本地名
		///</summary>
		public string Display { get; set; }


		/// <summary>
		/// 语种的本地名
		/// </summary>
		public string Name { get; set; }

		///<summary>
		///语种名字符串，如zh-cn,en-us,ja-jp等
		///</summary>
		public string CultureString { get; set; }
	}
}
