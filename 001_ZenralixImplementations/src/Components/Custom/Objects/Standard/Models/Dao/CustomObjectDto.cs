/*
 * Maps a CustomObject to one row of CustomObjectsTable using SQLite-net attributes. PrKey is the
 * table's own auto-increment key, while Id carries the object's identifier and is the column the
 * DAO matches on. Update copies every column except PrKey from a CustomObject; both the
 * constructor and the DAO's upsert path use it.
 */
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao
{
    [Table("CustomObjectsTable")]
    public class CustomObjectDto
    {
        [PrimaryKey]
        [AutoIncrement]
        [Unique]
        public int PrKey { get; set; }

        public int Id { get; set; }

        public string Hash { get; set; }

        public string Plural { get; set; }

        public string IconURL { get; set; }

        public string IconFileName { get; set; }

        public string Singular { get; set; }

        public string JsVisibilityRule { get; set; }

        public string AccessScript { get; set; }

        public int Order { get; set; }

        public string Hashes { get; set; }

        public string Name { get; set; }

        public string Alias { get; set; }

        public bool System { get; set; }

        public string Status { get; set; }

        public CustomObjectDto()
        {
        }

        public CustomObjectDto(CustomObject data)
        {
            Update(data);
        }

        public void Update(CustomObject data)
        {
            Id = data.Id;
            Alias = data.Alias;
            Hash = data.Hash;
            // Hashes and Status are objects, so they are stored as JSON text; CustomObjectStandard
            // deserializes these same two columns when it reads a row.
            Hashes = JsonConvert.SerializeObject(data.Hashes);
            IconFileName = data.IconFileName;
            IconURL = data.IconURL;
            JsVisibilityRule = data.JsVisibilityRule;
            AccessScript = data.AccessScript;
            Name = data.Name;
            Order = data.Order;
            Plural = data.Plural;
            Singular = data.Singular;
            System = data.System;
            Status = JsonConvert.SerializeObject(data.Status);
        }
    }
}
