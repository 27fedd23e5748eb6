/*
 * Installs the EBL-side database objects and the user records that the replication window relies
 * on. Create_EBLViews adds a column to tbl_BLGood, then drops and rebuilds three views in CYVELIN1
 * and four stored procedures in CYVELIN, one SQL_SABARUN call per batch. Create_User and
 * GetAdminID read user IDs from tbl_Users in CYVELIN: Create_User stores the ID in the UserID
 * field and GetAdminID returns it. Create_User can create an account first, through
 * STP_Insert_User. Errors are shown in message boxes and are not rethrown, so callers continue
 * after a failed step.
 */
using System.Windows;

namespace DataReplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs a fixed sequence of scripts. The tbl_BLGood column and the views go to the CYVELIN1
        /// target, and the procedures go to the CYVELIN target. Each drop and each CREATE is sent
        /// as its own SQL_SABARUN call because SQL Server requires CREATE VIEW and CREATE PROCEDURE
        /// to be the first statement in their batch. Each object is dropped first so that CREATE
        /// does not fail on an object that already exists. The method can be called again to
        /// rebuild the objects.
        /// </summary>
        private void Create_EBLViews()
        {
            // All steps share one try block. If any SQL_SABARUN call throws, the rest of the
            // sequence is skipped and only the message box below reports it.
            try
            {
              
                string SQL_STR = "";

                // Adds the Dangerous bit column only when INFORMATION_SCHEMA does not already list
                // it, so repeated runs leave the table unchanged. This must run before View_BLS is
                // created, because that view selects tbl_BLGood.Dangerous and CREATE VIEW would
                // fail on an unknown column.
                SQL_STR = "IF NOT EXISTS(SELECT * ";
                SQL_STR += "FROM   INFORMATION_SCHEMA.COLUMNS ";
                SQL_STR += "WHERE  TABLE_NAME = 'tbl_BLGood' ";
                SQL_STR += "AND COLUMN_NAME = 'Dangerous') ";
                SQL_STR += "Begin ";
                SQL_STR += "     ALTER TABLE tbl_BLGood ADD Dangerous bit ";
                SQL_STR += "End ";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                SQL_STR = "IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[View_BLS]')) \n";
                SQL_STR += "DROP VIEW [dbo].[View_BLS] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                // Flattens each order vehicle into one row with its goods, both drivers, the owner
                // and the vehicle. Goods use an INNER JOIN, so orders whose Goods ID has no
                // tbl_BLGood row do not appear. The other tables use LEFT OUTER JOIN, so a missing
                // driver, owner or vehicle yields NULL columns instead of dropping the row.
                SQL_STR = "CREATE VIEW [dbo].[View_BLS] \n";
                SQL_STR += "AS \n";
                // Each date column becomes text: the FN_GetDateSTR result, a space, then the
                // FN_GetTimeSTR result. Downstream readers therefore get strings, not datetime
                // values, for TODate, BLDate and LadingTime.
                SQL_STR += "SELECT        tbl_OrderVehicles_1.ID, dbo.FN_GetDateSTR(tbl_OrderVehicles_1.TODate) + N' ' + dbo.FN_GetTimeSTR(tbl_OrderVehicles_1.TODate) AS TODate, dbo.FN_GetDateSTR(tbl_OrderVehicles_1.BLDate) \n";
                SQL_STR += "                         + N' ' + dbo.FN_GetTimeSTR(tbl_OrderVehicles_1.BLDate) AS BLDate, dbo.FN_GetDateSTR(tbl_OrderVehicles_1.LadingTime) + N' ' + dbo.FN_GetTimeSTR(tbl_OrderVehicles_1.LadingTime) AS LadingTime, \n";
                SQL_STR += "                         tbl_OrderVehicles_1.ToNumber AS TONo, tbl_OrderVehicles_1.BLNumber AS BLNo, tbl_OrderVehicles_1.BLSerial, tbl_OrderVehicles_1.Owner, dbo.tbl_BLGood.Goods, dbo.tbl_BLGood.GoodCaption, dbo.tbl_BLGood.Unit, \n";
                SQL_STR += "                         dbo.tbl_BLGood.LoadCount, dbo.tbl_BLGood.NetWeight, dbo.tbl_BLGood.TypeTraffic, dbo.tbl_BLGood.Traffic, dbo.tbl_BLGood.Igneous, dbo.tbl_BLGood.Dangerous , dbo.tbl_BLGood.GoodValue, dbo.tbl_BLGood.Weight, dbo.tbl_BLGood.FullBascule, \n";
                SQL_STR += "                         dbo.tbl_BLGood.EmptyBascule, tbl_OrderVehicles_1.Sender AS senderID, tbl_OrderVehicles_1.Receiver AS receiverID, tbl_OrderVehicles_1.Driver1 AS Drv1NoKart, tbl_OrderVehicles_1.Driver2 AS Drv2NoKart,tbl_OrderVehicles_1.DriverNation1 AS DriverNation1, tbl_OrderVehicles_1.DriverNation2 AS DriverNation2 ,\n";
                SQL_STR += "                         tbl_OrderVehicles_1.Vehicle AS VHLNoKart, tbl_Drivers_1.livingCity AS Drv1livingCity, tbl_Drivers_1.Name AS Drv1Name, tbl_Drivers_1.Fam AS Drv1Fam, tbl_Drivers_1.driverTel AS Drv1Tel, tbl_Drivers_1.nationCode AS Drv1nationCode, \n";
                SQL_STR += "                         tbl_Drivers_1.address AS Drv1address, tbl_Drivers_2.livingCity AS Drv2livingCity, tbl_Drivers_2.driverTel AS Drv2Tel, tbl_Drivers_2.Name AS Drv2Name, tbl_Drivers_2.Fam AS Drv2Fam, tbl_Drivers_2.nationCode AS Drv2nationCode, \n";
                SQL_STR += "                         tbl_Drivers_2.address AS Drv2address, tbl_OrderVehicles_1.TruckType, tbl_OrderVehicles_1.BLDes, tbl_OrderVehicles_1.IsCanceled, tbl_OrderVehicles_1.ContractID, tbl_Vehicles_1.Plaque AS VHLPlaque ,\n";
                SQL_STR += "                         tbl_Vehicles_1.PlaqueSeri AS VHLPlaqueSeri, tbl_OrderVehicles_1.FinanceProfile, tbl_OrderVehicles_1.Rahgiry, tbl_OrderVehicles_1.Auxiliary, tbl_OrderVehicles_1.Plaque, tbl_OrderVehicles_1.PlaqueSeri, \n";
                // IsPrinted and OrderState are wrapped in ISNULL, so consumers of the view see 0
                // instead of NULL for orders that never set them.
                SQL_STR += "                         tbl_OrderVehicles_1.WSTC, ISNULL(tbl_OrderVehicles_1.IsPrinted, 0) AS IsPrinted, tbl_OrderVehicles_1.StorageType, ISNULL(tbl_OrderVehicles_1.OrderState, 0) AS OrderState, tbl_OrderVehicles_1.CustomsDeclaration, \n";
                SQL_STR += "                         tbl_OrderVehicles_1.CustomsDoc, tbl_OrderVehicles_1.ContainerNo, tbl_OrderVehicles_1.SealedNo, tbl_OrderVehicles_1.MainTC, tbl_OrderVehicles_1.DriverCash, dbo.tbl_Owners.Nation AS OWNation, \n";
                SQL_STR += "                         dbo.tbl_Owners.PreName AS OWPreName, dbo.tbl_Owners.Name AS OWName, dbo.tbl_Owners.Family AS OWFamily, dbo.tbl_Owners.Mobile AS OWMobile, dbo.tbl_Owners.Tel AS OWTel, dbo.tbl_Owners.Fax AS OWFax, \n";
                SQL_STR += "                         dbo.tbl_Owners.Address AS OWAddress, dbo.tbl_Owners.State AS OWState, dbo.tbl_Owners.PostalCode AS OWPostalCode, dbo.tbl_Owners.Company_Code AS OWCompany_Code \n";
                SQL_STR += "FROM            dbo.tbl_OrderVehicles AS tbl_OrderVehicles_1 INNER JOIN \n";
                SQL_STR += "                         dbo.tbl_BLGood ON tbl_OrderVehicles_1.Goods = dbo.tbl_BLGood.ID LEFT OUTER JOIN \n";
                // Both driver joins and the vehicle join match on NOKART, while the owner join
                // matches on ID. Driver1, Driver2 and Vehicle in tbl_OrderVehicles therefore hold
                // card numbers rather than row IDs.
                SQL_STR += "                         dbo.tbl_Drivers AS tbl_Drivers_1 ON tbl_OrderVehicles_1.Driver1 = tbl_Drivers_1.NOKART LEFT OUTER JOIN \n";
                SQL_STR += "                         dbo.tbl_Owners ON tbl_OrderVehicles_1.Owner = dbo.tbl_Owners.ID LEFT OUTER JOIN \n";
                SQL_STR += "                         dbo.tbl_Drivers AS tbl_Drivers_2 ON tbl_OrderVehicles_1.Driver2 = tbl_Drivers_2.NOKART LEFT OUTER JOIN \n";
                SQL_STR += "                         dbo.tbl_Vehicles AS tbl_Vehicles_1 ON tbl_OrderVehicles_1.Vehicle = tbl_Vehicles_1.NOKART \n";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                SQL_STR = "IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[View_EBLPerson]')) \n";
                SQL_STR += "DROP VIEW [dbo].[View_EBLPerson] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                // Produces one row per address record joined to its person profile. The ID column
                // is the address ID, not the profile ID, so a person with several addresses
                // appears several times. A profile with no address does not appear, because of the
                // INNER JOIN.
                SQL_STR = "CREATE VIEW [dbo].[View_EBLPerson] \n";
                SQL_STR += "AS \n";
                SQL_STR += "SELECT     dbo.tbl_Address.ID, tbl_PersonProfiles_1.Code, tbl_PersonProfiles_1.PreName, tbl_PersonProfiles_1.Name, tbl_PersonProfiles_1.Family, tbl_PersonProfiles_1.Nation, tbl_PersonProfiles_1.Law, \n";
                SQL_STR += "                      dbo.tbl_Address.City, dbo.tbl_Address.Address, dbo.tbl_Address.PostalCode, dbo.tbl_Address.Tels, dbo.tbl_Address.Fax, dbo.tbl_Address.Mobile, dbo.tbl_Address.Repository \n";
                SQL_STR += "FROM         dbo.tbl_Address INNER JOIN \n";
                SQL_STR += "                      dbo.tbl_PersonProfiles AS tbl_PersonProfiles_1 ON dbo.tbl_Address.Person = tbl_PersonProfiles_1.ID \n";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                SQL_STR = "IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[View_EBLFainance]')) \n";
                SQL_STR += "DROP VIEW [dbo].[View_EBLFainance] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                // TOP (100) PERCENT without an ORDER BY still returns every row of tbl_BLCalcReg.
                SQL_STR = "CREATE VIEW [dbo].[View_EBLFainance] \n";
                SQL_STR += "AS \n";
                SQL_STR += "SELECT     TOP (100) \n";
                // Three fixed FinanceFactorID values are turned directly into MandatoryCode 6, 9
                // and 10. For example, a row with the 2222… ID reports 9 even if
                // tbl_FinanceFactors has no such row. Other IDs take the code from the joined
                // factor, which is NULL when the LEFT JOIN finds no match.
                // STP_Insert_BLCalcRegFromOldCyvelin below applies the reverse mapping.
                SQL_STR += "                      PERCENT CASE WHEN dbo.tbl_BLCalcReg.FinanceFactorID = '11111111-1111-1111-1111-111111111111' THEN 6 WHEN dbo.tbl_BLCalcReg.FinanceFactorID = '22222222-2222-2222-2222-222222222222' \n";
                SQL_STR += "                       THEN 9 WHEN dbo.tbl_BLCalcReg.FinanceFactorID = '33333333-3333-3333-3333-333333333333' THEN 10 ELSE dbo.tbl_FinanceFactors.MandatoryCode END AS MandatoryCode, \n";
                SQL_STR += "                      dbo.tbl_BLCalcReg.Amount, dbo.tbl_BLCalcReg.orderVehicleID \n";
                SQL_STR += "FROM         dbo.tbl_BLCalcReg LEFT OUTER JOIN \n";
                SQL_STR += "                      dbo.tbl_FinanceFactors ON dbo.tbl_BLCalcReg.FinanceFactorID = dbo.tbl_FinanceFactors.ID \n";

                SQL_SABARUN(SQL_STR, "CYVELIN1");

                SQL_STR = "";

                SQL_STR = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLFROMEBL]') AND type in (N'P', N'PC')) \n";
                SQL_STR += "DROP PROCEDURE [dbo].[STP_Insert_BLFROMEBL] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN");

                SQL_STR = "";

                // Inserts an order vehicle or updates it by @ID after a duplicate check on bill
                // number and serial. It raises an error instead of writing when another row
                // already uses the pair. Every write path sets ISSend and DontSend to 0.
                SQL_STR = "CREATE PROCEDURE [dbo].[STP_Insert_BLFROMEBL] (@ID uniqueidentifier , \n";
                SQL_STR += "   \t\t\t\t\t\t\t\t              @BLDate nvarchar(50) , \n";
                SQL_STR += "                                              @BLNumber numeric , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t          @TONumber numeric , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t          @BLSerial nvarchar(7) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t          @LadingTime nvarchar(50) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t          @Owner uniqueidentifier , \n";
                SQL_STR += "                                              @Goods uniqueidentifier , \n";
                SQL_STR += "                                              @Sender uniqueidentifier , \n";
                SQL_STR += "                                              @Receiver uniqueidentifier , \n";
                SQL_STR += "                                              @Driver1 numeric , \n";
                SQL_STR += "                                              @Driver2 numeric , \n";
                SQL_STR += "                                              @DriverNation1 varchar(10) , \n";
                SQL_STR += "                                              @DriverNation2 varchar(10) , \n";
                SQL_STR += "                                              @Vehicle numeric , \n";
                SQL_STR += "                                              @TruckType numeric , \n";
                SQL_STR += "                                              @BLDes nvarchar(255) , \n";
                SQL_STR += "                                              @StorageType int , \n";
                SQL_STR += "                                              @Plaque nvarchar(10) , \n";
                SQL_STR += "                                              @PlaqueSeri nvarchar(2) , \n";
                SQL_STR += "                                              @ContractID uniqueidentifier, \n";
                SQL_STR += "                                              @FinanceProfile uniqueidentifier, \n";
                SQL_STR += "                                              @ClientID uniqueidentifier , \n";
                SQL_STR += "                                              @Auxiliary nvarchar(200) , \n";
                SQL_STR += "                                              @CustomsDeclaration nvarchar(50) , \n";
                SQL_STR += "                                              @CustomsDoc nvarchar(50) , \n";
                SQL_STR += "                                              @ContainerNo nvarchar(50) , \n";
                SQL_STR += "                                              @SealedNo nvarchar(50) , \n";
                SQL_STR += "                                              @DriverCash bit , \n";
                SQL_STR += "                                              @AfterRecieve bit , \n";
                SQL_STR += "                                              @InDestination bit , \n";
                SQL_STR += "                                              @IsCanceled bit , \n";
                SQL_STR += "                                              @Rahgiry nvarchar(255) , \n";
                SQL_STR += "                                              @WSTC nvarchar(255) , \n";
                SQL_STR += "                                              @TechnicalExamManager nvarchar(255) , \n";
                SQL_STR += "                                              @MainTC varchar(50)) AS \n";
                SQL_STR += "\tdeclare @CNT int \n";
                SQL_STR += "\tdeclare @CNTID int \n";
                SQL_STR += "\tdeclare @ERR_STR varchar(255) \n";
                SQL_STR += "\tdeclare @ERR bit \n";
                SQL_STR += "\tdeclare @TMPDATE PersianDateTime \n";
                SQL_STR += "\tdeclare @ISCPY numeric \n";
                SQL_STR += "\tSET @ERR_STR = '' \n";
                SQL_STR += "\tSET @ERR = 0 \n";
                SQL_STR += "\tSET @CNT = 0 \n";
                SQL_STR += "\tSET @CNTID = 0 \n";
                // An empty @LadingTime becomes a NULL date, otherwise it is converted to the
                // PersianDateTime type. The single @TMPDATE value later feeds TODate, BLDate,
                // ArrivalApproximateDate and LadingTime alike.
                SQL_STR += "\tIF (@LadingTime = '') \n";
                SQL_STR += "\t\tSET @TMPDATE = NULL \n";
                SQL_STR += "\tELSE \n";
                SQL_STR += "\t\tSET @TMPDATE = CONVERT(PersianDateTime,@LadingTime) \n";
                SQL_STR += "\tSELECT    @CNT = COUNT(*) \n";
                SQL_STR += "\tFROM      tbl_GaveBL \n";
                SQL_STR += "\tWHERE     (@BLNumber >= BLIDStart) AND (@BLNumber <= BLIDEnd) AND (BLSeries = @BLSerial) \n";
                // @CNTID tells whether the order already exists, which chooses insert or update
                // later. @ISCPY reads that row's BLNumber with NULL treated as 0. It stays NULL
                // when no row exists, but that case takes the insert branch.
                SQL_STR += "\tSELECT    @CNTID = COUNT(*) \n";
                SQL_STR += "\tFROM      tbl_OrderVehicles \n";
                SQL_STR += "\tWHERE     (ID = @ID) \n";
                SQL_STR += "\tSELECT   @ISCPY = ISNULL(BLNumber,0) FROM tbl_OrderVehicles WHERE (ID = @ID) \n";
                SQL_STR += " SET @CNT = 0 \n";
                // Normalises sentinel inputs to NULL before writing. A driver number of 0 becomes
                // NULL. A DriverNation2 of length 0 or 1 becomes NULL, so '5' or '' becomes NULL;
                // LEN ignores trailing spaces, so a single space also counts as 0. The all-zero
                // ContractID also becomes NULL.
                SQL_STR += " IF(@Driver1=0) SET @Driver1 = NULL  \n";
                SQL_STR += " IF(@Driver2=0) SET @Driver2 = NULL  \n";
                SQL_STR += " IF(LEN(@DriverNation2)=0 OR LEN(@DriverNation2)=1) SET @DriverNation2 = NULL  \n";
                SQL_STR += " IF(@ContractID='00000000-0000-0000-0000-000000000000') SET @ContractID = NULL  \n";
                SQL_STR += " SET @CNT = (SELECT COUNT(*) \n";
                SQL_STR += " FROM   tbl_OrderVehicles \n";
                SQL_STR += " WHERE  TONumber = @TONumber AND ID <> @ID) \n";
                SQL_STR += "\tSET @CNT = 0 \n";
                // Counts other rows, with ID <> @ID, that carry the same BLNumber and BLSerial.
                // The row being edited is excluded, so resubmitting the same order does not
                // conflict with itself.
                SQL_STR += "\tSET @CNT = (SELECT COUNT(*) \n";
                SQL_STR += "\t\t\t    FROM   tbl_OrderVehicles \n";
                SQL_STR += "\t\t\t    WHERE  BLNumber = @BLNumber AND BLSerial = @BLSerial AND ID <> @ID) \n";
                SQL_STR += "\tIF @CNT  <> 0 BEGIN \n";
                SQL_STR += "\t\tSET @ERR_STR = 'بارنامه مذکور وجود دارد دوباره سعی نمایید' \n";
                SQL_STR += "\t\tSET @ERR = 1 \n";
                SQL_STR += "\tEND \n";
                // RAISERROR with severity 16 returns the Persian message to the client as an
                // error, and none of the INSERT or UPDATE branches run.
                SQL_STR += "\tIF @ERR = 1 \n";
                SQL_STR += "\t\tRAISERROR ( @ERR_STR, 16, 1) \n";
                SQL_STR += "\tELSE \n";
                SQL_STR += "\tBEGIN \n";
                // A new ID is inserted with all fields, and ISSend and DontSend start at 0.
                SQL_STR += "     IF (@CNTID = 0) \n";
                SQL_STR += "\t\t\tINSERT INTO tbl_OrderVehicles \n";
                SQL_STR += "\t\t\t\t(ID , TODate ,BLDate, ArrivalApproximateDate , TONumber , BLNumber, BLSerial , LadingTime , Owner, Goods, Sender, Receiver, Driver1, \n";
                SQL_STR += "\t\t\t     Driver2 , Vehicle, TruckType,  ClientID, BLDes, ContractID , FinanceProfile , IsCanceled , \n";
                SQL_STR += "\t\t\t     Auxiliary , CustomsDeclaration , CustomsDoc , ContainerNo , SealedNo , Rahgiry , \n";
                SQL_STR += "\t\t\t     DriverCash , AfterRecieve , InDestination , StorageType , Plaque , PlaqueSeri , WSTC , MainTC , ISSend , DontSend , DriverNation1 , DriverNation2 , TechnicalExamManager) \n";
                SQL_STR += "\t\t\tVALUES (@ID , @TMPDATE, @TMPDATE,@TMPDATE,@TONumber , @BLNumber, @BLSerial , \n";
                SQL_STR += "\t\t\t\t\t@TMPDATE , @Owner, @Goods, @Sender, @Receiver,  @Driver1,@Driver2,@Vehicle, @TruckType,  @ClientID, @BLDes, \n";
                SQL_STR += "\t\t\t\t\t@ContractID , @FinanceProfile , @IsCanceled , @Auxiliary , \n";
                SQL_STR += "\t\t\t\t\t@CustomsDeclaration , @CustomsDoc , @ContainerNo , @SealedNo , @Rahgiry , @DriverCash , @AfterRecieve , @InDestination , \n";
                SQL_STR += "\t\t\t\t\t@StorageType , @Plaque , @PlaqueSeri , @WSTC , @MainTC , 0 , 0 , @DriverNation1 , @DriverNation2 , @TechnicalExamManager) \n";
                SQL_STR += "\t\tELSE \n";
                // When the existing row already has a BLNumber above 0, only the party, truck
                // type, description, contract, storage and delivery flags are changed. Bill
                // number, serial, dates and customs data stay as stored. For example, an existing
                // row with BLNumber 1200 keeps 1200 whatever @BLNumber holds.
                SQL_STR += "\t\t    IF(@ISCPY >0) \n";
                SQL_STR += "\t\t    BEGIN \n";
                SQL_STR += "\t\t\t    UPDATE \ttbl_OrderVehicles \n";
                SQL_STR += "\t\t\t    SET \tOwner = @Owner , Sender = @Sender , Receiver = @Receiver , \n";
                SQL_STR += "\t\t\t            TruckType = @TruckType , \n";
                SQL_STR += "\t\t\t            BLDes = @BLDes , ContractID = @ContractID , \n";
                SQL_STR += "\t\t\t\t\t    StorageType = @StorageType , \n";
                SQL_STR += "\t\t\t\t\t    AfterRecieve = @AfterRecieve , InDestination = @InDestination , ISSend = 0 , DontSend = 0 \n";
                SQL_STR += "\t\t\t    WHERE ID = @ID \n";
                SQL_STR += "         END \n";
                SQL_STR += "         ELSE \n";
                // When the existing row has no bill number yet (0 or NULL), the bill number,
                // serial, dates, finance, customs, driver 2 and related fields are written from
                // the parameters.
                SQL_STR += "         BEGIN \n";
                SQL_STR += "             UPDATE \ttbl_OrderVehicles \n";
                SQL_STR += "             SET \tBLDate = @TMPDATE , ArrivalApproximateDate = @TMPDATE , BLNumber = @BLNumber , LadingTime = @TMPDATE , \n";
                SQL_STR += "     \t\t    \tBLSerial = @BLSerial , FinanceProfile = @FinanceProfile , ContractID = @ContractID , \n";
                SQL_STR += "     \t\t\t    ClientID = @ClientID , CustomsDeclaration = @CustomsDeclaration , CustomsDoc = @CustomsDoc , \n";
                SQL_STR += "     \t\t\t    ContainerNo = @ContainerNo , SealedNo = @SealedNo , DriverNation1 = @DriverNation1 , DriverNation2 = @DriverNation2 , \n";
                SQL_STR += "     \t\t\t    Driver2 = @Driver2 , BLDes =  @BLDes , Auxiliary = @Auxiliary , \n";
                SQL_STR += "     \t\t        TruckType = @TruckType , Owner = @Owner ,DriverCash = @DriverCash , \n";
                SQL_STR += "     \t\t        AfterRecieve = @AfterRecieve , InDestination = @InDestination , MainTC = @MainTC , ISSend = 0 , DontSend = 0 \n";
                SQL_STR += "     \t    WHERE ID = @ID \n";
                SQL_STR += "         END \n";
                SQL_STR += " END \n";
                SQL_SABARUN(SQL_STR, "CYVELIN");

                SQL_STR = "";

                SQL_STR += "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLOwners]') AND type in (N'P', N'PC')) \n";
                SQL_STR += "DROP PROCEDURE [dbo].[STP_Insert_BLOwners] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN");

                SQL_STR = "";

                // Finds or creates an owner by the exact PreName, Name and Family, then moves
                // every order vehicle whose Owner equals @ID to that owner's ID.
                SQL_STR += "CREATE PROCEDURE [dbo].[STP_Insert_BLOwners] ( @ID uniqueidentifier , @PreName nvarchar (50) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @Name nvarchar (50) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t     @Family nvarchar (70) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @Nation nvarchar(11)  , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @Tel nvarchar(50) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @Fax nvarchar(50) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @Mobile nvarchar(50)  , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @Address nvarchar(255) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @State nvarchar(50) , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t @PostalCode nvarchar(10)) WITH ENCRYPTION AS \n";
                SQL_STR += "\t    declare @NewID uniqueidentifier \n";
                SQL_STR += "\t\tdeclare @NationCNT int \n";
                SQL_STR += "\t\tdeclare @NameCNT int \n";
                SQL_STR += "\t\tdeclare @ERR_STR varchar(255) \n";
                SQL_STR += "\t\tdeclare @ERR bit \n";
                SQL_STR += "\t\tSET @ERR_STR = '' \n";
                SQL_STR += "\t\tSET @ERR = 0 \n";
                SQL_STR += "\t\tSET @NameCNT = (SELECT     COUNT(*) AS CNT \n";
                SQL_STR += "\t\t\t            FROM         tbl_Owners \n";
                SQL_STR += "\t\t\t            WHERE     (PreName = @PreName) AND (Name = @Name) AND (Family = @Family)) \n";
                // Inserts only when no owner has the same three name parts. The other fields
                // (Nation, Tel and so on) of an existing match are not updated.
                SQL_STR += "\t\tIF (@NameCNT = 0) \n";
                SQL_STR += "\t\tBEGIN \n";
                // The INSERT does not supply ID, so the new row's ID is whatever the table
                // assigns. The SELECT that follows reads it back by the same name match.
                SQL_STR += "\t\t\tINSERT INTO tbl_Owners \n";
                SQL_STR += "\t             \t   (PreName , Name , Family , Nation , Tel  , Fax  , Mobile  , Address  , State  , PostalCode) \n";
                SQL_STR += "\t\t\tVALUES     (@PreName, @Name, @Family, @Nation, @Tel , @Fax , @Mobile , @Address , @State , @PostalCode) \n";
                SQL_STR += "\t\tEND \n";
                // If several owners share the name triple, SELECT assigns @NewID from one of them.
                // If none matches, @NewID stays NULL, and that NULL is what the UPDATE writes.
                SQL_STR += "\t\tSELECT  @NewID = ID \n";
                SQL_STR += "\t    FROM    tbl_Owners \n";
                SQL_STR += "\t\tWHERE   (PreName = @PreName) AND (Name = @Name) AND (Family = @Family) \n";
                // Repoints orders from the incoming owner ID to the local one. Orders already
                // stored under @ID therefore end up referring to the owner row found or created
                // above.
                SQL_STR += "        UPDATE tbl_OrderVehicles SET Owner = @NewID WHERE Owner = @ID ";


                SQL_SABARUN(SQL_STR, "CYVELIN");


                SQL_STR = "";

                SQL_STR = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLCalcRegFromOldCyvelin]') AND type in (N'P', N'PC')) \n";
                SQL_STR += "DROP PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN");

                SQL_STR = "";

                // Turns a mandatory code and amount for an order vehicle into a tbl_BLCalcReg
                // entry through STP_Insert_BLCalcReg. Codes 6, 9 and 10 map to the same fixed
                // factor IDs that View_EBLFainance maps back. For example, code 10 is stored under
                // the 3333… ID, and the view then reports it as 10 again.
                SQL_STR = "CREATE PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] ( @orderVehicleID uniqueidentifier , \n";
                SQL_STR += "                                                          @MandatoryCode tinyint , \n";
                SQL_STR += "\t\t\t\t\t\t\t\t\t\t\t              @amount real) AS \n";
                SQL_STR += "BEGIN \n";
                SQL_STR += "\t\tDECLARE @CNT INT \n";
                SQL_STR += "\t\tdeclare @FinanceProfile uniqueidentifier \n";
                SQL_STR += "\t\tdeclare @FinanceFactorID uniqueidentifier \n";
                SQL_STR += "\t\tIF (@MandatoryCode = 6) \n";
                SQL_STR += "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'11111111-1111-1111-1111-111111111111') \n";
                SQL_STR += "\t\tELSE \n";
                SQL_STR += "\t\tIF (@MandatoryCode = 9) \n";
                SQL_STR += "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'22222222-2222-2222-2222-222222222222') \n";
                SQL_STR += "\t\tELSE \n";
                SQL_STR += "\t\tIF (@MandatoryCode = 10) \n";
                SQL_STR += "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'33333333-3333-3333-3333-333333333333') \n";
                // Any other code is resolved in two steps. The first finance profile whose name
                // contains the given Persian text is found, then the first factor in that profile
                // with the same MandatoryCode. If either lookup finds nothing, @FinanceFactorID
                // stays NULL and is still passed on to STP_Insert_BLCalcReg.
                SQL_STR += "\t\tELSE BEGIN \n";
                SQL_STR += "\t\t\tSELECT  TOP 1 @FinanceProfile = ID \n";
                SQL_STR += "\t\t\tFROM     tbl_FinanceProfiles \n";
                SQL_STR += "\t\t\tWHERE     (FainanceProfileName LIKE N'%ضرایب مالی%') \n";
                SQL_STR += "\t\t\tSELECT  TOP 1 @FinanceFactorID = ID \n";
                SQL_STR += "\t\t\tFROM     tbl_FinanceFactors \n";
                SQL_STR += "\t\t\tWHERE     (ProfileID = @FinanceProfile) AND (MandatoryCode = @MandatoryCode) \n";
                SQL_STR += "\t\tEND \n";
                SQL_STR += "\t\tEXEC STP_Insert_BLCalcReg @orderVehicleID , @FinanceFactorID , @amount \n";
                SQL_STR += "END \n";

                SQL_SABARUN(SQL_STR, "CYVELIN");

                SQL_STR = "";

                SQL_STR += "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_InsuranceInfoFromReplicatie ]') AND type in (N'P', N'PC')) \n";
                SQL_STR += "DROP PROCEDURE [dbo].[STP_Insert_InsuranceInfoFromReplicatie ] \n";

                SQL_SABARUN(SQL_STR, "CYVELIN");

                SQL_STR = "";

                // Copies one insurance record by ID from CYVELIN1.dbo.tbl_InsuranceInfo into the
                // local tbl_InsuranceInfo. It does this only when that ID is absent locally, so an
                // existing local row is never overwritten or refreshed.
                SQL_STR += "CREATE PROCEDURE [dbo].[STP_Insert_InsuranceInfoFromReplicatie] (@ID uniqueidentifier) WITH ENCRYPTION AS \n";

                // These fragments carry no newline, so each one starts with spaces to keep
                // keywords from running together when concatenated.
                SQL_STR += "    IF NOT EXISTS (SELECT ID FROM  tbl_InsuranceInfo WHERE ID = @ID) ";
                SQL_STR += "    BEGIN ";
                SQL_STR += "        INSERT INTO tbl_InsuranceInfo ";
                SQL_STR += "              (ID, ContractNo, InsuranceCoName, BranchCode, BranchName, InsuranceAgencyCode, InsuranceAgencyName, DateRegister, Company_Code, EndPoint, OfficeCode, StartDate, EndDate, Active, InsuTRC) ";
                SQL_STR += "        SELECT ID, ContractNo, InsuranceCoName, BranchCode, BranchName, InsuranceAgencyCode, InsuranceAgencyName, DateRegister, Company_Code, EndPoint, OfficeCode, StartDate, EndDate, Active, InsuTRC ";
                SQL_STR += "        FROM CYVELIN1.dbo.tbl_InsuranceInfo ";
                SQL_STR += "        WHERE ID = @ID ";
                SQL_STR += "    END";


                SQL_SABARUN(SQL_STR, "CYVELIN");

            }
            catch (System.Exception e)
            {
                // Only the first failing step is reported. Objects created before it remain, and
                // objects after it are not created.
                System.Windows.Forms.MessageBox.Show("Create_EBLViews # " + e.Message);
            }
        }
        /// <summary>
        /// Does nothing unless the trimmed user name is non-empty. Otherwise it calls
        /// STP_Insert_User with a fresh random password, shows that password only when the account
        /// did not exist before the call but does afterward, and then loads the user's ID into the
        /// UserID field.
        /// </summary>
        private void Create_User()
        {
            if (txtUserName.Text.Trim() != "")
            {
                // Single quotes in the name are doubled so the name stays inside the N'…' literal.
                // For example, O'Neil becomes O''Neil.
                string UserSQL = "SELECT ID From tbl_Users WHERE UserName = N'" + txtUserName.Text.Trim().Replace("'", "''") + "'";
                // The existence check runs before STP_Insert_User. Comparing it with the check
                // after the call is what identifies a newly created account.
                bool IsNewUser = GetFieldData("ID", UserSQL) == null;
                // A GUID in "N" format is 32 hex digits with no hyphens. Its first 8 become the
                // password, for example "3f2a9c1b". The same value is passed in both password
                // positions of the procedure call.
                string Password = System.Guid.NewGuid().ToString("N").Substring(0, 8);
                // The last argument is the Convert_Gr_Sh result for today with a midnight time
                // appended. The empty '' arguments fill the other procedure parameters
                // positionally, so their order must match STP_Insert_User's parameter list.
                string SQL_STR = "EXEC STP_Insert_User N'" + txtUserName.Text.Trim().Replace("'", "''") + "' ,'', '' , '" + Password + "' , '" + Password + "' , ''  , '' , '" + Convert_Gr_Sh(System.DateTime.Now) + " 00:00:00'";
                SQL_SABARUN(SQL_STR, "CYVELIN");
                // The password is shown only in this message box. If the call fails or the user
                // already existed, it is not displayed.
                if (IsNewUser && GetFieldData("ID", UserSQL) != null)
                    System.Windows.Forms.MessageBox.Show("رمز عبور کاربر " + txtUserName.Text.Trim() + " : " + Password);
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Init_Connection("CYVELIN")))
                {
                    conn.Open();

                    using (System.Data.SqlClient.SqlCommand command = conn.CreateCommand())
                    {

                        // This lookup is parameterised instead of built by concatenation, so the
                        // raw trimmed name is used without quote doubling.
                        SQL_STR = "SELECT ID From tbl_Users WHERE UserName = @UserName";
                        command.CommandType = System.Data.CommandType.Text;
                        command.CommandText = SQL_STR;
                        command.Parameters.AddWithValue("@UserName", txtUserName.Text.Trim());
                        // A CommandTimeout of 0 lets the query wait without limit.
                        command.CommandTimeout = 0;

                        try
                        {
                            using (
                                System.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader()
                                )
                            {
                                // If several rows match, UserID ends with the last one read. If
                                // none match, UserID keeps its previous value.
                                while (dataReader.Read())
                                {                                    
                                    UserID = CHKNull(dataReader["ID"]).ToString();
                                }

                                dataReader.Close();
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Only errors raised while reading are caught here. A failure in
                            // conn.Open above is outside this try and reaches the caller of
                            // Create_User.
                            System.Windows.Forms.MessageBox.Show("Get User ID SQL # " + e.Message); 
                        }
                    }
                    conn.Close();
                }
            } 
        }

        /// <summary>
        /// Returns the ID of the user with the fixed name in the query as a string. It returns the
        /// empty string when no such user exists or the query fails.
        /// </summary>
        private string GetAdminID()
        {
            string REStr = "";
            string SQL_STR = "";
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Init_Connection("CYVELIN")))
            {
                conn.Open();

                using (System.Data.SqlClient.SqlCommand command = conn.CreateCommand())
                {

                    // TOP 1 limits the result to a single row, so the loop below assigns REStr at
                    // most once.
                    SQL_STR = "SELECT TOP 1 ID From tbl_Users WHERE UserName = N'مدیر'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText = SQL_STR;
                    command.CommandTimeout = 0;

                    try
                    {
                        using (
                            System.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader()
                            )
                        {
                            while (dataReader.Read())
                            {
                                REStr = CHKNull(dataReader["ID"]).ToString();
                            }

                            dataReader.Close();
                        }
                    }
                    catch (System.Exception e)
                    {
                        // After a reader error REStr is still "", so callers cannot tell a failed
                        // query from a missing user except through this message box.
                        System.Windows.Forms.MessageBox.Show("Get User ID SQL # " + e.Message);
                    }
                }
                conn.Close();
            }
            return REStr;
        }
    }
}
