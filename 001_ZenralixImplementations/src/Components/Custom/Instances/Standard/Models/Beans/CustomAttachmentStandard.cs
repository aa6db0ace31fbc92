/*
 * Models a file attached to a custom instance, built from arguments, from a data-access DTO or by
 * copying another attachment. The argument constructors chain down to the five-argument one, which
 * clears the id, field and server path and stamps the current UTC time; the longer constructors
 * then overwrite fields. Duplicate copies only the file's content and metadata onto an existing
 * attachment, keeping that attachment's identity.
 */
using System;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class CustomAttachmentStandard : CustomAttachment
    {
        public CustomAttachmentStandard()
        {
            Console.WriteLine("");
        }

        public CustomAttachmentStandard(string fileName,
            CustomAttachmentStatuses status = CustomAttachmentStatuses.Undefined, double latitude = 0,
            double longitude = 0, double altitude = 0)
        {
            _fileName = fileName;

            _id = 0;
            _fieldId = 0;
            _serverRelativePath = string.Empty;

            _status = status;

            // Constructors that chain here without setting their own time keep this UTC instant.
            _createdAt = DateTime.UtcNow;

            _longitude = longitude;
            _latitude = latitude;
            _altitude = altitude;
        }


        public CustomAttachmentStandard(string fileName,
            CustomAttachmentStatuses status = CustomAttachmentStatuses.Undefined, double latitude = 0,
            double longitude = 0, double altitude = 0, DateTime createdAt = default, string createdBy = null,
            int id = 0,
            string exifData = "")
            : this(fileName, status, latitude, longitude, altitude)
        {
            _id = id;
            // This runs after the chained constructor, so leaving createdAt out gives
            // default(DateTime), which is DateTime.MinValue, in place of the UTC time set there.
            _createdAt = createdAt;
            _createdBy = createdBy;
            
            ExifData = exifData;
        }


        public CustomAttachmentStandard(string fileName,
            CustomAttachmentStatuses status = CustomAttachmentStatuses.Undefined, double latitude = 0,
            double longitude = 0, double altitude = 0, DateTime createdAt = default, string createdBy = null, int id = 0,
            int fieldId = 0, string exifData = "", bool isFileField = false)
            : this(fileName, status, latitude, longitude, altitude, createdAt, createdBy, id, exifData)
        {
            // Adds the field link and file-field flag on top of the values set by the chained
            // constructor.
            _fieldId = fieldId;
            _isFileField = isFileField;
        }


        public CustomAttachmentStandard(int id,
            int fieldId, bool isFileField,
            string fileName,
            string serverRelativePath = "",
            string thumbServerRelativePath = "",
            CustomAttachmentStatuses
                status = CustomAttachmentStatuses.Undefined, double latitude = 0, double longitude = 0,
            double altitude = 0)
            : this(fileName, status, latitude, longitude, altitude)
        {
            // Keeps the chained UTC creation time; among the argument constructors, only this one
            // sets the thumbnail path.
            _id = id;

            _fieldId = fieldId;
            _isFileField = isFileField;

            _thumbServerRelativePath = thumbServerRelativePath;
            _serverRelativePath = serverRelativePath;
        }


        /// <summary>
        /// Does not chain, so any field not read from the DTO keeps its default value.
        /// </summary>
        public CustomAttachmentStandard(CustomAttachmentDto dto)
        {
            _id = dto.Id;
            _ciId = dto.CiId;
            _coId = dto.CoId;

            _fieldId = dto.FieldId;
            _isFileField = dto.IsFileField;

            // The DTO stores the time as a tick count added to default(DateTime): 0 gives
            // DateTime.MinValue, and the result has DateTimeKind Unspecified.
            _createdAt = new DateTime().AddTicks(dto.CreatedAt);
            _createdBy = dto.CreatedBy;
            _fileName = dto.FileName;
            _thumbServerRelativePath = dto.ThumbServerRelativePath;
            _serverRelativePath = dto.ServerRelativePath;

            // Status arrives as JSON text, so it must be a quoted enum name or a number, not a
            // bare name.
            _status = JsonConvert.DeserializeObject<CustomAttachmentStatuses>(dto.Status);

            _latitude = dto.Latitude;
            _longitude = dto.Longitude;
            _altitude = dto.Altitude;

            // Any source id that is not positive is stored as 0.
            _sourceAttachmentId = dto.SourceAttachmentId > 0 ? dto.SourceAttachmentId : 0;

            ExifData = dto.ExifData;
            FileSize = dto.FileSize;
        }

        /// <summary>
        /// Copies identity, links, creation data, both paths, status, coordinates, source id, EXIF
        /// data and file size from any CustomAttachment implementation.
        /// </summary>
        public CustomAttachmentStandard(CustomAttachment attachment)
        {
            _id = attachment.Id;
            _ciId = attachment.CiId;
            _coId = attachment.CoId;

            _fieldId = attachment.FieldId;
            _isFileField = attachment.IsFileField;

            _createdAt = attachment.CreatedAt;
            _createdBy = attachment.CreatedBy;
            _fileName = attachment.FileName;
            _serverRelativePath = attachment.ServerRelativePath;
            _thumbServerRelativePath = attachment.ThumbServerRelativePath;

            _status = attachment.Status;

            _longitude = attachment.Longitude;
            _latitude = attachment.Latitude;
            _altitude = attachment.Altitude;

            _sourceAttachmentId = attachment.SourceAttachmentId;

            ExifData = attachment.ExifData;
            FileSize = attachment.FileSize;
        }


        public override int CiId
        {
            get => _ciId;
            set => _ciId = value;
        }

        public override int CoId
        {
            get => _coId;
            set => _coId = value;
        }


        public override CustomAttachmentStatuses Status
        {
            get => _status;
            set => _status = value;
        }


        public override int? SourceAttachmentId
        {
            get => _sourceAttachmentId;
            set => _sourceAttachmentId = value;
        }


        /// <summary>
        /// Copies field, creation data, file name, both server paths, coordinates and EXIF data
        /// onto this attachment. Its id, CiId, CoId, status, source id, file-field flag and file
        /// size stay unchanged, so it keeps its own identity but gets the same stored paths.
        /// </summary>
        public void Duplicate(CustomAttachment attachment)
        {
            _fieldId = attachment.FieldId;
            _createdAt = attachment.CreatedAt;
            _createdBy = attachment.CreatedBy;
            _fileName = attachment.FileName;
            _serverRelativePath = attachment.ServerRelativePath;
            _thumbServerRelativePath = attachment.ThumbServerRelativePath;

            _longitude = attachment.Longitude;
            _latitude = attachment.Latitude;
            _altitude = attachment.Altitude;
            
            ExifData = attachment.ExifData;
        }
    }
}
