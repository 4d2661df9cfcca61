// Stand-in for Android.Views.SoftInput of Mono.Android (an activity's soft keyboard mode).
namespace Android.Views
{
	[System.Flags]
	public enum SoftInput
	{
		StateHidden = 2
	}
}
