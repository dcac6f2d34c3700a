/*
 * Drives the PowerMergeConfiguration view model against an in-memory organization: refused
 * registration requests, reading the setup_ settings records and saving changed values. Each test
 * begins with Host.Start, which clears the shown messages and replaces the organization. Queued
 * work is only asserted on after Host.Idle, while RetrieveSetup's results are read as soon as it
 * returns.
 */
using System;
using System.Json;
using System.Linq;
using System.Windows;
using TelriNia.Xrm.OrganizationService;
using TelriNia.Xrm.PowerPack;
using TelriNia.Xrm.PowerPack.PowerMergeConfiguration;
using Xunit;

namespace Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// The three requests are sent without waiting in between, and their refusal messages are
        /// expected in that same order; Progress is read before any queued work has run.
        /// </summary>
        [Fact]
        public void EveryRegistrationRequestIsRefusedAndTheStatusStays()
        {
            Host.Start();
            PowerMergeConfigurationViewModel page = new PowerMergeConfigurationViewModel();
            page.RetrieveRegistration();
            Assert.Equal("Retrieving the registration...", page.Progress);
            page.Submit();
            page.Unsubscribe();
            Host.Idle();
            Assert.Equal(new[] { "Retrieve", "Submit", "Unsubscribe" }.Select(r => "The licence and registration server refused the request '" + r + "' for power pack 'PowerMergeConfiguration'."), MessageBox.Shown);
            Assert.Equal("Status: Unknown", page.Status);
        }

        /// <summary>
        /// Neither added name appears in the expected list, so a name must begin with setup_ in
        /// exactly that case; the three expected items come from the sample data.
        /// </summary>
        [Fact]
        public void TheSettingsTabListsTheSetupValues()
        {
            Organization organization = Host.Start();
            organization.Add(Host.Record("new_poconfiguration", 0, "new_name", "Setup_ignored", "new_pomark", "x"));
            organization.Add(Host.Record("new_poconfiguration", 0, "new_name", "nosetup_ignored", "new_pomark", "x"));
            PowerMergeConfigurationViewModel page = new PowerMergeConfigurationViewModel();
            page.RetrieveSetup();
            Assert.Equal(new[] { "setup_mergemode=Automatic", "setup_pagesize=5000", "setup_notifyonfinish=true" }, page.SetupProperties.Select(p => p.Name + "=" + p.Value));
            Assert.All(page.SetupProperties, p => Assert.Equal(p.Value, p.OValue));
            Assert.False(page.IsBusy);
        }

        [Fact]
        public void SettingsReadCollectionsAndBlankArrays()
        {
            Organization organization = Host.Start(false);
            // A JSON array reads as blank, an object typed as a string or entity collection gives
            // its value member as text (b, 7), and a record with no new_pomark reads as blank.
            organization.Add(Host.Record("new_poconfiguration", 0, "new_name", "setup_list", "new_pomark", JsonValue.Parse("[\"a\"]")));
            organization.Add(Host.Record("new_poconfiguration", 0, "new_name", "setup_strings", "new_pomark", JsonValue.Parse("{\"@odata\":{\"type\":\"#Collection(Edm.String)\"},\"value\":\"b\"}")));
            organization.Add(Host.Record("new_poconfiguration", 0, "new_name", "setup_entities", "new_pomark", JsonValue.Parse("{\"@odata\":{\"type\":\"#Microsoft.Dynamics.CRM.EntityCollection\"},\"value\":7}")));
            organization.Add(Host.Record("new_poconfiguration", 0, "new_name", "setup_none"));
            PowerMergeConfigurationViewModel page = new PowerMergeConfigurationViewModel();
            page.RetrieveSetup();
            Assert.Equal(new[] { "", "b", "7", "" }, page.SetupProperties.Select(p => p.Value));
        }

        [Fact]
        public void SaveWritesTheChangedValues()
        {
            Host.Start();
            PowerMergeConfigurationViewModel page = new PowerMergeConfigurationViewModel();
            page.RetrieveSetup();
            PropertyItem mode = page.SetupProperties[0];
            mode.Value = "Manual";
            // This item is unchanged and its Id matches no record. Writing it would fail and show
            // a message, as the next test shows, so the empty message list proves that unchanged
            // items are skipped.
            page.SetupProperties.Add(new PropertyItem { Id = Guid.NewGuid(), Value = "same", OValue = "same" });
            page.SaveSetup();
            Host.Idle();
            Assert.Equal("Manual", Host.Stored(mode.Id, "new_pomark", "new_poconfiguration"));
            Assert.Equal("Manual", mode.OValue);
            Assert.Empty(MessageBox.Shown);
            Assert.False(page.IsBusy);
        }

        [Fact]
        public void AFailedSaveShowsTheErrorAndKeepsTheSavedValue()
        {
            Host.Start();
            PowerMergeConfigurationViewModel page = new PowerMergeConfigurationViewModel();
            // No record has this Id, so the write fails with a not-found response, the error is
            // shown and OValue keeps old.
            PropertyItem missing = new PropertyItem { Id = Guid.NewGuid(), Value = "new", OValue = "old" };
            page.SetupProperties.Add(missing);
            page.SaveSetup();
            Host.Idle();
            Assert.Equal("old", missing.OValue);
            Assert.Contains("Does Not Exist", MessageBox.Shown.Single());
            Assert.EndsWith(" Response: 404", MessageBox.Shown.Single());

            MessageBox.Shown.Clear();
            // A null Value against old still counts as changed, and IsBusy must be cleared after
            // this failure too.
            page.SetupProperties.Add(new PropertyItem { Id = Guid.NewGuid(), Value = null, OValue = "old" });
            page.SetupProperties.Remove(missing);
            page.SaveSetup();
            Host.Idle();
            Assert.False(page.IsBusy);
            Assert.Contains("SavePropertyToCRM", MessageBox.Shown.Single());
        }
    }
}
