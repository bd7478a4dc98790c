using System;
using System.Collections.Generic;
using System.IO;
using SQLiteManager;
using Xunit;

namespace PasswordManagerTrayApp.Tests
{
    public class SQLiteDataBaseTests
    {
        [Fact]
        public void Setup_StoresTheDefaultRowsAndInstallDir()
        {
            // The installer makes the new folder current, so a new SQLiteDataBase opens the
            // details.s3db checked below.
            string folder = Agent.Install(null);
            SQLiteDataBase db = new SQLiteDataBase();

            Assert.True(File.Exists(Path.Combine(folder, "details.s3db")));
            Assert.Equal("15", SQLiteDataBase.GetAgentDetails()["NUM_MSG_TO_READ"]);
            Assert.Equal("getChangeStatus", SQLiteDataBase.GetAPIDetails("getchangestatus")["MTCALL_VALUE"]);
            Assert.Equal("getHashCode", SQLiteDataBase.GetAPIDetails("initializeagent")["MTCALL_VALUE"]);
            Assert.Equal("N", db.ExecuteQuery("select * from ADSPasswordPolicy")["BREACHED_PWD_ENABLED"]);
            // The installer stores the folder with a trailing separator.
            Assert.Equal(folder + Path.DirectorySeparatorChar, db.GetInstallDir());

            // Initialize starts again from empty tables.
            db.RefreshDB("host", "1", "HTTP");
            Assert.True(db.Initialize());
            Assert.Equal("0", db.ExecuteScalar("select count(*) from ADSProductDetails"));

            db.ClearDB();
            // After ClearDB no install folder is found, and GetInstallDir gives null rather than
            // throwing.
            Assert.Null(db.GetInstallDir());
        }

        [Fact]
        public void RefreshDB_KeepsOneRow()
        {
            Agent.Install(null);
            SQLiteDataBase db = new SQLiteDataBase();

            db.RefreshDB("first", "1", "HTTP");
            // The second call replaces the first row instead of adding one, so every field comes
            // from "second".
            db.RefreshDB("second", "2", "HTTPS");

            Assert.Equal("1", db.ExecuteScalar("select count(*) from ADSProductDetails"));
            Dictionary<string, string> details = SQLiteDataBase.GetProductDetails();
            Assert.Equal("second", details["HOST"]);
            Assert.Equal("2", details["PORT"]);
            Assert.Equal("HTTPS", details["PROTOCOL"]);
        }

        [Fact]
        public void Key_RoundTrip_ClearKeyWritesNullText_FailedPutGivesFalse()
        {
            Agent.Install(null);
            // Installing without a key leaves the text "NULL", not a null reference.
            Assert.Equal("NULL", SQLiteDataBase.GetEncryptedKey());

            Assert.True(SQLiteDataBase.PutEncryptedKey("secret", "hmacsha1"));
            Assert.Equal("secret", SQLiteDataBase.GetEncryptedKey());

            // ClearKey writes the text "NULL" into both the key and ENCRYPTION_TYPE.
            new SQLiteDataBase().ClearKey();
            Assert.Equal("NULL", SQLiteDataBase.GetEncryptedKey());
            Assert.Equal("NULL", SQLiteDataBase.GetAgentDetails()["ENCRYPTION_TYPE"]);

            // Once the tables are cleared, PutEncryptedKey reports the failure as false.
            new SQLiteDataBase().ClearDB();
            Assert.False(SQLiteDataBase.PutEncryptedKey("secret", "hmacsha1"));
        }

        [Fact]
        public void ExecuteQuery_GivesTheFirstRowOnly_AndNullOnABadQuery()
        {
            Agent.Install(null);
            SQLiteDataBase db = new SQLiteDataBase();
            db.Insert("ADSProductDetails", new Dictionary<string, string> { { "HOST", "first" }, { "PORT", "1" } });
            db.Insert("ADSProductDetails", new Dictionary<string, string> { { "HOST", "second" }, { "PORT", "2" } });

            // Ordering by PORT makes "first" the first row. The Count of 2 counts that row's
            // columns, HOST and PORT, and not rows.
            Dictionary<string, string> row = db.ExecuteQuery("select HOST, PORT from ADSProductDetails order by PORT");

            Assert.Equal(2, row.Count);
            Assert.Equal("first", row["HOST"]);
            // A query on a missing table gives null instead of throwing.
            Assert.Null(db.ExecuteQuery("select * from NoSuchTable"));
        }

        [Fact]
        public void InsertUpdateDelete_ReportBadSql()
        {
            Agent.Install(null);
            SQLiteDataBase db = new SQLiteDataBase();

            // An empty column set throws, while a missing table gives false.
            Assert.Throws<ArgumentOutOfRangeException>(() => db.Insert("ADSProductDetails", new Dictionary<string, string>()));
            Assert.False(db.Insert("NoSuchTable", new Dictionary<string, string> { { "HOST", "h" } }));

            // The where text is put in as given; "1=1" matches every row.
            Assert.True(db.Update("ADSPasswordPolicy", new Dictionary<string, string> { { "IS_PWDPOL_ENABLED", "Y" } }, "1=1"));
            Assert.Equal("Y", db.ExecuteQuery("select * from ADSPasswordPolicy")["IS_PWDPOL_ENABLED"]);
            // An empty column set gives false here, unlike Insert.
            Assert.False(db.Update("ADSPasswordPolicy", new Dictionary<string, string>(), "1=1"));
            Assert.False(db.Update("ADSPasswordPolicy", new Dictionary<string, string> { { "IS_PWDPOL_ENABLED", "N" } }, "NoSuchColumn=1"));

            // "1=1" deletes every row, so the count reads back as "0".
            Assert.True(db.Delete("ADSPasswordPolicy", "1=1"));
            Assert.Equal("0", db.ExecuteScalar("select count(*) from ADSPasswordPolicy"));
            Assert.False(db.Delete("NoSuchTable", "1=1"));
        }
    }
}
