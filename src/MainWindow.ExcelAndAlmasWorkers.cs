/*
 * Imports bill-of-lading records from two sources, each handled by a BackgroundWorker DoWork
 * handler on the main window: rows of the in-memory dtexcel table, and rows of the View_Almas view
 * read over a SQL connection. For each source row, both handlers insert the goods, then a sender
 * and a receiver person, then the bill itself, which stores the ids those inserts returned, and
 * finally a fare breakdown keyed by the new bill id. The Excel path also inserts an insurance
 * contract before these steps and an owner after the bill. Each step sits in its own try block, so
 * a failed step shows a message, leaves its id as Guid.Empty and lets the row continue; a failed
 * bill step instead skips the fare step for that row. Progress is reported as a running row count
 * rather than a percentage.
 */
namespace DataReplication
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Data.SqlClient;
    using System.Data;
    using MessageBox = System.Windows.Forms.MessageBox;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// DoWork handler for the Excel import. It walks dtexcel row by row and chains the inserts
        /// so that later steps can use the Guids returned by earlier ones.
        /// </summary>
        private void bw_DoWorkExcelData(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Guid BL_Goods = Guid.Empty, BL_Contract = Guid.Empty, BL_Sender = Guid.Empty, BL_Reciver = Guid.Empty;
            // Running count of processed rows. It is passed to ReportProgress as-is, so the first
            // row reports 1, the second 2, and so on.
            int iProgress = 0;
            try
            {
                foreach(DataRow rdr in dtexcel.Rows)
                {
                    // Because ReportProgress is called before any insert, a row still counts
                    // toward progress even if every one of its inserts fails.
                    worker.ReportProgress(iProgress = iProgress + 1);
                    // Clearing the ids for each row makes a failed insert leave Guid.Empty in the
                    // bill instead of the id from the previous row.
                    BL_Goods = BL_Contract = BL_Sender = BL_Reciver = Guid.Empty;
                    InsuInfo InsuInf = new InsuInfo();
                    try
                    {
                        InsuInf.ContractNo = CHKNull(rdr["BIMEHNO"]).ToString();
                        int Insu = 0;
                        // int.TryParse leaves 0 when the text isn't numeric, and a database null
                        // also ends up as 0 because its ToString is empty. Nearly all numeric
                        // columns in this method rely on this.
                        int.TryParse(rdr["BIMEHCOMPANY"].ToString(), out Insu);
                        InsuInf.InsuranceCoName = Insu;
                        // If the call or the Guid cast throws, BL_Contract stays Guid.Empty, and
                        // the bill inserted later is saved with an empty contract id.
                        BL_Contract = (Guid)InsertInsuContract(InsuInf);
                    }
                    catch (Exception ex)
                    {
                        // MessageBox.Show is modal and runs on the worker thread here, so the
                        // import pauses until the user closes the box, and then moves on to the
                        // goods step.
                        MessageBox.Show("InsertInsuContract #" + ex.Message);
                    }

                    //Good

                    BLGood _good = new BLGood();
                    try
                    {
                        // The goods id is generated here rather than returned by InsertBLGood, so
                        // BL_Goods is copied from it only after the insert returns without
                        // throwing.
                        _good.ID = Guid.NewGuid();
                        _good.Goods = CHKNull(rdr["KALACODE"]).ToString();
                        _good.GoodCaption = "";
                        _good.Unit = CHKNull(rdr["BSTECODE"]).ToString();
                        _good.Weight = CHKNull(rdr["WEIGHT"]).ToString();
                        _good.LoadCount = "0";
                        _good.GoodValue = CHKNull(rdr["GOODVALUE"]).ToString();
                        _good.EmptyBascule = "0";
                        _good.FullBascule = "0";
                        // Net weight is filled from the same WEIGHT column as Weight, since the
                        // sheet has no separate scale readings (EmptyBascule and FullBascule are
                        // fixed at "0").
                        _good.NetWeight = CHKNull(rdr["WEIGHT"]).ToString();
                        _good.OrderCode = Guid.Empty;
                        _good.DocNumber = Guid.Empty;
                        _good.ContractID = Guid.Empty;
                        InsertBLGood(_good);
                        BL_Goods = _good.ID;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("InsertBLGood #" + ex.Message);
                    }


                    //Sender info
                    PersonInfo pInfo = new PersonInfo();
                    try
                    {
                        pInfo.Code = 0;
                        // The length of SENDCODE picks the title and the Law flag together. A code
                        // shorter than 11 characters, for example a 10-digit one, gets the first
                        // title string and Law false; 11 or more characters get the second title
                        // string and Law true.
                        pInfo.PreName = CHKNull(rdr["SENDCODE"]).ToString().Length < 11 ? "آقای" : "شرکت";
                        pInfo.Name = CHKNull(rdr["NAME_SEND"]).ToString();
                        pInfo.Family = CHKNull(rdr["FAMILY_SEND"]).ToString();
                        pInfo.Nation = CHKNull(rdr["SENDCODE"]).ToString();
                        pInfo.Law = CHKNull(rdr["SENDCODE"]).ToString().Length < 11 ? false : true;
                        int SCity = 0;
                        int.TryParse(rdr["ORIGINCODE"].ToString(), out SCity);
                        pInfo.City = SCity;
                        pInfo.Address = CHKNull(rdr["SENDERADDRESS"]).ToString();
                        pInfo.PostalCode = CHKNull(rdr["SENDPOSTI"]).ToString();
                        pInfo.Tels = CHKNull(rdr["SENDPTELS"]).ToString();
                        pInfo.Fax = "";
                        pInfo.Mobile = "";
                        // Repository is given the sender's postal code value.
                        pInfo.Repository = CHKNull(rdr["SENDPOSTI"]).ToString();
                        // On failure BL_Sender stays Guid.Empty. The same pInfo object is then
                        // reused for the receiver.
                        BL_Sender = (Guid)InsertSaferPerson(pInfo);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("InsertSaferPerson S #" + ex.Message);
                    }

                    //Reciver info
                    try
                    {
                        // Every field the sender block set is assigned again here, so no sender
                        // value carries over into the receiver record, even if the sender block
                        // stopped partway.
                        pInfo.Code = 0;
                        pInfo.PreName = CHKNull(rdr["RECEIVECODE"]).ToString().Length < 11 ? "آقای" : "شرکت";
                        pInfo.Name = CHKNull(rdr["NAME_RECEIVE"]).ToString();
                        pInfo.Family = CHKNull(rdr["FAMILY_RECEIVE"]).ToString();
                        pInfo.Nation = CHKNull(rdr["RECEIVECODE"]).ToString();
                        pInfo.Law = CHKNull(rdr["RECEIVECODE"]).ToString().Length < 11 ? false : true;
                        int RCity = 0;
                        int.TryParse(rdr["DESTCODE"].ToString(), out RCity);
                        pInfo.City = RCity;
                        pInfo.Address = CHKNull(rdr["RECEIVERADDRESS"]).ToString();
                        pInfo.PostalCode = CHKNull(rdr["RECEIVEPOSTI"]).ToString();
                        pInfo.Tels = CHKNull(rdr["RECEIVETELS"]).ToString();
                        pInfo.Fax = "";
                        pInfo.Mobile = "";
                        pInfo.Repository = CHKNull(rdr["RECEIVEPOSTI"]).ToString();
                        // On failure BL_Reciver stays Guid.Empty, and the bill is still built with
                        // it.
                        BL_Reciver = (Guid)InsertSaferPerson(pInfo);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("InsertSaferPerson R #" + ex.Message);
                    }

                    BL BLItems = new BL();
                    try
                    {
                        // The owner id is created before the bill so that the bill and the owner
                        // record inserted after it share the same Guid.
                        Guid Owner = Guid.NewGuid();
                        string issudate = CHKNull(rdr["ISSUDATE"]).ToString();
                        // A date that already contains slashes is stored unchanged. Otherwise it
                        // is treated as eight compact digits (YYYYMMDD) and reformatted, with a
                        // midnight time appended.
                        if (issudate.Contains("/"))
                        {
                            BLItems.BLDate = issudate;
                            BLItems.LadingTime = issudate;
                            BLItems.ArrivalApproximateDate = issudate;
                        }
                        else
                        {
                            // For example, "14020315" becomes "1402/03/15", which is stored as
                            // "1402/03/15 00:00:00". A value shorter than eight characters makes
                            // Substring throw, and the catch at the end of this block then skips
                            // the whole row.
                            issudate = issudate.Substring(0, 4) + "/" + issudate.Substring(4, 2) + "/" + issudate.Substring(6, 2);
                            BLItems.BLDate = issudate+" 00:00:00";
                            BLItems.LadingTime = issudate + " 00:00:00";
                            BLItems.ArrivalApproximateDate = issudate + " 00:00:00";
                        }
                        int BLNO = 0;
                        int.TryParse(rdr["BARNO"].ToString(), out BLNO);
                        BLItems.BLNumber = BLNO;
                        BLItems.BLSerial = CHKNull(rdr["BARSER"]).ToString();
                        // The transport-order number reuses the bill number parsed from BARNO, so
                        // both are 0 when BARNO isn't numeric.
                        BLItems.TONumber = BLNO;
                        int vehicleNo = 0;
                        int.TryParse(rdr["HOSH_NAVGAN"].ToString(), out vehicleNo);

                        // Both driver card numbers are fixed at "0" for Excel rows; only the
                        // drivers' national ids come from the sheet.
                        BLItems.Driver1 = "0";
                        BLItems.Driver2 = "0";

                        BLItems.DriverNation1 = CHKNull(rdr["NATIONAL_ID1"]).ToString();
                        string DriverNation2 = CHKNull(rdr["NATIONAL_ID2"]).ToString();
                        // An empty second-driver national id is stored as "0", the same marker
                        // used for a missing second driver.
                        BLItems.DriverNation2 = string.IsNullOrEmpty(DriverNation2) ? "0" : DriverNation2;

                        // vehicleNo.ToString() is never empty, so the vehicle block below always
                        // runs. When HOSH_NAVGAN doesn't parse, the vehicle is saved under "0"
                        // with an empty plaque.
                        BLItems.Vehicle = vehicleNo.ToString();

                        if (BLItems.Driver1 != "")
                        {
                            Driver driver = new Driver();
                            driver.livingCity = "";
                            driver.driverTel = "";
                            driver.address = "";
                            SaveSaferDriver(BLItems.Driver1, driver);
                        }

                        // A second driver is saved only when its card number is neither empty nor
                        // "0".
                        if (BLItems.Driver2 != "" && BLItems.Driver2 != "0")
                        {
                            Driver driver = new Driver();
                            driver.livingCity = "";
                            driver.driverTel = "";
                            driver.address = "";
                            SaveSaferDriver(BLItems.Driver2, driver);
                        }

                        if (BLItems.Vehicle != "")
                        {
                            Vehicle vehicle = new Vehicle();
                            vehicle.Plaque = "";
                            vehicle.PlaqueSeri = "";
                            SaveSaferVehivle(BLItems.Vehicle, vehicle);
                        }

                        BLItems.ID = Guid.NewGuid();
                        // Every imported bill gets the same fixed finance profile id.
                        BLItems.FinanceProfile =Guid.Parse("0bb33abe-67b3-425d-b515-94977de63a59");
                        int TruckType = 0;
                        int.TryParse(rdr["BARGIRCODE"].ToString(), out TruckType);
                        // The truck type goes through int parsing before being stored as text, so
                        // a non-numeric BARGIRCODE becomes "0".
                        BLItems.TruckType = TruckType.ToString();
                        BLItems.BLDes = CHKNull(rdr["DESCRIPTION"]).ToString();
                        // The bill is marked cancelled only when the text of the Cancel value is
                        // exactly "true"; the comparison is case-sensitive.
                        BLItems.IsCanceled = CHKNull(rdr["Cancel"]).ToString() == "true" ? true : false;
                        BLItems.Rahgiry = CHKNull(rdr["Rahgiry"]).ToString();
                        BLItems.Auxiliary = "";
                        // WSTC is filled from the same Rahgiry column as Rahgiry.
                        BLItems.WSTC = CHKNull(rdr["Rahgiry"]).ToString();
                        BLItems.Plaque = "";
                        BLItems.PlaqueSeri = "";
                        BLItems.IsPrinted = true;
                        // Excel rows always use storage type 5, which is also the default the
                        // ALMAS import falls back to.
                        BLItems.StorageType = 5;
                        BLItems.OrderState = 0;
                        BLItems.CustomsDeclaration = "";
                        BLItems.CustomsDoc = "";
                        BLItems.ContainerNo = "";
                        BLItems.SealedNo = "";
                        BLItems.MainTC = "";
                        BLItems.DriverCash = false;


                        BLItems.Sender = BL_Sender;
                        BLItems.Receiver = BL_Reciver;
                        BLItems.Goods = BL_Goods;
                        BLItems.ContractID = BL_Contract;
                        BLItems.Owner = Owner;
                        // The bill is inserted before its owner record, but both use the Owner
                        // Guid from the top of this block.
                        InsertBLFromEBL(BLItems);


                        OwnerInfo ownerInfo = new OwnerInfo();
                        ownerInfo.ID = Owner;
                        ownerInfo.Nation = "";
                        // OwnerName is split on single spaces: the first word becomes PreName, the
                        // second becomes Name, and the rest is rejoined as Family. For example, "a
                        // b c d" gives PreName "a", Name "b" and Family "c d". An empty name gives
                        // a single empty element, so all three fields end up empty.
                        string[] ArrOwnerName = CHKNull(rdr["OwnerName"]).ToString().Split(' ');
                        ownerInfo.PreName = ArrOwnerName[0].Trim();
                        ownerInfo.Name = ArrOwnerName.Length > 1 ? ArrOwnerName[1].Trim() : "";
                        ownerInfo.Family = ArrOwnerName.Length > 2 ? string.Join(" ", ArrOwnerName, 2, ArrOwnerName.Length - 2).Trim() : "";
                        ownerInfo.Mobile = "";
                        ownerInfo.Tel = "";
                        ownerInfo.Fax = "";
                        ownerInfo.Address = "";
                        ownerInfo.State = "خصوصی";
                        ownerInfo.PostalCode = "1111111111";
                        // The company code comes from the window's CompanyCoe field, so every
                        // owner in this import gets the same value.
                        ownerInfo.Company_Code = CompanyCoe;
                        InsertOwnerFromEBL(ownerInfo);
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show("InsertBLFromEBL #" + x.Message);
                        // Any failure in the bill or owner step skips the fare step for this row.
                        // This includes the case where the bill itself was inserted and only the
                        // owner insert failed.
                        continue;
                    }
                    //Financial profile---- Dabait accounts
                    NewCyvelinFinance profile = new NewCyvelinFinance(); //Dabit account

                    try
                    {
                        int Fare = 0;
                        int TerminalFare = 0;
                        int Bascule = 0;
                        int TLoadFare = 0;
                        int Insurance = 0;
                        int BrokerCommission = 0;
                        int TaxPlus = 0;
                        int LoadCost = 0;
                        int UnLoadCost = 0;
                        int insuTaxPlus = 0;
                        int prefare = 0;
                        int DriverFare = 0;

                        // Each amount column that is missing or non-numeric becomes 0 through
                        // TryParse. A zero terminal fee or tax then triggers the derived values
                        // below.
                        int.TryParse(rdr["COST"].ToString(), out Fare);
                        int.TryParse(rdr["COMPANYCOMMISSION"].ToString(), out BrokerCommission);
                        int.TryParse(rdr["TOTALCOST"].ToString(), out TLoadFare);
                        int.TryParse(rdr["PreFare"].ToString(), out prefare);
                        int.TryParse(rdr["TaxPlus"].ToString(), out TaxPlus);
                        int.TryParse(rdr["InsuTaxPlus"].ToString(), out insuTaxPlus);
                        int.TryParse(rdr["BIMEHCOST"].ToString(), out Insurance);
                        int.TryParse(rdr["Terminal"].ToString(), out TerminalFare);
                        int.TryParse(rdr["LoadCost"].ToString(), out LoadCost);
                        int.TryParse(rdr["UNLoadCost"].ToString(), out UnLoadCost);
                        int.TryParse(rdr["Bascule"].ToString(), out Bascule);
                        int.TryParse(rdr["DrvFare"].ToString(), out DriverFare);

                        profile.Fare = Fare; // بارنامه
                        profile.Comision = BrokerCommission; // كارمزد شركت
                        // When no terminal fee is given, it is derived as 4% of the fare. For
                        // example, a fare of 1,000,000 gives 40,000. A non-zero Terminal column is
                        // used as-is.
                        profile.Terminal = TerminalFare == 0 ? Fare * (0.04) : TerminalFare; // عوارض پايانه
                        profile.Insu = Insurance;
                        profile.InsuTaxPlus = insuTaxPlus; //مالیات بر ارزش افزوده حمل و نقل
                        // When TaxPlus is 0, it is derived as 9% of the company commission. For
                        // example, a commission of 50,000 gives 4,500.
                        profile.TaxPlus = TaxPlus == 0 ? BrokerCommission * (0.09) : TaxPlus; //اضافه بر کار مزد
                        profile.TotalFare = TLoadFare;
                        //باسکول//
                        profile.Bascule = Bascule;
                        profile.LoadCost = LoadCost;
                        //تخلیه چوبی//
                        profile.UNLoadCost = UnLoadCost;

                        profile.PreFare = prefare;
                        profile.DrvFare = DriverFare;


                        // The fare breakdown is keyed by the string form of the bill id generated
                        // earlier, which ties it to the bill inserted above.
                        InsertBLCalcreg(BLItems.ID.ToString(), profile);
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show("InsertBLCalcreg #" + x.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch only sees errors raised outside the per-step try blocks. Such an
                // error ends the loop, so the remaining rows are not imported.
                MessageBox.Show("bw_DoWorkRMTOData # "+ ex.Message);
            }
        }
        /// <summary>
        /// DoWork handler for the ALMAS import. It streams View_Almas rows through an open
        /// SqlDataReader and runs the same goods, sender, receiver, bill and fare chain for each
        /// row, but takes most values directly from view columns.
        /// </summary>
        private void bw_DoWorkALMASData(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Guid BL_Goods = Guid.Empty, BL_Sender = Guid.Empty, BL_Reciver = Guid.Empty;
            int iProgress = 0;

            // The connection string comes from Init_ConnectionAlmas. Because cn.Open sits outside
            // the try block, a failure to connect leaves this handler as an exception, which
            // BackgroundWorker passes on to its completion event.
            using (SqlConnection cn = new SqlConnection(Init_ConnectionAlmas("SaferTCDB")))
            {
                cn.Open();
                using (SqlCommand cmd = cn.CreateCommand())
                {
                    // Rows are read in bill-number order, so bills are inserted and progress is
                    // reported in ascending BLNo.
                    string strsql = "SELECT  * From View_Almas ORDER BY BLNo ";

                    cmd.CommandType = CommandType.Text;
                    // A CommandTimeout of 0 removes the time limit on the query, so reading a
                    // large view is not cut off.
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = strsql;
                    try
                    {
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                worker.ReportProgress(iProgress = iProgress + 1);
                                // The ids are reset for each row so that a failed insert leaves
                                // Guid.Empty instead of the previous row's id.
                                BL_Goods = BL_Sender = BL_Reciver = Guid.Empty;
                                //Good
                                BLGood _good = new BLGood();
                                try
                                {
                                    _good.ID = Guid.NewGuid();
                                    // An empty Goods value is stored as "0" rather than as an
                                    // empty code.
                                    _good.Goods = CHKNull(rdr["Goods"]).ToString() == "" ? "0" : CHKNull(rdr["Goods"]).ToString();
                                    _good.GoodCaption = CHKNull(rdr["GoodCaption"]).ToString();
                                    _good.Unit = CHKNull(rdr["Unit"]).ToString();
                                    _good.Weight = CHKNull(rdr["Weight"]).ToString();
                                    _good.LoadCount = CHKNull(rdr["LoadCount"]).ToString();
                                    _good.GoodValue = CHKNull(rdr["GoodValue"]).ToString();
                                    _good.EmptyBascule = "0";
                                    _good.FullBascule = "0";
                                    _good.NetWeight = CHKNull(rdr["Weight"]).ToString();
                                    InsertBLGood(_good);
                                    BL_Goods = _good.ID;
                                }
                                catch (Exception x)
                                {
                                    MessageBox.Show("InsertBLGood #" + x.Message);
                                }

                                //Sender info
                                PersonInfo pInfo = new PersonInfo();
                                try
                                {
                                    pInfo.Code = 0;
                                    pInfo.PreName = CHKNull(rdr["S_TitleName"]).ToString();
                                    pInfo.Name = CHKNull(rdr["S_Name"]).ToString();
                                    pInfo.Family = CHKNull(rdr["S_LastName"]).ToString();
                                    pInfo.Nation = CHKNull(rdr["S_MelliNumber"]).ToString();
                                    // Same rule as in the Excel import: a national code of 11 or
                                    // more characters sets Law to true. The title, however, comes
                                    // from the view's S_TitleName column.
                                    pInfo.Law = CHKNull(rdr["S_MelliNumber"]).ToString().Length < 11 ? false : true;
                                    // Convert.ToInt32 throws on a non-numeric origin code. The
                                    // catch then leaves BL_Sender as Guid.Empty for this row.
                                    pInfo.City = Convert.ToInt32(CHKNull(rdr["OriginCode"]));
                                    string SAddress = CHKNull(rdr["S_Address"]).ToString();
                                    // An address containing '-' keeps only the text between the
                                    // first and second dash. For example, "City-Street 5-No 3"
                                    // becomes "Street 5". An address without a dash is kept whole.
                                    if (SAddress.IndexOf("-") == -1)
                                        pInfo.Address = SAddress;
                                    else
                                        pInfo.Address = SAddress.Split('-').Length > 1 ? SAddress.Split('-')[1] : SAddress;
                                    pInfo.PostalCode = CHKNull(rdr["S_PostCode"]).ToString();
                                    pInfo.Tels = CHKNull(rdr["S_Tel"]).ToString();
                                    pInfo.Fax = "";
                                    pInfo.Mobile = "";
                                    pInfo.Repository = CHKNull(rdr["S_PostCode"]).ToString();
                                    BL_Sender = (Guid)InsertSaferPerson(pInfo);
                                }
                                catch (Exception x)
                                {
                                    MessageBox.Show("InsertSaferPerson S #" + x.Message);
                                }

                                //Reciver info
                                try
                                {
                                    // Every sender field set above is overwritten here, so the
                                    // reused pInfo carries nothing over from the sender.
                                    pInfo.Code = 0;
                                    pInfo.PreName = CHKNull(rdr["R_TitleName"]).ToString();
                                    pInfo.Name = CHKNull(rdr["R_Name"]).ToString();
                                    pInfo.Family = CHKNull(rdr["R_LastName"]).ToString();
                                    pInfo.Nation = CHKNull(rdr["R_MelliNumber"]).ToString();
                                    pInfo.Law = CHKNull(rdr["R_MelliNumber"]).ToString().Length < 11 ? false : true;
                                    pInfo.City = Convert.ToInt32(CHKNull(rdr["Destinationcode"]));
                                    string RAddress = CHKNull(rdr["R_Address"]).ToString();
                                    if (RAddress.IndexOf("-") == -1)
                                        pInfo.Address = RAddress;
                                    else
                                        pInfo.Address = RAddress.Split('-').Length > 1 ? RAddress.Split('-')[1] : RAddress;

                                    pInfo.PostalCode = CHKNull(rdr["R_PostCode"]).ToString();
                                    pInfo.Tels = CHKNull(rdr["R_Tel"]).ToString();
                                    pInfo.Fax = "";
                                    pInfo.Mobile = "";
                                    pInfo.Repository = CHKNull(rdr["R_PostCode"]).ToString();
                                    BL_Reciver = (Guid)InsertSaferPerson(pInfo);
                                }
                                catch (Exception x)
                                {
                                    MessageBox.Show("InsertSaferPerson R #" + x.Message);
                                }



                                BL BLItems = new BL();
                                try
                                {
                                    // Date and number columns are assigned only when they are not
                                    // empty, so missing values keep the BL object's defaults
                                    // instead of failing in Convert.
                                    if (CHKNull(rdr["BLDate"]).ToString() != "")
                                        BLItems.BLDate = CHKNull(rdr["BLDate"]).ToString();
                                    if (CHKNull(rdr["BLNo"]).ToString() != "")
                                        BLItems.BLNumber = Convert.ToInt32(CHKNull(rdr["BLNo"]));
                                    BLItems.BLSerial = CHKNull(rdr["BLSerial"]).ToString();

                                    if (CHKNull(rdr["TONo"]).ToString() != "")
                                        BLItems.TONumber = Convert.ToInt32(CHKNull(rdr["TONo"]));

                                    if (CHKNull(rdr["TODate"]).ToString() != "")
                                        BLItems.TODate = CHKNull(rdr["TODate"]).ToString();

                                    if (CHKNull(rdr["LadingTime"]).ToString() != "")
                                        BLItems.LadingTime = CHKNull(rdr["LadingTime"]).ToString();

                                    // BLSerial is read at the line above and then replaced with
                                    // the result of Reverse before the bill is saved.
                                    BLItems.BLSerial = Reverse(BLItems.BLSerial);

                                    // Empty driver card numbers become "0", the marker the
                                    // second-driver check below treats as "no driver".
                                    BLItems.Driver1 = CHKNull(rdr["Drv1NoKart"]).ToString() == "" ? "0" : CHKNull(rdr["Drv1NoKart"]).ToString();
                                    BLItems.Driver2 = CHKNull(rdr["Drv2NoKart"]).ToString() == "" ? "0" : CHKNull(rdr["Drv2NoKart"]).ToString();
                                    BLItems.Vehicle = CHKNull(rdr["VHLNoKart"]).ToString();
                                    BLItems.DriverNation1 = CHKNull(rdr["Drv1Nation"]).ToString();
                                    BLItems.DriverNation2 = CHKNull(rdr["Drv2Nation"]).ToString() == "" ? "0" : CHKNull(rdr["Drv2Nation"]).ToString();
                                    if (BLItems.Driver1 != "")
                                    {
                                        Driver driver = new Driver();
                                        driver.livingCity = CHKNull(rdr["Drv1livingCity"]).ToString();
                                        driver.driverTel = CHKNull(rdr["Drv1Tel"]).ToString();
                                        driver.address = CHKNull(rdr["Drv1address"]).ToString();
                                        driver.nationCode = CHKNull(rdr["Drv1Nation"]).ToString();
                                        SaveSaferDriver(BLItems.Driver1, driver);
                                    }

                                    // The second driver record is written only when a real card
                                    // number is present, that is, when it is not empty and not
                                    // "0".
                                    if (BLItems.Driver2 != "" && BLItems.Driver2 != "0")
                                    {
                                        Driver driver = new Driver();
                                        driver.livingCity = CHKNull(rdr["Drv2livingCity"]).ToString();
                                        driver.driverTel = CHKNull(rdr["Drv2Tel"]).ToString();
                                        driver.address = CHKNull(rdr["Drv2address"]).ToString();
                                        driver.nationCode = CHKNull(rdr["Drv2Nation"]).ToString();
                                        SaveSaferDriver(BLItems.Driver2, driver);
                                    }

                                    // A vehicle record is written only when the view gives a
                                    // non-empty vehicle card number. Plaque details are saved on
                                    // the vehicle record and left empty on the bill.
                                    if (BLItems.Vehicle != "")
                                    {
                                        Vehicle vehicle = new Vehicle();
                                        vehicle.Plaque = CHKNull(rdr["Plaque"]).ToString();
                                        vehicle.PlaqueSeri = CHKNull(rdr["PlaqueSeri"]).ToString();
                                        SaveSaferVehivle(BLItems.Vehicle, vehicle);
                                    }

                                    BLItems.ID = Guid.NewGuid();
                                    BLItems.FinanceProfile =Guid.Parse("0bb33abe-67b3-425d-b515-94977de63a59");
                                    BLItems.TruckType = CHKNull(rdr["TruckType"]).ToString();
                                    BLItems.BLDes = CHKNull(rdr["BLDes"]).ToString();
                                    // IsCanceled is set from whether the IsCanceled column's text
                                    // equals "1".
                                    BLItems.IsCanceled = CHKNull(rdr["IsCanceled"]).ToString() =="1"? false: true;
                                    BLItems.Rahgiry = CHKNull(rdr["Rahgiry"]).ToString();
                                    BLItems.Auxiliary = "";
                                    BLItems.WSTC = CHKNull(rdr["WSTC"]).ToString();
                                    BLItems.Plaque = "";
                                    BLItems.PlaqueSeri = "";
                                    // Convert.ToBoolean accepts booleans, numbers and the texts
                                    // "True" or "False". Any other text throws, which reaches the
                                    // catch below and skips this row's fare step.
                                    BLItems.IsPrinted = Convert.ToBoolean(CHKNull(rdr["IsPrinted"]));
                                    int StorageType = 0;
                                    int.TryParse(CHKNull(rdr["StorageType"]).ToString(), out StorageType);
                                    // A storage type that is missing, non-numeric or 0 falls back
                                    // to 5, matching the fixed value used for Excel rows.
                                    BLItems.StorageType = StorageType == 0 ? 5 : StorageType;
                                    BLItems.OrderState = 0;
                                    BLItems.CustomsDeclaration = "";
                                    BLItems.CustomsDoc = "";
                                    BLItems.ContainerNo = "";
                                    BLItems.SealedNo = "";
                                    BLItems.MainTC = "";
                                    BLItems.DriverCash = false;
                                    BLItems.TechnicalExamManager = CHKNull(rdr["TechnicalExamManager"]).ToString();
                                    BLItems.Sender = BL_Sender;
                                    BLItems.Receiver = BL_Reciver;
                                    BLItems.Goods = BL_Goods;
                                    // As in the Excel path, the bill is saved with whatever goods,
                                    // sender and receiver ids the earlier steps produced,
                                    // including Guid.Empty for any step that failed.
                                    InsertBLFromEBL(BLItems);
                                }
                                catch (Exception x)
                                {
                                    MessageBox.Show("InsertBLFromEBL #" + x.Message);
                                    // A failed bill step skips the fare breakdown, so no fare row
                                    // is written for a bill that may not exist.
                                    continue;
                                }

                                //Financial profile---- Dabait accounts
                                NewCyvelinFinance profile = new NewCyvelinFinance(); //Dabit account

                                try
                                {
                                    // Each amount is converted with Convert.ToInt32, so a single
                                    // non-numeric column aborts the whole fare breakdown for this
                                    // row, while the bill saved above remains.
                                    profile.Fare = Convert.ToInt32(CHKNull(rdr["Fare"]));
                                    profile.Comision = Convert.ToInt32(CHKNull(rdr["Comision"]));
                                    profile.Terminal = Convert.ToInt32(CHKNull(rdr["Terminal"]));
                                    profile.Insu = Convert.ToInt32(CHKNull(rdr["Insu"]));
                                    profile.TaxPlus = Convert.ToInt32(CHKNull(rdr["TaxPlus"]));
                                    profile.LoadCost = Convert.ToInt32(CHKNull(rdr["LoadCost"]));
                                    profile.InsuTaxPlus = Convert.ToInt32(CHKNull(rdr["InsuTaxPlus"]));
                                    // Biils, MinFare and OverWeightFare have no source column in
                                    // the view and are written as 0.
                                    profile.Biils = 0;
                                    profile.MinFare = 0;
                                    profile.OverWeightFare = 0;
                                    profile.PreFare = Convert.ToInt32(CHKNull(rdr["PreFare"]));
                                    profile.DrvFare = Convert.ToInt32(CHKNull(rdr["DrvFare"]));
                                    profile.TotalFare = Convert.ToInt32(CHKNull(rdr["TotalFare"]));

                                    // The breakdown is linked to the bill through the string form
                                    // of the id generated for BLItems above.
                                    InsertBLCalcreg(BLItems.ID.ToString(), profile);
                                }
                                catch (Exception x)
                                {
                                    MessageBox.Show("InsertBLFromEBL #" + x.Message);
                                }
                           }
                            rdr.Close();
                        }
                    }
                    catch (Exception x)
                    {
                        // Errors from ExecuteReader, or from reading rows outside the per-step
                        // blocks, end the import at this point. Rows already processed stay
                        // inserted.
                        MessageBox.Show("bw_DoWorkALMASData # "+ x.Message);
                    }
                }
                cn.Close();
            }
        }
    }
}
