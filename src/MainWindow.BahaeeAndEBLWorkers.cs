/*
 * Copies bill-of-lading records from source SQL Server views into the program's own tables on a
 * BackgroundWorker, and sets up the progress bar before each run. The two DoWork handlers each
 * read one view. Every row becomes goods, person, insurance, driver, vehicle, BL and finance
 * objects, which are passed to MainWindow's insert and save helpers, and the running row count is
 * reported as progress. The SetMax methods count the rows of a matching query or Excel sheet and
 * set prgBar's range, so bw_ProgressChanged can show that count directly. bw_RunWorkerCompleted
 * reports the outcome and, on success, clears connection pools and detaches databases.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Security.Principal;
using System.Data.OleDb;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;

namespace DataReplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads every row of View_Bahaee in BLNo order. For each row it inserts a goods record, a
        /// sender and a receiver person, an insurance contract, driver and vehicle records, the BL
        /// itself and its financial figures. Each stage has its own try/catch that shows a message
        /// box and moves on. A failed goods, person or contract step leaves its Guid as Guid.Empty,
        /// and the BL is still inserted pointing at Guid.Empty. Only a failed BL step skips the
        /// row's financial insert.
        /// </summary>
        private void bw_DoWorkBAHAEEData(object sender, DoWorkEventArgs e)
        {
            // The handler relies on being raised by a BackgroundWorker, because worker is used for
            // ReportProgress on every row.
            BackgroundWorker worker = sender as BackgroundWorker;
            // These ids collect the keys created earlier in a row, so the BL built later in the
            // same row can reference them.
            Guid goodId = Guid.Empty;
            Guid senderId = Guid.Empty;
            Guid receiverId = Guid.Empty;
            Guid contractId = Guid.Empty;
            int cntrow = 0;

            // The connection is opened outside the try below. A failure to connect therefore
            // propagates out of DoWork and reaches bw_RunWorkerCompleted as e.Error instead of
            // showing a message box.
            using (SqlConnection conn = new SqlConnection(Init_ConnectionBahaee("HamlNaghl")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string str_SQL = "SELECT  * From View_Bahaee ORDER BY BLNO ";

                    cmd.CommandType = CommandType.Text;
                    // A timeout of 0 lets the query run without a time limit while the whole view
                    // is read in one pass.
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The running count, not a percentage, is reported. After three
                                // rows the bar value is 3, which lines up with the Maximum that
                                // SetMaxBLBahaeeValue sets from the same view's row count.
                                // ReportProgress requires the worker's progress reporting to be
                                // enabled.
                                worker.ReportProgress(cntrow += 1);
                                // These ids are reset for each row, so a failure in this row never
                                // reuses a key created for the previous row.
                                goodId = senderId = receiverId = contractId = Guid.Empty;

                                BLGood blgood = new BLGood();
                                try
                                {
                                    // The goods id is generated here rather than by the database.
                                    // It is therefore known before InsertBLGood runs and can be
                                    // copied to goodId.
                                    blgood.ID = Guid.NewGuid();
                                    blgood.Goods = CHKNull(reader["Goods"]).ToString();
                                    blgood.GoodCaption = CHKNull(reader["GoodCaption"]).ToString();
                                    blgood.Unit = CHKNull(reader["Unit"]).ToString();
                                    blgood.Weight = CHKNull(reader["Weight"]).ToString();
                                    blgood.LoadCount = CHKNull(reader["LoadCount"]).ToString();
                                    blgood.GoodValue = CHKNull(reader["GoodValue"]).ToString();
                                    // This view supplies no weighbridge readings, so both are
                                    // fixed at "0" and the net weight is taken from the gross
                                    // Weight column.
                                    blgood.EmptyBascule = "0";
                                    blgood.FullBascule = "0";
                                    blgood.NetWeight = CHKNull(reader["Weight"]).ToString();
                                    InsertBLGood(blgood);
                                    // This line is reached only when InsertBLGood did not throw;
                                    // otherwise goodId stays Guid.Empty.
                                    goodId = blgood.ID;
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertBLGood #" + ex.Message);
                                }
                                // One PersonInfo instance serves both sender and receiver. The
                                // receiver block overwrites every field it sets before the second
                                // insert.
                                PersonInfo PersonInfo = new PersonInfo();
                                try
                                {
                                    PersonInfo.Code = 0;
                                    // The length of the national number picks the title and the
                                    // Law flag together. A 10-character value gives the first
                                    // title and Law false; an 11-character value gives the second
                                    // title and Law true.
                                    PersonInfo.PreName = CHKNull(reader["S_MelliNumber"]).ToString().Length < 11 ? "آقای" : "شرکت";
                                    string NameSend = CHKNull(reader["SazmanNameSend"]).ToString();
                                    string FamilySend = CHKNull(reader["SazmanFamilySend"]).ToString();
                                    // The Sazman name columns take precedence. The personal S_Name
                                    // and S_LastName columns are used only when the Sazman value
                                    // is empty.
                                    PersonInfo.Name = NameSend == "" ? CHKNull(reader["S_Name"]).ToString() : NameSend;
                                    PersonInfo.Family = FamilySend == "" ? CHKNull(reader["S_LastName"]).ToString() : FamilySend;
                                    PersonInfo.Nation = CHKNull(reader["S_MelliNumber"]).ToString();
                                    PersonInfo.Law = CHKNull(reader["S_MelliNumber"]).ToString().Length < 11 ? false : true;
                                    // City comes from the origin code. A value that
                                    // Convert.ToInt32 cannot parse throws, and the sender is not
                                    // inserted.
                                    PersonInfo.City = Convert.ToInt32(CHKNull(reader["OriginCode"]));
                                    PersonInfo.Address = CHKNull(reader["S_Address"]).ToString();
                                    PersonInfo.PostalCode = CHKNull(reader["S_PostCode"]).ToString();
                                    PersonInfo.Tels = CHKNull(reader["S_Tel"]).ToString();
                                    PersonInfo.Fax = "";
                                    PersonInfo.Mobile = CHKNull(reader["S_Mobile"]).ToString();
                                    // Repository is filled from the same postal code column as
                                    // PostalCode.
                                    PersonInfo.Repository = CHKNull(reader["S_PostCode"]).ToString();
                                    // The cast requires InsertSaferPerson to return a boxed Guid.
                                    // Any other result throws here, and senderId stays Guid.Empty.
                                    senderId = (Guid)InsertSaferPerson(PersonInfo);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertSaferPerson S #" + ex.Message);
                                }
                                try
                                {
                                    // This uses the same mapping as the sender block, but reads
                                    // the R_ columns and takes City from Destinationcode.
                                    PersonInfo.Code = 0;
                                    PersonInfo.PreName = CHKNull(reader["R_MelliNumber"]).ToString().Length < 11 ? "آقای" : "شرکت";
                                    string NameGir = CHKNull(reader["SazmanNameGir"]).ToString();
                                    string FamilyGir = CHKNull(reader["SazmanFamilyGir"]).ToString();
                                    PersonInfo.Name = NameGir == "" ? CHKNull(reader["R_Name"]).ToString() : NameGir;
                                    PersonInfo.Family = FamilyGir == "" ? CHKNull(reader["R_LastName"]).ToString() : FamilyGir;
                                    PersonInfo.Nation = CHKNull(reader["R_MelliNumber"]).ToString();
                                    PersonInfo.Law = CHKNull(reader["R_MelliNumber"]).ToString().Length < 11 ? false : true;
                                    PersonInfo.City = Convert.ToInt32(CHKNull(reader["Destinationcode"]));
                                    PersonInfo.Address = CHKNull(reader["R_Address"]).ToString();
                                    PersonInfo.PostalCode = CHKNull(reader["R_PostCode"]).ToString();
                                    PersonInfo.Tels = CHKNull(reader["R_Tel"]).ToString();
                                    PersonInfo.Fax = "";
                                    PersonInfo.Mobile = CHKNull(reader["R_Mobile"]).ToString();
                                    PersonInfo.Repository = CHKNull(reader["R_PostCode"]).ToString();
                                    receiverId = (Guid)InsertSaferPerson(PersonInfo);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertSaferPerson R #" + ex.Message);
                                }
                                InsuInfo InsuInfo = new InsuInfo();
                                try
                                {
                                    InsuInfo.ContractNo = CHKNull(reader["BIMEHNO"]).ToString();
                                    int Com = 0;
                                    // The reader value is used here without CHKNull.
                                    // DBNull.ToString() is an empty string, and TryParse of empty
                                    // or non-numeric text leaves Com at 0, so the contract gets
                                    // company 0 instead of failing.
                                    int.TryParse(reader["BIMEHCOMPANY"].ToString(), out Com);
                                    InsuInfo.InsuranceCoName = Com;
                                    // contractId stays Guid.Empty if this insert throws or the
                                    // cast fails.
                                    contractId = (Guid)InsertInsuContract(InsuInfo);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertInsuContract #" + ex.Message);
                                }
                                BL bl = new BL();
                                try
                                {
                                    // Each date field is assigned only when the source BLDate is
                                    // non-empty. The single BLDate value fills BLDate, TODate,
                                    // LadingTime and ArrivalApproximateDate.
                                    if (CHKNull(reader["BLDate"]).ToString() != "")
                                        bl.BLDate = CHKNull(reader["BLDate"]).ToString();
                                    if (CHKNull(reader["BLNo"]).ToString() != "")
                                        bl.BLNumber = Convert.ToInt32(CHKNull(reader["BLNo"]));
                                    bl.BLSerial = CHKNull(reader["BLSerial"]).ToString();
                                    if (CHKNull(reader["BLNo"]).ToString() != "")
                                        bl.TONumber = Convert.ToInt32(CHKNull(reader["BLNo"]));
                                    if (CHKNull(reader["BLDate"]).ToString() != "")
                                        bl.TODate = CHKNull(reader["BLDate"]).ToString();
                                    if (CHKNull(reader["BLDate"]).ToString() != "")
                                        bl.LadingTime = CHKNull(reader["BLDate"]).ToString();

                                    if (CHKNull(reader["BLDate"]).ToString() != "")
                                        bl.ArrivalApproximateDate = CHKNull(reader["BLDate"]).ToString();

                                    // The serial read above is replaced by the result of Reverse
                                    // before insertion.
                                    bl.BLSerial = Reverse(bl.BLSerial);

                                    bl.Driver1 = CHKNull(reader["Drv1NoKart"]).ToString();
                                    // An empty second-driver card becomes "0", which the check
                                    // further down treats as no second driver. The second driver's
                                    // nation follows the same rule.
                                    bl.Driver2 = CHKNull(reader["Drv2NoKart"]).ToString() == "" ? "0" : CHKNull(reader["Drv2NoKart"]).ToString();
                                    bl.Vehicle = CHKNull(reader["VHLNoKart"]).ToString();
                                    bl.DriverNation1 = CHKNull(reader["Drv1Nation"]).ToString();
                                    bl.DriverNation2 = CHKNull(reader["Drv2Nation"]).ToString() == "" ? "0" : CHKNull(reader["Drv2Nation"]).ToString();

                                    // Driver and vehicle records are saved, keyed by their card
                                    // numbers, before the BL that references them is inserted.
                                    if (bl.Driver1 != "")
                                    {
                                        Driver Driver1Info = new Driver();
                                        Driver1Info.livingCity = CHKNull(reader["Drv1livingCity"]).ToString();
                                        Driver1Info.driverTel = CHKNull(reader["Drv1Tel"]).ToString();
                                        Driver1Info.address = "";
                                        Driver1Info.nationCode = CHKNull(reader["Drv1Nation"]).ToString();
                                        SaveSaferDriver(bl.Driver1, Driver1Info);
                                    }
                                    // Both an empty value and "0" mean there is no second driver,
                                    // so nothing is saved for it.
                                    if (bl.Driver2 != "" && bl.Driver2 != "0")
                                    {
                                        Driver Driver2Info = new Driver();
                                        Driver2Info.livingCity = CHKNull(reader["Drv2livingCity"]).ToString();
                                        Driver2Info.driverTel = CHKNull(reader["Drv2Tel"]).ToString();
                                        Driver2Info.address = "";
                                        Driver2Info.nationCode = CHKNull(reader["Drv2Nation"]).ToString();
                                        SaveSaferDriver(bl.Driver2, Driver2Info);
                                    }
                                    if (bl.Vehicle != "")
                                    {
                                        Vehicle VHLInfo = new Vehicle();
                                        VHLInfo.Plaque = CHKNull(reader["PelakVasile"]).ToString();
                                        VHLInfo.PlaqueSeri = CHKNull(reader["SerialVasile"]).ToString();
                                        SaveSaferVehivle(bl.Vehicle, VHLInfo);
                                    }

                                    // A fresh BL id is generated here and reused below as the key
                                    // for InsertBLCalcreg.
                                    bl.ID = Guid.NewGuid();
                                    // Every BL from this source is linked to the same fixed
                                    // finance profile id.
                                    bl.FinanceProfile = Guid.Parse("0bb33abe-67b3-425d-b515-94977de63a59");
                                    bl.TruckType = CHKNull(reader["TruckType"]).ToString();
                                    bl.BLDes = CHKNull(reader["BLDes"]).ToString();
                                    // Convert.ToBoolean accepts bit values and "True"/"False" text
                                    // but throws on other text, which aborts this row's BL.
                                    bl.IsCanceled = Convert.ToBoolean(CHKNull(reader["IsCanceled"]));
                                    bl.Rahgiry = CHKNull(reader["Rahgiry"]).ToString();
                                    bl.Auxiliary = "";
                                    bl.WSTC = CHKNull(reader["WSTC"]).ToString();
                                    bl.Plaque = "";
                                    bl.PlaqueSeri = "";
                                    bl.IsPrinted = Convert.ToBoolean(CHKNull(reader["IsPrinted"]));
                                    // Fields this view lacks get fixed values: StorageType 5,
                                    // OrderState 0, empty strings, and DriverCash false.
                                    bl.StorageType = 5;
                                    bl.OrderState = 0;
                                    bl.CustomsDeclaration = "";
                                    bl.CustomsDoc = "";
                                    bl.ContainerNo = "";
                                    bl.SealedNo = "";
                                    bl.MainTC = "";
                                    bl.DriverCash = false;
                                    bl.TechnicalExamManager = "";
                                    // These link the BL to the records created earlier in the row;
                                    // any step that failed contributes Guid.Empty here.
                                    bl.Sender = senderId;
                                    bl.Receiver = receiverId;
                                    bl.Goods = goodId;
                                    bl.ContractID = contractId;

                                    InsertBLFromEBL(bl);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertBLFromEBL #" + ex.Message);
                                    // Skips the financial insert for this row, since that insert
                                    // is keyed by a BL that was not stored, and moves on to the
                                    // next row.
                                    continue;
                                }
                                NewCyvelinFinance Finprofile = new NewCyvelinFinance();
                                try
                                {
                                    // Each amount must convert to Int32. One bad value aborts the
                                    // whole financial insert for the row, while the BL stays
                                    // stored.
                                    Finprofile.Fare = Convert.ToInt32(CHKNull(reader["Fare"]));
                                    Finprofile.Comision = Convert.ToInt32(CHKNull(reader["Comision"]));
                                    Finprofile.Terminal = Convert.ToInt32(CHKNull(reader["Terminal"]));
                                    Finprofile.Insu = Convert.ToInt32(CHKNull(reader["Insu"]));
                                    Finprofile.TaxPlus = Convert.ToInt32(CHKNull(reader["TaxPlus"]));
                                    Finprofile.LoadCost = Convert.ToInt32(CHKNull(reader["LoadCost"]));
                                    Finprofile.InsuTaxPlus = Convert.ToInt32(CHKNull(reader["InsuTaxPlus"]));
                                    // Bills, minimum fare and overweight fare have no source
                                    // column and are set to 0.
                                    Finprofile.Biils = 0;
                                    Finprofile.MinFare = 0;
                                    Finprofile.OverWeightFare = 0;
                                    Finprofile.PreFare = Convert.ToInt32(CHKNull(reader["PreFare"]));
                                    // The driver fare is set equal to the commission column.
                                    Finprofile.DrvFare = Finprofile.Comision;
                                    Finprofile.TotalFare = Convert.ToInt32(CHKNull(reader["TotalFare"]));

                                    // The financial record is keyed by the string form of the BL
                                    // id generated above.
                                    InsertBLCalcreg(bl.ID.ToString(), Finprofile);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertBLFromEBL #" + ex.Message);

                                }
                            }
                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures of ExecuteReader or of reading rows. Once control lands
                        // here the remaining rows are not processed, yet the method returns
                        // normally, so bw_RunWorkerCompleted reports success.
                        System.Windows.Forms.MessageBox.Show("bw_DoWorkBAHAEEData # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Reads the View_BLS rows whose BLDate falls between Start and End. Depending on IsBLData
        /// or IsPerosnData, it either copies the full BL with its goods, persons, drivers, vehicle,
        /// owner and finance profile, or copies only the sender and receiver persons. If neither
        /// flag is set, rows are only counted for progress. Unlike the Bahaee worker, the BL id,
        /// finance profile, contract and owner ids are read from the source row instead of being
        /// generated.
        /// </summary>
        private void bw_DoWorkEBLData(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Guid goodId = Guid.Empty;
            Guid senderId = Guid.Empty;
            Guid receiverId = Guid.Empty;

            int cntrow = 0;
            // Uses the same catalog and date filter as SetMaxBLEBLValue, so the reported count
            // lines up with the Maximum that method sets. As in the Bahaee worker, a failure to
            // connect here surfaces as e.Error.
            using (SqlConnection conn = new SqlConnection(Init_Connection("CYVELIN1")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string Whrstr = "";
                    // Start gets a 00:00:00 time and End gets 23:59:59, so the whole end day is
                    // included. When Start and End are the same day, only that day's BLs are read.
                    // The conversion runs on the server through the CONVERT expression.
                    Whrstr = " BLDate BETWEEN  CONVERT(PersianDateTime, @Start + ' 00:00:00')  AND  CONVERT(PersianDateTime, @End + ' 23:59:59') ";

                    string str_SQL = "SELECT * From View_BLS WHERE " + Whrstr + " ORDER BY BLNo ";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    // The dates are sent as parameters instead of being concatenated into the SQL.
                    // A null Start or End is sent as an empty string.
                    cmd.Parameters.AddWithValue("@Start", Start ?? "");
                    cmd.Parameters.AddWithValue("@End", End ?? "");
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                worker.ReportProgress(cntrow += 1);
                                // There is no contractId to reset here, because the contract id is
                                // read from the row.
                                goodId = senderId = receiverId = Guid.Empty;

                                #region InsertBLData
                                // IsBLData is checked first, so when both flags are set only the
                                // BL branch runs.
                                if (IsBLData)
                                {
                                    BLGood blgood = new BLGood();
                                    try
                                    {
                                        blgood.Goods = CHKNull(reader["Goods"]).ToString();
                                        blgood.GoodCaption = CHKNull(reader["GoodCaption"]).ToString();
                                        blgood.Unit = CHKNull(reader["Unit"]).ToString();
                                        blgood.Weight = CHKNull(reader["Weight"]).ToString();
                                        blgood.LoadCount = CHKNull(reader["LoadCount"]).ToString();
                                        blgood.GoodValue = CHKNull(reader["GoodValue"]).ToString();
                                        blgood.EmptyBascule = CHKNull(reader["EmptyBascule"]).ToString();
                                        blgood.FullBascule = CHKNull(reader["FullBascule"]).ToString();
                                        blgood.NetWeight = CHKNull(reader["NetWeight"]).ToString();
                                        InsertBLGood(blgood);
                                        // goodId is taken from blgood.ID after the insert, since
                                        // no id is assigned to blgood in this branch.
                                        goodId = blgood.ID;
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show("InsertBLGood # " + ex.Message);

                                    }
                                    // The source person ids are passed as strings, and the casts
                                    // below require InsertPerson to return a boxed Guid for each.
                                    string Sender = CHKNull(reader["senderID"]).ToString();
                                    string Recev = CHKNull(reader["receiverID"]).ToString();
                                    try
                                    {
                                        // Both inserts share one try. If the sender insert throws,
                                        // the receiver is not attempted and receiverId stays
                                        // Guid.Empty.
                                        senderId = (Guid)InsertPerson(Sender);
                                        receiverId = (Guid)InsertPerson(Recev);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show("InsertPerson # " + ex.Message);

                                    }
                                    BL bl = new BL();
                                    try
                                    {
                                        if (CHKNull(reader["BLDate"]).ToString() != "")
                                            bl.BLDate = CHKNull(reader["BLDate"]).ToString();
                                        if (CHKNull(reader["BLNo"]).ToString() != "")
                                            bl.BLNumber = Convert.ToInt32(CHKNull(reader["BLNo"]));
                                        bl.BLSerial = CHKNull(reader["BLSerial"]).ToString();
                                        // TONo and TODate come from their own columns here, not
                                        // from BLNo and BLDate as in the Bahaee worker.
                                        if (CHKNull(reader["TONo"]).ToString() != "")
                                            bl.TONumber = Convert.ToInt32(CHKNull(reader["TONo"]));
                                        if (CHKNull(reader["TODate"]).ToString() != "")
                                            bl.TODate = CHKNull(reader["TODate"]).ToString();
                                        if (CHKNull(reader["LadingTime"]).ToString() != "")
                                            bl.LadingTime = CHKNull(reader["LadingTime"]).ToString();

                                        // ContractID is taken from the raw reader value without
                                        // CHKNull. It is passed to SaveInsuInfo before the drivers
                                        // and vehicle are saved.
                                        bl.ContractID = reader["ContractID"];
                                        SaveInsuInfo(bl.ContractID);
                                        bl.Driver1 = CHKNull(reader["Drv1NoKart"]).ToString();
                                        bl.Driver2 = CHKNull(reader["Drv2NoKart"]).ToString();
                                        bl.DriverNation1 = CHKNull(reader["DriverNation1"]).ToString();
                                        bl.DriverNation2 = CHKNull(reader["DriverNation2"]).ToString();
                                        bl.Vehicle = CHKNull(reader["VHLNoKart"]).ToString();

                                        if (bl.Driver1 != "")
                                        {
                                            Driver Driver1Info = new Driver();
                                            Driver1Info.Name = CHKNull(reader["Drv1Name"]).ToString();
                                            Driver1Info.Fam = CHKNull(reader["Drv1Fam"]).ToString();
                                            Driver1Info.nationCode = CHKNull(reader["Drv1nationCode"]).ToString();
                                            Driver1Info.livingCity = CHKNull(reader["Drv1livingCity"]).ToString();
                                            Driver1Info.driverTel = CHKNull(reader["Drv1Tel"]).ToString();
                                            Driver1Info.address = CHKNull(reader["Drv1address"]).ToString();
                                            SaveSaferDriver(bl.Driver1, Driver1Info);
                                        }
                                        // An empty Driver2 is replaced by "0" only in the else
                                        // branch, so no driver is saved for it but the BL is
                                        // inserted with "0".
                                        if (bl.Driver2 != "")
                                        {
                                            Driver Driver2Info = new Driver();
                                            Driver2Info.Name = CHKNull(reader["Drv2Name"]).ToString();
                                            Driver2Info.Fam = CHKNull(reader["Drv2Fam"]).ToString();
                                            Driver2Info.nationCode = CHKNull(reader["Drv2nationCode"]).ToString();
                                            Driver2Info.livingCity = CHKNull(reader["Drv2livingCity"]).ToString();
                                            Driver2Info.driverTel = CHKNull(reader["Drv2Tel"]).ToString();
                                            Driver2Info.address = CHKNull(reader["Drv2address"]).ToString();
                                            SaveSaferDriver(bl.Driver2, Driver2Info);
                                        }
                                        else
                                            bl.Driver2 = "0";

                                        if (bl.Vehicle != "")
                                        {
                                            Vehicle VHLInfo = new Vehicle();
                                            VHLInfo.Plaque = CHKNull(reader["VHLPlaque"]).ToString();
                                            VHLInfo.PlaqueSeri = CHKNull(reader["VHLPlaqueSeri"]).ToString();
                                            VHLInfo.DamTC = "";
                                            SaveSaferVehivle(bl.Vehicle, VHLInfo);
                                        }

                                        // The BL keeps the source row's ID. The cast throws if the
                                        // column is not a Guid, which skips the whole row,
                                        // including its owner and financial record.
                                        bl.ID = (Guid)CHKNull(reader["ID"]);
                                        bl.FinanceProfile = (Guid)CHKNull(reader["FinanceProfile"]);
                                        bl.TruckType = CHKNull(reader["TruckType"]).ToString();
                                        bl.BLDes = CHKNull(reader["BLDes"]).ToString();
                                        bl.IsCanceled = Convert.ToBoolean(CHKNull(reader["IsCanceled"]));
                                        bl.Rahgiry = CHKNull(reader["Rahgiry"]).ToString();
                                        bl.Auxiliary = CHKNull(reader["Auxiliary"]).ToString();
                                        bl.WSTC = CHKNull(reader["WSTC"]).ToString();
                                        bl.Plaque = CHKNull(reader["Plaque"]).ToString();
                                        bl.PlaqueSeri = CHKNull(reader["PlaqueSeri"]).ToString();
                                        bl.IsPrinted = Convert.ToBoolean(CHKNull(reader["IsPrinted"]));
                                        bl.StorageType = Convert.ToInt32(CHKNull(reader["StorageType"]));
                                        bl.OrderState = Convert.ToInt32(CHKNull(reader["OrderState"]));
                                        bl.CustomsDeclaration = CHKNull(reader["CustomsDeclaration"]).ToString();
                                        bl.CustomsDoc = CHKNull(reader["CustomsDoc"]).ToString();
                                        bl.ContainerNo = CHKNull(reader["ContainerNo"]).ToString();
                                        bl.SealedNo = CHKNull(reader["SealedNo"]).ToString();
                                        bl.MainTC = CHKNull(reader["MainTC"]).ToString();
                                        bl.DriverCash = Convert.ToBoolean(CHKNull(reader["DriverCash"]));

                                        bl.Sender = senderId;
                                        bl.Receiver = receiverId;
                                        bl.Goods = goodId;
                                        // Owner is read twice, once for the BL here and once for
                                        // the OwnerInfo below.
                                        bl.Owner = (Guid)CHKNull(reader["Owner"]);

                                        // The owner is inserted only after InsertBLFromEBL
                                        // succeeds. If the owner insert throws, the catch still
                                        // skips the financial insert even though the BL was
                                        // already stored.
                                        InsertBLFromEBL(bl);
                                        OwnerInfo InfoOwner = new OwnerInfo();
                                        InfoOwner.ID = (Guid)CHKNull(reader["Owner"]);
                                        InfoOwner.Nation = CHKNull(reader["OWNation"]).ToString();
                                        InfoOwner.PreName = CHKNull(reader["OWPreName"]).ToString();
                                        InfoOwner.Name = CHKNull(reader["OWName"]).ToString();
                                        InfoOwner.Family = CHKNull(reader["OWFamily"]).ToString();
                                        InfoOwner.Mobile = CHKNull(reader["OWMobile"]).ToString();
                                        InfoOwner.Tel = CHKNull(reader["OWTel"]).ToString();
                                        InfoOwner.Fax = CHKNull(reader["OWFax"]).ToString();
                                        InfoOwner.Address = CHKNull(reader["OWAddress"]).ToString();
                                        InfoOwner.State = CHKNull(reader["OWState"]).ToString();
                                        InfoOwner.PostalCode = CHKNull(reader["OWPostalCode"]).ToString();
                                        InfoOwner.Company_Code = CHKNull(reader["OWCompany_Code"]).ToString();

                                        InsertOwnerFromEBL(InfoOwner);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show("InsertBLFromEBL # " + ex.Message);
                                        // Moves on to the next row, skipping InsertBLCalcreg for
                                        // this one.
                                        continue;
                                    }
                                    try
                                    {
                                        // The finance profile is fetched by the source BL id,
                                        // which equals bl.ID here, and stored against that id.
                                        InsertBLCalcreg(bl.ID.ToString(), GetCyvelinFinance(CHKNull(reader["ID"]).ToString()));
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show("InsertBLCalcreg # " + ex.Message);
                                    }
                                }
                                #endregion

                                #region InsertPerosnData
                                else if (IsPerosnData)
                                {
                                    // Person-only mode copies just the sender and receiver, using
                                    // the same shared try as the BL branch.
                                    string Sender = CHKNull(reader["senderID"]).ToString();
                                    string Recev = CHKNull(reader["receiverID"]).ToString();
                                    try
                                    {
                                        senderId = (Guid)InsertPerson(Sender);
                                        receiverId = (Guid)InsertPerson(Recev);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show("InsertPerson # " + ex.Message);

                                    }
                                }
                                #endregion
                            }
                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in the Bahaee worker, an error here ends the loop, but the worker
                        // still completes without setting e.Error.
                        System.Windows.Forms.MessageBox.Show("bw_DoWorkEBLData # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Loads all of View_CyvelinData into a DataTable only to count its rows, then resets
        /// prgBar to 0 and sets its Maximum to that count.
        /// </summary>
        private void SetMaxPersonValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string str_SQL = "SELECT * From View_CyvelinData ORDER BY Code";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            // DataTable.Load consumes the whole reader, so the count is exact,
                            // even though every column of every row is read to get it.
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;

                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxPersonValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Counts the View_BLS rows in the Start–End range on the catalog from
        /// Init_ConnectionCyvelin, converting the dates with CONVERT style 102, and sets prgBar to
        /// run from 0 to that count.
        /// </summary>
        private void SetMaxBLValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string Whrstr = "";
                    // Style 102 parses the date text as yyyy.mm.dd, and the appended times include
                    // the whole End day.
                    Whrstr = " BLDate  BETWEEN  CONVERT(DATETIME, @Start + ' 00:00:00', 102)  AND  CONVERT(DATETIME, @End + ' 23:59:59', 102)   ";

                    string str_SQL = "SELECT * From View_BLS WHERE " + Whrstr + " ORDER BY BLNo";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    cmd.Parameters.AddWithValue("@Start", Start ?? "");
                    cmd.Parameters.AddWithValue("@End", End ?? "");
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxBLValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Counts the same rows bw_DoWorkEBLData will read, using the same catalog, view and
        /// PersianDateTime filter. It selects only BLNo because only the count is needed.
        /// </summary>
        private void SetMaxBLEBLValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_Connection("CYVELIN1")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string Whrstr = "";
                    Whrstr = " BLDate  BETWEEN  CONVERT(PersianDateTime, @Start + ' 00:00:00')  AND  CONVERT(PersianDateTime, @End + ' 23:59:59')   ";

                    string str_SQL = "SELECT BLNo From View_BLS WHERE " + Whrstr + " ORDER BY BLNo";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    cmd.Parameters.AddWithValue("@Start", Start ?? "");
                    cmd.Parameters.AddWithValue("@End", End ?? "");
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxBLEBLValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Uses the same style-102 filter as SetMaxBLValue, but selects only BLNo and connects
        /// through Init_Connection on the IEBLS instance.
        /// </summary>
        private void SetMaxBLCyvelinEBLValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_Connection("amirkabir2a")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string Whrstr = "";
                    Whrstr = " BLDate  BETWEEN  CONVERT(DATETIME, @Start + ' 00:00:00', 102)  AND  CONVERT(DATETIME, @End + ' 23:59:59', 102)   ";

                    string str_SQL = "SELECT BLNo From View_BLS WHERE " + Whrstr + " ORDER BY BLNo";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    cmd.Parameters.AddWithValue("@Start", Start ?? "");
                    cmd.Parameters.AddWithValue("@End", End ?? "");
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxBLCyvelinEBLValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Counts the rows of View_Almas through the Init_ConnectionAlmas connection, with no date
        /// filter, and sets the bar range from that count.
        /// </summary>
        private void SetMaxBLSAFERValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_ConnectionAlmas("SaferTCDB")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string str_SQL = "SELECT BLNo From View_Almas ORDER BY BLNo";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxBLSAFERValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Counts View_Bahaee through the same Init_ConnectionBahaee connection that
        /// bw_DoWorkBAHAEEData uses, so the bar's Maximum equals the number of rows that worker
        /// reports.
        /// </summary>
        private void SetMaxBLBahaeeValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_ConnectionBahaee("HamlNaghl")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string str_SQL = "SELECT BLNo From View_Bahaee ORDER BY BLNo";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxBLBahaeeValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Counts all rows of TRNDATA, ordered by BARNO, and sets the bar range from that count.
        /// </summary>
        private void SetMaxBLRMTOValue()
        {
            using (SqlConnection conn = new SqlConnection(Init_Connection("CYVELIN")))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    string str_SQL = "SELECT BARNO From TRNDATA ORDER BY BARNO";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = str_SQL;
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DataTable datatbl = new DataTable();
                            datatbl.Load(reader);
                            int RowCount = datatbl.Rows.Count;
                            prgBar.Value = 0;
                            prgBar.Maximum = RowCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("SetMaxBLRMTOValue # " + ex.Message);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Opens the workbook at ExclePath through the Jet OLE DB provider, reads its first sheet
        /// into dtexcel, and sets the bar range from the row count. An empty path only shows a
        /// message.
        /// </summary>
        private void SetMaxBLExeclValue()
        {
            if (ExclePath != "")
            {
                string connectionString = "";
                // HDR=Yes treats the first sheet row as column names, so that row is not counted.
                // IMEX=1 reads mixed-type columns as text. Jet 4.0 with Excel 8.0 reads the .xls
                // workbook format.
                connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ExclePath + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1';";
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    try
                    {
                        connection.Open();
                        DataTable sheetsName = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);  //Get the First Sheet Name
                        // The first entry of the schema's table list is used as the sheet name. A
                        // workbook that reports no tables makes Rows[0] throw, which lands in the
                        // catch.
                        string firstSheetName = sheetsName.Rows[0]["TABLE_NAME"].ToString();
                        OleDbDataAdapter ada = new OleDbDataAdapter("select * from [" + firstSheetName + "]", connection);
                        // Fill adds rows to dtexcel, a field, instead of to a new table. The
                        // loaded rows therefore stay available after this method returns, and the
                        // count includes any rows dtexcel already held.
                        ada.Fill(dtexcel);
                        int RowCount = dtexcel.Rows.Count;
                        prgBar.Value = 0;
                        prgBar.Maximum = RowCount;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("مسیر فایل اکسل مشخص نشده است");
            }
        }

        /// <summary>
        /// Reports how the worker ended. Only the success branch re-enables the window and detaches
        /// databases; after a cancel or an error, IsEnabled is left unchanged here.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                System.Windows.Forms.MessageBox.Show("عملیات به اتمام نرسید");
            }
            else if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show("عملیات به اتمام نرسید  " + e.Error.Message);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("عملیات به اتمام رسید");
                this.IsEnabled = true;
                // Clearing the pools closes idle pooled connections left by the worker, which
                // would otherwise keep sessions open on the databases that the detach calls below
                // act on.
                System.Data.SqlClient.SqlConnection.ClearAllPools();
                // SABABACK and SABAPATH both use DeatachDB, EBL uses DeatachEBLDB, and any other
                // state detaches nothing.
                if (CURRENTSTATE == REPSTATE.SABABACK || CURRENTSTATE == REPSTATE.SABAPATH)
                {
                    DeatachDB();
                }
                if (CURRENTSTATE == REPSTATE.EBL)
                {
                    DeatachEBLDB();
                }
            }
        }
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the running row count passed by the workers, so it is
            // measured against the Maximum that the matching SetMax method set.
            prgBar.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// Builds a connection string for the given catalog on the local named instance IEBLS, with
        /// multiple active result sets enabled. When IsWinUser is true, Integrated Security is on
        /// and Windows credentials are used, so the user id and password in the string are ignored;
        /// otherwise SQL login applies.
        /// </summary>
        public string Init_Connection(string Catalog)
        {
            try
            {
                string integratedsecurity = "false";
                if (IsWinUser)
                    integratedsecurity= "true";
                return "Server = .\\IEBLS; Database = " + Catalog +
                       "; User Id=sa;" +
                       "Password=<password>;" +
                       "Persist Security Info=false;Integrated Security=" + integratedsecurity + ";" +
                       "MultipleActiveResultSets=True;";
            }
            catch (Exception ex)
            { throw new Exception(ex.Message); }

        }
        /// <summary>
        /// Has the same shape as Init_Connection but targets the local default instance and always
        /// uses SQL login, whatever the value of IsWinUser.
        /// </summary>
        public string Init_ConnectionAlmas(string Catalog)
        {
            try
            {
                return "Server = .; Database = " + Catalog +
                       "; User Id=<user>;" +
                       "Password=<password>;" +
                       "Persist Security Info=false;Integrated Security=false;" +
                       "MultipleActiveResultSets=True;";

            }
            catch (Exception ex)
            { throw new Exception(ex.Message); }

        }
    }
}
