// State of the stand-in for the app's web service: accounts, device bindings, favourites, bookmarks, usage, ratings and feedback, kept in a state file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace StandInServer
{
	public class Student
	{
		public int Id { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
	}

	public class Account
	{
		public int Id { get; set; }
		public string Email { get; set; }
		/// <summary>Plain password of a seeded account; cleared once the app sets one with epx.</summary>
		public string Password { get; set; }
		/// <summary>The password as the app encodes it (epx) and the device id it was encoded with.</summary>
		public string Epx { get; set; }
		public string EpxUdid { get; set; }
		public int LicenseState { get; set; }
		/// <summary>Unix seconds (UTC).</summary>
		public long LicenseExpiration { get; set; }
		public bool SupportStudentBookmarks { get; set; }
		public List<Student> Students { get; set; } = new List<Student>();

		/// <summary>Trial and Active read as their expired states once the expiry has passed.</summary>
		public int EffectiveLicenseState(long now)
		{
			if (LicenseExpiration <= now && LicenseState == 0)
				return 1;
			if (LicenseExpiration <= now && LicenseState == 2)
				return 3;
			return LicenseState;
		}

		public bool PasswordMatches(string password)
		{
			if (string.IsNullOrEmpty(password))
				return false;
			if (!string.IsNullOrEmpty(Epx))
				return State.Encode(password, EpxUdid) == Epx;
			return Password != null && Password == password;
		}
	}

	public class AccountSeed
	{
		public int Id { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public int LicenseState { get; set; }
		public DateTimeOffset LicenseExpiration { get; set; }
		public bool SupportStudentBookmarks { get; set; }
		public List<Student> Students { get; set; } = new List<Student>();
	}

	public class Favourite
	{
		public int Id { get; set; }
		public int Uid { get; set; }
		public int Fid { get; set; }
		public long Added { get; set; }
	}

	public class Bookmark
	{
		public int Id { get; set; }
		public int Uid { get; set; }
		public int Fid { get; set; }
		public int Eid { get; set; }
		public int Offset { get; set; }
		public string Udid { get; set; }
		public long Added { get; set; }
	}

	public class UsageRecord
	{
		public string Udid { get; set; }
		public int Uid { get; set; }
		public int Fid { get; set; }
		public int Eid { get; set; }
		public int Completed { get; set; }
		public string Timezone { get; set; }
		public int Tlt { get; set; }
		public string Andv { get; set; }
		public string StudentId { get; set; }
		public string Created { get; set; }
		public long Received { get; set; }
	}

	public class RatingRecord
	{
		public int Uid { get; set; }
		public int Fid { get; set; }
		public int Rating { get; set; }
		public long At { get; set; }
	}

	public class FeedbackRecord
	{
		public int Uid { get; set; }
		public string Udid { get; set; }
		public string Email { get; set; }
		public string Sid { get; set; }
		public string Fid { get; set; }
		public string Mode { get; set; }
		public string Version { get; set; }
		public string Msg { get; set; }
		public long Received { get; set; }
	}

	public class State
	{
		private const string Digits64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

		public int NextId { get; set; }
		public int NextRecordId { get; set; } = 1;
		public List<Account> Accounts { get; set; } = new List<Account>();
		/// <summary>Device id → the account it is signed in to (one device per account).</summary>
		public Dictionary<string, int> Devices { get; set; } = new Dictionary<string, int>();
		/// <summary>Device id → expiry of the first trial made on it; later accounts made on that device get the same expiry.</summary>
		public Dictionary<string, long> DeviceTrials { get; set; } = new Dictionary<string, long>();
		public List<Favourite> Favourites { get; set; } = new List<Favourite>();
		public List<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();
		public List<UsageRecord> Usage { get; set; } = new List<UsageRecord>();
		public List<RatingRecord> Ratings { get; set; } = new List<RatingRecord>();
		public List<FeedbackRecord> Feedback { get; set; } = new List<FeedbackRecord>();

		[System.Text.Json.Serialization.JsonIgnore]
		public string FilePath { get; set; }

		public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

		/// <summary>Loads the state file, or starts one from the seeded accounts (a seeded trial starts now).</summary>
		public static State Open(string filePath, string accountsFile, double trialDays)
		{
			State state;
			if (File.Exists(filePath))
			{
				state = JsonSerializer.Deserialize<State>(File.ReadAllText(filePath), Catalogue.ReadOptions);
			}
			else
			{
				state = new State();
				var seeds = JsonSerializer.Deserialize<List<AccountSeed>>(File.ReadAllText(accountsFile), Catalogue.ReadOptions);
				foreach (var seed in seeds)
				{
					state.Accounts.Add(new Account
					{
						Id = seed.Id,
						Email = seed.Email,
						Password = seed.Password,
						LicenseState = seed.LicenseState,
						LicenseExpiration = (seed.LicenseState == 0 ? DateTimeOffset.UtcNow.AddDays(trialDays) : seed.LicenseExpiration).ToUnixTimeSeconds(),
						SupportStudentBookmarks = seed.SupportStudentBookmarks,
						Students = seed.Students ?? new List<Student>()
					});
				}
				state.NextId = state.Accounts.SelectMany(a => a.Students.Select(s => s.Id).Append(a.Id)).DefaultIfEmpty(1000).Max() + 1;
			}
			state.FilePath = filePath;
			return state;
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			var temp = FilePath + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
			File.Move(temp, FilePath, true);
		}

		public Account Account(int id)
		{
			return Accounts.FirstOrDefault(a => a.Id == id);
		}

		public Account AccountByEmail(string email)
		{
			if (string.IsNullOrEmpty(email))
				return null;
			return Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>An account or a student: the ids bookmarks and usage may name.</summary>
		public bool IsListener(int id)
		{
			return Accounts.Any(a => a.Id == id || a.Students.Any(s => s.Id == id));
		}

		public Account CreateAccount(string udid, double trialDays)
		{
			long expiry;
			if (string.IsNullOrEmpty(udid) || !DeviceTrials.TryGetValue(udid, out expiry))
			{
				expiry = DateTimeOffset.UtcNow.AddDays(trialDays).ToUnixTimeSeconds();
				if (!string.IsNullOrEmpty(udid))
					DeviceTrials[udid] = expiry;
			}
			var account = new Account { Id = NextId++, LicenseState = 0, LicenseExpiration = expiry };
			Accounts.Add(account);
			return account;
		}

		/// <summary>Signs the device in to the account; any other device signed in to it is signed out.</summary>
		public void Bind(string udid, int accountId)
		{
			foreach (var other in Devices.Where(d => d.Value == accountId && d.Key != udid).Select(d => d.Key).ToList())
				Devices.Remove(other);
			Devices[udid] = accountId;
		}

		public int NewRecordId()
		{
			return NextRecordId++;
		}

		/// <summary>The app's password encoding (Services.Encrypt): each character becomes two digits of a
		/// 64-letter alphabet, its high and low nibble each shifted by the next character of the device id.</summary>
		public static string Encode(string password, string udid)
		{
			if (string.IsNullOrEmpty(udid))
				return null;
			var plain = Encoding.ASCII.GetBytes(password);
			var key = Encoding.ASCII.GetBytes(udid);
			var count = Math.Min(plain.Length, 64);
			var output = new StringBuilder();
			var position = 0;
			for (var i = 0; i < count; i++)
			{
				var high = plain[i] >> 4;
				output.Append(Digits64[(high + key[position % key.Length]) % 64]);
				position++;
				var low = plain[i] & 0x0F;
				output.Append(Digits64[(low + key[position % key.Length]) % 64]);
				position++;
			}
			return output.ToString();
		}
	}
}
