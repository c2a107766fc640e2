
/*
 * Lists the view model kinds; the trim view model passes kTrimViewModel to its base.
 */
namespace DalnoLor.ViewModel
{
	public enum eViewModelKind
	{
		kMainViewModel = 0,
		kTrimViewModel,
		kTextSetViewModel,
	}
}
