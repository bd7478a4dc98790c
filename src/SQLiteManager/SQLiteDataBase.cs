using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;

namespace SQLiteManager
{
    /// <summary>
    /// Thin wrapper over the agent's SQLite file. Every call opens and closes its own connection;
    /// an instance holds only the connection string.
    /// </summary>
    class SQLiteDataBase
    {
        string dbConnection;

        public SQLiteDataBase()
        {
            // Example: C:\Windows\System32 becomes C:\Windows, so the file is
            // C:\Windows\details.s3db. Under Mono SystemDirectory is empty, so the file is
            // details.s3db in the working folder.
            string path = System.Environment.SystemDirectory;
            string dbPath = path.Length == 0 ? "details.s3db" : path.Substring(0, path.LastIndexOf('\\')) + "\\details.s3db";
            dbConnection = "Data Source= " + dbPath;
        }


        /// <summary>
        /// This function fills the tables of the SQLite DataBase - details.s3db with their default values
        /// </summary> 
        /// <returns> Boolean value represents whether the process has been done successfully or not. </returns>
        public bool PopulateDefaultTableValues()
        {
            // Seeds one agent row, three API rows and one policy row, so run it only after
            // Initialize. ADSAgentDetails and ADSProductAPIs key on their id, so a second run
            // collides with the existing rows.
            bool isdone = false;

            Dictionary<string, string> agentDUC = new Dictionary<string, string>();
            Dictionary<string, string> apiDUC1 = new Dictionary<string, string>();
            Dictionary<string, string> apiDUC2 = new Dictionary<string, string>();
            Dictionary<string, string> apiDUC3 = new Dictionary<string, string>();
            Dictionary<string, string> pwdPolDUC = new Dictionary<string, string>();

            agentDUC.Add("AGENT_ID", "1");
            agentDUC.Add("NUM_MSG_TO_READ", "15");
            agentDUC.Add("PRODUCT_RECONNECT_TIME", "30000");
            // "NULL" is the four-letter text, not SQL NULL. ClearKey writes the same text, so
            // readers must compare against it.
            agentDUC.Add("ENCRYPTION_SALT", "NULL");
            agentDUC.Add("ENCRYPTION_TYPE", "NULL");
            agentDUC.Add("INSTALL_DIR", "NULL");

            apiDUC1.Add("API_ID", "1");
            apiDUC1.Add("API_NAME", "passwordsync");
            apiDUC1.Add("API_URL", "RestAPI/PMAgent/PasswordSync");
            apiDUC1.Add("MTCALL_NAME", "operation");
            apiDUC1.Add("MTCALL_VALUE", "passwordSync");

            apiDUC2.Add("API_ID", "2");
            apiDUC2.Add("API_NAME", "getchangestatus");
            apiDUC2.Add("API_URL", "RestAPI/PMAgent/InitializeAgent");
            apiDUC2.Add("MTCALL_NAME", "operation");
            apiDUC2.Add("MTCALL_VALUE", "getChangeStatus");

            // Shares its URL with API 2; the two differ only by MTCALL_VALUE.
            apiDUC3.Add("API_ID", "3");
            apiDUC3.Add("API_NAME", "initializeagent");
            apiDUC3.Add("API_URL", "RestAPI/PMAgent/InitializeAgent");
            apiDUC3.Add("MTCALL_NAME", "operation");
            apiDUC3.Add("MTCALL_VALUE", "getHashCode");

            pwdPolDUC.Add("IS_PWDPOL_ENABLED", "N");
            pwdPolDUC.Add("BREACHED_PWD_ENABLED", "N");
            try
            {
                // Insert reports failure through its return value rather than throwing. Every
                // insert runs, and any failure makes the result false.
                isdone = Insert("ADSAgentDetails", agentDUC)
                    & Insert("ADSProductAPIs", apiDUC1)
                    & Insert("ADSProductAPIs", apiDUC2)
                    & Insert("ADSProductAPIs", apiDUC3)
                    & Insert("ADSPasswordPolicy", pwdPolDUC);
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message);
            }
            return isdone;
        }

