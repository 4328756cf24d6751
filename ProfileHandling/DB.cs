/*
 * Looks up stored wireless network profiles by SSID, holding InternalDB.Sync for every lookup so
 * the shared SQLite command in InternalDB is never used by two threads at once. The list overload
 * runs one exact query for all SSIDs. It then runs a wildcard query for each wildcard SSID with no
 * exact hit and appends those hits after the exact ones. Both overloads wrap any database failure
 * in an exception that names the lock, and they release the lock in finally.
 */
using System;
using System.IO;
using Normero;

namespace Normero.ProfileHandling
{
	public class DB
	{
        const string subfolderName = "Normero";
        public const string FileName = "profile.db";
        /// <summary>
        /// Built on every read from the per-user application data folder, then the subfolder, then
        /// the file name. InternalDB's static constructor creates that folder before it opens this
        /// path.
        /// </summary>
        public static string FullPathFileName
        {
            get
            {
                return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        subfolderName
                    )
                    + System.IO.Path.DirectorySeparatorChar
                    + FileName;
            }
        }

        public static Normero.Networking.ProfileList FindProfiles(Normero.Networking.ProfileList queryList)
        {
            Normero.Networking.ProfileList exactList = new Normero.Networking.ProfileList(true);

            // With an infinite timeout, TryEnter waits until the lock is free. Monitor is
            // re-entrant, so a thread that already holds Sync, as Reader does during an initial
            // load, can still call this.
            if (System.Threading.Monitor.TryEnter(Normero.ProfileHandling.InternalDB.Sync, System.Threading.Timeout.Infinite))
            {
                try
                {
                    Normero.ProfileHandling.Logger.Do(6, "queryList:" + queryList.ToString(true));
                    exactList = Normero.ProfileHandling.InternalDB.FindNetworks(queryList);

                    // Eliminate duplicate separately
                    Normero.Networking.ProfileList wildList = new Normero.Networking.ProfileList(true);
                    foreach (Normero.SupplicantManagement.WirelessNetworkProfile p in queryList)
                    {
                        // The check runs only against exactList, which is not extended until after
                        // this loop, so the hits of two wildcard query entries are not checked
                        // against each other. Each wildcard query returns at most one row, the
                        // highest-priority stored pattern that matches.
                        if (p.SSID.Wild && !exactList.ContainsMatch(p.SSID))
                        {
                            Normero.Networking.ProfileList localList =
                                Normero.ProfileHandling.InternalDB.FindNetworksWildcard(
                                    p.SSID.ToEncodedString().ToLower()
                            );
                            foreach (Normero.SupplicantManagement.WirelessNetworkProfile lp in localList)
                            {
                                wildList.Add(lp);
                            }
                        }
                    }
                    // Wildcard hits are appended after the exact hits, so the exact matches,
                    // sorted by descending priority, stay first.
                    foreach (Normero.SupplicantManagement.WirelessNetworkProfile wl in wildList)
                    {
                        exactList.Add(wl);
                    }
                }
                catch (System.Exception e)
                {
                    throw new Exception("Exception while having lock on SQLite profile DB.", e);
                }
                finally
                {
                    System.Threading.Monitor.Exit(Normero.ProfileHandling.InternalDB.Sync);
                }
            }
            else
            {
                throw new Exception("Unable to acquire lock on SQLite profile DB.");
            }

            return exactList;
        }

        public static Normero.Networking.ProfileList FindProfiles(Normero.Networking.SSID ssid)
        {
            Normero.Networking.ProfileList plist = new Normero.Networking.ProfileList(true);
            if (System.Threading.Monitor.TryEnter(Normero.ProfileHandling.InternalDB.Sync, System.Threading.Timeout.Infinite))
            {
                try
                {
                    // Both branches lower-case the encoded SSID. InternalDB lower-cases it again
                    // and stores SSIDs lower-cased, so these lookups ignore case.
                    if (ssid.Wild)
                    {
                        plist = Normero.ProfileHandling.InternalDB.FindNetworksWildcard(ssid.ToEncodedString().ToLower());
                    }
                    else
                    {
                        plist = Normero.ProfileHandling.InternalDB.FindNetworks(ssid.ToEncodedString().ToLower());
                    }
                }
                catch (System.Exception e)
                {
                    throw new Exception("Exception while having lock on SQLite profile DB.", e);
                }
                finally
                {
                    System.Threading.Monitor.Exit(Normero.ProfileHandling.InternalDB.Sync);
                }
            }
            else
            {
                throw new Exception("Unable to acquire lock on SQLite profile DB.");
            }
            return plist;
        }
	}
}
