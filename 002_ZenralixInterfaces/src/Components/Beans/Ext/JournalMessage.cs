/*
 * Holds a journal text with its timestamp and orders messages by timestamp alone, so sorting a
 * list gives chronological order and the text plays no part.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.Ext;

public class JournalMessage: IComparable<JournalMessage>
{
    public const string KeyText = "text";
    public const string KeyDate = "date";
    
    [DataMember(Name = KeyText)]
    protected string _text;
    [DataMember(Name = KeyDate)]
    protected DateTime _date;
    
    public JournalMessage()
    {
        _text = string.Empty;
        _date = DateTime.Now;
    }

    public JournalMessage(string text, DateTime date)
    {
        _text = text;
        _date = date;
    }

    public int CompareTo(JournalMessage other)
    {
        // A null other sorts before every message.
        if (other is null)
        {
            return 1;
        }

        return _date.CompareTo(other._date);
    }

    /// <summary>
    /// Same date ordering as CompareTo but without the null check, so other must be non-null.
    /// </summary>
    public int ComparableByDate(JournalMessage other)
    {
        return _date.CompareTo(other._date);
    }
}
