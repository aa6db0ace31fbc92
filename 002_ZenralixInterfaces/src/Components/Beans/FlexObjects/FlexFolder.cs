/*
 * Container element that groups other flex elements, nested folders included, and rolls up counts
 * over them. Each counter walks the content recursively. A folder (type Set) contributes its own
 * totals and is not counted itself, while every other element counts once. IsEmpty builds on two
 * of these counters, so a folder is empty while any mandatory field anywhere inside it is
 * unfilled.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Folder объектов (подкаталог)
// Хранит данные объекта
// Доступ по ключам элементов
[DataContract]
public class FlexFolder: FlexBase
{
    public const string KeyContent = "objects";
    [DataMember(Name = KeyContent)]
    protected List<FlexBase> _content;

    public FlexFolder(string id, string name = "", bool mandatory = false, bool lockFlex = false,
        List<FlexBase> content = null)
    {
        _id = id;
        _name = name;
        _mandatory = mandatory;
        _lock = lockFlex;
        // The Set tag is what the counters use to recognise nested folders.
        _type = FlexTypeString.GetValue(FlexType.Set);
        _content = content ?? new List<FlexBase>();
    }

    public virtual List<FlexBase> Content
    {
        get => _content;
        set => _content = value;
    }

    public int MandatoryCount
    {
        get
        {
            int count = 0;
            foreach (FlexBase element in _content)
            {
                if (element.GetFlexType() == FlexType.Set)
                {
                    // A Set element that is not a FlexFolder adds nothing, and a nested folder's
                    // own Mandatory flag is ignored.
                    count += (element as FlexFolder)?.MandatoryCount ?? 0;
                }
                else if (element.Mandatory)
                {
                    count = count + 1;
                }
            }
            return count;
        }
    }

    public int MandatoryFilled
    {
        get
        {
            int count = 0;
            foreach (FlexBase element in _content)
            {
                if (element.GetFlexType() == FlexType.Set)
                {
                    count += (element as FlexFolder)?.MandatoryFilled ?? 0;
                }
                else if (element.Mandatory && !element.IsEmpty())
                {
                    count = count + 1;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Counts leaf elements whether or not they are mandatory.
    /// </summary>
    public int FieldCount
    {
        get
        {
            int count = 0;
            foreach (FlexBase element in _content)
            {
                if (element.GetFlexType() == FlexType.Set)
                {
                    count += (element as FlexFolder)?.FieldCount ?? 0;
                }
                else
                {
                    count = count + 1;
                }
            }
            return count;
        }
    }

    public int FieldFilled
    {
        get
        {
            int count = 0;
            foreach (FlexBase element in _content)
            {
                if (element.GetFlexType() == FlexType.Set)
                {
                    count += (element as FlexFolder)?.FieldFilled ?? 0;
                }
                else if (!element.IsEmpty())
                {
                    count = count + 1;
                }
            }

            return count;
        }
    }

    public override FlexType GetFlexType()
    {
        return FlexType.Set;
    }

    public override bool IsEmpty()
    {
        // Example: 3 mandatory fields with 2 filled gives 3 != 2, so the folder is empty. A folder
        // with no mandatory fields is never empty, even with no content.
        return MandatoryCount != MandatoryFilled;
    }

    public void Add(FlexBase element)
    {
        _content.Add(element);
    }
}
