/*
 * Holds one contact record in flat form: its id, the four match fields, the state code, the parent
 * customer reference and a list of raw name/value pairs. Every member is a plain get/set property
 * with no checks, so each field keeps its default until a caller assigns it.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using TelriNia.Xrm.OrganizationService;

namespace Power_Merge.Utilities
{
	public class EntityRecord
	{
		
		private System.Guid _primaryKey;
		
		private string _attr_first_Name;
		
		private string _attr_last_Name;
		
		private string _attr_email;
		
		private string _attr_accountName;
		
		/// <summary>
		/// Kept as a string, not the numeric or option-set value.
		/// </summary>
		private string _state_code;
		
		/// <summary>
		/// Held as an EntityReference rather than a name, so it keeps the reference object as
		/// given.
		/// </summary>
		private EntityReference _parentcustomerid;
		
		/// <summary>
		/// Starts null; a caller must assign a list before adding pairs to it.
		/// </summary>
		private System.Collections.Generic.List<TelriNia.Xrm.OrganizationService.KeyValuePair<string, object>> _attributeCollection;
		
		public EntityRecord()
		{
		}
		
		public System.Guid Primary_Id
		{
			get
			{
				return this._primaryKey;
			}
			set
			{
				this._primaryKey = value;
			}
		}
		
		public string First_Name
		{
			get
			{
				return this._attr_first_Name;
			}
			set
			{
				this._attr_first_Name = value;
			}
		}
		
		public string Last_Name
		{
			get
			{
				return this._attr_last_Name;
			}
			set
			{
				this._attr_last_Name = value;
			}
		}
		
		public string Email
		{
			get
			{
				return this._attr_email;
			}
			set
			{
				this._attr_email = value;
			}
		}
		
		public string AccountName
		{
			get
			{
				return this._attr_accountName;
			}
			set
			{
				this._attr_accountName = value;
			}
		}
		
		public string State_Code
		{
			get
			{
				return this._state_code;
			}
			set
			{
				this._state_code = value;
			}
		}
		
		public EntityReference Parent_Customer
		{
			get
			{
				return this._parentcustomerid;
			}
			set
			{
				this._parentcustomerid = value;
			}
		}
		
		public List<TelriNia.Xrm.OrganizationService.KeyValuePair<string, object>> attributeCollection
		{
			get
			{
				return this._attributeCollection;
			}
			set
			{
				this._attributeCollection = value;
			}
		}
	}
}
#pragma warning restore 1591
