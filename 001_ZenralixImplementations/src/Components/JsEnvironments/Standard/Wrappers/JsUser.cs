/*
 * Exposes the current user to script code through getter methods. Id, email, role name, full name
 * and workgroup membership are read from the wrapped IUser. The remaining methods return fixed
 * values without consulting it.
 */
using System;
using System.Linq;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsUser
    {
        public JsUser(Interfaces.Components.Users.Models.Beans.IUser user)
        {
            _user = user;
        }

        public int getId()
        {
            return _user.Id;
        }

        public string getEmail()
        {
            return _user.Email;
        }

        public string getRoleLevelName() => getRoleName();

        public string getRoleName()
        {
            return _user.Role.Name;
        }

        public string getFullName()
        {
            // String concatenation treats a null part as empty, so a name of A with a null surname
            // gives "A " with a trailing space.
            return _user.Name + " " + _user.Surname;
        }

        public bool canAtLeastRead()
        {
            return false;
        }

        public bool canAtLeastWrite()
        {
            return false;
        }

        public bool isAdmin()
        {
            return false;
        }

        public int getNearestSiteId()
        {
            return -1;
        }

        public string getStatus()
        {
            return "live";
        }

        public int getManagerId()
        {
            return 123;
        }

        public string getLogin()
        {
            return string.Empty;
        }

        public string getPhone()
        {
            return "1234567890";
        }

        public string getHostUrl()
        {
            return string.Empty;
        }

        public string getHostName()
        {
            return string.Empty;
        }

        public bool isBelongsToWorkgroup(int? id)
        {
            // A null id is rejected before the lookup. Otherwise the lifted comparison matches any
            // workgroup whose Id equals the value.
            return id != null && _user.WorkGroups.Any(x => x.Id == id);
        }

        public bool isBelongsToWorkgroup(object id)
        {
            try
            {
                // Convert.ToInt32 accepts numbers and numeric strings and rounds doubles to the
                // nearest even on ties, so 2.5 gives 2 and 3.6 gives 4. Input it cannot convert
                // throws and yields false. The int result binds to the int? overload, not back to
                // this one.
                return id != null && isBelongsToWorkgroup(Convert.ToInt32(id));
            }
            catch
            {
                return false;
            }
        }

        public bool isBelongsToWorkgroupByName(string name)
        {
            // object.Equals on strings compares ordinally and case-sensitively, so a workgroup
            // named Sales does not match sales.
            return !string.IsNullOrEmpty(name) && _user.WorkGroups.Any(x => Equals(x.Name, name));
        }

        public bool isBelongsToWorkgroupByAlias(string alias)
        {
            return false;
        }

        public string[] getWorkgroupNames()
        {
            var workGroups = _user.WorkGroups;
            // A null WorkGroups collection gives null, not an empty array.
            return workGroups?.Select(x => x.Name).ToArray();
        }

        public double getActualLatitude() => 0;

        public double getActualLongitude() => 0;

        public double getActualAltitude() => 0;

        public int[] getSiteIds()
        {
            return new int[] { };
        }

        public string getLocale()
        {
            return "en";
        }

        private readonly Interfaces.Components.Users.Models.Beans.IUser _user;
    }
}
