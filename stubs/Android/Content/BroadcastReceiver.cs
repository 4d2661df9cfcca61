// Stand-in for Android.Content.BroadcastReceiver of Mono.Android: code that answers broadcast intents.
namespace Android.Content
{
	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive (Context context, Intent intent);
	}
}
