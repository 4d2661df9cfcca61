/*
 * Names four license states: trial and active, each either current or expired.
 */
namespace SELRITRO.Core.Models
{
	public enum LicenseState
	{
		Trial,
		TrialExpired,
		Active,
		ActiveExpired
	}
}