        public void ClearDB()
        {
            // Tables are dropped, not recreated. Call Initialize before any further read or write.
            this.ExecuteNonQuery("DROP table IF EXISTS ADSProductAPIs");
            this.ExecuteNonQuery("DROP table IF EXISTS ADSProductDetails");
            this.ExecuteNonQuery("DROP table IF EXISTS ADSAgentDetails");
            this.ExecuteNonQuery("DROP table IF EXISTS ADSPasswordPolicy");
        }

        public void AddInstallDir(String path)
        {
            try
            {
                // There is no WHERE clause, so every row gets the path. After
                // PopulateDefaultTableValues the table holds a single agent row.
                this.ExecuteNonQuery("UPDATE ADSAgentDetails set INSTALL_DIR=@path", new SQLiteParameter[] { new SQLiteParameter("@path", path) });
            }
            catch (Exception ignored)
            {
            }
        }


        /// <summary>
        /// This function refreshes the ADSProductDetails table based on the new HOST,PORT and PROTOCOL values
        /// </summary> 
        /// <param name="HOST">New host provided by the admin</param>
        /// <param name="PORT">New port provided by the admin</param>
        /// <param name="PROTOCOL">New protocol provided by the admin</param>
        /// <returns>void</returns>
        

        public void RefreshDB(String host, String port, String protocol)
        {
            // Keeps ADSProductDetails at one row. The DELETE sits outside the try, so its failure
            // reaches the caller. A failed insert is swallowed and leaves the table empty.
            this.ExecuteNonQuery("DELETE FROM ADSProductDetails");

            Dictionary<string, string> productDUC = new Dictionary<string, string>();
            productDUC.Add("HOST", host);
            productDUC.Add("PORT", port);
            productDUC.Add("PROTOCOL", protocol);
            productDUC.Add("CONTEXT", "NULL");

            try
            {
                this.Insert("ADSProductDetails", productDUC);
            }
            catch (Exception ignored)
            {
            }
        }

        /// <summary>
        /// This function initializes the Sync Utility SQLite DataBase - details.s3db
        /// </summary> 
        /// <returns> Boolean value represents whether the process has been done successfully or not. </returns>
        public bool Initialize()
        {
            // Returns false on a SQLiteException. Other exceptions reach the caller after the
            // connection is closed.
            bool isdone = false;
            
            SQLiteConnection cnn = new SQLiteConnection(dbConnection);
            cnn.Open();
            try
            {
                try
                {
                    // Dropping first discards all stored settings, keys and policy flags, so the
                    // IF NOT EXISTS clauses always create fresh tables. Follow with
                    // PopulateDefaultTableValues to restore the rows.
                    this.ExecuteNonQuery("DROP table IF EXISTS ADSAgentDetails");
                    this.ExecuteNonQuery("DROP table IF EXISTS ADSProductDetails");
                    this.ExecuteNonQuery("DROP table IF EXISTS ADSProductAPIs");
                    this.ExecuteNonQuery("DROP table IF EXISTS ADSPasswordPolicy");

                    String sql = "create table IF NOT EXISTS ADSAgentDetails (AGENT_ID varchar(2)  NOT NULL PRIMARY KEY,NUM_MSG_TO_READ varchar(4),PRODUCT_RECONNECT_TIME varchar(5),ENCRYPTION_SALT varchar(40),ENCRYPTION_TYPE varchar(10),INSTALL_DIR varchar(256))";
                    this.ExecuteNonQuery(sql);

                    sql = "create table IF NOT EXISTS ADSProductDetails (PROTOCOL varchar(5),HOST varchar(15),PORT varchar(5),CONTEXT varchar(20))";
                    this.ExecuteNonQuery(sql);

                    sql = "create table IF NOT EXISTS ADSProductAPIs (API_ID varchar(4) NOT NULL PRIMARY KEY,API_NAME varchar(20),API_URL varchar(40),MTCALL_NAME varchar(20),MTCALL_VALUE varchar(20))";
                    this.ExecuteNonQuery(sql);

                    sql = "create table IF NOT EXISTS ADSPasswordPolicy (IS_PWDPOL_ENABLED BOOLEAN NOT NULL,BREACHED_PWD_ENABLED BOOLEAN NOT NULL)";
                    this.ExecuteNonQuery(sql);
                    isdone = true;
                }
                catch (SQLiteException e)
                {
                }
            }
            finally
            {
                cnn.Close();
            }
            
            
            return isdone;

        }

