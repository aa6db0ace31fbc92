/*
 * Mutable row of a grid view. It holds instance and object ids, parent object, instance and field
 * ids, the view id, the row's GridViewField cells, a background colour, custom actions and
 * attachments, plus state flags, a status and a sort field. No property has a default, so Fields,
 * Actions and Attachments stay null until assigned.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.PresenterItems;


public class GridViewRow
{
    public int InstanceId { get; set; }
    public int ObjectId { get; set; }
    public int ParentCoId { get; set; }
    public int ParentCiId { get; set; }
    public int ParentFieldId { get; set; }
    public int ViewId { get; set; }
    public IList<GridViewField> Fields { get; set; }
    public string RowBgColor { get; set; }
    public IList<CustomActionPresenterItem> Actions { get; set; }
    public IList<CustomAttachmentItem> Attachments { get; set; }
    public bool IsNotified { get; set; }
    public bool IsError { get; set; }
    public bool IsNoSync { get; set; }
    public bool CanOpenForm { get; set; }
    public GridViewRowStatuses Status { get; set; }
    public string SortField { get; set; }
    public bool IsLocked { get; set; }
    public bool IsSubmitted { get; set; }
    public bool Inserted { get; set; }
}
