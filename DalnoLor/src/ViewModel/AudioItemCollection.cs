using System.Collections.ObjectModel;
using DalnoLor.View;

namespace DalnoLor.ViewModel
{
	/// <summary>
	/// オーディオアイテムコレクションクラス
	/// </summary>
	public class AudioItemCollection : ObservableCollection<AudioItem>
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AudioItemCollection()
		{

		}
	}
}