        /// <summary>
        /// An extended function over ExecuteNonQuery function to handle SELECT statements
        /// </summary>               
        /// <param name="query">The query to be executed</param>
        /// <returns>The column names and values of the result</returns>
        ///

        public Dictionary<string, string> ExecuteQuery(string query)
        {
            return ExecuteQuery(query, new SQLiteParameter[0]);
        }

        private Dictionary<string, string> ExecuteQuery(string query, SQLiteParameter[] parameters)
        {
            SQLiteConnection cnn = new SQLiteConnection(dbConnection);
            Dictionary<string, string> rowValue = new Dictionary<string, string>();
            try
            {
                cnn.Open();
                SQLiteCommand mycommand = new SQLiteCommand(cnn);
                mycommand.CommandText = query;
                mycommand.Parameters.AddRange(parameters);
                SQLiteDataReader reader = mycommand.ExecuteReader();
                // The result holds the first row only: i is not reset per row, so later rows add
                // no columns. A table with no rows yields an empty dictionary.
                int i = 0;
                while (reader.Read())
                {
                    for (int n = reader.FieldCount; i < n; i++)
                    {
                        rowValue.Add(reader.GetName(i), reader.GetString(i));
                    }
                }
                reader.Close();
                cnn.Close();
                return rowValue;
            }
            catch (Exception e)
            {
                // Any failure returns null rather than throwing, so callers must test for null.
                Console.WriteLine("In catch" + e.Message);
                return null;
            }
            finally
            {
                cnn.Close();
            }
        }

