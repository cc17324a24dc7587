// Stand-in for the utilities library's software database, kept on SQLite (Mono.Data.Sqlite).
// The file is VCPathManager.VCProgramDataPath + "SoftwareInformation.db"; only CreateDatabase creates it
// (tables from the embedded Schema.sql). Every other member opens it with FailIfMissing, and on any
// failure returns an empty result: an object with "" strings, an empty array or list, "", or false.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace VAIOCare.Utilities.VCUtilities
{
    public class SoftwareInformationFactory
    {
        private const string ReleaseTable = "SoftwareInformation";
        private const string NameTable = "SoftwareNameSummary";
        private const string CategoryTable = "SoftwareCategory";
        private const string RecorderTable = "SMDFUpdateRecorder";
        private const string LearnTable = "SoftwareLearnFile";

        /// <summary>The stored columns of the release table; each is the SoftwareInformation property of that name.</summary>
        private static readonly string[] Columns =
        {
            "ReleaseID", "SMID", "OriginalReleaseID", "ReleaseType", "Type", "Vendor", "PartType", "ModuleType",
            "Icon", "InstalledSize", "InstallOn", "UninstallRebootShutdown", "CommandLineArguments", "Version",
            "OriginalVersion", "VersionCheckAfterInstallation", "CustomerLabel", "UninstallAppCommand",
            "PathToApplication", "VerificationPath", "GUIDx86", "GUIDx64", "Uninstallable", "Reboot",
            "Recoverable", "HasUpdate", "HideForManageList", "UpdateFlag", "READFlag"
        };

        private static readonly PropertyInfo[] Properties = Columns.Select(col => typeof(SoftwareInformation).GetProperty(col)).ToArray();

        /// <summary>The start of every query of the release table: its stored columns, in the order of Columns.</summary>
        private static readonly string SelectSoftware = "SELECT " + string.Join(", ", Columns) + " FROM " + ReleaseTable;
        private const string SelectCategory = "SELECT SMID, CategoryID, MainCategoryID, CategoryName FROM " + CategoryTable;
        private const string SelectName = "SELECT SMID, ReleaseId, Language, Name, Summary FROM " + NameTable;

        /// <summary>One process-wide gate: threads take turns; other processes wait through the busy timeout.</summary>
        private static readonly object Gate = new object();

        public SoftwareInformationFactory()
        {
        }

        private static string DatabasePath
        {
            get { return VCPathManager.VCProgramDataPath + "SoftwareInformation.db"; }
        }

        #region Database

        public bool CreateDatabase()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
                string schema;
                using (Stream stream = typeof(SoftwareInformationFactory).Assembly.GetManifestResourceStream("Schema.sql"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    schema = reader.ReadToEnd();
                }
                return Use(false, c => { Exec(c, schema); return true; }, create: true);
            }
            catch
            {
                return false;
            }
        }

        public bool ValidDatabase()
        {
            return File.Exists(DatabasePath)
                && Use(false, c => Query(c, "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0",
                                         r => r.GetString(0), ReleaseTable).Count > 0);
        }

        #endregion

        #region Release table

        public bool IsExistSoftwareItem(string id)
        {
            return IsExistSoftwareItem(id, false);
        }

        public bool IsExistSoftwareItem(string id, bool bySMID)
        {
            string sql = "SELECT COUNT(*) FROM " + ReleaseTable + (bySMID ? " WHERE SMID = @p0" : " WHERE ReleaseID = @p0");
            return Use(false, c => Query(c, sql, r => r.GetInt64(0), id)[0] > 0);
        }

        public SoftwareInformation GetsoftwareByReleaseID(string releaseId)
        {
            return FirstSoftware("WHERE ReleaseID = @p0", releaseId);
        }

        /// <summary>The row shown for the SMID: the one with UpdateFlag set if any, else any row.</summary>
        public SoftwareInformation GetsoftwareBySMID(string smid)
        {
            return FirstSoftware("WHERE SMID = @p0 ORDER BY UpdateFlag DESC, rowid", smid);
        }

        public SoftwareInformation GetsoftwareItemBySMIDReleaseType(string smid, string releaseType)
        {
            return FirstSoftware("WHERE SMID = @p0 AND ReleaseType = @p1 ORDER BY rowid", smid, releaseType);
        }

        public SoftwareInformation[] GetSoftwareList(bool includeAll)
        {
            return LoadList(includeAll, false, null, null);
        }

        /// <summary>
        /// The releases (all, or only those shown in the list: UpdateFlag=1 and HideForManageList=0) with their
        /// categories and learn flag, and their localized Name and Summary (language: cultureForSMDF, culture, en_US, any).
        /// </summary>
        public SoftwareInformation[] GetSoftwareList(bool includeAll, string culture, string cultureForSMDF, string region)
        {
            return LoadList(includeAll, true, culture, cultureForSMDF);
        }

        private SoftwareInformation[] LoadList(bool includeAll, bool withNames, string culture, string cultureForSMDF)
        {
            string sql = SelectSoftware
                + (includeAll ? "" : " WHERE UpdateFlag = 1 AND HideForManageList = 0") + " ORDER BY rowid";
            return Use(new SoftwareInformation[0], c =>
            {
                List<SoftwareInformation> items = Query(c, sql, ToSoftware);
                ILookup<string, SoftwareCategory> categories =
                    Query(c, SelectCategory + " ORDER BY rowid", ToCategory).ToLookup(k => k.SMID);
                HashSet<string> learnt = new HashSet<string>(Query(c, "SELECT DISTINCT SMID FROM " + LearnTable, r => Text(r[0])));
                ILookup<string, SoftwareNameSummary> names = withNames
                    ? Query(c, SelectName + " ORDER BY rowid", ToName).ToLookup(n => n.ReleaseId)
                    : null;
                foreach (SoftwareInformation item in items)
                {
                    SoftwareCategory[] own = categories[item.SMID].ToArray();
                    item.SubCategoryArray = own;
                    item.MainCategory = own.FirstOrDefault(k => k.CategoryID == k.MainCategoryID) ?? own.FirstOrDefault();
                    item.CategoryInfo = own.Length > 0
                        ? own
                        : new[] { new SoftwareCategory { SMID = item.SMID, CategoryName = "Unknown" } };
                    item.HasLearn = learnt.Contains(item.SMID);
                    if (withNames)
                    {
                        SoftwareNameSummary name = PickName(names[item.ReleaseID], culture, cultureForSMDF)
                                                   ?? PickName(names[item.OriginalReleaseID], culture, cultureForSMDF);
                        if (name != null)
                        {
                            item.Name = name.Name;
                            item.Summary = name.Summary;
                        }
                    }
                }
                return items.ToArray();
            });
        }

        /// <summary>Inserts the items, replacing any row with the same ReleaseID.</summary>
        public bool InsertTable(SoftwareInformation[] items)
        {
            if (items == null || items.Any(i => i == null))
            {
                return false;
            }
            string sql = "INSERT OR REPLACE INTO " + ReleaseTable + " (" + string.Join(", ", Columns) + ") VALUES ("
                + string.Join(", ", Columns.Select((col, i) => "@p" + i)) + ")";
            return Use(false, c =>
            {
                using (SqliteTransaction transaction = c.BeginTransaction())
                {
                    foreach (SoftwareInformation item in items)
                    {
                        Exec(c, sql, Columns.Select(col => Value(item, col)).ToArray());
                    }
                    transaction.Commit();
                }
                return true;
            });
        }

        /// <summary>Writes every stored column of the row with item.ReleaseID.</summary>
        public bool UpdateTable(SoftwareInformation item)
        {
            return UpdateRows(item, "ReleaseID", item == null ? null : item.ReleaseID, Columns.Where(col => col != "ReleaseID"));
        }

        /// <summary>Writes the stored columns (except ReleaseID and OriginalReleaseID) of every row with item.SMID.</summary>
        public bool UpdateSoftwareInfoTableBySMID(SoftwareInformation item)
        {
            return UpdateRows(item, "SMID", item == null ? null : item.SMID,
                              Columns.Where(col => col != "ReleaseID" && col != "OriginalReleaseID"));
        }

        /// <summary>Writes one column (named case-insensitively) of the row with item.ReleaseID from the item's property.</summary>
        public bool UpdateItems(SoftwareInformation item, string column)
        {
            if (item == null)
            {
                return false;
            }
            return Use(false, c =>
            {
                string col = RealColumn(c, ReleaseTable, column);
                return col != null && Columns.Contains(col)
                    && Exec(c, "UPDATE " + ReleaseTable + " SET \"" + col + "\" = @p0 WHERE ReleaseID = @p1",
                            Value(item, col), item.ReleaseID) > 0;
            });
        }

        public bool DeleteSofteware(SoftwareInformation item)
        {
            return item != null
                && Use(false, c => Exec(c, "DELETE FROM " + ReleaseTable + " WHERE ReleaseID = @p0", item.ReleaseID) > 0);
        }

        /// <summary>The value of one column of the row with that ReleaseID, as a string; "" when none.</summary>
        public string GetValueFromTableByReleaseId(string releaseId, string column)
        {
            return Use("", c =>
            {
                string col = RealColumn(c, ReleaseTable, column);
                return col == null ? "" : Query(c, "SELECT \"" + col + "\" FROM " + ReleaseTable + " WHERE ReleaseID = @p0",
                                                r => Text(r[0]), releaseId).FirstOrDefault() ?? "";
            });
        }

        #endregion

        #region Localized names

        public SoftwareNameSummary GetSoftwareNameSummary(string releaseId, string language, string region)
        {
            return FirstName("WHERE ReleaseId = @p0 AND Language = @p1", releaseId, language);
        }

        /// <summary>The localized row of the SMID in that language that belongs to another release than originalReleaseId.</summary>
        public SoftwareNameSummary GetSustainingSoftwareNameSummary(string smid, string originalReleaseId, string language, string region)
        {
            return FirstName("WHERE SMID = @p0 AND Language = @p1 AND ReleaseId <> @p2", smid, language, originalReleaseId);
        }

        public bool InsertLocalization(SoftwareNameSummary s)
        {
            return s != null && Use(false, c => Exec(c,
                "INSERT OR REPLACE INTO " + NameTable + " (SMID, ReleaseId, Language, Name, Summary) VALUES (@p0, @p1, @p2, @p3, @p4)",
                s.SMID, s.ReleaseId, s.Language, s.Name, s.Summary) > 0);
        }

        public bool UpdateLocationDataTable(SoftwareNameSummary s)
        {
            return s != null && Use(false, c => Exec(c,
                "UPDATE " + NameTable + " SET SMID = @p0, Name = @p1, Summary = @p2 WHERE ReleaseId = @p3 AND Language = @p4",
                s.SMID, s.Name, s.Summary, s.ReleaseId, s.Language) > 0);
        }

        public bool DeleteLocalizationData(string releaseId)
        {
            return Use(false, c => Exec(c, "DELETE FROM " + NameTable + " WHERE ReleaseId = @p0", releaseId) > 0);
        }

        #endregion

        #region Categories

        public SoftwareCategory GetSoftwareCategory(string smid)
        {
            return Use(new SoftwareCategory(), c => Query(c,
                SelectCategory + " WHERE SMID = @p0 ORDER BY rowid LIMIT 1", ToCategory, smid)
                .FirstOrDefault() ?? new SoftwareCategory());
        }

        public bool DeleteCategoryInfo(string smid)
        {
            return Use(false, c => Exec(c, "DELETE FROM " + CategoryTable + " WHERE SMID = @p0", smid) > 0);
        }

        public bool InsertCategoryInfo(SoftwareCategory category)
        {
            return category != null && Use(false, c => Exec(c,
                "INSERT INTO " + CategoryTable + " (SMID, CategoryID, MainCategoryID, CategoryName) VALUES (@p0, @p1, @p2, @p3)",
                category.SMID, category.CategoryID, category.MainCategoryID, category.CategoryName) > 0);
        }

        #endregion

        #region SMDF update recorder and learn files

        public bool InsertUpdateSMDFRecorder(string smid, string filePath, string iconPath, string releaseType)
        {
            return Use(false, c => Exec(c,
                "INSERT OR REPLACE INTO " + RecorderTable + " (SMID, FilePath, IconPath, ReleaseType) VALUES (@p0, @p1, @p2, @p3)",
                smid, filePath, iconPath, releaseType) > 0);
        }

        /// <summary>One column ("FilePath", "IconPath", ...) of the SMID's record; "" when none.</summary>
        public string GetSMDFUpdateRecorder(string smid, string column)
        {
            return Use("", c =>
            {
                string col = RealColumn(c, RecorderTable, column);
                return col == null ? "" : Query(c, "SELECT \"" + col + "\" FROM " + RecorderTable + " WHERE SMID = @p0",
                                                r => Text(r[0]), smid).FirstOrDefault() ?? "";
            });
        }

        public bool DeleteSMDFUpdateRecorder(string smid)
        {
            return Use(false, c => Exec(c, "DELETE FROM " + RecorderTable + " WHERE SMID = @p0", smid) > 0);
        }

        /// <summary>The file names (no folder) of all recorded SMDF files.</summary>
        public List<string> GetSMDFALLUpdateRecorder()
        {
            return Use(new List<string>(), c => Query(c, "SELECT FilePath FROM " + RecorderTable + " ORDER BY rowid", r => Text(r[0]))
                .Where(p => p.Length > 0).Select(Path.GetFileName).ToList());
        }

        public bool InsertSoftwareLearnFileInfo(SoftwareLearnFile f)
        {
            return f != null && Use(false, c => Exec(c,
                "INSERT OR REPLACE INTO " + LearnTable + " (SMID, Operation, Language, PathLearnXML, PathContent, PathBackground, PathMovie)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                f.SMID, f.Operation, f.Language, f.PathLearnXML, f.PathContent, f.PathBackground, f.PathMovie) > 0);
        }

        #endregion

        #region Helpers

        /// <summary>Opens the database (one thread at a time) and runs body; any failure gives fallback.</summary>
        private static T Use<T>(T fallback, Func<SqliteConnection, T> body, bool create = false)
        {
            try
            {
                lock (Gate)
                {
                    string cs = "Data Source=" + DatabasePath + ";Version=3;" + (create ? "" : "FailIfMissing=True;") + "Default Timeout=30";
                    using (SqliteConnection connection = new SqliteConnection(cs))
                    {
                        connection.Open();
                        // Let SQLite itself wait for other processes' locks (also while reading the schema).
                        Exec(connection, "PRAGMA busy_timeout = 30000");
                        return body(connection);
                    }
                }
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>A command whose values are bound to @p0, @p1, ... (null as "").</summary>
        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? "");
            }
            return command;
        }

        private static int Exec(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static List<T> Query<T>(SqliteConnection connection, string sql, Func<IDataRecord, T> map, params object[] values)
        {
            List<T> rows = new List<T>();
            using (SqliteCommand command = Command(connection, sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(map(reader));
                }
            }
            return rows;
        }

        /// <summary>The table's real name of a column (matched case-insensitively), or null when it has no such column.</summary>
        private static string RealColumn(SqliteConnection connection, string table, string column)
        {
            return Query(connection, "PRAGMA table_info(" + table + ")", r => Text(r["name"]))
                .FirstOrDefault(name => string.Equals(name, column, StringComparison.OrdinalIgnoreCase));
        }

        private SoftwareInformation FirstSoftware(string where, params object[] values)
        {
            return Use(new SoftwareInformation(), c => Query(c, SelectSoftware + " " + where + " LIMIT 1",
                                                             ToSoftware, values).FirstOrDefault() ?? new SoftwareInformation());
        }

        private SoftwareNameSummary FirstName(string where, params object[] values)
        {
            return Use(new SoftwareNameSummary(), c => Query(c, SelectName + " " + where + " ORDER BY rowid LIMIT 1",
                                                             ToName, values).FirstOrDefault() ?? new SoftwareNameSummary());
        }

        /// <summary>The localized row in the best language: cultureForSMDF, culture, en_US, any; null when none.</summary>
        private static SoftwareNameSummary PickName(IEnumerable<SoftwareNameSummary> rows, string culture, string cultureForSMDF)
        {
            List<SoftwareNameSummary> names = rows.ToList();
            foreach (string language in new[] { cultureForSMDF, culture, "en_US" })
            {
                SoftwareNameSummary match = names.FirstOrDefault(n => string.Equals(n.Language, language, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
            }
            return names.FirstOrDefault();
        }

        /// <summary>Sets the given stored columns of the rows whose key column equals key.</summary>
        private bool UpdateRows(SoftwareInformation item, string keyColumn, string key, IEnumerable<string> columns)
        {
            if (item == null)
            {
                return false;
            }
            string[] cols = columns.ToArray();
            string sql = "UPDATE " + ReleaseTable + " SET " + string.Join(", ", cols.Select((col, i) => col + " = @p" + i))
                + " WHERE " + keyColumn + " = @p" + cols.Length;
            object[] values = cols.Select(col => Value(item, col)).Concat(new object[] { key }).ToArray();
            return Use(false, c => Exec(c, sql, values) > 0);
        }

        /// <summary>The stored value of an item's property: strings as they are (null as ""), bools as 0/1.</summary>
        private static object Value(SoftwareInformation item, string column)
        {
            object value = Properties[Array.IndexOf(Columns, column)].GetValue(item, null);
            return value is bool ? (object)((bool)value ? 1L : 0L) : (value ?? "");
        }

        /// <summary>An item from a row of SelectSoftware.</summary>
        private static SoftwareInformation ToSoftware(IDataRecord record)
        {
            SoftwareInformation item = new SoftwareInformation();
            for (int i = 0; i < Properties.Length; i++)
            {
                object value = record.GetValue(i);
                Properties[i].SetValue(item, Properties[i].PropertyType == typeof(bool) ? (object)Flag(value) : Text(value), null);
            }
            return item;
        }

        /// <summary>A category from a row of SelectCategory; an empty name is shown as the category ID.</summary>
        private static SoftwareCategory ToCategory(IDataRecord r)
        {
            SoftwareCategory category = new SoftwareCategory
            {
                SMID = Text(r[0]),
                CategoryID = Text(r[1]),
                MainCategoryID = Text(r[2]),
                CategoryName = Text(r[3])
            };
            if (category.CategoryName.Length == 0)
            {
                category.CategoryName = category.CategoryID;
            }
            return category;
        }

        /// <summary>A localized name from a row of SelectName.</summary>
        private static SoftwareNameSummary ToName(IDataRecord r)
        {
            return new SoftwareNameSummary
            {
                SMID = Text(r[0]),
                ReleaseId = Text(r[1]),
                Language = Text(r[2]),
                Name = Text(r[3]),
                Summary = Text(r[4])
            };
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static bool Flag(object value)
        {
            string text = Text(value);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
