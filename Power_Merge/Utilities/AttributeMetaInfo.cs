/*
 * Pairs one attribute's logical name with an optional type code as plain get/set properties.
 * XMLUtility.AddPaggingInformation reads only attributename, adding one attribute element per
 * entry to the fetch XML.
 */
#pragma warning disable 1591

using System;
using TelriNia.Xrm.OrganizationService;

namespace Power_Merge.Utilities
{
	public class AttributeMetaInfo
	{
		
		private string _attributename;
		
		private System.Nullable<AttributeTypeCode> _attributetype;
		
		public AttributeMetaInfo()
		{
		}
		
		public string attributename
		{
			get
			{
				return this._attributename;
			}
			set
			{
				this._attributename = value;
			}
		}
		
		public System.Nullable<AttributeTypeCode> attributetype
		{
			get
			{
				return this._attributetype;
			}
			set
			{
				this._attributetype = value;
			}
		}
	}
}
#pragma warning restore 1591
