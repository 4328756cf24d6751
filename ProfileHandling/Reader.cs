/*
 * Runs one profile update against the server. Entry first makes sure the device has a credential
 * through the web service, then reads the stored cursor to decide how to fetch. It then pulls
 * pages of changes over HTTP and applies them through Parser to the SQLite store. The stored jid
 * is the cursor shared between runs: each page writes its position back, so a later run resumes
 * there. Database work is done while holding InternalDB.Sync, and every outcome ends in one
 * connection state event: failure, updated or no new providers.
 */
using System;
using System.Threading;
using System.Net;
using Normero;
using System.Data.SQLite;
using System.IO;

namespace Normero.ProfileHandling
{
    // Glue layer to tie together all the parts of communicating with the server.
    public class Reader
    {
        /// <summary>
        /// Lost means there is no stored cursor, Init means the meta row flags an initial load, and
        /// Normal covers everything else.
        /// </summary>
        enum DBState { Init, Lost, Normal };

        /// <summary>
        /// Milliseconds slept between page requests.
        /// </summary>
        private const int requestPause = 50;
        /// <summary>
        /// Page size, sent as max on each request.
        /// </summary>
        private const int requestSize = 1000;
        private const int pollingPause = 10000;

        private Normero.Utilities.ILicenseProvider licenseProvider;
        private string signature;
        private Normero.Utilities.DeviceIdentity identity;
        private string version;
        private Normero.ConnectionHandling.Connection connection;

