/*
 * Drives MainViewModel through the main screen against an in-memory organization: the licence
 * check on load, listing an entity's views, reading a view's first page, counting duplicates and
 * merging them. The early tests use the sample organization, whose contacts the fixed GUIDs name.
 * The later ones build their own records with Host.Start(false) and Host.View to pin down single
 * rules: which fields make two records duplicates, which record survives a merge, and how a view
 * longer than one page is read.
 */
using System;
using System.Linq;
using System.Windows;
using Power_Merge.ViewModels;
using TelriNia.Xrm.OrganizationService;
using Xunit;

namespace Tests
{
    public class PowerMergeTests
    {
        private static readonly Guid John1 = new Guid("c0a7ac70-0000-4000-8000-000000000001");
        private static readonly Guid John2 = new Guid("c0a7ac70-0000-4000-8000-000000000002");
        private static readonly Guid Mary3 = new Guid("c0a7ac70-0000-4000-8000-000000000003");
        private static readonly Guid Mary4 = new Guid("c0a7ac70-0000-4000-8000-000000000004");
        private static readonly Guid Peter5 = new Guid("c0a7ac70-0000-4000-8000-000000000005");

        /// <summary>
        /// Constructing the page starts the licence check; after the refusal the page is Expired,
        /// not Processing, and the message names the pack pm.
        /// </summary>
        [Fact]
        public void LoadRunsTheLicenceCheckWhichTheServerRefuses()
        {
            Host.Start();
            MainViewModel page = new MainViewModel();
            Host.Idle();
            Assert.True(page.Expired);
            Assert.False(page.Processing);
            Assert.Equal("The licence and registration server refused the request 'CheckLicence' for power pack 'pm'.", page.Message);
        }

        [Fact]
        public void ChoosingAnEntityListsItsActivePublicViewsByName()
        {
            // The added view has statecode 1 and must not be listed. The entity name is given
            // padded and capitalised, yet contact's views are expected to be listed for it.
            Host.Start().Add(Host.Record("savedquery", 1, "name", "Inactive Contacts", "querytype", 0, "returnedtypecode", 2, "fetchxml", "<fetch />"));
            MainViewModel page = new MainViewModel();
            page.SelectedEntityName = " Contact ";
            Host.Idle();
            Assert.Empty(page.SystemViewsRecords);
            // The refused metadata request leaves no views and re-enables the controls; calling
            // getSelectedEntitySystemViews with null then lists the active views, ordered by name.
            Assert.Equal("Error occurred while retrieving entity metadata,please try again Error: The organization does not support the request ''.", MessageBox.Shown.Single());
            Assert.True(page.IsControlEnabled);
            page.getSelectedEntitySystemViews(null);
            Host.Idle();
            Assert.Equal(new[] { "Active Contacts", "Contacts: Email" }, page.SystemViewsRecords.Select(v => v.Name));
        }

        [Fact]
        public void AccountsAndLeadsListTheirOwnViews()
        {
            Host.Start();
            MainViewModel page = new MainViewModel();
            foreach (string entity in new[] { "account", "lead" })
            {
                page.SelectedEntityName = entity;
                Host.Idle();
                page.getSelectedEntitySystemViews(null);
                Host.Idle();
                // Single proves that the second entity's views replace the first's rather than
                // being added to them.
                Assert.Equal(entity == "account" ? "Active Accounts" : "Open Leads", page.SystemViewsRecords.Single().Name);
            }
        }

        [Fact]
        public void ChoosingAViewReadsItsFirstPageAndSetsTheMatchBoxes()
        {
            Host.Start();
            MainViewModel page = Host.Open("contact", "Active Contacts");
            // A first page holding all six sample contacts gives the plain count 6; a full page
            // gives 5000=>, as the last test shows.
            Assert.Equal("6", page.TotalRecords);
            Assert.True(page.IsEmailEnabled && page.IsEmailChecked && page.IsFirstNameEnabled && page.IsFirstNameChecked);
            Assert.True(page.IsLastNameEnabled && page.IsLastNameChecked && page.IsAccountNameEnabled && page.IsAccountNameChecked);

            // Switching to the email-only view leaves only the email box enabled and checked, so
            // each box follows the chosen view.
            page.SelectedSystemView = page.SystemViewsRecords.Single(v => v.Name == "Contacts: Email");
            Host.Idle();
            Assert.True(page.IsEmailEnabled && page.IsEmailChecked);
            Assert.False(page.IsFirstNameEnabled || page.IsFirstNameChecked || page.IsLastNameEnabled || page.IsAccountNameEnabled);
        }

