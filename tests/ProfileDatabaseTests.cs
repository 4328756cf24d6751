/*
 * Tests the profile database by feeding update documents through Parser.Do and reading results
 * back through DB.FindProfiles. The tests cover add, update, delete by SSID and cpid,
 * case-insensitive and wildcard matching, and look-ups under the database lock. The constructor
 * applies a deleteall document, so every test starts from an empty database. Apply, Ssid and
 * InternalDB are internal so that ReaderTests can reuse them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Normero.Networking;
using Normero.ProfileHandling;
using Normero.SupplicantManagement;
using Xunit;

namespace Normero.Tests
{
    public class ProfileDatabaseTests
    {
        /// <summary>
        /// 64 hex digits, which the psk assertions expect to become a 32-byte key.
        /// </summary>
        const string Psk = "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff";

        // Each test starts from an empty database.
        public ProfileDatabaseTests()
        {
            Apply("<profile><deleteall/></profile>");
        }

        // The database class the library keeps internal.
        internal static readonly Type InternalDB = typeof(DB).Assembly.GetType("Normero.ProfileHandling.InternalDB");

        /// <summary>
        /// Returns the filled Profile so that tests can check the header attributes of the document
        /// just applied.
        /// </summary>
        internal static Profile Apply(string xml)
        {
            Profile profile = new Profile();
            Parser.Do(new MemoryStream(Encoding.UTF8.GetBytes(xml)), ref profile);
            return profile;
        }

        internal static SSID Ssid(string name, bool wild)
        {
            SSID ssid = new SSID(name);
            ssid.Wild = wild;
            return ssid;
        }

        static string[] Names(ProfileList list)
        {
            return list.Select(p => p.SSID.ToEncodedString()).ToArray();
        }

        [Fact]
        public void UpdateDocumentIsApplied()
        {
            // Header attributes come back as given, id and next as text and count and total as
            // unsigned numbers. The unknown bogus element is skipped.
            Profile profile = Apply(
                "<profile id='17' count='5' total='9' next='17'>" +
                "<add ssid='HomeWEP' priority='5' wildcard='0' wep='0102030405' cpid='1'/>" +
                "<add ssid='CafePSK' priority='3' wildcard='0' psk='" + Psk + "' cpid='1'/>" +
                "<add ssid='Library' priority='1' wildcard='0' psk='" + Psk + "' cpid='2'/>" +
                "<upd ssid='Library' priority='2' wildcard='0' cpid='2'/>" +
                "<bogus ssid='Ignored'/>" +
                "</profile>");

            Assert.Equal("17", profile.id);
            Assert.Equal(5u, profile.count);
            Assert.Equal(9u, profile.total);
            Assert.Equal("17", profile.next);

            // A wep key of five hex byte pairs gives a single WEP security type with the key 1, 2,
            // 3, 4, 5.
            WirelessNetworkProfile wep = DB.FindProfiles(Ssid("HomeWEP", false)).Single();
            Assert.Equal(5, wep.Priority);
            Assert.Equal(Security.Type.WEP, wep.Security.Single());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, wep.Key);
            // The lowercase query still finds CafePSK, so exact look-up ignores case.
            WirelessNetworkProfile psk = DB.FindProfiles(Ssid("cafepsk", false)).Single();
            Assert.Equal(Security.Type.WPAPSKAESPersonal, psk.Security.Single());
            Assert.Equal(32, psk.Key.Length);
            // Library was added with priority 1 and a psk, then updated to priority 2 with no key.
            // The result is priority 2 and Open, so the upd element replaces the security rather
            // than merging it.
            WirelessNetworkProfile open = DB.FindProfiles(Ssid("Library", false)).Single();
            Assert.Equal(2, open.Priority);
            Assert.Equal(Security.Type.Open, open.Security.Single());
            Assert.Empty(DB.FindProfiles(Ssid("Ignored", false)));

            // The file is encrypted: not readable as plain SQLite.
            byte[] header = new byte[16];
            // ReadWrite sharing lets the file open while the library's connection still holds it.
            using (FileStream file = new FileStream(DB.FullPathFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.Read(header, 0, header.Length);
            }
            // An unencrypted SQLite file begins with exactly these 16 bytes.
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(header));
        }

        [Fact]
        public void ProfilesAreLookedUpExactThenByWildcard()
        {
            // HomeWEP appears twice under different cpids, and Airport% and Air% overlap for names
            // starting with Airport.
            Apply(
                "<profile>" +
                "<add ssid='HomeWEP' priority='5' wildcard='0' wep='0102030405' cpid='1'/>" +
                "<add ssid='HomeWEP' priority='9' wildcard='0' psk='" + Psk + "' cpid='2'/>" +
                "<add ssid='CafePSK' priority='3' wildcard='0' psk='" + Psk + "' cpid='1'/>" +
                "<add ssid='Airport%' priority='2' wildcard='1' cpid='3'/>" +
                "<add ssid='Air%' priority='1' wildcard='1' wep='0102030405' cpid='3'/>" +
                "<add ssid='Cafe%' priority='8' wildcard='1' cpid='3'/>" +
                "</profile>");

            // Cafe% (priority 8) could match cafePSK, yet it is absent from the results below. So
            // a wild SSID with an exact match gets no wildcard. Airport% (priority 2) beats Air%
            // (priority 1) for both gates and is listed once. Nowhere and Unknown match nothing.
            ProfileList query = new ProfileList();
            foreach (SSID ssid in new[] {
                Ssid("cafePSK", true), Ssid("HOMEWEP", false), Ssid("Airport-Gate5", true),
                Ssid("Airport-Gate6", true), Ssid("Nowhere", true), Ssid("Unknown", false) })
            {
                WirelessNetworkProfile p = new WirelessNetworkProfile();
                p.SSID = ssid;
                query.Add(p);
            }
            ProfileList found = DB.FindProfiles(query);

            // Exact matches by priority, each SSID once; then the best wildcard, once.
            Assert.Equal(new[] { "homewep", "cafepsk", "airport%" }, Names(found));
            // Names come back lowercase. HomeWEP's priority 9 PSK row wins over its priority 5 WEP
            // row and sorts before cafepsk at 3.
            WirelessNetworkProfile home = found.First();
            Assert.Equal(9, home.Priority);
            Assert.Equal(Security.Type.WPAPSKAESPersonal, home.Security.Single());
            // Airport% was added without a key, so it is Open.
            Assert.Equal(Security.Type.Open, found.Last().Security.Single());

            // Airfield matches only Air%. Without Wild it finds nothing, since no profile is named
            // Airfield exactly.
            Assert.Equal(new[] { "air%" }, Names(DB.FindProfiles(Ssid("Airfield", true))));
            Assert.Empty(DB.FindProfiles(Ssid("Airfield", false)));

            // A look-up while another thread holds the database waits for it.
            object sync = InternalDB.GetProperty("Sync").GetValue(null);
            using (ManualResetEvent held = new ManualResetEvent(false))
            {
                Thread holder = new Thread(() => { lock (sync) { held.Set(); Thread.Sleep(200); } });
                holder.Start();
                held.WaitOne();
                Assert.Equal(new[] { "homewep", "cafepsk", "airport%" }, Names(DB.FindProfiles(query)));
                // Joining lets the holder finish before the event is disposed and before the next
                // test clears the database.
                holder.Join();
            }
        }

        [Fact]
        public void DeleteAndDeleteAllFollowTheirCpid()
        {
            Apply(
                "<profile>" +
                "<add ssid='A' priority='1' wildcard='0' cpid='1'/>" +
                "<add ssid='B' priority='1' wildcard='0' cpid='1'/>" +
                "<add ssid='A' priority='1' wildcard='0' cpid='2'/>" +
                "<add ssid='C' priority='1' wildcard='0' cpid='2'/>" +
                "<add ssid='D' priority='1' wildcard='0' cpid='3'/>" +
                "<add ssid='E' priority='1' wildcard='0' cpid='4'/>" +
                "</profile>");
            // rows counts the profiles for one exact name; total counts how many of the five names
            // still have any profile.
            Func<string, int> rows = name => DB.FindProfiles(Ssid(name, false)).Count;
            Func<int> total = () => new[] { "A", "B", "C", "D", "E" }.Count(n => rows(n) > 0);

            // An SSID without a cpid deletes nothing: B and the other four names all remain.
            Apply("<profile><delete ssid='B'/></profile>");
            Assert.Equal(5, total());

            // With both SSID and cpid, only A under cpid 1 goes, leaving A under cpid 2 and
            // leaving B.
            Apply("<profile><delete ssid='A' cpid='1'/></profile>");
            Assert.Equal(1, rows("A"));
            Assert.Equal(1, rows("B"));

            // A cpid alone removes every row of that cpid, here A and C, while D under cpid 3
            // stays.
            Apply("<profile><delete cpid='2'/></profile>");
            Assert.Equal(0, rows("A"));
            Assert.Equal(0, rows("C"));
            Assert.Equal(1, rows("D"));

            // deleteall with a cpid clears only that cpid; without one it clears every row.
            Apply("<profile><deleteall cpid='3'/></profile>");
            Assert.Equal(0, rows("D"));
            Assert.Equal(1, rows("E"));

            Apply("<profile><deleteall/></profile>");
            Assert.Equal(0, total());
        }
    }
}
