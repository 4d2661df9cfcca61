/*
 * Extension methods that map the core Story model to the Android-side Story and ParcelableStory
 * types, and back from ParcelableStory. Every method returns null for null input. Each method
 * builds a fresh episode list, so the result shares no episode objects with the source. The
 * methods copy different sets of fields: ConvertToStory keeps only identity, position and audio
 * data. A round trip from core to parcelable and back keeps most story fields, but not Episode,
 * Ratings, AverageRating or each episode's Offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRITRO.Droid.DAL
{
	public static class StoryConverter
	{
		#region Methods
		
			/// <summary>
			/// Copies only Id, Name, Offset, Episode and AudioUrl; titles, ratings, thumbnails and
			/// other metadata do not survive this conversion.
			/// </summary>
			public static Story ConvertToStory(this SELRITRO.Core.Models.Story story)
			{
				if (story != null) 
				{
					Story droidStory = new Story ();
					List<Episode> eps = new List<Episode> ();

					// Episodes must be non-null because Count is read directly; an empty list
					// leaves eps empty and still assigned.
					if (story.Episodes.Count > 0) 
					{
						// Each episode keeps AudioUrl, Id and Offset only, in source order; Title
						// and Duration are dropped.
						eps.AddRange (from episode in story.Episodes select
						              new Episode  {
							AudioUrl = episode.AudioUrl,
							Id = episode.Id,
							Offset = episode.Offset
						});
					}

					droidStory.Id = story.Id;
					droidStory.Name = story.Name;
					droidStory.Offset = story.Offset;
					droidStory.Episode = story.Episode;
					droidStory.AudioUrl = story.AudioUrl;
					droidStory.Episodes = eps;

					return droidStory;
				}

				return null;
			}
			/// <summary>
			/// Unlike ConvertToStory, this copies the full story metadata so the parcelable can be
			/// turned back into a core Story with FromParcelableStory.
			/// </summary>
			public static ParcelableStory ConvertToParcelable(this SELRITRO.Core.Models.Story story)
			{
				if (story == null)
					return null;
			
				var parcelable = new ParcelableStory ();
				List<ParcelableEpisode> eps = new List<ParcelableEpisode> ();

				// As above, a null Episodes list would throw here, and an empty one yields an
				// empty list.
				if (story.Episodes.Count > 0) 
				{
					// Both OffsetAsString and Offset are copied here, while the reverse mapping
					// sets only OffsetAsString.
					eps.AddRange (from episode in story.Episodes select
					              new ParcelableEpisode  {
						Id = episode.Id,
						Title = episode.Title,
						Duration = episode.Duration,
						AudioUrl = episode.AudioUrl,
						                OffsetAsString = episode.OffsetAsString,
						                Offset = episode.Offset
					});
				}

				parcelable.Id = story.Id;
				parcelable.Fid = story.Fid;
				parcelable.Name = story.Name;
				parcelable.Author = story.Author;
				parcelable.Narrator = story.Narrator;
				parcelable.Publisher = story.Publisher;
				parcelable.Type = story.Type;
				parcelable.Age = story.Age;
				parcelable.Abridged = story.Abridged;
				parcelable.Description = story.Description;
				parcelable.FormattedDuration = story.FormattedDuration;
				parcelable.Thumbnail = story.Thumbnail;
				parcelable.Thumbnail328 = story.Thumbnail328;
				parcelable.Thumbnail430 = story.Thumbnail430;
				parcelable.Offset = story.Offset;
				parcelable.IdEpisode = story.IdEpisode;
				parcelable.Episode = story.Episode;
				parcelable.Cached = story.Cached;
				parcelable.AudioUrl = story.AudioUrl;
				parcelable.Duration = story.Duration;
				parcelable.Skippable = story.Skippable;
				parcelable.Published = story.Published;
				parcelable.PublishedDateTimeString = story.PublishedDateTimeString;
				parcelable.DisplayAds = story.DisplayAds;
				parcelable.IsFavorite = story.IsFavorite;
				parcelable.RatingCount = story.RatingCount;
				parcelable.Ratings = story.Ratings;
				parcelable.Rating = story.Rating;
				parcelable.MyRating = story.MyRating;
				parcelable.AverageRating = story.AverageRating;
				parcelable.Grade = story.Grade;
				parcelable.Language = story.Language;
				parcelable.Fiction = story.Fiction;
				parcelable.ATOS = story.ATOS;
				parcelable.ARPoints = story.ARPoints;
				parcelable.Lexile = story.Lexile;
				parcelable.Consumed = story.Consumed;
				parcelable.Episodes = eps;

				return parcelable;
			}
			/// <summary>
			/// Reverses ConvertToParcelable onto a new core Story; the story-level Offset is
			/// copied, but episode offsets come back only as OffsetAsString.
			/// </summary>
			public static SELRITRO.Core.Models.Story FromParcelableStory(this ParcelableStory story)
			{
				if (story == null)
					return null;
			
				var coreStory = new SELRITRO.Core.Models.Story ();
				List<SELRITRO.Core.Models.Episode> eps = new List<SELRITRO.Core.Models.Episode> ();

				if (story.Episodes.Count > 0) 
				{
					// Id, Title, Duration, AudioUrl and OffsetAsString are carried over; Offset is
					// not assigned directly, so the core episode's Offset depends on how the core
					// model handles OffsetAsString.
					eps.AddRange (from episode in story.Episodes select
						new SELRITRO.Core.Models.Episode  {
							Id = episode.Id,
							Title = episode.Title,
							Duration = episode.Duration,
							AudioUrl = episode.AudioUrl,
							OffsetAsString = episode.OffsetAsString
						});
				}

				// Episode, Ratings and AverageRating, which ConvertToParcelable sets, are read-only
				// here: they follow IdEpisode, RatingCount, Rating and MyRating, copied below.
				coreStory.Id = story.Id;
				coreStory.Fid = story.Fid;
				coreStory.Name = story.Name;
				coreStory.Author = story.Author;
				coreStory.Narrator = story.Narrator;
				coreStory.Publisher = story.Publisher;
				coreStory.Type = story.Type;
				coreStory.Age = story.Age;
				coreStory.Abridged = story.Abridged;
				coreStory.Description = story.Description;
				coreStory.FormattedDuration = story.FormattedDuration;
				coreStory.Thumbnail = story.Thumbnail;
				coreStory.Thumbnail328 = story.Thumbnail328;
				coreStory.Thumbnail430 = story.Thumbnail430;
				coreStory.Offset = story.Offset;
				coreStory.IdEpisode = story.IdEpisode;
				coreStory.Cached = story.Cached;
				coreStory.AudioUrl = story.AudioUrl;
				coreStory.Duration = story.Duration;
				coreStory.Skippable = story.Skippable;
				coreStory.Published = story.Published;
				coreStory.PublishedDateTimeString = story.PublishedDateTimeString;
				coreStory.DisplayAds = story.DisplayAds;
				coreStory.IsFavorite = story.IsFavorite;
				coreStory.RatingCount = story.RatingCount;
				coreStory.Rating = story.Rating;
				coreStory.MyRating = story.MyRating;
				coreStory.Grade = story.Grade;
				coreStory.Language = story.Language;
				coreStory.Fiction = story.Fiction;
				coreStory.ATOS = story.ATOS;
				coreStory.ARPoints = story.ARPoints;
				coreStory.Lexile = story.Lexile;
				coreStory.Consumed = story.Consumed;
				// The new list replaces the core model's list even when it is empty, so the result
				// never holds the parcelable's own episode objects.
				coreStory.Episodes = eps;

				return coreStory;
			}
		
		#endregion
	}
}
