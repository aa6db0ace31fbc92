/*
 * Keeps the custom fields for each coId in a concurrent dictionary and fills each entry from the
 * field controller the first time it is asked for. The constructor subscribes to the controller's
 * resource access event, and whenever that resource becomes Available again, each coId already
 * cached is reloaded. Reset empties the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

namespace Zenralix.Implementations.Components.BusinessLogics.Cache.Standard;

public class CacheLogic : ICacheLogic
{
    protected readonly ICustomFieldController _fieldController;
    private readonly IDictionary<int, IList<ICustomField>> _fields = 
        new ConcurrentDictionary<int, IList<ICustomField>>();

    public CacheLogic(ICustomFieldController fieldController)
    {
        _fieldController = fieldController ?? throw new ArgumentNullException(nameof(fieldController));
        _fieldController.ResourceAccessStatusChangeEvent += OnResourceAccessStatusChangeEvent;
    }

    /// <summary>
    /// A coId of zero or less returns a new empty list that is not cached. A cached empty list
    /// counts as a miss, so such a coId is queried again on each call.
    /// </summary>
    public IList<ICustomField> GetFieldsBy(int coId)
    {
        if (coId <= 0)
        {
            return new List<ICustomField>();
        }
        
        if (_fields.TryGetValue(coId, out var fields) && fields is { Count: > 0 })
        {
            return fields;
        }
            
        fields = GetFieldsFromDbBy(coId);
        _fields[coId] = fields;
        return fields;
    }

    public void Reset()
    {
        _fields.Clear();
    }
    
    /// <summary>
    /// A null answer from the controller becomes an empty list. Derived classes can override how
    /// fields are loaded.
    /// </summary>
    protected virtual IList<ICustomField> GetFieldsFromDbBy(int coId)
    {
        return _fieldController.GetCustomFields(coId) ?? new List<ICustomField>();
    }

    private void OnResourceAccessStatusChangeEvent(object sender, StatusesResourceAccessEventArgs args)
    {
        if (args.Value != Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
        {
            return;
        }

        foreach (var fieldCoId in _fields.Keys)
        {
            _fields[fieldCoId] = GetFieldsFromDbBy(fieldCoId);
        }
    }
}
