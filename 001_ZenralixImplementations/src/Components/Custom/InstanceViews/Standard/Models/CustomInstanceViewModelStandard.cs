/*
 * Keeps a store of instance views up to date through the injected DAO. Grid views are keyed by
 * coId, conditions and query, and related views by coId plus parent instance, parent object,
 * parent field and query. Writes read the stored view, merge the incoming groups and items into it
 * in memory, delete the stored row, and insert the merged object with a sync time in whole seconds
 * from the server clock. Groups match by name or non-null id and items match by id, with the later
 * LastUpdateTime winning. Only CustomInstanceViewStandard objects are ever inserted. Reads pass
 * straight to the DAO or filter items by a time cutoff.
 */
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Dao;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models
{
    /// <summary>
    /// Exposes both the writable and the read-only model interfaces on one object, so both sides
    /// share the same DAO and clock.
    /// </summary>
    public class CustomInstanceViewModelStandard : ICustomInstanceViewModel, ICustomInstanceViewModelReadOnly
    {
        /// <summary>
        /// One logger shared by every instance; it is used only for debug traces of the write
        /// paths.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceViewModelStandard>();

        private readonly ICustomInstanceViewDao _dao;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;

        public CustomInstanceViewModelStandard(ICustomInstanceViewDao dao, IServerTimeProviderReadOnly serverTimeProvider)
        {
            _dao = dao;
            _serverTimeProvider = serverTimeProvider;
        }

        /// <summary>
        /// Writes each view through SetInstanceView, which inserts without deleting first, so any
        /// replacement of an existing row is left to the DAO.
        /// </summary>
        public void SetGridInstanceViews(int coId, string conditions, string query, IList<CustomInstanceView> instanceViews)
        {
            Logger.Debug($"Start SetGridInstanceViews");
            foreach (var view in instanceViews)
            {
                SetInstanceView(coId, conditions, query, view);
            }
        }

        /// <summary>
        /// Removes the grid row matching id, coId, conditions and query; the update paths call this
        /// before re-inserting.
        /// </summary>
        public void DeleteGridInstanceView(int coId, int id, string conditions, string query)
        {
            Logger.Debug($"DeleteGridInstanceView for coId: '{coId}', viewId: '{id}', " +
                              $"conditions: '{conditions ?? string.Empty}', query: '{query ?? string.Empty}'");
            _dao.RemoveGrid(id, coId, conditions, query);
        }

        /// <summary>
        /// Delete-then-insert: a non-null view's row is removed first, but the insert happens only
        /// for a CustomInstanceViewStandard. A null view does nothing, and a view of another type
        /// is deleted without being written back. The key fields are stamped onto the object so the
        /// stored copy matches the key used to insert it.
        /// </summary>
        public void CreateOrUpdateGridInstanceView(int coId,
            string conditions, string query, CustomInstanceView instanceView)
        {
            Logger.Debug($"CreateOrUpdateGridInstanceView for coId: '{coId}', viewId: '{instanceView?.Id ?? -1}', " +
                              $"conditions: '{conditions ?? string.Empty}', query: '{query ?? string.Empty}'");
            if (instanceView != null)
            {
                DeleteGridInstanceView(coId, instanceView.Id, conditions, query);
            }

            if (instanceView is CustomInstanceViewStandard customInstanceView)
            {
                customInstanceView.CoId = coId;
                customInstanceView.Conditions = conditions;
                customInstanceView.Query = query;
                customInstanceView.ViewType = CustomInstanceViewType.Grid;
                _dao.Insert(customInstanceView, coId, conditions, query, ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks));
            }
        }

        /// <summary>
        /// Merges an incoming grid view into the stored one instead of overwriting it. With no
        /// stored view the input is inserted as is. Otherwise groups and items from the input are
        /// folded into the stored copy, which is then saved through CreateOrUpdateGridInstanceView.
        /// </summary>
        public void UpdateInstancesInView(int coId, string conditions, string query, CustomInstanceView input)
        {
            Logger.Debug($"UpdateInstancesInView for coId: '{coId}', viewId: '{input?.Id ?? -1}', " +
                              $"conditions: '{conditions ?? string.Empty}', query: '{query ?? string.Empty}'");
            if (input == null)
            {
                return;
            }
            var fromDb = GetGridInstanceView(coId, input.Id, conditions, query);
            if (fromDb == null)
            {
                SetInstanceView(coId, conditions, query, input);
                return;
            }
            input.ListGroups.ToList().ForEach(groupItem =>
            {
                // The && binds tighter than ||, so a group matches on equal Name, or on equal Id
                // when that Id is non-null. A stored group with a null Name would throw here.
                var groupItemFromModel = fromDb.ListGroups.FirstOrDefault(x => x.Name.Equals(groupItem.Name) || (x.Id == groupItem.Id) && x.Id != null);
                if (groupItemFromModel == null)
                {
                    // An unmatched incoming group is appended whole, and its own Count goes with
                    // it.
                    fromDb.ListGroups.Add(groupItem);
                }
                else
                {
                    groupItem.ListCustomInstance.ToList().ForEach(instanceOfGroup =>
                    {
                        var customInstanceViewGroupItem = groupItemFromModel.ListCustomInstance.FirstOrDefault(x => x.Id == instanceOfGroup.Id);
                        
                        if (customInstanceViewGroupItem == null)
                        {
                            groupItemFromModel.ListCustomInstance.Add(instanceOfGroup);
                        }
                        else if (instanceOfGroup.LastUpdateTime > customInstanceViewGroupItem.LastUpdateTime)
                        {
                            var index = groupItemFromModel.ListCustomInstance.IndexOf(customInstanceViewGroupItem);
                            if (index != -1)
                                groupItemFromModel.ListCustomInstance[index] = instanceOfGroup;
                        }
                    });
                    // The group count never shrinks below the incoming count. For example, an
                    // incoming Count of 10 with 4 merged items gives 10; an incoming Count of 2
                    // with 4 merged items gives 4.
                    var count = Math.Max(groupItem.Count, groupItemFromModel.ListCustomInstance.Count);;
                    if (groupItemFromModel.Count != count)
                    {
                        var index = fromDb.ListGroups.IndexOf(groupItemFromModel);
                        if (index != -1)
                        {
                            // The group is rebuilt with a new CustomInstanceViewGroupStandard
                            // because the count is passed through its constructor. The same item
                            // list is passed on.
                            fromDb.ListGroups[index] = new CustomInstanceViewGroupStandard(groupItemFromModel.Id, groupItemFromModel.Name, count, groupItemFromModel.ListCustomInstance);
                        }
                    }
                }
            });
            CreateOrUpdateGridInstanceView(coId, conditions, query, fromDb);
        }

        /// <summary>
        /// Adds or refreshes one item. The tuple supplies the group name in Item1 and the two
        /// values for the new group item in Item2 and Item3; Item3 is also passed to a newly
        /// created view. A new group or item goes to the front of its list, at index 0.
        /// </summary>
        public void UpdateInstanceInView(int coId, int viewId, string conditions, string query, Tuple<string, int, long> instance)
        {
            var groupInstance = new CustomInstanceViewGroupItemStandard(instance.Item2, instance.Item3);
            var groupStandard = new CustomInstanceViewGroupStandard(null, instance.Item1, 1, new List<CustomInstanceViewGroupItem>
            {
                groupInstance
            });
            var mdl = GetGridInstanceView(coId, viewId, conditions, query);
            // With no stored view, a fresh one is built with a count of 1, holding one group with
            // a count of 1 and the single item.
            if (mdl == null)
            {
                var view = new CustomInstanceViewStandard(coId, viewId, 1, new List<CustomInstanceViewGroup>
                {
                    groupStandard
                }, instance.Item3)
                {
                    Conditions = conditions,
                    Query = query
                };

                SetInstanceView(coId, conditions, query, view);
                return;
            }

            // Groups are matched by name only here, unlike the merge methods, which also accept a
            // matching id.
            var group = mdl.ListGroups.FirstOrDefault(x => Equals(x.Name, instance.Item1));
            if (group == null)
            {
                mdl.ListGroups.Insert(0, groupStandard);
            }
            else
            {
                var groupInstFromModel = group
                    .ListCustomInstance.FirstOrDefault(x => x.Id == groupInstance.Id);
                if (groupInstFromModel == null)
                {
                    group.ListCustomInstance.Insert(0, groupInstance);
                }
                else
                {
                    if (groupInstance.LastUpdateTime > groupInstFromModel.LastUpdateTime)
                    {
                        var index = group.ListCustomInstance.IndexOf(groupInstFromModel);
                        if (index != -1)
                            group.ListCustomInstance[index] = groupInstance;
                    }
                }
                // After the change the group count is reset to the actual list length. For
                // example, a stored Count of 3 with 4 items now becomes 4.
                if (group.Count != group.ListCustomInstance.Count)
                {
                    var index = mdl.ListGroups.IndexOf(group);
                    if (index != -1)
                    {
                        mdl.ListGroups[index] = new CustomInstanceViewGroupStandard(group.Id, group.Name, group.ListCustomInstance.Count, group.ListCustomInstance);
                    }
                }
            }

            CreateOrUpdateGridInstanceView(coId, conditions, query, mdl);
        }

        /// <summary>
        /// Replaces a related view only when the incoming Hash is strictly greater. For example,
        /// stored 5 against incoming 5 or 4 returns without writing, while incoming 6 deletes the
        /// old row and inserts the new one. With no stored row the view is inserted directly.
        /// </summary>
        public void SetRelatedInstanceView(long id, int coId, int parentCiId, int parentCoId, int parentFieldId, string query,
            CustomInstanceView newRelated)
        {
            var related = _dao.GetRelated(newRelated.Id, coId, parentCiId, parentCoId, parentFieldId, query);
            if (related != null)
            {
                if (related.Hash >= newRelated.Hash)
                {
                    return;
                }
                _dao.RemoveRelated(newRelated.Id, coId, parentCiId, parentCoId, parentFieldId, query);
            }
            SetRelatedInstanceView(coId, parentCiId, parentCoId, parentFieldId, query, newRelated);
        }

        /// <summary>
        /// The related counterpart of UpdateInstancesInView. Items are only added, never replaced
        /// by newer copies. Each addition also raises the view-level total through Increase when
        /// the stored view is a CustomInstanceViewStandard.
        /// </summary>
        public void UpdateInstancesInRelatedView(long id, int coId, int parentCiId, int parentCoId, int parentFieldId,
            string query, CustomInstanceView inputRelated)
        {
            var fromDb = _dao.GetRelated(inputRelated.Id, coId, parentCiId, parentCoId, parentFieldId, query);
            if (fromDb == null)
            {
                SetRelatedInstanceView(id, coId, parentCiId, parentCoId, parentFieldId, query, inputRelated);
            }
            else
            {
                inputRelated.ListGroups.ToList().ForEach(groupItem =>
                {
                    var groupItemFromModel = fromDb.ListGroups.FirstOrDefault(x => x.Name.Equals(groupItem.Name) || (x.Id == groupItem.Id && x.Id != null));
                    if (groupItemFromModel == null)
                    {
                        fromDb.ListGroups.Add(groupItem);
                        if (fromDb is CustomInstanceViewStandard customInstanceViewStandard)
                        {
                            // A whole new group adds its own Count to the view total, not the
                            // length of its item list.
                            customInstanceViewStandard.Increase(groupItem.Count);
                        }
                    }
                    else
                    {
                        groupItem.ListCustomInstance.ToList().ForEach(instanceOfGroup =>
                        {
                            var model = groupItemFromModel.ListCustomInstance.FirstOrDefault(x => x.Id == instanceOfGroup.Id);
                            if (model == null)
                            {
                                groupItemFromModel.ListCustomInstance.Add(instanceOfGroup);
                                if (fromDb is CustomInstanceViewStandard customInstanceViewStandard)
                                {
                                    customInstanceViewStandard.Increase(1);
                                }
                            }
                        });
                        // Unlike the grid merge, the group count is taken straight from the list
                        // length, with no Math.Max against the incoming Count.
                        if (groupItemFromModel.Count != groupItemFromModel.ListCustomInstance.Count)
                        {
                            var index = fromDb.ListGroups.IndexOf(groupItemFromModel);
                            if (index != -1)
                            {
                                fromDb.ListGroups[index] = new CustomInstanceViewGroupStandard(groupItemFromModel.Id, groupItemFromModel.Name, groupItemFromModel.ListCustomInstance.Count,
                                    groupItemFromModel.ListCustomInstance);
                            }
                        }
                    }
                });
                // The stored row is deleted by the stored view's Id and the given query, then the
                // merged object is inserted with null conditions.
                _dao.RemoveRelated(fromDb.Id, coId, parentCiId, parentCoId,
                    parentFieldId, query);
                _dao.Insert(fromDb, coId, null, query, ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks));
            }
        }

        /// <summary>
        /// Loads the grid view under a null query, removes the listed item ids, and saves it back
        /// under the same null query. If no view is stored, both steps do nothing.
        /// </summary>
        public void RemoveInstances(int coId, int viewId, string conditions, IList<int> instances)
        {
            var model = _dao.GetGrid(viewId, coId, conditions, null);
            RemoveInstances(model, instances);
            CreateOrUpdateGridInstanceView(coId, conditions, null, model);
        }

        /// <summary>
        /// Same as RemoveInstances for a related view, loaded with a null query.
        /// CreateOrUpdateRelatedInstanceView then deletes and re-inserts it under the parent keys.
        /// </summary>
        public void RemoveInstancesFromRelated(int viewId, int coId, int parentCiId, int parentCoId, int parentFieldId,
            IList<int> instances)
        {
            var model = _dao.GetRelated(viewId, coId, parentCiId, parentCoId, parentFieldId, null);
            RemoveInstances(model, instances);
            CreateOrUpdateRelatedInstanceView(coId, model, parentCiId, parentCoId, parentFieldId);
        }

        /// <summary>
        /// Sets the reliability flag for one view of coId; the overload below applies it to coId
        /// without a view id.
        /// </summary>
        public void SetReliable(int viewId, int coId, bool isReliable)
        {
            _dao.SetReliable(viewId, coId, isReliable);
        }

        public void SetReliable(int coId, bool isReliable)
        {
            _dao.SetReliable(coId, isReliable);
        }

        /// <summary>
        /// Changes only the stored status of one grid row; the stored groups are not loaded or
        /// touched.
        /// </summary>
        public void SetStatusToGridInstanceView(int id, int coId, string conditions, string query,
            InstanceViewStatuses status)
        {
            _dao.SetStatusToGrid(id, coId, conditions, query, status);
        }

        /// <summary>
        /// Loads every grid view of coId and keeps those whose Id is in ids. Ids with no stored
        /// view are simply absent, and an empty ids list gives an empty result.
        /// </summary>
        public IList<CustomInstanceView> GetSpecifiedInstanceViews(IList<int> ids, int coId)
        {
            var models = _dao.GetGridList(coId).ToList();
            return models.FindAll(x => ids.Contains(x.Id));
        }

        /// <summary>
        /// timeSec is accepted but not passed to the DAO, so the full stored view is returned.
        /// </summary>
        public CustomInstanceView GetGridInstanceView(int coId, int viewId, string conditions, string query,
            long timeSec = 0)
        {
            return _dao.GetGrid(viewId, coId, conditions, query);
        }

        public CustomInstanceView GetRelatedInstanceView(int id, int coId, int parentCiId, int parentCoId,
            int parentFieldId, string query, long timeSec)
        {
            return _dao.GetRelated(id, coId, parentCiId, parentCoId, parentFieldId, query);
        }

        public IList<CustomInstanceView> GetRelatedInstanceViews(int id, int coId, int parentCiId, int parentCoId,
            string query, long timeSec)
        {
            return _dao.GetRelatedList(id, coId, parentCiId, parentCoId, query);
        }

        /// <summary>
        /// Returns copies of each group with items filtered by time. timeSec 0 keeps all items, and
        /// any other value keeps only items with LastUpdateTime strictly below it. Each copy keeps
        /// the stored Count even when items are filtered out. A missing view gives an empty list.
        /// </summary>
        public IList<CustomInstanceViewGroup> GetInstancesGroupsFromView(int coId, int viewId, string conditions,
            long timeSec)
        {
            var items = new List<CustomInstanceViewGroup>();
            var model = _dao.GetGrid(viewId, coId, conditions, null);
            if (model != null)
            {
                foreach (var group in model.ListGroups)
                {
                    var groupStandard = new CustomInstanceViewGroupStandard(group.Id, group.Name, group.Count,
                        group.ListCustomInstance.Where(x => timeSec == 0 || x.LastUpdateTime < timeSec).ToList());
                    items.Add(groupStandard);
                }
            }
            return items;
        }

        /// <summary>
        /// Looks up the group by Id, not name, and applies the same timeSec filter as
        /// GetInstancesGroupsFromView. A missing view or group gives an empty list rather than
        /// null.
        /// </summary>
        public IList<CustomInstanceViewGroupItem> GetInstancesFromView(int coId, int viewId, string conditions, int groupId, long timeSec)
        {
            var model = _dao.GetGrid(viewId, coId, conditions, null);
            if (model == null)
            {
                return new List<CustomInstanceViewGroupItem>();
            }
            var modelGroup = model.ListGroups.FirstOrDefault(x => x.Id == groupId);
            if (modelGroup == null)
            {
                return new List<CustomInstanceViewGroupItem>();
            }
            return modelGroup.ListCustomInstance.Where(x => timeSec == 0 || x.LastUpdateTime < timeSec).ToList();
        }

        /// <summary>
        /// Collects the item ids across every grid view of coId. Views with null ListGroups are
        /// skipped. An id already gathered from an earlier group or view is not added again.
        /// </summary>
        public IList<int> GetInstancesFromViews(int coId)
        {
            var ids = new List<int>();
            var models = _dao.GetGridList(coId);
            foreach ( var model in models)
            {
                var groups = model.ListGroups;
                if (groups != null)
                {
                    groups.ToList().ForEach(ciGroup =>
                    {
                        ids.AddRange(ciGroup.ListCustomInstance.Where(x => !ids.Contains(x.Id)).Select(z => z.Id).ToList());
                    });
                }
                Console.WriteLine(ids);
            }
            return ids;
        }

        /// <summary>
        /// Returns the earliest LastUpdateTime over all groups of the view; groupId does not narrow
        /// the search. With no view, or with no group holding items, the current server time in
        /// ticks is returned instead.
        /// </summary>
        public long GetMinInstanceTime(int coId, int viewId, string conditions, int groupId)
        {
            var model = _dao.GetGrid(viewId, coId, conditions, null);
            if (model == null)
            {
                return _serverTimeProvider.CurrentTime.Ticks;
            }
            var modelGroup = model.ListGroups.FirstOrDefault(x => x.ListCustomInstance?.Count > 0);
            if (modelGroup == null)
            {
                return _serverTimeProvider.CurrentTime.Ticks;
            }
            // Seeds the minimum with the first item of the first non-empty group. Example: groups
            // holding times [30, 20], [] and [15] give a seed of 30, then 20, then 15.
            var minTime = modelGroup.ListCustomInstance.FirstOrDefault()?.LastUpdateTime ?? 0;
            model.ListGroups.ToList().ForEach(curGroup =>
            {
                if (curGroup.ListCustomInstance != null && curGroup.ListCustomInstance.Count > 0)
                {
                    var minTimeOfGroup = curGroup.ListCustomInstance.Min(x => x.LastUpdateTime);
                    if (minTimeOfGroup < minTime)
                    {
                        minTime = minTimeOfGroup;
                    }
                }
            });
            return minTime;
        }

        /// <summary>
        /// Returns 0 when the view is missing or none of its groups has items. Otherwise it sums
        /// the actual list lengths, not the stored Count values.
        /// </summary>
        public int GetInstancesCount(int coId, int viewId, string conditions, string query, int groupId)
        {
            var model = _dao.GetGrid(viewId, coId, conditions, query);
            var modelGroup = model?.ListGroups?.FirstOrDefault(x => x.ListCustomInstance?.Count > 0);
            if (modelGroup == null)
            {
                return 0;
            }
            // groupId 0 (default) means all groups. Any other value sums only the groups with that
            // Id, and gives 0 if none match.
            var groups = groupId != default ? model.ListGroups.Where(x => x.Id == groupId) : model.ListGroups;
            var count = 0;
            groups.ToList().ForEach(curGroup =>
            {
                if (curGroup.ListCustomInstance != null)
                {
                    count += curGroup.ListCustomInstance.Count;
                }
            });
            return count;
        }
        
        
        /// <summary>
        /// Inserts without deleting first and forces ViewType to Grid along with the key fields. An
        /// entry that is not a CustomInstanceViewStandard, including null, is ignored.
        /// </summary>
        private void SetInstanceView(int coId, string conditions, string query, CustomInstanceView entry)
        {
            Logger.Debug($"SetInstanceView for coId: '{coId}', viewId: '{entry?.Id ?? -1}', " +
                              $"conditions: '{conditions ?? string.Empty}', query: '{query ?? string.Empty}'");
            if (entry is CustomInstanceViewStandard standard)
            {
                standard.CoId = coId;
                standard.ViewType = CustomInstanceViewType.Grid;
                standard.Conditions = conditions;
                standard.Query = query;
                _dao.Insert(standard, coId, conditions, query, ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks));
            }
        }

        /// <summary>
        /// Stamps all four parent keys and the Related type, then inserts with null conditions. As
        /// with SetInstanceView, non-standard views are not written.
        /// </summary>
        private void SetRelatedInstanceView(int coId, int parentCiId, int parentCoId,
            int parentFieldId, string query, CustomInstanceView related)
        {
            Logger.Debug($"SetRelatedInstanceView for coId: '{coId}', viewId: '{related?.Id ?? -1}', " +
                              $"parentCiId: '{parentCiId}', parentCoId: '{parentCoId}', parentFieldId: '{parentFieldId}'");
            if (related is CustomInstanceViewStandard standard)
            {
                standard.CoId = coId;
                standard.ParentCoId = parentCoId;
                standard.ParentCiId = parentCiId;
                standard.ParentFieldId = parentFieldId;
                standard.ViewType = CustomInstanceViewType.Related;
                standard.Query = query;
                _dao.Insert(standard, coId, null, query, ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks));
            }
        }

        /// <summary>
        /// Converts DateTime ticks to whole seconds by integer division, truncating any fraction.
        /// For example, 25,000,000 ticks at 10,000,000 per second gives 2.
        /// </summary>
        private static long ConstructTimeOfLastSync(long ticks)
        {
            return ticks / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// Deletes the related row by id and parent keys with a null query, then inserts with null
        /// conditions and query. ParentFieldId is not reassigned here, so the inserted object keeps
        /// the value it was loaded with.
        /// </summary>
        private void CreateOrUpdateRelatedInstanceView(int coId,
            CustomInstanceView instanceView, int parentCiId, int parentCoId,
            int parentFieldId)
        {
            Logger.Debug($"CreateOrUpdateRelatedInstanceView for for coId: '{coId}', " +
                              $"viewId: '{instanceView?.Id ?? -1}', parentCiId: '{parentCiId}', parentCoId: '{parentCoId}', " +
                              $"parentFieldId: '{parentFieldId}'");
            if (instanceView != null)
            {
                DeleteRelatedInstanceView(coId, instanceView.Id, parentCiId,
                    parentCoId, parentFieldId);
            }

            if (instanceView is CustomInstanceViewStandard customInstanceView)
            {
                customInstanceView.CoId = coId;
                customInstanceView.ParentCiId = parentCiId;
                customInstanceView.ParentCoId = parentCoId;
                customInstanceView.ViewType = CustomInstanceViewType.Related;
                _dao.Insert(customInstanceView, coId, null, null,
                    ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks));
            }
        }


        /// <summary>
        /// Removal always passes a null query, so it targets the related row stored without one.
        /// </summary>
        private void DeleteRelatedInstanceView(int coId, int id, int parentCiId,
            int parentCoId, int parentFieldId)
        {
            Logger.Debug($"DeleteRelatedInstanceView for coId: '{coId}', viewId: '{id}', " +
                              $"parentCiId: '{parentCiId}', parentCoId: '{parentCoId}', parentFieldId: '{parentFieldId}'");
            _dao.RemoveRelated(id, coId, parentCiId, parentCoId, parentFieldId,
                null);
        }

        /// <summary>
        /// Each group's matching items are copied to a list before removal, so RemoveInstance does
        /// not change the sequence being enumerated. The view total drops by one per removed item.
        /// A null view is treated as having no groups.
        /// </summary>
        private static void RemoveInstances(CustomInstanceView instanceView, IList<int> instances)
        {
            foreach (var group in instanceView?.ListGroups ?? new List<CustomInstanceViewGroup>())
            {
                foreach (var inst in group.ListCustomInstance.Where(x => instances.Contains(x.Id)).ToList())
                {
                    group.RemoveInstance(inst);
                    if (instanceView is CustomInstanceViewStandard customInstanceView)
                    {
                        customInstanceView.Decrease(1);
                    }
                }
            }
        }

    }
}
