/*
 * Describes the resource of a CustomAppearance: a name, the ids of the fields involved and a label
 * template, all filled by deserialization. Every setter throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class AppearanceResource
	{
		#region Constants

		const string KeyName = "name";
		const string KeyFieldIds = "field_ids";
		const string KeyLabelTemplate = "label_template";

		#endregion

		#region Fields

		[DataMember(Name = KeyName)]
		string _name;

		/// <summary>
		/// Null when the "field_ids" key is absent. FieldIds returns this same list instance.
		/// </summary>
		[DataMember(Name = KeyFieldIds)]
		IList<int> _fieldIds;

		[DataMember(Name = KeyLabelTemplate)]
		string _labelTemplate;

		#endregion

		#region Properties

		public string Name
		{
			get { return _name; }
			set { throw new InvalidOperationException(); }
		}

		public IList<int> FieldIds
		{
			get { return _fieldIds; }
			set { throw new InvalidOperationException(); }
		}

		public string LabelTemplate
		{
			get { return _labelTemplate; }
			set { throw new InvalidOperationException(); }
		}

		#endregion
	}
}
