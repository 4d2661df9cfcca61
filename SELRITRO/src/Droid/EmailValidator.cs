using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SELRITRO.Droid
{
	/// <summary>
	/// The e-mail format check shared by the login and e-mail screens. Each call uses a fresh
	/// instance, so the invalid flag set by DomainMapper covers only that call.
	/// </summary>
	public class EmailValidator
	{
		public static bool Validate(string address)
		{
			return new EmailValidator().isValidEmailFormat(address);
		}

		bool invalid = false;
		private bool isValidEmailFormat(string strIn)
		{
			if (String.IsNullOrEmpty(strIn))
				return false;
			
			// Use IdnMapping class to convert Unicode domain names.
			try
			{
				// A match that runs past 200 ms counts as an invalid address rather than an error.
				strIn = Regex.Replace(strIn, @"(@)(.+)$", this.DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
			}
			catch (RegexMatchTimeoutException)
			{
				return false;
			}
			
			// DomainMapper cannot make Replace fail, so it sets invalid when a domain cannot be
			// converted to ASCII, and the flag is checked here once Replace returns.
			if (invalid)
				return false;
			
			// Return true if strIn is in valid e-mail format.
			try
			{
				// As with the domain mapping, a timeout here makes the address invalid.
				return Regex.IsMatch(strIn, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
				                     @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
				                     RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
			}
			catch (RegexMatchTimeoutException)
			{
				return false;
			}
		}
		
		private string DomainMapper(Match match)
		{
			// IdnMapping class with default property values.
			IdnMapping idn = new IdnMapping();
			
			string domainName = match.Groups[2].Value;
			try
			{
				domainName = idn.GetAscii(domainName);
			}
			catch (ArgumentException)
			{
				invalid = true;
			}
			return match.Groups[1].Value + domainName;
		}
	}
}
