/*
 * Keeps a local SQLite copy of properties, buildings, floors, rooms, common rooms, bookings,
 * guests, house types, logins and one settings row, all behind one lazily built instance. CreateDB
 * must run first, because every connection string is built from the file name it picks. When the
 * stored user_version is below DATABASE_VERSION, it drops every table except tb_Settings and then
 * creates any missing table. Most write methods open their own connection, begin a transaction on
 * it and pass that connection to ExecuteNonQuery. Reads go through GetDataReaderQueryAsync, which
 * opens a separate connection that closes along with its reader. Static helpers list, prune and
 * make dated copies of the file in the data folder.
 */
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SydeLix.MultiFamily.Database
{
    /// <summary>
    /// Only one instance exists and it is reached through Instance. The constructor has no access
    /// modifier, so it is private and only the Lazy factory below can call it.
    /// </summary>
    internal class DbManager
    {
        /// <summary>
        /// Folder that holds the main file and every dated copy. "data" is appended to the Global
        /// prefix with no separator, so any separator has to be at the end of the prefix already.
        /// </summary>
        private static readonly string _sdbPath = Global.DATA_PATH_PREFIX + "data";
        /// <summary>
        /// Fixed path of the main file, read only by BackupDbFile. It does not depend on _sdbName,
        /// so a backup copies the main file even while a dated copy is open.
        /// </summary>
        private static readonly string _sDefaultDbFilePath = _sdbPath + "\\" + "sydelix_multifamily.db";
        private const string DefaultDbName = "sydelix_multifamily";
        private const string DefaultDbExtension = "db";
        private const string DefaultDateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Matches dated copies named sydelix_multifamily-yyyy-MM-dd.db, with a month of 01 to 12
        /// and a day of 01 to 31. The main file has no dash or date, so it never matches.
        /// Regex.IsMatch searches anywhere in the name, because the pattern has no ^ or $ anchors.
        /// </summary>
        private const string DbFileNamePattern = @"sydelix_multifamily-\d{4}-(0[1-9]|1[012])-(0[1-9]|[12][0-9]|3[01]).db";
        /// <summary>
        /// File name used by every connection. It is null until CreateDB sets it, so no other
        /// database method works before CreateDB has run.
        /// </summary>
        private static string _sdbName = null;
        private static string _sdbFilePath { get { return _sdbPath + "\\" + _sdbName; } }
        /// <summary>
        /// Pooling=true lets the provider reuse the connections that CloseConnection closes.
        /// FailIfMissing=false makes opening a missing file create an empty one instead of failing.
        /// </summary>
        private static string _sConnectionString { get { return "Data Source=" + _sdbFilePath + "; Pooling=true;FailIfMissing=false"; } }

        private const string TB_SETTINGS = "tb_Settings";
        private const string SETTINGS_ID = "1";

        /// <summary>
        /// When true, ExecuteNonQuery logs each statement with its parameter values written into
        /// the text.
        /// </summary>
        static readonly bool DEBUG_QUERY = false;
        static readonly int DATABASE_VERSION = 7;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once, even when several threads read
        /// Instance at the same time.
        /// </summary>
        static readonly Lazy<DbManager> lazy = new Lazy<DbManager>(() => new DbManager());

        /// <summary>
        /// Placeholder that GetDbFileDateList puts first in its list and IsDefaultDbFilePath tests
        /// for. It stands for the main file rather than a dated copy.
        /// </summary>
        public const string DEFAULT_DB_FILE_DATE = "기본값";

        public static DbManager Instance { get { return lazy.Value; } }

        DbManager()
        {
        }

        /// <summary>
        /// Opens a new connection to the file named by _sdbName, and the caller owns it. In the
        /// write methods this call comes before their try block, so a failure to open reaches their
        /// caller unlogged instead of being handled there.
        /// </summary>
        SQLiteConnection CreateConnection()
        {
            SQLiteConnection connection = new SQLiteConnection
            {
                ConnectionString = _sConnectionString
            };
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Errors from Close and Dispose are logged, not thrown. The finally blocks that call this
        /// therefore never replace an exception that is already on its way out.
        /// </summary>
        void CloseConnection(SQLiteConnection connection)
        {
            // destroyer
            try
            {
                connection.Close();
                connection.Dispose();
            }
            catch (Exception e)
            {
                L.Error(L.T.SQL, e.ToString());
            }
        }

        /// <summary>
        /// Returns true once the chosen file exists with the current schema. Any exception is
        /// logged and turns into false. A missing dated file falls back to the main file and clears
        /// the saved DbFileDate choice.
        /// </summary>
        public bool CreateDB(string dbFileDate)
        {
            try
            {
                // An empty or null date selects the main file. Otherwise the dated copy
                // sydelix_multifamily-<date>.db is opened.
                _sdbName = string.IsNullOrEmpty(dbFileDate) ? "sydelix_multifamily.db" : "sydelix_multifamily-" + dbFileDate + ".db";
                L.Info(L.T.SQL, $"_sdbFilePath: '{_sdbFilePath}'");

                // The folder must exist before SQLiteConnection.CreateFile or an open can place a
                // file in it.
                DirectoryInfo directory = new DirectoryInfo(_sdbPath);
                if (!directory.Exists)
                {
                    L.Info(L.T.SQL, $"Create Directory: {_sdbPath}");
                    directory.Create();
                }

                // If the requested dated file is absent, the main file is used and the saved
                // choice is emptied. For example, a date whose copy was removed by DeleteOldDbFile
                // ends up opening sydelix_multifamily.db.
                if (!File.Exists(_sdbFilePath))
                {
                    Settings.Default.DbFileDate = "";
                    Settings.Default.Save();
                    _sdbName = "sydelix_multifamily.db";
                    L.Info(L.T.SQL, $"_sdbFilePath (fallback): '{_sdbFilePath}'");
                }

                // This is tested again because the fallback main file may not exist either. In
                // that case the else branch creates it.
                if (File.Exists(_sdbFilePath))
                {
                    using (SQLiteConnection connection = CreateConnection())
                    {
                        // A file that was never stamped reports user_version 0, so it always
                        // counts as older than DATABASE_VERSION.
                        var version = 0;
                        var reader = new SQLiteCommand($"PRAGMA user_version", connection).ExecuteReader();
                        if (reader.Read())
                        {
                            version = reader.GetInt32(0);
                        }
                        reader.Close();
                        // For example, a file stamped 6 with DATABASE_VERSION at 7 loses every
                        // table but tb_Settings, and CreateTable then rebuilds those tables empty.
                        if (version < DATABASE_VERSION)
                        {
                            L.Info(L.T.SQL, "UpdateDatabase");
                            // SQLite builds one "drop table <name>;" statement per table from
                            // sqlite_master. This removes tables that CreateTable does not know
                            // about as well.
                            var tables = new SQLiteCommand("select 'drop table ' || name || ';' from sqlite_master where type = 'table'", connection).ExecuteReader();
                            var drops = new List<string>();
                            while (tables.Read())
                            {
                                var drop = tables[0].ToString();
                                // The test is a substring match on the whole statement, so any
                                // table whose name contains tb_Settings is also spared.
                                if (!drop.Contains(TB_SETTINGS))    // All tables would be deleted except settings table.
                                {
                                    drops.Add(drop);
                                }
                            }
                            // The statements are collected into a list and the reader is closed
                            // before any of them run. That way no statement is still reading
                            // sqlite_master while tables are dropped.
                            tables.Close();
                            // All drops commit together. An exception skips Commit, goes to the
                            // catch, and the using block closes the connection with the drops
                            // still uncommitted.
                            var transaction = connection.BeginTransaction();
                            drops.ForEach(q => {
                                new SQLiteCommand(q, connection).ExecuteNonQuery();
                            });
                            transaction.Commit();
                        }
                        // CreateTable opens a second connection while this one is still open,
                        // recreates the dropped tables and stamps the version. Wait blocks until
                        // it finishes and rethrows any failure wrapped in an AggregateException,
                        // which the catch logs.
                        CreateTable().Wait();
                        return true;
                    }
                }
                else
                {
                    L.Info(L.T.SQL, "Create Database: " + _sdbFilePath);

                    // CreateFile writes an empty database file, and CreateTable then builds the
                    // whole schema on it, stamp included.
                    SQLiteConnection.CreateFile(_sdbFilePath);
                    CreateTable().Wait();
                    return true;
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.SQL, $"{e}");
                return false;
            }
        }

        /// <summary>
        /// This creates any missing table and stamps user_version. Existing tables are left
        /// untouched. A failure reaches CreateDB, and the connection is disposed either way.
        /// </summary>
        private async Task CreateTable()
        {
            using SQLiteConnection connection = CreateConnection();
            // All CREATE statements and the tb_Settings change run in this one transaction, so
            // they commit together at the end.
            SQLiteTransaction transaction = connection.BeginTransaction();
            // The stamp is written before the tables. CreateDB compares it with DATABASE_VERSION
            // on the next open.
            var set_version = new SQLiteCommand($"PRAGMA user_version = {DATABASE_VERSION}", connection);
            await set_version.ExecuteNonQueryAsync();

            // create table
            if (!TableExists("tb_Property", connection))
            {
                // commonrooms holds comma-joined common room ids built by InsertPropertyAsync. The
                // four hour and minute columns are declared number, and GetProperties unboxes them
                // as decimal.
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Property (hotelid text, role text, name text, address text, country text, timezone text, checkinhour number, checkinminute number, checkouthour number, checkoutminute number, created DateTime, updated DateTime, buildingcount text, roomcount text, commonrooms text, cardindex text, slimkey boolean)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_CommonRoom", connection))
            {
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_CommonRoom (id text, name text, hotelid text, buildingid text, cardindex text, created DateTime, updated DateTime)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_Building", connection))
            {
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Building (propertyid text, id text, name text, created DateTime, updated DateTime, buildingtype text, roomcount text, commonrooms text, cardindex text)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_Floor", connection))
            {
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Floor (propertyid text, id text, name text, buildingid text, floorindex text, created DateTime, updated DateTime)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_Room", connection))
            {
                // cardsequence is written both by InsertPropertyAsync and later by
                // UpdateBookingRoomSequence.
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Room (propertyid text, id text, name text, buildingid text, floorid text, rmsid text, created DateTime, updated DateTime, status text, mobilestatus text, cardstatus text, cardindex text,floorindex text, cardsequence text)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_Booking", connection))
            {
                // No column is declared a key, so the table itself accepts a second row with the
                // same id. InsertBooking screens only for date overlaps on the same room.
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Booking (id text, buildingid text, checkin DateTime, checkout DateTime, created DateTime, updated DateTime, userid text, roomid text, roomname text, demand text)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_User", connection))
            {
                // No key here either. A guest row is added for each stored booking, so one guest
                // with two bookings gets two rows with the same id.
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_User (id text, name text, email text, phone text)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_Housetype", connection))
            {
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Housetype (id text, name text)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            if (!TableExists("tb_Login", connection))
            {
                // password holds a BCrypt hash written by InsertSession, never the plain text.
                SQLiteCommand libCmd = new SQLiteCommand("create table tb_Login (id text, phone text, password text, apikey text, created DateTime, name text)", connection);
                await libCmd.ExecuteNonQueryAsync();
            }
            // tb_Settings is handled apart from the others because it survives the version drop
            // and may still lack a column that was added later.
            await CreateSettingsTableIfNeeded(connection);
            transaction.Commit();

            // Closed here on success. The using declaration disposes the connection again when the
            // method ends, and also on an exception, which is what ends an uncommitted
            // transaction.
            CloseConnection(connection);

        }

        /// <summary>
        /// Counts the sqlite_master rows of type table with this exact name. The = comparison is
        /// case-sensitive, so the name must be spelled as it was created. For example, "tb_room"
        /// returns false even when tb_Room exists.
        /// </summary>
        bool TableExists(string tableName, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = connection;
                cmd.CommandText = "SELECT COUNT(*) AS QtRecords FROM sqlite_master WHERE type = 'table' AND name = @name";
                cmd.Parameters.AddWithValue("@name", tableName);

                int QtdTabela = Convert.ToInt32(cmd.ExecuteScalar());
                if (QtdTabela == 0)
                    return false;  // Não Existe! Tabela!

                return true; // Existe Tabela!
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the statement fails, after a Debug log. Callers
        /// use that result to stop a loop. Because of this, their catch blocks and rollbacks only
        /// see errors raised outside this method.
        /// </summary>
        private async Task<bool> ExecuteNonQuery(SQLiteConnection connection, string query, IList<SQLiteParameter> parameters = null)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query, connection))
                {
                    if (parameters != null)
                    {
                        foreach (var param in parameters)
                        {
                            // The substituted copy feeds only the debug log, while the command
                            // keeps its original text and bound parameters. Replace works on plain
                            // text, so a name that is a prefix of another, such as @id inside
                            // @idx, is also replaced there in the logged copy.
                            query = query.Replace(param.ParameterName, param.Value?.ToString());
                            cmd.Parameters.Add(param);
                        }
                    }
                    if (DEBUG_QUERY) L.Debug(L.T.SQL, $"{query ?? ""}");
                    await cmd.ExecuteNonQueryAsync();
                    return true;
                }
            }
            catch (Exception e)
            {
                L.Debug(L.T.SQL, $"Exception ExecuteNonQuery ({e})");
                return false;
            }
        }

        /// <summary>
        /// Each call opens its own connection instead of using the caller's. Inside a write method
        /// the read therefore sees committed rows, not the caller's pending changes. On failure it
        /// logs, closes what it opened and returns null, so callers must handle a null reader.
        /// </summary>
        private async Task<SQLiteDataReader> GetDataReaderQueryAsync(string query, IList<SQLiteParameter> parameters = null)
        {
            L.Debug(L.T.SQL, $"GetDataReaderQuery {query}");
            SQLiteConnection connection = null;
            try
            {
                connection = CreateConnection();
                using (SQLiteCommand cmd = new SQLiteCommand(query, connection))
                {
                    if (parameters != null)
                    {
                        foreach (var param in parameters)
                        {
                            L.Debug(L.T.SQL, $"GetDataReaderQuery param {param.ParameterName}");
                            cmd.Parameters.Add(param);
                        }
                    }
                    // The reader is returned while its connection is still open, and the caller
                    // must close the reader, which closes the connection too.
                    return await cmd.ExecuteReaderAsync(CommandBehavior.CloseConnection) as SQLiteDataReader;
                }
            }
            catch (Exception e)
            {
                L.Debug(L.T.SQL, $"Exception ExecuteNotQuery ({e})");
                // The connection is closed here only on failure. On success the reader owns it.
                if (connection != null) CloseConnection(connection);
                return null;
            }
        }

        /// <summary>
        /// Replaces the whole local hierarchy on one connection and one transaction. It clears
        /// seven tables, then walks each property through its buildings, floors and rooms down to
        /// bookings, inserting a row at each level. A failed insert returns false and ends only the
        /// loop it is in, so the walk goes on and the transaction still commits.
        /// </summary>
        public async Task InsertPropertyAsync(List<PropertyModel> propertys)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();
                // tb_Housetype, tb_Login and tb_Settings are not cleared here, so their rows stay.
                await ExecuteNonQuery(connection, "delete from tb_Property");
                await ExecuteNonQuery(connection, "delete from tb_Building");
                await ExecuteNonQuery(connection, "delete from tb_Floor");
                await ExecuteNonQuery(connection, "delete from tb_Room");
                await ExecuteNonQuery(connection, "delete from tb_CommonRoom");
                await ExecuteNonQuery(connection, "delete from tb_Booking");
                await ExecuteNonQuery(connection, "delete from tb_User");

                // Property
                foreach (var property in propertys)
                {
                    var q = $"INSERT INTO tb_Property (hotelid, role, name, address, country, timezone, checkinhour, checkinminute, checkouthour, checkoutminute, created, updated, buildingcount, roomcount, commonrooms, cardindex, slimkey)\r\n" +
                            $"VALUES (@hotelid, @role, @name, @address, @country, @timezone, @checkinhour, @checkinminute, @checkouthour, @checkoutminute, @created, @updated, @buildingcount, @roomcount, @commonrooms, @cardindex, @slimkey);";

                    var paramList = new List<SQLiteParameter>
                        {
                            new SQLiteParameter("@hotelid", property.HotelId),
                            new SQLiteParameter("@role", property.Role),
                            new SQLiteParameter("@name", property.Name),
                            new SQLiteParameter("@address", property.Address),
                            new SQLiteParameter("@country", property.Country),
                            new SQLiteParameter("@timezone", property.Timezone),
                            new SQLiteParameter("@checkinhour", property.CheckInHour),
                            new SQLiteParameter("@checkinminute", property.CheckInMinute),
                            new SQLiteParameter("@checkouthour", property.CheckOutHour),
                            new SQLiteParameter("@checkoutminute", property.CheckOutMinute),
                            new SQLiteParameter("@created", property.CreatedDateTime),
                            new SQLiteParameter("@updated", property.UpdatedDateTime),
                            new SQLiteParameter("@buildingcount", property.BuildingCount),
                            new SQLiteParameter("@roomcount", property.RoomCount),
                            new SQLiteParameter("@cardindex", property.CardIndex),
                            new SQLiteParameter("@slimkey", property.UseSlimKey),
                        };
                    // Common room ids are joined with commas, so ids a, b and c give "a,b,c". A
                    // null or empty list stores an empty string.
                    var sb = new StringBuilder();
                    if (property.CommonRooms != null && property.CommonRooms.Count > 0)
                    {
                        for (int i = 0; i < property.CommonRooms.Count; i++)
                        {
                            if (i == property.CommonRooms.Count - 1)
                            {
                                sb.Append(property.CommonRooms[i].Id);
                            }
                            else
                            {
                                sb.Append(property.CommonRooms[i].Id + ",");
                            }
                        }
                    }
                    paramList.Add(new SQLiteParameter("@commonrooms", sb.ToString()));
                    // A failed property insert ends the property loop, so later properties are
                    // skipped. The rows written before it still commit.
                    if (!await ExecuteNonQuery(connection, q, paramList)) break;

                    // Common rooms are written on this connection, so they join the open
                    // transaction. That method catches its own errors, so a failure there does not
                    // stop this walk.
                    await InsertCommonRoomsTransaction(connection, property.CommonRooms);

                    // Building
                    foreach (var building in property.Buildings)
                    {
                        var q3 = $"INSERT INTO tb_Building (propertyid, id, name, created, updated, buildingtype, roomcount, commonrooms, cardindex)\r\n" +
                                 $"VALUES (@propertyid, @id, @name, @created, @updated, @buildingtype, @roomcount, @commonrooms, @cardindex);";

                        var paramList2 = new List<SQLiteParameter>
                            {
                               new SQLiteParameter("@propertyid", building.PropertyId),
                               new SQLiteParameter("@id", building.Id),
                               new SQLiteParameter("@name", building.Name),
                               new SQLiteParameter("@created", building.CreateTime),
                               new SQLiteParameter("@updated", building.UpdateTime),
                               new SQLiteParameter("@buildingtype", building.BuildTypeId),
                               new SQLiteParameter("@roomcount", building.RoomCount),
                               new SQLiteParameter("@cardindex", building.CardIndex)
                            };
                        // A fresh builder is used for each building, so its id list does not carry
                        // over from the property or from an earlier building.
                        sb = new StringBuilder();
                        if (building.CommonRooms != null && building.CommonRooms.Count > 0)
                        {
                            for (int i = 0; i < building.CommonRooms.Count; i++)
                            {
                                if (i == building.CommonRooms.Count - 1)
                                {
                                    sb.Append(building.CommonRooms[i].Id);
                                }
                                else
                                {
                                    sb.Append(building.CommonRooms[i].Id + ",");
                                }
                            }
                        }
                        paramList2.Add(new SQLiteParameter("@commonrooms", sb.ToString()));
                        // A failed building insert ends the building loop for this property, and
                        // the walk moves on to the next property.
                        if (!await ExecuteNonQuery(connection, q3, paramList2)) break;
                        
                        // Floor
                        foreach (var floor in building.Floors)
                        {
                            var q1 = $"INSERT INTO tb_Floor (propertyid, id, name, buildingid, floorindex, created, updated) VALUES (@propertyid, @id, @name, @buildingid, @floorindex, @created, @updated);";
                            paramList = new List<SQLiteParameter> {
                                new SQLiteParameter("@propertyid", floor.PropertyId),
                                new SQLiteParameter("@id", floor.Id),
                                new SQLiteParameter("@name", floor.Name),
                                new SQLiteParameter("@buildingid", floor.BuildingId),
                                new SQLiteParameter("@floorindex", floor.Index),
                                new SQLiteParameter("@created", floor.CreateTime),
                                new SQLiteParameter("@updated", floor.UpdateTime)
                            };
                            // A failed floor insert ends the floor loop, skipping the rooms on
                            // this floor and on the later floors of this building.
                            if (!await ExecuteNonQuery(connection, q1, paramList)) break;

                            // Room
                            foreach (var house in floor.Rooms)
                            {
                                var q2 = $"INSERT INTO tb_Room (propertyid, id, name, buildingid, floorid, rmsid, created, updated, status, mobilestatus, cardstatus, cardindex, floorindex, cardsequence) VALUES (@propertyid, @id, @name, @buildingid, @floorid, @rmsid, @created, @updated, @status, @mobilestatus, @cardstatus, @cardindex, @floorindex, @cardsequence);";
                                // The room's propertyid is taken from the enclosing building, not
                                // from the room model.
                                paramList = new List<SQLiteParameter>
                                {
                                    new SQLiteParameter("@propertyid", building.PropertyId),
                                    new SQLiteParameter("@id", house.Id),
                                    new SQLiteParameter("@name", house.Name),
                                    new SQLiteParameter("@buildingid", house.BuildingId),
                                    new SQLiteParameter("@floorid", house.FloorId),
                                    new SQLiteParameter("@rmsid", house.RmsId),
                                    new SQLiteParameter("@created", house.CreateTime),
                                    new SQLiteParameter("@updated", house.UpdateTime),
                                    new SQLiteParameter("@status", house.Status),
                                    new SQLiteParameter("@mobilestatus", house.MobileStatus),
                                    new SQLiteParameter("@cardstatus", house.CardStatus),
                                    new SQLiteParameter("@cardindex", house.CardIndex),
                                    new SQLiteParameter("@floorindex", house.FloorIndex),
                                    new SQLiteParameter("@cardsequence", house.Sequence)
                                };
                                if (!await ExecuteNonQuery(connection, q2, paramList)) break;

                                // Booking
                                var fromDate = DateTime.Today.AddDays(-2);
                                var toDate = DateTime.Today.AddDays(6).AddSeconds(-1);
                                foreach (var reservation in house.Reservations)
                                {
                                    // The three tests keep a booking that starts inside the
                                    // window, ends inside it, or spans all of it. For example,
                                    // check-in D-10 with check-out D+10 fails the first two tests
                                    // but passes the third. A booking entirely outside, such as
                                    // D-9 to D-4, is dropped.
                                    if ((fromDate <= reservation.CheckIn && reservation.CheckIn <= toDate)
                                        || (fromDate <= reservation.CheckOut && reservation.CheckOut <= toDate)
                                        || (fromDate >= reservation.CheckIn && reservation.CheckOut >= toDate))
                                    {

                                        // Building, user and Room on the reservation are
                                        // dereferenced directly. A null among them throws, and the
                                        // whole call rolls back.
                                        var q4 = $"INSERT INTO tb_Booking (id, buildingid, checkin, checkout, created, updated, userid, roomid, roomname, demand) VALUES (@id, @buildingid, @checkin, @checkout, @created, @updated, @userid, @roomid, @roomname, @demand);";
                                        paramList = new List<SQLiteParameter>
                                        {
                                            new SQLiteParameter("@id", reservation.Id),
                                            new SQLiteParameter("@buildingid", reservation.Building.Id),
                                            new SQLiteParameter("@checkin", reservation.CheckIn),
                                            new SQLiteParameter("@checkout", reservation.CheckOut),
                                            new SQLiteParameter("@created", reservation.Created),
                                            new SQLiteParameter("@updated", reservation.Updated),
                                            new SQLiteParameter("@userid", reservation.user.Id),
                                            new SQLiteParameter("@roomid", reservation.Room.Id),
                                            new SQLiteParameter("@roomname", reservation.Room.Name),
                                            new SQLiteParameter("@demand", reservation.DetailString)
                                        };
                                        if (!await ExecuteNonQuery(connection, q4, paramList)) break;

                                        // The guest row is inserted for every kept booking, with
                                        // no check for an existing row with the same id.
                                        var q5 = $"INSERT INTO tb_User (id, name, email, phone) VALUES (@id, @name, @email, @phone);";
                                        paramList = new List<SQLiteParameter>
                                        {
                                            new SQLiteParameter("@id", reservation.user.Id),
                                            new SQLiteParameter("@name", reservation.user.Name),
                                            new SQLiteParameter("@email", reservation.user.Email),
                                            new SQLiteParameter("@phone", reservation.user.Phone)
                                        };
                                        if (!await ExecuteNonQuery(connection, q5, paramList)) break;
                                    }
                                } // reservations
                            } // house
                        } // floor
                    } // building
                } // property
                // Committing only after the full walk means the deletes and the inserts become
                // visible together.
                transaction.Commit();
            }
            catch (Exception e)
            {
                // transaction is null only if BeginTransaction threw. Otherwise Rollback undoes
                // the deletes as well, so the previous rows stay.
                transaction?.Rollback();
                L.Debug(L.T.APP, e.ToString());
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Removes every booking row with that id. An id that matches nothing still returns true,
        /// because a delete of zero rows succeeds.
        /// </summary>
        internal async Task<bool> DeleteBooking(string id)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();

                var q = "DELETE from tb_Booking WHERE id = @id";
                var paramList = new List<SQLiteParameter>
                {
                    new SQLiteParameter("@id", id)
                };

                // Returning here skips Commit, and the finally block closes the connection with
                // the delete uncommitted.
                if (!await ExecuteNonQuery(connection, q, paramList)) return false;
                transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                transaction?.Rollback();
                return false;
            }
            finally
            {
                CloseConnection(connection);
            }

        }

        /// <summary>
        /// Deletes every common room, whatever property or building it belongs to. Errors are
        /// logged, not returned.
        /// </summary>
        public async Task DeleteCommonRoom()
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();
                await ExecuteNonQuery(connection, "delete from tb_CommonRoom");
                transaction.Commit();
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                L.Error(L.T.APP, e.ToString());
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Works on the caller's open connection and begins no transaction of its own. Called
        /// inside InsertPropertyAsync, its rows commit with that transaction. Errors are logged and
        /// not rethrown, and a failed insert stops the remaining rooms.
        /// </summary>
        public async Task InsertCommonRoomsTransaction(SQLiteConnection connection, List<CommonDoorModel> commonrooms)
        {
            try
            {
                if (commonrooms != null && commonrooms.Count > 0)
                {
                    foreach (CommonDoorModel model in commonrooms)
                    {
                        var q = $"INSERT INTO tb_CommonRoom (id , name, hotelid, buildingid, cardindex, created, updated)\r\n" +
                                $"VALUES (@id , @name, @hotelid, @buildingid, @cardindex, @created, @updated);";

                        var paramList = new List<SQLiteParameter>
                        {
                            new SQLiteParameter("@id", model.Id),
                            new SQLiteParameter("@name", model.Name),
                            new SQLiteParameter("@hotelid", model.HotelId),
                            new SQLiteParameter("@buildingid", model.BuildingId),
                            new SQLiteParameter("@cardindex", model.CardIndex),
                            new SQLiteParameter("@created", model.Created),
                            new SQLiteParameter("@updated", model.Updated)
                        };
                        if (!await ExecuteNonQuery(connection, q, paramList)) break;
                    }
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
            }
        }

        /// <summary>
        /// Replaces all house types in one transaction. A null or empty list commits an empty
        /// table. A failed insert stops the loop, but the delete and the rows before it still
        /// commit.
        /// </summary>
        public async Task InsertHouseTypes(List<HouseTypeModel> housetypes)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();
                await ExecuteNonQuery(connection, "delete from tb_Housetype");
                if (housetypes != null && housetypes.Count > 0)
                {
                    foreach (var model in housetypes)
                    {
                        var q = $"INSERT INTO tb_Housetype (id , name) VALUES (@id , @name);";

                        var paramList = new List<SQLiteParameter>
                        {
                            new SQLiteParameter("@id", model.Id),
                            new SQLiteParameter("@name", model.Name),
                        };
                        if (!await ExecuteNonQuery(connection, q, paramList)) break;
                    }
                }
                transaction.Commit();
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                L.Error(L.T.APP, e.ToString());
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Adds a booking and its guest only when no stored booking for the same room clashes with
        /// it. Returns false on a clash, on a failed insert or on an exception, and true only after
        /// both rows commit.
        /// </summary>
        public async Task<bool> InsertBooking(string id, string buildingId, DateTime checkin, DateTime checkout, DateTime created, DateTime updated, string userId, string roomId, string roomName, string userName, string phone, string email, string demand)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();
                // A stored booking clashes when its range contains the new check-in or the new
                // check-out, with the ends included. For example, a stored day 10 to 15 and a new
                // day 12 to 20 clash because 12 lies inside. A stored range ending on day 15 and a
                // new one starting on day 15 also clash. The read uses its own connection, so only
                // committed bookings are compared.
                var reader = await GetDataReaderQueryAsync("select * from tb_Booking where roomId = @roomId " +
                                                           "and ((checkin <= @checkin and checkout >= @checkin) " +
                                                           "or (checkin <= @checkout and checkout >= @checkout))",
                                                           new List<SQLiteParameter>
                                                           {
                                                               new SQLiteParameter("@roomId", roomId),
                                                               new SQLiteParameter("@checkin", checkin),
                                                               new SQLiteParameter("@checkout", checkout)
                                                           });
                // Returning here leaves nothing written. The reader is closed first, so it holds
                // no lock on the database; the finally block closes the connection.
                var clash = reader != null && reader.HasRows;
                reader?.Close();
                if (clash)
                {
                    return false;
                }
                var q = $"INSERT INTO tb_Booking (id, buildingid, checkin, checkout, created, updated, userid, roomid, roomname, demand) VALUES (@id, @buildingid, @checkin, @checkout, @created, @updated, @userid, @roomid, @roomname, @demand);";
                var paramList = new List<SQLiteParameter>
                {
                    new SQLiteParameter("@id", id),
                    new SQLiteParameter("@buildingid", buildingId),
                    new SQLiteParameter("@checkin", checkin),
                    new SQLiteParameter("@checkout", checkout),
                    new SQLiteParameter("@created", created),
                    new SQLiteParameter("@updated", updated),
                    new SQLiteParameter("@userid", userId),
                    new SQLiteParameter("@roomid", roomId),
                    new SQLiteParameter("@roomname", roomName),
                    new SQLiteParameter("@demand", demand)
                };
                // Returning false here skips Commit, so the booking row is never committed and
                // ends with the connection.
                if (!await ExecuteNonQuery(connection, q, paramList)) return false;

                // The guest row is inserted even if tb_User already holds a row with this user id.
                q = $"INSERT INTO tb_User (id, name, email, phone) VALUES (@id, @name, @email, @phone);";
                paramList = new List<SQLiteParameter>
                {
                    new SQLiteParameter("@id", userId),
                    new SQLiteParameter("@name", userName),
                    new SQLiteParameter("@email", email),
                    new SQLiteParameter("@phone", phone)
                };
                if (!await ExecuteNonQuery(connection, q, paramList)) return false;

                transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                transaction?.Rollback();
                return false;
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Updates a booking's dates, demand and update time, then the name, email and phone of the
        /// guest it points to. An unknown id changes no rows, finds no booking, skips the guest
        /// update and still returns true.
        /// </summary>
        public async Task<bool> UpdateBooking(string id, string guestname, string email, string phone, DateTime checkin, DateTime checkout, string demand)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();

                {
                    string updateQuery = "UPDATE tb_Booking SET checkin=@checkin, checkout=@checkout, demand=@demand, updated=@updated WHERE id=@id";
                    var paramList = new List<SQLiteParameter>
                        {
                            new SQLiteParameter("@id", id),
                            new SQLiteParameter("@checkin", checkin),
                            new SQLiteParameter("@checkout", checkout),
                            new SQLiteParameter("@updated", DateTime.Now),
                            new SQLiteParameter("@demand", demand)
                        };
                    if (!await ExecuteNonQuery(connection, updateQuery, paramList)) return false;
                }

                // The userid comes through a separate connection, so it reflects the committed
                // row. The update above does not touch userid, so the value is the same either
                // way.
                var booking = await GetDataReaderQueryAsync("select * from tb_Booking where id = @id",
                    new List<SQLiteParameter> { new SQLiteParameter("@id", id) });
                string userid = null;
                // Only the first matching booking's userid is used. With no match, userid stays
                // null and the guest update is skipped.
                if (booking != null && booking.HasRows && booking.Read())
                {
                    userid = booking["userid"].ToString();
                }
                booking?.Close();
                if (userid != null)
                {
                    // The WHERE clause matches every tb_User row with this id, which includes the
                    // duplicate rows that the insert methods may add.
                    var q5 = "UPDATE tb_User SET name=@name, email=@email, phone=@phone WHERE id=@id";
                    var paramList = new List<SQLiteParameter>
                            {
                                new SQLiteParameter("@name", guestname),
                                new SQLiteParameter("@email", email),
                                new SQLiteParameter("@phone", phone),
                                new SQLiteParameter("@id", userid)
                            };

                    if (!await ExecuteNonQuery(connection, q5, paramList)) return false;
                }
                transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                transaction?.Rollback();
                return false;
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Writes seq into the room's cardsequence column. The result of ExecuteNonQuery is not
        /// checked, so this returns true even when the update failed or matched no room. False
        /// comes only from an exception raised outside that call.
        /// </summary>
        internal async Task<bool> UpdateBookingRoomSequence(string roomid, int seq)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();

                string updateQuery = "UPDATE tb_Room SET cardsequence=@cardsequence WHERE id=@id";
                var paramList = new List<SQLiteParameter>
                    {
                        new SQLiteParameter("@id", roomid),
                        new SQLiteParameter("@cardsequence", seq)
                    };
                await ExecuteNonQuery(connection, updateQuery, paramList);

                transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                L.Error(L.T.APP, e.ToString());
                return false;
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Empties eight data tables in one transaction. tb_Login and tb_Settings keep their rows.
        /// Errors are logged, not returned.
        /// </summary>
        public async Task ClearDB()
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                transaction = connection.BeginTransaction();

                await ExecuteNonQuery(connection, "delete from tb_CommonRoom");
                await ExecuteNonQuery(connection, "delete from tb_Property");
                await ExecuteNonQuery(connection, "delete from tb_Building");
                await ExecuteNonQuery(connection, "delete from tb_Floor");
                await ExecuteNonQuery(connection, "delete from tb_Room");
                await ExecuteNonQuery(connection, "delete from tb_Booking");
                await ExecuteNonQuery(connection, "delete from tb_User");
                await ExecuteNonQuery(connection, "delete from tb_Housetype");

                transaction.Commit();
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                L.Error(L.T.APP, e.ToString());
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Stores a login for a phone number, with the password hashed by BCrypt before it is
        /// written. An existing row for the phone is updated in place, otherwise a row is inserted.
        /// The write result is not checked, so true means only that no exception occurred.
        /// </summary>
        internal async Task<bool> InsertSession(string id, string phone, string password, string apikey, DateTime created, string name)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                L.Debug(L.T.APP, "InsertSession Local DB");
                // GenerateSalt(12, 'a') sets work factor 12 with the 2a hash prefix. A new salt is
                // drawn on every call, so the same password hashes differently each time and can
                // only be checked with Verify.
                var crypt = BCrypt.Net.BCrypt.HashPassword(password, BCrypt.Net.BCrypt.GenerateSalt(12, 'a'));

                // The lookup runs on its own connection and is closed before this connection
                // begins its transaction, so it holds no read on the file while the write runs.
                var queryResult = await GetDataReaderQueryAsync("Select password from tb_Login where Phone = @Phone",
                    new List<SQLiteParameter> { new SQLiteParameter("@Phone", phone) });
                if (queryResult != null && queryResult.HasRows)
                {
                    queryResult.Close();

                    transaction = connection.BeginTransaction();
                    string updateQuery = "UPDATE tb_Login SET id=@Id, password=@Pass, apikey=@Apikey, created=@Created, name=@Name WHERE phone=@Phone";
                    var paramList = new List<SQLiteParameter>
                        {
                            new SQLiteParameter("@Id", id),
                            new SQLiteParameter("@Phone", phone),
                            new SQLiteParameter("@Pass", crypt),
                            new SQLiteParameter("@Apikey", apikey),
                            new SQLiteParameter("@Created", created),
                            new SQLiteParameter("@Name", name)
                        };
                    await ExecuteNonQuery(connection, updateQuery, paramList);
                    transaction.Commit();
                }
                else
                {
                    queryResult?.Close();

                    transaction = connection.BeginTransaction();
                    var q = $"INSERT INTO tb_Login (id, phone, password, apikey, created, name) VALUES (@Id, @Phone, @Pass, @Apikey, @Created, @Name)";
                    var paramList = new List<SQLiteParameter>
                        {
                            new SQLiteParameter("@Id", id),
                            new SQLiteParameter("@Phone", phone),
                            new SQLiteParameter("@Pass", crypt),
                            new SQLiteParameter("@Apikey", apikey),
                            new SQLiteParameter("@Created", created),
                            new SQLiteParameter("@Name", name)
                        };
                    await ExecuteNonQuery(connection, q, paramList);
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                L.Error(L.T.APP, e.ToString());
                return false;
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Checks a password against the stored hash for a phone number, reading only the first
        /// row. With no row, Pass stays empty. Verify then gets an empty hash and either fails or
        /// throws, and both paths return false here.
        /// </summary>
        internal async Task<bool> RequestLogin(string Phone, string pwd)
        {
            try
            {
                string Pass = string.Empty;
                var q = await GetDataReaderQueryAsync("Select password from tb_Login where Phone = @Phone",
                    new List<SQLiteParameter> { new SQLiteParameter("@Phone", Phone) });
                while (q.Read())
                {
                    Pass = q["password"].ToString();
                    break;
                }
                q.Close();
                // The false argument selects plain verification, which matches the plain
                // HashPassword call in InsertSession.
                return BCrypt.Net.BCrypt.Verify(pwd, Pass, false);
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same check as RequestLogin, but it finds the row by API key. SQLite column names ignore
        /// case, so ApiKey matches the apikey column.
        /// </summary>
        internal async Task<bool> RequestLoginEx(string apikey, string pwd)
        {
            try
            {
                string Pass = string.Empty;
                var q = await GetDataReaderQueryAsync("Select password from tb_Login where ApiKey = @ApiKey",
                    new List<SQLiteParameter> { new SQLiteParameter("@ApiKey", apikey) });
                while (q.Read())
                {
                    Pass = q["password"].ToString();
                    break;
                }
                q.Close();
                return BCrypt.Net.BCrypt.Verify(pwd, Pass);
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds a session from the first tb_Login row for the phone, or returns null when there
        /// is none. There is no catch, so a null reader or a NULL column, which GetString cannot
        /// read, throws to the caller.
        /// </summary>
        internal async Task<Service.Session> GetSession(string Phone)
        {
            Service.Session result = null;
            var q = await GetDataReaderQueryAsync("Select id, apikey, name from tb_Login where phone = @phone",
                new List<SQLiteParameter> { new SQLiteParameter("@phone", Phone) });
            while (q.Read())
            {
                var id = q.GetString(0);
                var apikey = q.GetString(1);
                var name = q.GetString(2);
                result = new Service.Session() { Id = id, ApiKey = apikey, PhoneNumber = Phone, Name = name };
                break;
            }
            q.Close();

            return result;
        }

        /// <summary>
        /// Returns the first stored id for the phone, or an empty string when no row matches.
        /// </summary>
        internal async Task<string> GetSessionID(string Phone)
        {
            string result = string.Empty;
            var q = await GetDataReaderQueryAsync("Select id from tb_Login where phone = @phone",
                new List<SQLiteParameter> { new SQLiteParameter("@phone", Phone) });
            while (q.Read())
            {
                result = q.GetString(0);
                break;
            }
            q.Close();

            return result;
        }

        /// <summary>
        /// Reads every property row, filling only the scalar columns. Buildings and common rooms
        /// are left unset. Any failed conversion, such as a NULL hour or a created value
        /// DateTime.Parse rejects, discards the whole list and returns null.
        /// </summary>
        internal async Task<IList<PropertyModel>> GetProperties()
        {
            try
            {
                List<PropertyModel> properties = new List<PropertyModel>();
                var q = await GetDataReaderQueryAsync("select * from tb_Property");
                while (q.Read())
                {
                    // TryParse leaves 0 for empty or non-numeric text, so a missing card index
                    // reads as 0 instead of failing.
                    _ = int.TryParse(q["cardindex"].ToString(), out var cardindex);
                    properties.Add(new PropertyModel
                    {
                        HotelId = q["hotelid"].ToString(),
                        Role = q["role"].ToString(),
                        Name = q["name"].ToString(),
                        Address = q["address"].ToString(),
                        Country = q["country"].ToString(),
                        Timezone = q["timezone"].ToString(),
                        CheckInHour = decimal.ToInt32((decimal)q["checkinhour"]),
                        CheckInMinute = decimal.ToInt32((decimal)q["checkinminute"]),
                        CheckOutHour = decimal.ToInt32((decimal)q["checkouthour"]),
                        CheckOutMinute = decimal.ToInt32((decimal)q["checkoutminute"]),
                        CreatedDateTime = DateTime.Parse(q["created"].ToString()),
                        UpdatedDateTime = DateTime.Parse(q["updated"].ToString()),
                        BuildingCount = q["buildingcount"].ToString(),
                        RoomCount = q["RoomCount"].ToString(),
                        CardIndex = cardindex,
                        UseSlimKey = q.GetBoolean(q.GetOrdinal("slimkey")),
                    });
                }
                q.Close();
                return properties;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetProperties db Exception {e}");
                return null;

            }
        }

        /// <summary>
        /// Returns all common rooms of one property. No match gives an empty list, and an error
        /// gives null.
        /// </summary>
        internal async Task<List<CommonDoorModel>> GetCommonRooms(string hotelId)
        {
            try
            {
                List<CommonDoorModel> crooms = new List<CommonDoorModel>();
                var q = await GetDataReaderQueryAsync("select * from tb_CommonRoom where hotelid = @hotelid",
                    new List<SQLiteParameter> { new SQLiteParameter("@hotelid", hotelId) });
                while (q.Read())
                {
                    _ = int.TryParse(q["cardindex"].ToString(), out var cardindex);
                    crooms.Add(new CommonDoorModel
                    {
                        Id = q["id"].ToString(),
                        Name = q["name"].ToString(),
                        HotelId = q["hotelid"].ToString(),
                        BuildingId = q["buildingid"].ToString(),
                        CardIndex = cardindex,
                        Created = DateTime.Parse(q["created"].ToString()),
                        Updated = DateTime.Parse(q["updated"].ToString())
                    });
                }
                q.Close();
                return crooms;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetCommonRooms db Exception {e}");
                return null;
            }
        }

        /// <summary>
        /// card_idx is an int, so formatting it into the text can only add digits and an optional
        /// minus sign. cardindex is compared as text, so 3 is matched as '3'.
        /// </summary>
        internal async Task<List<CommonDoorModel>> GetCommonRoom(string hotelId, int card_idx)
        {
            try
            {
                List<CommonDoorModel> crooms = new List<CommonDoorModel>();
                var q = await GetDataReaderQueryAsync($"select * from tb_CommonRoom where hotelid = @hotelid and cardindex = '{card_idx}'",
                    new List<SQLiteParameter> { new SQLiteParameter("@hotelid", hotelId) });
                while (q.Read())
                {
                    _ = int.TryParse(q["cardindex"].ToString(), out var cardindex);

                    crooms.Add(new CommonDoorModel
                    {
                        Id = q["id"].ToString(),
                        Name = q["name"].ToString(),
                        HotelId = q["hotelid"].ToString(),
                        BuildingId = q["buildingid"].ToString(),
                        CardIndex = cardindex,
                        Created = DateTime.Parse(q["created"].ToString()),
                        Updated = DateTime.Parse(q["updated"].ToString())
                    });
                }
                q.Close();
                return crooms;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetCommonRoom db Exception {e}");
                return null;
            }
        }

        /// <summary>
        /// Reads every house type, with each row becoming a model built from its id and name.
        /// </summary>
        internal async Task<List<HouseTypeModel>> GetBuildingTypes()
        {
            try
            {
                List<HouseTypeModel> houetypes = new List<HouseTypeModel>();
                var q = await GetDataReaderQueryAsync("select * from tb_Housetype");
                while (q.Read())
                {
                    houetypes.Add(new HouseTypeModel
                    (
                        q["id"].ToString(),
                        q["name"].ToString()
                    ));
                }
                q.Close();
                return houetypes;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetProperties db Exception {e}");
                return null;

            }
        }

        /// <summary>
        /// Returns a property's buildings, with floors and common rooms left unset. Unlike
        /// GetProperties, dates that fail to parse become DateTime default instead of failing the
        /// call.
        /// </summary>
        internal async Task<IList<BuildingModel>> GetBuildings(string hotelId)
        {
            try
            {
                List<BuildingModel> buildings = new List<BuildingModel>();
                var q = await GetDataReaderQueryAsync("select * from tb_Building where propertyid = @propertyid",
                    new List<SQLiteParameter> { new SQLiteParameter("@propertyid", hotelId) });
                while (q.Read())
                {
                    _ = int.TryParse(q["cardindex"].ToString(), out var cardindex);

                    buildings.Add(new BuildingModel
                    {
                        PropertyId = q["propertyid"].ToString(),
                        Id = q["id"].ToString(),
                        Name = q["name"].ToString(),
                        CreateTime = DateTime.TryParse(q["created"].ToString(), out DateTime date) ? date : default,
                        UpdateTime = DateTime.TryParse(q["updated"].ToString(), out DateTime date1) ? date1 : default,
                        BuildTypeId = q["buildingtype"].ToString(),
                        roomCount = q["roomcount"].ToString(),
                        CardIndex = cardindex
                    });
                }
                q.Close();

                return buildings;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetBuildings db Exception {e}");
                return null;

            }
        }

        /// <summary>
        /// Returns the floors of one building. int.Parse on floorindex throws on empty or
        /// non-numeric text, which sends the whole call to the catch and returns null.
        /// </summary>
        internal async Task<IList<FloorModel>> GetFloors(string hotelId, string buildingId)
        {
            try
            {
                List<FloorModel> floors = new List<FloorModel>();
                var q = await GetDataReaderQueryAsync("select * from tb_Floor where propertyid = @propertyid and buildingid = @buildingid",
                    new List<SQLiteParameter>
                    {
                        new SQLiteParameter("@propertyid", hotelId),
                        new SQLiteParameter("@buildingid", buildingId)
                    });
                while (q.Read())
                {
                    floors.Add(new FloorModel
                    {
                        PropertyId = q["propertyid"].ToString(),
                        Id = q["id"].ToString(),
                        Name = q["name"].ToString(),
                        BuildingId = q["buildingId"].ToString(),
                        Index = int.Parse(q["floorindex"].ToString()),
                        CreateTime = DateTime.TryParse(q["created"].ToString(), out DateTime date) ? date : default,
                        UpdateTime = DateTime.TryParse(q["updated"].ToString(), out DateTime date1) ? date1 : default
                    });
                }
                q.Close();

                return floors;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetFloors db Exception {e}");
                return null;
            }
        }

        /// <summary>
        /// With a blank roomId, this returns every room on one floor. With roomId set, buildingId
        /// and floorId are ignored and the room is found by property and id. Numeric columns that
        /// fail to parse become 0.
        /// </summary>
        internal async Task<IList<RoomModel>> GetRooms(string hotelId, string buildingId, string floorId, string roomId = null)
        {
            string Query = null;
            try
            {
                List<RoomModel> rooms = new List<RoomModel>();
                var parameters = new List<SQLiteParameter>
                {
                    new SQLiteParameter("@propertyid", hotelId)
                };
                if (string.IsNullOrWhiteSpace(roomId))
                {
                    Query = "select * from tb_Room where propertyid = @propertyid and buildingid = @buildingid and floorid = @floorid";
                    parameters.Add(new SQLiteParameter("@buildingid", buildingId));
                    parameters.Add(new SQLiteParameter("@floorid", floorId));
                }
                else
                {
                    Query = "select * from tb_Room where propertyid = @propertyid and id = @id";
                    parameters.Add(new SQLiteParameter("@id", roomId));
                }
                var q = await GetDataReaderQueryAsync(Query, parameters);
                while (q.Read())
                {
                    _ = int.TryParse(q["cardindex"].ToString(), out var cardindex);
                    _ = int.TryParse(q["floorindex"].ToString(), out var floor_idx);
                    _ = int.TryParse(q["cardsequence"].ToString(), out var seq);

                    rooms.Add(new RoomModel
                    {
                        HotelId = q["propertyid"].ToString(),
                        Id = q["id"].ToString(),
                        Name = q["name"].ToString(),
                        BuildingId = q["buildingid"].ToString(),
                        FloorId = q["floorid"].ToString(),
                        RmsId = q["rmsid"].ToString(),
                        CreateTime = DateTime.TryParse(q["created"].ToString(), out DateTime date) ? date : default,
                        UpdateTime = DateTime.TryParse(q["updated"].ToString(), out DateTime date1) ? date1 : default,
                        Status = q["status"].ToString(),
                        MobileStatus = q["mobilestatus"].ToString(),
                        CardStatus = q["cardstatus"].ToString(),
                        CardIndex = cardindex,
                        FloorIndex = floor_idx,
                        Sequence = seq
                    });
                }
                q.Close();

                return rooms;

            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetRooms db Exception {e}");
                return null;
            }
        }


        /// <summary>
        /// Reads bookings for a building, optionally for one room only. It then fills each guest's
        /// name, email and phone from tb_User, running one extra query per booking after the first
        /// reader is closed.
        /// </summary>
        internal async Task<List<BookingModel>> GetBooking(string buildingId, string roomId = null)
        {
            try
            {
                var Query = new StringBuilder("select * from tb_Booking where buildingid = @buildingid");
                var parameters = new List<SQLiteParameter>
                {
                    new SQLiteParameter("@buildingid", buildingId)
                };
                // Only null skips the room filter. An empty string filters for rooms whose id is
                // empty.
                if (roomId != null)
                {
                    _ = Query.Append(" and roomId = @roomId");
                    parameters.Add(new SQLiteParameter("@roomId", roomId));
                }

                var books = new List<BookingModel>();
                var q = await GetDataReaderQueryAsync(Query.ToString(), parameters);
                // A failed query or an empty result returns an empty list, not null.
                if (q != null && q.HasRows)
                {
                    while (q.Read())
                    {
                        books.Add(new BookingModel
                        {
                            Id = q["id"].ToString(),
                            Room = new RoomInfo
                            {
                                Id = q["roomid"].ToString(),
                                Name = q["roomname"].ToString(),
                            },
                            Created = DateTime.TryParse(q["created"].ToString(), out var date) ? date : default,
                            Updated = DateTime.TryParse(q["updated"].ToString(), out var date1) ? date1 : default,
                            checkin_at = DateTime.TryParse(q["checkin"].ToString(), out var date2) ? date2.ToUniversalTime() : default,
                            checkout_at = DateTime.TryParse(q["checkout"].ToString(), out var date3) ? date3.ToUniversalTime() : default,
                            Desc = q["demand"].ToString(),
                            Building = new BuildingInfo { Id = buildingId },
                            user = new User { Id = q["userid"].ToString() }
                        });
                    }
                    q.Close();

                    foreach (var book in books)
                    {
                        var q2 = await GetDataReaderQueryAsync("select * from tb_User where id = @id",
                            new List<SQLiteParameter> { new SQLiteParameter("@id", book.user.Id) });
                        // If several tb_User rows share the id, each one overwrites the fields, so
                        // the last row read wins.
                        while (q2.Read())
                        {
                            book.user.Name = q2["name"].ToString();
                            book.user.Email = q2["email"].ToString();
                            book.user.Phone = q2["phone"].ToString();
                        }
                        q2.Close();
                    }
                }
                return books;
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetBooking db Exception {e}");
                return null;
            }
        }

        /// <summary>
        /// Creates tb_Settings when it is missing, then in either case makes sure
        /// OverwritePreviousBooking exists. The create statement lacks that column, so a new table
        /// gets it through the same ALTER step as an old one.
        /// </summary>
        private async Task CreateSettingsTableIfNeeded(SQLiteConnection connection)
        {
            if (TableExists(TB_SETTINGS, connection))
            {
                AlterSettingsTable(connection);
                return;
            }
            SQLiteCommand libCmd = new SQLiteCommand("create table tb_Settings (id text, DatabaseVersion text, fUpdate boolean, Language text, PhoneNumber text, LogonRegion text, IsSaveId boolean, IsAutoLogin boolean, SessionKey text, SessionId text, SessionName text, SessionCreateTime DateTime, Port text, Ip text, IsStaging boolean, AppLink text, TimeSetting boolean, Kiosk boolean, Version text, Updated DateTime, Device text, ServerMode boolean, OraclePms boolean, BaseURL text, Migration DateTime, NotifyIcon boolean, AutoRun boolean, SelectCommonDoors boolean, UpdateAt DateTime)", connection);
            await libCmd.ExecuteNonQueryAsync();

            AlterSettingsTable(connection);
        }
        /// <summary>
        /// Adds the column only when it is absent, so repeated CreateTable runs change nothing
        /// here. It uses the caller's connection, so the change joins CreateTable's transaction.
        /// </summary>
        private static void AlterSettingsTable(SQLiteConnection connection)
        {
            var tableName = TB_SETTINGS;
            var columnName = "OverwritePreviousBooking";

            if (IsColumnExist(connection, tableName, columnName))
            {
                return;
            }

            // tableName and columnName are constants above, which is why they can be formatted
            // straight into the statement text.
            var query = $"ALTER TABLE {tableName} ADD COLUMN {columnName} BOOLEAN";

            var command = new SQLiteCommand(query, connection);
            command.ExecuteNonQuery();
        }

        private static bool IsColumnExist(SQLiteConnection connection, string tableName, string columnName)
        {
            var isExist = false;

            using (var command = new SQLiteCommand(connection))
            {
                command.CommandText = $"PRAGMA table_info('{tableName}')";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader["name"].ToString() == columnName)
                        {
                            isExist = true;
                            break;
                        }
                    }
                }
            }

            return isExist;
        }

        /// <summary>
        /// The settings row always has id 1. Comparing the text column with the integer 1 matches
        /// because SQLite turns the integer into text '1' for that comparison.
        /// </summary>
        internal async Task<bool> IsSettingsRecordExist()
        {
            var queryResult = await GetDataReaderQueryAsync("Select * from tb_Settings where id = 1");
            if (queryResult != null && queryResult.HasRows)
            {
                queryResult.Close();
                return true;
            }
            queryResult?.Close();
            return false;
        }
        /// <summary>
        /// Writes the settings as row id 1, updating it if present and inserting it otherwise, so
        /// this method never adds a second row. DatabaseVersion records DATABASE_VERSION, not a
        /// value from settings, and UpdateAt is the local time of the call. The write result is not
        /// checked, so true means no exception occurred.
        /// </summary>
        internal async Task<bool> UpSertSettings(Settings settings)
        {
            SQLiteTransaction transaction = null;

            SQLiteConnection connection = CreateConnection();
            try
            {
                var insertQuery = "INSERT INTO tb_Settings (id, DatabaseVersion, fUpdate, Language, PhoneNumber, LogonRegion, IsSaveId, IsAutoLogin, SessionKey, SessionId, SessionName, SessionCreateTime, Port, Ip, IsStaging, AppLink, TimeSetting, Kiosk, Version, Updated, Device, ServerMode, OraclePms, BaseURL, Migration, NotifyIcon, AutoRun, SelectCommonDoors, UpdateAt, OverwritePreviousBooking) " +
                                  "VALUES (1, @DatabaseVersion, @fUpdate, @Language, @PhoneNumber, @LogonRegion, @IsSaveId, @IsAutoLogin, @SessionKey, @SessionId, @SessionName, @SessionCreateTime, @Port, @Ip, @IsStaging, @AppLink, @TimeSetting, @Kiosk, @Version, @Updated, @Device, @ServerMode, @OraclePms, @BaseURL, @Migration, @NotifyIcon, @AutoRun, @SelectCommonDoors, @UpdateAt, @OverwritePreviousBooking)";
                var updateQuery = "UPDATE tb_Settings SET DatabaseVersion = @DatabaseVersion, fUpdate = @fUpdate, Language = @Language, PhoneNumber = @PhoneNumber, LogonRegion = @LogonRegion, IsSaveId = @IsSaveId, IsAutoLogin = @IsAutoLogin, SessionKey = @SessionKey, SessionId = @SessionId, SessionName = @SessionName, SessionCreateTime = @SessionCreateTime, Port = @Port, Ip = @Ip, IsStaging = @IsStaging, AppLink = @AppLink, TimeSetting = @TimeSetting, Kiosk = @Kiosk, Version = @Version, Updated = @Updated, Device = @Device, ServerMode = @ServerMode, OraclePms = @OraclePms, BaseURL = @BaseURL, Migration = @Migration, NotifyIcon = @NotifyIcon, AutoRun = @AutoRun, SelectCommonDoors = @SelectCommonDoors, UpdateAt = @UpdateAt, OverwritePreviousBooking = @OverwritePreviousBooking WHERE id = 1";
                // The same parameter list serves both statements, because the insert and the
                // update use identical names.
                var parameters = new List<SQLiteParameter>
                    {
                        new SQLiteParameter("@DatabaseVersion", DATABASE_VERSION),
                        new SQLiteParameter("@fUpdate", settings.Update),
                        new SQLiteParameter("@Language", settings.Language),
                        new SQLiteParameter("@PhoneNumber", settings.PhoneNumber),
                        new SQLiteParameter("@LogonRegion", settings.LogonRegion),
                        new SQLiteParameter("@IsSaveId", settings.IsSaveId),
                        new SQLiteParameter("@IsAutoLogin", settings.IsAutoLogin),
                        new SQLiteParameter("@SessionKey", settings.SessionKey),
                        new SQLiteParameter("@SessionId", settings.SessionId),
                        new SQLiteParameter("@SessionName", settings.SessionName),
                        new SQLiteParameter("@SessionCreateTime", settings.SessionCreateTime),
                        new SQLiteParameter("@Port", settings.Port),
                        new SQLiteParameter("@Ip", settings.Ip),
                        new SQLiteParameter("@IsStaging", settings.IsStaging),
                        new SQLiteParameter("@AppLink", settings.AppLink),
                        new SQLiteParameter("@TimeSetting", settings.TimeSetting),
                        new SQLiteParameter("@Kiosk", settings.Kiosk),
                        new SQLiteParameter("@Version", settings.Version),
                        new SQLiteParameter("@Updated", settings.Updated),
                        new SQLiteParameter("@Device", settings.Device),
                        new SQLiteParameter("@ServerMode", settings.ServerMode),
                        new SQLiteParameter("@OraclePms", settings.OraclePms),
                        new SQLiteParameter("@BaseURL", settings.BaseURL),
                        new SQLiteParameter("@Migration", settings.Migration),
                        new SQLiteParameter("@NotifyIcon", settings.NotifyIcon),
                        new SQLiteParameter("@AutoRun", settings.AutoRun),
                        new SQLiteParameter("@SelectCommonDoors", settings.SelectCommonDoors),
                        new SQLiteParameter("@UpdateAt", DateTime.Now),
                        new SQLiteParameter("@OverwritePreviousBooking", settings.OverwritePreviousBooking),
                    };
                L.Debug(L.T.APP, "UpSertSettings Local DB");
                // The existence check uses its own connection and is closed before the transaction
                // begins on this one.
                var queryResult = await GetDataReaderQueryAsync("Select * from tb_Settings where id = 1");
                if (queryResult != null && queryResult.HasRows)
                {
                    queryResult.Close();
                    transaction = connection.BeginTransaction();
                    await ExecuteNonQuery(connection, updateQuery, parameters);
                    transaction.Commit();
                }
                else
                {
                    queryResult?.Close();
                    transaction = connection.BeginTransaction();
                    await ExecuteNonQuery(connection, insertQuery, parameters);

                    transaction.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                transaction?.Rollback();
                L.Error(L.T.APP, e.ToString());
                return false;
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Copies the settings row into the object it is given. With no row, nothing changes and
        /// true is returned. A value that fails to convert stops the copy partway, leaves the
        /// fields already set as they are and returns false. DatabaseVersion, fUpdate, BaseURL and
        /// UpdateAt are not read back.
        /// </summary>
        internal async Task<bool> GetSettings(Settings settings)
        {
            try
            {
                // The integer 1 written by UpSertSettings into the text id column is stored as
                // '1', so this text comparison finds it.
                var q = await GetDataReaderQueryAsync("select * from tb_Settings where id = '1'");
                while (q.Read())
                {
                    settings.Language = q["Language"].ToString();
                    settings.PhoneNumber = q["PhoneNumber"].ToString();
                    settings.LogonRegion = q["LogonRegion"].ToString();
                    settings.IsSaveId = Convert.ToBoolean(q["IsSaveId"].ToString());
                    settings.IsAutoLogin = Convert.ToBoolean(q["IsAutoLogin"].ToString());
                    settings.SessionKey = q["SessionKey"].ToString();
                    settings.SessionId = q["SessionId"].ToString();
                    settings.SessionName = q["SessionName"].ToString();
                    settings.SessionCreateTime = DateTime.Parse(q["SessionCreateTime"].ToString());
                    settings.Port = q["Port"].ToString();
                    settings.Ip = q["Ip"].ToString();
                    settings.IsStaging = Convert.ToBoolean(q["IsStaging"].ToString());
                    settings.AppLink = q["AppLink"].ToString();
                    settings.TimeSetting = Convert.ToBoolean(q["TimeSetting"].ToString());
                    settings.Kiosk = Convert.ToBoolean(q["Kiosk"].ToString());
                    settings.Version = q["Version"].ToString();
                    settings.Updated = Convert.ToDateTime(q["Updated"].ToString());
                    settings.Device = q["Device"].ToString();
                    settings.ServerMode = Convert.ToBoolean(q["ServerMode"].ToString());
                    settings.OraclePms = Convert.ToBoolean(q["OraclePms"].ToString());
                    settings.Migration = Convert.ToDateTime(q["Migration"].ToString());
                    settings.NotifyIcon = Convert.ToBoolean(q["NotifyIcon"].ToString());
                    settings.AutoRun = Convert.ToBoolean(q["AutoRun"].ToString());
                    settings.SelectCommonDoors = Convert.ToBoolean(q["SelectCommonDoors"].ToString());
                    settings.OverwritePreviousBooking = Convert.ToBoolean(q["OverwritePreviousBooking"].ToString());
                    break;
                }
                q.Close();
            }
            catch (Exception e)
            {
                L.Debug(L.T.APP, $"GetSettings db Exception {e}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only for the placeholder that GetDbFileDateList puts first, which stands for the
        /// main file rather than a dated copy.
        /// </summary>
        public static bool IsDefaultDbFilePath(string dbFilePath)
        {
            return DEFAULT_DB_FILE_DATE.Equals(dbFilePath);
        }

        /// <summary>
        /// Lists the dated copies in the data folder, newest first. Their names differ only in the
        /// yyyy-MM-dd part, so descending name order is descending date order. A missing folder
        /// throws, and both callers catch it.
        /// </summary>
        private static IEnumerable<FileInfo> GetDbFiles()
        {
            var directory = new DirectoryInfo(_sdbPath);
            return directory.GetFiles()
                .Where(file => Regex.IsMatch(Path.GetFileName(file.Name), DbFileNamePattern))
                .OrderByDescending(file => file.Name);
        }

        /// <summary>
        /// Always returns the placeholder first, then up to count dates, newest first. With count
        /// 10 and twelve dated files, the ten newest dates follow the placeholder. On an error,
        /// such as a missing folder, only the placeholder is returned.
        /// </summary>
        public static List<string> GetDbFileDateList(int count = 10)
        {
            try
            {
                // For a file named "sydelix_multifamily-yyyy-MM-dd.db", this skips the
                // 20-character base name plus the dash, 21 characters in all, and keeps the next
                // 10 characters, which are the date text.
                var recentDbFileDateList = GetDbFiles().Take(count).Select(file => file.Name.Substring(DefaultDbName.Length + 1, DefaultDateFormat.Length)).ToList();
                recentDbFileDateList.Insert(0, DEFAULT_DB_FILE_DATE);
                return recentDbFileDateList;
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.Message);
                return new List<string> {DEFAULT_DB_FILE_DATE};
            }
        }

        /// <summary>
        /// Keeps the keepCount newest dated copies and deletes the rest, returning their full
        /// paths. The main file never matches the pattern, so it is never deleted here. If a delete
        /// fails partway, the files already removed stay removed and an empty list is returned.
        /// </summary>
        public static IEnumerable<string> DeleteOldDbFile(int keepCount = 10)
        {
            try
            {
                var deleteFilePaths = GetDbFiles().Skip(keepCount).Select(file => file.FullName).ToList();
                var count = 0;
                foreach (var filePath in deleteFilePaths)
                {
                    // count++ numbers the log lines from 0 in deletion order, which runs from the
                    // newest doomed file to the oldest.
                    L.Info(L.T.APP, $"[{count++}] {filePath}");
                    File.Delete(filePath);
                }
                return deleteFilePaths;
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.Message);
            }

            return new List<string>();
        }

        /// <summary>
        /// Copies the main file to a copy named with today's date, overwriting any copy already
        /// made that day. Only IOException is caught, so other failures such as denied access reach
        /// the caller.
        /// </summary>
        public static bool BackupDbFile()
        {
            try
            {
                // With _sdbPath as P, the target is P\sydelix_multifamily-yyyy-MM-dd.db. That is
                // exactly the form DbFileNamePattern matches, so backups appear in
                // GetDbFileDateList and count toward DeleteOldDbFile.
                var destFileName = _sdbPath + "\\" + DefaultDbName + "-" + DateTime.Now.ToString(DefaultDateFormat) + "." + DefaultDbExtension;
                L.Info(L.T.APP, $"destFileName: {destFileName}");
                File.Copy(_sDefaultDbFilePath ?? "" , destFileName ?? "", true);

                return true;
            }
            catch (IOException e)
            {
                L.Error(L.T.APP, e.Message);
            }

            return false;
        }
    }
}
