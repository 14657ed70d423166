/*
 * Exercises DBUtilSQL end to end: procedures with input and output parameters, the scalar helpers,
 * readers, data sets, user-defined functions, the DataTable-to-object mapping and the small
 * conversion helpers. All tests share one connection string and one vendor table. Tests that need
 * a row therefore insert their own through InsertVendor and find it again by the returned Id,
 * rather than counting on what the table holds. Several tests reuse one DBUtilSQL object across
 * calls, to check that the parameters or the failure of one call do not reach the next. Failures
 * that DBUtilSQL logs instead of throwing are checked through LoggerTests.LogText.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace PRIDETIX.Co.In.Infrastructure.Tests
{
    /// <summary>
    /// The property names match the four columns that GetDataSet_ReturnsRowsAndColumns expects
    /// usp_GetVendors to return, which is what ConvertDataTable_MapsColumnsAndNulls relies on.
    /// </summary>
    public class Vendor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Emailid { get; set; }
        public string Password { get; set; }
    }

    // Through DBUtilSQL against the SQL Server stand-in (stubs/SqlServer) and example/schema.sql.
    public class DataTests
    {
        /// <summary>
        /// Read once from the PRIDETIX entry of App.config and shared by every test.
        /// </summary>
        static readonly string strConn = ConfigurationManager.ConnectionStrings["PRIDETIX"].ConnectionString;

        // A DBUtilSQL holding usp_InsertVendor's input parameters.
        static DBUtilSQL VendorParameters(string pName, object pPassword)
        {
            DBUtilSQL objDB = new DBUtilSQL();
            objDB.AddParameter("@Name", SqlDbType.NVarChar, ParameterDirection.Input, pName);
            objDB.AddParameter("@Emailid", SqlDbType.VarChar, ParameterDirection.Input, pName + "@vendor.example", 100);
            // The password is taken as object, so that ConvertDataTable_MapsColumnsAndNulls can
            // pass DBNull.Value; unlike @Emailid, it is given no size.
            objDB.AddParameter("@Password", SqlDbType.NVarChar, ParameterDirection.Input, pPassword);
            return objDB;
        }

        // The three AddParameter forms, ExecuteProcedure and GetOutputParams: the new vendor's Id.
        static int InsertVendor(string pName, object pPassword)
        {
            DBUtilSQL objDB = VendorParameters(pName, pPassword);
            // This is added after the three inputs and is the only output parameter, so
            // GetOutputParams()[0] holds the new Id.
            objDB.AddParameter("@Id", SqlDbType.Int, ParameterDirection.Output);
            // ExecuteProcedure is expected to return 1 on success; anything else fails whichever
            // test called this helper.
            Assert.Equal(1, objDB.ExecuteProcedure("usp_InsertVendor", strConn));
            return Convert.ToInt32(objDB.GetOutputParams()[0]);
        }

        static DataRow VendorRow(DataTable dtVendors, int pId)
        {
            // The lookup goes by Id because rows from earlier tests and runs stay in the table.
            // Single fails the test if the Id is absent or appears twice.
            return dtVendors.Rows.Cast<DataRow>().Single(r => (int)r["Id"] == pId);
        }

        [Fact]
        public void ExecuteProcedure_InsertsAndReturnsOutput()
        {
            // A fresh Guid keeps the name unique, so the asserted row cannot be one left behind by
            // another run.
            string strName = "Vendor " + Guid.NewGuid();
            int iId = InsertVendor(strName, "pw");

            DataRow objRow = VendorRow(new DBUtilSQL().GetDataTable("usp_GetVendors", strConn), iId);
            Assert.Equal(strName, objRow["Name"]);
            Assert.Equal(strName + "@vendor.example", objRow["Emailid"]);
        }

        [Fact]
        public void ExecuteProcedure_UnknownProcedure_Returns0AndLogsSqlException()
        {
            string strProc = "usp_Missing" + Guid.NewGuid().ToString("N");
            DBUtilSQL objDB = new DBUtilSQL();
            // ExecuteProcedure reports the unknown procedure by returning 0, not by throwing, so
            // its SqlException is checked in the log instead.
            Assert.Equal(0, objDB.ExecuteProcedure(strProc, strConn));
            Assert.Contains("Exception Type: System.Data.SqlClient.SqlException", LoggerTests.LogText());
            Assert.Contains("ExecuteProcedure()-->" + strProc, LoggerTests.LogText());

            // the failure does not carry over to the next call on the same object
            Assert.Equal(1, objDB.ExecuteProcedure("usp_GetVendorCount", strConn));
        }

        [Fact]
        public void ScalarForms_ReturnTheCount()
        {
            InsertVendor("Count", "pw");
            int iCount = new DBUtilSQL().GetDataTable("usp_GetVendors", strConn).Rows.Count;

            // The procedure, the function and GetDataReader must all agree with the row count;
            // GetDataReader hands its value back as a string, hence the ToString.
            Assert.Equal(iCount, new DBUtilSQL().ExecuteProcedurenGetScalar("usp_GetVendorCount", strConn));
            Assert.Equal(iCount, new DBUtilSQL().ExecuteUDFAndGetScalarValue("fn_GetVendorCount", strConn));
            Assert.Equal(iCount.ToString(), new DBUtilSQL().GetDataReader("usp_GetVendorCount", strConn));

            // GetDataReader with parameters leaves none behind for the next call on the same object
            DBUtilSQL objDB = VendorParameters("Count", "pw");
            // A first value other than "0" shows that the insert ran. The next call then succeeds
            // with iCount + 1, which it could not do if the three insert parameters were still
            // attached.
            Assert.NotEqual("0", objDB.GetDataReader("usp_InsertVendor", strConn));
            Assert.Equal(iCount + 1, objDB.ExecuteProcedurenGetScalar("usp_GetVendorCount", strConn));
        }

        [Fact]
        public void GetDataSet_ReturnsRowsAndColumns()
        {
            int iId = InsertVendor("DataSet", "pw");
            DataTable dtVendors = new DBUtilSQL().GetDataSet("usp_GetVendors", strConn).Tables[0];

            Assert.Equal(new[] { "Id", "Name", "Emailid", "Password" }, dtVendors.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("DataSet", VendorRow(dtVendors, iId)["Name"]);
        }

        [Fact]
        public void GetDataSetWithOutputParameter_ReturnsRowsAndOutput()
        {
            InsertVendor("Total", "pw");
            DBUtilSQL objDB = new DBUtilSQL();
            objDB.AddParameter("@Total", SqlDbType.Int, ParameterDirection.Output);
            DataSet dsVendors = objDB.GetDataSetWithOutputParameter("usp_GetVendorsWithTotal", strConn);

            // GetOutputParams is expected to give this output value as a string, so it is compared
            // with the row count's text; the insert beforehand makes sure at least one row exists.
            Assert.Equal(dsVendors.Tables[0].Rows.Count.ToString(), objDB.GetOutputParams()[0]);
        }

        [Fact]
        public void ExecuteUDFAndGetDataSet_ReturnsFunctionRows()
        {
            int iId = InsertVendor("Udf", "pw");
            Assert.Equal("Udf", VendorRow(new DBUtilSQL().ExecuteUDFAndGetDataSet("fn_GetVendors", strConn).Tables[0], iId)["Name"]);
        }

        [Fact]
        public void UDF_UnsafeName_IsNotSent()
        {
            string strName = "fn_GetVendors() --" + Guid.NewGuid();
            // A name carrying anything beyond the function name is refused before any SQL is sent:
            // the data set comes back with no tables, and the refusal is logged.
            Assert.Empty(new DBUtilSQL().ExecuteUDFAndGetDataSet(strName, strConn).Tables);
            Assert.Contains("invalid function name " + strName, LoggerTests.LogText());
            // The scalar form refuses such a name as well and gives 0.
            Assert.Equal(0, new DBUtilSQL().ExecuteUDFAndGetScalarValue("fn_GetVendorCount() --", strConn));
        }

        [Fact]
        public void Readers_StreamTheRows()
        {
            int iId = InsertVendor("Reader", "pw");
            // GetReader with parameters leaves none behind for the next call on the same object
            DBUtilSQL objDB = VendorParameters("Reader", "pw");
            // The insert procedure returns a row, so Read succeeds; the second GetReader on the
            // same object then runs without the insert's parameters.
            using (SqlDataReader dr = objDB.GetReader("usp_InsertVendor", strConn))
                Assert.True(dr.Read());
            using (SqlDataReader dr = objDB.GetReader("usp_GetVendors", strConn))
            {
                bool bFound = false;
                while (dr.Read())
                    bFound |= (int)dr["Id"] == iId && (string)dr["Name"] == "Reader";
                Assert.True(bFound);
            }

            SqlConnection oConn = new SqlConnection(strConn);
            oConn.Open();
            // Keys are added as 1, 0, 2; the SortedList keeps its entries ordered by key, not by
            // the order of adding.
            SortedList<Int32, SqlParameter> objParams = new SortedList<Int32, SqlParameter>();
            objParams.Add(1, new SqlParameter("@Emailid", "static@vendor.example"));
            objParams.Add(0, new SqlParameter("@Name", "Static"));
            objParams.Add(2, new SqlParameter("@Password", "pw"));
            using (SqlDataReader dr = DBUtilSQL.ExecuteReader("usp_InsertVendor", objParams, oConn))
            {
                Assert.True(dr.Read());
                // This row was inserted after iId's, so its Id must be larger.
                Assert.True((int)dr["Id"] > iId);
            }
            // After the reader is disposed, the connection opened here is expected to be closed as
            // well.
            Assert.Equal(ConnectionState.Closed, oConn.State);
        }

        [Fact]
        public void ConvertDataTable_MapsColumnsAndNulls()
        {
            // DBNull.Value as the password stores NULL, which ConvertDataTable must turn into a
            // null property.
            int iId = InsertVendor("Typed", DBNull.Value);
            List<Vendor> lstVendors = new DBUtilSQL().ConvertDataTable<Vendor>(new DBUtilSQL().GetDataTable("usp_GetVendors", strConn));

            Vendor objVendor = lstVendors.Single(v => v.Id == iId);
            Assert.Equal("Typed", objVendor.Name);
            Assert.Equal("Typed@vendor.example", objVendor.Emailid);
            Assert.Null(objVendor.Password);
        }

        [Fact]
        public void Conversions_AndDispose_Obj()
        {
            DBUtilSQL objDB = new DBUtilSQL();
            Assert.Equal("", objDB.nullToString(DBNull.Value));
            Assert.Equal("x", objDB.nullToString("x"));
            Assert.Null(objDB.stringToNull(""));
            Assert.Equal("x", objDB.stringToNull("x"));

            // No procedure takes this parameter; if Dispose_Obj left it attached, the count call
            // below would not return a positive count.
            objDB.AddParameter("@NoSuchParameter", SqlDbType.Int, ParameterDirection.Input, 1);
            objDB.Dispose_Obj();
            Assert.True(objDB.ExecuteProcedurenGetScalar("usp_GetVendorCount", strConn) > 0);
        }
    }
}
