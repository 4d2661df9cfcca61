/*
 * Names three product durations: one year, three months and one month.
 */
namespace SELRITRO.Core.Models
{
	public enum ProductType
	{
		Year,
		ThreeMonths,
		Monthly
	}
}
