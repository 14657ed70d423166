/*
 * Reads a name, email address and password from the command line and stores them with
 * usp_InsertVendor through one DBUtilSQL object. It prints the Id that the procedure hands back,
 * then lists every vendor through the same object, logs the result and sends the mail. Both
 * database calls use the connection string named PRIDETIX in the application configuration. The
 * exit code is 1 for a wrong argument count or a failed insert, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using PRIDETIX.Co.In.Infrastructure;

namespace PRIDETIX.Co.In.Example
{
    public class Vendor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Emailid { get; set; }
        public string Password { get; set; }
    }

    // The library's start: registers a vendor, lists the vendors, logs it and mails the vendor their login.
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- \"<name>\" <email> <password>");
                return 1;
            }
            string strConn = ConfigurationManager.ConnectionStrings["PRIDETIX"].ConnectionString;
            Logger objLogger = new Logger();

            DBUtilSQL objDB = new DBUtilSQL();
            objDB.AddParameter("@Name", SqlDbType.NVarChar, ParameterDirection.Input, args[0]);
            objDB.AddParameter("@Emailid", SqlDbType.NVarChar, ParameterDirection.Input, args[1], 100);
            objDB.AddParameter("@Password", SqlDbType.NVarChar, ParameterDirection.Input, args[2], 100);
            objDB.AddParameter("@Id", SqlDbType.Int, ParameterDirection.Output);
            // Any result other than 1 counts as a failure, and the program stops before it reads
            // the output parameter.
            if (objDB.ExecuteProcedure("usp_InsertVendor", strConn) != 1)
            {
                Console.WriteLine("The vendor was not registered; see the log file.");
                return 1;
            }
            // @Id is the only output parameter added, so it is the first entry.
            string strId = objDB.GetOutputParams()[0].ToString();
            Console.WriteLine("New vendor Id: " + strId);

            List<Vendor> lstVendors = objDB.ConvertDataTable<Vendor>(objDB.GetDataTable("usp_GetVendors", strConn));
            foreach (Vendor objVendor in lstVendors)
            {
                Console.WriteLine(objVendor.Id + "\t" + objVendor.Name + "\t" + objVendor.Emailid);
            }

            objLogger.Log("Registered vendor " + strId + " (" + args[1] + "); " + lstVendors.Count + " vendors");
            new Common().SendMail(args[1], args[0], args[1], args[2]);
            return 0;
        }
    }
}
