/*
 * Hosts the replication window. button1_Click reads CURRENTSTATE, prepares the matching database
 * objects, attaches one DoWork handler to a new BackgroundWorker and starts it with the window
 * disabled. Each handler reads source rows one at a time, either from a view in the source
 * database or from the rows of dtexcel. For each row it stores goods, people, drivers and vehicles
 * first, so the bill can refer to their IDs, and then stores the bill's charges. Shared fields
 * carry the setup into the worker: Start and End bound the date filter, and dtexcel supplies the
 * imported rows. Failures are shown in message boxes; wherever a step has its own try block, the
 * loop moves on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.ComponentModel;

namespace DataReplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Filled in button1_Click: if still empty at that point, it is replaced by GetAdminID().
        /// </summary>
        public string UserID = "";
        /// <summary>
        /// Set from the trimmed company code text box on every click.
        /// </summary>
        public string CompanyCoe = "";
        public string SABACNN = "";
        public string IEBLSCNN = "";

        /// <summary>
        /// Set to true, with IsBLData set to false, only in the EBL and EBLBACK branches when the
        /// person check box is ticked.
        /// </summary>
        public bool IsPerosnData = false;
        public bool IsBLData = false;

        /// <summary>
        /// Source rows for bw_DoWorkRMTOData. That handler reads columns by name, such as KALACODE,
        /// BARNO and ISSUDATE; a missing column throws inside the step that reads it, and only that
        /// step's message is shown.
        /// </summary>
        public System.Data.DataTable dtexcel = new System.Data.DataTable();

        /// <summary>
        /// Replaced with a new worker on every click, so handlers attached in earlier runs never
        /// fire again.
        /// </summary>
        private BackgroundWorker bw = null;

        /// <summary>
        /// Selects the branch in button1_Click; it starts as CYVELIN.
        /// </summary>
        public REPSTATE CURRENTSTATE = REPSTATE.CYVELIN;

        NewCyvelinFinanceID NEWSABAFID = new NewCyvelinFinanceID();

        /// <summary>
        /// Date bounds for the View_BLS filter. In the CYVELIN, SABAPATH and SABABACK branches they
        /// are stored after Convert_Sh_Gr; in the EBL branches they keep the typed text. Empty
        /// boxes fall back to fixed early and late defaults.
        /// </summary>
        string Start = "", End = "";
        public string ExclePath = "";

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts one replication run for the selected state. The order is fixed: prepare users,
        /// check the database, rebuild objects, attach a handler, then start the worker.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Each run gets a fresh worker so that DoWork, progress and completion handlers are
            // attached exactly once for it.
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            // These two calls run in every state, before any database check, and run again in the
            // SABAPATH and SABABACK branches.
            EnableCLRsaUser();
            Create_User();
            // An empty UserID is replaced by GetAdminID(); a value set earlier is kept.
            UserID = (UserID == "" ? GetAdminID() : UserID);
            CompanyCoe = txtCMPCode.Text.Trim();

            // Each case attaches at most one DoWork handler. If a database check fails, or no
            // inner condition holds, nothing is attached and the worker started below does no
            // work.
            switch (CURRENTSTATE)
            {
                case REPSTATE.CYVELIN:
                    if (ExistDBSABA("amirkabir2a") == true)
                    {
                        // IsChecked is a nullable bool, so an indeterminate (null) box counts as
                        // unchecked here.
                        if (chkBLInfo.IsChecked == true)
                        {
                            Create_Views();
                            // Both bounds pass through Convert_Sh_Gr, because the view filter in
                            // bw_DoWorkCyvelinData converts them to DATETIME with style 102.
                            Start = (txtAzTarikh.Text.Trim() == "" ? Convert_Sh_Gr("1386/01/01") : Convert_Sh_Gr(txtAzTarikh.Text));
                            End = (txtTatarikh.Text.Trim() == "" ? Convert_Sh_Gr("1450/12/29") : Convert_Sh_Gr(txtTatarikh.Text));
                            bw.DoWork += new DoWorkEventHandler(bw_DoWorkCyvelinData);
                            SetMaxBLValue();
                        }
                        else if (rbAlmas.IsChecked != true)
                        {
                            Create_Views();
                            bw.DoWork += new DoWorkEventHandler(bw_DoWorkCyvelinPerson);
                            SetMaxPersonValue();
                        }
                    }
                    break;

                // SABAPATH and SABABACK run identical steps. They check the database with ExistDB
                // instead of ExistDBSABA, and their handler opens its connection through
                // Init_Connection.
                case REPSTATE.SABAPATH:
                    if (ExistDB("amirkabir2a") == true)
                    {
                        Create_User();
                        Create_EBLCyvelin_Views();
                        Start = (txtAzTarikh.Text.Trim() == "" ? Convert_Sh_Gr("1386/01/01") : Convert_Sh_Gr(txtAzTarikh.Text));
                        End = (txtTatarikh.Text.Trim() == "" ? Convert_Sh_Gr("1450/12/29") : Convert_Sh_Gr(txtTatarikh.Text));
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkCyvelinEBLData);
                        SetMaxBLCyvelinEBLValue();
                    }
                    break;

                case REPSTATE.SABABACK:
                    if (ExistDB("amirkabir2a") == true)
                    {
                        Create_User();
                        Create_EBLCyvelin_Views();
                        Start = (txtAzTarikh.Text.Trim() == "" ? Convert_Sh_Gr("1386/01/01") : Convert_Sh_Gr(txtAzTarikh.Text));
                        End = (txtTatarikh.Text.Trim() == "" ? Convert_Sh_Gr("1450/12/29") : Convert_Sh_Gr(txtTatarikh.Text));
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkCyvelinEBLData);
                        SetMaxBLCyvelinEBLValue();
                    }
                    break;

                case REPSTATE.EBL:
                    if (ExistDB("CYVELIN1") == true)
                    {
                        // IsChecked.Value throws InvalidOperationException when the box is in the
                        // indeterminate (null) state. This differs from the '== true' test used in
                        // the CYVELIN branch.
                        if (chkPerson.IsChecked.Value == true)
                        {
                            IsPerosnData = true;
                            IsBLData = false;
                            ResetPerosnCyvelin();
                        }

                        Create_EBLViews();
                        // The typed dates are stored without Convert_Sh_Gr in this branch.
                        Start = (txtAzTarikh.Text.Trim() == "" ? "1386/01/01" : txtAzTarikh.Text);
                        End = (txtTatarikh.Text.Trim() == "" ? "1450/12/29" : txtTatarikh.Text);
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkEBLData);
                        SetMaxBLEBLValue();
                    }
                    else
                    {
                        // After this message the worker is still started, with no DoWork handler
                        // attached.
                        System.Windows.Forms.MessageBox.Show("بانک اطلاعاتی برنامه جدید به سیستم معرفی نشده");
                    }
                    break;

                case REPSTATE.EBLBACK:
                    if (ExistDB("CYVELIN1") == true)
                    {
                        if (chkPerson.IsChecked.Value == true)
                        {
                            IsPerosnData = true;
                            IsBLData = false;
                            ResetPerosnCyvelin();
                        }

                        Create_EBLViews();
                        Start = (txtAzTarikh.Text.Trim() == "" ? "1386/01/01" : txtAzTarikh.Text);
                        // Differs from the EBL case only in its default end bound.
                        End = (txtTatarikh.Text.Trim() == "" ? "1415/12/29" : txtTatarikh.Text);
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkEBLData);
                        SetMaxBLEBLValue();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("بانک اطلاعاتی برنامه جدید به سیستم معرفی نشده");
                    }
                    break;

                // RMTO and EXCEL both rebuild the CYVELIN procedures first. RMTO then reads from
                // dtexcel through bw_DoWorkRMTOData, and EXCEL uses bw_DoWorkExcelData.
                case REPSTATE.RMTO:
                    if (ExistDB("CYVELIN") == true)
                    {
                        Create_SAFERViews();
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkRMTOData);
                        SetMaxBLExeclValue();
                    }
                    break;

                case REPSTATE.EXCEL:
                    if (ExistDB("CYVELIN") == true)
                    {
                        Create_SAFERViews();
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkExcelData);
                        SetMaxBLExeclValue();
                    }
                    break;

                case REPSTATE.ALMAS:
                    bool result = ExistDBALMAS("SaferTCDB");
                    if (result == true)
                    {
                        // Create_SAFERViews runs before Create_AlmasViews. The STP_Insert_BLOwners
                        // left in CYVELIN is therefore the copy from Create_AlmasViews, whose body
                        // is identical.
                        Create_SAFERViews();
                        Create_AlmasViews();
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkALMASData);
                        SetMaxBLSAFERValue();
                    }
                    break;

                case REPSTATE.BAHAEE:
                    bool resultBaa = ExistDBBAHAEE("HamlNaghl");
                    if (resultBaa == true)
                    {
                        // Create_SAFERViews runs first so the CYVELIN procedures exist before
                        // View_Bahaee is rebuilt and the BAHAEE pass starts.
                        Create_SAFERViews();
                        Create_BahaeeViews();
                        bw.DoWork += new DoWorkEventHandler(bw_DoWorkBAHAEEData);
                        SetMaxBLBahaeeValue();
                    }
                    break;

                default:
                    break;
            }

            // Progress and completion handlers are attached in every state, including states where
            // no DoWork handler was added.
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // The window stays disabled for the whole run; nothing in this method enables it
            // again.
            this.IsEnabled = false;
            // bw was created at the top of this method, so IsBusy is false here and the worker
            // always starts.
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Copies every row of View_CyvelinData with a nonzero Code, in Code order, through
        /// InsertPerson, reporting the running count after each row. The only catch surrounds the
        /// whole reader, so one failing row ends the loop for all rows after it.
        /// </summary>
        private void bw_DoWorkCyvelinPerson(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int counter = 0;

            using (SqlConnection scnn = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
            {
                scnn.Open();
                using (SqlCommand cmd = scnn.CreateCommand())
                {
                    string querySQL = @"SELECT * From View_CyvelinData WHERE (Code <> 0) ORDER BY Code";
                    cmd.CommandTimeout = 0;
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = querySQL;
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                PersonInfo pInfo = new PersonInfo();

                                pInfo.Code = Convert.ToInt32(CHKNull(reader["Code"]));
                                // When Name has at least two space-separated words, the first
                                // becomes PreName and the trimmed rest becomes Name. For example,
                                // "Mr Ali Reza" gives PreName "Mr" and Name "Ali Reza", while
                                // "Ali" gives PreName "" and Name "Ali". A leading space splits
                                // off an empty first word, so " Ali" gives PreName "" and Name
                                // "Ali".
                                pInfo.PreName = CHKNull(reader["Name"]).ToString().Split(' ').Length > 1 ? CHKNull(reader["Name"]).ToString().Split(' ')[0] : "";
                                pInfo.Name = CHKNull(reader["Name"]).ToString().Substring(pInfo.PreName.Length).Trim();
                                pInfo.Family = CHKNull(reader["Family"]).ToString();
                                pInfo.Nation = CHKNull(reader["Nation"]).ToString();
                                pInfo.Law = Convert.ToBoolean(CHKNull(reader["Law"]));
                                pInfo.City = Convert.ToInt32(CHKNull(reader["City"]));
                                pInfo.Address = CHKNull(reader["Address"]).ToString();
                                pInfo.PostalCode = CHKNull(reader["PostalCode"]).ToString();
                                pInfo.Tels = CHKNull(reader["Tels"]).ToString();
                                pInfo.Fax = CHKNull(reader["Fax"]).ToString();
                                // Mobile and Repository are not present in the view, so they are
                                // always sent as empty strings.
                                pInfo.Mobile = "";
                                pInfo.Repository = "";

                                InsertPerson(pInfo);

                                counter++;
                                // The count reported is the number of persons processed so far.
                                worker.ReportProgress(counter);
                            }
                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("bw_DoWorkCyvelinPerson # " + ex.Message);
                    }
                }
                scnn.Close();
            }
        }

        /// <summary>
        /// Replicates bills from View_BLS whose BLDate lies between Start and End, in BLNo order.
        /// For each row it inserts the goods, then the sender and receiver by their source IDs,
        /// then the drivers and the bill linking those IDs, then the charges built by
        /// GetCyvelinFinance.
        /// </summary>
        private void bw_DoWorkCyvelinData(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Guid blGood = Guid.Empty, sender_id = Guid.Empty, receiver_id = Guid.Empty;
            int counter = 0;

            using (SqlConnection scnn = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
            {
                scnn.Open();
                using (SqlCommand cmd = scnn.CreateCommand())
                {
                    string filter = "";
                    // The filter appends start-of-day and end-of-day times to @Start and @End and
                    // converts them with style 102 (year, month, day). The range includes the end
                    // day up to 23:59:59, so a BLDate later than that second on the end day falls
                    // outside.
                    filter = " BLDate  BETWEEN  CONVERT(DATETIME, @Start + ' 00:00:00', 102)  AND  CONVERT(DATETIME, @End + ' 23:59:59', 102)   ";
                    string querySQL = @"SELECT * From View_BLS WHERE " + filter + " ORDER BY BLNo";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = querySQL;
                    // The bounds are sent as parameters, not pasted into the SQL text; a null
                    // Start or End is sent as an empty string.
                    cmd.Parameters.AddWithValue("@Start", Start ?? "");
                    cmd.Parameters.AddWithValue("@End", End ?? "");
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                #region BLGood

                                BLGood bg = new BLGood();

                                bg.Goods = CHKNull(reader["Goods"]).ToString();
                                bg.GoodCaption = CHKNull(reader["GoodCaption"]).ToString();
                                bg.Unit = CHKNull(reader["Unit"]).ToString();
                                bg.Weight = CHKNull(reader["Weight"]).ToString();
                                bg.LoadCount = CHKNull(reader["LoadCount"]).ToString();
                                bg.GoodValue = CHKNull(reader["GoodValue"]).ToString();
                                bg.EmptyBascule = CHKNull(reader["EmptyBascule"]).ToString();
                                bg.FullBascule = CHKNull(reader["FullBascule"]).ToString();
                                bg.NetWeight = CHKNull(reader["NetWeight"]).ToString();

                                InsertBLGood(bg);
                                // The goods ID taken here becomes bl.Goods further down, linking
                                // the bill to the goods row stored for the same source row.
                                blGood = bg.ID;

                                #endregion

                                #region Person

                                int SenderID = Convert.ToInt32(CHKNull(reader["senderID"]));
                                int ReceiverID = Convert.ToInt32(CHKNull(reader["receiverID"]));

                                // InsertPerson returns an object that is unboxed to Guid. A null
                                // result throws here, outside the bill's try block, and the outer
                                // catch then ends the whole loop.
                                sender_id = (Guid)InsertPerson(SenderID);
                                receiver_id = (Guid)InsertPerson(ReceiverID);

                                #endregion

                                BL bl = new BL();
                                // Dates and numbers are set only when the column text is
                                // non-empty; otherwise the new BL keeps its own default for that
                                // field.
                                try
                                {
                                    //BLInfo BL
                                    if (CHKNull(reader["BLDate"]).ToString() != "")
                                        bl.BLDate = Convert.ToDateTime(CHKNull(reader["BLDate"]));
                                    if (CHKNull(reader["BLNo"]).ToString() != "")
                                        bl.BLNumber = Convert.ToInt32(CHKNull(reader["BLNo"]));
                                    bl.BLSerial = CHKNull(reader["BLSerial"]).ToString();
                                    if (CHKNull(reader["TONo"]).ToString() != "")
                                        bl.TONumber = Convert.ToInt32(CHKNull(reader["TONo"]));
                                    if (CHKNull(reader["TODate"]).ToString() != "")
                                        bl.TODate = Convert.ToDateTime(CHKNull(reader["TODate"]));
                                    if (CHKNull(reader["LadingTime"]).ToString() != "")
                                        bl.LadingTime = Convert.ToDateTime(CHKNull(reader["LadingTime"]));
                                    bl.IsCanceled = Convert.ToBoolean(CHKNull(reader["isCanceled"]));
                                    bl.Driver1 = CHKNull(reader["Drv1NoKart"]).ToString();
                                    // An empty second-driver card becomes "0", the marker that the
                                    // check below uses to skip saving a second driver.
                                    bl.Driver2 = (CHKNull(reader["Drv2NoKart"]).ToString() == "" ? "0" : CHKNull(reader["Drv2NoKart"]).ToString());
                                    bl.Vehicle = CHKNull(reader["VHLNoKart"]).ToString();

                                    #region Save Driver

                                    // Each driver is stored by card number before the bill,
                                    // together with the city, phone and address from this row.
                                    if (bl.Driver1 != "")
                                    {
                                        Driver d = new Driver();
                                        d.livingCity = CHKNull(reader["Drv1livingCity"]).ToString();
                                        d.driverTel = CHKNull(reader["Drv1Tel"]).ToString();
                                        d.address = CHKNull(reader["Drv1address"]).ToString();

                                        SaveDriver(bl.Driver1, d);
                                    }

                                    if (bl.Driver2 != "0")
                                    {
                                        Driver d = new Driver();
                                        d.livingCity = CHKNull(reader["Drv2livingCity"]).ToString();
                                        d.driverTel = CHKNull(reader["Drv2Tel"]).ToString();
                                        d.address = CHKNull(reader["Drv2address"]).ToString();

                                        SaveDriver(bl.Driver2, d);
                                    }

                                    #endregion

                                    bl.TruckType = CHKNull(reader["TruckType"]).ToString();
                                    bl.BLDes = CHKNull(reader["BLDes"]).ToString();

                                    bl.Sender = sender_id;
                                    bl.Receiver = receiver_id;
                                    bl.Goods = blGood;

                                    InsertBL(bl);
                                }
                                catch (Exception ex)
                                {
                                    // A failed bill shows its message and still advances the
                                    // progress count. The continue skips the charges, because they
                                    // would refer to a bill that was not stored.
                                    System.Windows.Forms.MessageBox.Show("InsertBL# " + ex.Message);
                                    worker.ReportProgress(++counter);
                                    continue;
                                }

                                // Calcreg
                                try
                                {
                                    int prcTotalFare = 0, prcPreFare = 0;
                                    // TryParse leaves 0 for any text that is not a whole number,
                                    // so "" and "1500.50" both become 0 rather than raising an
                                    // error.
                                    int.TryParse(CHKNull(reader["prcTotalFare"]).ToString(), out prcTotalFare);
                                    int.TryParse(CHKNull(reader["prcPreFare"]).ToString(), out prcPreFare);
                                              
                                    // Convert.ToInt32 on CyvelinID is unguarded. A value it cannot
                                    // convert lands in the catch below, which skips only this
                                    // row's charges.
                                    InsertBLCalcreg(bl.ID.ToString(),
                                        GetCyvelinFinance(Convert.ToInt32(CHKNull(reader["CyvelinID"])),prcTotalFare,prcPreFare));
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertFainance# " + ex.Message);
                                }

                                counter++;
                                worker.ReportProgress(counter);
                            }
                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("bw_DoWorkCyvelinData # " + ex.Message);
                    }
                }
                scnn.Close();
            }
        }

        /// <summary>
        /// Same per-row flow as bw_DoWorkCyvelinData, with two differences: the connection comes
        /// from Init_Connection instead of Init_ConnectionCyvelin, and IsCanceled is always set to
        /// false instead of being read from the view.
        /// </summary>
        private void bw_DoWorkCyvelinEBLData(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Guid blGood = Guid.Empty, sender_id = Guid.Empty, receiver_id = Guid.Empty;
            int counter = 0;

            using (SqlConnection scnn = new SqlConnection(Init_Connection("amirkabir2a")))
            {
                scnn.Open();
                using (SqlCommand cmd = scnn.CreateCommand())
                {
                    string filter = "";
                    filter = " BLDate  BETWEEN  CONVERT(DATETIME, @Start + ' 00:00:00', 102)  AND  CONVERT(DATETIME, @End + ' 23:59:59', 102)   ";
                    string querySQL = @"SELECT * From View_BLS WHERE " + filter + " ORDER BY BLNo";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = querySQL;
                    cmd.Parameters.AddWithValue("@Start", Start ?? "");
                    cmd.Parameters.AddWithValue("@End", End ?? "");
                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                #region BLGood

                                BLGood bg = new BLGood();

                                bg.Goods = CHKNull(reader["Goods"]).ToString();
                                bg.GoodCaption = CHKNull(reader["GoodCaption"]).ToString();
                                bg.Unit = CHKNull(reader["Unit"]).ToString();
                                bg.Weight = CHKNull(reader["Weight"]).ToString();
                                bg.LoadCount = CHKNull(reader["LoadCount"]).ToString();
                                bg.GoodValue = CHKNull(reader["GoodValue"]).ToString();
                                bg.EmptyBascule = CHKNull(reader["EmptyBascule"]).ToString();
                                bg.FullBascule = CHKNull(reader["FullBascule"]).ToString();
                                bg.NetWeight = CHKNull(reader["NetWeight"]).ToString();

                                InsertBLGood(bg);
                                blGood = bg.ID;
                                #endregion

                                #region Person

                                int SenderID = Convert.ToInt32(CHKNull(reader["senderID"]));
                                int ReceiverID = Convert.ToInt32(CHKNull(reader["receiverID"]));

                                sender_id = (Guid)InsertPerson(SenderID);
                                receiver_id = (Guid)InsertPerson(ReceiverID);
                                #endregion

                                BL bl = new BL();
                                try
                                {
                                    //BLInfo BL
                                    if (CHKNull(reader["BLDate"]).ToString() != "")
                                        bl.BLDate = Convert.ToDateTime(CHKNull(reader["BLDate"]));
                                    if (CHKNull(reader["BLNo"]).ToString() != "")
                                        bl.BLNumber = Convert.ToInt32(CHKNull(reader["BLNo"]));
                                    bl.BLSerial = CHKNull(reader["BLSerial"]).ToString();
                                    if (CHKNull(reader["TONo"]).ToString() != "")
                                        bl.TONumber = Convert.ToInt32(CHKNull(reader["TONo"]));
                                    if (CHKNull(reader["TODate"]).ToString() != "")
                                        bl.TODate = Convert.ToDateTime(CHKNull(reader["TODate"]));
                                    if (CHKNull(reader["LadingTime"]).ToString() != "")
                                        bl.LadingTime = Convert.ToDateTime(CHKNull(reader["LadingTime"]));

                                    // The view's isCanceled column is ignored on this path, so
                                    // every replicated bill is stored as not cancelled.
                                    bl.IsCanceled = false;
                                    
                                    bl.Driver1 = CHKNull(reader["Drv1NoKart"]).ToString();
                                    bl.Driver2 = (CHKNull(reader["Drv2NoKart"]).ToString() == "" ? "0" : CHKNull(reader["Drv2NoKart"]).ToString());
                                    bl.Vehicle = CHKNull(reader["VHLNoKart"]).ToString();

                                    #region Save Driver

                                    if (bl.Driver1 != "")
                                    {
                                        Driver d = new Driver();
                                        d.livingCity = CHKNull(reader["Drv1livingCity"]).ToString();
                                        d.driverTel = CHKNull(reader["Drv1Tel"]).ToString();
                                        d.address = CHKNull(reader["Drv1address"]).ToString();

                                        SaveDriver(bl.Driver1, d);
                                    }

                                    if (bl.Driver2 != "0")
                                    {
                                        Driver d = new Driver();
                                        d.livingCity = CHKNull(reader["Drv2livingCity"]).ToString();
                                        d.driverTel = CHKNull(reader["Drv2Tel"]).ToString();
                                        d.address = CHKNull(reader["Drv2address"]).ToString();

                                        SaveDriver(bl.Driver2, d);
                                    }
                                    #endregion

                                    bl.TruckType = CHKNull(reader["TruckType"]).ToString();
                                    bl.BLDes = CHKNull(reader["BLDes"]).ToString();

                                    bl.Sender = sender_id;
                                    bl.Receiver = receiver_id;
                                    bl.Goods = blGood;

                                    InsertBL(bl);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertBL# " + ex.Message);
                                    worker.ReportProgress(++counter);
                                    continue;
                                }

                                //Calcreg
                                try
                                {
                                    int prcTotalFare = 0, prcPreFare = 0;
                                    int.TryParse(CHKNull(reader["prcTotalFare"]).ToString(),out prcTotalFare);
                                    int.TryParse(CHKNull(reader["prcPreFare"]).ToString(), out prcPreFare);

                                    InsertBLCalcreg(bl.ID.ToString(),
                                        GetCyvelinFinance(Convert.ToInt32(CHKNull(reader["CyvelinID"])),prcTotalFare,prcPreFare));
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show("InsertFainance# " + ex.Message);
                                }

                                counter++;
                                worker.ReportProgress(counter);
                            }
                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("bw_DoWorkCyvelinData # " + ex.Message);
                    }
                }
                scnn.Close();
            }
        }

        /// <summary>
        /// Replicates bills from the rows of dtexcel instead of a database view. Each step has its
        /// own try block: insurance contract, goods, sender, receiver, bill and charges. A failing
        /// early step leaves its ID empty while the later steps still run; a failing bill skips its
        /// charges.
        /// </summary>
        private void bw_DoWorkRMTOData(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Guid blGood = Guid.Empty, receiver_id = Guid.Empty, insurance = Guid.Empty, sender_id = Guid.Empty;
            int counter = 0;

            try
            {
                foreach (System.Data.DataRow dr in dtexcel.Rows)
                {
                    // Progress is reported at the start of each row, so rows that fail later are
                    // still counted.
                    worker.ReportProgress(++counter);
                    // The IDs are cleared for every row, so a failed step sends Guid.Empty instead
                    // of the previous row's ID.
                    blGood = receiver_id = insurance = sender_id = Guid.Empty;
                    #region InsertInsuContract

                    InsuInfo iinfo = new InsuInfo();

                    try
                    {
                        iinfo.ContractNo = CHKNull(dr["BIMEHNO"]).ToString();
                        int BIMEHCOMPANY = 0;
                        // This cell is read without CHKNull; DBNull.ToString() gives "", which
                        // TryParse turns into 0.
                        int.TryParse(dr["BIMEHCOMPANY"].ToString(), out BIMEHCOMPANY);
                        iinfo.InsuranceCoName = BIMEHCOMPANY;
                        insurance = (Guid)InsertInsuContract(iinfo);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("InsertInsuContract #" + ex.Message);
                    }
                    #endregion

                    #region BLGood

                    BLGood bg = new BLGood();
                    try
                    {
                        // The goods ID is generated before InsertBLGood, so blGood is known even
                        // though it is assigned only after the insert succeeds.
                        bg.ID = Guid.NewGuid();
                        bg.Goods = CHKNull(dr["KALACODE"]).ToString();
                        bg.GoodCaption = "";
                        bg.Unit = CHKNull(dr["BSTECODE"]).ToString();
                        bg.Weight = CHKNull(dr["WEIGHT"]).ToString();
                        bg.LoadCount = "0";
                        bg.GoodValue = CHKNull(dr["GOODVALUE"]).ToString();
                        bg.EmptyBascule = "0";
                        bg.FullBascule = "0";
                        bg.NetWeight = CHKNull(dr["WEIGHT"]).ToString();

                        InsertBLGood(bg);
                        blGood = bg.ID;

                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("InsertBLGood #" + ex.Message);
                    }
                    #endregion

                    #region InsertSaferPerson
                    PersonInfo pInfo = new PersonInfo();

                    try
                    {
                        #region SenderID

                        pInfo.Code = 0;
                        // Code length decides the kind of party. A code under 11 characters is
                        // treated as a person (Law false, the first literal as PreName), and 11 or
                        // more as a company (Law true, the second literal). For example, a
                        // 10-digit code gives Law false and an 11-digit code gives Law true.
                        pInfo.PreName = (CHKNull(dr["SENDCODE"]).ToString().Length < 11 ? "آقای" : "شرکت");
                        pInfo.Name = CHKNull(dr["NAME_SEND"]).ToString();
                        pInfo.Family = "";
                        pInfo.Nation = CHKNull(dr["SENDCODE"]).ToString();
                        pInfo.Law = (CHKNull(dr["SENDCODE"]).ToString().Length < 11 ? false : true);
                        int ORIGINCODE = 0;
                        int.TryParse(dr["ORIGINCODE"].ToString(), out ORIGINCODE);
                        pInfo.City = ORIGINCODE;
                        pInfo.Address = CHKNull(dr["SENDERADDRESS"]).ToString();
                        pInfo.PostalCode = CHKNull(dr["SENDPOSTI"]).ToString();
                        pInfo.Tels = "";
                        pInfo.Fax = "";
                        pInfo.Mobile = "";
                        pInfo.Repository = CHKNull(dr["SENDCODE"]).ToString();

                        sender_id = (Guid)InsertSaferPerson(pInfo);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("InsertSaferPerson S #" + ex.Message);
                    }

                    // The same PersonInfo object is reused for the receiver. Every field is
                    // overwritten before InsertSaferPerson, so nothing from the sender carries
                    // over.
                    try
                    {
                        #region ReceiverCode

                        pInfo.Code = 0;
                        pInfo.PreName = (CHKNull(dr["RECEIVECODE"]).ToString().Length < 11 ? "آقای" : "شرکت");
                        pInfo.Name = CHKNull(dr["NAME_RECEIVE"]).ToString();
                        pInfo.Family = "";
                        pInfo.Nation = CHKNull(dr["RECEIVECODE"]).ToString();
                        pInfo.Law = (CHKNull(dr["RECEIVECODE"]).ToString().Length < 11 ? false : true);
                        int DESTCODE = 0;
                        int.TryParse(dr["DESTCODE"].ToString(), out DESTCODE);
                        pInfo.City = DESTCODE;
                        pInfo.Address = CHKNull(dr["RECEIVERADDRESS"]).ToString();
                        pInfo.PostalCode = CHKNull(dr["RECEIVEPOSTI"]).ToString();
                        pInfo.Tels = "";
                        pInfo.Fax = "";
                        pInfo.Mobile = "";
                        pInfo.Repository = CHKNull(dr["RECEIVECODE"]).ToString();

                        receiver_id = (Guid)InsertSaferPerson(pInfo);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("InsertSaferPerson R #" + ex.Message); 
                    }
                    #endregion

                    BL bl = new BL();
                    try
                    {
                        //BLInfo BL
                        if (CHKNull(dr["ISSUDATE"]).ToString() != "" && CHKNull(dr["ISSUDATE"]).ToString() != "باطله")
                        {
                            // ISSUDATE holds either an eight-character yyyymmdd value or the
                            // literal that marks a cancelled bill (see IsCanceled below). A value
                            // of the first kind becomes "yyyy/mm/dd 00:00:00" for both BLDate and
                            // LadingTime. Text shorter than eight characters throws in Substring,
                            // and the catch then skips the row.
                            string tempDate = CHKNull(dr["ISSUDATE"]).ToString();
                            tempDate = tempDate.Substring(0, 4) + @"/" + tempDate.Substring(4, 2) + @"/" + tempDate.Substring(6, 2);

                            bl.BLDate = tempDate + " 00:00:00";
                            bl.LadingTime = tempDate + " 00:00:00";
                        }
                        else
                        {
                            bl.BLDate = "";
                            bl.LadingTime = "";
                        }

                        int BARNO = 0;
                        int.TryParse(dr["BARNO"].ToString(), out BARNO);
                        bl.BLNumber = BARNO;
                        bl.BLSerial = CHKNull(dr["BARSER"]).ToString();
                        // TONumber reuses the bill number.
                        bl.TONumber = BARNO;

                        // Card numbers pass through int.TryParse, so a blank or non-numeric cell
                        // becomes "0". Driver2 is skipped when it is "0", but Driver1 and Vehicle
                        // are compared only with "", which int.ToString never returns.
                        int HOSH_DRIVER1 = 0, HOSH_DRIVER2 = 0, HOSH_NAVGAN = 0;
                        int.TryParse(dr["HOSH_DRIVER1"].ToString(), out HOSH_DRIVER1);
                        int.TryParse(dr["HOSH_DRIVER2"].ToString(), out HOSH_DRIVER2);
                        int.TryParse(dr["HOSH_NAVGAN"].ToString(), out HOSH_NAVGAN);
                        bl.Driver1 = HOSH_DRIVER1.ToString();
                        bl.Driver2 = HOSH_DRIVER2.ToString();
                        bl.DriverNation1 = CHKNull(dr["NATIONAL_ID"]).ToString();
                        bl.Vehicle = HOSH_NAVGAN.ToString();

                        #region Save Driver

                        if (bl.Driver1 != "")
                        {
                            Driver d = new Driver();
                            d.livingCity = "";
                            d.driverTel = "";
                            d.address = "";

                            SaveSaferDriver(bl.Driver1, d);
                        }

                        if (bl.Driver2 != "" && bl.Driver2 != "0")
                        {
                            Driver d = new Driver();
                            d.livingCity = "";
                            d.driverTel = "";
                            d.address = "";

                            SaveSaferDriver(bl.Driver2, d);
                        }

                        if (bl.Vehicle != "")
                        {
                            Vehicle v = new Vehicle();
                            v.Plaque = "";
                            v.PlaqueSeri = "";

                            SaveSaferVehivle(bl.Vehicle, v);
                        }

                        #endregion

                        // A new bill ID is generated here, and the charges below use it, so they
                        // attach to this row's bill.
                        bl.ID = Guid.NewGuid();
                        bl.FinanceProfile = Guid.Parse("0bb33abe-67b3-425d-b515-94977de63a59");
                        int BARGIRCODE = 0;
                        int.TryParse(dr["BARGIRCODE"].ToString(), out BARGIRCODE);
                        bl.TruckType = BARGIRCODE.ToString();
                        bl.BLDes = CHKNull(dr["DESCRIPTION"]).ToString();
                        // Only the cancellation literal in ISSUDATE marks the bill as cancelled; a
                        // real date or an empty cell gives false.
                        bl.IsCanceled = (CHKNull(dr["ISSUDATE"]).ToString() == "باطله" ? true : false);

                        bl.Rahgiry = CHKNull(dr["Rahgiry"]).ToString();
                        bl.Auxiliary = "";
                        // Rahgiry and WSTC are filled from the same column.
                        bl.WSTC = CHKNull(dr["Rahgiry"]).ToString();
                        bl.Plaque = "";
                        bl.PlaqueSeri = "";
                        // The fields from here to DriverCash are fixed constants, the same for
                        // every imported row.
                        bl.IsPrinted = true;
                        bl.StorageType = 5;
                        bl.OrderState = 0;
                        bl.CustomsDeclaration = "";
                        bl.CustomsDoc = "";
                        bl.ContainerNo = "";
                        bl.SealedNo = "";
                        bl.MainTC = "";
                        bl.DriverCash = false;

                        bl.Sender = sender_id;
                        bl.Receiver = receiver_id;
                        bl.Goods = blGood;
                        // ContractID is the insurance contract from the first step, or Guid.Empty
                        // if that step failed.
                        bl.ContractID = insurance;

                        InsertBLFromEBL(bl);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("InsertBLFromEBL #" + ex.Message);
                        // Skips the charges for this row; its progress was already reported at the
                        // top.
                        continue;
                    }

                    //Calcreg
                    NewCyvelinFinance temp = new NewCyvelinFinance();
                    try
                    {
                        int COST = 0, COMPANYCOMMISSION = 0, TOTALCOST = 0;

                        int.TryParse(dr["COST"].ToString(), out COST);
                        int.TryParse(dr["COMPANYCOMMISSION"].ToString(), out COMPANYCOMMISSION);
                        int.TryParse(dr["TOTALCOST"].ToString(), out TOTALCOST);

                        temp.Fare = COST;
                        temp.Comision = COMPANYCOMMISSION;
                        // Terminal is 4% of COST and TaxPlus is 9% of COMPANYCOMMISSION. For
                        // example, COST 2,000,000 and commission 100,000 give Terminal 80,000 and
                        // TaxPlus 9,000. DrvFare repeats the commission, and the bascule,
                        // load-cost and pre-fare amounts are 0.
                        temp.Terminal = COST * 0.04;
                        
                        int BIMEHCOST = 0;
                        int.TryParse(CHKNull(dr["BIMEHCOST"]).ToString(), out BIMEHCOST);

                        temp.Insu = BIMEHCOST;
                        temp.TaxPlus = COMPANYCOMMISSION * 0.09;
                        temp.TotalFare = TOTALCOST;
                        temp.Bascule = 0;
                        temp.LoadCost = 0;
                        temp.PreFare = 0;
                        temp.DrvFare = COMPANYCOMMISSION;

                        // The charges are stored against bl.ID, which was assigned before
                        // InsertBLFromEBL.
                        InsertBLCalcreg(bl.ID.ToString(), temp);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("InsertBLCalcreg #" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by an error outside the per-step try blocks; the rows not yet
                // processed are then skipped.
                System.Windows.Forms.MessageBox.Show("bw_DoWorkRMTOData # " + ex.Message);
            }
        }
    }
}
