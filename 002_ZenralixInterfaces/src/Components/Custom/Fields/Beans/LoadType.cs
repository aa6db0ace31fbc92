namespace Zenralix.Interfaces.Components.Custom.Fields.Beans;

/// <summary>
/// Which set of a record's fields is loaded; Form loads the fields as a record form shows them.
/// </summary>
public enum LoadType
{
	Form = 0
}
