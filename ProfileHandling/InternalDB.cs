/*
 * Owns the single SQLite connection and the single reusable command for the profile store; the
 * static constructor creates the folder, opens the password-protected database and builds the
 * schema. Every query method clears the shared command, sets its text and named parameters, runs
 * it and turns the result into a string or a ProfileList. Callers must therefore hold Sync for the
 * whole call, or two threads would overwrite each other's command. The meta table keeps one row
 * with the server cursor (jid) and an initial flag, and the profile table keeps one row per SSID
 * and cpid pair.
 */
using System;
using System.Data;
using Normero;
using Normero.Networking;
using System.Data.Common;
using System.Data.SQLite;

namespace Normero.ProfileHandling
{
	// Manages database queries/inserts etc.  Provides one way to access profiles
	internal class InternalDB
	{
        const string ConnectionString = "Data Source=";

        /// <summary>
        /// The meta table can hold only one row: id defaults to 1, is UNIQUE, and CHECK (id = 1)
        /// rejects any other value. The profile columns match the parameters bound in
        /// AddOrReplaceNetwork and the columns read in DataTableToProfileList.
        /// </summary>
        static string CreateDatabase = @"
CREATE TABLE IF NOT EXISTS profile (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    ssid CHAR(64),
    priority INT,
    wildcard INT,
    --any INT,    --Junk
    --input INT,  --Junk
    psk CHAR(64),
    wep_key0 CHAR(26),
    cpid INT
    );
    CREATE TABLE IF NOT EXISTS meta (
    id INT NOT NULL UNIQUE DEFAULT 1,
    jid TEXT,
    initial_db INT,
    CHECK (id = 1)
);";
        static string WildcardIndex = "CREATE INDEX IF NOT EXISTS idx_wildcard ON profile (wildcard);";
        static string PriorityIndex = "CREATE INDEX IF NOT EXISTS idx_priority ON profile (priority);";
        /// <summary>
        /// This unique index is what makes INSERT OR REPLACE in _AddOrReplaceNetwork replace an
        /// existing row with the same ssid and cpid. The old row is deleted and the new one gets a
        /// fresh AUTOINCREMENT id.
        /// </summary>
        static string SSIDCpidIndex = "CREATE UNIQUE INDEX IF NOT EXISTS idx_ssid_cpid ON profile (ssid, cpid);";

        /// <summary>
        /// id is left at its default of 1, so this always replaces the one meta row. It also writes
        /// initial_db as 0 every time, so after the first call IsInitial returns false.
        /// </summary>
        static string _UpdateJid = @"INSERT OR REPLACE INTO meta ( jid, initial_db ) VALUES ( :jid, 0 );";

        static string _AddOrReplaceNetwork = @"INSERT OR REPLACE INTO profile (ssid,  priority,  wildcard,  psk,  wep_key0,  cpid) 
                          VALUES (:ssid, :priority, :wildcard, :psk, :wep_key0, :cpid);";
    
        static string _SelectJid = @"SELECT jid FROM meta;";
        static string _SelectInitial = @"SELECT initial_db FROM meta;";

        static string _SelectNetwork = @"SELECT id, ssid, priority, psk, wep_key0 FROM profile WHERE ssid=:ssid;";

		/// <summary>
		/// String.Format fills {0} with a comma list of parameter names, such as
		/// :ssid0,:ssid1,:ssid2 for three SSIDs, while the values themselves stay bound parameters.
		/// </summary>
		static string _FindNetworks = @"SELECT id, ssid, priority, psk, wep_key0 
    FROM profile 
   WHERE ssid in ({0})
   ORDER BY priority DESC;";

