/*
 * Holds the counter for the processing-status window: a numerator and a denominator that both
 * start at -1, their text forms, and the counter's visibility, which starts hidden.
 */
using System.Windows;



namespace DalnoLor.ViewModel
{
	/// <summary>
	/// 処理状態説明ウィンドウViewModelクラス
	/// </summary>
	class CNorbelioProcessingStatusWindowViewModel : CNorbelioViewModelBase
	{
		// 処理番号(分子)
		private int _ProcessingNumer = -1;
		// 処理番号(分母)
		private int _ProcessingDenom = -1;

		public string NumerText { get; private set; }
		public string DenomText { get; private set; }

		public int ProcessingNumer
		{
			get { return _ProcessingNumer; }
			set
			{
				// Only a real change updates the text; setting -1 as the first value leaves
				// NumerText null, because the field already holds -1.
				if (value != this._ProcessingNumer)
				{
					this._ProcessingNumer = value;
					NumerText = this._ProcessingNumer.ToString();

					// Only the text is announced, so bindings must use NumerText rather than
					// ProcessingNumer; the denominator works the same way.
					this.RaisePropertyChanged(() => this.NumerText);
				}
			}
		}

		public int ProcessingDenom
		{
			get { return _ProcessingDenom; }
			set
			{
				if (value != this._ProcessingDenom)
				{
					this._ProcessingDenom = value;
					DenomText = this._ProcessingDenom.ToString();

					this.RaisePropertyChanged(() => this.DenomText);
				}
			}
		}

		/// <summary>
		/// 再生処理数(X/X)のVisibilityバインディングデータ
		/// </summary>
		private Visibility _CounterVisibility = Visibility.Hidden;
		public Visibility CounterVisibility
		{
			get { return this._CounterVisibility; }
			set
			{
				if (value != this._CounterVisibility)
				{
					this._CounterVisibility = value;
					this.RaisePropertyChanged(() => this.CounterVisibility);
				}
			}
		}
	}
}
