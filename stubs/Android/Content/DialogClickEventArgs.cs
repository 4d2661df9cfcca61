// Stand-in for Android.Content.DialogClickEventArgs and DialogButtonType of Mono.Android: which dialog button was pressed.
using System;

namespace Android.Content
{
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; }
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2
	}
}
