/*
 * Event arguments that carry the list of user info items. The list is set once by the constructor.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.UserInfo.Beans;

namespace Zenralix.Interfaces.Presenters.UserInfo.EventsArgs
{
	public class UserInfoArgs : EventArgs
	{
		public IList<UserInfoItem> Value { get; private set; }

		public UserInfoArgs(IList<UserInfoItem> value)
		{
			Value = value;
		}
	}
}
