/*
 * Applies one page of a server response to the local profile store. Do loads the XML with external
 * resolution turned off, clears the given Profile and copies the root element's paging attributes
 * into it. It then hands each child element to Fire, which maps it to an InternalDB insert,
 * replace or delete. Neither method takes a lock, so callers must hold InternalDB.Sync around Do.
 */
using System;
using System.IO;
using System.Xml;

namespace Normero.ProfileHandling
{
	// Parses response from Server
    public class Parser
    {
        // Delete, Add, or Update profile as per Server request
        static void Fire(XmlElement xe)
        {
            // Element names are matched case-sensitively, unlike the root attributes in Do. An
            // unknown name is only logged.
            switch (xe.Name)
            {
                case "add":
                case "upd":
                    // add and upd behave the same way: the (ssid, cpid) unique index turns an
                    // insert of an existing pair into a replacement. The wep attribute feeds the
                    // wep_key0 column, and a missing attribute arrives as an empty string.
                    InternalDB.AddOrReplaceNetwork(
                        xe.GetAttribute("ssid"),
                        xe.GetAttribute("priority"),
                        xe.GetAttribute("wildcard"),
                        xe.GetAttribute("psk"),
                        xe.GetAttribute("wep"),
                        xe.GetAttribute("cpid")
                    );
                    break;
                case "delete":
                    {
                        string cpidValue = xe.GetAttribute("cpid");
                        string ssidValue = xe.GetAttribute("ssid");
                        // A delete without cpid is ignored. With a cpid but no ssid it removes
                        // every row for that cpid, and with both it removes only that pair.
                        if (cpidValue.Length == 0)
                        {
                            Logger.Do(0, "Profile update: Server delete command does not have cpid.");
                        }
                        else if (ssidValue.Length == 0)
                        {
                            InternalDB.DeleteByCpid(cpidValue);
                        }
                        else
                        {
                            InternalDB.DeleteByCpidAndSsid(cpidValue,ssidValue);
                        }
                    }
                    break;
                case "deleteall":
                    {   // Just remove all possible profiles
                        string cpidValue = xe.GetAttribute("cpid");
                        // deleteall with no cpid empties the whole profile table. With a cpid it
                        // acts like a delete by cpid alone.
                        if (cpidValue.Length == 0)
                        {
                            InternalDB.DropNetworks();
                        }
                        else
                        {
                            InternalDB.DeleteByCpid(cpidValue);
                        }
                    }
                    break;
                default:
                    Logger.Do(0, "Profile update: Unknown server command: " + xe.Name);
                    break;
            }
        }

        public static bool Do(Stream xmlStream, ref Profile profile)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlStream);
            XmlElement root = doc.DocumentElement;

            // Clearing first means a paging attribute missing from the response reads as empty or
            // 0, instead of keeping the previous page's value.
            profile.Clear();

            foreach (XmlAttribute p in root.Attributes)
            {
                // Attribute names are lower-cased, so ID and Count also match. Convert.ToUInt32
                // throws on a count or total that is not a non-negative integer.
                switch (p.Name.ToLower())
                {
                    case "id":
                        profile.id = p.Value;
                        break;
                    case "count":
                        profile.count = Convert.ToUInt32(p.Value);
                        break;
                    case "total":
                        profile.total = Convert.ToUInt32(p.Value);
                        break;
                    case "next":
                        profile.next = p.Value;
                        break;
                    default:
                        break;
                }
            }
            Logger.Do(5, "XMLParse: Begin DB #" + root.ChildNodes.Count);
            // Each child is cast to XmlElement, so the root must hold only elements; a comment or
            // a text child makes the cast throw.
            foreach (XmlElement entry in root.ChildNodes)
            {
                Fire(entry);
            }

            Logger.Do(5, "XMLParse: End DB");
            return true;
        }
    }
}
