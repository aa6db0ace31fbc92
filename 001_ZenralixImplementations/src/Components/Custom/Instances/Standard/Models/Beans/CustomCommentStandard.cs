/*
 * Models a comment on one field of a custom instance, built from arguments or from a data-access
 * DTO whose status arrives as JSON text.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class CustomCommentStandard : CustomComment
    {
        public CustomCommentStandard()
        {
        }

        public CustomCommentStandard(int id, int fieldId, string comment,
            CustomCommentStatuses status = CustomCommentStatuses.Added)
        {
            _id = id;
            _fieldId = fieldId;
            _comment = comment;
            _status = status;
            // Creation time is local time, not UTC, kept as a string in a fixed pattern; the en-GB
            // culture makes the output independent of the machine's culture.
            _createdAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("en-GB"));
            _createdBy = string.Empty;
        }

        public CustomCommentStandard(int coId, int ciId, int id, int fieldId, string comment,
            CustomCommentStatuses status = CustomCommentStatuses.Added)
            : this(id, fieldId, comment, status)
        {
            // Sets the instance keys after the chained constructor has filled id, field, text,
            // status and time.
            _coId = coId;
            _ciId = ciId;
        }

        public CustomCommentStandard(CustomCommentDto dto)
        {
            _coId = dto.CoId;
            _ciId = dto.CiId;
            _id = dto.Id;
            _parentId = dto.ParentId;

            _fieldId = dto.FieldId;

            // The stored creation string is taken as is, not regenerated.
            _createdAt = dto.CreatedAt;
            _createdBy = dto.CreatedBy;
            _comment = dto.Comment;

            // Status must be JSON text, such as a quoted enum name or a number.
            _status = JsonConvert.DeserializeObject<CustomCommentStatuses>(dto.Status);
        }
    }
}