        /// <summary>
        /// The stored ssid is the LIKE pattern and the looked-up SSID is the subject, so a stored
        /// 'cafe%' matches 'cafe-guest'. Under SQLite type affinity, the text '1' compares equal to
        /// an integer 1 in the INT wildcard column. LIMIT 1 keeps only the highest-priority match.
        /// </summary>
        static string _FindNetworksWildcard = @"SELECT id, ssid, priority, psk, wep_key0 
    FROM profile 
   WHERE wildcard= '1' AND 
         :ssid LIKE ssid 
ORDER BY priority DESC LIMIT 1;";

        static string _DeleteByCpid = @"DELETE FROM profile WHERE cpid=:cpid;";
        static string _DeleteByCpidAndSsid = @"DELETE FROM profile WHERE cpid=:cpid AND ssid=:ssid;";
        static string _DropNetworks = @"DELETE FROM profile;";

        static SQLiteConnection _Connection = null;
        static SQLiteConnection Connection { get { return _Connection; } }

        /// <summary>
        /// One command object serves every query. Its text and parameters belong to whichever
        /// caller last ran CommandClear, so all access must stay under Sync.
        /// </summary>
        static SQLiteCommand _Command = null;
        /// <summary>
        /// Every query method calls this first, so parameters left from the previous statement are
        /// not sent with the next one.
        /// </summary>
        static void CommandClear()
        {
            _Command.CommandText = "";
            _Command.Parameters.Clear();
        }
        static SQLiteCommand Command { get { return _Command; } }

        #region DDL
        /// <summary>
        /// Runs a statement with no parameters, as the schema statements are. It returns the first
        /// column of the first result row as text, or an empty string when there is none. It logs
        /// at level 6, which Logger drops while its limit is 5.
        /// </summary>
        static string ExecuteDML(string sql)
        {
            CommandClear();
            Command.CommandText = sql;
            object o = Command.ExecuteScalar();
            string rowCount="";
            if(o!=null)
            {
                rowCount=o.ToString();
            }
            Logger.Do(6,String.Format("Exec: {0} Result: {1}", Command.CommandText, rowCount));
            return rowCount;
        }

        /// <summary>
        /// DataTable.Load reads the whole result set, so the reader can be closed before the table
        /// is returned.
        /// </summary>
        static DataTable GetDataTable()
        {
            DataTable dt = new DataTable();
            SQLiteDataReader dr = Command.ExecuteReader();
            dt.Load(dr);
            dr.Close();
            return dt;
        }

        // Keeps key material out of the log
        static object LogValue(string name, object value)
        {
            if (name != null)
            {
                string n = name.TrimStart(':');
                if (n == "psk" || n == "wep_key0")
                    return "***";
            }
            return value;
        }

        // Returns scalar
        static string ExecuteScalar()
        {
            object o = Command.ExecuteScalar();
            string rowCount = "";
            if (o != null)
            {
                rowCount = o.ToString();
            }
            Logger.Do(6, String.Format("Executed: {0} Result: {1}", Command.CommandText, rowCount));
            foreach (SQLiteParameter p in Command.Parameters)
            {
                Logger.Do(6, String.Format("Param: {0}({1}):{2}", p.ParameterName, p.DbType, LogValue(p.ParameterName, p.Value)));
            }
            return rowCount;
        }

        static DataTable Select()
        {
            DataTable dt = GetDataTable();
            LogDataTable(dt);
            return dt;
        }

        /// <summary>
        /// Gives the separator for a list of count items: a comma after every index but the last.
        /// For count 3, indexes 0 and 1 give ',' and index 2 gives ''.
        /// </summary>
        static string delim(int x, int count)
        {
            if (x >= count - 1)
                return "";
            return ",";
        }

