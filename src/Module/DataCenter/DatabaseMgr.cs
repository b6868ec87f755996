/*
 * Stores the application's local data (device configuration, saved logins, call history,
 * schedules, enterprise contacts, camera presets and settings, and a few single-value entries) in
 * a password-protected Jet database file called desk.mdb inside the given app-data folder. The
 * constructor builds one connection string and posts init to a worker Handler; init creates the
 * file and each missing table through ADOX and seeds a few tables with a first row. Public methods
 * then read and write rows through OleDb, opening a fresh connection for each operation. Many
 * writes and some reads post a matching _priv method to the handler, while others run on the
 * caller's thread. Upserts check for a row by key and then choose between an UPDATE and an INSERT.
 * Most errors are logged and swallowed, so callers get default objects, empty or null collections,
 * or callback results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Data.OleDb;
using DATA = VellaLix.Service.Types;
using SERVICE = VellaLix.Service;
using VellaLix.Utils.Common;
using log4net;

namespace VellaLix.Module.DataCenter
{
    /// <summary>
    /// Implements IDatabaseMgr over a single Jet database file. No connection object is shared
    /// between methods; each opens and closes its own from connectionString. Ordering between calls
    /// is provided only by the handler queue, and only for the methods that post to it.
    /// </summary>
    class DatabaseMgr : IDatabaseMgr
    {
        #region constants
        /// <summary>
        /// Table names used both in the ADOX definitions and in the SQL text. IsTableExisting
        /// matches on these exact strings, so giving a constant a new value makes init create a
        /// fresh, empty table under the new name and leaves any table with the old name untouched
        /// in the file.
        /// </summary>
        static string versionTableName = "version";
        static string galvelioRoomConfigTableName = "galvelioRoomConfig";
        static string customerConfigTableName = "customerConfig";
        static string cameraPresetTableName = "cameraPreset";
        static string cameraSettingTableName = "cameraSetting";
        static string cameraAutoSwitchTableName = "cameraAutoSwitch";
        static string serverAddressTableName = "serverAddress12";
        static string utilityTableName = "utility";
        static string usersTableName = "users";
        static string callHistoryTableName = "callHistory";
        static string scheduleInfoTableName = "scheduleInfoV1";
        static string appSettingsTableName = "appSettingsV2";
        static string contactsVersionTableName = "enterpriseVersionV1";
        static string contactsDataTableName = "enterpriseDataV1";
        static string contactsGroupDataTableName = "enterpriseGroupDataV1";
        static string proxyTableName = "proxyTableV0";
        /// <summary>
        /// Name given to the worker Handler that runs init and every action queued by the public
        /// methods.
        /// </summary>
        static readonly string THREAD_NAME = "DbMgrThread";
        #endregion

        /// <summary>
        /// Logger named after the class; nearly every failure in this class ends up here instead of
        /// propagating to the caller.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(DatabaseMgr).Name);

        /// <summary>
        /// Full path of the database file: the app-data folder with a trailing backslash, followed
        /// by desk.mdb. File.Exists on this path decides whether ADOX has to create the database
        /// first.
        /// </summary>
        private string mDBFile;
        /// <summary>
        /// Jet database password placed into connectionString. The file is created by
        /// Catalog.Create from that same connection string, so every later open has to present the
        /// identical value.
        /// </summary>
        private string dbPassword = "DB_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Built once in the constructor and shared by ADOX catalog creation, ADODB schema
        /// connections and every OleDb query in the class.
        /// </summary>
        private string connectionString = null;
        /// <summary>
        /// Worker that runs the queued _priv methods one after another. shutdown sets it to null,
        /// after which any public method that posts to it dereferences null and throws
        /// NullReferenceException.
        /// </summary>
        private VellaLix.Utils.Common.Handler mHandler = null;
        /// <summary>
        /// Receives the results of the login, call-record and schedule reads that run on the
        /// handler. It is dereferenced without a null check, so those reads need a non-null
        /// callbacks object.
        /// </summary>
        private IDatabaseMgrCallbacks mCallbacks = null;

        /// <summary>
        /// Derives the file path and connection string, stores the callbacks, and posts init to a
        /// new handler instead of running it inline. appDataPath must not be null, since EndsWith
        /// is called on it. For an argument of "D:\app" the file becomes "D:\app\desk.mdb". Methods
        /// that run on the caller's thread do not wait for this queue, so they can reach the
        /// database before init has created its tables.
        /// </summary>
        public DatabaseMgr(IDatabaseMgrCallbacks galvelioObServer, string appDataPath)
        {
            // Normalizes the folder so that plain string concatenation with the file name gives a
            // valid path; a folder already ending in a backslash is left unchanged.
            if (!appDataPath.EndsWith("\\"))
            {
                appDataPath += "\\";
            }

            mDBFile = appDataPath + "desk.mdb";
            // Uses the Jet 4.0 OLE DB provider, which exists only as a 32-bit component, so the
            // hosting process has to run as x86 for any connection here to open.
            connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mDBFile + ";Jet OLEDB:Database password=" + dbPassword;

            mCallbacks = galvelioObServer;
            mHandler = new VellaLix.Utils.Common.Handler(THREAD_NAME);
            // This is the first action queued on the handler. Actions that init's helpers post
            // later (the version seed through updateDBVersion and the floor seed through
            // updateNotificationFloor) line up behind it.
            mHandler.postAction(() => { init(); });
        }

        /// <summary>
        /// Creates the database file if it is absent, then each table in a fixed order. Every
        /// create method checks IsTableExisting first, so running init against an existing file
        /// only adds the tables that are missing and never reseeds existing ones.
        /// createCustomerConfigTable is not in this list; updateCustomerConfig creates that table
        /// the first time it runs.
        /// </summary>
        private void init()
        {
            // Creates only the file. Each table method below repeats the same File.Exists check
            // and Catalog.Create call, so a failure logged here is retried by the next step.
            createAccessDb(mDBFile);
            createVersionTable();
            createServerAddressTable();
            createUtilityTable();
            createUsersTable();
            createUserCallHistory();
            createUserScheduleTable();
            createAppSettingsTable();
            createContactsDataTable();
            createContactsGroupDataTable();
            createContactsVersionTable();
            createGalvelioRoomConfigTable();
            // Seeds the proxy table synchronously through updateProxyInfo, whereas the version and
            // utility seeds are posted to the handler and run after init finishes.
            createPorxyTable();
            createCameraPresetTable();
            createCameraSettingTable();
            createCameraAutoSwitchTable();
        }

        /// <summary>
        /// Stops the handler and drops the reference, so calling shutdown a second time does
        /// nothing. Public methods that post to the handler must not be called after this point.
        /// </summary>
        public void shutdown()
        {
            if (mHandler != null)
            {
                mHandler.shutdown();
                mHandler = null;
            }
        }

        /// <summary>
        /// Creates the single-column proxy table and, only when it was just created, inserts one
        /// row holding the string form of a default DBProxyInfo. Later updateProxyInfo calls with
        /// isDefault false rely on that row being present for their UPDATE to affect anything.
        /// </summary>
        private void createPorxyTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                // Repeated in every create method so that each one also works when called on its
                // own; when the file already exists, the catalog is used below only to hold the
                // new table definition.
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        // Catalog.Create both makes the file and applies the database password
                        // from the connection string. If it throws, the table step below fails as
                        // well and is caught by the outer handler.
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                // Skips the whole definition and the seed when the table already exists, so an
                // existing proxy value is never overwritten by the default.
                if (!IsTableExisting(proxyTableName))
                {
                    // ADOX writes a table definition only through an open ADODB connection set as
                    // the catalog's ActiveConnection; -1 is the adConnectUnspecified option.
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = proxyTableName;
                    ADOX.Column col0 = new ADOX.Column();
                    col0.Name = "proxy";
                    // adVarWChar with a defined size of 0 leaves the column length to the
                    // provider's default for text columns.
                    col0.Type = ADOX.DataTypeEnum.adVarWChar;
                    table.Columns.Append(col0, col0.Type, 0);

                    // The only column is also the primary key, so the table can hold one row per
                    // distinct proxy string; updateProxyInfo's UPDATE has no WHERE and rewrites
                    // every row.
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, col0, null, null);

                    // The table exists in the file only once this Append succeeds; an exception
                    // before it leaves nothing behind, and the next init tries again.
                    cat.Tables.Append(table);
                    conn.Close();

                    DATA.DBProxyInfo info = new DATA.DBProxyInfo();
                    // isDefault true selects the INSERT branch of updateProxyInfo, which fits only
                    // here, on the freshly created and still empty table.
                    updateProxyInfo(info.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                log.Error("create utility table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates an empty database file through ADOX when mDBFile does not exist; a failure is
        /// logged, and each table method then makes its own attempt.
        /// </summary>
        private void createAccessDb(string filePath)
        {
            ADOX.Catalog cat = new ADOX.Catalog();
            if (!File.Exists(filePath))
            {
                try
                {
                    cat.Create(connectionString);
                }
                catch (Exception e)
                {
                    log.Error("create database exception: " + e);
                }
            }
        }

        /// <summary>
        /// Creates the integer version table, keyed on the version value itself, and seeds it.
        /// Because the key is the value, the table can hold one row per distinct version, and
        /// getDBVersion reads whichever row ExecuteScalar returns first.
        /// </summary>
        private void createVersionTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                // The seed below runs only on first creation, so an existing file keeps whatever
                // version it already stores.
                if (!IsTableExisting(versionTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = versionTableName;
                    ADOX.Column col0 = new ADOX.Column();
                    col0.Name = "version";
                    col0.Type = ADOX.DataTypeEnum.adInteger;
                    table.Columns.Append(col0, col0.Type, 0);

                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, col0, null, null);

                    cat.Tables.Append(table);
                    conn.Close();

                    // Seeds the version table with a row (version 0 inserts) and sets it to 1. Both
                    // are queued on the handler, so they run after init returns.
                    updateDBVersion(0);
                    updateDBVersion(1);
                }
            }
            catch (Exception ex)
            {
                log.Error("create utility table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates the single-column address table and immediately inserts a row with an empty
        /// address, so that later non-default updates have a row to UPDATE.
        /// </summary>
        private void createServerAddressTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                // On an existing file nothing is inserted, and the stored address is kept.
                if (!IsTableExisting(serverAddressTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = serverAddressTableName;
                    ADOX.Column col0 = new ADOX.Column();
                    col0.Name = "address";
                    col0.Type = ADOX.DataTypeEnum.adVarWChar;
                    table.Columns.Append(col0, col0.Type, 0);

                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, col0, null, null);

                    cat.Tables.Append(table);
                    conn.Close();

                    // Called directly rather than through updateServerAddress, so the row is
                    // written before init moves on to the next table.
                    updateServerAddress_priv("", true);
                }
            }
            catch (Exception ex)
            {
                log.Error("create utility table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates the device configuration table, keyed on the serial number, with one column per
        /// DBGalvelioRoomConfig field. Column names here have to match the UPDATE and INSERT text
        /// in updateGalvelioRoomConfig_priv and the reads in getGalvelioRoomConfig.
        /// getGalvelioRoomConfig also calls this method to rebuild the table after dropping it.
        /// </summary>
        private void createGalvelioRoomConfigTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(galvelioRoomConfigTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = galvelioRoomConfigTableName;

                    ADOX.Column serial = new ADOX.Column();
                    serial.Name = "SN";
                    serial.Type = ADOX.DataTypeEnum.adVarWChar;
                    // The key column is given an explicit 150-character size, while the other text
                    // columns below pass 0 and take the provider's default length.
                    serial.DefinedSize = 150;
                    table.Columns.Append(serial, serial.Type, serial.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, serial, null, null);

                    table.Columns.Append("swversion", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("hwversion", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("devicename", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("devicenumber", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("serverAddress", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("videoinputDev", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("audioinputDev", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("audiooutputDev", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("language", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("autoanswer", ADOX.DataTypeEnum.adInteger, 0);
                    // adBoolean columns are Jet Yes/No fields; getGalvelioRoomConfig reads them
                    // back with bool casts, and a DBNull there makes the cast throw.
                    table.Columns.Append("isdhcp", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("ipaddress", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("gateway", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("submask", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("dns1", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("dns2", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("volume", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("oobflag", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("cameraAutoSwitchFlag", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("dotDisturbIncall", ADOX.DataTypeEnum.adBoolean, 0);
                    // The feccClosed column holds config.mFeccControlOpened on both write and
                    // read, so the stored value is that field as it stands.
                    table.Columns.Append("feccClosed", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("Screenoffset_left", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("Screenoffset_top", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("Screenoffset_width", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("Screenoffset_height", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("layoutmode", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("layoutbasemode", ADOX.DataTypeEnum.adInteger, 0);
                    // From here on, column names copy the DBGalvelioRoomConfig field names
                    // exactly, spelling included, and the SQL text in this class uses the same
                    // spellings.
                    table.Columns.Append("mIsProxySet", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mProxyDomain", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("mProxyPort", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mProxyAuthMode", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("mIsUdpForwardSet", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mForwardDomain", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("mForwarPort", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mDVIorVGA", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("mMainWindowScreenIndex", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mMEHardSupportTouch", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mSoftKeyboradOpen", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mStartupOnReboot", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mEnabledAEDumper", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mLocalViewMirror", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("mSysSleepTime", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mScreenSaversTime", ADOX.DataTypeEnum.adInteger, 0);
                    // Only this Append writes the definition to the file; if the ADODB open fails,
                    // the table is not created and the outer catch logs the error.
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("create GalvelioRoomConfig table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates the preset table, keyed on a composite string made of the location, a hyphen and
        /// the preset index, such as "front-3". location and index are also stored in their own
        /// columns, so delCameraPreset_priv can delete all presets of one location and
        /// getCameraPresetDict can group rows without parsing the key.
        /// </summary>
        private void createCameraPresetTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(cameraPresetTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = cameraPresetTableName;

                    ADOX.Column loc = new ADOX.Column();
                    loc.Name = "locationAndIndex";
                    loc.Type = ADOX.DataTypeEnum.adVarWChar;
                    loc.DefinedSize = 50;
                    table.Columns.Append(loc, loc.Type, loc.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, loc, null, null);

                    table.Columns.Append("location", ADOX.DataTypeEnum.adVarWChar, 0);
                    // INDEX is a reserved word in Jet SQL, so every statement in this class that
                    // names this column wraps it in brackets.
                    table.Columns.Append("index", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("panPos", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("tiltPos", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("zoomPos", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("imagePath", ADOX.DataTypeEnum.adVarWChar, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("create CameraPreset table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates the per-camera image settings table, keyed on mCameraKeyId with a 200-character
        /// limit. Its primary-key index is named after the column rather than FirstTablePrimaryKey
        /// as in the other tables.
        /// </summary>
        private void createCameraSettingTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(cameraSettingTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = cameraSettingTableName;

                    ADOX.Column KeyId = new ADOX.Column();
                    KeyId.Name = "mCameraKeyId";
                    KeyId.Type = ADOX.DataTypeEnum.adVarWChar;
                    KeyId.DefinedSize = 200;
                    table.Columns.Append(KeyId, KeyId.Type, KeyId.DefinedSize);
                    table.Keys.Append("mCameraKeyId", ADOX.KeyTypeEnum.adKeyPrimary, KeyId, null, null);

                    table.Columns.Append("mSaturation", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mChroma", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mBrightness", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mContrast", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mAcutance", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("mFlipVertical", ADOX.DataTypeEnum.adBoolean, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("create CameraSetting table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates a key/value table with 50-character text for both columns and posts an insert of
        /// the floor entry with the value 0. getNotificationFloor parses the stored value as Int64,
        /// whose longest text, sign included, is 20 characters, so any floor fits.
        /// </summary>
        private void createUtilityTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(utilityTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = utilityTableName;

                    ADOX.Column key = new ADOX.Column();
                    key.Name = "utilityKey";
                    key.Type = ADOX.DataTypeEnum.adVarWChar;
                    key.DefinedSize = 50;
                    // The key is a short name such as 'floor'; each key can appear in only one
                    // row.
                    table.Columns.Append(key, key.Type, key.DefinedSize);

                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, key, null, null);

                    table.Columns.Append("utilityValue", ADOX.DataTypeEnum.adVarWChar, 50);

                    cat.Tables.Append(table);
                    conn.Close();

                    // Posts floor 0, which selects the INSERT branch of
                    // updateNotificationFloor_priv; any later non-zero floor updates this same
                    // row.
                    updateNotificationFloor(0);
                }
            }
            catch (Exception ex)
            {
                log.Error("create utility table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Creates the saved-login table keyed on userID. date is a text column holding an Int64 as
        /// decimal digits: updateLoginUser_priv writes it from the number, and the readers parse it
        /// back with Int64.Parse.
        /// </summary>
        private void createUsersTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(usersTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = usersTableName;

                    ADOX.Column userID = new ADOX.Column();
                    userID.Name = "userID";
                    userID.Type = ADOX.DataTypeEnum.adVarWChar;
                    userID.DefinedSize = 50;
                    table.Columns.Append(userID, userID.Type, userID.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, userID, null, null);

                    table.Columns.Append("storePassword", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("password", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("autoLogin", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("date", ADOX.DataTypeEnum.adVarWChar, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createUsersTable exception: " + ex);
            }
        }

        /// <summary>
        /// Creates the call history table keyed on a record ID. userID is kept as an ordinary
        /// column so records can be listed or cleared per user, and date is text parsed back to
        /// Int64 on read, as in the users table.
        /// </summary>
        private void createUserCallHistory()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(callHistoryTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = callHistoryTableName;

                    ADOX.Column ID = new ADOX.Column();
                    ID.Name = "ID";
                    ID.Type = ADOX.DataTypeEnum.adVarWChar;
                    ID.DefinedSize = 50;
                    table.Columns.Append(ID, ID.Type, ID.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, ID, null, null);

                    table.Columns.Append("userID", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("displayName", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("dialNumber", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("portrailUrl", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("needPassword", ADOX.DataTypeEnum.adBoolean, 0);
                    table.Columns.Append("type", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("date", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("category", ADOX.DataTypeEnum.adInteger, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createUserCallHistory exception: " + ex);
            }
        }

        /// <summary>
        /// Creates the schedule table keyed on ID. startTime, endTime, owner and createTime are
        /// text parsed back to Int64 on read. details and participants are adLongVarWChar memo
        /// columns, so they are not limited to a short text length. yearWeek is the column
        /// getScheduleInfoList_priv filters on.
        /// </summary>
        private void createUserScheduleTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(scheduleInfoTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = scheduleInfoTableName;

                    ADOX.Column ID = new ADOX.Column();
                    ID.Name = "ID";
                    ID.Type = ADOX.DataTypeEnum.adVarWChar;
                    ID.DefinedSize = 50;
                    table.Columns.Append(ID, ID.Type, ID.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, ID, null, null);

                    table.Columns.Append("startTime", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("endTime", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("title", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("address", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("details", ADOX.DataTypeEnum.adLongVarWChar, 0);
                    table.Columns.Append("owner", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("ownerName", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("ownerAvatar", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("autoInvite", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("conferenceNumber", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("createTime", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("week", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("password", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("participants", ADOX.DataTypeEnum.adLongVarWChar, 0);
                    table.Columns.Append("beginDay", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("endDay", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("yearWeek", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("dayOfWeek", ADOX.DataTypeEnum.adInteger, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createScheduleInfoTable exception: " + ex);
            }
        }

        /// <summary>
        /// Creates the group-membership table. Each row's id is userId@groupId, so user "u1" in
        /// group "g7" is stored as "u1@g7", and one user in two groups takes two rows. groupId is
        /// repeated in its own column for the WHERE clause in getEntGroupConInfo. The 100-character
        /// key limit applies to both parts together.
        /// </summary>
        private void createContactsGroupDataTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(contactsGroupDataTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = contactsGroupDataTableName;

                    ADOX.Column id = new ADOX.Column();
                    id.Name = "id";
                    id.Type = ADOX.DataTypeEnum.adVarWChar;
                    id.DefinedSize = 100;
                    table.Columns.Append(id, id.Type, id.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, id, null, null);
                    table.Columns.Append("groupId", ADOX.DataTypeEnum.adVarWChar, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createContactsDataTable exception: " + ex);
            }
        }

        /// <summary>
        /// Returns the proxy column of the first row the provider yields, on the caller's thread.
        /// With no rows, ExecuteScalar gives null and the cast passes that null through. On any
        /// exception the method returns string.Empty instead.
        /// </summary>
        public string getProxyInfo()
        {
            string result = string.Empty;

            try
            {
                string sql = "select * from " + proxyTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                result = (string)cmd.ExecuteScalar();

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return result;
        }

        /// <summary>
        /// Writes the proxy string. isDefault true inserts a new row; false sets the proxy of every
        /// row, since the UPDATE has no WHERE. Zero affected rows, for example an update on an
        /// empty table, is only logged.
        /// </summary>
        public void updateProxyInfo(string proxyStr, bool isDefault)
        {
            try
            {
                string sql = "";

                if (isDefault)
                {
                    // escapeSql doubles each single quote so the value stays one SQL string
                    // literal; for example it's becomes it''s.
                    sql = "insert into " + proxyTableName + " ([proxy]) values ('" + escapeSql(proxyStr) + "')";
                }
                else
                {
                    sql = "update " + proxyTableName + " set [proxy]='" + escapeSql(proxyStr) + "'";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("update proxy info failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update proxy info failure: " + ex);
            }
        }

        /// <summary>
        /// Lists the user ids in a group by loading every row whose groupId matches and keeping the
        /// part of id before the first '@'. For id "u1@g7" the list gets "u1". A user id that
        /// itself contains '@' is cut at that character. A row whose cast fails is skipped without
        /// affecting the others.
        /// </summary>
        public List<string> getEntGroupConInfo(string groupId)
        {
            List<string> contactList = new List<string>();

            try
            {
                OleDbConnection conn = new OleDbConnection(connectionString);

                string sql = "select * from " + contactsGroupDataTableName + " where groupId='" + escapeSql(groupId) + "'";

                // Fill opens the connection itself because it is passed closed, and closes it
                // again once the rows are loaded.
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, contactsGroupDataTableName);

                foreach (DataRow dataRow in ds.Tables[contactsGroupDataTableName].Rows)
                {
                    try
                    {
                        // A DBNull id makes this cast throw, and the inner catch drops just this
                        // row.
                        string id_groupId = (string)dataRow["id"];
                        string[] values = id_groupId.Split('@');
                        if (values.Length > 0)
                        {
                            contactList.Add(values[0]);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("fill enterprise group contact list error: " + ex);
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("get enterprise group contact list error: " + ex);
            }

            return contactList;
        }

        /// <summary>
        /// Adds each user to the group on one open connection: it builds id as userId@groupId,
        /// checks whether that row exists, and inserts it when it does not. An exception for any
        /// user stops the loop, so the remaining users are not processed.
        /// </summary>
        public void updateEntGroupConInfo(string groupId, List<string> userIds)
        {
            try
            {
                string tablename = contactsGroupDataTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                conn.Open();

                foreach (string userId in userIds)
                {
                    string id = userId + "@" + groupId;

                    string sql = "select * from " + tablename + " where id='" + escapeSql(id) + "'";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);

                    // ExecuteScalar returns the first column of the first row, or null when no row
                    // matches, which is the case the insert branch tests for.
                    object ret = cmd.ExecuteScalar();

                    if (ret == null)
                    {
                        // OleDb binds parameters by position, so the two parameters added below
                        // fill the @id and @groupId placeholders in the order they are added,
                        // regardless of their names.
                        sql = "insert into " + tablename + " ([id],[groupId]) values (@id,@groupId)";
                    }

                    cmd = new OleDbCommand(sql, conn);

                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.Parameters.AddWithValue("@gourpId", groupId);

                    int rowsAffected = cmd.ExecuteNonQuery();

                    if (rowsAffected <= 0)
                    {
                        log.Error("add/update enterprise group contact (" + id + ") failure");
                    }
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update enterprise group contact exception: " + ex);
            }
        }

        /// <summary>
        /// Removes each userId@groupId row on one open connection. A missing row gives zero
        /// affected rows, which is logged, and the loop moves on to the next user.
        /// </summary>
        public void deleteEntGroupConInfo(string groupId, List<string> userIds)
        {
            try
            {
                string tablename = contactsGroupDataTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                conn.Open();

                foreach (string userId in userIds)
                {
                    string id = userId + "@" + groupId;
                    string sql = "delete from " + tablename + " where id='" + escapeSql(id) + "'";

                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    int rowsAffected = cmd.ExecuteNonQuery();
                    if (rowsAffected <= 0)
                    {
                        log.Error("delete enterprise group contact (" + id + ") failure");
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete enterprise group contact exception: " + ex);
            }
        }

        /// <summary>
        /// Deletes every membership row using Jet's DELETE * syntax. An already empty table affects
        /// zero rows and is logged as a failure, so that log line does not mean the statement
        /// failed.
        /// </summary>
        public void clearAllEntGroupConInfo()
        {
            try
            {
                string tablename = contactsGroupDataTableName;
                string sql = "delete * from " + tablename;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("clear AllEntGroupConInfo failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear AllEntGroupConInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Creates the enterprise contact table, keyed on a 50-character contact id; getEntConInfo
        /// filters on deviceType and sorts on name.
        /// </summary>
        private void createContactsDataTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(contactsDataTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = contactsDataTableName;

                    ADOX.Column id = new ADOX.Column();
                    id.Name = "id";
                    id.Type = ADOX.DataTypeEnum.adVarWChar;
                    id.DefinedSize = 50;
                    table.Columns.Append(id, id.Type, id.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, id, null, null);

                    table.Columns.Append("userId", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("number", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("name", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("url", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("deviceType", ADOX.DataTypeEnum.adVarWChar, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createContactsDataTable exception: " + ex);
            }
        }

        /// <summary>
        /// Builds a map from each requested device type to its contacts sorted by name, with one
        /// query per type. Types with no rows, or whose rows all fail to convert, get no entry, so
        /// callers have to check ContainsKey. A duplicate type makes Dictionary.Add throw; the
        /// outer catch logs it and returns the map built so far. A null array is caught too and
        /// gives an empty map.
        /// </summary>
        public Dictionary<string, List<DATA.DBEnterpriseContactInfo>> getEntConInfo(string[] types)
        {
            Dictionary<string, List<DATA.DBEnterpriseContactInfo>> dict = new Dictionary<string, List<DATA.DBEnterpriseContactInfo>>();

            try
            {
                OleDbConnection conn = new OleDbConnection(connectionString);

                // The same connection object is reused for every type; each Fill opens and closes
                // it around its own query.
                for (int i = 0; i < types.Length; i++)
                {
                    // Sorting in SQL keeps each per-type list in name order without any sorting in
                    // C#.
                    string sql = "select * from " + contactsDataTableName + " where deviceType='" + escapeSql(types[i]) + "' order by name";

                    OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                    DataSet ds = new DataSet();
                    cmd.Fill(ds, contactsDataTableName);

                    List<DATA.DBEnterpriseContactInfo> contactList = new List<DATA.DBEnterpriseContactInfo>();
                    foreach (DataRow dataRow in ds.Tables[contactsDataTableName].Rows)
                    {
                        try
                        {
                            // A DBNull in any column makes its cast throw; the inner catch drops
                            // only this contact and keeps the rest of the list.
                            DATA.DBEnterpriseContactInfo currentContact = new DATA.DBEnterpriseContactInfo();
                            currentContact.id = (string)dataRow["id"];
                            currentContact.uId = (string)dataRow["userId"];
                            currentContact.name = (string)dataRow["name"];
                            currentContact.number = (string)dataRow["number"];
                            currentContact.url = (string)dataRow["url"];
                            currentContact.deviceType = (string)dataRow["deviceType"];

                            contactList.Add(currentContact);
                        }
                        catch (Exception ex)
                        {
                            log.Error("fill enterprise contact list error: " + ex);
                        }
                    }

                    // Keeps the rule that an absent type and an empty type look the same: neither
                    // gets a key.
                    if (contactList.Count > 0)
                    {
                        dict.Add(types[i], contactList);
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("get enterprise contact list error: " + ex);
            }

            return dict;
        }

        /// <summary>
        /// Single-type wrapper over the array overload. It returns the list for type, or null when
        /// that type has no contacts; it never returns an empty list.
        /// </summary>
        public List<DATA.DBEnterpriseContactInfo> getEntConInfo(string type)
        {
            string[] types = new string[1];
            types[0] = (type);

            Dictionary<string, List<DATA.DBEnterpriseContactInfo>> dict = getEntConInfo(types);

            if (dict != null && dict.ContainsKey(type))
            {
                return dict[type];
            }
            return null;
        }

        /// <summary>
        /// Upserts each contact on one open connection. An exception stops the remaining contacts,
        /// and the connection is closed in any case.
        /// </summary>
        public void updateEntConInfo(List<DATA.DBEnterpriseContactInfo> contactList)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            try
            {
                string tablename = contactsDataTableName;
                conn.Open();

                foreach (DATA.DBEnterpriseContactInfo contactInfo in contactList)
                {
                    string sql = "select * from " + tablename + " where id='" + escapeSql(contactInfo.id) + "'";

                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    object ret = cmd.ExecuteScalar();
                    if (ret != null)
                    {
                        // Here the values are inlined as escaped literals; only the INSERT text
                        // below has @ placeholders. The UPDATE also sets id to the value it
                        // already matches on.
                        sql = "update " + tablename + " set "
                        + "[id]='" + escapeSql(contactInfo.id) + "',"
                        + "[userId]='" + escapeSql(contactInfo.uId) + "',"
                        + "[name]='" + escapeSql(contactInfo.name) + "',"
                        + "[number]='" + escapeSql(contactInfo.number) + "',"
                        + "[url]='" + escapeSql(contactInfo.url) + "',"
                        + "[deviceType]='" + escapeSql(contactInfo.deviceType) + "'"
                        + " where ID='" + escapeSql(contactInfo.id) + "'";
                    }
                    else
                    {
                        // OleDb fills the placeholders in the order the parameters are added
                        // below, so that order has to match this column list.
                        sql = "insert into " + tablename
                            + " ([id],[userId], [name], [number], [url], [deviceType]) values "
                            + "(@id,@userId,@name,@number,@url,@deviceType)";
                    }

                    cmd = new OleDbCommand(sql, conn);

                    cmd.Parameters.AddWithValue("@id", contactInfo.id);
                    cmd.Parameters.AddWithValue("@userId", contactInfo.uId);
                    cmd.Parameters.AddWithValue("@name", contactInfo.name);
                    cmd.Parameters.AddWithValue("@number", contactInfo.number);
                    cmd.Parameters.AddWithValue("@url", contactInfo.url);
                    cmd.Parameters.AddWithValue("@deviceType", contactInfo.deviceType);

                    int rowsAffected = cmd.ExecuteNonQuery();

                    if (rowsAffected <= 0)
                    {
                        log.Error("add/update enterprise contact (" + contactInfo.id + ") failure");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("update enterprise contact exception: " + ex);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Wraps one contact in a list so single and batch upserts share one code path, including
        /// its connection handling.
        /// </summary>
        public void updateEntConInfo(DATA.DBEnterpriseContactInfo info)
        {
            List<DATA.DBEnterpriseContactInfo> infoList = new List<DATA.DBEnterpriseContactInfo>();
            infoList.Add(info);
            updateEntConInfo(infoList);
        }

        /// <summary>
        /// Deletes contacts by id on one open connection. An id with no row is logged and skipped.
        /// A null list throws at the foreach and is caught by the outer handler.
        /// </summary>
        public void deleteEntConInfo(List<string> Ids)
        {
            try
            {
                string tablename = contactsDataTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                conn.Open();

                foreach (string id in Ids)
                {
                    string sql = "delete from " + tablename + " where id='" + escapeSql(id) + "'";

                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    int rowsAffected = cmd.ExecuteNonQuery();
                    if (rowsAffected <= 0)
                    {
                        log.Error("delete enterprise contact (" + id + ") failure");
                    }
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete enterprise contact exception: " + ex);
            }
        }
        
        /// <summary>
        /// Single-id form of the batch delete.
        /// </summary>
        public void deleteEntConInfo(string Id)
        {
            List<string> idList = new List<string>();
            idList.Add(Id);
            deleteEntConInfo(idList);
        }

        /// <summary>
        /// Runs the clear on the caller's thread; it does not post to the handler.
        /// </summary>
        public void clearAllEntConInfo()
        {
            clearAllEntConInfo_priv();
        }
        /// <summary>
        /// Deletes every row of the contact table; an empty table gives zero affected rows and a
        /// logged failure.
        /// </summary>
        private void clearAllEntConInfo_priv()
        {
            try
            {
                string tablename = contactsDataTableName;
                string sql = "delete * from " + tablename;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("clear user callRecordInfo failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear user callRecordInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Runs on the caller's thread, like the contact clear above.
        /// </summary>
        public void clearAllEntConVer()
        {
            clearAllEntConVer_priv();
        }

        /// <summary>
        /// Deletes every contact version row. After this, getContactsVersion for any user returns
        /// an EnterpriseContactVersion with default fields.
        /// </summary>
        private void clearAllEntConVer_priv()
        {
            try
            {
                string tablename = contactsVersionTableName;
                string sql = "delete * from " + tablename;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("clear user callRecordInfo failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear user callRecordInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Creates one row per user holding an enterprise id and an integer version vs, keyed on a
        /// 50-character userID.
        /// </summary>
        private void createContactsVersionTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(contactsVersionTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = contactsVersionTableName;

                    ADOX.Column userID = new ADOX.Column();
                    userID.Name = "userID";
                    userID.Type = ADOX.DataTypeEnum.adVarWChar;
                    userID.DefinedSize = 50;
                    table.Columns.Append(userID, userID.Type, userID.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, userID, null, null);

                    table.Columns.Append("id", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("vs", ADOX.DataTypeEnum.adInteger, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createContactsVersionTable exception: " + ex);
            }
        }

        /// <summary>
        /// Upserts the version row for info.userID. The UPDATE inlines the escaped enterprise id
        /// and the integer vs. The INSERT takes three positional parameters, which are bound in the
        /// order key, enterprise id, vs, whatever names they carry.
        /// </summary>
        public void updateContactsVersion(DATA.EnterpriseContactVersion info)
        {
            try
            {
                string tablename = contactsVersionTableName;
                string sql = "";

                string key = info.userID;
                if (IsEntryExisting(tablename, "userID", key))
                {
                    // vs is an integer and goes into the SQL unquoted; only the text values are
                    // quoted and escaped.
                    sql = "update " + tablename + " set [id]='" + escapeSql(info.enterpriseId) + "',[vs]=" + info.vs + " where userID='" + escapeSql(key) + "'";
                }
                else
                {
                    sql = "insert into " + tablename + " ([userID],[id],[vs]) values (@key,@id,@vs)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@enterpriseId", info.enterpriseId);
                cmd.Parameters.AddWithValue("@vs", info.vs);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update app settings (" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update contacts version exception: " + ex);
            }
        }

        /// <summary>
        /// Reads the version row for userID into a new EnterpriseContactVersion; with no matching
        /// row the object keeps its default values. The DataSet table is labelled with
        /// appSettingsTableName, which is only a name inside the DataSet and has to match the
        /// Tables lookup below.
        /// </summary>
        public DATA.EnterpriseContactVersion getContactsVersion(string userID)
        {
            DATA.EnterpriseContactVersion info = new DATA.EnterpriseContactVersion();

            try
            {
                OleDbConnection conn = new OleDbConnection(connectionString);

                string sql = "select * from " + contactsVersionTableName + " where userID='" + escapeSql(userID) + "'";

                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, appSettingsTableName);
                conn.Close();

                foreach (DataRow dataRow in ds.Tables[appSettingsTableName].Rows)
                {
                    try
                    {
                        info.userID = (string)dataRow["userID"];
                        info.enterpriseId = (string)dataRow["id"];
                        // vs is an adInteger column, which comes back as Int32, so the unboxing
                        // cast holds; a DBNull would throw after userID and enterpriseId were
                        // already set.
                        info.vs = (int)dataRow["vs"];
                    }
                    catch (Exception ex)
                    {
                        log.Error("get contacts version error: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return info;
        }

        /// <summary>
        /// Creates per-user settings (display name and chosen audio and video device ids), keyed on
        /// a 50-character ID holding the user id.
        /// </summary>
        private void createAppSettingsTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(appSettingsTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = appSettingsTableName;

                    ADOX.Column userID = new ADOX.Column();
                    userID.Name = "ID";
                    userID.Type = ADOX.DataTypeEnum.adVarWChar;
                    userID.DefinedSize = 50;
                    table.Columns.Append(userID, userID.Type, userID.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, userID, null, null);

                    table.Columns.Append("displayName", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("audioInID", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("audioOutID", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("videoInID", ADOX.DataTypeEnum.adVarWChar, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("createAppSettingsTable exception: " + ex);
            }
        }

        /// <summary>
        /// Upserts the settings for appSettingInfo.userId, on the caller's thread. The UPDATE
        /// inlines escaped values, and the INSERT binds five parameters in order. displayName is
        /// escaped with a direct Replace, so a null displayName throws there and ends up in the
        /// catch; the other fields go through escapeSql, which turns null into an empty string.
        /// </summary>
        public void updateAppSettingsInfo(DATA.DBAppSettingsInfo appSettingInfo)
        {
            try
            {
                // Doubles quotes the same way escapeSql does, but without its null guard.
                string escapedDisplayName = appSettingInfo.displayName.Replace("'", "''");
                string tablename = appSettingsTableName;
                string sql = "";

                string key = appSettingInfo.userId;
                if (IsEntryExisting(tablename, "ID", appSettingInfo.userId))
                {
                    sql = "update " + tablename + " set "
                               + "[displayName]='" + escapedDisplayName + "',"
                               + "[audioInID]='" + escapeSql(appSettingInfo.audioInID) + "',"
                               + "[audioOutID]='" + escapeSql(appSettingInfo.audioOutID) + "',"
                               + "[videoInID]='" + escapeSql(appSettingInfo.videoInID) + "'"
                               + " where ID='" + escapeSql(key) + "'";
                }
                else
                {
                    // The five placeholders are filled by position from the AddWithValue calls
                    // below: key, displayName, audioInID, audioOutID, videoInID.
                    sql = "insert into " + tablename
                             + " ([ID],[displayName], [audioInID], [audioOutID], [videoInID]) values "
                             + "(@key,@displayName,@audioInID,@audioOutID,@videoInID)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@displayName", appSettingInfo.displayName);
                cmd.Parameters.AddWithValue("@audioInID", appSettingInfo.audioInID);
                cmd.Parameters.AddWithValue("@audioOutID", appSettingInfo.audioOutID);
                cmd.Parameters.AddWithValue("@videoInID", appSettingInfo.videoInID);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update app settings (" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update user exception: " + ex);
            }
        }

        /// <summary>
        /// Reads the row whose ID equals userID. With no row, the returned object keeps its
        /// defaults. A DBNull column stops the fill partway and leaves the fields read before it
        /// set.
        /// </summary>
        public DATA.DBAppSettingsInfo getAppSettingsInfo(string userID)
        {
            DATA.DBAppSettingsInfo appSettings = new DATA.DBAppSettingsInfo();

            try
            {
                OleDbConnection conn = new OleDbConnection(connectionString);

                string sql = "select * from " + appSettingsTableName + " where ID='" + escapeSql(userID) + "'";

                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, appSettingsTableName);
                conn.Close();

                foreach (DataRow dataRow in ds.Tables[appSettingsTableName].Rows)
                {
                    try
                    {
                        appSettings.userId = (string)dataRow["ID"];
                        appSettings.displayName = (string)dataRow["displayName"];
                        appSettings.audioInID = (string)dataRow["audioInID"];
                        appSettings.audioOutID = (string)dataRow["audioOutID"];
                        appSettings.videoInID = (string)dataRow["videoInID"];
                    }
                    catch (Exception ex)
                    {
                        log.Error("get app settings error: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return appSettings;
        }

        /// <summary>
        /// Posts the write to the handler, so it runs after init and after any write queued before
        /// it.
        /// </summary>
        public void updateDBVersion(int ver)
        {
            mHandler.postAction(() => { updateDBVersion_priv(ver); });
        }
        /// <summary>
        /// ver 0 inserts the first row; any other value sets version in every row, since the UPDATE
        /// has no WHERE. init's sequence of 0 then 1 therefore leaves a single row holding 1.
        /// Because version is also the primary key, inserting 0 into a table that already holds 0
        /// fails and is only logged.
        /// </summary>
        private void updateDBVersion_priv(int ver)
        {
            try
            {
                string sql = "";

                if (ver == 0)
                {
                    sql = "insert into " + versionTableName + " ([version]) values (" + ver + ")";
                }
                else
                {
                    sql = "update " + versionTableName + " set [version]=" + ver;
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("update DB version failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update DB version failure: " + ex);
            }
        }

        /// <summary>
        /// Returns the version of the first row, or 0 when the read fails. On an empty table,
        /// ExecuteScalar gives null, and unboxing null to int throws; the catch turns that into 0
        /// as well.
        /// </summary>
        public int getDBVersion()
        {
            int result = 0;

            try
            {
                string sql = "select * from " + versionTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                result = (int)cmd.ExecuteScalar();

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return result;
        }

        /// <summary>
        /// Posts the address write to the handler.
        /// </summary>
        public void updateServerAddress(string address, bool isDefault)
        {
            mHandler.postAction(() => { updateServerAddress_priv(address, isDefault); });
        }
        /// <summary>
        /// isDefault inserts a row; otherwise it sets the address of every row, since the UPDATE
        /// has no WHERE. Zero affected rows, for example an update on an empty table, is only
        /// logged.
        /// </summary>
        private void updateServerAddress_priv(string address, bool isDefault)
        {
            try
            {
                string sql = "";

                if (isDefault)
                {
                    sql = "insert into " + serverAddressTableName + " ([address]) values ('" + escapeSql(address) + "')";
                }
                else
                {
                    sql = "update " + serverAddressTableName + " set [address]='" + escapeSql(address) + "'";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("update DB version failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update DB version failure: " + ex);
            }
        }

        /// <summary>
        /// Reads the address on the handler thread and passes it back through a ResultWrapper.
        /// rw.result is read as soon as sendAction returns, so the method depends on sendAction
        /// having run the action by then.
        /// </summary>
        public string getServerAddress()
        {
            ResultWrapper<string> rw = new ResultWrapper<string>();
            mHandler.sendAction(() => 
            {
                rw.result = getServerAddress_priv();
            });

            return rw.result;
        }
        /// <summary>
        /// The same single-scalar read as getProxyInfo: the first row's address, null when there
        /// are no rows, or string.Empty on an error.
        /// </summary>
        private string getServerAddress_priv()
        {
            string result = string.Empty;

            try
            {
                string sql = "select * from " + serverAddressTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                result = (string)cmd.ExecuteScalar();

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return result;
        }

        /// <summary>
        /// Drops the whole configuration table, schema and rows, so createGalvelioRoomConfigTable
        /// has to run before the table is used again. Only a negative count is treated as failure
        /// here, not zero as in the other writes.
        /// </summary>
        private void delGalvelioRoomConfigTable()
        {
            try
            {
                string tablename = galvelioRoomConfigTableName;
                string sql = "drop table " + tablename;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected < 0)
                {
                    log.Error("del GalvelioRoomConfig failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("del GalvelioRoomConfig exception: " + ex);
            }
        }

        /// <summary>
        /// Empties the configuration table and, when clearCallRecord is true, the whole call
        /// history as well. It runs before each insert of a new serial number, which keeps the
        /// table to one configuration row and, by default, starts a new device with no call
        /// records.
        /// </summary>
        private void clearGalvelioRoomConfig_priv(bool clearCallRecord)
        {
            try
            {
                string tablename = galvelioRoomConfigTableName;
                string sql = "delete * from " + tablename;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                // As in the drop above, only a negative count counts as failure, so clearing an
                // already empty table is not logged.
                if (rowsAffected < 0)
                {
                    log.Error("clear GalvelioRoomConfig failure");
                }
                conn.Close();

                // Called directly rather than posted, so both deletes finish before the caller
                // goes on to its INSERT.
                if (clearCallRecord)
                {
                    clearAllCallRecordInfo_priv();
                }
            }
            catch (Exception ex)
            {
                log.Error("clear GalvelioRoomConfig exception: " + ex);
            }
        }

        /// <summary>
        /// waitDone true runs the upsert on the caller's thread and returns once it is done; false
        /// posts it to the handler. In both cases clearCallRecord keeps its default of true, so a
        /// new serial number also clears the call history.
        /// </summary>
        public void updateGalvelioRoomConfig(DATA.DBGalvelioRoomConfig config, bool waitDone = false)
        {
            if (waitDone)
            {
                updateGalvelioRoomConfig_priv(config);
            }
            else
            {
                mHandler.postAction(() => { updateGalvelioRoomConfig_priv(config); });
            }
        }

        /// <summary>
        /// Upserts the single device configuration keyed on mSerialNumber. A known serial gets an
        /// UPDATE with every column inlined; an unknown one first clears the table (and the call
        /// history when clearCallRecord is true) and then INSERTs with 44 positional parameters.
        /// </summary>
        private void updateGalvelioRoomConfig_priv(DATA.DBGalvelioRoomConfig config, bool clearCallRecord = true)
        {
            try
            {
                string tablename = galvelioRoomConfigTableName;
                string sql = "";

                string key = config.mSerialNumber;

                // IsEntryExisting returns false both when there is no row and when the query
                // fails, so a failed check also leads to the clearing INSERT path.
                if (IsEntryExisting(tablename, "SN", config.mSerialNumber))
                {
                    // Booleans concatenate as True or False, which Jet SQL reads as boolean
                    // literals. Text fields go through escapeSql, so a null string is stored as
                    // empty text in this UPDATE.
                    sql = "update " + tablename + " set "
                        + "[swversion]='" + escapeSql(config.mSwVersion) + "',"
                        + "[hwversion]='" + escapeSql(config.mHwVersion) + "',"
                        + "[devicename]='" + escapeSql(config.mDeviceName) + "',"
                        + "[devicenumber]='" + escapeSql(config.mDeviceNumber) + "',"
                        + "[serverAddress]='" + escapeSql(config.mServerAddress) + "',"
                        + "[videoinputDev]='" + escapeSql(config.mVideoInputDev) + "',"
                        + "[audioinputDev]='" + escapeSql(config.mAudioInputDev) + "',"
                        + "[audiooutputDev]='" + escapeSql(config.mAudioOutputDev) + "',"
                        + "[language]='" + escapeSql(config.mLanguage) + "',"
                        + "[autoanswer]=" + config.mAutoAnswer + ","
                        + "[isdhcp]=" + config.mIsDhcp + ","
                        + "[ipaddress]='" + escapeSql(config.mIpAddress) + "',"
                        + "[gateway]='" + escapeSql(config.mGateway) + "',"
                        + "[submask]=" + config.mSubMask + ","
                        + "[dns1]='" + escapeSql(config.mDns1) + "',"
                        + "[dns2]='" + escapeSql(config.mDns2) + "',"
                        + "[volume]=" + config.mVolmueValue + ","
                        + "[oobflag]=" + config.mOOBFlag + ","
                        + "[cameraAutoSwitchFlag]=" + config.mCameraAutoSwitchFlag + ","
                        + "[dotDisturbIncall]=" + config.mDotDisturbIncall + ","
                        + "[feccClosed]=" + config.mFeccControlOpened + ","
                        + "[Screenoffset_left]=" + config.mScreenoffset_left + ","
                        + "[Screenoffset_top]=" + config.mScreenoffset_top + ","
                        + "[Screenoffset_width]=" + config.mScreenoffset_width + ","
                        + "[Screenoffset_height]=" + config.mScreenoffset_height + ","
                        + "[layoutmode]='" + escapeSql(config.mLayoutmodeCount) + "',"
                        + "[layoutbasemode]=" + config.mLayoutBaseMode + ","
                        + "[mIsProxySet]=" + config.mIsProxySet + ","
                        + "[mProxyDomain]='" + escapeSql(config.mProxyDomain) + "',"
                        + "[mProxyPort]=" + config.mProxyPort + ","
                        + "[mProxyAuthMode]='" + escapeSql(config.mProxyAuthMode) + "',"
                        + "[mIsUdpForwardSet]=" + config.mIsUdpForwardSet + ","
                        + "[mForwardDomain]='" + escapeSql(config.mForwardDomain) + "',"
                        + "[mForwarPort]=" + config.mForwarPort + ","
                        + "[mDVIorVGA]='" + escapeSql(config.mDVIorVGA) + "',"
                        + "[mMainWindowScreenIndex]=" + config.mMainWindowScreenIndex + ","
                        + "[mMEHardSupportTouch]=" + config.mMEHardSupportTouch + ","
                        + "[mSoftKeyboradOpen]=" + config.mSoftKeyboradOpen + ","
                        + "[mStartupOnReboot]=" + config.mStartupOnReboot + ","
                        + "[mEnabledAEDumper]=" + config.mEnabledAEDumper + ","
                        + "[mLocalViewMirror]=" + config.mLocalViewMirror + ","
                        + "[mSysSleepTime]=" + config.mSysSleepTime + ","
                        + "[mScreenSaversTime]=" + config.mScreenSaversTime + ""
                        + " where SN='" + escapeSql(key) + "'";
                }
                else
                {
                    // Runs before the INSERT, so the new row replaces any row for an older serial
                    // number instead of being added next to it.
                    clearGalvelioRoomConfig_priv(clearCallRecord);
                    // The 44 columns and placeholders have to stay in the same order as the
                    // AddWithValue calls below, since OleDb binds them by position rather than by
                    // name.
                    sql = "insert into " + tablename + " ([SN], [swversion], [hwversion], [devicename], [devicenumber], [serverAddress], [videoinputDev], [audioinputDev], [audiooutputDev], [language], [autoanswer], [isdhcp], [ipaddress], [gateway], [submask], [dns1], [dns2], [volume], [oobflag], [cameraAutoSwitchFlag], [dotDisturbIncall], [feccClosed], [Screenoffset_left], [Screenoffset_top], [Screenoffset_width], [Screenoffset_height],[layoutmode],[layoutbasemode],[mIsProxySet],[mProxyDomain],[mProxyPort],[mProxyAuthMode],[mIsUdpForwardSet],[mForwardDomain],[mForwarPort],[mDVIorVGA],[mMainWindowScreenIndex],[mMEHardSupportTouch],[mSoftKeyboradOpen],[mStartupOnReboot],[mEnabledAEDumper],[mLocalViewMirror],[mSysSleepTime],[mScreenSaversTime]) values "
                            + "(@key,@swversion,@hwversion,@devicename,@devicenumber,@serverAddress,@videoinputDev,@audioinputDev,@audiooutputDev,@language,@autoanswer, "
                            + "@isdhcp,@ipaddress,@gateway,@submask,@dns1,@dns2,@volume,@oobflag,@cameraAutoSwitchFlag,@dotDisturbIncall,@feccClosed,@Screenoffset_left,@Screenoffset_top,@Screenoffset_width,@Screenoffset_height,@layoutmode,@layoutbasemode,@mIsProxySet,@mProxyDomain,@mProxyPort,@mProxyAuthMode,@mIsUdpForwardSet,@mForwardDomain,@mForwarPort,"
                            + "@mDVIorVGA,@mMainWindowScreenIndex,@mMEHardSupportTouch,@mSoftKeyboradOpen,@mStartupOnReboot,@mEnabledAEDumper,@mLocalViewMirror,@mSysSleepTime,@mScreenSaversTime)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@swversion", config.mSwVersion);
                cmd.Parameters.AddWithValue("@hwversion", config.mHwVersion);
                cmd.Parameters.AddWithValue("@devicename", config.mDeviceName);
                cmd.Parameters.AddWithValue("@devicenumber", config.mDeviceNumber);
                cmd.Parameters.AddWithValue("@serverAddress", config.mServerAddress);
                cmd.Parameters.AddWithValue("@videoinputDev", config.mVideoInputDev);
                cmd.Parameters.AddWithValue("@audioinputDev", config.mAudioInputDev);
                cmd.Parameters.AddWithValue("@audiooutputDev", config.mAudioOutputDev);
                cmd.Parameters.AddWithValue("@language", config.mLanguage);
                cmd.Parameters.AddWithValue("@autoanswer", config.mAutoAnswer);
                cmd.Parameters.AddWithValue("@isdhcp", config.mIsDhcp);
                cmd.Parameters.AddWithValue("@ipaddress", config.mIpAddress);
                cmd.Parameters.AddWithValue("@gateway", config.mGateway);
                cmd.Parameters.AddWithValue("@submask", config.mSubMask);
                cmd.Parameters.AddWithValue("@dns1", config.mDns1);
                cmd.Parameters.AddWithValue("@dns2", config.mDns2);
                cmd.Parameters.AddWithValue("@volume", config.mVolmueValue);
                cmd.Parameters.AddWithValue("@oobflag", config.mOOBFlag);
                cmd.Parameters.AddWithValue("@cameraAutoSwitchFlag", config.mCameraAutoSwitchFlag);
                cmd.Parameters.AddWithValue("@dotDisturbIncall", config.mDotDisturbIncall);
                cmd.Parameters.AddWithValue("@feccClosed", config.mFeccControlOpened);
                cmd.Parameters.AddWithValue("@Screenoffset_left",config.mScreenoffset_left);
                cmd.Parameters.AddWithValue("@Screenoffset_top", config.mScreenoffset_top);
                cmd.Parameters.AddWithValue("@Screenoffset_width",config.mScreenoffset_width);
                cmd.Parameters.AddWithValue("@Screenoffset_height",config.mScreenoffset_height);
                cmd.Parameters.AddWithValue("@layoutmode",config.mLayoutmodeCount);
                cmd.Parameters.AddWithValue("@layoutbasemode", config.mLayoutBaseMode);
                cmd.Parameters.AddWithValue("@mIsProxySet", config.mIsProxySet);
                cmd.Parameters.AddWithValue("@mProxyDomain", config.mProxyDomain);
                cmd.Parameters.AddWithValue("@mProxyPort", config.mProxyPort);
                cmd.Parameters.AddWithValue("@mProxyAuthMode", config.mProxyAuthMode);
                cmd.Parameters.AddWithValue("@mIsUdpForwardSet", config.mIsUdpForwardSet);
                cmd.Parameters.AddWithValue("@mForwardDomain", config.mForwardDomain);
                cmd.Parameters.AddWithValue("@mForwarPort", config.mForwarPort);
                cmd.Parameters.AddWithValue("@mDVIorVGA", config.mDVIorVGA);
                cmd.Parameters.AddWithValue("@mMainWindowScreenIndex", config.mMainWindowScreenIndex);
                cmd.Parameters.AddWithValue("@mMEHardSupportTouch", config.mMEHardSupportTouch);
                cmd.Parameters.AddWithValue("@mSoftKeyboradOpen", config.mSoftKeyboradOpen);
                cmd.Parameters.AddWithValue("@mStartupOnReboot", config.mStartupOnReboot);
                cmd.Parameters.AddWithValue("@mEnabledAEDumper", config.mEnabledAEDumper);
                cmd.Parameters.AddWithValue("@mLocalViewMirror", config.mLocalViewMirror);
                cmd.Parameters.AddWithValue("@mSysSleepTime", config.mSysSleepTime);
                cmd.Parameters.AddWithValue("@mScreenSaversTime", config.mScreenSaversTime);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update user(" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update user exception: " + ex);
            }
        }

        /// <summary>
        /// Loads the first configuration row and upgrades the table when the file lacks newer
        /// columns: each optional column is read only if present, and any absent one sets
        /// needUpdate. The table is then dropped, recreated with the full schema, and refilled from
        /// config. Returns null for an empty table or on any error, including a DBNull in a column
        /// read with an unconditional cast.
        /// </summary>
        public DATA.DBGalvelioRoomConfig getGalvelioRoomConfig()
        {
            try
            {
                string sql = "select * from " + galvelioRoomConfigTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself, so the Close below only reaffirms a
                // closed connection.
                cmd.Fill(ds, galvelioRoomConfigTableName);
                conn.Close();

                // Rows after the first are ignored; the clear-before-insert in
                // updateGalvelioRoomConfig_priv keeps the table to one row.
                if (ds.Tables[galvelioRoomConfigTableName].Rows.Count > 0)
                {
                    DataRow dataRow = ds.Tables[galvelioRoomConfigTableName].Rows[0];
                    DATA.DBGalvelioRoomConfig config = new DATA.DBGalvelioRoomConfig();
                    bool needUpdate = false;

                    try
                    {
                        // The columns read up to oobflag are present in every table this class has
                        // created, so they are read without a presence check; a DBNull in any of
                        // them ends in the outer catch and a null return.
                        config.mSerialNumber = (string)dataRow["SN"];
                        config.mSwVersion = (string)dataRow["swversion"];
                        config.mHwVersion = (string)dataRow["hwversion"];
                        config.mDeviceName = (string)dataRow["devicename"];
                        config.mDeviceNumber = (string)dataRow["devicenumber"];
                        config.mServerAddress = (string)dataRow["serverAddress"];
                        config.mVideoInputDev = (string)dataRow["videoinputDev"];
                        config.mAudioInputDev = (string)dataRow["audioinputDev"];
                        config.mAudioOutputDev = (string)dataRow["audiooutputDev"];
                        config.mLanguage = (string)dataRow["language"];
                        config.mAutoAnswer = (int)dataRow["autoanswer"];
                        config.mIsDhcp = (bool)dataRow["isdhcp"];
                        config.mIpAddress = (string)dataRow["ipaddress"];
                        config.mGateway = (string)dataRow["gateway"];
                        config.mSubMask = (int)dataRow["submask"];
                        config.mDns1 = (string)dataRow["dns1"];
                        config.mDns2 = (string)dataRow["dns2"];
                        config.mVolmueValue = (int)dataRow["volume"];
                        config.mOOBFlag = (bool)dataRow["oobflag"];

                        // Columns.Contains checks the schema the DataSet took from SELECT *, so it
                        // reflects the columns actually in the file, not the current definition in
                        // createGalvelioRoomConfigTable.
                        if (dataRow.Table.Columns.Contains("cameraAutoSwitchFlag"))
                        {
                            config.mCameraAutoSwitchFlag = (int)dataRow["cameraAutoSwitchFlag"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("dotDisturbIncall"))
                        {
                            config.mDotDisturbIncall = (bool)dataRow["dotDisturbIncall"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("feccClosed"))
                        {
                            config.mFeccControlOpened = (bool)dataRow["feccClosed"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("Screenoffset_left"))
                        {
                            config.mScreenoffset_left = (int)dataRow["Screenoffset_left"];
                        }
                        else
                        {
                            needUpdate = true;
                        }
                        if (dataRow.Table.Columns.Contains("Screenoffset_top"))
                        {
                            config.mScreenoffset_top = (int)dataRow["Screenoffset_top"];
                        }
                        else
                        {
                            needUpdate = true;
                        }
                        if (dataRow.Table.Columns.Contains("Screenoffset_width"))
                        {
                            config.mScreenoffset_width = (int)dataRow["Screenoffset_width"];
                        }
                        else
                        {
                            needUpdate = true;
                        }
                        if (dataRow.Table.Columns.Contains("Screenoffset_height"))
                        {
                            config.mScreenoffset_height = (int)dataRow["Screenoffset_height"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("layoutmode"))
                        {
                            config.mLayoutmodeCount = (string)dataRow["layoutmode"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("layoutbasemode"))
                        {
                            config.mLayoutBaseMode = (int)dataRow["layoutbasemode"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        // These seven columns are handled as one group: only mIsProxySet is
                        // checked, and the other six are assumed to be present with it. If one of
                        // them were missing, its lookup would throw and the method would return
                        // null.
                        if (dataRow.Table.Columns.Contains("mIsProxySet"))
                        {
                            config.mIsProxySet = (bool)dataRow["mIsProxySet"];
                            config.mProxyDomain = (string)dataRow["mProxyDomain"];
                            config.mProxyPort = (int)dataRow["mProxyPort"];
                            config.mProxyAuthMode = (string)dataRow["mProxyAuthMode"];
                            config.mIsUdpForwardSet = (bool)dataRow["mIsUdpForwardSet"];
                            config.mForwardDomain = (string)dataRow["mForwardDomain"];
                            config.mForwarPort = (int)dataRow["mForwarPort"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("mDVIorVGA"))
                        {
                            config.mDVIorVGA = (string)dataRow["mDVIorVGA"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        // The same grouping applies here: the presence of mMainWindowScreenIndex
                        // stands for all four columns read in this block.
                        if (dataRow.Table.Columns.Contains("mMainWindowScreenIndex"))
                        {
                            config.mMainWindowScreenIndex = (int)dataRow["mMainWindowScreenIndex"];
                            config.mMEHardSupportTouch = (bool)dataRow["mMEHardSupportTouch"];
                            config.mSoftKeyboradOpen = (bool)dataRow["mSoftKeyboradOpen"];
                            config.mStartupOnReboot = (bool)dataRow["mStartupOnReboot"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("mEnabledAEDumper"))
                        {
                            config.mEnabledAEDumper = (bool)dataRow["mEnabledAEDumper"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        if (dataRow.Table.Columns.Contains("mLocalViewMirror"))
                        {
                            config.mLocalViewMirror = (bool)dataRow["mLocalViewMirror"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        // mScreenSaversTime is read on the strength of mSysSleepTime being
                        // present.
                        if (dataRow.Table.Columns.Contains("mSysSleepTime"))
                        {
                            config.mSysSleepTime = (int)dataRow["mSysSleepTime"];
                            config.mScreenSaversTime = (int)dataRow["mScreenSaversTime"];
                        }
                        else
                        {
                            needUpdate = true;
                        }

                        // The upgrade runs on whichever thread called this method, not on the
                        // handler.
                        if (needUpdate)
                        {
                            // The drop has to come before the recreate, which has to come before
                            // the upsert: the upsert needs the rebuilt table with every current
                            // column to exist.
                            delGalvelioRoomConfigTable();
                            createGalvelioRoomConfigTable();
                            // Columns that were missing keep the DBGalvelioRoomConfig defaults in
                            // config, so those defaults become the stored values.
                            updateGalvelioRoomConfig_priv(config, false);
                        }

                        // Returned after an upgrade as well, carrying the same values that were
                        // just written to the rebuilt table.
                        return config;
                    }
                    catch (Exception ex)
                    {
                        log.Error("fill DBGalvelioRoomConfig error: " + ex);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("DBGalvelioRoomConfig error: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Posts the clear to the handler.
        /// </summary>
        public void clearCameraPreset()
        {
            mHandler.postAction(() => { clearCameraPreset_priv(); });
        }
        /// <summary>
        /// Deletes every preset row; an empty table gives zero affected rows and a logged failure.
        /// </summary>
        private void clearCameraPreset_priv()
        {
            try
            {
                string tablename = cameraPresetTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd;

                conn.Open();

                string sql = "delete from " + tablename;

                cmd = new OleDbCommand(sql, conn);
                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("clear cameraPresetTable failure");
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear cameraPresetTable exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the delete to the handler; an index of -1 removes every preset at location.
        /// </summary>
        public void delCameraPreSet(string location, int index)
        {
            mHandler.postAction(() => { delCameraPreset_priv(location, index); });
        }
        /// <summary>
        /// An index of -1 deletes by the location column; any other index deletes the single row
        /// keyed location-index, so location "front" with index 2 matches the key "front-2". The
        /// hyphen here matches the one updateCameraPreset_priv uses to build keys.
        /// </summary>
        private void delCameraPreset_priv(string location, int index)
        {
            try
            {
                string tablename = cameraPresetTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd;

                conn.Open();

                string sql = string.Empty;
                if (index == -1)
                {
                    sql = "delete from " + tablename + " where location='" + escapeSql(location) + "'";
                }
                else
                {
                    sql = "delete from " + tablename + " where locationAndIndex='" + escapeSql(location) + "-" + index + "'";
                }

                cmd = new OleDbCommand(sql, conn);
                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("delete cameraPreset (" + location + "," + index + ") failure");
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete cameraPreset exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the upsert to the handler, so it runs after any earlier clear or delete posted for
        /// the same presets.
        /// </summary>
        public void updateCameraPreset(string location, int index, DATA.DBCameraPresetInfo config)
        {
            mHandler.postAction(() => { updateCameraPreset_priv(location, index, config); });
        }
        /// <summary>
        /// Upserts one preset under the key location-index; ("front", 2) gives "front-2". The
        /// UPDATE also rewrites the separate location and index columns with the values that formed
        /// the key, so the three stay consistent.
        /// </summary>
        private void updateCameraPreset_priv(string location, int index, DATA.DBCameraPresetInfo config)
        {
            try
            {
                string tablename = cameraPresetTableName;
                string sql = "";

                string key = location + "-" + index;

                if (IsEntryExisting(tablename, "locationAndIndex", key))
                {
                    sql = "update " + tablename + " set "
                        + "[location]='" + escapeSql(location) + "',"
                        + "[index]=" + index + ","
                        + "[panPos]=" + config.mCameraPanPos + ","
                        + "[tiltPos]=" + config.mCameraTiltPos + ","
                        + "[zoomPos]=" + config.mCameraZoomPos + ","
                        + "[imagePath]='" + escapeSql(config.mCurPosImageCapturePath) + "'"
                        + " where locationAndIndex='" + escapeSql(key) + "'";
                }
                else
                {
                    // [index] is bracketed as a reserved word; the seven placeholders are filled
                    // in the order of the AddWithValue calls below.
                    sql = "insert into " + tablename + " ([locationAndIndex], [location], [index], [panPos], [tiltPos], [zoomPos], [imagePath]) values "
                            + "(@key,@location,@index,@panPos,@tiltPos,@zoomPos,@imagePath)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@location", location);
                cmd.Parameters.AddWithValue("@index", index);
                cmd.Parameters.AddWithValue("@panPos", config.mCameraPanPos);
                cmd.Parameters.AddWithValue("@tiltPos", config.mCameraTiltPos);
                cmd.Parameters.AddWithValue("@zoomPos", config.mCameraZoomPos);
                cmd.Parameters.AddWithValue("@imagePath", config.mCurPosImageCapturePath);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update CameraPreset (" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update CameraPreset exception: " + ex);
            }
        }

        /// <summary>
        /// Groups every preset row into location, then index, then preset. Returns null rather than
        /// an empty map when the table is empty or the read fails, so callers have to check for
        /// null. A row with a DBNull in location or index is skipped; a DBNull in a later column
        /// leaves a preset already in the map with only some of its fields set.
        /// </summary>
        public Dictionary<string, Dictionary<int, DATA.DBCameraPresetInfo>> getCameraPresetDict()
        {
            Dictionary<string, Dictionary<int, DATA.DBCameraPresetInfo>> dict = null;
            try
            {
                string sql = "select * from " + cameraPresetTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, cameraPresetTableName);
                conn.Close();

                if (ds.Tables[cameraPresetTableName].Rows.Count > 0)
                {
                    dict = new Dictionary<string, Dictionary<int, DATA.DBCameraPresetInfo>>();
                    string location;
                    int index;
                    Dictionary<int, DATA.DBCameraPresetInfo> presetsAtLocation;
                    foreach (DataRow dataRow in ds.Tables[cameraPresetTableName].Rows)
                    {
                        try
                        {
                            location = (string)dataRow["location"];
                            index = (int)dataRow["index"];

                            // location
                            presetsAtLocation = null;
                            // The lookup before each Add means that a repeated location or index
                            // reuses the existing entry instead of making Dictionary.Add throw.
                            if (dict.ContainsKey(location))
                            {
                                presetsAtLocation = dict[location];
                            }
                            else
                            {
                                presetsAtLocation = new Dictionary<int, DATA.DBCameraPresetInfo>();
                                dict.Add(location, presetsAtLocation);
                            }

                            // index
                            DATA.DBCameraPresetInfo preset = null;
                            if (presetsAtLocation.ContainsKey(index))
                            {
                                preset = presetsAtLocation[index];
                            }
                            else
                            {
                                preset = new DATA.DBCameraPresetInfo();
                                presetsAtLocation.Add(index, preset);
                            }

                            preset.mCameraPanPos = (int)dataRow["panPos"];
                            preset.mCameraTiltPos = (int)dataRow["tiltPos"];
                            preset.mCameraZoomPos = (int)dataRow["zoomPos"];
                            preset.mCurPosImageCapturePath = (string)dataRow["imagePath"];
                        }
                        catch (Exception ex)
                        {
                            log.Error("fill DBCameraPresetInfo error: " + ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("getCameraPresetDict error: " + ex);
            }

            return dict;
        }

        /// <summary>
        /// Deletes every camera setting row, on the caller's thread, unlike the preset and
        /// auto-switch clears, which are posted to the handler.
        /// </summary>
        public void clearAllCameraSetting()
        {
            try
            {
                string tablename = cameraSettingTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                conn.Open();

                string sql = "delete from " + tablename;

                OleDbCommand cmd = new OleDbCommand(sql, conn);
                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("clear cameraSettingTable failure");
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear cameraSettingTable exception: " + ex);
            }
        }

        /// <summary>
        /// Deletes the setting row for one camera key on the caller's thread; a missing key logs a
        /// failure and changes nothing.
        /// </summary>
        public void delCameraSetting(string KeyId)
        {
            try
            {
                string tablename = cameraSettingTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                conn.Open();

                string sql = "delete from " + tablename + " where mCameraKeyId='" + escapeSql(KeyId) + "'";

                OleDbCommand cmd = new OleDbCommand(sql, conn);
                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("delete cameraSetting (" + KeyId + ") failure");
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete cameraSetting exception: " + ex);
            }
        }

        /// <summary>
        /// Upserts the image settings for one camera, keyed on mCameraKeyId, on the caller's
        /// thread. The UPDATE leaves the key unchanged, and mFlipVertical concatenates as True or
        /// False.
        /// </summary>
        public void updateCameraSetting(DATA.DBCameraParamSettingInfo config)
        {
            try
            {
                string tablename = cameraSettingTableName;
                string sql = "";

                if (IsEntryExisting(tablename, "mCameraKeyId", config.mCameraKeyId))
                {
                    sql = "update " + tablename + " set "
                        + "[mSaturation]=" + config.mSaturation + ","
                        + "[mChroma]=" + config.mChroma + ","
                        + "[mBrightness]=" + config.mBrightness + ","
                        + "[mContrast]=" + config.mContrast + ","
                        + "[mAcutance]=" + config.mAcutance + ","
                        + "[mFlipVertical]=" + config.mFlipVertical + ""
                        + " where mCameraKeyId='" + escapeSql(config.mCameraKeyId) + "'";
                }
                else
                {
                    // The seven placeholders are filled in the order of the AddWithValue calls
                    // below, starting with the key.
                    sql = "insert into " + tablename + " ([mCameraKeyId], [mSaturation], [mChroma], [mBrightness], [mContrast], [mAcutance], [mFlipVertical]) values "
                            + "(@key,@mSaturation,@mChroma,@mBrightness,@mContrast,@mAcutance,@mFlipVertical)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", config.mCameraKeyId);
                cmd.Parameters.AddWithValue("@mSaturation", config.mSaturation);
                cmd.Parameters.AddWithValue("@mChroma", config.mChroma);
                cmd.Parameters.AddWithValue("@mBrightness", config.mBrightness);
                cmd.Parameters.AddWithValue("@mContrast", config.mContrast);
                cmd.Parameters.AddWithValue("@mAcutance", config.mAcutance);
                cmd.Parameters.AddWithValue("@mFlipVertical", config.mFlipVertical);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update CameraSetting (" + config.mCameraKeyId + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update CameraSetting exception: " + ex);
            }
        }

        /// <summary>
        /// Returns every stored camera setting, or null when the table is empty or the query fails.
        /// A row whose casts fail is left out; integer columns are adInteger and come back as Int32
        /// for the int casts.
        /// </summary>
        public List<DATA.DBCameraParamSettingInfo> getAllCameraSetting()
        {
            List<DATA.DBCameraParamSettingInfo> settingList = null;
            try
            {
                string sql = "select * from " + cameraSettingTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, cameraSettingTableName);
                conn.Close();

                if (ds.Tables[cameraSettingTableName].Rows.Count > 0)
                {
                    settingList = new List<DATA.DBCameraParamSettingInfo>();
                    foreach (DataRow dataRow in ds.Tables[cameraSettingTableName].Rows)
                    {
                        try
                        {
                            DATA.DBCameraParamSettingInfo SettingInfo = new DATA.DBCameraParamSettingInfo();
                            SettingInfo.mCameraKeyId = (string)dataRow["mCameraKeyId"];
                            SettingInfo.mSaturation = (int)dataRow["mSaturation"];
                            SettingInfo.mChroma = (int)dataRow["mChroma"];
                            SettingInfo.mBrightness = (int)dataRow["mBrightness"];
                            SettingInfo.mContrast = (int)dataRow["mContrast"];
                            SettingInfo.mAcutance = (int)dataRow["mAcutance"];
                            SettingInfo.mFlipVertical = (bool)dataRow["mFlipVertical"];
                            settingList.Add(SettingInfo);
                        }
                        catch (Exception ex)
                        {
                            log.Error("fill DBCameraSettingInfo error: " + ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("getCameraSettingDict error: " + ex);
            }

            return settingList;
        }

        //新增一些camera自动切换参数
        private void createCameraAutoSwitchTable()
        {
            // Creates the microphone-to-camera mapping table, keyed on micLocation-micChannel (up
            // to 100 characters) as in the preset table's key scheme, with the mic location,
            // channel, target camera location and a primary-camera flag also stored in their own
            // columns.
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(cameraAutoSwitchTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = cameraAutoSwitchTableName;

                    ADOX.Column micLocationAndChannel = new ADOX.Column();
                    micLocationAndChannel.Name = "micLocationAndChannel";
                    micLocationAndChannel.Type = ADOX.DataTypeEnum.adVarWChar;
                    micLocationAndChannel.DefinedSize = 100;
                    table.Columns.Append(micLocationAndChannel, micLocationAndChannel.Type, micLocationAndChannel.DefinedSize);
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, micLocationAndChannel, null, null);

                    table.Columns.Append("micLocation", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("micChannel", ADOX.DataTypeEnum.adInteger, 0);
                    table.Columns.Append("cameraLocation", ADOX.DataTypeEnum.adVarWChar, 0);
                    table.Columns.Append("isPrimary", ADOX.DataTypeEnum.adBoolean, 0);
                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("create Camera AutoSwitch table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Posts the clear to the handler.
        /// </summary>
        public void clearCameraAutoSwitchConfig()
        {
            mHandler.postAction(() => { clearCameraAutoSwitchConfig_priv(); });
        }
        /// <summary>
        /// Deletes every auto-switch mapping; an empty table gives zero affected rows and a logged
        /// failure.
        /// </summary>
        private void clearCameraAutoSwitchConfig_priv()
        {
            try
            {
                string tablename = cameraAutoSwitchTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd;

                conn.Open();

                string sql = "delete from " + tablename;

                cmd = new OleDbCommand(sql, conn);
                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("clear cameraPresetTable failure");
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear cameraPresetTable exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the delete to the handler; a micChannel of -1 removes every mapping at location.
        /// </summary>
        public void delCameraAutoSwitch(string location, int micChannel)
        {
            mHandler.postAction(() => { delCameraAutoSwitch_priv(location, micChannel); });
        }
        /// <summary>
        /// A micChannel of -1 deletes by the micLocation column; any other value deletes the single
        /// key location-channel, so ("desk", 0) matches "desk-0".
        /// </summary>
        private void delCameraAutoSwitch_priv(string location, int micChannel)
        {
            try
            {
                string tablename = cameraAutoSwitchTableName;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd;

                conn.Open();

                string sql = string.Empty;
                if (micChannel == -1)
                {
                    sql = "delete from " + tablename + " where micLocation='" + escapeSql(location) + "'";
                }
                else
                {
                    sql = "delete from " + tablename + " where micLocationAndChannel='" + escapeSql(location) + "-" + micChannel + "'";
                }

                cmd = new OleDbCommand(sql, conn);
                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("delete Camera AutoSwitch (" + location + "," + micChannel + ") failure");
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete Camera AutoSwitch exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the upsert to the handler.
        /// </summary>
        public void updateCameraAutoSwitch(string location, int micChannel, DATA.DBCameraAutoSwitchInfo info)
        {
            mHandler.postAction(() => { updateCameraAutoSwitch_priv(location, micChannel, info); });
        }
        /// <summary>
        /// Upserts one mapping keyed location-micChannel. The UPDATE rewrites the separate location
        /// and channel columns, the camera target, and isPrimary as True or False; the INSERT binds
        /// five parameters in order.
        /// </summary>
        private void updateCameraAutoSwitch_priv(string location, int micChannel, DATA.DBCameraAutoSwitchInfo info)
        {
            try
            {
                string tablename = cameraAutoSwitchTableName;
                string sql = "";

                string key = location + "-" + micChannel;

                if (IsEntryExisting(tablename, "micLocationAndChannel", key))
                {
                    sql = "update " + tablename + " set "
                        + "[micLocation]='" + escapeSql(location) + "',"
                        + "[micChannel]=" + micChannel + ","
                        + "[cameraLocation]='" + escapeSql(info.mCameraLocation) + "',"
                        + "[isPrimary]=" + info.mIsPrimaryCamera + ""
                        + " where micLocationAndChannel='" + escapeSql(key) + "'";
                }
                else
                {
                    sql = "insert into " + tablename + " ([micLocationAndChannel], [micLocation], [micChannel], [cameraLocation], [isPrimary]) values "
                            + "(@key,@micLocation,@micChannel,@cameraLocation,@isPrimary)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@micLocation", location);
                cmd.Parameters.AddWithValue("@micChannel", micChannel);
                cmd.Parameters.AddWithValue("@cameraLocation", info.mCameraLocation);
                cmd.Parameters.AddWithValue("@isPrimary", info.mIsPrimaryCamera);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update Camera AutoSwitch (" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update Camera AutoSwitch exception: " + ex);
            }
        }

        /// <summary>
        /// Uses the same grouping as getCameraPresetDict, keyed by mic location and then channel.
        /// Returns null for an empty table or on error. A DBNull in cameraLocation or isPrimary
        /// leaves an entry with default values already in the map.
        /// </summary>
        public Dictionary<string,Dictionary<int,DATA.DBCameraAutoSwitchInfo>> getCameraAutoSwitchDict()
        {
            Dictionary<string, Dictionary<int, DATA.DBCameraAutoSwitchInfo>> dict = null;
            try
            {
                string sql = "select * from " + cameraAutoSwitchTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, cameraAutoSwitchTableName);
                conn.Close();

                if (ds.Tables[cameraAutoSwitchTableName].Rows.Count > 0)
                {
                    dict = new Dictionary<string, Dictionary<int, DATA.DBCameraAutoSwitchInfo>>();
                    string location;
                    int index;
                    Dictionary<int, DATA.DBCameraAutoSwitchInfo> switchesAtLocation;
                    foreach (DataRow dataRow in ds.Tables[cameraAutoSwitchTableName].Rows)
                    {
                        try
                        {
                            // A DBNull location or channel throws before anything is added, so
                            // such a row is skipped entirely.
                            location = (string)dataRow["micLocation"];
                            index = (int)dataRow["micChannel"];

                            // location
                            switchesAtLocation = null;
                            if (dict.ContainsKey(location))
                            {
                                switchesAtLocation = dict[location];
                            }
                            else
                            {
                                switchesAtLocation = new Dictionary<int, DATA.DBCameraAutoSwitchInfo>();
                                dict.Add(location, switchesAtLocation);
                            }

                            // index
                            DATA.DBCameraAutoSwitchInfo autoSwitch = null;
                            if (switchesAtLocation.ContainsKey(index))
                            {
                                autoSwitch = switchesAtLocation[index];
                            }
                            else
                            {
                                autoSwitch = new DATA.DBCameraAutoSwitchInfo();
                                switchesAtLocation.Add(index, autoSwitch);
                            }

                            autoSwitch.mCameraLocation = (string)dataRow["cameraLocation"];
                            autoSwitch.mIsPrimaryCamera = (bool)dataRow["isPrimary"];
                        }
                        catch (Exception ex)
                        {
                            log.Error("fill DBCameraAutoSwitch error: " + ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("getCameraAutoSwitchDict error: " + ex);
            }

            return dict;
        }

        /// <summary>
        /// Posts the floor write to the handler.
        /// </summary>
        public void updateNotificationFloor(Int64 floor)
        {
            mHandler.postAction(() => { updateNotificationFloor_priv(floor); });
        }
        /// <summary>
        /// floor 0 inserts the row keyed 'floor' with the text '0'; any other floor updates that
        /// row. A later call with 0 tries to insert again and fails on the primary key, which is
        /// only logged and leaves the stored floor unchanged.
        /// </summary>
        private void updateNotificationFloor_priv(Int64 floor)
        {
            try
            {
                string sql = "";

                if (floor == 0)
                {
                    // The table and column names are written inline here rather than taken from
                    // utilityTableName, so changing that constant alone would not redirect these
                    // statements.
                    sql = "insert into utility (utilityKey, utilityValue) values ('floor', '" + floor + "')";
                }
                else
                {
                    sql = "update utility set utilityValue = " + floor + " where utilityKey = 'floor'";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("update Notification failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update Notification failure: " + ex);
            }
        }

        /// <summary>
        /// Parses the stored text as Int64 on the caller's thread. If the row is absent,
        /// ExecuteScalar gives null and Int64.Parse throws ArgumentNullException; the catch then
        /// returns 0, so 0 also stands for a missing or unreadable floor.
        /// </summary>
        public Int64 getNotificationFloor()
        {
            Int64 result = 0;

            try
            {
                string sql = "select utilityValue from utility where utilityKey = 'floor'";

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                result = Int64.Parse((string)cmd.ExecuteScalar());

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return result;
        }

        /// <summary>
        /// Returns nothing to its caller; the list is delivered through
        /// mCallbacks.onDBGetLoginUserListResult from the action posted to the handler.
        /// </summary>
        public void getLoginUserList()
        {
            mHandler.postAction(() => { getLoginUserList_priv(); });
        }
        /// <summary>
        /// Reads every saved login, parsing the date text to Int64; a row that fails any cast or
        /// parse is skipped. The callback is called on every path, with an empty list when the
        /// query itself fails, so each request gets exactly one reply.
        /// </summary>
        private List<DATA.DBLoginUserInfo> getLoginUserList_priv()
        {
            List<DATA.DBLoginUserInfo> infoList = new List<DATA.DBLoginUserInfo>();
            try
            {
                string sql = "select * from " + usersTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, usersTableName);
                conn.Close();

                DATA.DBLoginUserInfo currentUser;
                foreach (DataRow dataRow in ds.Tables[usersTableName].Rows)
                {
                    try
                    {
                        currentUser = new DATA.DBLoginUserInfo();
                        currentUser.userID = (string)dataRow["userID"];
                        currentUser.storePassword = (bool)dataRow["storePassword"];
                        currentUser.password = (string)dataRow["password"];
                        currentUser.autoLogin = (bool)dataRow["autoLogin"];
                        // A date stored as text that is not a plain integer makes Parse throw, and
                        // this user is left out of the list.
                        currentUser.date = (Int64.Parse((string)dataRow["date"]));

                        infoList.Add(currentUser);
                    }
                    catch (Exception ex)
                    {
                        log.Error("fill userlist error: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            mCallbacks.onDBGetLoginUserListResult(infoList);
            return infoList;
        }

        /// <summary>
        /// Posts the upsert to the handler.
        /// </summary>
        public void updateLoginUser(DATA.DBLoginUserInfo userInfo)
        {
            mHandler.postAction(() => { updateLoginUser_priv(userInfo); });
        }
        /// <summary>
        /// Upserts by userID. The INSERT stores date as its decimal text through ToString so the
        /// readers' Int64.Parse can restore it; in the UPDATE, storePassword and autoLogin
        /// concatenate as True or False, and the password goes through escapeSql.
        /// </summary>
        private void updateLoginUser_priv(DATA.DBLoginUserInfo userInfo)
        {
            try
            {
                string tablename = usersTableName;
                string sql = "";

                string key = userInfo.userID;

                if (IsEntryExisting(tablename, "userID", userInfo.userID))
                {
                    sql = "update " + tablename + " set "
                        + "[storePassword]=" + userInfo.storePassword + ","
                        + "[password]='" + escapeSql(userInfo.password) + "',"
                        + "[autoLogin]=" + userInfo.autoLogin + ","
                        + "[date]=" + userInfo.date + ""
                        + " where userID='" + escapeSql(key) + "'";
                }
                else
                {
                    sql = "insert into " + tablename + " ([userID], [storePassword], [password], [autoLogin], [date]) values "
                            + "(@key,@storePassword,@password,@autoLogin,@date)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@storePassword", userInfo.storePassword);
                cmd.Parameters.AddWithValue("@password", userInfo.password);
                cmd.Parameters.AddWithValue("@autoLogin", userInfo.autoLogin);
                cmd.Parameters.AddWithValue("@date", userInfo.date.ToString());

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update user(" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update user exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the delete to the handler.
        /// </summary>
        public void deleteLoginUser(string userID)
        {
            mHandler.postAction(() => { deleteLoginUser_priv(userID); });
        }
        /// <summary>
        /// Deletes the login row, then clears that user's call history.
        /// </summary>
        private void deleteLoginUser_priv(string userID)
        {
            try
            {
                string tablename = usersTableName;
                string sql = "delete from " + tablename + " where userID='" + escapeSql(userID) + "'";

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("delete user(" + userID + ") failure");
                }
                conn.Close();

                // clearCallRecordInfoByUser posts to the handler, so the history delete is queued
                // behind anything already waiting rather than run here. It is also skipped if the
                // user delete above throws.
                clearCallRecordInfoByUser(userID);
            }
            catch (Exception ex)
            {
                log.Error("delete user exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the clear to the handler.
        /// </summary>
        public void clearAllLoginUser()
        {
            mHandler.postAction(() => { clearAllLoginUser_priv(); });
        }
        /// <summary>
        /// Deletes all logins and then, on this same thread, all call records. An empty users table
        /// logs a failure, but the history is still cleared.
        /// </summary>
        private void clearAllLoginUser_priv()
        {
            try
            {
                string tablename = usersTableName;
                string sql = "delete * from " + tablename;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("clear users failure");
                }
                conn.Close();

                clearAllCallRecordInfo_priv();
            }
            catch (Exception ex)
            {
                log.Error("clear users exception: " + ex);
            }
        }

        /// <summary>
        /// Returns nothing; the user is delivered through mCallbacks.onDBGetLoginUserResult from
        /// the action posted to the handler.
        /// </summary>
        public void getLoginUser(string userID)
        {
            mHandler.postAction(() => { getLoginUser_priv(userID); });
        }
        /// <summary>
        /// When no row matches, the callback receives a fresh DBLoginUserInfo whose userID keeps
        /// its default. A DBNull or an unparsable date leaves the fields read before it set. The
        /// callback runs on every path.
        /// </summary>
        private DATA.DBLoginUserInfo getLoginUser_priv(string userID)
        {
            DATA.DBLoginUserInfo currentUser = new DATA.DBLoginUserInfo();
            try
            {

                string sql = "select * from " + usersTableName + " where userID='" + escapeSql(userID) + "'";

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, usersTableName);
                conn.Close();

                foreach (DataRow dataRow in ds.Tables[usersTableName].Rows)
                {
                    try
                    {
                        currentUser.userID = (string)dataRow["userID"];
                        currentUser.storePassword = (bool)dataRow["storePassword"];
                        currentUser.password = (string)dataRow["password"];
                        currentUser.autoLogin = (bool)dataRow["autoLogin"];
                        currentUser.date = (Int64.Parse((string)dataRow["date"]));
                    }
                    catch (Exception ex)
                    {
                        log.Error("fill user error: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }
            mCallbacks.onDBGetLoginUserResult(currentUser);
            return currentUser;
        }

        /// <summary>
        /// Posts the read to the handler; the result arrives through
        /// onDBGetCallRecordInfoListResult.
        /// </summary>
        public void getCallRecordInfoList(string userID)
        {
            mHandler.postAction(() => { getCallRecordInfoList_priv(userID); });
        }
        /// <summary>
        /// An empty userID lists the records of every user; otherwise only that user's. userID must
        /// not be null: Length on null throws, the catch handles it, and the callback gets an empty
        /// list. There is no ORDER BY, so the list comes back in whatever order Jet returns.
        /// </summary>
        private List<DATA.DBCallRecordInfo> getCallRecordInfoList_priv(string userID)
        {
            List<DATA.DBCallRecordInfo> infoList = new List<DATA.DBCallRecordInfo>();

            try
            {
                string sql = "select * from " + callHistoryTableName;
                if (userID.Length > 0)
                {
                    sql = sql + " where userID='" + escapeSql(userID) + "'";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                cmd.Fill(ds, callHistoryTableName);
                conn.Close();

                DATA.DBCallRecordInfo currentRecord;
                foreach (DataRow dataRow in ds.Tables[callHistoryTableName].Rows)
                {
                    try
                    {
                        currentRecord = new DATA.DBCallRecordInfo();
                        currentRecord.id = (string)dataRow["ID"];
                        currentRecord.userID = (string)dataRow["userID"];
                        currentRecord.displayName = (string)dataRow["displayName"];
                        currentRecord.dialNumber = (string)dataRow["dialNumber"];
                        currentRecord.portrailUrl = (string)dataRow["portrailUrl"];
                        currentRecord.needPassword = (bool)dataRow["needPassword"];
                        currentRecord.type = (int)dataRow["type"];
                        // date is stored as text; a value that does not parse as Int64 drops this
                        // record from the list.
                        currentRecord.date = (Int64.Parse((string)dataRow["date"]));
                        currentRecord.category = (int)dataRow["category"];

                        infoList.Add(currentRecord);
                    }
                    catch (Exception ex)
                    {
                        log.Error("fill CallRecordInfoList error: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }
            mCallbacks.onDBGetCallRecordInfoListResult(infoList);
            return infoList;
        }

        /// <summary>
        /// Posts the upsert to the handler.
        /// </summary>
        public void updateCallRecordInfo(DATA.DBCallRecordInfo callInfo)
        {
            mHandler.postAction(() => { updateCallRecordInfo_priv(callInfo); });
        }
        /// <summary>
        /// Upserts by record ID. The UPDATE quotes date as text to match its text column and writes
        /// needPassword as True or False; the INSERT passes date.ToString() for the same column and
        /// binds nine parameters in order.
        /// </summary>
        private void updateCallRecordInfo_priv(DATA.DBCallRecordInfo callInfo)
        {
            try
            {
                string tablename = callHistoryTableName;
                string sql = "";

                string key = callInfo.id;
                if (IsEntryExisting(tablename, "ID", callInfo.id))
                {
                    sql = "update " + tablename + " set "
                        + "[userID]='" + escapeSql(callInfo.userID) + "',"
                        + "[displayName]='" + escapeSql(callInfo.displayName) + "',"
                        + "[dialNumber]='" + escapeSql(callInfo.dialNumber) + "',"
                        + "[portrailUrl]='" + escapeSql(callInfo.portrailUrl) + "',"
                        + "[needPassword]=" + callInfo.needPassword + ","
                        + "[type]=" + callInfo.type + ","
                        + "[date]='" + callInfo.date + "',"
                        + "[category]=" + callInfo.category + ""
                        + " where ID='" + escapeSql(key) + "'";
                }
                else
                {
                    sql = "insert into " + tablename + " ([ID],[userID], [displayName], [dialNumber], [portrailUrl],[needPassword],[type],[date],[category]) values "
                            + "(@key,@userID,@displayName,@dialNumber,@portrailUrl,@needPassword,@type,@date,@category)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@userID", callInfo.userID);
                cmd.Parameters.AddWithValue("@displayName", callInfo.displayName);
                cmd.Parameters.AddWithValue("@dialNumber", callInfo.dialNumber);
                cmd.Parameters.AddWithValue("@portrailUrl", callInfo.portrailUrl);
                cmd.Parameters.AddWithValue("@needPassword", callInfo.needPassword);
                cmd.Parameters.AddWithValue("@type", callInfo.type);
                cmd.Parameters.AddWithValue("@date", callInfo.date.ToString());
                cmd.Parameters.AddWithValue("@category", callInfo.category);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update CallRecordInfo(" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update CallRecordInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the delete to the handler.
        /// </summary>
        public void deleteCallRecordInfo(string recordID)
        {
            mHandler.postAction(() => { deleteCallRecordInfo_priv(recordID); });
        }
        /// <summary>
        /// Deletes one record by ID; a missing id logs a failure and changes nothing.
        /// </summary>
        private void deleteCallRecordInfo_priv(string recordID)
        {
            try
            {
                string tablename = callHistoryTableName;
                string sql = "delete from " + tablename + " where ID='" + escapeSql(recordID) + "'";

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("delete CallRecordInfo(" + recordID + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete CallRecordInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the per-user clear to the handler.
        /// </summary>
        public void clearCallRecordInfoByUser(string userID)
        {
            mHandler.postAction(() => { clearCallRecordInfoByUser_priv(userID); });
        }
        /// <summary>
        /// Deletes all records of one user; a user with no records gives zero affected rows and a
        /// logged failure.
        /// </summary>
        private void clearCallRecordInfoByUser_priv(string userID)
        {
            try
            {
                string tablename = callHistoryTableName;
                string sql = "delete * from " + tablename + " where userID='" + escapeSql(userID) + "'";
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("clear user(" + userID + ") callRecordInfo failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear user(" + userID + ") callRecordInfo exception: " + ex);
            }
        }

        /// <summary>
        /// waitDone true clears on the caller's thread and returns once it is done; false posts the
        /// clear to the handler.
        /// </summary>
        public void clearAllCallRecordInfo(bool waitDone = false)
        {
            if (waitDone)
            {
                clearAllCallRecordInfo_priv();
            }
            else
            {
                mHandler.postAction(() => { clearAllCallRecordInfo_priv(); });
            }
        }
        /// <summary>
        /// Also called directly by clearAllLoginUser_priv and clearGalvelioRoomConfig_priv, so it
        /// runs on whichever thread those are on.
        /// </summary>
        private void clearAllCallRecordInfo_priv()
        {
            try
            {
                string tablename = callHistoryTableName;
                string sql = "delete * from " + tablename;
                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("clear user callRecordInfo failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("clear user callRecordInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Existence check on the caller's thread. IsEntryExisting already catches and logs its own
        /// errors and returns false, so a failed lookup reads the same as an absent schedule.
        /// </summary>
        public bool hasScheduleById(string id)
        {
            try
            {
                string tablename = scheduleInfoTableName;
                if (IsEntryExisting(tablename, "ID", id))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Warn("hasScheduleById, id: " + id + ", e: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Posts the read to the handler; the result arrives through onDBScheduleInfoListResult.
        /// </summary>
        public void getScheduleInfoList(string yearWeek)
        {
            mHandler.postAction(() => { getScheduleInfoList_priv(yearWeek); });
        }
        /// <summary>
        /// An empty yearWeek lists every schedule unsorted; a non-empty one lists that week's
        /// schedules ordered by startTime. startTime is text, so the order is by characters: "900"
        /// sorts after "1000". Digit strings of equal length, such as timestamps of the same width,
        /// still sort in numeric order.
        /// </summary>
        private List<DATA.DBScheduleInfo> getScheduleInfoList_priv(string yearWeek)
        {
            List<DATA.DBScheduleInfo> infoList = new List<DATA.DBScheduleInfo>();

            try
            {
                string sql = "select * from " + scheduleInfoTableName;
                if (yearWeek.Length > 0)
                {
                    sql = sql + " where yearWeek='" + escapeSql(yearWeek) + "' order by startTime";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbDataAdapter cmd = new OleDbDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                // The DataSet table is labelled with the call history constant; that name exists
                // only inside the DataSet and has to match the lookup below.
                cmd.Fill(ds, callHistoryTableName);
                conn.Close();

                DATA.DBScheduleInfo currentSchedule;
                foreach (DataRow dataRow in ds.Tables[callHistoryTableName].Rows)
                {
                    try
                    {
                        currentSchedule = new DATA.DBScheduleInfo();
                        currentSchedule.id = (string)dataRow["ID"];
                        // The Int64 fields stored as text are parsed back here; a non-numeric
                        // value or a DBNull in any field drops the whole schedule.
                        currentSchedule.startTime = Int64.Parse((string)dataRow["startTime"]);
                        currentSchedule.endTime = Int64.Parse((string)dataRow["endTime"]);
                        currentSchedule.title = (string)dataRow["title"];
                        currentSchedule.address = (string)dataRow["address"];
                        currentSchedule.details = ((string)dataRow["details"]);
                        currentSchedule.owner = Int64.Parse((string)dataRow["owner"]);
                        currentSchedule.ownerName = ((string)dataRow["ownerName"]);
                        currentSchedule.ownerAvatar = ((string)dataRow["ownerAvatar"]);
                        currentSchedule.autoInvite = (int)dataRow["autoInvite"];
                        currentSchedule.conferenceNumber = (string)dataRow["conferenceNumber"];
                        currentSchedule.createTime = Int64.Parse((string)dataRow["createTime"]);
                        currentSchedule.week = (int)dataRow["week"];
                        currentSchedule.password = (string)dataRow["password"];
                        currentSchedule.participants = ((string)dataRow["participants"]);
                        currentSchedule.beginDay = (string)dataRow["beginDay"];
                        currentSchedule.endDay = (string)dataRow["endDay"];
                        currentSchedule.yearWeek = (string)dataRow["yearWeek"];
                        currentSchedule.dayOfWeek = (int)dataRow["dayOfWeek"];
                        infoList.Add(currentSchedule);
                    }
                    catch (Exception ex)
                    {
                        log.Error("fill ScheduleInfo error: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }
            // The callback runs on every path, with an empty list when the query fails.
            mCallbacks.onDBScheduleInfoListResult(infoList);
            return infoList;
        }

        /// <summary>
        /// Posts the upsert to the handler.
        /// </summary>
        public void updateScheduleInfo(DATA.DBScheduleInfo scheduleInfo)
        {
            mHandler.postAction(() => { updatScheduleInfo_priv(scheduleInfo); });
        }
        /// <summary>
        /// Upserts a schedule by ID. The Int64 fields are written as quoted decimal text in the
        /// UPDATE and through ToString in the INSERT, to match their text columns; details and
        /// participants go to memo columns. The 19 INSERT placeholders are filled in the order of
        /// the AddWithValue calls below.
        /// </summary>
        private void updatScheduleInfo_priv(DATA.DBScheduleInfo scheduleInfo)
        {
            try
            {
                string tablename = scheduleInfoTableName;
                string sql = "";

                string key = scheduleInfo.id;
                if (IsEntryExisting(tablename, "ID", scheduleInfo.id))
                {
                    sql = "update " + tablename + " set "
                             + "[startTime]='" + scheduleInfo.startTime + "',"
                             + "[endTime]='" + scheduleInfo.endTime + "',"
                             + "[title]='" + escapeSql(scheduleInfo.title) + "',"
                             + "[address]='" + escapeSql(scheduleInfo.address) + "',"
                             + "[details]='" + escapeSql(scheduleInfo.details) + "',"
                             + "[owner]='" + scheduleInfo.owner + "',"
                             + "[ownerName]='" + escapeSql(scheduleInfo.ownerName) + "',"
                             + "[ownerAvatar]='" + escapeSql(scheduleInfo.ownerAvatar) + "',"
                             + "[autoInvite]=" + scheduleInfo.autoInvite + ","
                             + "[conferenceNumber]='" + escapeSql(scheduleInfo.conferenceNumber) + "',"
                             + "[createTime]='" + scheduleInfo.createTime + "',"
                             + "[week]=" + scheduleInfo.week + ","
                             + "[password]='" + escapeSql(scheduleInfo.password) + "',"
                             + "[participants]='" + escapeSql(scheduleInfo.participants) + "',"
                             + "[beginDay]='" + escapeSql(scheduleInfo.beginDay) + "',"
                             + "[endDay]='" + escapeSql(scheduleInfo.endDay) + "',"
                             + "[yearWeek]='" + escapeSql(scheduleInfo.yearWeek) + "',"
                             + "[dayOfWeek]=" + scheduleInfo.dayOfWeek + ""
                             + " where ID='" + escapeSql(key) + "'";
                }
                else
                {
                    sql = "insert into " + tablename + " ([ID],[startTime],[endTime],[title],[address],[details],[owner],[ownerName],[ownerAvatar],[autoInvite],[conferenceNumber],[createTime],[week],[password],[participants],[beginDay],[endDay],[yearWeek],[dayOfWeek]) values "
                            + "(@key,@startTime,@endTime,@title,@address,@details,@owner,@ownerName,@ownerAvatar,@autoInvite,@conferenceNumber,@createTime,@week,@password,@participants,@beginDay,@endDay,@yearWeek,@dayOfWeek)";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@startTime", scheduleInfo.startTime.ToString());
                cmd.Parameters.AddWithValue("@endTime", scheduleInfo.endTime.ToString());
                cmd.Parameters.AddWithValue("@title", scheduleInfo.title);
                cmd.Parameters.AddWithValue("@address", scheduleInfo.address);
                cmd.Parameters.AddWithValue("@details", scheduleInfo.details);
                cmd.Parameters.AddWithValue("@owner", scheduleInfo.owner.ToString());
                cmd.Parameters.AddWithValue("@ownerName", scheduleInfo.ownerName);
                cmd.Parameters.AddWithValue("@ownerAvatar", scheduleInfo.ownerAvatar);
                cmd.Parameters.AddWithValue("@autoInvite", scheduleInfo.autoInvite);
                cmd.Parameters.AddWithValue("@conferenceNumber", scheduleInfo.conferenceNumber);
                cmd.Parameters.AddWithValue("@createTime", scheduleInfo.createTime.ToString());
                cmd.Parameters.AddWithValue("@week", scheduleInfo.week);
                cmd.Parameters.AddWithValue("@password", scheduleInfo.password);
                cmd.Parameters.AddWithValue("@participants", scheduleInfo.participants);
                cmd.Parameters.AddWithValue("@beginDay", scheduleInfo.beginDay);
                cmd.Parameters.AddWithValue("@endDay", scheduleInfo.endDay);
                cmd.Parameters.AddWithValue("@yearWeek", scheduleInfo.yearWeek);
                cmd.Parameters.AddWithValue("@dayOfWeek", scheduleInfo.dayOfWeek);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("add/update ScheduleInfo(" + key + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update ScheduleInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Posts the delete to the handler.
        /// </summary>
        public void deleteScheduleInfo(string id)
        {
            mHandler.postAction(() => { deleteScheduleInfo_priv(id); });
        }
        /// <summary>
        /// Deletes one schedule by ID; a missing id logs a failure and changes nothing.
        /// </summary>
        private void deleteScheduleInfo_priv(string id)
        {
            try
            {
                string tablename = scheduleInfoTableName;
                string sql = "delete from " + tablename + " where ID='" + escapeSql(id) + "'";

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    log.Error("delete ScheduleInfo(" + id + ") failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("delete ScheduleInfo exception: " + ex);
            }
        }

        /// <summary>
        /// Lists the user tables through the OleDb schema rowset and compares their names with the
        /// case-sensitive == operator. Returns false on any error, so a connection failure leads
        /// the create methods to try creating the table.
        /// </summary>
        private bool IsTableExisting(string table)
        {
            OleDbConnection conn = null;
            try
            {
                OleDbConnection conn2;
                // The using block closes conn2 on every exit, including the early return from
                // inside the loop.
                using (conn2 = new OleDbConnection(connectionString))
                {
                    conn2.Open();

                    // The restriction array is catalog, schema, table name and table type; setting
                    // only the type to "TABLE" skips system tables and views.
                    DataTable schemaTable = conn2.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                    for (int i = 0; i < schemaTable.Rows.Count; i++)
                    {
                        string tableName = schemaTable.Rows[i]["TABLE_NAME"].ToString();
                        if (tableName == table)
                        {
                            conn2.Close();
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("IsTableExiting exception:\u3000" + e);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for a row whose keyName column equals keyValue. table and keyName are pasted into
        /// the SQL unescaped, so they have to be the table and column names used in this class,
        /// while keyValue is escaped. A query error also returns false, and finally closes the
        /// connection on every path.
        /// </summary>
        private bool IsEntryExisting(string table, string keyName, string keyValue)
        {
            OleDbConnection conn = null;
            try
            {
                string sql = "select * from " + table + " where " + keyName + "='" + escapeSql(keyValue) + "'";

                conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                conn.Open();
                // ExecuteScalar gives null when no row matches, which this method reports as
                // false.
                object result = cmd.ExecuteScalar();
                if (result != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal, so it's becomes
        /// it''s. A null value becomes an empty string, so null fields are written as empty text
        /// rather than NULL.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Creates a one-column table that holds the customer configuration as a JSON string. init
        /// does not call it; updateCustomerConfig creates the table on first use.
        /// </summary>
        private void createCustomerConfigTable()
        {
            try
            {
                ADOX.Catalog cat = new ADOX.Catalog();
                if (!File.Exists(mDBFile))
                {
                    try
                    {
                        cat.Create(connectionString);
                    }
                    catch (Exception e)
                    {
                        log.Error("create access database failure: " + e);
                    }
                }

                if (!IsTableExisting(customerConfigTableName))
                {
                    ADODB.Connection conn = new ADODB.Connection();
                    conn.Open(connectionString, null, null, -1);
                    cat.ActiveConnection = conn;
                    ADOX.Table table = new ADOX.Table();
                    table.Name = customerConfigTableName;
                    ADOX.Column col0 = new ADOX.Column();
                    col0.Name = "customerConfig";
                    col0.Type = ADOX.DataTypeEnum.adVarWChar;
                    table.Columns.Append(col0, col0.Type, 0);

                    // The JSON text is itself the primary key, so the single column serves as both
                    // key and value.
                    table.Keys.Append("FirstTablePrimaryKey", ADOX.KeyTypeEnum.adKeyPrimary, col0, null, null);

                    cat.Tables.Append(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("create CustomerConfig table failure: ex" + ex);
            }
        }

        /// <summary>
        /// Serializes info to JSON and stores it, on the caller's thread. Whether the table exists,
        /// not whether it has a row, decides the statement: a missing table is created and gets an
        /// INSERT, while an existing one gets an UPDATE of every row, since there is no WHERE.
        /// </summary>
        public void updateCustomerConfig(DATA.DBCustomerInfo info)
        {
            try
            {
                string data = JsonUtil.toJson(info);
                string sql = "";

                // The existence check runs before creation, so the INSERT branch is taken only on
                // the call that creates the table.
                if (!IsTableExisting(customerConfigTableName))
                {
                    createCustomerConfigTable();
                    sql = "insert into " + customerConfigTableName + " ([customerConfig]) values ('" + escapeSql(data) + "')";
                }
                else
                {
                    sql = "update " + customerConfigTableName + " set [customerConfig]='" + escapeSql(data) + "'";
                }

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();

                int rowsAffected = cmd.ExecuteNonQuery();

                if (rowsAffected <= 0)
                {
                    log.Error("update CustomerConfig info failure");
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("update CustomerConfig info failure: " + ex);
            }
        }

        /// <summary>
        /// Returns the JSON from the first row. If the table does not exist yet, the query throws
        /// and the result is string.Empty; an empty table gives null through ExecuteScalar.
        /// </summary>
        public string getCustomerConfig()
        {
            string result = string.Empty;

            try
            {
                string sql = "select * from " + customerConfigTableName;

                OleDbConnection conn = new OleDbConnection(connectionString);
                OleDbCommand cmd = new OleDbCommand(sql, conn);

                conn.Open();
                result = (string)cmd.ExecuteScalar();

                conn.Close();
            }
            catch (Exception ex)
            {
                log.Error("error: " + ex);
            }

            return result;
        }
    }
}
