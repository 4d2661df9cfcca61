using SELRITRO.Core.Models;

namespace SELRITRO.PCL
{
	/// <summary>
	/// Account states as stored in DAL.User.State, which holds (int)LicenseState. A paid
	/// subscription that has run out without renewal is shown as canceled.
	/// </summary>
	public enum UserState
	{
		Canceled = (int)LicenseState.ActiveExpired
	}
}
