namespace SELRITRO.Droid
{
	/// <summary>
	/// Ids of the shared offline and subscription-error dialogs built by the App*Activity bases,
	/// equal to WelveVia's dialog ids (CheckOnlineStatus shows QuitRetryDialog).
	/// </summary>
	public static class AppDialogIDs
	{
		public const int QUIT_OFFLINE = WelveVia.QuitDialog;
		public const int RETRY_OFFLINE = WelveVia.QuitRetryDialog;
		public const int ERROR = WelveVia.SubscribeErrorDialog;
	}
}
