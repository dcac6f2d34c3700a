/*
 * Checks the fetch XML helpers and the value formatting on their own, with no organization or UI
 * thread. View is a contact fetch with one attribute, an and filter on statecode and an or filter
 * on lastname. The tests parse the helpers' output to check the paging attributes, the attribute
 * list, the added not-null filters and what CheckForActiveCondition removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Power_Merge.Utilities;
using TelriNia.Xrm.OrganizationService;
using Xunit;
using FormattedValue = TelriNia.Xrm.OrganizationService.KeyValuePair<string, string>;

namespace Tests
{
    public class UtilityTests
    {
        private const string View = "<fetch version=\"1.0\" mapping=\"logical\"><entity name=\"contact\"><attribute name=\"fullname\" />"
            + "<filter type=\"and\"><condition attribute=\"statecode\" operator=\"eq\" value=\"0\" /></filter>"
            + "<filter type=\"or\"><condition attribute=\"lastname\" operator=\"not-null\" /></filter></entity></fetch>";

        [Fact]
        public void ThePagedFetchCarriesThePageTheCookieAndAFilterPerCheckedField()
        {
            List<AttributeMetaInfo> attributes = new List<AttributeMetaInfo> { new AttributeMetaInfo { attributename = "telephone1" } };
            // The bool arguments choose which not-null filters are added: this pattern yields
            // emailaddress1 and lastname, and the second call's yields firstname and fullname.
            string first = XMLUtility.AddPaggingInformation(View, 1, 5000, null, true, false, true, false, attributes);
            // The output holds no double quote yet still parses, so its attribute values use
            // single quotes.
            Assert.DoesNotContain("\"", first);
            XElement fetch = XElement.Parse(first);
            Assert.Equal(new[] { "1", "5000", "true" }, new[] { "page", "count", "returntotalrecordcount" }.Select(a => (string)fetch.Attribute(a)));
            Assert.Null(fetch.Attribute("paging-cookie"));
            XElement entity = fetch.Element("entity");
            // The attribute list becomes statecode plus the given attributes; View's fullname is
            // not kept.
            Assert.Equal(new[] { "statecode", "telephone1" }, entity.Elements("attribute").Select(a => (string)a.Attribute("name")));
            // Filters without a type attribute are the added ones, each holding one not-null
            // condition; View's own filters keep their type.
            Assert.Equal(new[] { "emailaddress1", "lastname" }, entity.Elements("filter").Where(f => f.Attribute("type") == null).Select(NotNullField));

            string cookie = "<cookie page=\"1\"><contactid last=\"x\" /></cookie>";
            string second = XMLUtility.AddPaggingInformation(View, 2, 5000, cookie, false, true, false, true, attributes);
            Assert.DoesNotContain("\"", second);
            fetch = XElement.Parse(second);
            Assert.Equal("2", (string)fetch.Attribute("page"));
            // The cookie's double quotes are escaped inside the attribute, so parsing gives the
            // cookie back unchanged while the raw string has none.
            Assert.Equal(cookie, (string)fetch.Attribute("paging-cookie"));
            Assert.Equal(new[] { "firstname", "fullname" }, fetch.Element("entity").Elements("filter").Where(f => f.Attribute("type") == null).Select(NotNullField));
        }

        private static string NotNullField(XElement filter)
        {
            XElement condition = filter.Elements().Single();
            Assert.Equal("not-null", (string)condition.Attribute("operator"));
            return (string)condition.Attribute("attribute");
        }

        [Fact]
        public void CheckForActiveConditionDropsTheFirstFilterAndTheAttributes()
        {
            string fetchXML = View;
            // It returns false for View and rewrites fetchXML through ref, removing the attribute
            // elements and the and filter, which leaves only the or filter.
            Assert.False(XMLUtility.CheckForActiveCondition(ref fetchXML));
            XElement entity = XElement.Parse(fetchXML).Element("entity");
            Assert.Empty(entity.Elements("attribute"));
            Assert.Equal("or", (string)entity.Elements("filter").Single().Attribute("type"));
        }

        [Fact]
        public void GetAttributeValueGivesEachTypesText()
        {
            Entity entity = new Entity();
            entity.FormattedValues.Add(new FormattedValue { Key = "statecode", Value = "Active" });
            entity.FormattedValues.Add(new FormattedValue { Key = "revenue", Value = "$1,500.50" });
            entity.FormattedValues.Add(new FormattedValue { Key = "count", Value = "forty-two" });
            // An option set uses its formatted value when one exists for the key and otherwise its
            // number (industrycode gives 3). Money gives its amount without currency formatting,
            // an int its own digits despite the formatted value, a reference its Name, an aliased
            // value its inner value, and null stays null.
            Assert.Equal("Active", UtilityFunction.GetAttributeValue(new OptionSetValue { Value = 0 }, "statecode", entity));
            Assert.Equal("1500.50", UtilityFunction.GetAttributeValue(new Money { Value = 1500.50m }, "revenue", entity));
            Assert.Equal("42", UtilityFunction.GetAttributeValue(42, "count", entity));
            Assert.Equal("Contoso", UtilityFunction.GetAttributeValue(new EntityReference { Name = "Contoso" }, "parentcustomerid", entity));
            Assert.Equal("3", UtilityFunction.GetAttributeValue(new OptionSetValue { Value = 3 }, "industrycode", entity));
            Assert.Equal("7", UtilityFunction.GetAttributeValue(new AliasedValue { Value = 7 }, "a.count", entity));
            Assert.Null(UtilityFunction.GetAttributeValue(null, "fax", entity));
        }
    }
}