        /// <summary>
        /// Logs at level 5, which passes Logger's limit: the statement, its masked parameters, a
        /// header line of column names, and one comma-separated line per row with key columns
        /// masked.
        /// </summary>
        static void LogDataTable(DataTable dt)
        {
            Logger.Do(5, "Executed:" + Command.CommandText);
            foreach (SQLiteParameter p in Command.Parameters)
            {
                Logger.Do(5, String.Format("Param: {0}({1}):{2}", p.ParameterName, p.DbType, LogValue(p.ParameterName, p.Value)));
            }
            // Select() with no filter returns all rows, and the row loop below reads its values
            // through this array.
            DataRow[] drc = dt.Select();
            {
                int i = 0;
                int j = 0;
                string sr = "";
                for (; i < dt.Columns.Count; i++)
                {
                    DataColumn dc = dt.Columns[i];
                    sr += dc.ColumnName + delim(i, dt.Columns.Count);
                }
                Logger.Do(5, sr);

                for (i = 0; i < dt.Rows.Count; i++)
                {
                    sr = "";
                    for (j = 0; j < dt.Columns.Count; j++)
                    {
                        DataColumn dc = dt.Columns[j];
                        sr += String.Format("{0}{2}", LogValue(dc.ColumnName, drc[i][dc.ColumnName]), drc[i][dc.ColumnName].GetType(), delim(j, dt.Columns.Count));
                    }
                    Logger.Do(5, sr);
                }
            }
        }
        #endregion

        static object sync = new object();
        /// <summary>
        /// The lock object every caller must hold around InternalDB calls. The getter logs at level
        /// 6, which Logger drops while its limit is 5.
        /// </summary>
        public static object Sync
        {
            get
            {
                Logger.Do(6, "Accessing Sync");
                return sync;
            }
        }

        /// <summary>
        /// Returns the stored cursor as text, or an empty string when the meta table has no row;
        /// Reader treats that as a lost database.
        /// </summary>
        public static string SelectJid()
        {
            CommandClear();
            Command.CommandText = _SelectJid;
            return ExecuteScalar();
        }

        /// <summary>
        /// Reads initial_db from the single meta row, and an empty meta table gives false.
        /// UpdateJid stores 0, so any completed update makes this false.
        /// </summary>
        public static bool IsInitial()
        {
            CommandClear();
            Command.CommandText = _SelectInitial;
            bool isInitial=false;
            DataTable dt = Select();
            if (dt.Rows.Count > 0 && dt.Columns.Count > 0)
            {
                isInitial = Convert.ToBoolean(dt.Rows[0][dt.Columns[0].ColumnName]);
            }
            return isInitial;
        }

        static DataTable SelectNetwork(string _ssid)
        {
            CommandClear();
            Command.CommandText = _SelectNetwork;
            SQLiteParameter p0 = new SQLiteParameter(":ssid");
            p0.Value = _ssid.ToLower();
            Command.Parameters.Add(p0);
            return Select();        
        }

        /// <summary>
        /// Builds one profile per row. A non-empty wep_key0 wins over psk: a row with both becomes
        /// WEP, a row with only psk becomes WPA-PSK AES personal, and a row with neither becomes
        /// Open. NULL columns convert to empty strings and so count as absent. HiddenSSID and
        /// Personal are set to false for every profile, whatever the row holds.
        /// </summary>
        static ProfileList DataTableToProfileList(DataTable dt)
        {
            ProfileList newProfileList = new ProfileList(true);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                Normero.SupplicantManagement.WirelessNetworkProfile p = new Normero.SupplicantManagement.WirelessNetworkProfile();
                p.SSID = new SSID(Convert.ToString(dr["ssid"]));
                p.Priority = Convert.ToInt32(dr["priority"]);
                p.HiddenSSID = false;
                p.Personal = false;
                string wepKey = Convert.ToString(dr["wep_key0"]).Trim();
                bool hasWEPKey = ((wepKey != null) && (wepKey.Length > 0));
                string psk = Convert.ToString(dr["psk"]).Trim();
                bool hasPSK = ((psk != null) && (psk.Length > 0));
                if (hasWEPKey)
                {
                    p.Security.Add(Normero.SupplicantManagement.Security.Type.WEP);
                    // The key bytes come from ProfileStore.ParseHexString applied to the trimmed
                    // column text.
                    p.Key = Normero.SupplicantManagement.ProfileStore.ParseHexString(wepKey);
                }
                else if (hasPSK)
                {
                    p.Security.Add(Normero.SupplicantManagement.Security.Type.WPAPSKAESPersonal);
                    p.Key = Normero.SupplicantManagement.ProfileStore.ParseHexString(psk);
                }
                else
                {
                    p.Security.Add(Normero.SupplicantManagement.Security.Type.Open);
                }
                newProfileList.Add(p);
            }

