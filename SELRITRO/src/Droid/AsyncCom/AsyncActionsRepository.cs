/*
 * Keeps outgoing user actions in a local SQLite table and later replays the unsent ones against
 * the app's services. AddAction stamps each row with the current UTC time and inserts it, but
 * skips a PostUsage that repeats a recent one. ProcessActions reads the rows whose Sent flag is
 * false, dispatches each by its Type string and writes the Sent results back. The constructor
 * opens the connection and creates the table, and both methods depend on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SELRITRO.Droid.AsyncCom.Models;

using SELRITRO.Core.Models;


namespace SELRITRO.Droid.AsyncCom
{
    public class AsyncActionsRepository
    {
        private readonly SQLite.SQLiteAsyncConnection _dbConn;

        /// <summary>
        /// Opens async.db3 in the personal folder; with storeDateTimeAsTicks false, sqlite-net
        /// stores dates as text rather than ticks.
        /// </summary>
        public AsyncActionsRepository()
        {
            if (_dbConn == null)
            {
                var dbPath = FileAccessHelper.GetLocalFilePath("async.db3");
                _dbConn = new SQLite.SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: false);
                // The table creation is waited for, so the table exists before the first query or
                // insert arrives.
                _dbConn.CreateTableAsync<AsyncAction>().Wait();
            }
        }

		/// <summary>
		/// Returns true when the row is stored or when a PostUsage repeat is skipped; any exception
		/// is swallowed and yields false.
		/// </summary>
		public async Task<bool> AddAction(AsyncAction item)
		{
			bool success = false;

			try
			{
				if (item.Type == "PostUsage")
				{
					// A PostUsage counts as a repeat only if story, episode, offset, completed
					// flag and student all match; the newest such row is compared, sent or not.
					AsyncAction previous = (await _dbConn.Table<AsyncAction>()
						.Where(a => a.Type == "PostUsage" && a.StoryId == item.StoryId && a.EpisodeId == item.EpisodeId && a.Offset == item.Offset && a.Completed == item.Completed && a.StudentId == item.StudentId)
						.OrderByDescending(a => a.Id)
						.FirstOrDefaultAsync()
					);


					if (previous!=null){
						double elapsedMinutes = ( DateTime.UtcNow.Subtract(previous.Created).TotalMinutes );

						// Example: a match created 4 minutes ago gives 4 < 10, so true is returned
						// and nothing is inserted; at 12 minutes a new row is added.
						if (elapsedMinutes < 10){
							return true;
						}
					}
				}

				// Set just before insert, so the 10-minute window and the Created value sent with
				// PostUsage both count from queueing time.
				item.Created = DateTime.UtcNow;

				await _dbConn.InsertAsync(item);

				success = true;
            }
            catch (Exception)
            {
            }

            return success;
        }

		public async Task ProcessActions(WelveVia app){
			bool reloadBookmarks = false;

            // The list is loaded only when at least one row is pending.
            if (await _dbConn.Table<AsyncAction>().Where(a => a.Sent == false).CountAsync() > 0)
            {
				// Ascending Id replays actions in the order they were queued.
				List<AsyncAction> list = await _dbConn.Table<AsyncAction>()
					.Where(a => a.Sent == false)
                    .OrderBy(a => a.Id)
                    .ToListAsync();

                List<int> ids = new List<int>();

				foreach (AsyncAction item in list)
                {
                    //Confirm it's only sent once
                    if (ids.Contains(item.Id))
                        continue;

                    ids.Add(item.Id);

                    switch (item.Type)
                    {
                        case "PostUsage":
                            // A false result leaves Sent false, so the row is tried again on the
                            // next call.
                            item.Sent = await app.Services.PostUsage(item.UserId, item.StoryId, item.EpisodeId, item.Offset, item.TotalListeningTime, item.StudentId, item.Created);
                            break;
                        case "AddBookmark":
                            bool result = await app.Services.AddBookmark(item.UserId, item.EpisodeId, item.Offset);
                            if (result)
                            {
                                reloadBookmarks = true;
								item.Sent = true;
                            }
                            break;
                        case "AddFavorite":
                            item.Sent = await app.Services.AddFavorite(item.UserId, item.StoryId);
                            break;
                        case "RemoveFavorite":
                            item.Sent = await app.Services.RemoveFavorite(item.UserId, item.StoryId);
                            break;
                        case "FeedRate":
							RatingResponse ratingResponse = await app.Services.RateStory(item.UserId, item.StoryId, item.Rating);
							item.Sent = ( ratingResponse != null);
                            break;
                        default:
                            // Unknown types are marked sent so they do not stay pending.
                            item.Sent = true;
                            break;
                    }

                    // Writes back the Sent flags of the whole list after each item, so results
                    // reached so far are stored even if a later service call throws.
                    await _dbConn.UpdateAllAsync(list);
                }

                //We should reload bookmarks
                if (reloadBookmarks)
                {
                    // Runs once after the loop, however many bookmarks were added.
                    await app.ReloadBookmarks();
                }
            }

        }
    }
}