        public void Entry()
        {

            // Create credential if needed.
            try
            {
                // Any non-OK status throws a plain exception. The catch below then signals
                // FailedProviderUpdate, and Entry returns before any profile request.
                string userCode = "";
                string uuid = connection.Identity.UUID.ToString();
                // A fresh signature is read for the credential calls, while APIProfile uses the
                // one stored by the constructor.
                string signature = connection.ConnectWrapper.GetSignature();
                int status = Normero.API.Webservices.GetUserCode(
                    uuid, signature, ref userCode
                );
                Logger.Do(
                    5,
                    String.Format(
                        "GetUserCode Code:{0} API Error:{1} UserCode:{2}",
                        status,
                        Normero.API.Webservices.Error,
                        userCode
                    )
                );
                if (status != (int)Normero.API.Webservices.Response.OK)
                {
                    throw new Exception();
                }
                bool found = false;
                status = Normero.API.Webservices.CheckCredential(
                    uuid, signature, userCode, ref found
                );
                Logger.Do(
                    5,
                    String.Format(
                        "CheckCredential Code:{0} API Error:{1} Check:{2}",
                        status,
                        Normero.API.Webservices.Error,
                        found
                    )
                );
                if (status != (int)Normero.API.Webservices.Response.OK)
                {
                    throw new Exception();
                }
                // A credential is created only when the check succeeded and reported that none was
                // found.
                if (!found)
                {
                    status = Normero.API.Webservices.CreateCredential(
                        uuid, signature, userCode
                    );
                    Logger.Do(
                        5,
                        String.Format(
                            "CreateCredentials Code:{0} API Error:{1}",
                            status,
                            Normero.API.Webservices.Error
                        )
                    );
                    if (status != (int)Normero.API.Webservices.Response.OK)
                    {
                        throw new Exception();
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Do(0, String.Format("Unable to create credential: {0}", e.Message));
                connection.SignalConnectionStateEvent(
                    Normero.ConnectionHandling.UIHandlingMode.Concurrent,
                    Normero.ConnectionHandling.State.FailedProviderUpdate,
                    null,
                    e.Message
                );
                return;
            }


            bool updated = false;
            try
            {
                // Get profile update and insert in local database.
                Profile profile = new Profile();

                // The cursor and the initial flag are both read under one hold of the lock.
                DBState dbState = DBState.Normal;
                lock (Normero.ProfileHandling.InternalDB.Sync)
                {
                    profile.id = Normero.ProfileHandling.InternalDB.SelectJid();
                    if (profile.id.Length == 0)
                    {
                        // With no stored cursor, the fetch starts again from id 0.
                        profile.id = "0";
                        dbState = DBState.Lost;
                    }
                    else
                    {
                        // Determine personal state
                        dbState = Normero.ProfileHandling.InternalDB.IsInitial() ? DBState.Init : DBState.Normal;
                    }
                }
                Logger.Do(5, "DBState:" + dbState.ToString());
                switch (dbState)
                {
                    case DBState.Lost:
                    case DBState.Normal:
                        // Each page is committed in its own transaction, so a failure part way
                        // through keeps the pages already applied and the cursor written with
                        // them.
                        ProfileUpdateLoop(ref profile, false, false, true, ref updated);
                        break;
                    case DBState.Init:
                        // Sync and one transaction are held across both passes and all their
                        // network requests. Lookups from other threads wait until the initial load
                        // finishes, and a failure in either pass rolls back both passes.
                        lock (Normero.ProfileHandling.InternalDB.Sync)
                        {
                            using (SQLiteTransaction transaction = Normero.ProfileHandling.InternalDB.BeginTransaction())
                            {
                                try
                                {
                                    // ProfileUpdateLoop advances profile through ref, so the saved
                                    // copy lets the dsnet pass start from the same cursor as the
                                    // personal pass.
                                    Profile initialProfile = profile.Copy();
                                    ProfileUpdateLoop(ref profile, true, false, false, ref updated);
                                    profile = initialProfile.Copy();
                                    ProfileUpdateLoop(ref profile, false, true, false, ref updated);
                                    transaction.Commit();
                                }
                                catch (Exception e)
                                {
                                    Logger.Do(0, "Exception in InitDB case: " + e.Message);
                                    transaction.Rollback();
                                    throw e;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Do(0, "Stopping delta update: " + e.Message);
                connection.SignalConnectionStateEvent(
                    Normero.ConnectionHandling.UIHandlingMode.Concurrent,
                    Normero.ConnectionHandling.State.FailedProviderUpdate,
                    null,
                    e.Message
                );
                return;
            }
            // updated is true when any pass ended on a page that reported a total above zero.
            if (updated)
            {
                connection.SignalConnectionStateEvent(
                    Normero.ConnectionHandling.UIHandlingMode.Concurrent,
                    Normero.ConnectionHandling.State.UpdatedProviders,
                    null,
                    null
                );
            }
            else
            {
                connection.SignalConnectionStateEvent(
                    Normero.ConnectionHandling.UIHandlingMode.Concurrent,
                    Normero.ConnectionHandling.State.NoNewProviders,
                    null,
                    null
                );
            }
        }

        /// <summary>
        /// Fetches pages until the server reports total equal to count, or total 0. After each page
        /// the cursor is written to meta: next when the server sent one, otherwise the page id.
        /// With useTransaction, each page is parsed and stored in its own locked transaction.
        /// Without it, the caller must already hold Sync and an open transaction.
        /// </summary>
        private void ProfileUpdateLoop(ref Profile profile, bool personal, bool dsnet, bool useTransaction, ref bool updated)
        {
            // Total from the first page that needed more paging; later progress is measured
            // against it.
            float total = 0;
            while (true)
            {
                Logger.Do(
                    1,
                    String.Format(
                        "ProfileUpdateLoop: profile:{0} personal:{1} dsnet:{2}",
                        profile.ToString(),
                        personal,
                        dsnet
                    )
                );
                // The request is made before the lock is taken, so in the per-page path other
                // lookups are not blocked while the network is slow.
                Stream APIStream = APIProfile(profile, requestSize, personal, dsnet);
                if (useTransaction)
                {
                    lock (Normero.ProfileHandling.InternalDB.Sync)
                    {
                        using (SQLiteTransaction transaction = Normero.ProfileHandling.InternalDB.BeginTransaction())
                        {
                            try
                            {
                                Parser.Do(APIStream, ref profile);
                                Logger.Do(5, "ProfileUpdateLoop: Returned Profile: " + profile.ToString());
                                if (profile.next.Length > 0)
                                {
                                    Normero.ProfileHandling.InternalDB.UpdateJid(profile.next);
                                }
                                else
                                {
                                    Normero.ProfileHandling.InternalDB.UpdateJid(profile.id);
                                }
                                transaction.Commit();
                            }
                            catch (Exception e)
                            {
                                Logger.Do(0, "ProfileUpdateLoop: Exception in ProfileUpdateLoop with transaction : " + e.Message);
                                transaction.Rollback();
                                throw e;
                            }
                        }
                    }
                }
                else
                {
                    Parser.Do(APIStream, ref profile);
                    Logger.Do(1, "ProfileUpdateLoop: Returned Profile: " + profile.ToString());
                    if (profile.next.Length > 0)
                    {
                        Normero.ProfileHandling.InternalDB.UpdateJid(profile.next);
                    }
                    else
                    {
                        Normero.ProfileHandling.InternalDB.UpdateJid(profile.id);
                    }
                }
                // Signal UI
                try
                {
                    float percent;
                    // A page with total 0, or with total equal to count, ends the loop at once,
                    // and no progress event is sent for it.
                    if ((profile.total == 0) || (profile.total == profile.count))
                    {
                        percent = 100;
                        updated = updated || profile.total > 0;
                        break;
                    }
                    // Progress trace: a first page with count 1000 and total 4000 gives 25% and
                    // fixes total at 4000. A later page with count 1000 and total 3000 has 2000
                    // left, giving 100 * (1 - 2000/4000) = 50%.
                    if (total == 0)
                    {
                        percent = 100 * (float)profile.count / profile.total;
                        total = profile.total;
                    }
                    else
                    {
                        percent = 100 * (1 - ((profile.total - profile.count) / total));
                    }
                    String update;
                    if (personal)
                    {
                        update = "Updating Personal Networks";
                    }
                    else
                    {
                        update = "Updating Networks";
                    }
                    update += " (" + percent.ToString("f0") + "%)";
                    Logger.Do(5, "ProfileUpdateLoop: " + update);
                    connection.SignalConnectionStateEvent(
                        Normero.ConnectionHandling.UIHandlingMode.Concurrent,
                        Normero.ConnectionHandling.State.UpdatingProviders,
                        null,
                        update
                    );
                }
                catch (Exception e)
                {
                    // A failure while sending progress is only logged, so it cannot stop the
                    // update.
                    Logger.Do(1, "ProfileUpdateLoop: Exception with percentage: " + e.Message);
                }
                if (profile.total == profile.count)
                {
                    Logger.Do(1, "ProfileUpdateLoop: No more updates available.");
                    break;
                }
                Thread.Sleep(requestPause);
            }
        }

        /// <summary>
        /// Builds the page URL from the ProfileUrl app setting, or a built-in default when that is
        /// absent. It adds next when the profile has one and start=id otherwise, then max and the
        /// optional personal and dsnet flags. A non-success status makes GetResponse throw, which
        /// ends the update through Entry's catch.
        /// </summary>
        private Stream APIProfile(Profile profile, uint max, bool personal, bool dsnet)
        {
            string baseURL=System.Configuration.ConfigurationManager.AppSettings["ProfileUrl"] ?? "https://profile-api.example/profile?";
            if (profile.next.Length > 0)
            {
                baseURL+= "&next=" + profile.next;
            }
            else
            {
                baseURL+= "&start=" + profile.id;
            }
            baseURL += "&max=" + max;
            if (personal)
            {
                baseURL += "&personal=1";
            }
            if (dsnet)
            {
                baseURL += "&dsnet=1";
            }

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(baseURL);
            // The user agent carries the version, the license provider's platform name and the
            // device UUID. The signature header uses the value captured in the constructor.
            request.UserAgent = String.Format(
                "Normero-Agent/{0} ({1} - {2}) talvozo_wispr1",
                version, 
                licenseProvider.PlatformName, 
                identity.UUID.ToString()
            );

            request.Headers.Add("X-Ds-Signature", signature);
            Logger.Do(5, "URL: " + request.RequestUri.ToString());
            Logger.Do(5, "Headers: " + String.Join(", ", request.Headers.AllKeys));
            Logger.Do(5, "Waiting on server.");
            // The response is read and closed here: an open one holds one of the host's two connections.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Logger.Do(5, "Server returned.");
                MemoryStream body = new MemoryStream();
                response.GetResponseStream().CopyTo(body);
                // Rewinding lets Parser read the copied body from its start after the response is
                // disposed.
                body.Position = 0;
                return body;
            }
        }

        /// <summary>
        /// A request with max 0 asks only for the count. Parser clears and refills the same Profile
        /// object the caller passed, so the caller's cursor changes too.
        /// </summary>
        private uint APIProfileCount(Profile profile, bool personal, bool dsnet)
        {
            Logger.Do(5, "Getting count");
            Stream APIStream = APIProfile(profile, 0/*Count Only*/, personal, dsnet);
            Parser.Do(APIStream, ref profile);
            Logger.Do(5, "Received count:" + profile.count);
            return profile.count;
        }

        public Reader(
            Normero.ConnectionHandling.Connection _connection,
            Normero.Utilities.DeviceIdentity _identity,
            String _version
        )
        {
            this.connection = _connection;
            // The license provider and the signature are captured once here and reused for every
            // request this Reader makes.
            this.licenseProvider = connection.LicenseProvider;
            this.signature = connection.ConnectWrapper.GetSignature();
            this.identity = _identity;
            this.version = _version;
            // Subscribing keeps this Reader reachable from the connection for as long as the
            // connection holds the handler.
            connection.ConnectionStateEvent += HandleConnectionStateEvent;
            Logger.Do(6,"In ProfileThread.Constructor");
        }

        /// <summary>
        /// Only logs the event, at level 6, which Logger drops while its limit is 5, and returns
        /// null.
        /// </summary>
        object HandleConnectionStateEvent(object sender, Normero.ConnectionHandling.ConnectionStateEventArgs e)
        {
            Logger.Do(
                6, 
                "In ProfileThread.HandleConnectionStateEvent: " + e
            );
            return null;
        }

        ~Reader()
        {
            Logger.Do(6,"In ProfileThread.Destructor");
        }
    }
}
