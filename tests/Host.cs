/*
 * Shared steps for the tests: reset the shown messages and install Organization.Current, build
 * records and saved views, open MainViewModel on a view, start a merge, and read stored values
 * back. Idle fails the test if the dispatcher is not idle within WaitIdle's timeout, so every step
 * that queues UI or background work is followed by it. Parallel runs are turned off because the
 * organization, MessageBox.Shown and the dispatcher are static and shared.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Power_Merge.ViewModels;
using TelriNia.Xrm.OrganizationService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The host's part: the organization, the page's start and the UI thread.</summary>
    internal static class Host
    {
        public static Organization Start(bool sample = true)
        {
            MessageBox.Shown.Clear();
            Organization.Current = sample ? Organization.Load(XElement.Load("organization.xml")) : new Organization();
            return Organization.Current;
        }

        public static void Idle()
        {
            Assert.True(Deployment.Current.Dispatcher.WaitIdle());
        }

        /// <summary>
        /// Extra arguments are name, value pairs: ("name", "x", "querytype", 0) sets two attributes
        /// besides statecode; an odd count makes attributes[i + 1] go out of range.
        /// </summary>
        public static Entity Record(string entity, int state, params object[] attributes)
        {
            Entity record = new Entity { LogicalName = entity };
            record.Attributes["statecode"] = new OptionSetValue { Value = state };
            for (int i = 0; i < attributes.Length; i += 2)
                record.Attributes[(string)attributes[i]] = attributes[i + 1];
            return record;
        }

        /// <summary>
        /// Adds an active savedquery for typeCode whose fetchxml selects the given fields of
        /// entity, and returns the new record's id.
        /// </summary>
        public static Guid View(this Organization organization, string name, int typeCode, string entity, params string[] fields)
        {
            string attributes = string.Concat(fields.Select(f => "<attribute name='" + f + "' />"));
            return organization.Add(Record("savedquery", 0, "name", name, "querytype", 0, "returnedtypecode", typeCode,
                "fetchxml", "<fetch version='1.0' mapping='logical'><entity name='" + entity + "'>" + attributes + "</entity></fetch>"));
        }

        /// <summary>Opens the page, chooses the entity, lists its views as the metadata callback would, and chooses the view.</summary>
        public static MainViewModel Open(string entity, string view)
        {
            MainViewModel page = new MainViewModel();
            page.SelectedEntityName = entity;
            Idle();
            // Choosing an entity sends a metadata request that is refused; its message is dropped
            // so that tests can expect an empty list.
            MessageBox.Shown.Clear(); // the refused metadata request's message
            page.getSelectedEntitySystemViews(null);
            Idle();
            page.SelectedSystemView = page.SystemViewsRecords.Single(v => v.Name == view);
            Idle();
            return page;
        }

        /// <summary>What the Merge click does once the expiry check has passed.</summary>
        public static void Merge(MainViewModel page)
        {
            page.moreRecords = true;
            page.retrieveType = 2;
            page.totalRecordsOf = 0;
            page.pagingCookie = null;
            page.startTime = DateTime.Now;
            page.mergeableRecordsCount = 0;
            page.RetreiveSelectedViewRecords();
            Idle();
        }

        public static object Stored(Guid id, string attribute, string entity = "contact")
        {
            // Option set values are unwrapped to their int, so statecode compares with plain
            // numbers.
            object value = Organization.Current.Retrieve(entity, id).Attributes[attribute];
            OptionSetValue option = value as OptionSetValue;
            return option == null ? value : option.Value;
        }
    }
}
