/*
 * Runs ad-hoc SQL against several databases and copies person, BL, goods and owner records into
 * stored procedures. Each runner method opens a fresh connection from one of the Init_Connection*
 * builders and executes the given text with no time limit. On error it shows a message box instead
 * of throwing. The InsertPerson overloads either take a filled PersonInfo, or first read one row
 * from a source view and map its columns. They then pass the same fifteen parameters to
 * STP_Insert_PersonProfileWithAddress through RunSTPRES. The BL and goods inserts rethrow failures
 * to their caller, while the person and owner inserts report caught failures in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
namespace DataReplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Executes SQL as a non-query on the connection built from "amirkabir2a". The affected-row
        /// count is discarded, so a caller's only sign of success is that no message box appears.
        /// </summary>
        public void SQL_EBLSABARUN(string SQL)
        {
            try
            {
                using (SqlConnection SQLCON1 = new SqlConnection(Init_Connection("amirkabir2a")))
                {
                    SQLCON1.Open();
                    using (SqlCommand CMDSQL = SQLCON1.CreateCommand())
                    {
                        // Text command type means SQL is run exactly as given. Any values in it
                        // must already be embedded by the caller, since no parameters are
                        // attached.
                        CMDSQL.CommandType = CommandType.Text;
                        CMDSQL.CommandText = SQL;
                        // A timeout of zero lets the command run without a time limit. The calling
                        // thread blocks until the statement finishes, however long that takes.
                        CMDSQL.CommandTimeout = 0;
                        CMDSQL.ExecuteNonQuery();
                    }
                    SQLCON1.Close();
                }
            }
            catch (Exception exception)
            {
                // The exception is swallowed after display, so callers continue as if the
                // statement ran. The prefix reads SQL_RUN rather than this method's name.
                System.Windows.Forms.MessageBox.Show("SQL_RUN # " + exception.Message);
            }
        }

    /// <summary>
    /// Same flow as SQL_EBLSABARUN, but the catalog passed to Init_Connection is fixed to
    /// "CYVELIN".
    /// </summary>
    public void SQL_SABARUN(string SQL)
        {
            try
            {
                using (SqlConnection SQLCON1 = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    SQLCON1.Open();
                    using (SqlCommand CMDSQL = SQLCON1.CreateCommand())
                    {
                        CMDSQL.CommandType = CommandType.Text;
                        CMDSQL.CommandText = SQL;
                        CMDSQL.CommandTimeout = 0;
                        CMDSQL.ExecuteNonQuery();
                    }
                    SQLCON1.Close();
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("SQL_SABARUN # " + exception.Message);
            }
        }

        /// <summary>
        /// Overload that lets the caller choose the catalog string handed to Init_Connection. Its
        /// error prefix is identical to the fixed-catalog overload, so the message box does not
        /// tell the two apart.
        /// </summary>
        public void SQL_SABARUN(string SQL, string CAT)
        {
            try
            {
                using (SqlConnection SQLCON1 = new SqlConnection(Init_Connection(CAT)))
                {
                    SQLCON1.Open();
                    using (SqlCommand CMDSQL = SQLCON1.CreateCommand())
                    {
                        CMDSQL.CommandType = CommandType.Text;
                        CMDSQL.CommandText = SQL;
                        CMDSQL.CommandTimeout = 0;
                        CMDSQL.ExecuteNonQuery();
                    }
                    SQLCON1.Close();
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("SQL_SABARUN # " + exception.Message);
            }
        }

        /// <summary>
        /// Same run-and-swallow pattern as the SABARUN runners, but the connection string comes
        /// from Init_ConnectionAlmas with the caller's catalog.
        /// </summary>
        public void SQL_ALMASRUN(string SQL, string CAT)
        {
            try
            {
                using (SqlConnection SQLCON1 = new SqlConnection(Init_ConnectionAlmas(CAT)))
                {
                    SQLCON1.Open();
                    using (SqlCommand CMDSQL = SQLCON1.CreateCommand())
                    {
                        CMDSQL.CommandType = CommandType.Text;
                        CMDSQL.CommandText = SQL;
                        CMDSQL.CommandTimeout = 0;
                        CMDSQL.ExecuteNonQuery();
                    }
                    SQLCON1.Close();
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("SQL_ALMASRUN # " + exception.Message);
            }
        }

        /// <summary>
        /// Same pattern again, with the connection string built by Init_ConnectionBahaee from the
        /// caller's catalog.
        /// </summary>
        public void SQL_BAHAEERUN(string SQL, string CAT)
        {
            try
            {
                using (SqlConnection SQLCON1 = new SqlConnection(Init_ConnectionBahaee(CAT)))
                {
                    SQLCON1.Open();
                    using (SqlCommand CMDSQL = SQLCON1.CreateCommand())
                    {
                        CMDSQL.CommandType = CommandType.Text;
                        CMDSQL.CommandText = SQL;
                        CMDSQL.CommandTimeout = 0;
                        CMDSQL.ExecuteNonQuery();
                    }
                    SQLCON1.Close();
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("SQL_BAHAEERUN # " + exception.Message);
            }
        }
     
        /// <summary>
        /// Inserts an already-filled PersonInfo and returns whatever RunSTPRES returns, typed as
        /// object. Guid.Empty is returned when the try block catches a failure.
        /// </summary>
        private object InsertPerson(PersonInfo PERSON)
        {
            try
            {
                object retID = Guid.Empty;
                        List<SqlParameter> SQLPARAMRES = new List<SqlParameter>();
                        // ID is always sent as Guid.Empty; the identifier the caller uses comes
                        // back as RunSTPRES's result, not from this parameter.
                        SQLPARAMRES.Add(new SqlParameter("ID", System.Guid.Empty));
                        SQLPARAMRES.Add(new SqlParameter("Code", PERSON.Code));
                        // When CHKNull(PreName).ToString() yields an empty string, a fixed literal
                        // is sent in place of PreName. For example, a person with PreName "" is
                        // stored with that literal, while InsertSaferPerson would send the empty
                        // string.
                        SQLPARAMRES.Add(new SqlParameter("PreName", CHKNull(PERSON.PreName).ToString() == "" ? "آقاي" : PERSON.PreName));
                        SQLPARAMRES.Add(new SqlParameter("Name", PERSON.Name));
                        SQLPARAMRES.Add(new SqlParameter("Family", PERSON.Family));
                        SQLPARAMRES.Add(new SqlParameter("Nation", PERSON.Nation));
                        SQLPARAMRES.Add(new SqlParameter("Law", PERSON.Law));
                        SQLPARAMRES.Add(new SqlParameter("City", PERSON.City));
                        SQLPARAMRES.Add(new SqlParameter("Address", PERSON.Address));
                        SQLPARAMRES.Add(new SqlParameter("PostalCode", PERSON.PostalCode));
                        SQLPARAMRES.Add(new SqlParameter("Tels", PERSON.Tels));
                        SQLPARAMRES.Add(new SqlParameter("Fax", PERSON.Fax));
                        SQLPARAMRES.Add(new SqlParameter("Mobile", PERSON.Mobile));
                        SQLPARAMRES.Add(new SqlParameter("Repository", PERSON.Repository));
                        // SaveWithNewCode is fixed to false for every person insert in this file.
                        SQLPARAMRES.Add(new SqlParameter("SaveWithNewCode", false));
                        retID = RunSTPRES("STP_Insert_PersonProfileWithAddress", SQLPARAMRES);                

                        return retID;                
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("InsertPerson # " + exception.Message);
                // Callers must treat Guid.Empty as the failure signal, since the exception itself
                // is not propagated.
                return Guid.Empty;
            }
        }

        private object InsertPerson(int ID)
        {
            // Reads one source row by integer ID, maps it into a PersonInfo, then runs the same
            // insert as the PersonInfo overload. Guid.Empty is the starting result and is also
            // returned when reading fails.
            object retID = Guid.Empty;
            PersonInfo PERSON = new PersonInfo();
            // The source row is read through the connection from Init_ConnectionCyvelin, not
            // Init_Connection. A failure to open it at the next step is outside any try block and
            // propagates to the caller.
            using (SqlConnection CONSABA1 = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
            {
                CONSABA1.Open();
                using (SqlCommand CMDSABA1 = CONSABA1.CreateCommand())
                {
                    // The integer is formatted straight into the query text, so only
                    // View_CyvelinData rows whose ID equals that number are returned.
                    string SQLCMD = "SELECT * From View_CyvelinData WHERE ID = " + ID.ToString();

                    CMDSABA1.CommandType = CommandType.Text;
                    CMDSABA1.CommandText = SQLCMD;
                    CMDSABA1.CommandTimeout = 0;
                    try
                    {
                        using (SqlDataReader SQLREAD1 = CMDSABA1.ExecuteReader())
                        {
                            // Every matching row overwrites PERSON, so with several rows the last
                            // one wins. With no rows the loop never runs and the insert below
                            // still proceeds with a fresh PersonInfo.
                            while (SQLREAD1.Read())
                            {
                                PERSON.Code = Convert.ToInt32(CHKNull(SQLREAD1["Code"]));
                                // The Name column is split on single spaces: with two or more
                                // parts, the first becomes PreName, otherwise PreName is empty.
                                // For example, "Dr John Smith" splits into three parts, giving
                                // PreName "Dr".
                                PERSON.PreName = CHKNull(SQLREAD1["Name"]).ToString().Split(' ').Length > 1 ? CHKNull(SQLREAD1["Name"]).ToString().Split(' ')[0] : "";
                                // Removes the PreName's length from the front of the full name and
                                // trims. In the example, Substring(2) of "Dr John Smith" gives "
                                // John Smith", trimmed to "John Smith". A one-word name keeps the
                                // whole text as Name.
                                PERSON.Name = CHKNull(SQLREAD1["Name"]).ToString().Substring(PERSON.PreName.Length).Trim();
                                PERSON.Family = CHKNull(SQLREAD1["Family"]).ToString();
                                PERSON.Nation = CHKNull(SQLREAD1["Nation"]).ToString();
                                // Law is read from its own column here. The string overload
                                // instead derives it from the Nation length.
                                PERSON.Law = Convert.ToBoolean(CHKNull(SQLREAD1["Law"]));
                                PERSON.City = Convert.ToInt32(CHKNull(SQLREAD1["City"]));
                                PERSON.Address = CHKNull(SQLREAD1["Address"]).ToString();
                                PERSON.PostalCode = CHKNull(SQLREAD1["PostalCode"]).ToString();
                                PERSON.Tels = CHKNull(SQLREAD1["Tels"]).ToString();
                                PERSON.Fax = CHKNull(SQLREAD1["Fax"]).ToString();
                                // This view supplies no Mobile or Repository, so both are sent as
                                // empty strings.
                                PERSON.Mobile = "";
                                PERSON.Repository = "";
                            }
                            SQLREAD1.Close();
                        }
                    }
                    catch (Exception exception)
                    {
                        // This catch covers only executing and reading the query. Showing the
                        // message and returning Guid.Empty skips the insert entirely.
                        System.Windows.Forms.MessageBox.Show("READ PERSON # " + exception.Message);
                        return Guid.Empty;
                    }
                    
                }
                CONSABA1.Close();
            }

            // The insert step has its own try block, so a failed insert is reported under a
            // different prefix than a failed read.
            try
            {
                List<SqlParameter> SQLPARAMRES = new List<SqlParameter>();
                SQLPARAMRES.Add(new SqlParameter("ID", System.Guid.Empty));
                SQLPARAMRES.Add(new SqlParameter("Code", PERSON.Code));
                // The empty-PreName default matters most here, because every single-word source
                // name leaves PreName empty after the split above.
                SQLPARAMRES.Add(new SqlParameter("PreName", CHKNull(PERSON.PreName).ToString() == "" ? "آقاي" : PERSON.PreName));
                SQLPARAMRES.Add(new SqlParameter("Name", PERSON.Name));
                SQLPARAMRES.Add(new SqlParameter("Family", PERSON.Family));
                SQLPARAMRES.Add(new SqlParameter("Nation", PERSON.Nation));
                SQLPARAMRES.Add(new SqlParameter("Law", PERSON.Law));
                SQLPARAMRES.Add(new SqlParameter("City", PERSON.City));
                SQLPARAMRES.Add(new SqlParameter("Address", PERSON.Address));
                SQLPARAMRES.Add(new SqlParameter("PostalCode", PERSON.PostalCode));
                SQLPARAMRES.Add(new SqlParameter("Tels", PERSON.Tels));
                SQLPARAMRES.Add(new SqlParameter("Fax", PERSON.Fax));
                SQLPARAMRES.Add(new SqlParameter("Mobile", PERSON.Mobile));
                SQLPARAMRES.Add(new SqlParameter("Repository", PERSON.Repository));
                SQLPARAMRES.Add(new SqlParameter("SaveWithNewCode", false));

                retID = RunSTPRES("STP_Insert_PersonProfileWithAddress", SQLPARAMRES);

                return retID;
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("Insert_Person # " + exception.Message);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// EBL به وسيله اين متد جواب طرفين را درج در SQL مي نمايد
        /// </summary>
        private object InsertPerson(string ID)
        {
            // Reads a person from View_EBLPerson by string ID and inserts it with the shared
            // parameter list. Unlike the int overload, it sends PreName unchanged, with no
            // default.
            object retID = Guid.Empty;
            PersonInfo PERSON = new PersonInfo();
            // The source connection is built from the "CYVELIN1" catalog, distinct from the
            // "CYVELIN" runner catalog above.
            using (SqlConnection CONSABA1 = new SqlConnection(Init_Connection("CYVELIN1")))
            {
                CONSABA1.Open();
                using (SqlCommand CMDSABA1 = CONSABA1.CreateCommand())
                {
                    string SQLCMD = "SELECT * From View_EBLPerson WHERE ID = @ID";

                    CMDSABA1.CommandType = CommandType.Text;
                    CMDSABA1.CommandText = SQLCMD;
                    // The ID is bound as a parameter rather than formatted into the text; a null
                    // ID is sent as DBNull.Value.
                    CMDSABA1.Parameters.AddWithValue("@ID", (object)ID ?? DBNull.Value);
                    CMDSABA1.CommandTimeout = 0;
                    try
                    {
                        using (SqlDataReader SQLREAD1 = CMDSABA1.ExecuteReader())
                        {
                            // As in the int overload, the last matching row wins. With no match,
                            // the default PersonInfo is inserted.
                            while (SQLREAD1.Read())
                            {
                                PERSON.Code = Convert.ToInt32(CHKNull(SQLREAD1["Code"]));
                                // PreName comes from its own column, so no splitting of Name is
                                // needed for this source.
                                PERSON.PreName = CHKNull(SQLREAD1["PreName"]).ToString();
                                PERSON.Name = CHKNull(SQLREAD1["Name"]).ToString();
                                PERSON.Family = CHKNull(SQLREAD1["Family"]).ToString();
                                PERSON.Nation = CHKNull(SQLREAD1["Nation"]).ToString();
                                // Law is computed, not read. It is false when Nation has exactly
                                // 10 characters and true otherwise. For example, a 10-character
                                // Nation gives false, while an 11-character one or an empty one
                                // gives true.
                                PERSON.Law = PERSON.Nation.Length != 10;
                                PERSON.City = Convert.ToInt32(CHKNull(SQLREAD1["City"]));
                                PERSON.Address = CHKNull(SQLREAD1["Address"]).ToString();
                                PERSON.PostalCode = CHKNull(SQLREAD1["PostalCode"]).ToString();
                                PERSON.Tels = CHKNull(SQLREAD1["Tels"]).ToString();
                                PERSON.Fax = CHKNull(SQLREAD1["Fax"]).ToString();
                                PERSON.Mobile = CHKNull(SQLREAD1["Mobile"]).ToString();
                                PERSON.Repository = CHKNull(SQLREAD1["Repository"]).ToString();
                            }
                            SQLREAD1.Close();
                        }
                    }
                    catch (Exception exception)
                    {
                        System.Windows.Forms.MessageBox.Show("FILL PERSON With SQL # " + exception.Message);
                        // On a read failure the method returns Guid.Empty before any insert is
                        // attempted.
                        return Guid.Empty;
                    }

                }
                CONSABA1.Close();
            }
            try
            {
                List<SqlParameter> SQLPARAMRES = new List<SqlParameter>();
                SQLPARAMRES.Add(new SqlParameter("ID", System.Guid.Empty));
                SQLPARAMRES.Add(new SqlParameter("Code", PERSON.Code));
                // PreName is passed exactly as read; an empty value stays empty instead of being
                // replaced by the default literal.
                SQLPARAMRES.Add(new SqlParameter("PreName", PERSON.PreName));
                SQLPARAMRES.Add(new SqlParameter("Name", PERSON.Name));
                SQLPARAMRES.Add(new SqlParameter("Family", PERSON.Family));
                SQLPARAMRES.Add(new SqlParameter("Nation", PERSON.Nation));
                SQLPARAMRES.Add(new SqlParameter("Law", PERSON.Law));
                SQLPARAMRES.Add(new SqlParameter("City", PERSON.City));
                SQLPARAMRES.Add(new SqlParameter("Address", PERSON.Address));
                SQLPARAMRES.Add(new SqlParameter("PostalCode", PERSON.PostalCode));
                SQLPARAMRES.Add(new SqlParameter("Tels", PERSON.Tels));
                SQLPARAMRES.Add(new SqlParameter("Fax", PERSON.Fax));
                SQLPARAMRES.Add(new SqlParameter("Mobile", PERSON.Mobile));
                SQLPARAMRES.Add(new SqlParameter("Repository", PERSON.Repository));
                SQLPARAMRES.Add(new SqlParameter("SaveWithNewCode", false));

                retID = RunSTPRES("STP_Insert_PersonProfileWithAddress", SQLPARAMRES);
                return retID;
            }
            catch(Exception exception)
            {
                // The message prefix names the stored procedure rather than the method. A failure
                // here is therefore distinguished from the earlier read failure by its text.
                System.Windows.Forms.MessageBox.Show("STP_Insert_PersonProfileWithAddress # " + exception.Message);
                return Guid.Empty;
            }
        }

        private object InsertSaferPerson(PersonInfo PESONINFO)
        {
            // Inserts a caller-filled PersonInfo with no PreName default, and otherwise sends the
            // same parameters as the first overload. It returns Guid.Empty when the try block
            // catches a failure.
            object retID = Guid.Empty;
            try
            {
                List<SqlParameter> SQLPARAMRES = new List<SqlParameter>();
                SQLPARAMRES.Add(new SqlParameter("ID", System.Guid.Empty));
                SQLPARAMRES.Add(new SqlParameter("Code", PESONINFO.Code));
                SQLPARAMRES.Add(new SqlParameter("PreName", PESONINFO.PreName));
                SQLPARAMRES.Add(new SqlParameter("Name", PESONINFO.Name));
                SQLPARAMRES.Add(new SqlParameter("Family", PESONINFO.Family));
                SQLPARAMRES.Add(new SqlParameter("Nation", PESONINFO.Nation));
                SQLPARAMRES.Add(new SqlParameter("Law", PESONINFO.Law));
                SQLPARAMRES.Add(new SqlParameter("City", PESONINFO.City));
                SQLPARAMRES.Add(new SqlParameter("Address", PESONINFO.Address));
                SQLPARAMRES.Add(new SqlParameter("PostalCode", PESONINFO.PostalCode));
                SQLPARAMRES.Add(new SqlParameter("Tels", PESONINFO.Tels));
                SQLPARAMRES.Add(new SqlParameter("Fax", PESONINFO.Fax));
                SQLPARAMRES.Add(new SqlParameter("Mobile", PESONINFO.Mobile));
                SQLPARAMRES.Add(new SqlParameter("Repository", PESONINFO.Repository));
                SQLPARAMRES.Add(new SqlParameter("SaveWithNewCode", false));

                // The result of RunSTPRES is returned as-is. Callers get whatever object that
                // helper produces, not a converted Guid.
                retID = RunSTPRES("STP_Insert_PersonProfileWithAddress", SQLPARAMRES);

                
                return retID;
            }
           
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("InsertSaferPerson # " + exception.Message);
                return Guid.Empty;
            }
        }

        
        /// <summary>
        /// Sends one goods record to STP_Insert_BLGoood via RunSTP, which produces no result here.
        /// Failures are not shown; they propagate to the caller.
        /// </summary>
        private void InsertBLGood(BLGood BLGOOD)
        {
            try
            {
                List<SqlParameter> SQLPARAMBL = new List<SqlParameter>();
                SQLPARAMBL.Add(new SqlParameter("ID", BLGOOD.ID));
                SQLPARAMBL.Add(new SqlParameter("Goods", BLGOOD.Goods));
                SQLPARAMBL.Add(new SqlParameter("GoodCaption", BLGOOD.GoodCaption));
                SQLPARAMBL.Add(new SqlParameter("Unit", BLGOOD.Unit));
                SQLPARAMBL.Add(new SqlParameter("Weight", BLGOOD.Weight));
                SQLPARAMBL.Add(new SqlParameter("LoadCount", BLGOOD.LoadCount));
                SQLPARAMBL.Add(new SqlParameter("GoodValue", BLGOOD.GoodValue));
                SQLPARAMBL.Add(new SqlParameter("Igneous", BLGOOD.Igneous));
                SQLPARAMBL.Add(new SqlParameter("Traffic", BLGOOD.Traffic));
                SQLPARAMBL.Add(new SqlParameter("TypeTraffic", BLGOOD.TypeTraffic));
                SQLPARAMBL.Add(new SqlParameter("Dangerous",BLGOOD.Dangerous));
                SQLPARAMBL.Add(new SqlParameter("EmptyBascule", BLGOOD.EmptyBascule));
                SQLPARAMBL.Add(new SqlParameter("FullBascule", BLGOOD.FullBascule));
                SQLPARAMBL.Add(new SqlParameter("NetWeight", BLGOOD.NetWeight));
                // The procedure's OrderId parameter is filled from the object's OrderCode
                // property, so the two names differ between object and procedure.
                SQLPARAMBL.Add(new SqlParameter("OrderId", BLGOOD.OrderCode));
                SQLPARAMBL.Add(new SqlParameter("DocNumber", BLGOOD.DocNumber));
                SQLPARAMBL.Add(new SqlParameter("ContractID", BLGOOD.ContractID));

                RunSTP("STP_Insert_BLGoood", SQLPARAMBL);
            }
            catch (Exception exception)
            {
                // Rethrows a new Exception carrying only the message text, so callers see a plain
                // Exception whatever the original type was.
                throw new Exception(exception.Message); 
            }
        }



        /// <summary>
        /// Copies a BL object into STP_Insert_BLFormOldCyvelin. It includes TODate, OrderCode,
        /// DocNumber and the object's own ClientID, and like InsertBLGood it rethrows on failure.
        /// </summary>
        private void InsertBL(BL BLINFO)
        {
            try
            {
                List<SqlParameter> SQLPARAMBL = new List<SqlParameter>();
                SQLPARAMBL.Add(new SqlParameter("ID", BLINFO.ID));
                SQLPARAMBL.Add(new SqlParameter("BLDate", BLINFO.BLDate));
                SQLPARAMBL.Add(new SqlParameter("TODate", BLINFO.TODate));
                SQLPARAMBL.Add(new SqlParameter("BLNumber", BLINFO.BLNumber));
                SQLPARAMBL.Add(new SqlParameter("TONumber", BLINFO.TONumber));
                SQLPARAMBL.Add(new SqlParameter("BLSerial", BLINFO.BLSerial));
                SQLPARAMBL.Add(new SqlParameter("LadingTime", BLINFO.LadingTime));
                SQLPARAMBL.Add(new SqlParameter("Owner", BLINFO.Owner));
                SQLPARAMBL.Add(new SqlParameter("Goods", BLINFO.Goods));
                SQLPARAMBL.Add(new SqlParameter("Sender", BLINFO.Sender));
                SQLPARAMBL.Add(new SqlParameter("Receiver", BLINFO.Receiver));
                SQLPARAMBL.Add(new SqlParameter("Driver1", BLINFO.Driver1));
                SQLPARAMBL.Add(new SqlParameter("Driver2", BLINFO.Driver2));
                SQLPARAMBL.Add(new SqlParameter("Vehicle", BLINFO.Vehicle));
                SQLPARAMBL.Add(new SqlParameter("TruckType", BLINFO.TruckType));
                SQLPARAMBL.Add(new SqlParameter("BLDes", BLINFO.BLDes));
                SQLPARAMBL.Add(new SqlParameter("OrderCode", BLINFO.OrderCode));
                SQLPARAMBL.Add(new SqlParameter("DocNumber", BLINFO.DocNumber));
                SQLPARAMBL.Add(new SqlParameter("ContractID", BLINFO.ContractID));
                SQLPARAMBL.Add(new SqlParameter("ClientID", BLINFO.ClientID));
                SQLPARAMBL.Add(new SqlParameter("Auxiliary", BLINFO.Auxiliary));
                SQLPARAMBL.Add(new SqlParameter("CustomsDeclaration", BLINFO.CustomsDeclaration));
                SQLPARAMBL.Add(new SqlParameter("CustomsDoc", BLINFO.CustomsDoc));
                SQLPARAMBL.Add(new SqlParameter("ContainerNo", BLINFO.ContainerNo));
                SQLPARAMBL.Add(new SqlParameter("SealedNo", BLINFO.SealedNo));
                // The cancel flag is always sent as false here, regardless of any value on the BL
                // object.
                SQLPARAMBL.Add(new SqlParameter("isCanceled", false));



                // RunSTP returns nothing used here, so success is only signalled by the absence of
                // an exception.
                RunSTP("STP_Insert_BLFormOldCyvelin", SQLPARAMBL);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Copies a BL object into STP_Insert_BLFROMEBL. Its field set differs from InsertBL:
        /// driver nation, storage, plaque, finance and extra fields are added, while TODate,
        /// OrderCode and DocNumber are not sent.
        /// </summary>
        private void InsertBLFromEBL(BL BLINFO)
        {
            try
            {
                List<SqlParameter> SQLPARAMBL = new List<SqlParameter>();
                SQLPARAMBL.Add(new SqlParameter("ID", BLINFO.ID));
                SQLPARAMBL.Add(new SqlParameter("BLDate", BLINFO.BLDate));
                SQLPARAMBL.Add(new SqlParameter("BLNumber", BLINFO.BLNumber));
                SQLPARAMBL.Add(new SqlParameter("TONumber", BLINFO.TONumber));
                SQLPARAMBL.Add(new SqlParameter("BLSerial", BLINFO.BLSerial));
                SQLPARAMBL.Add(new SqlParameter("LadingTime", BLINFO.LadingTime));
                SQLPARAMBL.Add(new SqlParameter("Owner", BLINFO.Owner));
                SQLPARAMBL.Add(new SqlParameter("Goods", BLINFO.Goods));
                SQLPARAMBL.Add(new SqlParameter("Sender", BLINFO.Sender));
                SQLPARAMBL.Add(new SqlParameter("Receiver", BLINFO.Receiver));
                SQLPARAMBL.Add(new SqlParameter("Driver1", BLINFO.Driver1));
                SQLPARAMBL.Add(new SqlParameter("Driver2", BLINFO.Driver2));
                SQLPARAMBL.Add(new SqlParameter("DriverNation1", BLINFO.DriverNation1));
                SQLPARAMBL.Add(new SqlParameter("DriverNation2", BLINFO.DriverNation2));
                SQLPARAMBL.Add(new SqlParameter("Vehicle", BLINFO.Vehicle));
                SQLPARAMBL.Add(new SqlParameter("TruckType", BLINFO.TruckType));
                SQLPARAMBL.Add(new SqlParameter("BLDes", BLINFO.BLDes));
                SQLPARAMBL.Add(new SqlParameter("StorageType", BLINFO.StorageType));
                SQLPARAMBL.Add(new SqlParameter("Plaque", BLINFO.Plaque));
                SQLPARAMBL.Add(new SqlParameter("PlaqueSeri", BLINFO.PlaqueSeri));
                SQLPARAMBL.Add(new SqlParameter("ContractID", BLINFO.ContractID));
                SQLPARAMBL.Add(new SqlParameter("FinanceProfile", BLINFO.FinanceProfile));
                // ClientID is taken from the window's UserID, not from BLINFO.ClientID as in
                // InsertBL. The same BL therefore gets a different client depending on which
                // insert path is used.
                SQLPARAMBL.Add(new SqlParameter("ClientID", UserID));
                SQLPARAMBL.Add(new SqlParameter("Auxiliary", BLINFO.Auxiliary));
                SQLPARAMBL.Add(new SqlParameter("CustomsDeclaration", BLINFO.CustomsDeclaration));
                SQLPARAMBL.Add(new SqlParameter("CustomsDoc", BLINFO.CustomsDoc));
                SQLPARAMBL.Add(new SqlParameter("ContainerNo", BLINFO.ContainerNo));
                SQLPARAMBL.Add(new SqlParameter("SealedNo", BLINFO.SealedNo));
                SQLPARAMBL.Add(new SqlParameter("DriverCash", BLINFO.DriverCash));
                // AfterRecieve and InDestination are always sent as false for every record
                // inserted through this path.
                SQLPARAMBL.Add(new SqlParameter("AfterRecieve", false));
                SQLPARAMBL.Add(new SqlParameter("InDestination", false));
                // Unlike InsertBL, the cancel flag is copied from the object, so cancelled records
                // keep their state.
                SQLPARAMBL.Add(new SqlParameter("IsCanceled", BLINFO.IsCanceled));

                SQLPARAMBL.Add(new SqlParameter("Rahgiry", BLINFO.Rahgiry));
                SQLPARAMBL.Add(new SqlParameter("WSTC", BLINFO.WSTC));
                SQLPARAMBL.Add(new SqlParameter("TechnicalExamManager", BLINFO.TechnicalExamManager));
                SQLPARAMBL.Add(new SqlParameter("MainTC", BLINFO.MainTC));

                RunSTP("STP_Insert_BLFROMEBL", SQLPARAMBL);

                
            }
            catch (Exception exception)
            {
                // Same rethrow as the other BL inserts, so the caller decides whether one failed
                // record stops a batch.
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Sends an owner record to STP_Insert_BLOwners. Unlike the BL inserts, a failure is shown
        /// and swallowed, so the caller continues without knowing the owner row was not written.
        /// </summary>
        private void InsertOwnerFromEBL(OwnerInfo OWINFO)
        {
            try 
	        {
                List<SqlParameter> SQLPARAMRES = new List<SqlParameter>();
                // The owner's ID comes from the object, unlike the person inserts, which always
                // send Guid.Empty.
                SQLPARAMRES.Add(new SqlParameter("ID", OWINFO.ID));
                SQLPARAMRES.Add(new SqlParameter("PreName", OWINFO.PreName));
                SQLPARAMRES.Add(new SqlParameter("Name", OWINFO.Name));
                SQLPARAMRES.Add(new SqlParameter("Family", OWINFO.Family));
                SQLPARAMRES.Add(new SqlParameter("Nation", OWINFO.Nation));
                SQLPARAMRES.Add(new SqlParameter("Tel", OWINFO.Tel));
                SQLPARAMRES.Add(new SqlParameter("Fax", OWINFO.Fax));
                SQLPARAMRES.Add(new SqlParameter("Mobile", OWINFO.Mobile));
                SQLPARAMRES.Add(new SqlParameter("Address", OWINFO.Address));
                SQLPARAMRES.Add(new SqlParameter("State", OWINFO.State));
                SQLPARAMRES.Add(new SqlParameter("PostalCode", OWINFO.PostalCode));

                RunSTP("STP_Insert_BLOwners", SQLPARAMRES);

	        }
	        catch (Exception exception)
	        {
                // After the message the method simply returns. Nothing reports the failure back,
                // since the method is void and does not rethrow.
                System.Windows.Forms.MessageBox.Show("STP_Insert_BLOwners #" + exception.Message);    
	        }
        }
    }
}
