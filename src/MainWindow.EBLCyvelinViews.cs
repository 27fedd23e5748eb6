/*
 * Rebuilds three reporting views and two stored procedures in SQL Server by sending each statement
 * as its own batch. Each object is first dropped if the catalog shows it exists, then created from
 * scratch, so running this again replaces earlier definitions instead of failing on a name
 * conflict. The views go through SQL_EBLSABARUN and the procedures through SQL_SABARUN, each drop
 * running before its create. The views flatten person profiles, order-vehicle lading rows and
 * calculation amounts, while the procedures write lading rows and calculation entries into
 * tbl_OrderVehicles and through STP_Insert_BLCalcReg.
 */
using System.Data.SqlClient;
using System.Windows;
using DataReplication.Properties;

namespace DataReplication
{
    public partial class MainWindow
    {
        /// <summary>
        /// Runs every statement in sequence with no transaction and no error handling here, so if
        /// one step fails, the objects handled before it stay changed and later ones may be
        /// missing.
        /// </summary>
        private void Create_EBLCyvelin_Views()
        {
            // One string buffer is reused for each batch; every block assigns it afresh before
            // appending, so nothing from a previous statement carries over.
            var SQLSTR = "";

            // The existence check and DROP run as a separate call because SQL Server requires
            // CREATE VIEW or CREATE PROCEDURE to be the only statement in its batch, so the create
            // cannot share a batch with the drop.
            SQLSTR = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[View_CyvelinData]') and OBJECTPROPERTY(id, N'IsView') = 1) \n";
            SQLSTR = SQLSTR + "DROP VIEW [dbo].[View_CyvelinData] \n";
            SQL_EBLSABARUN(SQLSTR);

            // Only the view definition is sent here, which satisfies the single-statement batch
            // rule for CREATE VIEW.
            SQLSTR = "CREATE VIEW [dbo].[View_CyvelinData] \n";
            SQLSTR = SQLSTR + "AS \n";
            // ISNULL turns missing text into N'' and a missing economicCode into N'0', so a person
            // with no family name yields an empty Family column rather than NULL.
            SQLSTR = SQLSTR + "SELECT     dbo.personProfiles.ID , dbo.personProfiles.xID AS Code, dbo.personProfiles.name, ISNULL(dbo.personProfiles.Fam, N'') AS Family, \n";
            // A missing Law value becomes 0 in the Law column.
            SQLSTR = SQLSTR + "                      ISNULL(dbo.personProfiles.economicCode, N'0') AS Nation, ISNULL(dbo.personProfiles.Law, 0) AS Law, dbo.personProfiles.address, \n";
            SQLSTR = SQLSTR + "                      ISNULL(dbo.personProfiles.PostalCode, '') AS PostalCode, dbo.personProfiles.tels, dbo.personProfiles.fax, dbo.Cities.cityXID AS City \n";
            // The INNER JOIN drops any profile whose city has no matching Cities row, so such
            // people never appear in this view.
            SQLSTR = SQLSTR + "FROM         dbo.personProfiles INNER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.Cities ON dbo.personProfiles.city = dbo.Cities.ID \n";
            // Grouping on every selected expression collapses rows that are identical in all
            // columns into one row. The ISNULL expressions are repeated exactly as in the SELECT
            // because SQL Server requires grouped expressions to match the select list.
            SQLSTR = SQLSTR + "GROUP BY dbo.personProfiles.ID , dbo.personProfiles.xID, dbo.personProfiles.name, ISNULL(dbo.personProfiles.Fam, N''), ISNULL(dbo.personProfiles.economicCode, N'0'), \n";
            SQLSTR = SQLSTR + "                      dbo.personProfiles.address, ISNULL(dbo.personProfiles.PostalCode, ''), dbo.personProfiles.tels, dbo.personProfiles.fax, \n";
            SQLSTR = SQLSTR + "                      ISNULL(dbo.personProfiles.Law, 0), dbo.Cities.cityXID \n";
            SQL_EBLSABARUN(SQLSTR);
            

            SQLSTR = "";
            // Same drop-if-exists pattern as the first view, now for View_BLS.
            SQLSTR = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[View_BLS]') and OBJECTPROPERTY(id, N'IsView') = 1) \n";
            SQLSTR = SQLSTR + "DROP VIEW [dbo].[View_BLS] \n";
            SQL_EBLSABARUN(SQLSTR);

            SQLSTR = "CREATE VIEW [dbo].[View_BLS] \n";
            SQLSTR = SQLSTR + "AS \n";
            // NetWeight and LoadCount come from loadWeight2 and loadAmount2, while the Weight
            // column further on reads loadWeight, so two distinct weight measures are exposed.
            SQLSTR = SQLSTR + "SELECT     dbo.goods.xID AS Goods, dbo.orders.loadCaption AS GoodCaption, dbo.loadUnits.xID AS Unit, dbo.orderVehicles.loadWeight2 AS NetWeight, dbo.orderVehicles.loadAmount2 AS LoadCount, \n";
            // Igneous, Traffic, TypeTraffic and Dangerous are constant 0 columns, so every row
            // carries the same value regardless of source data.
            SQLSTR = SQLSTR + "                      dbo.orders.loadPrice AS GoodValue, 0 AS Igneous, 0 AS Traffic, 0 AS TypeTraffic, 0 AS Dangerous , dbo.orderVehicles.vehicleWeightFull AS FullBascule, dbo.orderVehicles.vehicleWeightEmpty AS EmptyBascule, \n";
            // OrderCode, DocNumber and, on the next line, ContractID are the same fixed GUID
            // literal for every row, not values read from any table.
            SQLSTR = SQLSTR + "                      dbo.orderVehicles.loadWeight AS Weight, '00000000-0000-0000-0000-000000000000' AS OrderCode, '00000000-0000-0000-0000-000000000000' AS DocNumber, dbo.orderVehicles.isCanceled , \n";
            SQLSTR = SQLSTR + "                      '00000000-0000-0000-0000-000000000000' AS ContractID, dbo.orderVehicles.ID AS CyvelinID, dbo.orderVehicles.BLDate, dbo.orderVehicles.BLNo, dbo.orderVehicles.BLSerial, \n";
            // The Owner columns are constant empty strings and are not read from any table.
            SQLSTR = SQLSTR + "                      dbo.orderVehicles.TONo, dbo.orderVehicles.TODate, dbo.orderVehicles.ladingTime, '' AS OwnerPreName, '' AS OwnerFamily, '' AS OwnerPostalCode, '' AS OwnerState, '' AS OwnerMobile, \n";
            // Driver, second driver and vehicle card numbers pass through the scalar function
            // dbo.Coded, while the two living-city columns come from separately aliased Cities
            // joins.
            SQLSTR = SQLSTR + "                      dbo.Coded(dbo.drivers.NO_KART) AS Drv1NoKart, dbo.drivers.driverTel AS Drv1Tel, dbo.drivers.address AS Drv1address, Cities_1.cityXID AS Drv1livingCity, dbo.Coded(drivers_1.NO_KART) \n";
            SQLSTR = SQLSTR + "                      AS Drv2NoKart, drivers_1.driverTel AS Drv2Tel, drivers_1.address AS Drv2address, Cities_2.cityXID AS Drv2livingCity, dbo.Coded(dbo.vehicles.NO_KART) AS VHLNoKart, \n";
            // Auxiliary and the customs, container and seal columns are constant empty strings.
            SQLSTR = SQLSTR + "                      dbo.vehicleTypes.vehicleTypeCode AS TruckType, dbo.orderVehicles.BLDesc AS BLDes, '' AS Auxiliary, '' AS CustomsDeclaration, '' AS CustomsDoc, '' AS ContainerNo, '' AS SealedNo, \n";
            SQLSTR = SQLSTR + "                      dbo.orders.senderID, dbo.orderReceivers.receiverID, dbo.orderVehicles.prcTotalFare, dbo.orderVehicles.prcPreFare \n";
            // The RIGHT OUTER JOIN keeps every orderVehicles row even when no orderReceivers row
            // matches; receiverID is then NULL.
            SQLSTR = SQLSTR + "FROM         dbo.orderReceivers RIGHT OUTER JOIN \n";
            // Each following LEFT OUTER JOIN keeps the vehicle row when the related vehicle,
            // driver, city or type is absent, which leaves those columns NULL.
            SQLSTR = SQLSTR + "                      dbo.orderVehicles ON dbo.orderReceivers.ID = dbo.orderVehicles.orderReceiverID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.vehicles ON dbo.orderVehicles.vehicleID = dbo.vehicles.ID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.drivers ON dbo.orderVehicles.driverID = dbo.drivers.ID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.Cities AS Cities_1 ON dbo.drivers.livingCity = Cities_1.ID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.drivers AS drivers_1 ON dbo.orderVehicles.driver2ID = drivers_1.ID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.Cities AS Cities_2 ON drivers_1.livingCity = Cities_2.ID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.vehicleTypes ON dbo.orderVehicles.vehicleTypeID = dbo.vehicleTypes.ID LEFT OUTER JOIN \n";
            // orders is first joined to loadUnits and goods, and that combined group is then
            // attached to orderVehicles by the ON clause that follows the goods join. A vehicle
            // row without an order therefore still appears, with NULL goods, unit and price
            // columns.
            SQLSTR = SQLSTR + "                      dbo.orders LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.loadUnits ON dbo.orders.loadUnitID = dbo.loadUnits.ID LEFT OUTER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.goods ON dbo.orders.loadID = dbo.goods.ID ON dbo.orderVehicles.orderID = dbo.orders.ID \n";
            SQL_EBLSABARUN(SQLSTR);

            SQLSTR = "";
            // Drop-if-exists for the third view.
            SQLSTR = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[View_BLCalcReg]') and OBJECTPROPERTY(id, N'IsView') = 1) \n";
            SQLSTR = SQLSTR + "DROP VIEW [dbo].[View_BLCalcReg] \n";
            SQL_EBLSABARUN(SQLSTR);

            SQLSTR = "CREATE VIEW [dbo].[View_BLCalcReg] \n";
            SQLSTR = SQLSTR + "AS \n";
            // The view pairs each calculated amount with its factor's MandatoryCode, and the inner
            // join leaves out amounts whose FinanceFactorsID matches no factor.
            SQLSTR = SQLSTR + "SELECT     dbo.BLCalcReg.orderVehicleID, dbo.BLCalcReg.amount, dbo.financeFactors.MandatoryCode \n";
            SQLSTR = SQLSTR + "FROM         dbo.BLCalcReg INNER JOIN \n";
            SQLSTR = SQLSTR + "                      dbo.financeFactors ON dbo.BLCalcReg.FinanceFactorsID = dbo.financeFactors.ID \n";
            SQL_EBLSABARUN(SQLSTR);

            SQLSTR = "";
            // Procedures are checked in sys.objects with type P or PC, which covers both T-SQL and
            // CLR procedures, and they are dropped through SQL_SABARUN rather than the runner used
            // for the views.
            SQLSTR = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLCalcRegFromOldCyvelin]') AND type in (N'P', N'PC')) \n";
            SQLSTR = SQLSTR + "DROP PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] \n";
            SQL_SABARUN(SQLSTR);

