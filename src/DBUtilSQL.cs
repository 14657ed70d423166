using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PRIDETIX.Co.In.Infrastructure
{
    /// <summary>
    /// Parameters queued with AddParameter apply to the next call only. Every execute method copies
    /// them onto its command and clears the queue in finally, whether the call succeeds or not. The
    /// queue and mOutputParams are instance state, so one instance should not run two calls at
    /// once.
    /// </summary>
    public class DBUtilSQL
    {
        protected const int S_FAIL = 0;
        protected const int E_FAIL = 29999;

        /// <summary>
        /// Despite its name, this is not a constant. ExecuteProcedure returns it as its status, and
        /// the failure paths of other methods also set it.
        /// </summary>
        private int S_OK = 1;
        protected ArrayList mParametersCol;
        /// <summary>
        /// Nothing here ever clears this list. Each call that reads outputs inserts them at the
        /// front, ahead of the values from earlier calls.
        /// </summary>
        public ArrayList mOutputParams;

        /// <summary>
        /// Each DBUtilSQL gets its own Logger, and that Logger fixes its file name when it is
        /// constructed.
        /// </summary>
        Logger objLogger = new Logger();
        string strLogPath = string.Empty;

        public DBUtilSQL()
        {

            mParametersCol = new ArrayList();
            mOutputParams = new ArrayList();
            // An empty path makes Logger fall back to its LogPath setting.
            strLogPath = "";
        }

        /// <summary>
        /// <returns>Returns 1 on success, 0 on failure</returns>
        /// </summary>
        /// <param name="pProcedureName"></param>
        /// <param name="pConnectionString">DB connection string. This string should be taken from config file.</param>
        public int ExecuteProcedure(string pProcedureName, string pConnectionString)
        {
            // Sqlconnection object

            SqlConnection oConn;
            // The connection is built outside the try, so a malformed connection string throws to
            // the caller instead of returning 0.
            oConn = new SqlConnection(pConnectionString);
            // commandobject
            SqlCommand oCmd;


            // create a command object to get procedure name and connection property
            oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to Stored procedure
            oCmd.CommandType = CommandType.StoredProcedure;

            // The timeout is in seconds. When it runs out, the SqlException is logged and the
            // method returns 0.
            oCmd.CommandTimeout = 20;


            // copy the list of parameters from user defined collection object to command object
            foreach (SqlParameter objParam in mParametersCol)
            {
                // A SqlParameter can sit in only one parameter collection at a time. The Clear on
                // the command in finally detaches these parameters again.
                oCmd.Parameters.Add(objParam);
            }

            // a failure of an earlier call on this object does not carry over to this one
            S_OK = 1;

            try
            {


                // open our connection.
                oConn.Open();


                // execute the command
                oCmd.ExecuteNonQuery();

                // add the output parameter
                int iCount = 0;

                // Only Output parameters are copied; InputOutput and ReturnValue values are not.
                // They are read after ExecuteNonQuery because output values arrive only once the
                // command has finished.
                foreach (SqlParameter objParam in mParametersCol)
                {
                    if (objParam.Direction == ParameterDirection.Output)
                    {
                        // Inserting at iCount puts this call's outputs at indexes 0..n-1 and
                        // pushes older ones back. For example, a call returning "5" and "7" gives
                        // ["5","7"], and a later call returning "9" gives ["9","5","7"]. A
                        // database NULL arrives as DBNull, whose text is "".
                        mOutputParams.Insert(iCount, oCmd.Parameters[objParam.ParameterName].Value.ToString());
                        iCount++;
                    }
                }
            }
            catch (SqlException SqlExc)
            {
                S_OK = S_FAIL;
                // LogException rethrows its own write failures, so a failing log write makes this
                // method throw instead of returning 0.
                objLogger.LogException(strLogPath, SqlExc, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteProcedure()-->" + pProcedureName + SqlExc.Message);
            }
            catch (Exception e)
            {
                S_OK = S_FAIL;
                objLogger.LogException(strLogPath, e, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteProcedure()-->" + pProcedureName + e.Message);

            }
            finally
            {
                // Dispose other objects .
                mParametersCol.Clear();
                // Detaching the parameters lets the same objects be added to another command.
                oCmd.Parameters.Clear();
                oCmd.Dispose();

                // Close does not throw on a connection that never opened, so this also runs
                // cleanly after a failed Open.
                oConn.Close();
                oConn.Dispose();
            }

            // The result is 1 on success and 0 on any exception. That includes an exception raised
            // while reading outputs after the procedure has already run.
            return (S_OK);
        }

        //Method added to return output an integer value.
        //If approach used instread of "ExecuteProcedure()" does not help to return a integer
        public int ExecuteProcedurenGetScalar(string pProcedureName, string pConnectionString)
        {
            // Sqlconnection object

            SqlConnection oConn;
            oConn = new SqlConnection(pConnectionString);
            // commandobject
            SqlCommand oCmd;

            // ExecuteScalar gives null when there is no row, and null converts to 0. A DBNull or
            // non-numeric first value throws in the conversion, is logged, and leaves 0. Every
            // failure returns 0, so a failed call looks the same as a result of 0.
            int iRetValue = 0; //integer to hold output

            // create a command object to get procedure name and connection property
            oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to Stored procedure
            oCmd.CommandType = CommandType.StoredProcedure;

            oCmd.CommandTimeout = 20;


            //method expects 1 output param from the procedure
            // copy the list of parameters from user defined collection object to command object

            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            try
            {
                // open our connection.
                oConn.Open();

                //method execute the command and returns the first columns first integer value as a object
                iRetValue = Convert.ToInt32(oCmd.ExecuteScalar());

                // add the output parameter
                int iCount = 0;

                // Output values are collected only if the scalar conversion above succeeded.
                foreach (SqlParameter objParam in mParametersCol)
                {
                    if (objParam.Direction == ParameterDirection.Output)
                    {
                        mOutputParams.Insert(iCount, oCmd.Parameters[objParam.ParameterName].Value.ToString());
                        iCount++;
                    }
                }
            }
            catch (SqlException SqlExc)
            {
                // The error is only logged here; the caller sees just the 0 return.
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteProcedurenGetScalar()-->" + pProcedureName + SqlExc.Message);
            }
            catch (Exception e)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteProcedurenGetScalar()-->" + pProcedureName + e.Message);
                S_OK = S_FAIL;

            }
            finally
            {
                // Dispose other objects .
                mParametersCol.Clear();
                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();
            }

            return iRetValue;

        }

        /// <summary>
        /// This returns the mOutputParams list itself, not a copy, in the order described there.
        /// </summary>
        public ArrayList GetOutputParams()
        {
            return (mOutputParams);
        }

        public DataSet GetDataSet(string pProcedureName, string pConnectionString)
        {
            // Sqlconnection object
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);
            // The DataSet is returned even when Fill fails, so a failure shows only as missing or
            // partial tables and a log entry.
            DataSet dsData = new DataSet();

            // create command object with procedure name and connection property
            SqlCommand oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to stored procedure

            oCmd.CommandType = CommandType.StoredProcedure;

            // 720 seconds is 12 minutes, against 20 for ExecuteProcedure.
            oCmd.CommandTimeout = 720;
            // copy all the parameters from user defined collection to command object

            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            // data adapter to hold the return value of procedure
            SqlDataAdapter dsrReader = new SqlDataAdapter(oCmd);

            // Fill opens the closed connection itself and closes it again, which is why there is
            // no Open call here.
            try
            {
                // fill the dataset
                dsrReader.Fill(dsData);
            }
            catch (SqlException SqlExc)
            {

                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataSet()-->" + pProcedureName + SqlExc.Message);
            }
            catch (Exception e)
            {

                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataSet()-->" + pProcedureName + e.Message);
            }
            finally
            {
                // cleare parameter collection and dispose command and connection
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();

            }

            return (dsData);
        }

        public DataTable GetDataTable(string pProcedureName, string pConnectionString)
        {
            // Sqlconnection object
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);
            // Fill(DataTable) loads only the first result set; any further result sets are
            // dropped.
            DataTable dtData = new DataTable();

            // create command object with procedure name and connection property
            SqlCommand oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to stored procedure

            oCmd.CommandType = CommandType.StoredProcedure;

            oCmd.CommandTimeout = 720;
            // copy all the parameters from user defined collection to command object

            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            // data adapter to hold the return value of procedure
            SqlDataAdapter dsrReader = new SqlDataAdapter(oCmd);

            try
            {
                // fill the dataset
                dsrReader.Fill(dtData);
            }
            catch (SqlException SqlExc)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataTable()-->" + pProcedureName + SqlExc.Message);
            }
            catch (Exception e)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataTable()-->" + pProcedureName + e.Message);
            }
            finally
            {
                // cleare parameter collection and dispose command and connection
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();

            }

            return (dtData);

        }

        // Read Output Parameter
        public DataSet GetDataSetWithOutputParameter(string pProcedureName, string pConnectionString)
        {
            // Sqlconnection object
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);
            DataSet dsData = new DataSet();
            // create command object with procedure name and connection property
            SqlCommand oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to stored procedure

            oCmd.CommandType = CommandType.StoredProcedure;

            oCmd.CommandTimeout = 720;
            // copy all the parameters from user defined collection to command object

            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            // data adapter to hold the return value of procedure
            SqlDataAdapter dsrReader = new SqlDataAdapter(oCmd);

            try
            {
                // fill the dataset
                dsrReader.Fill(dsData);

                // add the output parameter
                int iCount = 0;

                // Output values are set only after every result set has been read, which Fill has
                // done by this point. That is why this loop comes after Fill.
                foreach (SqlParameter objParam in mParametersCol)
                {
                    if (objParam.Direction == ParameterDirection.Output)
                    {
                        mOutputParams.Insert(iCount, oCmd.Parameters[objParam.ParameterName].Value.ToString());
                        iCount++;
                    }
                }

            }
            catch (SqlException SqlExc)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataSetWithOutputParameter()-->" + pProcedureName + SqlExc.Message);
            }
            catch (Exception e)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataSetWithOutputParameter()-->" + pProcedureName + e.Message);
            }
            finally
            {
                // cleare parameter collection and dispose command and connection
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();

            }

            return (dsData);
        }

        // Execute UDF function and get DataSet
        public DataSet ExecuteUDFAndGetDataSet(string fnUDFName, string pConnectionString)
        {
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);
            DataSet dsData = new DataSet();

            // create command parameter
            SqlCommand oCmd = new SqlCommand(fnUDFName, oConn);
            oCmd.CommandType = CommandType.Text;
            // The name is pasted into the SQL text, not bound as a parameter, so it must pass
            // IsSafeObjectName before anything runs.
            oCmd.CommandText = "Select * from " + fnUDFName + "()";
            oCmd.CommandTimeout = 720;


            //Set the parameter if required
            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            // data adapter to hold the return value of procedure
            SqlDataAdapter dsrReader = new SqlDataAdapter(oCmd);

            try
            {
                // fill the dataset
                if (IsSafeObjectName(fnUDFName))
                {
                    dsrReader.Fill(dsData);
                }
                else
                {
                    objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteUDFAndGetDataSet()-->invalid function name " + fnUDFName);
                }

            }
            catch (SqlException SqlExc)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteUDFAndGetDataSet()-->" + fnUDFName + SqlExc.Message);
            }
            catch (Exception e)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->ExecuteUDFAndGetDataSet()-->" + fnUDFName + e.Message);
            }
            finally
            {
                // cleare parameter collection and dispose command and connection
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();
            }

            return (dsData);
        }

        // Execute UDF function and get output as an integer
        public int ExecuteUDFAndGetScalarValue(string fnUDFName, string pConnectionString)
        {
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);
            int iRetValue = 0; //integer to hold output

            // create command parameter
            SqlCommand oCmd = new SqlCommand(fnUDFName, oConn);
            oCmd.CommandType = CommandType.Text;
            // SQL Server needs a schema-qualified name, such as dbo.fnName, to call a scalar
            // function. IsSafeObjectName allows the dot.
            oCmd.CommandText = "Select " + fnUDFName + "()";
            oCmd.CommandTimeout = 20;

            //Set the parameter if required
            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            try
            {
                // Returning from inside try still runs finally, so the queued parameters are
                // cleared and the command is disposed.
                if (!IsSafeObjectName(fnUDFName))
                {
                    S_OK = S_FAIL;
                    return 0;
                }

                // open our connection.
                oConn.Open();

                //method execute the command and returns the first columns first integer value as a object
                iRetValue = Convert.ToInt32(oCmd.ExecuteScalar());

                // add the output parameter
                int iCount = 0;

                foreach (SqlParameter objParam in mParametersCol)
                {
                    if (objParam.Direction == ParameterDirection.Output)
                    {
                        mOutputParams.Insert(iCount, oCmd.Parameters[objParam.ParameterName].Value.ToString());
                        iCount++;
                    }
                }

            }
            catch (SqlException SqlExc)
            {
                // Unlike the other methods, this one lets SQL errors reach the caller, after
                // finally has cleared the parameters. Other exceptions are swallowed and give 0.
                S_OK = S_FAIL;
                iRetValue = 0;
                throw SqlExc;
            }
            catch (Exception)
            {
                S_OK = S_FAIL;
                iRetValue = 0;
            }
            finally
            {
                // cleare parameter collection and dispose command and connection
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();
            }

            return iRetValue;
        }

        private static bool IsSafeObjectName(string name)
        {
            // Only word characters (Unicode letters, digits, underscore), dots and square brackets
            // are allowed. "dbo.fnList" and "[dbo].[fnList]" pass. Anything with a space, quote,
            // semicolon, dash or parenthesis fails, and so does a null or empty name.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\w\.\[\]]+$");
        }

        public void AddParameter(string pName, SqlDbType pType, ParameterDirection pDirection,
                                    object pValue)
        {
            // If any setter throws, the parameter is silently left out, and the next call runs
            // without it.
            try
            {
                SqlParameter objParam = new SqlParameter();
                objParam.ParameterName = pName;
                objParam.SqlDbType = pType;
                objParam.Direction = pDirection;
                objParam.Value = pValue;

                mParametersCol.Add(objParam);

            }
            catch (Exception)
            {

            }


        }

        //Method added to overcome the size property of Stored procedure.
        //If size is not defined it defaults to the size of parameter.
        public void AddParameter(string pName, SqlDbType pType, ParameterDirection pDirection,
                                    object pValue, int size)
        {
            try
            {
                SqlParameter objParam = new SqlParameter();
                objParam.ParameterName = pName;
                objParam.SqlDbType = pType;
                objParam.Direction = pDirection;
                objParam.Value = pValue;
                // A negative size throws in the setter, and the empty catch drops the parameter.
                objParam.Size = size;
                mParametersCol.Add(objParam);
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// This overload sets no value and suits Output parameters. Variable-length types such as
        /// NVarChar need a Size when used as output, so use the overload with size for those.
        /// </summary>
        public void AddParameter(string pName, SqlDbType pType, ParameterDirection pDirection)
        {
            try
            {
                SqlParameter objParam = new SqlParameter();
                objParam.ParameterName = pName;
                objParam.SqlDbType = pType;
                objParam.Direction = pDirection;


                mParametersCol.Add(objParam);

            }
            catch (Exception)
            {

            }
        }

        public string nullToString(object objValue)
        {

            // objValue must be DBNull or a string. A null throws NullReferenceException here, and
            // any other type throws InvalidCastException in the cast below.
            if (objValue.Equals(System.DBNull.Value))
            {
                // object is null
                // store some default return value
                return ("");
            }
            else
            {
                return ((string)objValue);
            }
        }

        public object stringToNull(object objValue)
        {
            // check if the object is null

            if (objValue.Equals(""))
            {
                // object is empty
                // store a null value
                return (null);
            }
            else
            {
                return (objValue);
            }
        }

        /// <summary>
        /// This method calls the stored procedure and returns the first column of the first row as a string
        /// </summary>
        /// <param name="pProcedureName"></param>
        /// <param name="pConnectionString"></param>
        /// <returns></returns>
        public string GetDataReader(string pProcedureName, string pConnectionString)
        {
            // Sqlconnection object
            string Count = "";
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);

            // create command object with procedure name and connection property
            SqlCommand oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to stored procedure

            oCmd.CommandType = CommandType.StoredProcedure;

            oCmd.CommandTimeout = 90;
            // copy all the parameters from user defined collection to command object

            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            try
            {
                oConn.Open();

                // CloseConnection ties the connection's lifetime to the reader. The Dispose in
                // finally closes the connection either way.
                SqlDataReader dr = oCmd.ExecuteReader(CommandBehavior.CloseConnection);


                if (dr.HasRows)
                {
                    dr.Read();
                    Count = dr[0].ToString();
                }
                else
                {
                    Count = "0";
                }

            }
            catch (SqlException SqlExc)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataReader()-->" + pProcedureName + SqlExc.Message);
            }
            catch (Exception e)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetDataReader()-->" + pProcedureName + e.Message);
            }
            finally
            {
                // clear parameter collection and dispose command and connection
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
                oCmd.Dispose();

                oConn.Dispose();
            }

            // The result is "0" when there are no rows, and "" when the call fails or the first
            // cell is NULL.
            return Count;
        }


        /// <summary>
        /// This method will return the DataReader object for calling procedure with connection object.
        /// </summary>
        /// <param name="pProcedureName"></param>
        /// <param name="pConnectionString"></param>
        /// <returns></returns>
        public SqlDataReader GetReader(string pProcedureName, string pConnectionString)
        {
            SqlDataReader dr1 = null;

            // Sqlconnection object
            SqlConnection oConn;

            // create connection object using connection string
            oConn = new SqlConnection(pConnectionString);

            // create command object with procedure name and connection property
            SqlCommand oCmd = new SqlCommand(pProcedureName, oConn);

            // change type of command object to stored procedure

            oCmd.CommandType = CommandType.StoredProcedure;

            oCmd.CommandTimeout = 90;
            // copy all the parameters from user defined collection to command object

            foreach (SqlParameter objParam in mParametersCol)
            {
                oCmd.Parameters.Add(objParam);
            }

            try
            {
                oConn.Open();

                dr1 = oCmd.ExecuteReader(CommandBehavior.CloseConnection);

            }
            catch (SqlException SqlExc)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetReader()-->" + pProcedureName + SqlExc.Message);
                oConn.Dispose();
            }
            catch (Exception e)
            {
                objLogger.Log(strLogPath, "Infrastructure.Data--->DBUtilSQL.cs---->GetReader()-->" + pProcedureName + e.Message);
                oConn.Dispose();
            }
            finally
            {
                // clear parameter collection; the reader keeps the connection open
                mParametersCol.Clear();

                oCmd.Parameters.Clear();
            }


            return dr1;

        }

        /// <summary>
        /// This drops parameters queued by AddParameter without running anything; mOutputParams is
        /// left as it is.
        /// </summary>
        public void Dispose_Obj()
        {
            mParametersCol.Clear();
        }

        /// <summary>
        /// The list holds one T per row, in row order; an empty table gives an empty list.
        /// </summary>
        public List<T> ConvertDataTable<T>(DataTable dt)
        {
            List<T> data = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T item = GetItem<T>(row);
                data.Add(item);
            }
            return data;
        }

        public T GetItem<T>(DataRow dr)
        {
            Type temp = typeof(T);
            // T needs a public parameterless constructor, or this throws.
            T obj = Activator.CreateInstance<T>();

            foreach (DataColumn column in dr.Table.Columns)
            {
                foreach (PropertyInfo pro in temp.GetProperties())
                {
                    // Names must match exactly, including case. Columns without a property and
                    // properties without a column are skipped.
                    if (pro.Name == column.ColumnName)
                    {
                        object val = dr[column.ColumnName];
                        if (val == System.DBNull.Value)
                        {
                            val = null;
                        }
                        // The value is assigned without conversion, so the column type must fit
                        // the property type; a bigint column cannot fill an int property.
                        pro.SetValue(obj, val, null);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// The connection must already be open. Because of CloseConnection, closing the returned
        /// reader also closes the caller's connection.
        /// </summary>
        public static SqlDataReader ExecuteReader(string spName, SortedList<Int32, SqlParameter> paramList, SqlConnection connection)
        {
            SqlCommand sqlCommand = new SqlCommand();
            try
            {
                sqlCommand.Connection = connection;
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = spName;
                // A timeout of 0 means no time limit.
                sqlCommand.CommandTimeout = 0;

                if (paramList != null)
                {
                    // SortedList.Values is ordered by key, so parameters are added in ascending
                    // key order, whatever order they were inserted in.
                    for (int i = 0; i < paramList.Count; i++)
                    {
                        sqlCommand.Parameters.Add(paramList.Values[i]);
                    }
                }
                SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                // This detaches the caller's SqlParameter objects so they can be reused on another
                // command.
                sqlCommand.Parameters.Clear();
                return reader;
            }
            catch (Exception)
            {
                throw;
            }
        }


    }
}