        /// <summary>
        /// This function sets the parameters and executes the SQL 
        /// </summary>
        /// <param name="sql">The sql string to be executed.</param>
        /// <returns>The number of rows modified</returns>
        /// 

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, new SQLiteParameter[0]);
        }

        /// <summary>
        /// There is no catch, so SQL errors propagate to the caller.
        /// </summary>
        private int ExecuteNonQuery(string sql, SQLiteParameter[] parameters)
        {
            SQLiteConnection cnn = new SQLiteConnection(dbConnection);
            cnn.Open();
            SQLiteCommand mycommand = new SQLiteCommand(cnn);
            mycommand.CommandText = sql;
            mycommand.Parameters.AddRange(parameters);
            int rowsUpdated;
            try
            {
                rowsUpdated = mycommand.ExecuteNonQuery();
            }
            finally
            {
                cnn.Close();
            }
            return rowsUpdated;
        }


        /// <summary>
        /// This function sets the parameters and executes the SQL to return a scalar value
        /// </summary>
        /// <param name="sql">The command text</param>
        /// <returns>String containing the value</returns>
        /// 

        public String ExecuteScalar(string sql)
        {
            SQLiteConnection cnn = new SQLiteConnection(dbConnection);
            cnn.Open();
            SQLiteCommand mycommand = new SQLiteCommand(cnn);
            mycommand.CommandText = sql;
            object value;
            try
            {
                value = mycommand.ExecuteScalar();
            }
            finally
            {
                cnn.Close();
            }
            // No row gives null, and a SQL NULL gives DBNull, whose ToString is empty. Both come
            // back as "".
            if (value != null)
            {
                return value.ToString();
            }
            return "";
        }

        /// <summary>
        /// A function to update a Table
        /// </summary> 
        /// <param name="tableName">The table to be updated</param>
        /// <param name="data">The key-value rows to be updated</param>
        /// <param name="where">The where clause for the updation process</param>
        /// <returns>Boolean value based on the result of the execution of the query</returns>
        public bool Update(String tableName, Dictionary<String, String> data, String where)
        {
            String vals = "";
            Boolean returnCode = true;
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // Example: {HOST:"a", PORT:"b"} builds " HOST = @p0, PORT = @p1" once the trailing
            // comma is cut. Empty data leaves the SET list empty, so the statement fails and false
            // is returned. Values must be non-null, because ToString on null throws before the
            // try.
            if (data.Count >= 1)
            {
                foreach (KeyValuePair<String, String> val in data)
                {
                    String name = "@p" + parameters.Count;
                    vals += String.Format(" {0} = {1},", val.Key, name);
                    parameters.Add(new SQLiteParameter(name, val.Value.ToString()));
                }
                vals = vals.Substring(0, vals.Length - 1);
            }
            try
            {
                // The table name and where clause are spliced into the text; only the values are
                // bound as parameters.
                this.ExecuteNonQuery(String.Format("update {0} set {1} where {2};", tableName, vals, where), parameters.ToArray());
            }
            catch
            {
                returnCode = false;
            }
            return returnCode;
        }

        /// <summary>
        /// A function to delete a row in a Table
        /// </summary> 
        /// <param name="tableName">The table to be updated</param>
        /// <param name="where">The where clause for the updation process</param>
        /// <returns>Boolean value based on the result of the execution of the query</returns>
        public bool Delete(String tableName, String where)
        {
            Boolean returnCode = true;
            try
            {
                this.ExecuteNonQuery(String.Format("delete from {0} where {1};", tableName, where));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                returnCode = false;
            }
            return returnCode;
        }

        /// <summary>
        /// A function to Insert a row into a Table
        /// </summary> 
        /// <param name="tableName">The table to be updated</param>
        /// <param name="data">The key-value rows to be inserted</param>
        /// <returns>Boolean value based on the result of the execution of the query</returns>
        public bool Insert(String tableName, Dictionary<String, String> data)
        {
            // Columns and parameter names come from one pass over data, so they stay in step.
            // {HOST, PORT} gives "insert into T( HOST, PORT) values( @p0, @p1);". Null values are
            // stored as "".
            String columns = "";
            String values = "";
            Boolean returnCode = true;
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            foreach (KeyValuePair<String, String> val in data)
            {
                String name = "@p" + parameters.Count;
                columns += String.Format(" {0},", val.Key);
                values += String.Format(" {0},", name);
                parameters.Add(new SQLiteParameter(name, val.Value ?? ""));
            }
            // Empty data makes Substring(0, -1) throw here, outside the try, so the exception
            // reaches the caller.
            columns = columns.Substring(0, columns.Length - 1);
            values = values.Substring(0, values.Length - 1);
            try
            {
                this.ExecuteNonQuery(String.Format("insert into {0}({1}) values({2});", tableName, columns, values), parameters.ToArray());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                returnCode = false;
            }
            return returnCode;
        }

        /// <summary>
        /// This function gets the details about API's like API_NAME, API_URL etc.
        /// </summary> 
        /// <returns>Dictionary<string, string></returns>
        /// 

        public static Dictionary<string, string> GetAPIDetails(String apiName)
        {
            Dictionary<string, string> row = new Dictionary<String, String>();
            SQLiteDataBase objSQD = new SQLiteDataBase();
            try
            {
                // ExecuteQuery swallows its own errors and returns null, so the caller may receive
                // null rather than an empty dictionary.
                row = objSQD.ExecuteQuery("select * from ADSProductAPIs where API_NAME=@apiName", new SQLiteParameter[] { new SQLiteParameter("@apiName", apiName) });
                return row;
            }
            catch (Exception e)
            {
            }
            return row;
        }

        /// <summary>
        /// This function gets the details about agent like AGENT_ID, NUM_MSG_TO_READ etc.
        /// </summary> 
        /// <returns>Dictionary<string, string></returns>
        /// 


        public static Dictionary<string, string> GetAgentDetails()
        {
            Dictionary<string, string> row = new Dictionary<String, String>();
            SQLiteDataBase objSQD = new SQLiteDataBase();
            try
            {
                row = objSQD.ExecuteQuery("select * from ADSAgentDetails");
                return row;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return row;
        }

        /// <summary>
        /// This function returns the install dir from the sqlite database
        /// </summary> 
        /// <returns>string containing the install directory</returns>
        ///
        public string GetInstallDir()
        {
            try
            {
                SQLiteDataBase objSQD = new SQLiteDataBase();
                String installDir;
                // A null query result throws here and is caught, while a missing column leaves
                // installDir null. Either way callers get null.
                objSQD.ExecuteQuery("Select * from ADSAgentDetails").TryGetValue("INSTALL_DIR", out installDir);
                return installDir;
            }
            catch (Exception ignored)
            {
            }
            return null;
        }

        /// <summary>
        /// This function gets the details about product like HOST, PORT and PROTOCOL
        /// </summary> 
        /// <returns>Dictionary<string, string></returns>
        /// 


        public static Dictionary<string, string> GetProductDetails()
        {
            // There is no catch, and this returns null when the query fails.
            SQLiteDataBase objSQD = new SQLiteDataBase();
            Dictionary<string, string> row = objSQD.ExecuteQuery("Select * from ADSProductDetails");
            return row;
        }

        /// <summary>
        /// Retrieves the encrypted key
        /// </summary>
        /// <returns> String the encrypted key</returns>
        /// 
        public static String GetEncryptedKey()
        {
            SQLiteDataBase obj = new SQLiteDataBase();
            String encryptedkey = null;
            // AGENT_ID is text. SQLite applies the column's text affinity to the literal 1, so the
            // row holding '1' matches. A null query result throws NullReferenceException to the
            // caller.
            obj.ExecuteQuery("select * from ADSAgentDetails where AGENT_ID=1").TryGetValue("ENCRYPTION_SALT", out encryptedkey);
            return encryptedkey;
        }

        public void ClearKey()
        {
            this.ExecuteNonQuery("UPDATE ADSAgentDetails set ENCRYPTION_SALT='NULL' , ENCRYPTION_TYPE='NULL' where AGENT_ID=1;");
        }
           

        /// <summary>
        /// Changes the encrypted key 
        /// </summary>
        /// <param name="String"> String the encrypted key</param>
        /// <returns> Boolean value, false when the update failed</returns>
        /// 
        public static bool PutEncryptedKey(String key, String type)
        {
            try
            {
                SQLiteDataBase obj = new SQLiteDataBase();
                // A null key or type is stored as "", unlike the "NULL" text ClearKey writes.
                obj.ExecuteNonQuery("UPDATE ADSAgentDetails set ENCRYPTION_SALT=@key , ENCRYPTION_TYPE=@type where AGENT_ID=1;",
                    new SQLiteParameter[] { new SQLiteParameter("@key", key ?? ""), new SQLiteParameter("@type", type ?? "") });
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Changes the password enabled attributes in the DB
        /// </summary>
        /// <param name="String"> feature,String isEnabled</param>
        /// <returns> void</returns>
        /// 
        public static void PutPwdEnabledAttrib(String feature, String isEnabled)
        {
            try
            {
                SQLiteDataBase obj = new SQLiteDataBase();
                // A column name can't be a parameter, so feature is spliced in and must name a
                // column of ADSPasswordPolicy. There is no WHERE clause, so every row is set.
                obj.ExecuteNonQuery("update ADSPasswordPolicy set " + feature + " = @isEnabled;",
                    new SQLiteParameter[] { new SQLiteParameter("@isEnabled", isEnabled ?? "") });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

}
