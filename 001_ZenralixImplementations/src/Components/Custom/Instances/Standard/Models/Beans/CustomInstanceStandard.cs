/*
 * Models one custom instance: a record with its attachments, comments, dynamic parameters, status,
 * times and parent links. It is built by copying another instance, from a DTO whose parameter
 * lists and status are stored as JSON text, or from a value holder that supplies only field
 * values. Most properties pass straight through to base fields, while Time and the attachment and
 * parameter lists turn a missing value into zero or a new empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class CustomInstanceStandard : CustomInstance
    {
        public CustomInstanceStandard()
        {
            Console.WriteLine("");
        }

        /// <summary>
        /// Takes the source's lists by reference, so both instances share the same attachment,
        /// comment and parameter lists; on a CustomInstanceStandard source, reading Attachments or
        /// DynamicParams first swaps a null list for an empty one.
        /// </summary>
        public CustomInstanceStandard(CustomInstance instance)
        {
            _ciId = instance.CiId;
            _coId = instance.CoId;

            _attachments = instance.Attachments;
            _comments = instance.Comments;

            _dynamicParams = instance.DynamicParams;
            _relatedParameters = instance.RelatedParameters;

            _inserted = instance.Inserted;

            _status = instance.Status;
            _message = instance.Message;
            _time = instance.Time;
            _lastModificationTime = instance.LastModificationTime;
            _lastSyncTime = instance.LastSyncTime;
            _createdViewId = instance.CreatedViewId;
            _initialCiId = instance.InitialCiId;
            _parentCoId = instance.ParentCoId;
            _parentCiId = instance.ParentCiId;
            _parentFieldId = instance.ParentFieldId;
        }

        /// <summary>
        /// Attachments and comments are passed in separately, not read from the DTO.
        /// </summary>
        public CustomInstanceStandard(CustomInstanceDto dto, IList<CustomAttachment> attachments,
            IList<CustomComment> comments)
        {
            _ciId = dto.CiId;
            _coId = dto.CoId;

            _attachments = attachments;
            _comments = comments;

            // A null JSON string leaves the list null; the DynamicParams getter later turns that
            // into an empty list.
            _dynamicParams = dto.DynamicParams == null ? null : JsonConvert.DeserializeObject<IList<CustomDynamicParam>>(dto.DynamicParams);
            _relatedParameters = dto.RelatedParameters == null ? null : JsonConvert.DeserializeObject<IList<CustomRelatedDynamicCount>>(dto.RelatedParameters);

            _inserted = dto.Inserted;

            // Status must be JSON text, such as a quoted enum name or a number.
            _status = JsonConvert.DeserializeObject<CustomInstanceStatuses>(dto.Status);
            _message = dto.Message;
            _time = dto.Time;
            _lastModificationTime = dto.LastModificationTime;
            _lastSyncTime = dto.LastSyncTime;
            _createdViewId = dto.CreatedViewId;
            _initialCiId = dto.InitialCiId;
            _parentCoId = dto.ParentCoId;
            _parentCiId = dto.ParentCiId;
            _parentFieldId = dto.ParentFieldId;
        }

        /// <summary>
        /// Builds a valid instance with empty attachment, comment and related lists and an empty
        /// message; the times, including Time and LastSyncTime, are left unset.
        /// </summary>
        public CustomInstanceStandard(CustomInstanceValueHolder holder)
        {
            _ciId = holder.Id;
            _coId = holder.CoId;

            _attachments = new List<CustomAttachment>();
            _comments = new List<CustomComment>();

            // Each field value becomes text through string interpolation, so a null value becomes
            // an empty string and numbers follow the current culture's format.
            _dynamicParams = holder.DynamicParamsValueHolders
                .Select(x => new CustomDynamicParamStandard(x.FieldAlias, x.DynParamId, $"{x.FieldValue}"))
                .Cast<CustomDynamicParam>()
                .ToList();

            _relatedParameters = new List<CustomRelatedDynamicCount>();

            _status = CustomInstanceStatuses.Valid;

            _inserted = holder.Inserted;
            _message = "";

            _createdViewId = holder.CreatedViewId;

            _initialCiId = holder.InitialCiId;

            _parentCoId = holder.ParentCoId;
            _parentCiId = holder.ParentCiId;
            _parentFieldId = holder.ParentFieldId;
        }

        public override CustomInstanceStatuses Status
        {
            get => _status;
            set => _status = value;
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

        public override long Time
        {
            // An unset time reads as 0.
            get => _time ?? 0;
            set => _time = value;
        }

        public override long LastModificationTime
        {
            get => _lastModificationTime;
            set => _lastModificationTime = value;
        }

        public override IList<CustomDynamicParam> DynamicParams
        {
            // A null list is replaced by a new empty one and kept, so callers can add to the list
            // they get back.
            get => _dynamicParams ?? (_dynamicParams = new List<CustomDynamicParam>());
            set => _dynamicParams = value;
        }

        public override IList<CustomAttachment> Attachments
        {
            get => _attachments ?? (_attachments = new List<CustomAttachment>());
            set => _attachments = value;
        }

        public override bool Inserted
        {
            get => _inserted;
            set => _inserted = value;
        }


        public override int CreatedViewId
        {
            get => _createdViewId;
            set => _createdViewId = value;
        }

        public override string Message
        {
            get => _message;
            set => _message = value;
        }


        public override int InitialCiId
        {
            get => _initialCiId;
            set => _initialCiId = value;
        }

        public override int ParentCoId
        {
            get => _parentCoId;
            set => _parentCoId = value;
        }

        public override int ParentCiId
        {
            get => _parentCiId;
            set => _parentCiId = value;
        }


        public override int ParentFieldId
        {
            get => _parentFieldId;
            set => _parentFieldId = value;
        }
    }
}
