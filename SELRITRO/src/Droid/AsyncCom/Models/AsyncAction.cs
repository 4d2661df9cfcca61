/*
 * Row model for the asyncAction table: one queued action whose Type string decides which of its
 * other fields get sent. Sent marks whether that send succeeded.
 */
using System;
using SQLite;

namespace SELRITRO.Droid.AsyncCom.Models
{
	[Table("asyncAction")]
	public class AsyncAction
	{
		/// <summary>
		/// Assigned on insert; replay follows ascending Id, and the PostUsage repeat check takes
		/// the highest matching Id.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		//Has the action been already sent?
		[Indexed]
		public bool Sent { get; set; }

		//DateTime created
		public DateTime Created { get; set; }

		//Type of action, eg.: PostUsage, AddBookmark, AddFavorite, RemoveFavorite, FeedRate
		[MaxLength(20)]
		public string Type { get; set; }

		public int UserId { get; set; }
		public int StoryId { get; set; }
		public int EpisodeId { get; set; }

		//Listen, bookmarking..
		public int Completed { get; set; }
		public int TotalListeningTime { get; set; }
		public string StudentId { get; set; }
		public int Offset { get; set; }
		public string UDID { get; set; }
		public int Rating { get; set; }


		/// <summary>
		/// Renders a JSON-shaped string; the doubled braces come out as literal braces, and string
		/// values appear without quotes.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				"{{ \"id\": {0}, \"sent\": {1}, \"created\": {2}, \"type\": {3}, \"userId\": {4}, \"storyId\": {5}, \"episodeId\": {6}, \"completed\": {7}, \"totalListeningTime\": {8}, \"studentId\": {9}, \"offset\": {10}, \"udid\": {11}, \"rating\": {12} }}",
				this.Id,
				this.Sent,
				this.Created,
				this.Type,
				this.UserId,
				this.StoryId,
				this.EpisodeId,
				this.Completed,
				this.TotalListeningTime,
				this.StudentId,
				this.Offset,
				this.UDID,
				this.Rating
			);
		}
	}
}
