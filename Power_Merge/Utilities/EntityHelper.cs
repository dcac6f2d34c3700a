/*
 * Supplies the contact entity's logical name and field names as static read-only strings, so
 * XMLUtility builds its attribute and filter elements from one place.
 */
#pragma warning disable 1591

namespace Power_Merge.Utilities
{
	
	public class EntityHelper
	{
		
		public static string EntityName
		{
			get
			{
				return "contact";
			}
		}
		
		public static string Primary_Id
		{
			get
			{
				return "contactid";
			}
		}
		
		public static string fn_First_Name
		{
			get
			{
				return "firstname";
			}
		}
		
		public static string fn_Last_Name
		{
			get
			{
				return "lastname";
			}
		}
		
		public static string fn_Email
		{
			get
			{
				return "emailaddress1";
			}
		}
		
		/// <summary>
		/// Maps to the contact's fullname field, so the account-name match option filters on full
		/// name.
		/// </summary>
		public static string fn_AccountName
		{
			get
			{
				return "fullname";
			}
		}
		
		public static string fn_Parent_Customer
		{
			get
			{
				return "parentcustomerid";
			}
		}
		
		/// <summary>
		/// AddPaggingInformation adds this attribute to the fetch XML when the query lacks it.
		/// </summary>
		public static string fn_State_Code
		{
			get
			{
				return "statecode";
			}
		}
	}
}
#pragma warning restore 1591
