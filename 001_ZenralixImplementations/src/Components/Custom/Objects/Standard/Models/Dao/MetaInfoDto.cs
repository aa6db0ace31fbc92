/*
 * One CustomResourceInfoTable row holding the hash saved for a CoId and resource type. PrKey is
 * the auto-increment key, so the table itself does not stop a pair from appearing more than once.
 */
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao
{
    [Table("CustomResourceInfoTable")]
    public class MetaInfoDto
    {
        [PrimaryKey]
        [AutoIncrement]
        [Unique]
        public int PrKey { get; set; }

        public int CoId { get; set; }

        public string Type { get; set; }

        public string Hash { get; set; }

        public MetaInfoDto()
        {
        }

        public MetaInfoDto(int coId, string type, string hash)
        {
            CoId = coId;
            Type = type;
            Hash = hash;
        }
    }
}
