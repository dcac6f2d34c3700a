/*
 * Supplies the entity and attribute names used to query saved system views, plus a plain record
 * type that holds one view's id, name, fetch XML and query type in memory.
 */
using System;
using TelriNia.Xrm.OrganizationService;

namespace Power_Merge.Utilities
{
    public class SystemViewsHelper
    {
        /// <summary>
        /// Logical name of the view entity; each fn_ property below names one of its attributes,
        /// for use in queries or attribute lookups against that entity.
        /// </summary>
        public static string EntityName { get { return "savedquery"; } }

        public static string Primary_Id { get { return "savedqueryid"; } }

        public static string fn_Fetch_XML { get { return "fetchxml"; } }

        public static string fn_Name { get { return "name"; } }

        public static string fn_Query_Type { get { return "querytype"; } }

        public static string fn_Returned_Type_Code { get { return "returnedtypecode"; } }

        public static string fn_State_Code { get { return "statecode"; } }

    }

    /// <summary>
    /// Nothing in code links this record to the helper's names, so callers must copy each attribute
    /// into the matching property themselves.
    /// </summary>
    public class SystemViewsRecord
    {
        private Guid _recordid;

        private string _name;

        private string _fetchxml;

        /// <summary>
        /// The query type is held as text, not as a number, so it must be converted to a string
        /// before it is stored here.
        /// </summary>
        private string _querytype;

        public Guid Primary_Id
        {
            get { return _recordid;}
            set { _recordid = value;}
        }

        public string Name
        {
            get { return _name;}
            set { _name = value;}
        }

        public string Fetch_XML
        {
            get { return _fetchxml; }
            set { _fetchxml = value; }
        }

        public string Query_Type
        {
            get { return _querytype; }
            set { _querytype = value; }
        }
    }
}
