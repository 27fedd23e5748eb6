/*
 * Holds the main window's data-moving routines and the event handlers that pick and prepare a
 * source database. A radio button sets CURRENTSTATE and enables one source button. That button
 * restores a .bak file or attaches database files through a connection to MASTER, and
 * Window_Closed later reads CURRENTSTATE to decide which database to detach. Finance figures are
 * read as rows of MandatoryCode and amount into a NewCyvelinFinance object. They are written back
 * one code per stored-procedure call through RunSTP, which opens a fresh "CYVELIN" connection on
 * every call. Dates typed as Persian-calendar yyyy/MM/dd text are checked by isValidDate before
 * use.
 */
namespace DataReplication
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Shapes;
    using System.Windows.Forms;
    using System.Data;
    using System.IO;
    using System.Data.OleDb;
    using System.Globalization;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Writes each of the 16 finance figures of FAINANCE for order-vehicle ID as its own call
        /// to STP_Insert_BLCalcRegFromOldCyvelin, pairing a NEWSABAFID code with the matching
        /// amount. Each RunSTP call uses its own connection and no transaction is opened here, so
        /// the rows already written stay in place if a later call throws. The single catch then
        /// stops the remaining inserts and only shows the error message.
        /// </summary>
        private void InsertBLCalcreg(string ID, NewCyvelinFinance FAINANCE)
        {
            try
            {
                // The list is cleared and refilled with new SqlParameter objects for every call. A
                // SqlParameter can belong to only one command's parameter collection at a time, so
                // the objects from one call cannot be handed to the next command.
                List<SqlParameter> SQLPARAMS = new List<SqlParameter>();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.Fare));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.Fare));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.Comision));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.Comision));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.Terminal));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.Terminal));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.Insu));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.Insu));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.TaxPlus));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.TaxPlus));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.Bascule));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.Bascule));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.LoadCost));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.LoadCost));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.UnLoadCost));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.UNLoadCost));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.Bills));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.Biils));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.MinFare));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.MinFare));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.OverWeightFare));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.OverWeightFare));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.InsuTaxPlus));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.InsuTaxPlus));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.TotalFare));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.TotalFare));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.PreFare));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.PreFare));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.DrvFare));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.DrvFare));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);

                SQLPARAMS.Clear();
                SQLPARAMS.Add(new SqlParameter("orderVehicleID", ID));
                SQLPARAMS.Add(new SqlParameter("MandatoryCode", NEWSABAFID.DrvRem));
                SQLPARAMS.Add(new SqlParameter("amount", FAINANCE.DrvRem));
                RunSTP("STP_Insert_BLCalcRegFromOldCyvelin", SQLPARAMS);


                }
            catch (Exception E)
            {
                // Any failure in the sequence ends up here: the caller gets no exception, only the
                // message box, and cannot tell how many of the 16 rows were written.
                System.Windows.Forms.MessageBox.Show("STP_Insert_BLCalcRegFromOldCyvelin #" + E.Message);

            }
        }

        /// <summary>
        /// Builds a NewCyvelinFinance for one order vehicle from View_BLCalcReg in the database
        /// named by Init_ConnectionCyvelin("amirkabir2a"). Only MandatoryCode values 1, 3, 4, 6, 11
        /// and 15 fill a field (Comision, Terminal, Insu, Bascule, Fare, TaxPlus), and any other
        /// code is skipped. PreFare and TotalFare are not read from the view but copied from the
        /// arguments.
        /// </summary>
        private NewCyvelinFinance GetCyvelinFinance(int BLID, int TotalFare, int PreFare)
        {
            // VALUE is shared by every case. int.TryParse sets it to 0 when the amount cannot be
            // parsed, so an unreadable amount is stored as 0 rather than keeping the previous
            // row's figure.
            int VALUE = 0;
            NewCyvelinFinance SABAFINANCE = new NewCyvelinFinance();
            using (SqlConnection SqlConn = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
            {
                // Opening the connection sits outside the try below, so a connection failure
                // reaches the caller as an exception instead of a message box.
                SqlConn.Open();
                using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                {
                    // BLID is an int, so its ToString output is digits, with a leading minus sign
                    // for negative values.
                    string SQLSTR = "SELECT * From View_BLCalcReg WHERE orderVehicleID = " + BLID.ToString();
                    SqlCmd.CommandType = CommandType.Text;
                    // A CommandTimeout of 0 means the command waits for the query with no time
                    // limit.
                    SqlCmd.CommandTimeout = 0;
                    SqlCmd.CommandText = SQLSTR;
                    try
                    {
                        using (SqlDataReader SqlDReader = SqlCmd.ExecuteReader())
                        {
                            while (SqlDReader.Read())
                            {
                                byte ResMandCode = 0;
                                // A MandatoryCode that is missing or not a byte (for example 300)
                                // leaves ResMandCode at 0, which matches no case, so that row is
                                // skipped.
                                byte.TryParse(CHKNull(SqlDReader["MandatoryCode"]).ToString(), out ResMandCode);
                                // When several rows carry the same code, the later row overwrites
                                // the field. For example, rows (11, 500) then (11, 700) leave Fare
                                // at 700.
                                switch (ResMandCode)
                                {
                                    case 1:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Comision = VALUE;
                                        break;
                                    case 3:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Terminal = VALUE;
                                        break;
                                    case 4:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Insu = VALUE;
                                        break;
                                    case 6:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Bascule = VALUE;
                                        break;
                                    case 11:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Fare = VALUE;
                                        break;
                                    case 15:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.TaxPlus = VALUE;
                                        break;
                                }
                            }
                            SqlDReader.Close();
                        }
                        // These run only when reading succeeds. If the reader throws, the message
                        // is shown and the object is returned with whatever fields were already
                        // filled, with PreFare and TotalFare left at their defaults.
                        SABAFINANCE.PreFare = PreFare;
                        SABAFINANCE.TotalFare = TotalFare;
                    }
                    catch (Exception E)
                    {
                        System.Windows.Forms.MessageBox.Show("GetCyvelinFinance # " + E.Message);
                    }
                }
                SqlConn.Close();
            }

            return SABAFINANCE;

        }

        /// <summary>
        /// Reads the same kind of finance object for an order vehicle from View_EBLFainance in the
        /// CYVELIN1 database, which Attach_EBLDB or Restore_EBLDB puts in place. The code numbering
        /// differs from the int overload: here 1 is Fare, 2 Comision, 3 Terminal, 4 Insu, 5
        /// TaxPlus, 6 TotalFare, 7 Bascule, 8 LoadCost, 9 PreFare and 10 DrvFare. Rows with other
        /// codes are ignored.
        /// </summary>
        private NewCyvelinFinance GetCyvelinFinance(string BLID)
        {

            int VALUE = 0;
            NewCyvelinFinance SABAFINANCE = new NewCyvelinFinance();
            using (SqlConnection SqlConn = new SqlConnection(Init_Connection("CYVELIN1")))
            {
                SqlConn.Open();
                using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                {
                    string SQLSTR = "SELECT * From View_EBLFainance WHERE orderVehicleID = @orderVehicleID";
                    SqlCmd.CommandType = CommandType.Text;
                    SqlCmd.CommandTimeout = 0;
                    SqlCmd.CommandText = SQLSTR;
                    // The id is passed as a parameter, so its text never becomes part of the SQL
                    // statement. AddWithValue types it from the .NET string.
                    SqlCmd.Parameters.AddWithValue("@orderVehicleID", BLID);
                    try
                    {
                        using (SqlDataReader SqlDReader = SqlCmd.ExecuteReader())
                        {
                            while (SqlDReader.Read())
                            {
                                byte ResMandCode = 0;
                                byte.TryParse(CHKNull(SqlDReader["MandatoryCode"]).ToString(), out ResMandCode);
                                // As in the other overload, a repeated code overwrites the earlier
                                // value, and an unparsable amount becomes 0 through TryParse.
                                switch (ResMandCode)
                                {
                                    case 1:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Fare = VALUE;
                                        break;
                                    case 2:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Comision = VALUE;
                                        break;
                                    case 3:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Terminal = VALUE;
                                        break;
                                    case 4:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Insu = VALUE;
                                        break;
                                    case 5:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.TaxPlus = VALUE;
                                        break;
                                    case 6:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.TotalFare = VALUE;
                                        break;
                                    case 7:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.Bascule = VALUE;
                                        break;
                                    case 8:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.LoadCost = VALUE;
                                        break;
                                    case 9:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.PreFare = VALUE;
                                        break;
                                    case 10:
                                        int.TryParse(CHKNull(SqlDReader["amount"]).ToString(), out VALUE);
                                        SABAFINANCE.DrvFare = VALUE;
                                        break;
                                     
                                }
                            }
                            SqlDReader.Close();
                        }
                    }
                    catch (Exception E)
                    {
                        // On a read error the partly filled object is still returned below.
                        // Callers cannot tell an error from a vehicle that has no rows in the
                        // view.
                        System.Windows.Forms.MessageBox.Show("GetCyvelinFinance # " + E.Message);
                    }
                }
                SqlConn.Close();
            }

            return SABAFINANCE;

        }

        /// <summary>
        /// Runs one stored procedure with no result on a new "CYVELIN" connection that is opened
        /// and disposed for this single call. Every parameter in PARAMS is attached to the command.
        /// </summary>
        private void RunSTP(string STPName, List<SqlParameter> PARAMS)
        {
            try
            {
                using (SqlConnection SqlConn = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    SqlConn.Open();
                    using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                    {
                        SqlCmd.CommandText = STPName;
                        SqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlCmd.CommandTimeout = 0;
                        // The command is new, so Clear empties an already empty collection.
                        // AddRange then attaches the caller's parameters, which ties them to this
                        // command.
                        SqlCmd.Parameters.Clear();
                        SqlCmd.Parameters.AddRange(PARAMS.ToArray());
                        SqlCmd.ExecuteNonQuery();
                    }
                    SqlConn.Close();
                }
            }
            catch (Exception e)
            {
                // Only the message is carried over into a new plain Exception, so callers such as
                // InsertBLCalcreg see the database error text but not its original exception type
                // or stack trace.
                throw new Exception(e.Message);
            }
        }

        private object RunSTPRES(string STPName, List<SqlParameter> PARAMS)
        {
            object RESID = Guid.Empty;
            try
            {
                using (SqlConnection SqlConn = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    SqlConn.Open();
                    using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                    {
                        SqlCmd.CommandText = STPName;
                        SqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlCmd.CommandTimeout = 0;
                        SqlCmd.Parameters.Clear();
                        SqlCmd.Parameters.AddRange(PARAMS.ToArray());
                        // PARAMS must not already hold a parameter named @RESID, because this
                        // method adds its own under that name.
                        SqlCmd.Parameters.Add(new SqlParameter("@RESID", RESID));
                        SqlCmd.Parameters["@RESID"].Direction = ParameterDirection.Output;
                        SqlCmd.Parameters["@RESID"].DbType = DbType.Guid;
                        SqlCmd.Parameters["@RESID"].IsNullable = false;
                        SqlCmd.ExecuteNonQuery();
                        // Value holds what the procedure left in @RESID. ADO.NET reports a SQL
                        // NULL here as DBNull.Value, not as Guid.Empty.
                        RESID = SqlCmd.Parameters["@RESID"].Value;
                    }
                    SqlConn.Close();
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("RunSTPRES # " + E.Message);
            }
            return RESID;
        }

        /// <summary>
        /// Updates livingCity, driverTel and address in tbl_Drivers for every row whose NOKART
        /// matches. The statement text is built by hand and handed to SQL_SABARUN.
        /// </summary>
        private void SaveDriver(string NOKart, Driver DRV)
        {
            try
            {
                string strsql = "";
                // Null fields are written as empty strings. Each single quote is doubled so the
                // value stays inside its SQL string literal, for example O'Neil becomes 'O''Neil'.
                strsql = "UPDATE  tbl_Drivers SET  livingCity = '" + (DRV.livingCity ?? "").Replace("'", "''") + "' , driverTel = '" + (DRV.driverTel ?? "").Replace("'", "''") + "' , address = '" + (DRV.address ?? "").Replace("'", "''") + "'";
                strsql += " WHERE NOKART = '" + (NOKart ?? "").Replace("'", "''") + "'";
                SQL_SABARUN(strsql);
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("SaveDriver # " + E.Message);
            }
 
        }

        /// <summary>
        /// Sends a driver to STP_Insert_Driver. Name, Fam, nationCode, address and driverTel come
        /// from DRV, livingCity is always 1, and the licence id and description are always empty
        /// strings.
        /// </summary>
        private void SaveSaferDriver(string NOKart, Driver DRV)
        {
            try
            {
                List<SqlParameter> SQLPARAMS = new List<SqlParameter>();
                SQLPARAMS.Add(new SqlParameter("NOKART", NOKart));
                SQLPARAMS.Add(new SqlParameter("Name", DRV.Name));
                SQLPARAMS.Add(new SqlParameter("Fam", DRV.Fam));
                SQLPARAMS.Add(new SqlParameter("nationCode", DRV.nationCode));
                SQLPARAMS.Add(new SqlParameter("IDDrivingLicence", ""));
                SQLPARAMS.Add(new SqlParameter("livingCity", 1));
                SQLPARAMS.Add(new SqlParameter("address", DRV.address));
                SQLPARAMS.Add(new SqlParameter("driverTel", DRV.driverTel));
                SQLPARAMS.Add(new SqlParameter("description", ""));
                RunSTP("STP_Insert_Driver", SQLPARAMS);
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("STP_Insert_Driver # " + E.Message);

            }
        }


        /// <summary>
        /// Inserts an insurance contract through STP_Insert_InsuranceInfo and then looks up its ID
        /// in tbl_InsuranceInfo by ContractNo and InsuranceCoName. Any failure outside the insert
        /// shows a message and returns a boxed Guid.Empty.
        /// </summary>
        private object InsertInsuContract(InsuInfo INSUINFO)
        {
            object INSUINFOID = Guid.Empty;
            try
            {
            List<SqlParameter> SQLPARAMS = new List<SqlParameter>();
            SQLPARAMS.Add(new SqlParameter("ContractNo", INSUINFO.ContractNo));
            // The stored procedure's InsuranceCoCode parameter is filled from InsuranceCoName, and
            // the same name is used for the lookup below.
            SQLPARAMS.Add(new SqlParameter("InsuranceCoCode", INSUINFO.InsuranceCoName));
            SQLPARAMS.Add(new SqlParameter("BranchCode", ""));
            SQLPARAMS.Add(new SqlParameter("BranchName", ""));
            SQLPARAMS.Add(new SqlParameter("OfficeCode", ""));
            // txtCMPCode is a WPF control, so its Text is read through the application dispatcher.
            // This lets the method be called from a thread other than the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { SQLPARAMS.Add(new SqlParameter("Company_Code", txtCMPCode.Text)); }));
            SQLPARAMS.Add(new SqlParameter("EndPoint", ""));
            // The contract is valid for the current day only: the date comes from Convert_Gr_Sh
            // applied to DateTime.Now, and the times run from 00:00:00 to 23:59:59.
            SQLPARAMS.Add(new SqlParameter("StartDate", Convert_Gr_Sh(System.DateTime.Now) + " 00:00:00" ));
            SQLPARAMS.Add(new SqlParameter("EndDate", Convert_Gr_Sh(System.DateTime.Now) + " 23:59:59"));
            SQLPARAMS.Add(new SqlParameter("Active", true));
            SQLPARAMS.Add(new SqlParameter("InsuTRC", false));
            SQLPARAMS.Add(new SqlParameter("IsCargo", false));
            SQLPARAMS.Add(new SqlParameter("InsuranceAgencyCode", ""));
            SQLPARAMS.Add(new SqlParameter("InsuranceAgencyName", ""));
            // A failed insert is swallowed on purpose in the flow: the lookup below still runs, so
            // a contract that already exists still yields its ID.
            try
            {
                RunSTP("STP_Insert_InsuranceInfo", SQLPARAMS);
            }
            catch 
            {
            }
            // GetFieldData receives a hand-built query with quotes doubled. ToString is called on
            // InsuranceCoName with no null check, so a null name throws, reaches the outer catch
            // and makes the method return Guid.Empty.
            INSUINFOID = GetFieldData("ID", "SELECT ID FROM tbl_InsuranceInfo WHERE ContractNo ='" + (INSUINFO.ContractNo ?? "").Replace("'", "''") + "' AND InsuranceCoName = '" + INSUINFO.InsuranceCoName.ToString().Replace("'", "''") + "'");
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("InsertInsuContract # " + E.Message);
            }
            return INSUINFOID;
            
        }

        /// <summary>
        /// Passes an insurance info ID, such as the value returned by InsertInsuContract, to
        /// STP_Insert_InsuranceInfoFromReplicatie.
        /// </summary>
        private void SaveInsuInfo(object ID)
        {
            try
            {
                List<SqlParameter> SQLPARAMS = new List<SqlParameter>();
                SQLPARAMS.Add(new SqlParameter("ID", ID));
                RunSTP("STP_Insert_InsuranceInfoFromReplicatie", SQLPARAMS);
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("STP_Insert_Driver # " + E.Message);

            }
        }

        /// <summary>
        /// Sends a vehicle to STP_Insert_Vehicle with its plaque number, plaque series and DamTC
        /// from VHL. TruckFactory is always 1 and the remaining fields are always empty strings.
        /// </summary>
        private void SaveSaferVehivle(string NOKart, Vehicle VHL)
        {
            try
            {
                List<SqlParameter> SQLPARAMS = new List<SqlParameter>();
                SQLPARAMS.Add(new SqlParameter("NOKART", NOKart));
                SQLPARAMS.Add(new SqlParameter("PlaqueNo", VHL.Plaque));
                SQLPARAMS.Add(new SqlParameter("PlaqueSeri", VHL.PlaqueSeri));
                SQLPARAMS.Add(new SqlParameter("DamTC", VHL.DamTC));
                SQLPARAMS.Add(new SqlParameter("TruckFactory", 1));
                SQLPARAMS.Add(new SqlParameter("TechnicalExamNo", ""));
                SQLPARAMS.Add(new SqlParameter("ThirdPolicy", ""));
                SQLPARAMS.Add(new SqlParameter("VIN", ""));
                SQLPARAMS.Add(new SqlParameter("OwnerState", ""));
                SQLPARAMS.Add(new SqlParameter("description", ""));
                RunSTP("STP_Insert_Vehicle", SQLPARAMS);
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("SaveSaferVehivle # " + E.Message);
            }
        }

        /// <summary>
        /// Keeps the label showing progress as value over maximum, for example "25 / 100".
        /// </summary>
        private void prgBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.lblPersent.Content = this.prgBar.Value.ToString() + " / " + this.prgBar.Maximum.ToString();
        }

        private void chkBLInfo_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Checks text in Persian-calendar form yyyy/MM/dd. It needs exactly 10 characters, slashes
        /// only at positions 4 and 7, digits everywhere else, a year of at least 1300, a month from
        /// 1 to 12 and a day from 1 to 31. Months 7 to 12 may not have day 31, and month 12 may
        /// have day 30 only in a leap year.
        /// </summary>
        private bool isValidDate(string _Date)
        {
            PersianCalendar SolarCal = new PersianCalendar();
            bool FlagIsValidDate = true;
            string Numbers = "0123456789";
            string Digit = "";
            int pos1 = 0;
            int pos2 = 0;

            if (_Date.Length != 10)
                return false;
            pos1 = _Date.IndexOf("/");
            if (pos1 == -1)
                return false;
            pos2 = _Date.LastIndexOf("/");
            // IndexOf finds the first slash and LastIndexOf the last. Requiring them at 4 and 7 in
            // a 10-character string means there are exactly two slashes. For example, "1400/1/015"
            // is rejected because its second slash sits at 6.
            if (pos1 != 4 || pos2 != 7)
                return false;
            for (int i = 0; i < _Date.Length; i++)
            {
                if (i == pos1 || i == pos2)
                    continue;
                Digit = _Date.Substring(i, 1);
                if (Numbers.IndexOf(Digit) == -1)
                {
                    return false;
                }
            }
            int m_year, m_month, m_day;
            // The digit loop above has already ensured that every part is made of decimal digits,
            // so these base-10 conversions cannot fail on format.
            m_year = Convert.ToInt16(_Date.Substring(0, pos1), 10);
            m_month = Convert.ToInt16(_Date.Substring(pos1 + 1, 2), 10);
            m_day = Convert.ToInt16(_Date.Substring(pos2 + 1, 2), 10);
            if (m_year < 1300)
            {
                FlagIsValidDate = false;
            }
            if (m_month < 1 || m_month > 12)
            {
                FlagIsValidDate = false;
            }
            if (m_day < 1 || m_day > 31)
            {
                FlagIsValidDate = false;
            }
            // In C# the & binds tighter than &&, so this reads as month > 6 and (month <= 12 and
            // day == 31). For example, "1400/07/31" is rejected while "1400/06/31" passes.
            if (m_month > 6 && m_month <= 12 & m_day == 31)
            {
                FlagIsValidDate = false;
            }
            if (m_month == 12)
            {

                bool IsLeapYear;
                // The leap-year test applies only to month 12. For example, "1400/12/30" passes
                // only when PersianCalendar counts 1400 as a leap year.
                IsLeapYear = SolarCal.IsLeapYear(m_year);
                if (m_day > 29 && !(IsLeapYear))
                {
                    FlagIsValidDate = false;
                }
            }
            return FlagIsValidDate;
        }

        /// <summary>
        /// Turns a Persian-calendar date split on '/' into the matching Gregorian date text
        /// formatted as yyyy/MM/dd. For example, "1400/01/01" gives 2021/03/21. If parsing or the
        /// calendar conversion throws, the catch leaves MiladiDate at DateTime.Now, so bad input
        /// returns today's date instead of an error.
        /// </summary>
        private string Convert_Sh_Gr(string Tarikh)
        {
            DateTime MiladiDate = DateTime.Now;
            int shYear, shMonth, shDay;
            try
            {
                shYear = int.Parse(Tarikh.Split('/')[0]);
                shMonth = int.Parse(Tarikh.Split('/')[1]);
                shDay = int.Parse(Tarikh.Split('/')[2]);
                PersianCalendar PC = new PersianCalendar();
                MiladiDate = PC.ToDateTime(shYear, shMonth, shDay, 0, 0, 0, 0);
            }
            catch { }
            return MiladiDate.ToString("yyyy/MM/dd");
        }

        /// <summary>
        /// IsChecked is a nullable bool. Only true or false change state: true enables both date
        /// boxes and sets IsBLData, false disables them and clears it, and an indeterminate null
        /// leaves everything as it was.
        /// </summary>
        private void chkBLInfo_Click(object sender, RoutedEventArgs e)
        {
            if (chkBLInfo.IsChecked == true)
            {
                this.txtAzTarikh.IsEnabled = true;
                this.txtTatarikh.IsEnabled = true;
                IsBLData = true;
            }

            if (chkBLInfo.IsChecked == false)
            {
                this.txtAzTarikh.IsEnabled = false;
                this.txtTatarikh.IsEnabled = false;
                IsBLData = false;
            }
        }

        /// <summary>
        /// An empty box is accepted. Any other invalid text shows a message, is cleared and gets
        /// focus back, so the user cannot leave the box holding a bad date.
        /// </summary>
        private void txtAzTarikh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (isValidDate(this.txtAzTarikh.Text) == false && txtAzTarikh.Text != "")
            {
                System.Windows.Forms.MessageBox.Show("تاریخ اشتباه وارد شده دوباره سعی کنید");
                txtAzTarikh.Text = "";
                txtAzTarikh.Focus();
            }
            
        }

        /// <summary>
        /// Applies the same rule as the start-date box: empty is allowed, invalid text is cleared
        /// and the box is focused again.
        /// </summary>
        private void txtTatarikh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (isValidDate(this.txtTatarikh.Text) == false && txtTatarikh.Text != "")
            {
                System.Windows.Forms.MessageBox.Show("تاریخ اشتباه وارد شده دوباره سعی کنید");
                txtTatarikh.Text = "";
                txtTatarikh.Focus();
            }
        }

        /// <summary>
        /// Lets the user pick one .bak file and restores it with Restore_DB. Cancelling the dialog
        /// does nothing.
        /// </summary>
        private void btnGetBack_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fdlg = new OpenFileDialog();
            fdlg.Filter = "All Files (*.bak)|*.bak";
            fdlg.FilterIndex = 1;
            fdlg.Multiselect = false;

            if (fdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string BackPath = fdlg.FileName;
                Restore_DB(BackPath);

            }
        }

        /// <summary>
        /// Selecting this source switches the window to SABABACK and leaves only the backup button
        /// enabled. Window_Closed detaches the database later because of this state.
        /// </summary>
        private void radioButton3_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.SABABACK;
            this.btnGetBack.IsEnabled = true;
        }

        /// <summary>
        /// Restores database amirkabir2a from the chosen .bak file. The command runs on a MASTER
        /// connection and places the data and log files next to the backup file.
        /// </summary>
        public void Restore_DB(string BackPath)
        {
            try
            {
                using (SqlConnection SqlConn = new SqlConnection(Init_Connection("MASTER")))
                {
                    SqlConn.Open();
                    using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                    {
                        FileInfo FI = new FileInfo(BackPath);
                        string BackDir = FI.Directory.ToString();
                        // The MOVE clauses name the logical files amirkabir2a_Data and
                        // amirkabir2a_Log, so the restore fails unless the backup contains files
                        // with those logical names. For example, D:\bk\a.bak places
                        // amirkabir2a.mdf and amirkabir2a_log.ldf in D:\bk.
                        string SQLSTR = "RESTORE DATABASE amirkabir2a FROM DISK = '" + BackPath.Replace("'", "''") + "' WITH RECOVERY, MOVE 'amirkabir2a_Data' TO  '" + BackDir.Replace("'", "''") + "\\amirkabir2a.mdf' , MOVE 'amirkabir2a_Log' TO '" + BackDir.Replace("'", "''") + "\\amirkabir2a_log.ldf' ";
                        SqlCmd.CommandText = SQLSTR;
                        SqlCmd.CommandTimeout = 0;
                        SqlCmd.CommandType = CommandType.Text;
                        SqlCmd.ExecuteNonQuery();
                    }
                    SqlConn.Close();
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("Restore_DB # " + E.Message);
            }
        }

        /// <summary>
        /// Restores database CYVELIN1 from a .bak file. The backup's logical files Cyvelin_Data and
        /// Cyvelin_log are moved to Cyvelin_Data.mdf and Cyvelin_log.ldf in the backup's folder. No
        /// recovery option is given, and SQL Server then uses its default, WITH RECOVERY.
        /// </summary>
        public void Restore_EBLDB(string BackPath)
        {
            try
            {
                using (SqlConnection SqlConn = new SqlConnection(Init_Connection("MASTER")))
                {
                    SqlConn.Open();
                    using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                    {
                        FileInfo FI = new FileInfo(BackPath);
                        string BackDir = FI.Directory.ToString();
                        SqlCmd.CommandTimeout = 0;
                        SqlCmd.CommandType = System.Data.CommandType.Text;
                        string SQLSTR = "RESTORE DATABASE CYVELIN1 FROM DISK = '" + BackPath.Replace("'", "''") + "' WITH  MOVE 'Cyvelin_Data' TO '" + BackDir.Replace("'", "''") + "\\Cyvelin_Data.mdf' , MOVE 'Cyvelin_log' TO '" + BackDir.Replace("'", "''") + "\\Cyvelin_log.ldf' ";
                        SqlCmd.CommandText = SQLSTR;
                        SqlCmd.ExecuteNonQuery();
                    }
                    SqlConn.Close();
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("Restore_EBLDB " + E.Message);
            }
        }

        /// <summary>
        /// On close, the database picked for the current mode is detached: amirkabir2a modes
        /// through DeatachDB, and the attached CYVELIN1 in EBL mode. Other modes detach nothing.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            
            // Clearing the pools first closes idle pooled connections that would otherwise keep
            // sessions open on the database that is about to be detached.
            SqlConnection.ClearAllPools();
            if (CURRENTSTATE == REPSTATE.SABABACK || CURRENTSTATE == REPSTATE.SABAPATH)
            {
                DeatachDB();
            }

            if (CURRENTSTATE == REPSTATE.EBL)
            {
                DeatachEBLDB();
            }
        }

        /// <summary>
        /// Selecting this source switches the window to EBL mode, where a folder of database files
        /// is attached, and enables only the folder button.
        /// </summary>
        private void radioButton4_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.EBL;
            this.btnGetEBL.IsEnabled = true;
        }

        /// <summary>
        /// Lets the user choose a folder and attaches the CYVELIN1 files found there. Cancelling
        /// does nothing.
        /// </summary>
        private void btnGetEBL_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fdlg = new FolderBrowserDialog();
            if (fdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string DBPath = fdlg.SelectedPath;
                Attach_EBLDB(DBPath);
            }
        }

        /// <summary>
        /// Attaches CYVELIN1 from the given folder. If a database with that name already exists, it
        /// is detached first, because CREATE DATABASE fails on a name that is in use.
        /// </summary>
        public void Attach_EBLDB(string Path)
        {
            try
            {
                if (ExistDB("CYVELIN1") == false)
                {
                    
                    Attach_EBLDBFile(Path);
                }
                else
                {
                    // DeatachEBLDB catches its own errors, so the attach below is still tried
                    // after a failed detach and then reports its own error.
                    DeatachEBLDB();                    
                    Attach_EBLDBFile(Path);
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("Attach_EBLDB " + E.Message);
            }
        }

        /// <summary>
        /// Attaches CYVELIN1 with CREATE DATABASE ... FOR ATTACH. The folder must hold files named
        /// Cyvelin_Data.MDF and Cyvelin_Data_log.LDF. For example, Path D:\db uses
        /// D:\db\Cyvelin_Data.MDF.
        /// </summary>
        public void Attach_EBLDBFile(string Path)
        {
            try
            {
                using (SqlConnection SqlConn = new SqlConnection(Init_Connection("MASTER")))
                {
                    SqlConn.Open();
                    using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                    {
                        string SQLSTR = "CREATE DataBase CYVELIN1 ON (FILENAME = '" + Path.Replace("'", "''") + "\\Cyvelin_Data.MDF'), " +
                                        "   (FILENAME = '" + Path.Replace("'", "''") + "\\Cyvelin_Data_log.LDF') FOR ATTACH";

                        SqlCmd.CommandText = SQLSTR;
                        SqlCmd.CommandType = System.Data.CommandType.Text;
                        SqlCmd.CommandTimeout = 0;
                        SqlCmd.ExecuteNonQuery();
                    }
                    SqlConn.Close();
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("Attach_EBLDBFile " + E.Message);
            }
        }

        /// <summary>
        /// Detaches CYVELIN1 only when ExistDB reports it exists. The call runs on a MASTER
        /// connection, since a session using the database would keep the detach from succeeding.
        /// </summary>
        public void DeatachEBLDB()
        {
            try
            {
                if (ExistDB("CYVELIN1") == true)
                {
                    using (SqlConnection SqlConn = new SqlConnection(Init_Connection("MASTER")))
                    {
                        SqlConn.Open();
                        using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                        {
                            SqlCmd.CommandType = System.Data.CommandType.Text;
                            SqlCmd.CommandTimeout = 0;
                            // Passing 'true' as the second argument of sp_detach_db skips the
                            // UPDATE STATISTICS step before the detach.
                            SqlCmd.CommandText = "EXEC sp_detach_db 'CYVELIN1', 'true'";
                            SqlCmd.ExecuteNonQuery();
                        }
                        SqlConn.Close();
                    }
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("DeatachEBLDB " + E.Message);
            }
        }

        /// <summary>
        /// Selecting this source switches the window to RMTO mode and leaves only btnGetRMTO
        /// enabled.
        /// </summary>
        private void rbFromRMTO_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.RMTO;
            btnGetRMTO.IsEnabled = true;
        }

        /// <summary>
        /// Switches the window to ALMAS mode. Every source button stays disabled in this mode.
        /// </summary>
        private void rbAlmas_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.ALMAS;
        }

        /// <summary>
        /// Disables every source button so that each mode handler can then enable just its own. The
        /// null test covers a Checked event raised while the window's controls are still being
        /// created. Only btnGetBack is tested, so the other buttons are assumed to exist whenever
        /// it does.
        /// </summary>
        private void DisableAllBTN()
        {
            if (this.btnGetBack != null)
            {
                this.btnGetBack.IsEnabled = false;
                this.btnGetPath.IsEnabled = false;
                this.btnGetEBL.IsEnabled = false;
                this.btnGetEBLBack.IsEnabled = false;
                this.btnGetExcelk.IsEnabled = false;
                this.btnGetRMTO.IsEnabled = false;
            }
        }
        

        /// <summary>
        /// Selecting this source switches the window to EBLBACK mode and enables only the button
        /// that picks a CYVELIN1 backup file.
        /// </summary>
        private void rbEBLBackUP_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.EBLBACK;
            btnGetEBLBack.IsEnabled = true;
        }

        /// <summary>
        /// Lets the user pick one .bak file and restores it as CYVELIN1 with Restore_EBLDB.
        /// Cancelling the dialog does nothing.
        /// </summary>
        private void btnGetEBLBack_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fdlg = new OpenFileDialog();
            fdlg.Filter = "All Files (*.bak)|*.bak";
            fdlg.FilterIndex = 1;
            fdlg.Multiselect = false;

            if (fdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string BackPath = fdlg.FileName;
                Restore_EBLDB(BackPath);

            }
        }

        private void btnGetAlmas_Click(object sender, RoutedEventArgs e)
        {
            

        }
        
    }
}
