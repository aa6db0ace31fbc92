using System.Dynamic;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A record as scripts work with it: its ids, its fields, field access by alias, validation and
	/// saving. Lower-case names are the names scripts use.
	/// </summary>
	public interface IJsInstanceWrapper
	{
		int objectId { get; set; }
		int instanceId { get; set; }
		int parentObjectId { get; set; }
		int parentInstanceId { get; set; }
		int parentFieldId { get; set; }
		int viewId { get; set; }
		IJsFieldData[] fields { get; set; }

		string getModelAliasName();
		/// <summary>
		/// True when the record is stored, not only being created.
		/// </summary>
		bool isPersisted();
		/// <summary>
		/// True when the wrapper points at no record (a model or record id of 0).
		/// </summary>
		bool IsEmpty();

		object getValueByField(string alias);
		object getVisibleValueByField(string alias);
		/// <summary>
		/// The value stored for the record, as opposed to the edited value in fields.
		/// </summary>
		object getOldValueByField(string alias);
		void setValueToField(string alias, object val);
		IJsFieldWrapper getFieldByAlias(string alias);
		bool isChanged();
		bool isChanged(string alias);

		/// <summary>
		/// Errors collected by validation and saving, as a script value; null when there are none.
		/// </summary>
		object getErrors();
		object CheckFields();
		bool validateFields();
		bool isValid();

		bool submit();
		void save();
		bool saveLocally();
		bool saveLocally(bool onlyIfValid);
		/// <summary>
		/// Sets the given field values, saves the record locally and returns it.
		/// </summary>
		IJsInstanceWrapper update(ExpandoObject param);
		void delete();
		IJsInstanceWrapper[] getAttachments();
	}
}
