/*
 * Read-only view of a file attached to a record, filled from JSON through DataContract attributes
 * or by derived types through its protected fields. Every public setter except FileSize and
 * ExifData throws InvalidOperationException. Serialization callbacks convert created_at between
 * its string form and CreatedAt. The path getters prefix stored relative paths with a photos or
 * files base chosen by extension, and FileName falls back to deriving a name from that path.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CustomAttachment
{
    private const string KeyId = "id";
    private const string KeyLink = "link";
    private const string KeyThumb = "thumb";
    private const string KeyCreatedBy = "created_by";
    private const string KeyCreatedAt = "created_at";
    private const string KeyFieldId = "field_id";
    private const string KeyStatus = "status";
    private const string KeyFileField = "file_field";
    
    private const string BasePhotosServerPath = "/photos/custom_attachments/";
    private const string BaseFilesServerPath = "/files/custom_attachments/";

    /// <summary>
    /// Fields without DataMember, such as the ids, coordinates and file name, are never read from
    /// the payload and stay at their defaults unless a derived type sets them.
    /// </summary>
    protected int _coId;
    protected int _ciId;
    [DataMember(Name = KeyId)]
    protected int _id;
    [DataMember(Name = KeyLink)]
    protected string _serverRelativePath;
    [DataMember(Name = KeyThumb)]
    protected string _thumbServerRelativePath;
    protected string _fileName;
    [DataMember(Name = KeyCreatedBy)]
    protected string _createdBy;
    [DataMember(Name = KeyCreatedAt)]
    private string _createdAtStr;
    protected DateTime _createdAt;
    [DataMember(Name = KeyFieldId)]
    protected int? _fieldId;
    [DataMember(Name = KeyStatus)]
    protected CustomAttachmentStatuses _status = CustomAttachmentStatuses.Synced;
    [DataMember(Name = KeyFileField)]
    protected bool? _isFileField;
    protected double _latitude;
    protected double _longitude;
    protected double _altitude;
    protected int? _sourceAttachmentId;

    public int Id
    {
        get => _id;
        set => throw new InvalidOperationException();
    }

    public virtual int CiId
    {
        get => _ciId;
        set => throw new InvalidOperationException();
    }

    public virtual int CoId
    {
        get => _coId;
        set => throw new InvalidOperationException();
    }

    public string ServerRelativePath
    {
        get
        {
            // An empty or null stored path returns "" rather than a bare base directory.
            if (!String.IsNullOrEmpty(_serverRelativePath))
                return CombineWithBaseServerPath(_serverRelativePath);
            return String.Empty;
        }
        set => throw new InvalidOperationException();
    }

    public string ThumbServerRelativePath
    {
        get
        {
            if (!String.IsNullOrEmpty(_thumbServerRelativePath)) 
                return CombineWithBaseServerPath(_thumbServerRelativePath);
            return String.Empty;
        }
        set => throw new InvalidOperationException();
    }

    public string CreatedBy
    {
        get => _createdBy;
        set => throw new InvalidOperationException();
    }

    public string FileName
    {
        get
        {
            // A stored name wins; otherwise the name is taken from the full ServerRelativePath.
            if (!String.IsNullOrEmpty(_fileName))
                return _fileName;
            return GetFromPath(ServerRelativePath);
        }
        set => throw new InvalidOperationException();
    }

    public DateTime CreatedAt
    {
        get => _createdAt;
        set => throw new InvalidOperationException();
    }

    public int FieldId
    {
        get => _fieldId ?? default;
        set => throw new InvalidOperationException();
    }

    public bool IsFileField
    {
        get => _isFileField ?? default;
        set => throw new InvalidOperationException();
    }

    public virtual CustomAttachmentStatuses Status
    {
        get => _status;
        set => throw new InvalidOperationException();
    }

    public double Latitude
    {
        get => _latitude;
        set => throw new InvalidOperationException();
    }

    public double Longitude
    {
        get => _longitude;
        set => throw new InvalidOperationException();
    }

    public double Altitude
    {
        get => _altitude;
        set => throw new InvalidOperationException();
    }

    public virtual int? SourceAttachmentId
    {
        get => _sourceAttachmentId;
        set => throw new InvalidOperationException();
    }

    public int FileSize { get; set; }
    
    public string ExifData { get; set; }

    [OnDeserialized]
    private void OnDeserializing(StreamingContext context)
    {
        // Despite the name, this runs after deserialization. A missing created_at falls back to
        // the local current time, not UTC as AttachmentInfo uses.
        if (_createdAtStr is not null)
            _createdAt = Convert.ToString(_createdAtStr).ToDateTime();
        else
            _createdAt = DateTime.Now;
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        // Refreshes the created_at string from _createdAt before writing, so the string reflects
        // the field's value at write time.
        _createdAtStr = _createdAt.ToZenralixFormatString();
    }

    private string CombineWithBaseServerPath(string path)
    {
        // Both callers pass only non-empty paths, so index 0 exists.
        char firstChar = path[0];
        
        // A path that already starts with a directory or volume separator is treated as complete
        // and returned unchanged, so "/x/a.pdf" stays as it is.
        if (firstChar == Path.DirectorySeparatorChar || 
            firstChar == Path.AltDirectorySeparatorChar ||
            firstChar == Path.VolumeSeparatorChar)
            return path;
        
        string ext = Path.GetExtension(path);

        // Any other path is treated as relative. For example, "a.ext" becomes
        // "/photos/custom_attachments/a.ext" when IsImage accepts the extension, and
        // "/files/custom_attachments/a.ext" otherwise.
        string res = ext.IsImage()
            ? BasePhotosServerPath
            : BaseFilesServerPath;
        
        return res + path;
    }

    private string GetFromPath(string path)
    {
        if (String.IsNullOrEmpty(path))
            return String.Empty;
        
        // Relative paths such as the "/photos/..." values the ServerRelativePath getter returns may
        // not parse as a URI; they yield "".
        if (!Uri.TryCreate(path, UriKind.Absolute, out Uri uri) || !uri.IsFile)
            return String.Empty;
        
        // Only an absolute file URI reaches this line, and the last segment of its local path is
        // taken as the name.
        return Path.GetFileName(uri.LocalPath);
    }
}