            // Takes a vehicle row ID, a mandatory code and an amount, resolves the code to a
            // finance factor ID, and hands all three to STP_Insert_BLCalcReg.
            SQLSTR = "CREATE PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] ( @orderVehicleID uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                          @MandatoryCode tinyint , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t\t\t              @amount real) AS \n";
            SQLSTR = SQLSTR + "BEGIN \n";
            SQLSTR = SQLSTR + "\t\tDECLARE @CNT INT \n";
            SQLSTR = SQLSTR + "\t\tdeclare @FinanceProfile uniqueidentifier \n";
            SQLSTR = SQLSTR + "\t\tdeclare @FinanceFactorID uniqueidentifier \n";
            
            // Codes 6, 12, 13 and 14 map directly to fixed GUID literals without any table lookup.
            SQLSTR = SQLSTR + "\t\tIF (@MandatoryCode = 6) \n";
            SQLSTR = SQLSTR + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'11111111-1111-1111-1111-111111111111') \n";
            SQLSTR = SQLSTR + "\t\tELSE \n";
            SQLSTR = SQLSTR + "\t\tIF (@MandatoryCode = 12) \n";
            SQLSTR = SQLSTR + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'22222222-2222-2222-2222-222222222222') \n";
            SQLSTR = SQLSTR + "\t\tELSE \n";
            SQLSTR = SQLSTR + "\t\tIF (@MandatoryCode = 13) \n";
            SQLSTR = SQLSTR + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'33333333-3333-3333-3333-333333333333') \n";
            SQLSTR = SQLSTR + "\t\tELSE \n";
            SQLSTR = SQLSTR + "\t\tIF (@MandatoryCode = 14) \n";
            SQLSTR = SQLSTR + "\t\t\tSET @FinanceFactorID = CONVERT(uniqueidentifier,'44444444-4444-4444-4444-444444444444') \n";
            // Any other code is resolved through the first finance profile whose name matches the
            // LIKE pattern, then the first factor in that profile with the same MandatoryCode. TOP
            // 1 without ORDER BY picks an arbitrary match when several exist.
            SQLSTR = SQLSTR + "\t\tELSE BEGIN \n";
            SQLSTR = SQLSTR + "\t\t\tSELECT  TOP 1 @FinanceProfile = ID \n";
            SQLSTR = SQLSTR + "\t\t\tFROM     tbl_FinanceProfiles \n";
            SQLSTR = SQLSTR + "\t\t\tWHERE     (FainanceProfileName LIKE N'%ضرایب مالی%') \n";
            // If no profile or factor matches, the assignment leaves @FinanceFactorID as NULL, and
            // that NULL is what gets passed on.
            SQLSTR = SQLSTR + "\t\t\tSELECT  TOP 1 @FinanceFactorID = ID \n";
            SQLSTR = SQLSTR + "\t\t\tFROM     tbl_FinanceFactors \n";
            SQLSTR = SQLSTR + "\t\t\tWHERE     (ProfileID = @FinanceProfile) AND (MandatoryCode = @MandatoryCode) \n";
            SQLSTR = SQLSTR + "\t\tEND \n";
            // Parameters are passed by position, so their order must match STP_Insert_BLCalcReg's
            // parameter list.
            SQLSTR = SQLSTR + "\t\tEXEC STP_Insert_BLCalcReg @orderVehicleID , @FinanceFactorID , @amount \n";
            SQLSTR = SQLSTR + "END \n";
            SQL_SABARUN(SQLSTR);

            SQLSTR = "";
            // Drop-if-exists for the lading-row procedure, using the procedure runner.
            SQLSTR = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLFormOldCyvelin]') AND type in (N'P', N'PC')) \n";
            SQLSTR = SQLSTR + "DROP PROCEDURE [dbo].[STP_Insert_BLFormOldCyvelin] \n";
            SQL_SABARUN(SQLSTR);

            // Inserts a lading row keyed by BLNumber plus BLSerial, or, when that pair already
            // exists, only updates its cancellation flag.
            SQLSTR = "CREATE PROCEDURE [dbo].[STP_Insert_BLFormOldCyvelin] ( @ID uniqueidentifier , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @BLDate nvarchar(50) , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @TODate nvarchar(50) , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @BLNumber numeric , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @TONumber numeric , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @BLSerial nvarchar(7) , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @LadingTime nvarchar(50) , \n";
            SQLSTR = SQLSTR + "\t\t\t\t\t\t\t\t\t               @Owner uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @Goods uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @Sender uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @Receiver uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @Driver1 numeric , \n";
            SQLSTR = SQLSTR + "                                                   @Driver2 numeric , \n";
            SQLSTR = SQLSTR + "                                                   @Vehicle numeric , \n";
            SQLSTR = SQLSTR + "                                                   @TruckType int , \n";
            SQLSTR = SQLSTR + "                                                   @BLDes nvarchar(255) , \n";
            SQLSTR = SQLSTR + "                                                   @OrderCode uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @DocNumber uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @ContractID uniqueidentifier, \n";
            SQLSTR = SQLSTR + "                                                   @ClientID uniqueidentifier , \n";
            SQLSTR = SQLSTR + "                                                   @Auxiliary nvarchar(200) , \n";
            SQLSTR = SQLSTR + "                                                   @CustomsDeclaration nvarchar(50) , \n";
            SQLSTR = SQLSTR + "                                                   @CustomsDoc nvarchar(50) , \n";
            SQLSTR = SQLSTR + "                                                   @ContainerNo nvarchar(50) , \n";
            SQLSTR = SQLSTR + "                                                   @SealedNo nvarchar(50) , \n";
            // @Mob_City_Code and @MekanizmCode default to '0' when a caller omits them, and the
            // other parameters have no defaults.
            SQLSTR = SQLSTR + "                                                   @Mob_City_Code nvarchar(10) = '0' , \n";            
            SQLSTR = SQLSTR + "                                                   @isCanceled bit , \n";
            SQLSTR = SQLSTR + "                                                   @MekanizmCode nvarchar(20) = '0') AS \n";
            // Without BEGIN after AS, the procedure body runs to the end of the batch, which here
            // is the end of this string.
            SQLSTR = SQLSTR + "\tdeclare @CNTID int \n";
            SQLSTR = SQLSTR + "\tdeclare @TMPDATE PersianDateTime \n";
            SQLSTR = SQLSTR + "\tdeclare @TMPTODATE PersianDateTime  \n";
            SQLSTR = SQLSTR + "\tdeclare @TMPBLDATE PersianDateTime  \n";
            SQLSTR = SQLSTR + "\tdeclare @FinanceProfile uniqueidentifier \n";

            // A second-driver value of 0 is stored as NULL, so 0 never reaches the Driver2 column.
            SQLSTR = SQLSTR + "\tIF @Driver2 = 0 \n";
            SQLSTR = SQLSTR + "\t    SET @Driver2 = null \n";

            // The finance profile is looked up once and written into every new row; with no
            // matching profile it is NULL.
            SQLSTR = SQLSTR + "\tSELECT  TOP 1 @FinanceProfile = ID \n";
            SQLSTR = SQLSTR + "\tFROM     tbl_FinanceProfiles \n";
            SQLSTR = SQLSTR + "\tWHERE     (FainanceProfileName LIKE N'%ضرایب مالی%') \n";

            // @CNTID starts at 0 before the COUNT query assigns it.
            SQLSTR = SQLSTR + "\tSET @CNTID = 0 \n";

            // A NULL or empty date string gives a NULL date instead of reaching CONVERT, where an
            // empty string would not parse as a valid value.
            SQLSTR = SQLSTR + "\tIF((@LadingTime IS NULL) OR (@LadingTime = '')) \n";
            SQLSTR = SQLSTR + "\t\tSET @TMPDATE = NULL \n";
            SQLSTR = SQLSTR + "\tELSE \n";
            // CONVERT style 102 reads year.month.day text into a DATETIME, and the static
            // FromSQLDateTime method of the PersianDateTime type converts that value. Text in
            // another layout makes CONVERT raise an error and aborts the call.
            SQLSTR = SQLSTR + "\t\tSET @TMPDATE = PersianDateTime::FromSQLDateTime(CONVERT(DATETIME, @LadingTime, 102)) \n";

            SQLSTR = SQLSTR + "\tIF((@TODate IS NULL) OR (@TODate = '')) \n";
            SQLSTR = SQLSTR + "\t\tSET @TMPTODATE = NULL \n";
            SQLSTR = SQLSTR + "\tELSE \n";
            SQLSTR = SQLSTR + "\t\tSET @TMPTODATE = PersianDateTime::FromSQLDateTime(CONVERT(DATETIME, @TODate, 102)) \n";

            SQLSTR = SQLSTR + "\tIF((@BLDate IS NULL) OR (@BLDate = '')) \n";
            SQLSTR = SQLSTR + "\t\tSET @TMPBLDATE = NULL \n";
            SQLSTR = SQLSTR + "\tELSE \n";
            SQLSTR = SQLSTR + "\t\tSET @TMPBLDATE = PersianDateTime::FromSQLDateTime(CONVERT(DATETIME, @BLDate, 102)) \n";

            // Existence is judged only by the BLNumber and BLSerial pair. The ID parameter plays
            // no part in the check, so a new ID with an existing pair does not insert a row.
            SQLSTR = SQLSTR + "\tSELECT    @CNTID = COUNT(*) \n";
            SQLSTR = SQLSTR + "\tFROM      tbl_OrderVehicles \n";
            SQLSTR = SQLSTR + "\tWHERE     (BLNumber = @BLNumber) AND (BLSerial=@BLSerial) \n";
            // For a new pair, every parameter is stored, including the converted dates and the
            // looked-up finance profile.
            SQLSTR = SQLSTR + "\tIF (@CNTID = 0) \n";
            SQLSTR = SQLSTR + "\tBEGIN \n";
            SQLSTR = SQLSTR + "\t\tINSERT INTO tbl_OrderVehicles \n";
            SQLSTR = SQLSTR + "\t\t\t(ID , BLDate, TODate  , TONumber , BLNumber, BLSerial , LadingTime , Owner, Goods, Sender, Receiver, Driver1, \n";
            SQLSTR = SQLSTR + "\t\t\t Driver2 , Vehicle, TruckType,  ClientID, BLDes, OrderCode, DocNumber, ContractID , FinanceProfile , IsCanceled , Auxiliary , Mob_City_Code , MekanizmCode  , \n";
            SQLSTR = SQLSTR + "\t\t\t CustomsDeclaration , CustomsDoc , ContainerNo , SealedNo ) \n";
            SQLSTR = SQLSTR + "\t\tVALUES (@ID , @TMPBLDATE , @TMPTODATE , @TONumber , @BLNumber, @BLSerial , @TMPDATE , @Owner, @Goods, @Sender, \n";
            SQLSTR = SQLSTR + "\t\t\t\t@Receiver,  @Driver1,@Driver2,@Vehicle, @TruckType,  @ClientID, @BLDes, @OrderCode, \n";
            SQLSTR = SQLSTR + "\t\t\t\t@DocNumber, @ContractID , @FinanceProfile , @isCanceled , @Auxiliary , @Mob_City_Code , @MekanizmCode , \n";
            SQLSTR = SQLSTR + "\t\t\t\t@CustomsDeclaration , @CustomsDoc , @ContainerNo , @SealedNo) \n";
            SQLSTR = SQLSTR + "    END \n";
            // For an existing pair, only isCanceled changes, so all other arguments in a repeat
            // call are ignored. Every row sharing that pair is updated.
            SQLSTR = SQLSTR + "    ELSE \n";
            SQLSTR = SQLSTR + "\tBEGIN \n";
            SQLSTR = SQLSTR + "\t\tUPDATE tbl_OrderVehicles \n";
            SQLSTR = SQLSTR + "\t\tSET\tisCanceled =  @isCanceled \n";
            SQLSTR = SQLSTR + "\t\tWHERE BLNumber = @BLNumber AND BLSerial = @BLSerial \n";
            SQLSTR = SQLSTR + "    END \n";
            
            // This create runs last, after its own drop, and completes the object rebuild.
            SQL_SABARUN(SQLSTR);

        }
    }
}
