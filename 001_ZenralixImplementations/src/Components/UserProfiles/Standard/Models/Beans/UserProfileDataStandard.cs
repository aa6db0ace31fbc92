/*
 * Holds one user's profile and maps a stored record into it. The record constructor copies plain
 * columns directly, turns a tick count into a DateTime and rebuilds the work groups, role,
 * functions, regions and zones by parsing JSON text with Newtonsoft.Json. Most properties just
 * read and write their backing fields. Session and ServerTime adjust the value on read.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models.Dao;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Models.Beans
{
	[DataContract]
	public class UserProfileDataStandard : UserProfileData
	{
		public UserProfileDataStandard ()
		{
		}

		/// <summary>
		/// A JSON text of null gives a null collection or role rather than an empty one.
		/// </summary>
		public UserProfileDataStandard (UserProfileDto dto)
		{
			_id = dto.Id;
			_login = dto.Login;
			_password = dto.Password;
			_name = dto.Name;
			_surname = dto.Surname;
			_email = dto.Email;
			_session = dto.Session;
			// Counts ticks of 100 ns from 0001-01-01 with Kind Unspecified, so 864000000000 gives
			// 0001-01-02 00:00.
			_serverTime = new DateTime().AddTicks(dto.ServerTime);
			_workGroups = JsonConvert.DeserializeObject<System.Collections.Generic.HashSet<WorkGroup>> (dto.WorkGroup);
			_userRole = JsonConvert.DeserializeObject<UserRole> (dto.UserRole);
			_allowedFunctions = JsonConvert.DeserializeObject<System.Collections.Generic.IList<AllowFunction>> (dto.AllowedFunctions);
			_regions = JsonConvert.DeserializeObject<System.Collections.Generic.IList<UserRegion>> (dto.Regions);
			_zones = JsonConvert.DeserializeObject<System.Collections.Generic.IList<UserZone>> (dto.Zones);
			_otpToken = dto.OtpToken;
			_twoFactorActivated = dto.TwoFactorActivated;
			_twoFactorSecret = dto.TwoFactorSecret;
			_twoFactorOn = dto.TwoFactorOn;
		}

		public override int Id
		{
			get => _id;
            set => _id = value;
        }

		public override string Login
		{
			get => _login;
            set => _login = value;
        }

		public override string Session
		{
			// Never returns null, so callers can compare or concatenate without a null check.
			get => _session ?? string.Empty;
            set => _session = value;
        }

		public override string Name
		{
			get => _name;
            set => _name = value;
        }

		public override string Surname
		{
			get => _surname;
            set => _surname = value;
        }
		
		public override string Email
		{
			get => _email;
			set => _email = value;
		}
		
		public override DateTime ServerTime
		{
			// Local and Unspecified values are shifted by the machine's offset on every read,
			// which includes values built in the constructor. Values marked Utc are returned as
			// stored. A stored time of 12:00 Unspecified on a UTC+2 host reads as 10:00.
			get => _serverTime.ToUniversalTime();
			// Stores the value as given, without converting it to UTC.
			set => _serverTime = value;
		}

		public override string Password
		{
			get => _password;
			set => _password = value;
		}

		public override UserRole UserRole
		{
			get => _userRole;
            set => _userRole = value;
        }

		public override System.Collections.Generic.HashSet<WorkGroup> WorkGroup
		{
			get => _workGroups;
            set => _workGroups = value;
        }

		public override System.Collections.Generic.IList<AllowFunction> AllowedFunctions
		{
			get => _allowedFunctions;
            set => _allowedFunctions = value;
        }

		public override System.Collections.Generic.IList<UserRegion> Regions
		{
			get => _regions;
			set => _regions = value;
		}

		public override System.Collections.Generic.IList<UserZone> Zones
		{
			get => _zones;
			set => _zones = value;
		}

		public override string OtpToken
		{
			get => _otpToken;
			set => _otpToken = value;
		}
        
		public override bool TwoFactorActivated
		{
			get => _twoFactorActivated;
			set => _twoFactorActivated = value;
		}
        
		public override string TwoFactorSecret
		{
			get => _twoFactorSecret;
			set => _twoFactorSecret = value;
		}
        
		public override bool TwoFactorOn
		{
			get => _twoFactorOn;
			set => _twoFactorOn = value;
		}
        
		public override string Instance
		{
			get => _instance;
			set => _instance = value;
		}
	}
}
