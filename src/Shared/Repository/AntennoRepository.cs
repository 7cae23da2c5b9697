/*
 * Keeps the app's local data in one SQLite file through an async connection that each repository
 * instance opens, creating the eleven listed tables if they are missing. The config profile and
 * device tables are handled as single-record stores: the first row read decides whether a write
 * inserts or updates. Places, content items and their ContentItemPlace link rows are written and
 * deleted together, with link rows removed before or alongside the rows they point to. Content
 * items and issue reports come back with their places or photos filled in from the link and photo
 * tables. Getters read concrete row types and return them as interface lists through OfType.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain;
using Selvavan.Antenno.Mobile.Shared.Domain;

namespace Selvavan.Antenno.Mobile.Shared.Repository
{
    /// <summary>
    /// Each instance holds its own connection to the same file, but the device semaphore below is
    /// static and so is shared by every instance.
    /// </summary>
    public class AntennoRepository : IAntennoRepository
    {
        /// <summary>
        /// The one connection every method uses; the second constructor argument makes SQLite-net
        /// store DateTime values as ticks.
        /// </summary>
        private readonly SQLiteAsyncConnection _databaseConnection;

        /// <summary>
        /// Blocks on Wait so that no query can run before its table exists; a creation failure
        /// surfaces here as an AggregateException.
        /// </summary>
        public AntennoRepository()
        {
            //create our _database connection, stored in dbPath
            _databaseConnection = new SQLiteAsyncConnection(AntennoRepository.DatabaseFilePath, true);

            //attempt to create the table if it doesn't exist.
            _databaseConnection.CreateTablesAsync(
                CreateFlags.None,
                typeof(ConfigProfile),
                typeof(Device),
                typeof(Place),
                typeof(ContentItem),
                typeof(ContentItemPlace),
                typeof(Location),
                typeof(IssueReportType),
                typeof(Photo),
                typeof(IssueReport),
                typeof(ProviderLogo),
                typeof(IssueReportResponse))
                .Wait();
        }

        /// <summary>
        /// Every instance opens the same file, named under the Personal special folder, so separate
        /// instances share one database.
        /// </summary>
        private static string DatabaseFilePath
        {
            //create a SQLLite _database. stored in FileSystem.AppDataDirectory directory
            get {
                var dbPath = string.Empty;
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dbPath = System.IO.Path.Combine(folder, "AntennoDatabase.db3");
                return dbPath;
            } 
        }

        /// <summary>
        /// Returns the first ConfigProfile row, or null when the table is empty; the table is
        /// treated as holding one profile.
        /// </summary>
        public async Task<IConfigProfile?> GetConfigProfileAsync()
        {
            var result = await _databaseConnection.Table<ConfigProfile>()
                .FirstOrDefaultAsync();

            return result;
        }

        /// <summary>
        /// DeviceModified is stamped before the branch, so both insert and update persist the new
        /// time.
        /// </summary>
        public async Task<int> UpdateConfigProfileAsync(IConfigProfile configProfile)
        {
            configProfile.DeviceModified = DateTime.Now;

            // Uses the blocking getter only to test whether any profile row exists yet.
            var currentConfigProfile = this.GetConfigProfile();
            if (currentConfigProfile == null)
            {
                return await _databaseConnection.InsertAsync(configProfile);
            }
            else
            {
                // UpdateAsync matches on the primary key of the passed object, so it must carry
                // the stored row's key for a row to change.
                return await _databaseConnection.UpdateAsync(configProfile);
            }
        }

        // Create a SemaphoreSlim with a initial count of 1 and maximum count of 1
        private static SemaphoreSlim deviceUpdateSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The static semaphore admits one caller at a time across all instances, so two concurrent
        /// calls cannot both see an empty table and both insert a device.
        /// </summary>
        public async Task<int> UpdateDeviceAsync(IDevice device)
        {
            device.DeviceModified = DateTime.Now;

            await deviceUpdateSemaphore.WaitAsync();
            try
            {
                var currentDevice = await GetDeviceAsync();
                if (currentDevice == null)
                {
                    return await _databaseConnection.InsertAsync(device);
                }
                else
                {
                    // Rows stored with DeviceId 0 get the incoming id through a raw UPDATE before
                    // UpdateAsync writes the whole object; for example, a stored 0 and an incoming
                    // 42 leave the row with 42.
                    if (currentDevice.DeviceId == 0)
                    {
                        // Device Id was empty in old database, write it back with Device Update
                        string deviceIdQuery = @"
                            UPDATE Device 
                            Set DeviceId = ?
                            WHERE DeviceId = 0";

                        await _databaseConnection.ExecuteAsync(deviceIdQuery, device.DeviceId);
                    }

                    return await _databaseConnection.UpdateAsync(device);
                }
            }
            finally
            {
                // Releasing in finally means a failed insert or update does not leave the
                // semaphore held, which would block every later device write.
                deviceUpdateSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns null when the Device table is empty.
        /// </summary>
        public async Task<IDevice?> GetDeviceAsync()
        {
            var device = await _databaseConnection.Table<Device>()
                .FirstOrDefaultAsync();

            return device;
        }

        /// <summary>
        /// Blocking wrapper over GetDeviceAsync; it returns null when no device row exists, even
        /// though the return type is not marked nullable.
        /// </summary>
        public IDevice GetDevice()
        {
            IDevice? device = null;

            // Task.Run moves the await onto the thread pool, so its continuation does not need the
            // calling thread while that thread is blocked in Wait.
            var task = System.Threading.Tasks.Task.Run(async () =>
            {
                device = await GetDeviceAsync();
            });
            task.Wait();

            return device;
        }

        /// <summary>
        /// Blocks the caller until the query finishes; a query failure rethrows from t.Result
        /// inside the continuation and reaches the caller as an AggregateException from Wait.
        /// </summary>
        public IConfigProfile? GetConfigProfile()
        {
            // This follows the syncronous pattern, not async.
            IConfigProfile? configProfile = null;

            _databaseConnection.Table<ConfigProfile>()
                .FirstOrDefaultAsync()
                .ContinueWith(t =>
                {
                    configProfile = t.Result;
                }).Wait();

            return configProfile;
        }

        /// <summary>
        /// An empty table gives an empty list, not null.
        /// </summary>
        public async Task<IList<IPlace>> GetAllPlaces()
        {
            var places = await _databaseConnection.Table<Place>().ToListAsync();

            return places.OfType<IPlace>().ToList();
        }

        /// <summary>
        /// Unlike GetDeviceAsync, which takes only the first row, this returns every Device row.
        /// </summary>
        public async Task<IList<IDevice>> GetAllDeviceRecords_CH3316()
        {
            var devices = await _databaseConnection.Table<Device>().ToListAsync();

            return devices.OfType<IDevice>().ToList();
        }
        /// <summary>
        /// Returns every ConfigProfile row, where GetConfigProfileAsync reads only the first.
        /// </summary>
        public async Task<IList<IConfigProfile?>> GetAllConfigProfileRecords_CH3316()
        {
            var configProfiles = await _databaseConnection.Table<ConfigProfile>().ToListAsync();

            return configProfiles.OfType<IConfigProfile>().ToList();
        }
        public async Task<IList<IIssueReportType>> GetAllReportTypes()
        {
            var reportTypes = await _databaseConnection.Table<IssueReportType>().ToListAsync();
            return reportTypes.OfType<IIssueReportType>().ToList();
        }

        /// <summary>
        /// A DeviceModified of DateTime.MinValue marks a place never saved on this device, so it
        /// goes straight to insert without a lookup.
        /// </summary>
        public async Task<int> InsertOrUpdateNewLocation(IPlace newPlace)
        {
            if (newPlace.DeviceModified == DateTime.MinValue)
            {
                // Newly created record, simple insert
                return await InsertPlace(newPlace);
            }
            else
            {
                // If a place with the given PlaceId already exists, update its name
                var existingPlace = _databaseConnection.Table<Place>().Where(i => i.PlaceId == newPlace.PlaceId).FirstOrDefaultAsync().Result;
                // Only PlaceName is copied onto the stored row; other fields of newPlace are not
                // written on this path.
                if (existingPlace != null)
                {
                    existingPlace.PlaceName = newPlace.PlaceName;
                    return await _databaseConnection.UpdateAsync(existingPlace);
                }
                else
                {
                    // If not, create a new place as before
                    return await InsertPlace(newPlace);
                }
            }
        }

        /// <summary>
        /// Stamps the place and marks it dirty before any write, so the inserted row carries both.
        /// </summary>
        private async Task<int> InsertPlace(IPlace newPlace, bool hideFromPlaceList = false)
        {
            newPlace.DeviceModified = DateTime.Now;
            newPlace.IsDirty = true;

            // Only insert a new location if this is a custom place (LocationId is empty, not a pre-defined geofence)
            if (newPlace.Location != null && string.IsNullOrEmpty(newPlace.Location.LocationId))
            {
                // A fresh GUID becomes the location's key, and the Location row is inserted before
                // the place so the place can refer to it.
                newPlace.Location.LocationId = Guid.NewGuid().ToString();
                await _databaseConnection.InsertAsync(newPlace.Location);

                // Copies the generated id onto the place so the Place row links to the Location
                // just inserted.
                newPlace.LocationId = newPlace.Location.LocationId;
            }
            
            // A place with no Location, or one whose LocationId is already set, is inserted
            // without writing a Location row.
            return await _databaseConnection.InsertAsync(newPlace);
        }

        /// <summary>
        /// Returns null when no place has this id.
        /// </summary>
        public async Task<IPlace?> GetPlaceById(long placeId)
        {
            return await _databaseConnection.Table<Place>().Where(i => i.PlaceId == placeId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Looks up a Location by its string key and returns null when none matches.
        /// </summary>
        public async Task<ILocation?> GetPlaceCoordinates(string locationId)
        {
            return await _databaseConnection.Table<Location>().Where(i => i.LocationId == locationId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Runs one join query per content item, in sequence, to fill each item's Places list.
        /// </summary>
        public async Task<IList<IContentItem>> GetAllContentItems()
        {
            var contentItems = await _databaseConnection.Table<ContentItem>().ToListAsync();
            foreach (var contentItem in contentItems)
            {
                await PopulateContentItemLocations(contentItem);
            }
            return contentItems.OfType<IContentItem>().ToList();
        }

        public async Task<IContentItem?> GetContentItemById(long contentItemId)
        {
            // Places are loaded only when the item exists; otherwise null is returned unchanged.
            var contentItem = await _databaseConnection.Table<ContentItem>().Where(i => i.ContentItemId == contentItemId).FirstOrDefaultAsync();

            if (contentItem != null)
            {
                await PopulateContentItemLocations(contentItem);
            }

            return contentItem;
        }

        /// <summary>
        /// Keyed by LogoFilename; TryAdd keeps the first row for a repeated filename and skips the
        /// later ones.
        /// </summary>
        public async Task<ConcurrentDictionary<string, ProviderLogo>> GetProviderLogos()
        {
            var providerLogos = await _databaseConnection.Table<ProviderLogo>().ToListAsync();

            var dictionary = new ConcurrentDictionary<string, ProviderLogo>();
            foreach (var providerLogo in providerLogos)
            {
                dictionary.TryAdd(providerLogo.LogoFilename, providerLogo);
            }

            return dictionary;
        }

        public async Task InsertOrUpdateProviderLogo(ProviderLogo providerLogo)
        {
            // InsertOrReplace overwrites any stored logo that has the same primary key.
            await _databaseConnection.InsertOrReplaceAsync(providerLogo);
        }

        /// <summary>
        /// Stamps and marks the item dirty, writes it with InsertOrReplace, then writes each link
        /// from ContentItemPlaces; the returned count is from the item write only.
        /// </summary>
        public async Task<int> InsertOrUpdateContentItem(IContentItem contentItem)
        {
            int result = 0;

            contentItem.DeviceModified = DateTime.Now;
            contentItem.IsDirty = true;

            result = await _databaseConnection.InsertOrReplaceAsync(contentItem);

            var contentItemPlaces = contentItem.ContentItemPlaces?.Select(cli =>
            {
                // Each link is copied into a freshly resolved IContentItemPlace carrying only the
                // three id fields.
                var newContentItemPlace = BootStrapper.Resolve<IContentItemPlace>();
                newContentItemPlace.ContentItemPlaceId = cli.ContentItemPlaceId;
                newContentItemPlace.PlaceId = cli.PlaceId;
                newContentItemPlace.ContentItemId = cli.ContentItemId;
                return newContentItemPlace;
            }).ToArray();

            // A null ContentItemPlaces skips link writing; stored links that are absent from the
            // list are left as they are.
            if (contentItemPlaces != null)
            {
                foreach (var contentItemPlace in contentItemPlaces)
                {
                    await _databaseConnection.InsertOrReplaceAsync(contentItemPlace);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces contentItem.Places with every Place joined to the item through
        /// ContentItemPlace; an item with no links gets an empty list.
        /// </summary>
        private async Task PopulateContentItemLocations(IContentItem contentItem)
        {
            var places = await _databaseConnection.QueryAsync<Place>(@"
                SELECT Place.* 
                FROM Place 
                INNER JOIN ContentItemPlace cil ON Place.PlaceId = cil.PlaceId
                WHERE cil.ContentItemId = ?", contentItem.ContentItemId);

            contentItem.Places = places.OfType<IPlace>().ToList();
        }

        /// <summary>
        /// Link rows are deleted before the item; the returned value is the count from the last
        /// delete, the item itself, so 1 when it existed and 0 otherwise.
        /// </summary>
        public async Task<int> DeleteContentItem(IContentItem contentItem)
        {
            int result = 0;

            var contentItemPlaces = await _databaseConnection.Table<ContentItemPlace>()
                .Where(i => i.ContentItemId == contentItem.ContentItemId)
                .ToListAsync();

            foreach (var contentItemPlace in contentItemPlaces)
            {
                result = await _databaseConnection.DeleteAsync(contentItemPlace);
            }

            result = await _databaseConnection.DeleteAsync(contentItem);
            return result;
        }

        /// <summary>
        /// All five deletes run in one transaction, so a failure partway rolls back every one of
        /// them.
        /// </summary>
        public async Task<int> DeletePlaceAndItsContentItem(long placeId)
        {
            int result = 0;
            int rows = 0;

            string deleteContentItemPlaceQuery = "DELETE FROM ContentItemPlace WHERE PlaceId = ?";
            // The Location delete finds its key through a subquery on Place, so it must run before
            // the Place row is removed.
            string deleteLocationQuery = "DELETE FROM Location WHERE LocationId = (SELECT LocationId FROM Place WHERE PlaceId = ?);";
            string deletePlaceQuery = "DELETE FROM Place WHERE PlaceId = ?;";

            string deleteOrphanedContentItemPlaceQuery = @"DELETE FROM ContentItemPlace 
                        WHERE ContentItemPlaceId IN
                            (SELECT cip.ContentItemPlaceId
                                FROM ContentItemPlace cip 
                                LEFT JOIN Place pl ON cip.PlaceId = pl.PlaceId
                                WHERE pl.PlaceId IS NULL);";

            // Removes content items that no longer have any link row; for example, an item linked
            // only to the deleted place goes, while one also linked to another place stays.
            string deleteOrphanedPostsQuery = @"DELETE FROM ContentItem 
                    WHERE ContentItemId IN 
                        (SELECT ci.ContentItemId 
                            FROM ContentItem ci 
                            LEFT JOIN ContentItemPlace cip ON ci.ContentItemId = cip.ContentItemId 
                            WHERE cip.ContentItemPlaceId IS NULL);";

            string[] paramArray = new string[] { placeId.ToString() };

            await _databaseConnection.RunInTransactionAsync(conn =>
            {
                rows = conn.Execute(deleteContentItemPlaceQuery, paramArray);
                rows = conn.Execute(deleteLocationQuery, paramArray);
                rows = conn.Execute(deletePlaceQuery, paramArray);
                // The returned count comes from the Place delete, so it is 1 when the place
                // existed and 0 otherwise.
                result = rows;

                rows = conn.Execute(deleteOrphanedContentItemPlaceQuery);
                rows = conn.Execute(deleteOrphanedPostsQuery);
            });
            return result;
        }

        /// <summary>
        /// The IN list is built from the numeric ids, e.g. [4,9] becomes IN (4,9); an item linked
        /// to two of the listed places appears twice in the returned id list.
        /// </summary>
        public async Task<List<long>> DeleteContentItemForPlaceTopic(long topicId, List<long> placeIds)
        {
            // Find the content items of a topic linked to the given places
            var query = $@"
                SELECT ContentItem.* 
                FROM ContentItem 
                JOIN ContentItemPlace ON ContentItemPlace.ContentItemId = ContentItem.ContentItemId
                WHERE ContentItem.TopicId = ?
                AND ContentItemPlace.PlaceId IN ({string.Join(",", placeIds)})";

            // Only topicId is passed as a bound parameter; the place ids are already part of the
            // SQL text.
            var contentItems = await _databaseConnection.QueryAsync<ContentItem>(query, topicId);

            var contentItemIds = contentItems.Select(x => x.ContentItemId).ToList();

            await DeleteContentItemsByIds(contentItemIds);

            return contentItemIds;
        }

        /// <summary>
        /// Returns the ids of every content item of the topic, all of which are deleted together
        /// with their link rows.
        /// </summary>
        public async Task<List<long>> DeleteContentItemForTopic(long topicId)
        {
            var contentItems = await _databaseConnection.Table<ContentItem>()
                .Where(i => i.TopicId == topicId)
                .ToListAsync();
            var contentItemIds = contentItems.Select(x => x.ContentItemId).ToList();

            await DeleteContentItemsByIds(contentItemIds);

            return contentItemIds;
        }

        /// <summary>
        /// Does nothing when no item has this id; otherwise only the IsThanked flag changes before
        /// the update.
        /// </summary>
        public async Task ThankAContentItem(long contentItemId, bool isThanked)
        {
            var existingItem = await _databaseConnection.Table<ContentItem>().Where(i => i.ContentItemId == contentItemId).FirstOrDefaultAsync();

            if (existingItem != null)
            {
                existingItem.IsThanked = isThanked;
                await _databaseConnection.UpdateAsync(existingItem);
            }
        }

        /// <summary>
        /// Link rows are deleted before the content items they refer to.
        /// </summary>
        private async Task DeleteContentItemsByIds(List<long> contentItemIds)
        {
            // Delete the content item places first
            var cipQuery = $@"
                DELETE 
                FROM ContentItemPlace 
                WHERE ContentItemPlace.ContentItemId IN ({string.Join(",", contentItemIds)})";

            await _databaseConnection.ExecuteAsync(cipQuery);

            var ciQuery = $@"
                DELETE 
                FROM ContentItem 
                WHERE ContentItem.ContentItemId IN ({string.Join(",", contentItemIds)})";

            int rows = await _databaseConnection.ExecuteAsync(ciQuery);
        }

        /// <summary>
        /// Loads the matching rows, sets HasShownOnListView on each, then writes them back in a
        /// single UpdateAllAsync call.
        /// </summary>
        public async Task UpdateContentItemHasShownOnListViewFlag(List<long> contentItemIds)
        {
            var affectedRowsObjects = _databaseConnection.Table<ContentItem>()
                .Where(x => contentItemIds.Contains(x.ContentItemId))
                .ToListAsync().Result;

            foreach (var row in affectedRowsObjects)
            {
                row.HasShownOnListView = true;
            };

            await _databaseConnection.UpdateAllAsync(affectedRowsObjects);
        }
        public async Task ReplaceIssueReportTypesAsync(List<IIssueReportType> issueReportTypes)
        {
            // Delete and insert share one transaction, so the type list is replaced whole or, on
            // failure, left as it was.
            await _databaseConnection.RunInTransactionAsync(tran => {
                tran.DeleteAll<IssueReportType>();
                tran.InsertAll(issueReportTypes);
            });
        }

        public async Task<List<IIssueReportType>> GetIssueReportTypesAsync()
        {
            var issueReportTypes = await _databaseConnection.Table<IssueReportType>().ToListAsync();

            return issueReportTypes.OfType<IIssueReportType>().ToList();
        }

        /// <summary>
        /// Each report's Photos list is filled by a separate query, run one report after another.
        /// </summary>
        public async Task<IList<IIssueReport>> GetAllIssueReports()
        {
            var issueReports = await _databaseConnection.Table<IssueReport>().ToListAsync();

            foreach (var issueReport in issueReports)
            {
                issueReport.Photos = await GetPhotosByReportId(issueReport.IssueReportId);
            }

            return issueReports.OfType<IIssueReport>().ToList();
        }

        /// <summary>
        /// Returns null without a photo query when no report has this id.
        /// </summary>
        public async Task<IIssueReport?> GetIssueReportById(string issueReportId)
        {
            var issueReport = await _databaseConnection.Table<IssueReport>().Where(i => i.IssueReportId == issueReportId).FirstOrDefaultAsync();
            if (issueReport != null)
            {
                issueReport.Photos = await GetPhotosByReportId(issueReport.IssueReportId);
            }

            return issueReport;
        }

        /// <summary>
        /// Maps a server id to the local string id, giving null when no report matches.
        /// </summary>
        public async Task<string?> GetIssueReportIdByServerId(long serverId)
        {
            var issueReport = await _databaseConnection.Table<IssueReport>().Where(i => i.ServerId == serverId).FirstOrDefaultAsync();

            return issueReport?.IssueReportId;
        }

        /// <summary>
        /// Nothing is deleted when the report is not found; otherwise its photos are removed before
        /// the report row.
        /// </summary>
        public async Task DeleteIssueReport(string issueReportId)
        {
            var issueReport = await _databaseConnection.Table<IssueReport>()
                .Where(i => i.IssueReportId == issueReportId)
                .FirstOrDefaultAsync();

            if (issueReport != null)
            {
                await DeletePhotosByIssueReportId(issueReport.IssueReportId);
                var query = @"
                    DELETE 
                    FROM IssueReport 
                    WHERE IssueReportId = ?";

                await _databaseConnection.ExecuteAsync(query, issueReportId);
            }
        }

        private async Task DeletePhotosByIssueReportId(string issueReportId)
        {
            var query = @"
                    DELETE
                    FROM Photo
                    WHERE Photo.IssueReportId = ?";

            await _databaseConnection.ExecuteAsync(query, issueReportId);
        }

        private async Task<IList<IPhoto>> GetPhotosByReportId(string issueReportId)
        {
            string query = @"
                SELECT Photo.* 
                FROM Photo                 
                WHERE Photo.IssueReportId = ?";

            var results = await _databaseConnection.QueryAsync<Photo>(query, issueReportId);

            return results.OfType<IPhoto>().ToList();
        }

        /// <summary>
        /// The report row is written first, then its photo set is replaced; the returned count is
        /// from the report write.
        /// </summary>
        public async Task<int> InsertOrUpdateReport(IIssueReport report)
        {
            int result = 0;
            
            result = await _databaseConnection.InsertOrReplaceAsync(report);

            await InsertOrUpdatePhotos(report.Photos, report.IssueReportId);

            return result;
        }
        /// <summary>
        /// Every stored photo of the report is deleted, then each passed photo gets a new GUID and
        /// the report id and is inserted; photos must be non-null, and ids change on every save.
        /// </summary>
        private async Task InsertOrUpdatePhotos(IList<IPhoto> photos, string issueReportId)
        {
            await DeletePhotosByIssueReportId(issueReportId);
            IList<Task<int>> tasks = new List<Task<int>>();
            foreach (var photo in photos)
            {
                photo.PhotoId = Guid.NewGuid().ToString();
                photo.IssueReportId = issueReportId;
                tasks.Add(_databaseConnection.InsertOrReplaceAsync(photo));
            }

            // The inserts are started together and all awaited here before the method returns.
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Returns null when no report type has this id.
        /// </summary>
        public async Task<IIssueReportType?> GetIssueReportTypeById(long issueReportTypeId)
        {
            var issueReportType = await _databaseConnection.Table<IssueReportType>().Where(i => i.IssueReportTypeId == issueReportTypeId).FirstOrDefaultAsync();

            return issueReportType;
        }

        public async Task<int> InsertOrUpdateIssueReportResponse(IIssueReportResponse issueReportResponse)
        {
            // InsertOrReplace overwrites any response already stored under the same primary key.
            var result = await _databaseConnection.InsertOrReplaceAsync(issueReportResponse);

            return result;
        }

        public async Task<IIssueReportResponse?> GetIssueReportResponse(long issueReportResponseId)
        {
            var issueReportResponse = await _databaseConnection.Table<IssueReportResponse>()
                .Where(i => i.IssueReportResponseId == issueReportResponseId)
                .FirstOrDefaultAsync();

            return issueReportResponse;
        }

        /// <summary>
        /// Sort uses the default comparer of IssueReportResponse, so the order depends on its
        /// IComparable implementation and throws InvalidOperationException if it has none.
        /// </summary>
        public async Task<List<IIssueReportResponse>> GetIssueReportResponsesByIssueReportId(long issueReportId)
        {
            var issueReportResponses = await _databaseConnection.Table<IssueReportResponse>()
                .Where(i => i.IssueReportId == issueReportId)
                .ToListAsync();

            issueReportResponses.Sort();

            return issueReportResponses.OfType<IIssueReportResponse>().ToList();
        }
    }
}
