/*
 * Runs Reader.Entry against a ProfileServer on the WebservicesUrl app setting, serving journal.xml
 * in pages of two. Each test records the states the connection raises, then checks which profiles
 * FindProfiles returns. ResetDatabase empties the profiles and rewrites the meta table through the
 * library's private SQLite connection, so a test starts as a fresh database or as an installer's.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using Normero.ConnectionHandling;
using Normero.Networking;
using Normero.ProfileHandling;
using Normero.Stubs;
using Normero.Utilities;
using Normero.VendorCustomization;
using Xunit;

namespace Normero.Tests
{
    public class ReaderTests
    {
        readonly List<ConnectionStateEventArgs> events = new List<ConnectionStateEventArgs>();
        /// <summary>
        /// Each test instance gets a new random UUID and key.
        /// </summary>
        readonly DeviceIdentity identity = new DeviceIdentity(Guid.NewGuid(), ConnectWrapper.CreateKey());
        readonly Connection connection;

        public ReaderTests()
        {
            connection = new Connection(identity, new DesktopLicenseProvider(new VendorLicense()));
            // Records every event in order; Update clears the list before each run.
            connection.ConnectionStateEvent += (sender, e) => { events.Add(e); return null; };
        }

        // The meta row as a fresh database (none) or an installer's database (jid 0, initial_db 1) has it.
        static void ResetDatabase(bool installer)
        {
            ProfileDatabaseTests.Apply("<profile><deleteall/></profile>");
            // The private static _Connection is read by reflection, so the meta command runs on
            // the library's own connection.
            SQLiteConnection db = (SQLiteConnection)ProfileDatabaseTests.InternalDB.GetField("_Connection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (SQLiteCommand command = new SQLiteCommand("DELETE FROM meta;", db))
            {
                command.ExecuteNonQuery();
                if (installer)
                {
                    command.CommandText = "INSERT INTO meta (jid, initial_db) VALUES (:jid, :initial);";
                    command.Parameters.AddWithValue(":jid", "0");
                    command.Parameters.AddWithValue(":initial", 1);
                    command.ExecuteNonQuery();
                }
            }
        }

        State[] Update()
        {
            events.Clear();
            // A new server is started per update and stopped in finally even if Entry throws, so
            // the listener prefix is free for the next run.
            ProfileServer server = new ProfileServer(ConfigurationManager.AppSettings["WebservicesUrl"],
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "journal.xml"), 2);
            server.Start();
            try
            {
                new Reader(connection, identity, "1.0").Entry();
            }
            finally
            {
                server.Stop();
            }
            // Only the states are returned; the messages stay in events for the tests to check.
            return events.Select(e => e.State).ToArray();
        }

        static string[] Found(params string[] names)
        {
            ProfileList query = new ProfileList();
            foreach (string name in names)
            {
                // Every name is wild, so wildcard profiles are found too.
                query.Add(new Normero.SupplicantManagement.WirelessNetworkProfile { SSID = ProfileDatabaseTests.Ssid(name, true) });
            }
            return DB.FindProfiles(query).Select(p => p.SSID.ToEncodedString() + ":" + p.Priority).ToArray();
        }

        [Fact]
        public void FreshDatabaseGetsJournalInPages()
        {
            ResetDatabase(false);

            // Two progress events, rising from 33% to 67%, precede UpdatedProviders, so the
            // journal arrives in more than one page.
            Assert.Equal(new[] { State.UpdatingProviders, State.UpdatingProviders, State.UpdatedProviders }, Update());
            Assert.Equal(new[] { "Updating Networks (33%)", "Updating Networks (67%)" }, events.Take(2).Select(e => e.Message));
            string[] all = { "CityCenter", "CafeNet", "Campus", "HomeOffice", "PartnerNet", "Airport-1" };
            // Results are lowercased and tagged with priority, and Airport-1 comes through
            // Airport% at 2. HomeOffice and PartnerNet, which the installer test finds, are not
            // stored by a fresh update.
            string[] expected = { "cafenet:7", "citycenter:5", "airport%:2" };
            Assert.Equal(expected, Found(all));

            // A second update with nothing new raises only NoNewProviders and leaves the profiles
            // unchanged.
            Assert.Equal(new[] { State.NoNewProviders }, Update());
            Assert.Equal(expected, Found(all));
        }

        [Fact]
        public void InstallerDatabaseGetsPersonalAndDsnetNetworks()
        {
            ResetDatabase(true);

            // An installer database gets a single UpdatedProviders with no progress events.
            // CityCenter, which a fresh update stores, is not found.
            Assert.Equal(new[] { State.UpdatedProviders }, Update());
            Assert.Equal(new[] { "homeoffice:9", "partnernet:6" }, Found("CityCenter", "HomeOffice", "PartnerNet"));
        }

        [Fact]
        public void StoppedServerFailsUpdate()
        {
            // No server is started, so the update's request fails, giving exactly one
            // FailedProviderUpdate with a non-empty message.
            new Reader(connection, identity, "1.0").Entry();

            Assert.Equal(State.FailedProviderUpdate, events.Single().State);
            Assert.NotEmpty(events.Single().Message);
        }
    }
}
