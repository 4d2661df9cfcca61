/*
 * Opens a SQLite file in the personal folder and keeps its connection in a static field shared by
 * every instance, so the constructor must run before any query method is used. The constructor
 * creates the User and Device tables, blocking until each exists. The Device table is kept to at
 * most one row, and GetDevice relies on that. UpdateUser merges the incoming user into the stored
 * row, then inserts or updates it, and mails failure details instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using SQLite;

namespace SELRITRO.Droid.DAL
{
	public class DataManager
	{
		#region Members
		
			static string LOG_TAG = typeof(DataManager).Name;

			/// <summary>
			/// Null until a DataManager is built; each new instance replaces the connection for all
			/// callers.
			/// </summary>
			internal static SQLiteAsyncConnection Db;
		
		#endregion
		
		#region Constructors
		
			public DataManager()
			{
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "welvevia-1.3.db");

				// Let's create the tables
				Db = new SQLiteAsyncConnection (path, false);
				// Create User Table
				Db.CreateTableAsync<User>().Wait();
				// Create a table for device
				Db.CreateTableAsync<Device>().Wait ();
			}
		
		#endregion
		
		#region User

			public async Task<Device> GetDevice()
			{
				// Returns null unless exactly one row exists, so zero rows and several rows give
				// the same result.
				var devices = await Db.QueryAsync<Device> ("SELECT * FROM Device");
				return (devices.Count() == 1) ? devices.First() : null;
			}

			public async Task<Device> SaveDevice(Device device)
			{
				// Clearing the table first keeps the single-row rule that GetDevice checks.
				await Db.ExecuteAsync("DELETE FROM Device");
				await Db.InsertAsync(device);
				return device;
			}
		
			public async Task<User> GetLoggedInUser()
			{
				// If several rows are flagged, the first row returned wins; no flagged row gives
				// null.
				var logininfo = await Db.QueryAsync<User>("SELECT * FROM User WHERE IsLoggedIn = 1");
				return logininfo.FirstOrDefault ();
			}
		
			public async Task<User> GetUser(int id)
			{
				var userInfo = await Db.QueryAsync<User>("SELECT * FROM User WHERE (Id=?)", id);
				return userInfo.FirstOrDefault ();
			}
		
			public async Task<User> UpdateUser(User user)
			{
				var userInfo = await GetUser(user.Id);
				bool insert = false;

				// A new row takes Email and Password as given, even when empty, while an existing
				// row keeps its stored values unless the incoming ones are non-empty.
				if (userInfo == null)
				{
					userInfo = new User();
					userInfo.Id = user.Id;
					userInfo.Email = user.Email;
					userInfo.Password = user.Password;
					insert = true;
				}
				else
				{
					userInfo.Id = user.Id;
					if (!string.IsNullOrEmpty(user.Email))
						userInfo.Email = user.Email;
					if (!string.IsNullOrEmpty(user.Password))
						userInfo.Password = user.Password;
				}
				// These fields are always overwritten from the incoming user, including with
				// defaults or nulls.
				userInfo.Expiration = user.Expiration;
				userInfo.State = user.State;
				userInfo.Expiration = user.Expiration;
				userInfo.ReceiveNewsletter = user.ReceiveNewsletter;
				userInfo.IsLoggedIn = user.IsLoggedIn;
				userInfo.LastUpdated = DateTime.Now;
				userInfo.StudentBookmarks = user.StudentBookmarks;
				
				// On failure the merged object is still returned, but it may not be in the
				// database.
				try
				{
					if (insert)
						await Db.InsertAsync(userInfo);
					else
						await Db.UpdateAsync(userInfo);
				}
				catch (Exception ex)
				{
					EmailException(string.Format("User Id: {0}\nException: {1}\n{2}\n{3}", user.Id, ex.Message, ex.Source ?? string.Empty, ex.StackTrace ?? string.Empty));
				}

				return userInfo;
			}
		
			public async Task<bool> LogoffUsers()
			{
				// Set the user to logged out
				await Db.ExecuteAsync("UPDATE User SET IsLoggedIn = 0");

				return true;
			}

			private void EmailException(string error)
			{
				// Any error while building or sending the message is swallowed, so reporting never
				// throws back into UpdateUser.
				try
				{
					System.Net.Mail.SmtpClient smtpCli = new System.Net.Mail.SmtpClient();
					System.Net.NetworkCredential credentials = new System.Net.NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
					System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
					smtpCli.Host = "mailtrap.io";
					smtpCli.Port = 2525;
					smtpCli.UseDefaultCredentials = false;
					smtpCli.Credentials = credentials;
					msg.From = new System.Net.Mail.MailAddress("android@mailer.example");
					msg.Subject = string.Format("Excepction - Build {0}", Constants.AndroidBuildNumber);
					msg.IsBodyHtml = false;
					msg.Body = error;
					msg.To.Add("errors@mailer.example");
					smtpCli.Send(msg);
				}
				catch { }
			}
		
		#endregion
	}
}