        [Fact]
        public void CountFindsTheDuplicatesOnThePage()
        {
            Host.Start();
            MainViewModel page = Host.Open("contact", "Active Contacts");
            bool onTheUIThread = true;
            // The handler clears the flag if any change to EntityRecordsCollection happens off the
            // UI thread.
            page.EntityRecordsCollection.CollectionChanged += (sender, e) => onTheUIThread &= Deployment.Current.Dispatcher.CheckAccess();
            page.CheckForDuplicateRecords();
            Host.Idle();
            Assert.True(onTheUIThread);
            Assert.True(page.IsControlEnabled);
            // Two pairs among the six contacts give a count of 4, and only those four records are
            // listed; Peter5 has no match.
            Assert.Equal("4", page.DuplicateCountText);
            Assert.Equal(new[] { John1, John2, Mary3, Mary4 }, page.EntityRecordsCollection.Select(r => r.Primary_Id).OrderBy(id => id));
        }

        [Fact]
        public void MergeMergesEveryDuplicatePair()
        {
            Host.Start();
            MainViewModel page = Host.Open("contact", "Active Contacts");
            Host.Merge(page);
            // The first record of each pair ends with the values checked here, and its partner
            // ends with statecode 1, while Peter5 stays at 0.
            Assert.Equal("555-0100", Host.Stored(John1, "telephone1"));
            Assert.Equal("Buyer", Host.Stored(John1, "jobtitle"));
            Assert.Equal("Leeds", Host.Stored(Mary3, "address1_city"));
            Assert.Equal(new object[] { 0, 1, 0, 1, 0 }, new[] { John1, John2, Mary3, Mary4, Peter5 }.Select(id => Host.Stored(id, "statecode")));
            Assert.Equal("Query Execution Time: 0 hours 0 minutes Total records=6 retrieved.", page.ProgressCountText);
            Assert.Empty(MessageBox.Shown);
        }

        [Fact]
        public void DuplicateRules()
        {
            Organization organization = Host.Start(false);
            organization.View("By email", 2, "contact", "emailaddress1");
            organization.View("By name", 2, "contact", "firstname", "lastname");
            // Email matching ignores case and includes the state 1 record. The state 2 record, the
            // contact without email and the one with an empty email are not matched.
            Guid[] email = { organization.Add(Host.Record("contact", 0, "emailaddress1", "ann@example.com")), organization.Add(Host.Record("contact", 1, "emailaddress1", "ANN@Example.com")) };
            organization.Add(Host.Record("contact", 2, "emailaddress1", "ann@example.com"));
            organization.Add(Host.Record("contact", 0));
            organization.Add(Host.Record("contact", 0, "emailaddress1", ""));
            // Names match after trimming and ignoring case, so " Bob " LEE pairs with bob "Lee ",
            // but Bob Leeds does not.
            Guid[] name = { organization.Add(Host.Record("contact", 0, "firstname", " Bob ", "lastname", "LEE")), organization.Add(Host.Record("contact", 0, "firstname", "bob", "lastname", "Lee ")) };
            organization.Add(Host.Record("contact", 0, "firstname", "Bob", "lastname", "Leeds"));
            // With fullname in the view, Sue Day and Sue Dey match on first name plus fullname,
            // while Kim with the same fullname does not. The Where drops every other contact from
            // the comparison.
            organization.View("By first and full name", 2, "contact", "firstname", "fullname");
            Guid[] fullName = { organization.Add(Host.Record("contact", 0, "firstname", "Sue", "lastname", "Day", "fullname", "Sue Day")), organization.Add(Host.Record("contact", 0, "firstname", "Sue", "lastname", "Dey", "fullname", "Sue Day")) };
            Guid otherFirstName = organization.Add(Host.Record("contact", 0, "firstname", "Kim", "fullname", "Sue Day"));

            MainViewModel page = Host.Open("contact", "By email");
            page.CheckForDuplicateRecords();
            Host.Idle();
            Assert.Equal(email, page.EntityRecordsCollection.Select(r => r.Primary_Id));

            page.SelectedSystemView = page.SystemViewsRecords.Single(v => v.Name == "By name");
            Host.Idle();
            page.CheckForDuplicateRecords();
            Host.Idle();
            Assert.Equal(name, page.EntityRecordsCollection.Select(r => r.Primary_Id));

            page.SelectedSystemView = page.SystemViewsRecords.Single(v => v.Name == "By first and full name");
            Host.Idle();
            page.CheckForDuplicateRecords();
            Host.Idle();
            Assert.Equal(fullName, page.EntityRecordsCollection.Select(r => r.Primary_Id).Where(id => fullName.Contains(id) || id == otherFirstName));
        }

