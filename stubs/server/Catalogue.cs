// Catalogue of the stand-in for the app's web service: groups, stations, stories, schools and products read from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StandInServer
{
	public class Group
	{
		public int Id { get; set; }
		public string Description { get; set; }
	}

	public class StationEntry
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string ShortName { get; set; }
		public string Subtitle { get; set; }
		public List<int> Groups { get; set; } = new List<int>();
	}

	public class EpisodeEntry
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public double Seconds { get; set; }
	}

	public class StoryEntry
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Author { get; set; }
		public string Narrator { get; set; }
		public string Publisher { get; set; }
		public string Type { get; set; }
		public string Genre { get; set; }
		public string Age { get; set; }
		public string Grade { get; set; }
		public string Abridged { get; set; }
		public string Language { get; set; }
		public string Description { get; set; }
		public string Fiction { get; set; }
		public string ReadingLevel { get; set; }
		public string ArPoints { get; set; }
		public string Lexile { get; set; }
		public List<int> Stations { get; set; } = new List<int>();
		public List<EpisodeEntry> Episodes { get; set; } = new List<EpisodeEntry>();

		public double TotalSeconds { get { return Episodes.Sum(e => e.Seconds); } }
	}

	public class DurationRange
	{
		public string Name { get; set; }
		public double MinSeconds { get; set; }
		public double? MaxSeconds { get; set; }

		public bool Holds(double seconds)
		{
			return seconds >= MinSeconds && (MaxSeconds == null || seconds < MaxSeconds.Value);
		}
	}

	public class ProductIds
	{
		public List<string> Android { get; set; } = new List<string>();
		public List<string> Amazon { get; set; } = new List<string>();
		public List<string> Ios { get; set; } = new List<string>();
	}

	public class SchoolEntry
	{
		public string Country { get; set; }
		public string GeographicRegion { get; set; }
		public string Area { get; set; }
		public string School { get; set; }
		public string DomainPart { get; set; }
	}

	public class Catalogue
	{
		public static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true
		};

		public List<Group> Groups { get; set; } = new List<Group>();
		public List<StationEntry> Stations { get; set; } = new List<StationEntry>();
		public List<DurationRange> Durations { get; set; } = new List<DurationRange>();
		public ProductIds Products { get; set; } = new ProductIds();
		public List<StoryEntry> Stories { get; set; } = new List<StoryEntry>();

		[System.Text.Json.Serialization.JsonIgnore]
		public List<SchoolEntry> Schools { get; set; } = new List<SchoolEntry>();

		public static Catalogue Load(string dataDir)
		{
			var catalogue = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(Path.Combine(dataDir, "catalogue.json")), ReadOptions);
			catalogue.Schools = JsonSerializer.Deserialize<List<SchoolEntry>>(File.ReadAllText(Path.Combine(dataDir, "schools.json")), ReadOptions);
			return catalogue;
		}

		/// <summary>The data folder: the nearest "data" folder holding catalogue.json above the program's folder (the project's data/ when built in place).</summary>
		public static string FindDataDir()
		{
			foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					foreach (var candidate in new[] { Path.Combine(dir.FullName, "data"), Path.Combine(dir.FullName, "stubs", "server", "data") })
					{
						if (File.Exists(Path.Combine(candidate, "catalogue.json")))
							return candidate;
					}
				}
			}
			throw new DirectoryNotFoundException("No data folder with catalogue.json found; set DataDir.");
		}

		public StoryEntry Story(int id)
		{
			return Stories.FirstOrDefault(s => s.Id == id);
		}

		public StoryEntry StoryOfEpisode(int episodeId)
		{
			return Stories.FirstOrDefault(s => s.Episodes.Any(e => e.Id == episodeId));
		}

		public EpisodeEntry Episode(int episodeId)
		{
			return Stories.SelectMany(s => s.Episodes).FirstOrDefault(e => e.Id == episodeId);
		}

		public List<StoryEntry> StoriesOf(int stationId)
		{
			return Stories.Where(s => s.Stations.Contains(stationId)).ToList();
		}
	}
}
