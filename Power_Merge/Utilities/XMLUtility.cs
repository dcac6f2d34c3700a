using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Power_Merge.Utilities
{
    /// <summary>
    /// Rewrites a view's fetch XML into a paged query that selects the fields needed for matching.
    /// </summary>
    public class XMLUtility
    {
        #region Add PAginginformation
        /// <summary>
        /// it appends paging conditions to fetc xml and return a string of it ,
        /// </summary>
        /// <param name="fetchXML"></param> <paramref name="fetchXML"/> 
        /// string fetch xml 
        /// <param name="pageNumber"></param> <paramref name="pageNumber"/> 
        /// int number of the page, whose records lo load based on paging information
        /// <param name="pageSize"></param> <paramref name="pageSize"/> like page size, int pagingnumber
        /// <param name="cookie"></param> <paramref name="cookie"/> paging cookie retrieved from previous page load
        /// <returns> String retrived fetch xml with paging prperlyis</returns>
        public static string AddPaggingInformation(string fetchXML, int pageNumber, int pageSize, string cookie, bool IsEmailChecked, bool IsFirstNameChecked, bool IsLastNameChecked, bool IsAccountNameChecked, List<AttributeMetaInfo> attributes)
        {
            // First strips a filter and the attribute elements from the query, so it selects only
            // the attributes added below.
            CheckForActiveCondition(ref fetchXML);
            XDocument doc = XDocument.Parse(fetchXML);
            // Page and size go on the root fetch element. The caller supplies the page number for
            // each request.
            doc.Root.Add(new XAttribute("page", pageNumber));
            doc.Root.Add(new XAttribute("count", pageSize));
            doc.Root.Add(new XAttribute("returntotalrecordcount", true));
            // Leave the cookie null for the first page. Later pages pass the cookie returned by
            // the previous page.
            if (cookie != null)
            {
                doc.Root.Add(new XAttribute("paging-cookie", cookie));
            }
            // This flag is not reset for each entity. Once statecode is found in one entity, later
            // entities do not get it added.
            bool isStateAvailable = false;
            foreach (XElement entity in doc.Descendants("entity"))
            {
                foreach (XElement attr in entity.Descendants("attribute"))
                {


                    if (attr.Attribute("name").Value == EntityHelper.fn_State_Code)
                    {
                        isStateAvailable = true;
                        break;
                    }

                }
                if (isStateAvailable == false)
                {
                    XElement attribute = new XElement("attribute");
                    attribute.Add(new XAttribute("name", EntityHelper.fn_State_Code));
                    entity.Add(attribute);
                }
              
                // Every entry is appended as given, so a name listed twice is added twice.
                foreach (var item in attributes)
                {
                    XElement attribute = new XElement("attribute");
                    attribute.Add(new XAttribute("name", item.attributename));
                    entity.Add(attribute);
                }

                // Adds one filter element for each checked field, in a fixed order: email, first
                // name, last name, account name. Each keeps only records that hold that field.
                if (IsEmailChecked)
                {
                    XElement filter = new XElement("filter");
                    filter.Add(new XElement("condition", new XAttribute("attribute", EntityHelper.fn_Email), new XAttribute("operator", "not-null")));
                    entity.Add(filter);
                }
                if (IsFirstNameChecked)
                {
                    XElement filter = new XElement("filter");
                    filter.Add(new XElement("condition", new XAttribute("attribute", EntityHelper.fn_First_Name), new XAttribute("operator", "not-null")));
                    entity.Add(filter);
                }
                if (IsLastNameChecked)
                {
                    XElement filter = new XElement("filter");
                    filter.Add(new XElement("condition", new XAttribute("attribute", EntityHelper.fn_Last_Name), new XAttribute("operator", "not-null")));
                    entity.Add(filter);
                }
                if (IsAccountNameChecked)
                {
                    XElement filter = new XElement("filter");
                    filter.Add(new XElement("condition", new XAttribute("attribute", EntityHelper.fn_AccountName), new XAttribute("operator", "not-null")));
                    entity.Add(filter);
                }


            }
            // Every double quote in the output, including any inside attribute values, becomes a
            // single quote.
            return doc.ToString().Replace('"', '\'');
        }

        #endregion

        /// <summary>
        /// Removes the first filter in an entity and all of that entity's attribute elements. It
        /// stops after the first entity that had a filter, and writes the result back through
        /// fetchXML.
        /// </summary>
        public static bool CheckForActiveCondition(ref string fetchXML)
        {
            bool isCondAvaialble = false;
            XDocument doc = XDocument.Parse(fetchXML);
            bool isActiveCondAvaiable = false;
            foreach (XElement entity in doc.Descendants("entity"))
            {
                foreach (XElement filter in entity.Descendants("filter"))
                {
                    filter.Remove();
                    isActiveCondAvaiable = true;
                    break;
                }
                entity.Descendants("attribute").Remove();
                if (isActiveCondAvaiable)
                    break;
            }
            fetchXML = doc.ToString();
            return isCondAvaialble;
        }
    }


}
