/*
 * Value type carrying the metadata of one attachment. It is either built from raw values for a new
 * local file, or copied field by field from an existing CustomAttachment.
 */
using System;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

public struct AttachmentInfo
{
    public AttachmentInfo(string fileName, int size, double latitude, double longitude, double altitude, DateTime createdAt = default, string createdBy = "", string exifData = "")
    {
        // -1 marks an attachment that has no id yet; the copying constructor puts the source's Id
        // here instead.
        TempId = -1;
        FileName = fileName;
        FileSize = size;
        Longitude = longitude;
        Latitude = latitude;
        Altitude = altitude;
        // A default DateTime means none was given, so the current UTC time is used; any other
        // value is kept as given.
        CreatedAt = createdAt == default ? DateTime.UtcNow : createdAt;
        CreatedBy = createdBy;
        ExifData = exifData;
    }

    public AttachmentInfo(CustomAttachment attachment)
    {
        TempId = attachment.Id;
        FileName = attachment.FileName;
        FileSize = attachment.FileSize;
        Longitude = attachment.Longitude;
        Latitude = attachment.Latitude;
        Altitude = attachment.Altitude;
        CreatedAt = attachment.CreatedAt;
        CreatedBy = attachment.CreatedBy;
        ExifData = attachment.ExifData;
    }

    public int TempId { get; set; }

    public string FileName { get; set; }

    public int FileSize { get; set; }

    public double Altitude { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public DateTime CreatedAt { get; set; }

    public string CreatedBy { get; set; }
    
    public string ExifData { get; set; }
}