            return newProfileList;
        }

        public static ProfileList FindNetworks(ProfileList profileList)
        {
            // An empty list returns an empty list without touching the command, so no query with
            // an empty IN list is ever built.
            if(profileList.Count==0)
            {
                return new ProfileList();
            }
            CommandClear();
            string ssidList = "";
            int count=0;
            int total=profileList.Count;
            foreach (Normero.SupplicantManagement.WirelessNetworkProfile p in profileList)
            {
                // Parameters are numbered by position (:ssid0, :ssid1 and so on), and a comma goes
                // only between names. SSIDs are lower-cased to match the stored form.
                string name = ":ssid" + count;
                ssidList += name;
                SQLiteParameter sp = new SQLiteParameter(name);
                sp.Value = p.SSID.ToEncodedString().ToLower();
                Command.Parameters.Add(sp);
                if (++count < total)
                    ssidList += ",";
            }
            Command.CommandText = String.Format(_FindNetworks, ssidList);
            return DataTableToProfileList(Select());
        }

        public static ProfileList FindNetworks(string _ssid)
        {
            CommandClear();
            // Reuses the IN template with a single parameter, which gives WHERE ssid in (:ssid).
            Command.CommandText = String.Format(_FindNetworks, ":ssid");
            SQLiteParameter p0 = new SQLiteParameter(":ssid");
            p0.Value = _ssid.ToLower();
            Command.Parameters.Add(p0);
            return DataTableToProfileList(Select());
        }

        public static ProfileList FindNetworksWildcard(string _ssid)
        {
            CommandClear();
            Command.CommandText = _FindNetworksWildcard;
            SQLiteParameter p0 = new SQLiteParameter(":ssid");
            p0.Value = _ssid.ToLower();
            Command.Parameters.Add(p0);
            return DataTableToProfileList(Select());        
        }

        /// <summary>
        /// Removes every profile row with this cpid, whatever its ssid.
        /// </summary>
        public static string DeleteByCpid(string _cpid)
        {
            CommandClear();
            Command.CommandText = _DeleteByCpid;
            SQLiteParameter p0 = new SQLiteParameter(":cpid");
            p0.Value = _cpid;
            Command.Parameters.Add(p0);
            return ExecuteScalar();
        }

        /// <summary>
        /// ssid is lower-cased because AddOrReplaceNetwork stores it lower-cased; a mixed-case
        /// value would otherwise match nothing.
        /// </summary>
        public static string DeleteByCpidAndSsid(string _cpid,string _ssid)
        {
            CommandClear();
            Command.CommandText = _DeleteByCpidAndSsid;
            SQLiteParameter p0 = new SQLiteParameter(":cpid");
            p0.Value = _cpid;
            Command.Parameters.Add(p0);
            SQLiteParameter p1 = new SQLiteParameter(":ssid");
            p1.Value = _ssid.ToLower();
            Command.Parameters.Add(p1);
            return ExecuteScalar();
        }

        public static string DropNetworks()
        {
            CommandClear();
            Command.CommandText = _DropNetworks;
            return ExecuteScalar();
        }

        public static string UpdateJid(string _jid)
        {
            CommandClear();
            Command.CommandText = _UpdateJid;
            SQLiteParameter p0 = new SQLiteParameter(":jid");
            p0.Value = _jid;
            Command.Parameters.Add(p0);
            return ExecuteScalar();
        }

