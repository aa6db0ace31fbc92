/*
 * Removes locally stored custom instances whose configured expiry date has passed, working on a
 * background task. Remote settings list, per model alias, the field that holds the expiry date.
 * For each entry the object, the field and the local instances are resolved, and any missing piece
 * skips that entry. Expired instance ids are then cleared through the instance controller and
 * pruned from the instance caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceCaches.Resources;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.ExpiredData;

namespace Zenralix.Implementations.Components.Services.ExpiredData.Standard
{
    public class ExpiredDataServiceStandard: IExpiredDataService
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ExpiredDataServiceStandard>();
        
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly ICustomInstanceCacheResource _customInstanceCacheResource;
        private readonly ICustomObjectController _customObjectController;
        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomFieldController _customFieldController;

        public ExpiredDataServiceStandard(IRemoteSettingsController remoteSettingsController, ICustomInstanceCacheResource customInstanceCacheResource,
            ICustomObjectController customObjectController, ICustomInstanceController customInstanceController, ICustomFieldController customFieldController)
        {
            _remoteSettingsController = remoteSettingsController;
            _customInstanceCacheResource = customInstanceCacheResource;
            _customObjectController = customObjectController;
            _customInstanceController = customInstanceController;
            _customFieldController = customFieldController;
        }

        public void ClearExpiredInstances()
        {
            // Started with no await or continuation, so the caller returns at once and receives
            // neither a result nor an exception from the work.
            Task.Factory.StartNew(() =>
            {
                var remoteSettings = _remoteSettingsController.GetRemoteSettings();
                // A null CoCachingInfo list is treated as empty, so nothing is done.
                foreach (var item in remoteSettings.CoCachingInfo ?? new List<CoCachingInfoBean>())
                {
                    var customObject = _customObjectController.GetCustomObjectBy(item.ModelAlias);
                    if (customObject == null)
                    {
                        continue;
                    }
                    var customFields = _customFieldController.GetCustomFields(customObject.Id);
                    if(customFields == null || customFields.Count == 0)
                    {
                        continue;
                    }
                    // Field aliases are matched with exact, case-sensitive Equals.
                    var expiredField = customFields.FirstOrDefault(x => x.Alias.Equals(item.ExpiredFieldAlias));
                    if(expiredField == null)
                    {
                        continue;
                    }
                    var instances = _customInstanceController.GetModel().GetLocalInstancesBy(customObject.Id);
                    if (instances == null || instances.Count == 0)
                    {
                        continue;
                    }
                    var delInstances = SearchExpiredInstances(expiredField.Id, instances);
                    // Called even when no instance has expired, with an empty list.
                    _customInstanceController.ClearInstancesData(customObject.Id, delInstances);
                    RemoveInstancesFromCaches(customObject.Id, delInstances);
                }
            });
        }

        private static List<int> SearchExpiredInstances(int expiredFieldId, IList<CustomInstance> instances)
        {
            var delInstances = new List<int>();
            foreach (var instance in instances)
            {
                // Instances lacking the field or its value are kept. The expiry is compared with
                // local DateTime.Now, and an instance is removed only when its date is strictly
                // earlier.
                var expiredData = instance.DynamicParams.FirstOrDefault(x => x.Id == expiredFieldId);
                if(expiredData is { Value: not null })
                {
                    var expired = expiredData.Value.ToDateTime().Ticks;
                    if (expired < DateTime.Now.Ticks)
                    {
                        delInstances.Add(instance.Id);
                    }
                }
            }

            return delInstances;
        }

        private void RemoveInstancesFromCaches(int coId, IList<int> delInstances)
        {
            // ToList takes a snapshot of the caches first, because entries are updated or deleted
            // during the loop.
            foreach (var item in _customInstanceCacheResource.GetList().ToList())
            {
                var newCacheData = new List<Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans.CachingIdsData>();
                foreach (var cacheItem in item.CachingIds)
                {
                    // Only id lists for this object are filtered, and a filtered entry left with
                    // no ids is dropped; entries for other objects are copied unchanged.
                    if (cacheItem.CoId == coId)
                    {
                        var newCiIds = cacheItem.CiIds.Where(x => !delInstances.Contains(x)).ToList();
                        if(newCiIds.Count > 0)
                        {
                            newCacheData.Add(new(cacheItem.CoId, cacheItem.ViewId, newCiIds, cacheItem.Conditions));
                        }
                    }
                    else
                    {
                        newCacheData.Add(cacheItem);
                    }
                }
                // A cache left with no entries is deleted; otherwise it is rewritten, even if
                // nothing was removed.
                if(newCacheData.Count > 0)
                {
                    _customInstanceCacheResource.Update(item, newCacheData);
                }
                else
                {
                    _customInstanceCacheResource.Delete(item.Id);
                }
            }
        }
    }
}
