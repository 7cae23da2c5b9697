/*
 * Models an issue report that is built up in the app, stored with SQLite under a GUID made on the
 * client, and serialized to JSON with local-only fields left out by JsonIgnore. It also defines
 * TrackableAction, a JSON record of one device activity. Changing the type through IssueReportType
 * or the position through SetLocationDetail clears IsTypeAndLocationChecked, and clearing that
 * wipes the resolved ProviderCode and LogoFileName, so the provider lookup has to run again after
 * every such change. IsDraft stays true until the report receives a report code.
 */
using System;
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class IssueReport : BaseModel, IIssueReport
    {
        IList<IPhoto> _photos;
        IIssueReportType _issueReportType;
        bool _isTypeAndLocationChecked = false;

        [PrimaryKey, Indexed, JsonIgnore]
        public string IssueReportId { get; set; } = Guid.NewGuid().ToString();

        public DateTime CreatedDate { get; set; } = DateTime.Now;

        // Used for tracking individual report against user reporting duplicate issue
        public long TrackingId { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public IssueReport() 
        { }

        [JsonIgnore]
        public IssueReportTab LastIssueReportTab { get; set; }

        [JsonProperty("IssueDescription")]
        public string Description { get; set; }

        [JsonIgnore]
        [Ignore]
        public IList<IPhoto> Photos
        {
            get
            {
                // Never returns null, because a missing list is replaced by an empty one on read;
                // ExpectedNumFiles and ToString rely on this to count without a check.
                if (_photos == null)
                {
                    _photos = new List<IPhoto>();
                }

                return _photos;
            }
            set
            {
                _photos = value;
            }
        }

        public long IssueReportTypeId { get; set; }

        [JsonIgnore]
        public string IssueReportTypeName { get; set; }

        [JsonIgnore]
        public string IssueReportTypeCategory { get; set; }

        [JsonIgnore]
        [Ignore]
        public IIssueReportType IssueReportType
        {
            get => _issueReportType;
            set
            {
                if (value != null)
                {
                    // The check stays set only if it was already true and the new type has the
                    // same id: going from type 5 to 5 keeps it, while 5 to 7 clears it and the
                    // provider fields with it. This line must run before IssueReportTypeId is
                    // overwritten, because it compares against the old id.
                    IsTypeAndLocationChecked = IsTypeAndLocationChecked && IssueReportTypeId == value.IssueReportTypeId;
                    IssueReportTypeId = value.IssueReportTypeId;
                    IssueReportTypeName = value.ReportType;
                    IssueReportTypeCategory = value.ReportTypeCategory;

                    _issueReportType = value;
                }
                else
                {
                    // Assigning null resets the id to 0 and both names to null, and always drops
                    // the check.
                    IsTypeAndLocationChecked = false;
                    IssueReportTypeId = 0;
                    IssueReportTypeName = null;
                    IssueReportTypeCategory = null;

                    _issueReportType = null;
                }
            }
        }

        public long ServerId { get; set; }

        public string AntennoReportCode { get; set; }

        public string ContactName { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public bool RememberContactDetails { get; set; }

        /// <summary>
        /// Tests the backing object, not IssueReportTypeId. That object is marked Ignore and never
        /// stored, so a report reloaded from the database reads as invalid until a type is assigned
        /// again.
        /// </summary>
        public bool IsReportTypeDataValid => _issueReportType != null;

        /// <summary>
        /// Both coordinates must be present; a value of 0 still counts as valid.
        /// </summary>
        public bool IsLocationDataValid => Lat != null && Lng != null;

        public bool IsReportDetailsDataValid { get; set; }

        public double? Lat { get; set; }
        public double? Lng { get; set; }

        // Address at location lat, lng
        public string AddressText { get; set; }

        // Used to show address at user location primary or secondary when location distance to address is far.
        public string AddressTextByLocationDistance => LocationDistance > CommonConstants.Validations.ReportClearAddress_MaxDistance ? CommonConstants.Messages.ReportLocation_AddressPlaceHolder_MapLocation_WithoutBrackets : StringHelpers.AddressTextWithoutCountry(AddressText);

        // AddressLat, AddressLng based on App computed geocode lat lng.
        // Address at user location / address when distance to location far.
        public double? AddressLat { get; set; }
        public double? AddressLng { get; set; }
        //Distance in meters between geocode lat lng of app and user coordinate selection.
        public double? LocationDistance { get; set; }

        /// <summary>
        /// Written to JSON as the enum name rather than its number; it stays None until
        /// SetLocationDetail supplies a source.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LocationSource LocationSource { get; set; } = LocationSource.None;

        // This has to be manually set back false anywhere we make a change to Type or Location so it triggers an update.
        [JsonIgnore]
        [Ignore]
        public bool IsTypeAndLocationChecked
        {
            get
            {
                return _isTypeAndLocationChecked;
            }

            set
            {
                // Any assignment of false, even when the flag is already false, wipes ProviderCode
                // and LogoFileName so stale provider details can't survive a change; assigning
                // true leaves them untouched.
                if (!value)
                {
                    ProviderCode = null;
                    LogoFileName = null;
                }

                _isTypeAndLocationChecked = value;
            }
        }

        // Set both location and addressText
        public void SetLocationDetail(double? lat, double? lng, string addressText, double? addressLat, double? addressLng, double? locationDistance, LocationSource locationSource)
        {
            // Overwrites every location field, nulls included, and then clears the check so the
            // provider lookup runs again for the new position.
            Lat = lat;
            Lng = lng;
            AddressText = addressText;
            AddressLat = addressLat;
            AddressLng = addressLng;
            LocationSource = locationSource;
            LocationDistance = locationDistance;
            IsTypeAndLocationChecked = false;
        }

        [Ignore]
        public bool IsDraft
        {
            get
            {
                // Both a null and an empty report code count as a draft.
                return string.IsNullOrEmpty(AntennoReportCode);
            }
        }

        /// <summary>
        /// Reading this count creates the empty photo list if none exists yet.
        /// </summary>
        [Ignore]
        public int ExpectedNumFiles => Photos.Count;

        [Ignore]
        public long ProfileId { get; set; }

        [Ignore]
        public long DeviceId { get; set; }

        [JsonIgnore]
        public string ProviderCode { get; set; }

        [JsonIgnore]
        public string LogoFileName { get; set; }

        public string ProviderWebsiteURL { get; set; }

        public bool IssueReportResponseEnabled { get; set; }

        public override string ToString()
        {
            return $"[Report: ReportId={IssueReportId}, TrackingId={TrackingId} Description={Description}, Contact={ContactName}, {PhoneNumber}, {EmailAddress}, RememberContactDetail: {RememberContactDetails}, PlaceId={AddressText} ({Lat}, {Lng}), IssueReportTypeId={IssueReportTypeId}, NumberOfPhotos={Photos.Count}, ServerId={ServerId}, ReportCode={AntennoReportCode}]";
        }
    }

    /// <summary>
    /// Describes one activity by a device on an object, with an optional second object. In JSON,
    /// ObjectType and ObjectId appear as TableName and RecordId and the second pair as TableName2
    /// and RecordId2, with enums written by name.
    /// </summary>
    public class TrackableAction : ITrackableAction
    {
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "TableName")]
        public TrackableObjectType ObjectType { get; set; }

        [JsonProperty(PropertyName = "RecordId")]
        public long ObjectId { get; set; }

        public string Activity { get; set; }

        public long DeviceId { get; set; }

        public DateTime ActivityDate { get; set; }

        [JsonProperty(PropertyName = "TableName2")]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public TrackableObjectType? ObjectType2 { get; set; }

        [JsonProperty(PropertyName = "RecordId2")]
        public long? ObjectId2 { get; set; }

        public override string ToString()
        {
            return $"[TrackableAction: ObjectType={ObjectType}, ObjectId={ObjectId}, ObjectType2={ObjectType2}, ObjectId2={ObjectId2}, Activity={Activity}, DeviceId={DeviceId}, ActivityDate={ActivityDate}]";
        }

    }
}