        /// <summary>
        /// All values arrive as strings, and a value is empty when the server element lacked that
        /// attribute. SQLite converts numeric-looking text to integers in the INT columns. Only
        /// ssid is lower-cased, which keeps the unique (ssid, cpid) key and every lookup
        /// case-insensitive.
        /// </summary>
        public static string AddOrReplaceNetwork(string _ssid, string _priority, string _wildcard, string _psk, string _wep_key0, string _cpid)
        {
            CommandClear();
            Command.CommandText = _AddOrReplaceNetwork;
            
            SQLiteParameter p0 = new SQLiteParameter(":ssid");
            p0.Value = _ssid.ToLower();
            Command.Parameters.Add(p0);
            
            SQLiteParameter p1 = new SQLiteParameter(":priority");
            p1.Value = _priority;
            Command.Parameters.Add(p1);
            
            SQLiteParameter p2 = new SQLiteParameter(":wildcard");
            p2.Value = _wildcard;
            Command.Parameters.Add(p2);
            
            SQLiteParameter p5 = new SQLiteParameter(":psk");
            p5.Value = _psk;
            Command.Parameters.Add(p5);
            
            SQLiteParameter p6 = new SQLiteParameter(":wep_key0");
            p6.Value = _wep_key0;
            Command.Parameters.Add(p6);
            
            SQLiteParameter p7 = new SQLiteParameter(":cpid");
            p7.Value = _cpid;
            Command.Parameters.Add(p7);
            
            return ExecuteScalar();
        }

        /// <summary>
        /// Statements run through the shared command on this connection join the transaction until
        /// it is committed or rolled back. The caller must hold Sync for the transaction's whole
        /// life.
        /// </summary>
        public static SQLiteTransaction BeginTransaction()
        {
           return Connection.BeginTransaction();
        }

        /// <summary>
        /// Runs once, on first use of InternalDB. Any failure is logged at level 0 and rethrown. An
        /// exception that leaves a static constructor makes the type unusable, so every later
        /// access fails with TypeInitializationException.
        /// </summary>
        static InternalDB()
        {
            // Set up static environment
            Logger.Do(6, "ProfileManager.InternalDB static constructor: Connection=Data Source=" + DB.FullPathFileName);
            if (_Connection == null)
            {
                try
                {
                    // The database file cannot be created unless its folder exists.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(DB.FullPathFileName));
                    _Connection = new SQLiteConnection(ConnectionString + DB.FullPathFileName);
					String dbPassword="DB_PASSWORD_PLACEHOLDER";
					// SetPassword is called before Open, so the file is opened with that key.
					_Connection.SetPassword(dbPassword);
					_Connection.Open();
                }
                catch (Exception e)
                {
                    if (e.InnerException == null)
                    {
                        Logger.Do(0, "Exception with SQLiteConnection: " + e.Message);
                    }
                    else
                    {
                        Logger.Do(0, "Exception with SQLiteConnection: " + e.Message + ":" + e.InnerException.Message);
                    }
                    throw e;
                }
            }
            if (_Command == null)
            {
                try
                {
                    // The single command is bound to the connection opened above and is reused by
                    // every query.
                    _Command = new SQLiteCommand(_Connection);
                }
                catch (Exception e)
                {
                    if (e.InnerException == null)
                    {
                        Logger.Do(0, "Exception with SQLiteCommand: " + e.Message);
                    }
                    else
                    {
                        Logger.Do(0, "Exception with SQLiteCommand: " + e.Message + ":" + e.InnerException.Message);
                    }
                    throw e;
                }
            }
            // Schema creation runs through the new command before any caller can query.
            Init();
        }

        /// <summary>
        /// Each statement uses IF NOT EXISTS, so running this again on an existing database changes
        /// nothing.
        /// </summary>
        public static void Init()
        {
            ExecuteDML(CreateDatabase);
            ExecuteDML(WildcardIndex);
            ExecuteDML(PriorityIndex);
            ExecuteDML(SSIDCpidIndex);
        }
	}
}
