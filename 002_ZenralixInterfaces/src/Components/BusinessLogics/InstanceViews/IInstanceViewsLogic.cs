/*
 * Filters a coId's instances and updates its instance views. When no preference or parent is
 * given, priorityViewId defaults to -1 and the parent ids default to 0.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.InstanceViews
{
    public interface IInstanceViewsLogic
    {
        void FilterInstancesAndUpdateInstanceViews(int coId, IList<CustomInstance> instances, int priorityViewId = -1, int parentCoId = 0, int parentCiId = 0, int parentFieldId = 0);
    }
}