        [Fact]
        public void TheRecordWithAParentCustomerSurvives()
        {
            Organization organization = Host.Start(false);
            organization.View("By email", 2, "contact", "emailaddress1");
            Guid orphan = organization.Add(Host.Record("contact", 0, "emailaddress1", "a@example.com", "telephone1", "1"));
            // The record with parentcustomerid survives even though it was added second: the
            // orphan ends inactive and its telephone1 is copied onto the child.
            Guid child = organization.Add(Host.Record("contact", 0, "emailaddress1", "a@example.com", "parentcustomerid", new EntityReference { LogicalName = "account", Id = Guid.NewGuid() }));
            Host.Merge(Host.Open("contact", "By email"));
            Assert.Equal(1, Host.Stored(orphan, "statecode"));
            Assert.Equal(0, Host.Stored(child, "statecode"));
            Assert.Equal("1", Host.Stored(child, "telephone1"));
        }

        [Fact]
        public void LeadsAreMergedOnlyWhenBothAreStateOne()
        {
            Organization organization = Host.Start(false);
            organization.View("Leads", 4, "lead", "emailaddress1");
            // The pair in states 0 and 1 is left as it was; the pair both in state 1 is merged,
            // and the first takes Northwind from the second.
            Guid[] mixed = { organization.Add(Host.Record("lead", 0, "emailaddress1", "tom@example.com")), organization.Add(Host.Record("lead", 1, "emailaddress1", "tom@example.com")) };
            Guid[] closed = { organization.Add(Host.Record("lead", 1, "emailaddress1", "lisa@example.com")), organization.Add(Host.Record("lead", 1, "emailaddress1", "lisa@example.com", "companyname", "Northwind")) };
            Host.Merge(Host.Open("lead", "Leads"));
            Assert.Equal(new object[] { 0, 1 }, mixed.Select(id => Host.Stored(id, "statecode", "lead")));
            Assert.Equal("Northwind", Host.Stored(closed[0], "companyname", "lead"));
        }

        [Fact]
        public void AViewOfMoreThanOnePageIsMergedPageByPage()
        {
            Organization organization = Host.Start(false);
            organization.View("By email", 2, "contact", "emailaddress1");
            Guid first = organization.Add(Host.Record("contact", 0, "emailaddress1", "a@example.com"));
            Guid firstCopy = organization.Add(Host.Record("contact", 0, "emailaddress1", "a@example.com"));
            // Page one holds first, firstCopy and 4998 empty contacts, 2 + 4998 = 5000 records;
            // the second pair and one more contact fall on page two, 5003 in all.
            for (int i = 0; i < 4998; i++)
                organization.Add(Host.Record("contact", 0));
            Guid second = organization.Add(Host.Record("contact", 0, "emailaddress1", "b@example.com"));
            Guid secondCopy = organization.Add(Host.Record("contact", 0, "emailaddress1", "b@example.com", "jobtitle", "Buyer"));
            organization.Add(Host.Record("contact", 0));

            MainViewModel page = Host.Open("contact", "By email");
            // After Merge has read every page, the plain total 5003 replaces 5000=>, and the pair
            // split off onto page two is merged as well.
            Assert.Equal("5000=>", page.TotalRecords);
            Host.Merge(page);
            Assert.Equal("5003", page.TotalRecords);
            Assert.Equal(new object[] { 0, 1, 0, 1 }, new[] { first, firstCopy, second, secondCopy }.Select(id => Host.Stored(id, "statecode")));
            Assert.Equal("Buyer", Host.Stored(second, "jobtitle"));
            Assert.EndsWith("Total records=5003 retrieved.", page.ProgressCountText);
        }
    }
}
