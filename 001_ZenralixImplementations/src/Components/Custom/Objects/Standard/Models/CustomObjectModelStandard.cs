/*
 * Passes each read and write straight to an ICustomObjectDao; its only logic of its own is the
 * bulk replace and the existence check. SetCustomObjects wipes the table before inserting, so
 * afterwards the table holds just the given list. SetCustomObject on its own leaves the other rows
 * and upserts by Id.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models
{
    public class CustomObjectModelStandard : ICustomObjectModel, ICustomObjectModelReadOnly
    {
        private readonly ICustomObjectDao _dao;

        public CustomObjectModelStandard(ICustomObjectDao dao)
        {
            _dao = dao;
        }

        public void ClearLocalCustomObjects()
        {
            _dao.ClearTable();
        }

        public void ClearLocalCustomObjects(IList<int> ids)
        {
            foreach (int id in ids)
            {
                _dao.Remove(id);
            }
        }

        public void SetCustomObjects(IList<CustomObject> customObjects)
        {
            _dao.ClearTable();
            // Clearing first means the DAO's upsert by Id mostly inserts; if the list holds two
            // objects with the same Id, the second updates the row the first created.
            foreach (CustomObject customObject in customObjects)
            {
                SetCustomObject(customObject);
            }
        }

        public void SetCustomObject(CustomObject customObject)
        {
            _dao.Insert(customObject);
        }

        public void UpdateStatus(int id, CustomObjectStatuses status)
        {
            _dao.UpdateStatus(id, status);
        }

        public CustomObject GetCustomBy(int customId)
        {
            return _dao.Get(customId);
        }

        public CustomObject GetCustomBy(string alias)
        {
            return _dao.Get(alias);
        }

        public bool ContainsCustomObject(int coId)
        {
            // The DAO's Get returns null both for a missing row and for a failed query, so either
            // case reads as not contained.
            return GetCustomBy(coId) != null;
        }

        public IList<CustomObject> GetAvailableCustomObjects()
        {
            return _dao.GetList();
        }
    }
}
