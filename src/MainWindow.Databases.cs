/*
 * Builds connection strings for several local SQL Server instances and checks whether a database
 * exists on each. It also detaches and re-attaches the amirkabir2a database from a folder the user
 * picks, turns on CLR and sets the CYVELIN database read-write, and recreates views and stored
 * procedures by dropping and then creating them. The radio buttons set CURRENTSTATE, which
 * Init_ConnectionCyvelin reads to pick its server, so a mode must be chosen before those
 * connections are made. Picking a folder runs Attach_DB, which goes through ExistDB, DeatachDB and
 * Attach_DBFile in that order. Failures are shown in message boxes instead of being thrown, so
 * callers only see default results such as false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data ;
using System.Data.SqlClient ;

namespace DataReplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Global Functions
        /// <summary>
        /// Returns a Windows-authenticated connection string for the local SQLFATCA instance, with
        /// Catalog inserted into the string as given. MultipleActiveResultSets lets one connection
        /// hold more than one open reader. Any exception is rethrown as a plain Exception that
        /// carries only the message, so the original type and stack trace are lost.
        /// </summary>
        public string Init_ConnectionBahaee(string Catalog)
        {
            try
            {
                string CONN;
                CONN = "Server = .\\SQLFATCA; Database = " + Catalog + ";Integrated Security=True;MultipleActiveResultSets=True;";
                return CONN;
            }
            catch (Exception E)
            {
                throw new System.Exception(E.Message);
            }
        }

        // Transport
        public string  Init_ConnectionCyvelin(string Catalog)
        {
            string CONN = "";
            // The server depends on the current mode. In SABABACK or SABAPATH the string targets
            // the IEBLS instance; in every other state it targets Cyvelin_Transport. Both use a
            // SQL login instead of Windows authentication. For example, after radioButton2_Checked
            // sets SABAPATH, Init_ConnectionCyvelin("MASTER") points at IEBLS's master database.
            if (CURRENTSTATE != REPSTATE.SABABACK && CURRENTSTATE != REPSTATE.SABAPATH)
                CONN = "Data Source=.\\Cyvelin_Transport;Initial Catalog=" + Catalog + ";Asynchronous Processing=True;MultipleActiveResultSets=True;User ID=sa;Password=<PASSWORD>;TrustServerCertificate=True";
            else
                CONN = "Server = .\\IEBLS;Database=" + Catalog + ";User Id=sa;Password=<PASSWORD>;Persist Security Info=false;Integrated Security=false;Asynchronous Processing=True;";
            return CONN;
        }

        /// <summary>
        /// Turns null, DBNull.Value and bare System.Object instances into an empty string and
        /// returns any other value unchanged. For example, a DBNull read from a reader becomes "",
        /// while a boxed 5 comes back as 5. The check compares the exact type name, so subclasses
        /// of object are never replaced. The return type stays object, so callers still have to
        /// cast.
        /// </summary>
        public static object CHKNull(object Value)
        {
            if (Value == null || Value == System.DBNull.Value || Value.GetType().ToString() == "System.Object") { return ""; }
            else { return Value; }
        }
        #endregion

        #region Mans_Function
        /// <summary>
        /// Clears the buttons first and then enables only the path button, so DisableAllBTN cannot
        /// undo that enable. This makes folder selection available only in SABAPATH mode.
        /// </summary>
        private void radioButton2_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.SABAPATH;
            btnGetPath.IsEnabled = true;
        }

        /// <summary>
        /// Switches to CYVELIN mode. The path button is not re-enabled here, so after DisableAllBTN
        /// folder selection stays off in this mode.
        /// </summary>
        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.CYVELIN;
        }


        private void btnGetPath_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms dialog is used from WPF to choose a folder. If the user cancels, nothing
            // happens.
            System.Windows.Forms.FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();
            if(FBD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string FolderPath = FBD.SelectedPath;
                // The chosen folder must directly hold amirkabir2a.MDF and amirkabir2a_log.LDF,
                // because Attach_DBFile adds those file names to it.
                Attach_DB(FolderPath);
            }
        }
        #endregion

        #region Database_Exist_Attach_Deatach
        /// <summary>
        /// Looks up an exact database name in master.sys.databases on the Init_Connection server.
        /// It returns true only when a row comes back with a non-empty name. A null DB is replaced
        /// by "", which matches no database, so the result is false. A SqlException shows a message
        /// and also returns false, so a server that cannot be reached looks the same as a missing
        /// database.
        /// </summary>
        private bool ExistDB(string DB)
        {
            bool RetVal = false;
            string Fname = "";
            try
            {
                using (SqlConnection CON = new SqlConnection(Init_Connection("MASTER")))
                {
                    CON.Open();
                    using (SqlCommand CMD = CON.CreateCommand())
                    {
                        CMD.CommandType = CommandType.Text;
                        // A timeout of 0 makes the command wait with no time limit.
                        CMD.CommandTimeout = 0;
                        CMD.CommandText = "SELECT name FROM master.sys.databases WHERE name = @name";
                        CMD.Parameters.AddWithValue("@name", DB ?? "");
                        // CloseConnection closes the connection when the reader is disposed. The
                        // later CON.Close() then runs on an already-closed connection, and that
                        // call does nothing.
                        using (SqlDataReader rd = CMD.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            if (rd.Read()) { Fname = (string)rd["name"]; }
                            // Fname only changes when a row was read, so no row leaves it "" and
                            // gives false.
                            if (Fname == "") { RetVal = false; } else { RetVal = true; }
                        }
                    }
                    CON.Close();
                }
            }
            catch (SqlException E)
            {
                System.Windows.Forms.MessageBox.Show("ExistDB # " + E.Message);
            }
            return RetVal;
        }

        /// <summary>
        /// Runs the same existence check on the Init_ConnectionCyvelin server, so the instance
        /// searched depends on CURRENTSTATE at the moment of the call. The message prefix shows
        /// which variant failed.
        /// </summary>
        private bool ExistDBSABA(string DB)
        {
            bool RetVal = false;
            string Fname = "";
            try
            {
                using (SqlConnection CON = new SqlConnection(Init_ConnectionCyvelin("MASTER")))
                {
                    CON.Open();
                    using (SqlCommand CMD = CON.CreateCommand())
                    {
                        CMD.CommandType = CommandType.Text;
                        CMD.CommandTimeout = 0;
                        CMD.CommandText = "SELECT name FROM master.sys.databases WHERE name = @name";
                        CMD.Parameters.AddWithValue("@name", DB ?? "");
                        using (SqlDataReader rd = CMD.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            if (rd.Read()) { Fname = (string)rd["name"]; }
                            if (Fname == "") { RetVal = false; } else { RetVal = true; }
                        }
                    }
                    CON.Close();
                }
            }
            catch (SqlException E)
            {
                System.Windows.Forms.MessageBox.Show("ExistDBSABA # " + E.Message);
            }
            return RetVal;
        }

        /// <summary>
        /// Runs the same existence check through Init_ConnectionAlmas, with its own message prefix.
        /// </summary>
        private bool ExistDBALMAS(string DB)
        {
            bool RetVal = false;
            string Fname = "";
            try
            {
                using (SqlConnection CON = new SqlConnection(Init_ConnectionAlmas("MASTER")))
                {
                    CON.Open();
                    using (SqlCommand CMD = CON.CreateCommand())
                    {
                        CMD.CommandType = CommandType.Text;
                        CMD.CommandTimeout = 0;
                        CMD.CommandText = "SELECT name FROM master.sys.databases WHERE name = @name";
                        CMD.Parameters.AddWithValue("@name", DB ?? "");
                        using (SqlDataReader rd = CMD.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            if (rd.Read()) { Fname = (string)rd["name"]; }
                            if (Fname == "") { RetVal = false; } else { RetVal = true; }
                        }
                    }
                    CON.Close();
                }
            }
            catch (SqlException E)
            {
                System.Windows.Forms.MessageBox.Show("ExistDBALMAS # " + E.Message);
            }
            return RetVal;
        }

        /// <summary>
        /// Runs the same existence check on the SQLFATCA instance from Init_ConnectionBahaee. An
        /// exception other than SqlException is not caught here.
        /// </summary>
        private bool ExistDBBAHAEE(string DB)
        {
            bool RetVal = false;
            string Fname = "";
            try
            {
                using (SqlConnection CON = new SqlConnection(Init_ConnectionBahaee("MASTER")))
                {
                    CON.Open();
                    using (SqlCommand CMD = CON.CreateCommand())
                    {
                        CMD.CommandType = CommandType.Text;
                        CMD.CommandTimeout = 0;
                        CMD.CommandText = "SELECT name FROM master.sys.databases WHERE name = @name";
                        CMD.Parameters.AddWithValue("@name", DB ?? "");
                        using (SqlDataReader rd = CMD.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            if (rd.Read()) { Fname = (string)rd["name"]; }
                            if (Fname == "") { RetVal = false; } else { RetVal = true; }
                        }
                    }
                    CON.Close();
                }
            }
            catch (SqlException E)
            {
                System.Windows.Forms.MessageBox.Show("ExistDBBAHAEE # " + E.Message);
            }
            return RetVal;
        }
            
        /// <summary>
        /// Attaches amirkabir2a from Path, detaching it first if a database with that name already
        /// exists. CREATE DATABASE ... FOR ATTACH fails when the name is taken, so the order
        /// matters: detach, then attach. DeatachDB checks existence again before it detaches.
        /// </summary>
        public void Attach_DB(string Path)
        {
                try
                {
                    if (ExistDB("amirkabir2a") == false)
                    { Attach_DBFile(Path); }
                    else
                    {
                        DeatachDB();
                        Attach_DBFile(Path);
                    }
                }
                catch (SqlException E)
                {
                    System.Windows.Forms.MessageBox.Show("Attach_DB # " + E.Message);
                }
         }

        /// <summary>
        /// Attaches the data file and the log file found under Path as the database amirkabir2a on
        /// the Init_Connection server. The SQL Server service opens the files itself, so the path
        /// must be reachable from the server and not just from this process.
        /// </summary>
        public void Attach_DBFile(string Path)
        {
            try
            {
                using (SqlConnection CON = new SqlConnection(Init_Connection("MASTER")))
                {
                    CON.Open();
                    using (SqlCommand CMD = CON.CreateCommand())
                    {
                        // File names in CREATE DATABASE cannot be passed as parameters, so single
                        // quotes are doubled to keep the path inside the T-SQL string literal. For
                        // example, C:\Data\O'Neil becomes 'C:\Data\O''Neil\amirkabir2a.MDF'. A
                        // null Path becomes "", which leaves "\amirkabir2a.MDF".
                        string SafePath = (Path ?? "").Replace("'", "''");
                        string SQLCMD = "CREATE DataBase amirkabir2a ON (FILENAME = '" + SafePath + "\\amirkabir2a.MDF'),    (FILENAME = '" + SafePath + "\\amirkabir2a_log.LDF') FOR ATTACH";
                        CMD.CommandText = SQLCMD;
                        CMD.CommandType = CommandType.Text;
                        CMD.CommandTimeout = 0;
                        CMD.ExecuteNonQuery();
                    }
                    CON.Close();
                }
            }
            catch(Exception E)
            {
                // Catches every exception type, so an attach error never reaches Attach_DB's
                // handler.
                System.Windows.Forms.MessageBox.Show("Attach_DBFile # " + E.Message);               
            }
        }

        /// <summary>
        /// Detaches amirkabir2a only when ExistDB finds it, so calling this when it is already gone
        /// does nothing.
        /// </summary>
        public void DeatachDB()
        {
            try
            {
                if (ExistDB("amirkabir2a"))
                {
                    using (SqlConnection CON = new SqlConnection(Init_Connection("MASTER")))
                    {
                        CON.Open();
                        using (SqlCommand CMD = CON.CreateCommand())
                        {
                            CMD.CommandType = CommandType.Text;
                            CMD.CommandTimeout = 0;
                            // The second argument of sp_detach_db is skipchecks. 'true' skips the
                            // statistics update before the detach. The detach fails while other
                            // sessions use the database. In that case the error is shown here, and
                            // Attach_DB still goes on to the attach, which then reports that the
                            // name is taken.
                            CMD.CommandText = "EXEC sp_detach_db 'amirkabir2a', 'true'";
                            CMD.ExecuteNonQuery();
                        }
                        CON.Close();
                    }
                }
            }
            catch (SqlException E)
            {
                System.Windows.Forms.MessageBox.Show("DeatachDB # " + E.Message);
            }
        }
        #endregion

        #region MultiFunciton
        
        /// <summary>
        /// Turns on the server option 'CLR Enabled' and then sets the CYVELIN database to
        /// READ_WRITE, using two separate connections from Init_Connection("CYVELIN"). Both steps
        /// need server-level or database-owner rights. A failure in the first step skips the
        /// second, because both share one try block.
        /// </summary>
        public void EnableCLRsaUser()
        {
            try
            {
                using (SqlConnection CON = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    CON.Open();
                    using (SqlCommand CMD = CON.CreateCommand())
                    {
                        // CLR user-defined types, such as the PersianDateTime that the procedures
                        // below call with :: syntax, can only run on a server where this option is
                        // on.
                        CMD.CommandText = "SP_CONFIGURE 'CLR Enabled', 1";
                        CMD.CommandType = CommandType.Text;
                        CMD.CommandTimeout = 0;
                        CMD.ExecuteNonQuery();
                        // sp_configure only stores the new value. RECONFIGURE makes it take effect
                        // without restarting the server.
                        CMD.CommandText = "RECONFIGURE";
                        CMD.ExecuteNonQuery();
                    }
                    CON.Close();
                }

                using (SqlConnection CON = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    CON.Open();
                    using (SqlCommand CMD2 = CON.CreateCommand())
                    {
                        // NO_WAIT makes the ALTER fail at once, instead of waiting, if it cannot
                        // finish immediately.
                        CMD2.CommandText = "ALTER DATABASE [CYVELIN] SET READ_WRITE WITH NO_WAIT";
                        CMD2.CommandType = CommandType.Text;
                        CMD2.CommandTimeout = 0;
                        CMD2.ExecuteNonQuery();
                    }

                    CON.Close();
                }
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show("EnableCLRsaUser # " + E.Message);               
            }
            
        }
        #endregion

        #region Create_Some_Views_StProc
        /// <summary>
        /// Recreates three views through SQL_RUN and two procedures through SQL_SABARUN. Each DROP
        /// and each CREATE is sent as its own batch, because CREATE VIEW and CREATE PROCEDURE must
        /// be the first statement in a batch. Every object is dropped before it is created; if the
        /// drop batch fails, the CREATE fails because the object already exists.
        /// </summary>
        private void Create_Views()
        {
            string SQL = "";
            // The legacy sysobjects catalog is used together with IsView, so the drop only runs
            // when the existing object is a view.
            SQL = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[View_CyvelinData]') and OBJECTPROPERTY(id, N'IsView') = 1) \n";
            SQL = SQL + "DROP VIEW [dbo].[View_CyvelinData] \n" ;
            SQL_RUN(SQL);
            // View_CyvelinData uses an inner join to Cities, so profiles without a matching city
            // are left out. Missing Fam, PostalCode, economicCode (shown as Nation) and Law get
            // the defaults '', '', '0' and 0. GROUP BY lists every selected expression exactly as
            // written, so it removes duplicate rows the way DISTINCT would.
            SQL = "CREATE VIEW [dbo].[View_CyvelinData] \n";
            SQL = SQL + "AS \n";
            SQL = SQL + "SELECT     dbo.personProfiles.ID , dbo.personProfiles.xID AS Code, dbo.personProfiles.name, ISNULL(dbo.personProfiles.Fam, N'') AS Family, \n";
            SQL = SQL + "                      ISNULL(dbo.personProfiles.economicCode, N'0') AS Nation, ISNULL(dbo.personProfiles.Law, 0) AS Law, dbo.personProfiles.address, \n";
            SQL = SQL + "                      ISNULL(dbo.personProfiles.PostalCode, '') AS PostalCode, dbo.personProfiles.tels, dbo.personProfiles.fax, dbo.Cities.cityXID AS City \n";
            SQL = SQL + "FROM         dbo.personProfiles INNER JOIN \n";
            SQL = SQL + "                      dbo.Cities ON dbo.personProfiles.city = dbo.Cities.ID \n";
            SQL = SQL + "GROUP BY dbo.personProfiles.ID , dbo.personProfiles.xID, dbo.personProfiles.name, ISNULL(dbo.personProfiles.Fam, N''), ISNULL(dbo.personProfiles.economicCode, N'0'), \n";
            SQL = SQL + "                      dbo.personProfiles.address, ISNULL(dbo.personProfiles.PostalCode, ''), dbo.personProfiles.tels, dbo.personProfiles.fax, \n";
            SQL = SQL + "                      ISNULL(dbo.personProfiles.Law, 0), dbo.Cities.cityXID \n";
            SQL_RUN(SQL);

            SQL = "";
            SQL = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[View_BLS]') and OBJECTPROPERTY(id, N'IsView') = 1) \n";
            SQL = SQL + "DROP VIEW [dbo].[View_BLS] \n";
            SQL_RUN(SQL);
            // View_BLS keeps orderVehicles as the preserved side of every join, so each vehicle
            // row appears even without a receiver, driver, vehicle, type or order. Those columns
            // are then NULL. Many output columns are filled with fixed constants instead of joined
            // data.
            SQL = "CREATE VIEW [dbo].[View_BLS] \n";
            SQL = SQL + "AS \n";
            SQL = SQL + "SELECT     dbo.goods.xID AS Goods, dbo.orders.loadCaption AS GoodCaption, dbo.loadUnits.xID AS Unit, dbo.orderVehicles.loadWeight2 AS NetWeight, dbo.orderVehicles.loadAmount2 AS LoadCount, \n";
            SQL = SQL + "                      dbo.orders.loadPrice AS GoodValue, 0 AS Igneous, 0 AS Traffic, 0 AS TypeTraffic, 0 AS Dangerous , dbo.orderVehicles.vehicleWeightFull AS FullBascule, dbo.orderVehicles.vehicleWeightEmpty AS EmptyBascule, \n";
            SQL = SQL + "                      dbo.orderVehicles.loadWeight AS Weight, '00000000-0000-0000-0000-000000000000' AS OrderCode, '00000000-0000-0000-0000-000000000000' AS DocNumber, dbo.orderVehicles.isCanceled , \n";
            SQL = SQL + "                      '00000000-0000-0000-0000-000000000000' AS ContractID, dbo.orderVehicles.ID AS CyvelinID, dbo.orderVehicles.BLDate, dbo.orderVehicles.BLNo, dbo.orderVehicles.BLSerial, \n";
            SQL = SQL + "                      dbo.orderVehicles.TONo, dbo.orderVehicles.TODate, dbo.orderVehicles.ladingTime, '' AS OwnerPreName, '' AS OwnerFamily, '' AS OwnerPostalCode, '' AS OwnerState, '' AS OwnerMobile, \n";
            // drivers and Cities are joined twice under aliases, once for driverID and once for
            // driver2ID, so each driver gets its own living city. dbo.Coded is applied to each
            // NO_KART value.
            SQL = SQL + "                      dbo.Coded(dbo.drivers.NO_KART) AS Drv1NoKart, dbo.drivers.driverTel AS Drv1Tel, dbo.drivers.address AS Drv1address, Cities_1.cityXID AS Drv1livingCity, dbo.Coded(drivers_1.NO_KART) \n";
            SQL = SQL + "                      AS Drv2NoKart, drivers_1.driverTel AS Drv2Tel, drivers_1.address AS Drv2address, Cities_2.cityXID AS Drv2livingCity, dbo.Coded(dbo.vehicles.NO_KART) AS VHLNoKart, \n";
            SQL = SQL + "                      dbo.vehicleTypes.vehicleTypeCode AS TruckType, dbo.orderVehicles.BLDesc AS BLDes, '' AS Auxiliary, '' AS CustomsDeclaration, '' AS CustomsDoc, '' AS ContainerNo, '' AS SealedNo, \n";
            SQL = SQL + "                      dbo.orders.senderID, dbo.orderReceivers.receiverID, dbo.orderVehicles.prcTotalFare, dbo.orderVehicles.prcPreFare \n";
            SQL = SQL + "FROM         dbo.orderReceivers RIGHT OUTER JOIN \n";
            SQL = SQL + "                      dbo.orderVehicles ON dbo.orderReceivers.ID = dbo.orderVehicles.orderReceiverID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.vehicles ON dbo.orderVehicles.vehicleID = dbo.vehicles.ID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.drivers ON dbo.orderVehicles.driverID = dbo.drivers.ID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.Cities AS Cities_1 ON dbo.drivers.livingCity = Cities_1.ID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.drivers AS drivers_1 ON dbo.orderVehicles.driver2ID = drivers_1.ID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.Cities AS Cities_2 ON drivers_1.livingCity = Cities_2.ID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.vehicleTypes ON dbo.orderVehicles.vehicleTypeID = dbo.vehicleTypes.ID LEFT OUTER JOIN \n";
            // This is a nested join. orders is joined first to loadUnits and goods, and then that
            // whole group is joined to orderVehicles by the trailing ON orderID. As a result,
            // goods and units only appear for rows that have an order.
            SQL = SQL + "                      dbo.orders LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.loadUnits ON dbo.orders.loadUnitID = dbo.loadUnits.ID LEFT OUTER JOIN \n";
            SQL = SQL + "                      dbo.goods ON dbo.orders.loadID = dbo.goods.ID ON dbo.orderVehicles.orderID = dbo.orders.ID \n";
            SQL_RUN(SQL);
            SQL = "";
            SQL = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[View_BLCalcReg]') and OBJECTPROPERTY(id, N'IsView') = 1) \n";
            SQL = SQL + "DROP VIEW [dbo].[View_BLCalcReg] \n";
            SQL_RUN(SQL);
            // View_BLCalcReg uses an inner join, so BLCalcReg rows whose FinanceFactorsID has no
            // financeFactors row are not returned.
            SQL = "CREATE VIEW [dbo].[View_BLCalcReg] \n";
            SQL = SQL + "AS \n";
            SQL = SQL + "SELECT     dbo.BLCalcReg.orderVehicleID, dbo.BLCalcReg.amount, dbo.financeFactors.MandatoryCode \n";
            SQL = SQL + "FROM         dbo.BLCalcReg INNER JOIN \n";
            SQL = SQL + "                      dbo.financeFactors ON dbo.BLCalcReg.FinanceFactorsID = dbo.financeFactors.ID \n";
            SQL_RUN(SQL);
            //Stored Proce 
            SQL = "";
            // Type 'P' is a T-SQL procedure and 'PC' is a CLR procedure, so the drop covers both
            // kinds.
            SQL = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLCalcRegFromOldCyvelin]') AND type in (N'P', N'PC')) \n";
            SQL = SQL + "DROP PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] \n";
            SQL_SABARUN(SQL);
            // Maps MandatoryCode to a finance factor id and passes it to STP_Insert_BLCalcReg.
            // Codes 6, 12, 13 and 14 map to fixed ids with no lookup; for example, 12 takes the
            // second constant. Any other code reads the first profile whose name matches the LIKE
            // pattern, then the first factor in that profile with the same MandatoryCode. If
            // nothing matches, NULL is passed on. TOP 1 has no ORDER BY, so when several rows
            // match, which one is chosen is not fixed.
            SQL = "CREATE PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] ( @orderVehicleID uniqueidentifier , \n";
            SQL = SQL + "                                                          @MandatoryCode tinyint , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t\t\t              @amount real) AS \n";
            SQL = SQL + "BEGIN \n";
            SQL = SQL + "\t\tDECLARE @CNT INT \n";
            SQL = SQL + "\t\tdeclare @FinanceProfile uniqueidentifier \n";
            SQL = SQL + "\t\tdeclare @FinanceFactorID uniqueidentifier \n";
            
            SQL = SQL + "\t\tIF (@MandatoryCode = 6) \n";
            SQL = SQL + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'11111111-1111-1111-1111-111111111111') \n";
            SQL = SQL + "\t\tELSE \n";
            SQL = SQL + "\t\tIF (@MandatoryCode = 12) \n";
            SQL = SQL + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'22222222-2222-2222-2222-222222222222') \n";
            SQL = SQL + "\t\tELSE \n";
            SQL = SQL + "\t\tIF (@MandatoryCode = 13) \n";
            SQL = SQL + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'33333333-3333-3333-3333-333333333333') \n";
            SQL = SQL + "\t\tELSE \n";
            SQL = SQL + "\t\tIF (@MandatoryCode = 14) \n";
            SQL = SQL + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'44444444-4444-4444-4444-444444444444') \n";
            SQL = SQL + "\t\tELSE BEGIN \n";
            SQL = SQL + "\t\t\tSELECT  TOP 1 @FinanceProfile = ID \n";
            SQL = SQL + "\t\t\tFROM     tbl_FinanceProfiles \n";
            SQL = SQL + "\t\t\tWHERE     (FainanceProfileName LIKE N'%ضرایب مالی%') \n";
            SQL = SQL + "\t\t\tSELECT  TOP 1 @FinanceFactorID = ID \n";
            SQL = SQL + "\t\t\tFROM     tbl_FinanceFactors \n";
            SQL = SQL + "\t\t\tWHERE     (ProfileID = @FinanceProfile) AND (MandatoryCode = @MandatoryCode) \n";
            SQL = SQL + "\t\tEND \n";
            SQL = SQL + "\t\tEXEC STP_Insert_BLCalcReg @orderVehicleID , @FinanceFactorID , @amount \n";
            SQL = SQL + "END \n";
            SQL_SABARUN(SQL);           
            SQL = "";
            SQL = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLFormOldCyvelin]') AND type in (N'P', N'PC')) \n";
            SQL = SQL + "DROP PROCEDURE [dbo].[STP_Insert_BLFormOldCyvelin] \n";
            SQL_SABARUN(SQL);
            // Inserts or updates a row in tbl_OrderVehicles, keyed on BLNumber and BLSerial.
            // Mob_City_Code and MekanizmCode default to '0', so callers may leave them out. The
            // body has no BEGIN after AS, so everything to the end of this batch is part of the
            // procedure.
            SQL = "CREATE PROCEDURE [dbo].[STP_Insert_BLFormOldCyvelin] ( @ID uniqueidentifier , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @BLDate nvarchar(50) , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @TODate nvarchar(50) , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @BLNumber numeric , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @TONumber numeric , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @BLSerial nvarchar(7) , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @LadingTime nvarchar(50) , \n";
            SQL = SQL + "\t\t\t\t\t\t\t\t\t               @Owner uniqueidentifier , \n";
            SQL = SQL + "                                                   @Goods uniqueidentifier , \n";
            SQL = SQL + "                                                   @Sender uniqueidentifier , \n";
            SQL = SQL + "                                                   @Receiver uniqueidentifier , \n";
            SQL = SQL + "                                                   @Driver1 numeric , \n";
            SQL = SQL + "                                                   @Driver2 numeric , \n";
            SQL = SQL + "                                                   @Vehicle numeric , \n";
            SQL = SQL + "                                                   @TruckType int , \n";
            SQL = SQL + "                                                   @BLDes nvarchar(255) , \n";
            SQL = SQL + "                                                   @OrderCode uniqueidentifier , \n";
            SQL = SQL + "                                                   @DocNumber uniqueidentifier , \n";
            SQL = SQL + "                                                   @ContractID uniqueidentifier, \n";
            SQL = SQL + "                                                   @ClientID uniqueidentifier , \n";
            SQL = SQL + "                                                   @Auxiliary nvarchar(200) , \n";
            SQL = SQL + "                                                   @CustomsDeclaration nvarchar(50) , \n";
            SQL = SQL + "                                                   @CustomsDoc nvarchar(50) , \n";
            SQL = SQL + "                                                   @ContainerNo nvarchar(50) , \n";
            SQL = SQL + "                                                   @SealedNo nvarchar(50) , \n";
            SQL = SQL + "                                                   @Mob_City_Code nvarchar(10) = '0' , \n";
            SQL = SQL + "                                                   @isCanceled bit , \n";
            SQL = SQL + "                                                   @MekanizmCode nvarchar(20) = '0') AS \n";
            SQL = SQL + "\tdeclare @CNTID int \n";
            SQL = SQL + "\tdeclare @TMPDATE PersianDateTime \n";
            SQL = SQL + "\tdeclare @TMPTODATE PersianDateTime  \n";
            SQL = SQL + "\tdeclare @TMPBLDATE PersianDateTime  \n";
            SQL = SQL + "\tdeclare @FinanceProfile uniqueidentifier \n";
            // A second driver of 0 is stored as NULL instead of 0.
            SQL = SQL + "\tIF @Driver2 = 0 \n";
            SQL = SQL + "\t    SET @Driver2 = null \n";
            SQL = SQL + "\tSELECT  TOP 1 @FinanceProfile = ID \n";
            SQL = SQL + "\tFROM     tbl_FinanceProfiles \n";
            SQL = SQL + "\tWHERE     (FainanceProfileName LIKE N'%ضرایب مالی%') \n";
            SQL = SQL + "\tSET @CNTID = 0 \n";
            // NULL or empty date strings stay NULL. Any other string is read with CONVERT style
            // 102 (yyyy.mm.dd) and then turned into a PersianDateTime. Text in any other layout
            // makes CONVERT raise an error.
            SQL = SQL + "\tIF((@LadingTime IS NULL) OR (@LadingTime = '')) \n";
            SQL = SQL + "\t\tSET @TMPDATE = NULL \n";
            SQL = SQL + "\tELSE \n";
            SQL = SQL + "\t\tSET @TMPDATE = PersianDateTime::FromSQLDateTime(CONVERT(DATETIME, @LadingTime, 102)) \n";
            SQL = SQL + "\tIF((@TODate IS NULL) OR (@TODate = '')) \n";
            SQL = SQL + "\t\tSET @TMPTODATE = NULL \n";
            SQL = SQL + "\tELSE \n";
            SQL = SQL + "\t\tSET @TMPTODATE = PersianDateTime::FromSQLDateTime(CONVERT(DATETIME, @TODate, 102)) \n";
            SQL = SQL + "\tIF((@BLDate IS NULL) OR (@BLDate = '')) \n";
            SQL = SQL + "\t\tSET @TMPBLDATE = NULL \n";
            SQL = SQL + "\tELSE \n";
            SQL = SQL + "\t\tSET @TMPBLDATE = PersianDateTime::FromSQLDateTime(CONVERT(DATETIME, @BLDate, 102)) \n";         
            // The BLNumber and BLSerial pair decides between insert and update. @ID is only used
            // when a new row is inserted.
            SQL = SQL + "\tSELECT    @CNTID = COUNT(*) \n";
            SQL = SQL + "\tFROM      tbl_OrderVehicles \n";
            SQL = SQL + "\tWHERE     (BLNumber = @BLNumber) AND (BLSerial=@BLSerial) \n";
            SQL = SQL + "\tIF (@CNTID = 0) \n";
            SQL = SQL + "\tBEGIN \n";
            SQL = SQL + "\t\tINSERT INTO tbl_OrderVehicles \n";
            SQL = SQL + "\t\t\t(ID , BLDate, TODate  , TONumber , BLNumber, BLSerial , LadingTime , Owner, Goods, Sender, Receiver, Driver1, \n";
            SQL = SQL + "\t\t\t Driver2 , Vehicle, TruckType,  ClientID, BLDes, OrderCode, DocNumber, ContractID , FinanceProfile , IsCanceled , Auxiliary , Mob_City_Code , MekanizmCode  , \n";
            SQL = SQL + "\t\t\t CustomsDeclaration , CustomsDoc , ContainerNo , SealedNo ) \n";
            SQL = SQL + "\t\tVALUES (@ID , @TMPBLDATE , @TMPTODATE , @TONumber , @BLNumber, @BLSerial , @TMPDATE , @Owner, @Goods, @Sender, \n";
            SQL = SQL + "\t\t\t\t@Receiver,  @Driver1,@Driver2,@Vehicle, @TruckType,  @ClientID, @BLDes, @OrderCode, \n";
            SQL = SQL + "\t\t\t\t@DocNumber, @ContractID , @FinanceProfile , @isCanceled , @Auxiliary , @Mob_City_Code , @MekanizmCode , \n";
            SQL = SQL + "\t\t\t\t@CustomsDeclaration , @CustomsDoc , @ContainerNo , @SealedNo) \n";
            SQL = SQL + "    END \n";
            SQL = SQL + "    ELSE \n";
            SQL = SQL + "\tBEGIN \n";
            // An existing waybill only gets its isCanceled flag refreshed. All other incoming
            // values are ignored for rows already present.
            SQL = SQL + "\t\tUPDATE tbl_OrderVehicles \n";
            SQL = SQL + "\t\tSET\tisCanceled =  @isCanceled \n";
            SQL = SQL + "\t\tWHERE BLNumber = @BLNumber AND BLSerial = @BLSerial \n";
            SQL = SQL + "    END \n";
            SQL_SABARUN(SQL);
        }
  
        #endregion
    }
}
