/*
 * Records one journal entry for a field of an instance; the caller supplies its CoId, CiId and
 * FieldId.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("JournalDynamicParamsTable")]
public class JournalDynamicParamDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }
    public int CoId { get; set; }
    public int CiId { get; set; }
    public int FieldId { get; set; }
    public string Text { get; set; }
    public long Date { get; set; }
    public string User { get; set; }
    
    public JournalDynamicParamDto()
    {
    }

    public JournalDynamicParamDto(int coId, int ciId, int fieldId, IJournalDynamicParam data)
    {
        CoId = coId;
        CiId = ciId;
        FieldId = fieldId;
        Text = data.Text;
        // Date is stored as ticks, and User as JSON with Newtonsoft's default formatting.
        Date = data.Date.Ticks;
        User = JsonConvert.SerializeObject(data.User);
    }
}
