/*
 * Installs the SQL Server functions, views and stored procedures that the replication passes read
 * from or call, in three databases: SaferTCDB, HamlNaghl and CYVELIN. Each object is handled as a
 * pair of batches. The first is a guarded DROP that runs only when the object already exists, and
 * the second is a fresh CREATE, so running a method again replaces the definitions instead of
 * failing on a duplicate name. The batches are sent through SQL_ALMASRUN, SQL_BAHAEERUN or
 * SQL_SABARUN together with a database name. The first exception that reaches a method's catch
 * stops that method's remaining batches and is shown in a message box rather than rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace DataReplication
{
    public partial class MainWindow : Window
    {


        //ایجاد ویوهای جدید در دیتابیس المس
        private void Create_AlmasViews()
        {
            // Builds the two lookup functions in SaferTCDB, then View_Almas, which calls them,
            // then replaces STP_Insert_BLOwners in CYVELIN. The functions must be created before
            // the CREATE VIEW batch, because the view body refers to them by name. button1_Click
            // calls this method only in the ALMAS state, right after Create_SAFERViews.
            try
            {
                string SQL = "";

                //
                SQL = "";
                // The type list covers every function kind: SQL scalar, inline, table-valued, CLR
                // scalar and CLR table. Whatever kind of function currently holds this name is
                // dropped, and on a fresh database the DROP is skipped.
                SQL = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[FN_Get_TruckType]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT')) \n";
                SQL += "DROP FUNCTION [dbo].[FN_Get_TruckType]\n";
                // The DROP and the CREATE are sent as separate calls because CREATE FUNCTION,
                // CREATE VIEW and CREATE PROCEDURE must each be the first statement in their
                // batch.
                SQL_ALMASRUN(SQL, "SaferTCDB");

                SQL = "";
                // Maps a vehicle type name to its code in SaferSazman.dbo.Tbl_vehicleTypes by
                // comparing it with the right-trimmed stored name. The parameter is nvarchar(28),
                // so a longer name is cut to 28 characters before the comparison.
                SQL += "CREATE FUNCTION [dbo].[FN_Get_TruckType](@TNAME nvarchar(28)) \n";
                SQL += "RETURNS INT \n";
                SQL += "AS \n";
                SQL += "BEGIN \n";
                SQL += "	DECLARE @RES int \n";
                SQL += "	SET @RES = 1 \n";
                // The subquery replaces the default of 1 in every case. If no row matches, the
                // subquery yields NULL and the function returns NULL, not 1. ISNULL only covers a
                // matching row whose vehicleTypeCode is NULL, which returns 1. If several rows
                // share the name, TOP 1 without ORDER BY returns any one of them.
                SQL += "	SET @RES = (SELECT TOP 1 ISNULL(vehicleTypeCode,1) FROM SaferSazman.dbo.Tbl_vehicleTypes WHERE RTRIM(vehicleTypeName) = @TNAME) \n";
                SQL += "	RETURN @RES \n";
                SQL += "END \n";
                SQL_ALMASRUN(SQL, "SaferTCDB");

                //
                SQL = "";
                SQL = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[FN_Get_Unit]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT')) \n";
                SQL += "DROP FUNCTION [dbo].[FN_Get_Unit]\n";
                SQL_ALMASRUN(SQL, "SaferTCDB");

                SQL = "";
                // Same shape as FN_Get_TruckType, applied to load units. The function returns xID
                // from SaferSazman.dbo.Tbl_loadUnits for a matching unitName. An unknown name
                // returns NULL, and a match whose xID is NULL returns 1.
                SQL += "CREATE FUNCTION [dbo].[FN_Get_Unit](@TNAME nvarchar(28)) \n";
                SQL += "RETURNS INT \n";
                SQL += "AS \n";
                SQL += "BEGIN \n";
                SQL += "	DECLARE @RES int \n";
                SQL += "	SET @RES = 1 \n";
                SQL += "	SET @RES = (SELECT TOP 1 ISNULL(xID,1) FROM SaferSazman.dbo.Tbl_loadUnits WHERE RTRIM(unitName) = @TNAME) \n";
                SQL += "	RETURN @RES \n";
                SQL += "END \n";
                SQL_ALMASRUN(SQL, "SaferTCDB");

                //

                SQL = "";
                // sys.views is checked here, so only an existing view of this name is dropped.
                SQL = "IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[View_Almas]')) \n";
                SQL += "DROP VIEW [dbo].[View_Almas] \n";
                SQL_ALMASRUN(SQL, "SaferTCDB");


                SQL = "";
                // View_Almas reshapes each Tbl_Barnameh row into the shared column names that the
                // Almas pass reads, such as BLNo, Fare, Drv1Name and Plaque. Columns the source
                // table lacks are filled with constants: an empty string for the caption and
                // driver cities, 0 for the bascule weights and 5 for StorageType.
                SQL = "CREATE VIEW [dbo].[View_Almas] AS \n";

                SQL += "SELECT        '' AS GoodCaption, 0 AS EmptyBascule, 0 AS FullBascule, dbo.Tbl_Barnameh.SI_M_Weigth AS NetWeight, dbo.Tbl_Barnameh.S_TitleName, dbo.Tbl_Barnameh.S_Name, dbo.Tbl_Barnameh.S_LastName, \n";
                SQL += "         dbo.Tbl_Barnameh.OriginCode, dbo.Tbl_Barnameh.S_PostCode, dbo.Tbl_Barnameh.S_MelliNumber, dbo.Tbl_Barnameh.S_Address, dbo.Tbl_Barnameh.S_Tel, dbo.Tbl_Barnameh.R_TitleName, dbo.Tbl_Barnameh.R_Name, \n";
                SQL += "         dbo.Tbl_Barnameh.R_LastName, dbo.Tbl_Barnameh.R_MelliNumber, dbo.Tbl_Barnameh.Destinationcode, dbo.Tbl_Barnameh.R_PostCode, dbo.Tbl_Barnameh.R_Address, dbo.Tbl_Barnameh.R_Tel, \n";
                // BLDate, TODate and LadingTime all carry the same text: StartDate, a space, then
                // StartTime cast to varchar(20). A NULL in either part makes the whole value NULL.
                // BLNo and TONo are both taken from Barnameh_Number.
                SQL += "         dbo.Tbl_Barnameh.StartDate + N' ' + CAST(dbo.Tbl_Barnameh.StartTime AS varchar(20)) AS BLDate, dbo.Tbl_Barnameh.Barnameh_Number AS BLNo, dbo.Tbl_Barnameh.BarnamehSeries AS BLSerial, \n";
                SQL += "         dbo.Tbl_Barnameh.Barnameh_Number AS TONo, dbo.Tbl_Barnameh.StartDate + N' ' + CAST(dbo.Tbl_Barnameh.StartTime AS varchar(20)) AS TODate, Tbl_Barnameh.HaabTC AS WSTC , \n";
                SQL += "         dbo.Tbl_Barnameh.StartDate + N' ' + CAST(dbo.Tbl_Barnameh.StartTime AS varchar(20)) AS LadingTime, dbo.Tbl_Barnameh.D_Inttcard1 AS Drv1NoKart, '' AS Drv1livingCity, dbo.Tbl_Barnameh.D_Tel1 AS Drv1Tel, D_Mellicard1 AS Drv1Nation ,\n";
                SQL += "         dbo.Tbl_Barnameh.D_Address1 AS Drv1address, dbo.Tbl_Barnameh.D_Inttcard2 AS Drv2NoKart, '' AS Drv2livingCity, dbo.Tbl_Barnameh.D_tel2 AS Drv2Tel, dbo.Tbl_Barnameh.D_Address2 AS Drv2address, D_Mellicard2 AS Drv2Nation , \n";
                SQL += "         dbo.Tbl_Barnameh.N_Inttcard AS VHLNoKart, dbo.Tbl_Barnameh.Description AS BLDes, dbo.Tbl_Barnameh.Status AS IsCanceled, dbo.Tbl_Barnameh.TraceCode AS Rahgiry, dbo.Tbl_Barnameh.isPrinting AS IsPrinted, \n";
                SQL += "         5 AS StorageType, dbo.Tbl_Barnameh.Freight AS Fare, dbo.Tbl_Barnameh.RemindFreight AS TotalFare , dbo.Tbl_Barnameh.commission AS Comision , dbo.Tbl_Barnameh.TerminalRight AS Terminal,  \n";
                SQL += "         dbo.Tbl_Barnameh.InsurRight AS Insu , 0 AS Bascule, dbo.Tbl_Barnameh.LoadingRight AS LoadCost , dbo.Tbl_Barnameh.Insurtax AS InsuTaxPlus , \n";
                SQL += "         dbo.Tbl_Barnameh.PreFreight AS PreFare, dbo.Tbl_Barnameh.tax AS TaxPlus, dbo.Tbl_Barnameh.TakeFromDriver AS DrvFare, dbo.Tbl_goods.xID AS Goods, dbo.Tbl_Barnameh.SI_M_Weigth AS Weight, \n";
                // Unit and TruckType are computed per row by the two functions created above. They
                // turn the stored packet type name and vehicle type name into codes, and an
                // unmatched name yields NULL.
                SQL += "         dbo.Tbl_Barnameh.SI_M_PackCount AS LoadCount, dbo.Tbl_Barnameh.SI_M_Value AS GoodValue, dbo.FN_Get_Unit(dbo.Tbl_Barnameh.SI_M_packetType) AS Unit, dbo.FN_Get_TruckType(dbo.Tbl_Barnameh.N_vehicleTypes) \n";
                SQL += "         AS TruckType, dbo.Tbl_Barnameh.D_Name1 AS Drv1Name, dbo.Tbl_Barnameh.D_LastName1 AS Drv1Fam, dbo.Tbl_Barnameh.D_Name2 AS Drv2Name, dbo.Tbl_Barnameh.D_LastName2 AS Drv2Fam, \n";
                SQL += "         dbo.Tbl_Barnameh.N_Pelak AS Plaque, dbo.Tbl_Barnameh.N_PelakSeries AS PlaqueSeri , Tbl_Barnameh.TechnicalManager AS TechnicalExamManager \n";
                // The LEFT OUTER JOIN keeps bills whose goods name has no match in Tbl_goods; for
                // those bills Goods is NULL. If Tbl_goods holds the same name twice, the bill
                // appears once for each matching goods row.
                SQL += "FROM            dbo.Tbl_Barnameh LEFT OUTER JOIN \n";
                // COLLATE puts the comparison under one Persian collation on both sides, which
                // makes it case- and accent-insensitive (CI_AI) and avoids a collation conflict
                // between the two columns.
                SQL += "         dbo.Tbl_goods ON dbo.Tbl_Barnameh.SI_M_Name = dbo.Tbl_goods.goodName COLLATE Persian_100_CI_AI_KS_WS \n";

                SQL_ALMASRUN(SQL, "SaferTCDB");
                //

                //
                SQL = "";
                SQL += "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLOwners]') AND type in (N'P', N'PC')) \n";
                SQL += "DROP PROCEDURE [dbo].[STP_Insert_BLOwners] \n";
                // This procedure is created in CYVELIN, not in SaferTCDB, so it goes through
                // SQL_SABARUN with that database name.
                SQL_SABARUN(SQL, "CYVELIN");

                SQL = "";
                // Finds or adds the owner identified by the exact PreName, Name and Family, then
                // repoints every tbl_OrderVehicles row whose Owner equals @ID to that owner's ID.
                // @Nation, the phone numbers, the address and the other contact fields are written
                // only when the name triple is new; an existing owner keeps its stored details.
                SQL += "CREATE PROCEDURE [dbo].[STP_Insert_BLOwners] ( @ID uniqueidentifier , @PreName nvarchar (50) , \n";
                SQL += "										 @Name nvarchar (50) , \n";
                SQL += "									     @Family nvarchar (70) , \n";
                SQL += "										 @Nation nvarchar(11)  , \n";
                SQL += "										 @Tel nvarchar(50) , \n";
                SQL += "										 @Fax nvarchar(50) , \n";
                SQL += "										 @Mobile nvarchar(50)  , \n";
                SQL += "										 @Address nvarchar(255) , \n";
                SQL += "										 @State nvarchar(50) , \n";
                SQL += "										 @PostalCode nvarchar(10)) WITH ENCRYPTION AS \n";
                SQL += "	    declare @NewID uniqueidentifier \n";
                SQL += "		declare @NationCNT int \n";
                SQL += "		declare @NameCNT int \n";
                SQL += "		declare @ERR_STR varchar(255) \n";
                SQL += "		declare @ERR bit \n";
                SQL += "		SET @ERR_STR = '' \n";
                SQL += "		SET @ERR = 0 \n";
                // A NULL name part never satisfies '=', so a call with a NULL part inserts a new
                // row, finds no ID afterwards and sets Owner to NULL on the matched vehicles.
                SQL += "		SET @NameCNT = (SELECT     COUNT(*) AS CNT \n";
                SQL += "			            FROM         tbl_Owners \n";
                SQL += "			            WHERE     (PreName = @PreName) AND (Name = @Name) AND (Family = @Family)) \n";
                SQL += "		IF (@NameCNT = 0) \n";
                SQL += "		BEGIN \n";
                SQL += "			INSERT INTO tbl_Owners \n";
                SQL += "	     	   (PreName , Name , Family , Nation , Tel	, Fax	, Mobile	, Address	, State	, PostalCode) \n";
                SQL += "			VALUES     (@PreName, @Name, @Family, @Nation, @Tel	, @Fax	, @Mobile	, @Address	, @State , @PostalCode) \n";
                SQL += "		END \n";
                // The INSERT does not supply ID, so the value read back here is whatever
                // tbl_Owners assigns. If several rows share the triple, the variable keeps the ID
                // from the last row the SELECT returns.
                SQL += "		SELECT  @NewID = ID \n";
                SQL += "	    FROM    tbl_Owners \n";
                SQL += "		WHERE   (PreName = @PreName) AND (Name = @Name) AND (Family = @Family) \n";
                SQL += "        UPDATE tbl_OrderVehicles SET Owner = @NewID WHERE Owner = @ID ";
                SQL_SABARUN(SQL, "CYVELIN");
                //
            }//try
            catch (Exception err)
            {
                // The prefix names the step that failed. Batches after the failing one are not
                // sent, so the objects may be left half rebuilt, for example with a function
                // dropped but not recreated.
                System.Windows.Forms.MessageBox.Show("Create_AlmasViews # " + err.Message);
            }
        }//Create_AlmasViews

        //ایجاد ویوهای جدید در دیتابیس بدر
        private void Create_BahaeeViews()
        {
            // Rebuilds View_Bahaee in the HamlNaghl database through SQL_BAHAEERUN. button1_Click
            // calls this method only in the BAHAEE state, after Create_SAFERViews.
            try
            {
                string SQL = "";


                //
                SQL = "";
                // Only an existing view is dropped, so the first run on a new database goes
                // straight to CREATE.
                SQL = "IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[View_Bahaee]')) \n";
                SQL += "DROP VIEW [dbo].[View_Bahaee] \n";
                SQL_BAHAEERUN(SQL, "HamlNaghl");


                SQL = "";
                SQL = "CREATE VIEW [dbo].[View_Bahaee] AS \n";

                // The view maps Barnameh, its goods rows and its receiver rows onto the same
                // shared names as View_Almas, such as BLNo, Goods, Unit, Fare and Drv1NoKart. It
                // adds columns View_Almas lacks, such as R_Mobile, S_Mobile, BIMEHCOMPANY and
                // BIMEHNO, and keeps some source names unchanged, such as KalaAsli and
                // PelakVasile.
                SQL += "SELECT       dbo.Barnameh.ShomareBarnameh AS BLNo, dbo.Barnameh.SerialBarnameh AS BLSerial, dbo.Barnameh_Kala.KalaAsli, dbo.Barnameh_Kala.CodeKala AS Goods, dbo.Barnameh_Kala.Tozihat AS GoodCaption, \n";
                SQL += "         dbo.Barnameh_Kala.CodeBasteBandi AS Unit, dbo.Barnameh_Kala.Vazn AS Weight, dbo.Barnameh_Kala.TedadBaste AS LoadCount, dbo.Barnameh_Kala.ArzeshKala AS GoodValue, dbo.Barnameh.NameSend AS S_Name, \n";
                SQL += "         dbo.Barnameh.FamilySend AS S_LastName, dbo.Barnameh.SazmanNameSend, dbo.Barnameh.SazmanFamilySend, dbo.Barnameh.CodeMelliSend AS S_MelliNumber, dbo.Barnameh.CodeCitySend AS OriginCode, \n";
                SQL += "         dbo.Barnameh.AddressSend AS S_Address, dbo.Barnameh.CodePostiSend AS S_PostCode, dbo.Barnameh.TelSend AS S_Tel, dbo.Barnameh_Girande.Name AS R_Name, dbo.Barnameh_Girande.Family AS R_LastName, \n";
                SQL += "         dbo.Barnameh_Girande.Tel AS R_Tel, dbo.Barnameh_Girande.Mobile AS R_Mobile, dbo.Barnameh_Girande.CodeCity AS Destinationcode, dbo.Barnameh_Girande.CodePosti AS R_PostCode, \n";
                SQL += "         dbo.Barnameh_Girande.Address AS R_Address, dbo.Barnameh_Girande.SazmanName AS SazmanNameGir, dbo.Barnameh_Girande.SazmanFamily AS SazmanFamilyGir, \n";
                // BLDate is TarikhSodoor and saat joined by a space, without the varchar cast that
                // View_Almas applies to its time column.
                SQL += "         dbo.Barnameh.TarikhSodoor + N' ' + dbo.Barnameh.saat AS BLDate, dbo.Barnameh.HooshmandDriver1 AS Drv1NoKart, dbo.Barnameh.HooshmandDriver2 AS Drv2NoKart, dbo.Barnameh.HooshmandVasile AS VHLNoKart, \n";
                SQL += "         dbo.Barnameh.CodeMelliDriver1 AS Drv1Nation, dbo.Barnameh.CodeMelliDriver2 AS Drv2Nation, dbo.Barnameh.CodeCityGavahinameDriver1 AS Drv1livingCity, dbo.Barnameh.MobileDriver1 AS Drv1Tel, \n";
                SQL += "         dbo.Barnameh.CodeCityGavahinameDriver2 AS Drv2livingCity, dbo.Barnameh.MobileDriver2 AS Drv2Tel, dbo.Barnameh.PelakVasile, dbo.Barnameh.SerialVasile, dbo.Barnameh.MobileSend AS S_Mobile, \n";
                SQL += "         dbo.Barnameh.CodeBargir AS TruckType, dbo.Barnameh.TozihBarnameh AS BLDes, dbo.Barnameh.EbtalSystem AS IsCanceled, dbo.Barnameh.CodeRahgiriHavale AS WSTC, dbo.Barnameh.CodeRahgiriBarnameh AS Rahgiry, \n";
                SQL += "         dbo.Barnameh.PrintShode AS IsPrinted, dbo.Barnameh.KerayePaye AS Fare, dbo.Barnameh.MablaghBime AS Insu, dbo.Barnameh.HaghSazman AS Terminal, dbo.Barnameh.ArzeshafzoodeBime AS InsuTaxPlus, \n";
                SQL += "         dbo.Barnameh.HazineBargiri AS LoadCost, dbo.Barnameh.MeghdarKomisiomKham AS Comision, dbo.Barnameh.MaliatKomisiomKham AS TaxPlus, dbo.Barnameh.PishKeraye AS PreFare, dbo.Barnameh.KolKeraye AS TotalFare, \n";
                SQL += "         dbo.Barnameh.CodeBimeGarinternal AS BIMEHCOMPANY, dbo.Barnameh.ShomareGharardadBimegarinternal AS BIMEHNO , dbo.Barnameh_Girande.CodeMelli AS R_MelliNumber \n";

                // Both joins are INNER. A Barnameh with no Barnameh_Kala row or no
                // Barnameh_Girande row is left out. A bill with several goods or receiver rows
                // appears once for each combination; for example, 2 goods rows and 1 receiver give
                // 2 rows with the same BLNo.
                SQL += "FROM            dbo.Barnameh INNER JOIN \n";
                SQL += "         dbo.Barnameh_Kala ON dbo.Barnameh.ID = dbo.Barnameh_Kala.ParentID INNER JOIN \n";
                SQL += "         dbo.Barnameh_Girande ON dbo.Barnameh.ID = dbo.Barnameh_Girande.BarnamehID \n";
                
                SQL_BAHAEERUN(SQL, "HamlNaghl");
                //


            }//try
            catch (Exception err)
            {
                System.Windows.Forms.MessageBox.Show("Create_AlmasViews # " + err.Message);
            }
        }//Create_BahaeeViews


        //ایجاد ویوهای جدید در دیتابیس صفر
        private void Create_SAFERViews()
        {
            // Installs three procedures in CYVELIN: STP_Insert_BLFROMEBL,
            // STP_Insert_BLCalcRegFromOldCyvelin and STP_Insert_BLOwners. button1_Click runs this
            // method before the RMTO, EXCEL, ALMAS and BAHAEE passes, so these procedures exist
            // whenever those passes start.
            try
            {
                string SQL = "";


                //
                SQL = "";
                // The type list 'P' and 'PC' matches both T-SQL and CLR procedures of this name.
                SQL = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLFROMEBL]') AND type in (N'P', N'PC')) \n";
                SQL += "DROP PROCEDURE [dbo].[STP_Insert_BLFROMEBL] \n";
                SQL_SABARUN(SQL, "CYVELIN");

                SQL = "";
                // Inserts or updates the tbl_OrderVehicles row keyed by @ID. The parameters cover
                // the bill, its parties, drivers, vehicle, contract and customs data, and the
                // ISSend and DontSend flags are reset on every write.
                SQL = "CREATE PROCEDURE [dbo].[STP_Insert_BLFROMEBL] (@ID uniqueidentifier , \n";
                SQL += "   										  @BLDate nvarchar(50) , \n";
                SQL += "                                          @BLNumber numeric , \n";
                SQL += "										  @TONumber numeric , \n";
                SQL += "										  @BLSerial nvarchar(7) , \n";
                SQL += "										  @LadingTime nvarchar(50) , \n";
                SQL += "										  @Owner uniqueidentifier , \n";
                SQL += "                                          @Goods uniqueidentifier , \n";
                SQL += "                                          @Sender uniqueidentifier , \n";
                SQL += "                                          @Receiver uniqueidentifier , \n";
                SQL += "                                          @Driver1 numeric , \n";
                SQL += "                                          @Driver2 numeric , \n";
                SQL += "                                          @DriverNation1 varchar(10) , \n";
                SQL += "                                          @DriverNation2 varchar(10) , \n";
                SQL += "                                          @Vehicle numeric , \n";
                SQL += "                                          @TruckType numeric , \n";
                SQL += "                                          @BLDes nvarchar(255) , \n";
                SQL += "                                          @StorageType int , \n";
                SQL += "                                          @Plaque nvarchar(10) , \n";
                SQL += "                                          @PlaqueSeri nvarchar(2) , \n";
                SQL += "                                          @ContractID uniqueidentifier, \n";
                SQL += "                                          @FinanceProfile uniqueidentifier, \n";
                SQL += "                                          @ClientID uniqueidentifier , \n";
                SQL += "                                          @Auxiliary nvarchar(200) , \n";
                SQL += "                                          @CustomsDeclaration nvarchar(50) , \n";
                SQL += "                                          @CustomsDoc nvarchar(50) , \n";
                SQL += "                                          @ContainerNo nvarchar(50) , \n";
                SQL += "                                          @SealedNo nvarchar(50) , \n";
                SQL += "                                          @DriverCash bit , \n";
                SQL += "                                          @AfterRecieve bit , \n";
                SQL += "                                          @InDestination bit , \n";
                SQL += "                                          @IsCanceled bit , \n";
                SQL += "                                          @Rahgiry nvarchar(255) , \n";
                SQL += "                                          @WSTC nvarchar(255) , \n";
                SQL += "                                          @TechnicalExamManager nvarchar(255) , \n";
                SQL += "                                          @MainTC varchar(50)) AS \n";
                SQL += "	declare @CNT int \n";
                SQL += "	declare @CNTID int \n";
                SQL += "	declare @ERR_STR varchar(255) \n";
                SQL += "	declare @ERR bit \n";
                SQL += "	declare @TMPDATE PersianDateTime \n";
                SQL += "	declare @ISCPY numeric \n";
                SQL += "	SET @ERR_STR = '' \n";
                SQL += "	SET @ERR = 0 \n";
                SQL += "	SET @CNT = 0 \n";
                SQL += "	SET @CNTID = 0 \n";
                // An empty @LadingTime means no date, so @TMPDATE stays NULL and every date column
                // written from it becomes NULL. Any other text is converted to the PersianDateTime
                // type.
                SQL += "	IF (@LadingTime = '') \n";
                SQL += "		SET @TMPDATE = NULL \n";
                SQL += "	ELSE \n";
                SQL += "		SET @TMPDATE = CONVERT(PersianDateTime,@LadingTime) \n";
                SQL += "	SELECT    @CNT = COUNT(*) \n";
                SQL += "	FROM      tbl_GaveBL \n";
                SQL += "	WHERE     (@BLNumber >= BLIDStart) AND (@BLNumber <= BLIDEnd) AND (BLSeries = @BLSerial) \n";
                // @CNTID chooses between the paths below: 0 means no row with this ID exists yet,
                // so the procedure inserts; any other count means it updates.
                SQL += "	SELECT    @CNTID = COUNT(*) \n";
                SQL += "	FROM      tbl_OrderVehicles \n";
                SQL += "	WHERE     (ID = @ID) \n";
                // @ISCPY holds the existing row's BLNumber, with NULL read as 0, and selects which
                // update runs. When the row does not exist, the insert path is taken and @ISCPY is
                // not consulted.
                SQL += "	SELECT   @ISCPY = ISNULL(BLNumber,0) FROM tbl_OrderVehicles WHERE (ID = @ID) \n";

                SQL += " SET @CNT = 0 \n";
                // Empty inputs are normalised to NULL before anything is written: a Driver2 of 0,
                // a second driver national code of zero or one character, and a ContractID equal
                // to the empty GUID. A NULL DriverNation2 stays NULL, because LEN of NULL matches
                // neither test.
                SQL += " IF(@Driver2=0) SET @Driver2 = NULL  \n";
                SQL += " IF(LEN(@DriverNation2)=0 OR LEN(@DriverNation2)=1) SET @DriverNation2 = NULL  \n";
                SQL += " IF(@ContractID='00000000-0000-0000-0000-000000000000') SET @ContractID = NULL  \n";

                SQL += " SET @CNT = (SELECT COUNT(*) \n";
                SQL += " FROM   tbl_OrderVehicles \n";
                SQL += " WHERE  TONumber = @TONumber AND ID <> @ID) \n";

		        // Duplicate check: another row (a different ID) with the same BLNumber and
		        // BLSerial blocks the write.
		        SQL += "	SET @CNT = 0 \n";
                SQL += "	SET @CNT = (SELECT COUNT(*) \n";
                SQL += "				FROM   tbl_OrderVehicles \n";
                SQL += "				WHERE  BLNumber = @BLNumber AND BLSerial = @BLSerial AND ID <> @ID) \n";
                SQL += "	IF @CNT  <> 0 BEGIN \n";
                SQL += "		SET @ERR_STR = 'بارنامه مذکور وجود دارد دوباره سعی نمایید' \n";
                SQL += "		SET @ERR = 1 \n";
                SQL += "	END \n";
                SQL += "	IF @ERR = 1 \n";
                // Severity 16 aborts with the Persian message, and nothing is inserted or updated.
                // SqlClient reports an error of this severity to the caller as a SqlException.
                SQL += "		RAISERROR ( @ERR_STR, 16, 1) \n";
                SQL += "	ELSE \n";
                SQL += "	BEGIN \n";
                // On insert, TODate, BLDate, ArrivalApproximateDate and LadingTime all take
                // @TMPDATE, and ISSend and DontSend start at 0. TONumber is written only on this
                // path; neither update path changes it.
                SQL += "     IF (@CNTID = 0) \n";
                SQL += "			INSERT INTO tbl_OrderVehicles \n";
                SQL += "				(ID , TODate ,BLDate, ArrivalApproximateDate , TONumber , BLNumber, BLSerial , LadingTime , Owner, Goods, Sender, Receiver, Driver1, \n";
                SQL += "			     Driver2 , Vehicle, TruckType,  ClientID, BLDes, ContractID , FinanceProfile , IsCanceled , \n";
                SQL += "			     Auxiliary , CustomsDeclaration , CustomsDoc , ContainerNo , SealedNo , Rahgiry , \n";
                SQL += "			     DriverCash , AfterRecieve , InDestination , StorageType , Plaque , PlaqueSeri , WSTC , MainTC , ISSend , DontSend , DriverNation1 , DriverNation2 , TechnicalExamManager) \n";
                SQL += "			VALUES (@ID , @TMPDATE, @TMPDATE,@TMPDATE,@TONumber , @BLNumber, @BLSerial , \n";
                SQL += "					@TMPDATE , @Owner, @Goods, @Sender, @Receiver,  @Driver1,@Driver2,@Vehicle, @TruckType,  @ClientID, @BLDes, \n";
                SQL += "					@ContractID , @FinanceProfile , @IsCanceled , @Auxiliary , \n";
                SQL += "					@CustomsDeclaration , @CustomsDoc , @ContainerNo , @SealedNo , @Rahgiry , @DriverCash , @AfterRecieve , @InDestination , \n";
                SQL += "					@StorageType , @Plaque , @PlaqueSeri , @WSTC , @MainTC , 0 , 0 , @DriverNation1 , @DriverNation2 , @TechnicalExamManager) \n";
                SQL += "		ELSE \n";
                // An existing row whose BLNumber is above 0 has only its owner, sender, receiver,
                // truck type, description, contract, storage type and delivery flags refreshed.
                // Its number, serial, dates and finance profile are kept.
                SQL += "		    IF(@ISCPY >0) \n";
                SQL += "		    BEGIN \n";
                SQL += "			    UPDATE 	tbl_OrderVehicles \n";
                SQL += "			    SET 	Owner = @Owner , Sender = @Sender , Receiver = @Receiver , \n";
		        SQL += "			            TruckType = @TruckType , \n";
                SQL += "			            BLDes = @BLDes , ContractID = @ContractID , \n";
                SQL += "					    StorageType = @StorageType , \n";
                SQL += "					    AfterRecieve = @AfterRecieve , InDestination = @InDestination , ISSend = 0 , DontSend = 0 \n";
                SQL += "			    WHERE ID = @ID \n";
		        SQL += "         END \n";
                // An existing row without a BLNumber (NULL or 0) gets the full bill data. This
                // covers its dates, number, serial, finance profile, client, customs and container
                // fields, second driver, owner and MainTC.
                SQL += "         ELSE \n";
		        SQL += "         BEGIN \n";
		        SQL += "             UPDATE 	tbl_OrderVehicles \n";
                SQL += "             SET 	BLDate = @TMPDATE , ArrivalApproximateDate = @TMPDATE , BLNumber = @BLNumber , LadingTime = @TMPDATE , \n";
                SQL += "     		    	BLSerial = @BLSerial , FinanceProfile = @FinanceProfile , ContractID = @ContractID , \n";
                SQL += "     				ClientID = @ClientID , CustomsDeclaration = @CustomsDeclaration , CustomsDoc = @CustomsDoc , \n";
                SQL += "     				ContainerNo = @ContainerNo , SealedNo = @SealedNo , DriverNation1 = @DriverNation1 , DriverNation2 = @DriverNation2 , \n";
                SQL += "     				Driver2 = @Driver2 , BLDes =  @BLDes , Auxiliary = @Auxiliary , \n";
                SQL += "     		        TruckType = @TruckType , Owner = @Owner ,DriverCash = @DriverCash , \n";
                SQL += "     		        AfterRecieve = @AfterRecieve , InDestination = @InDestination , MainTC = @MainTC , ISSend = 0 , DontSend = 0 \n";
                SQL += "     	    WHERE ID = @ID \n";
                SQL += "         END \n";
                SQL += " END \n";
                SQL_SABARUN(SQL, "CYVELIN");
                //

                //
                SQL = "";
                SQL = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLCalcRegFromOldCyvelin]') AND type in (N'P', N'PC')) \n";
                SQL += "DROP PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] \n";
                SQL_SABARUN(SQL, "CYVELIN");

                SQL = "";
                // Resolves a finance factor ID for @MandatoryCode and passes it, with the amount,
                // to STP_Insert_BLCalcReg.
                SQL = "CREATE PROCEDURE [dbo].[STP_Insert_BLCalcRegFromOldCyvelin] ( @orderVehicleID uniqueidentifier , \n";
                SQL += "                                                          @MandatoryCode tinyint , \n";
                SQL += "															  @amount real) AS \n";
                SQL += "BEGIN \n";
                SQL += "		DECLARE @CNT INT \n";
                SQL += "		declare @FinanceProfile uniqueidentifier \n";
                SQL += "		declare @FinanceFactorID uniqueidentifier \n";
                // Codes 6, 9 and 10 map to fixed GUIDs. Any other code looks up the first finance
                // profile whose name contains the given text, then the first factor in that
                // profile with the same code. If nothing matches, @FinanceFactorID stays NULL and
                // is passed on as NULL.
                SQL += "		IF (@MandatoryCode = 6) \n";
                SQL += "			SET @FinanceFactorID = CONVERT(uniqueidentifier,'11111111-1111-1111-1111-111111111111') \n";
                SQL += "		ELSE \n";
                SQL += "		IF (@MandatoryCode = 9) \n";
                SQL += "			SET @FinanceFactorID = CONVERT(uniqueidentifier,'22222222-2222-2222-2222-222222222222') \n";
                SQL += "		ELSE \n";
                SQL += "		IF (@MandatoryCode = 10) \n";
                SQL += "			SET @FinanceFactorID = CONVERT(uniqueidentifier,'33333333-3333-3333-3333-333333333333') \n";
                SQL += "		ELSE BEGIN \n";
                SQL += "			SELECT  TOP 1 @FinanceProfile = ID \n";
                SQL += "			FROM     tbl_FinanceProfiles \n";
                SQL += "			WHERE     (FainanceProfileName LIKE N'%ضرایب مالی%') \n";
                SQL += "			SELECT  TOP 1 @FinanceFactorID = ID \n";
                SQL += "			FROM     tbl_FinanceFactors \n";
                SQL += "			WHERE     (ProfileID = @FinanceProfile) AND (MandatoryCode = @MandatoryCode) \n";
                SQL += "		END \n";
                // SQL Server resolves a called procedure's name when this procedure runs, not when
                // it is created. So STP_Insert_BLCalcReg only has to exist at execution time, not
                // when this CREATE batch is sent.
                SQL += "		EXEC STP_Insert_BLCalcReg @orderVehicleID , @FinanceFactorID , @amount \n";
                SQL += "END \n";
                SQL_SABARUN(SQL, "CYVELIN");
                //

                //
                SQL = "";
                // Same definition as the STP_Insert_BLOwners batch in Create_AlmasViews. Whichever
                // method runs last leaves its copy in CYVELIN, and the two copies are identical.
                SQL += "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[STP_Insert_BLOwners]') AND type in (N'P', N'PC')) \n";
                SQL += "DROP PROCEDURE [dbo].[STP_Insert_BLOwners] \n";
                SQL_SABARUN(SQL, "CYVELIN");

                SQL = "";
                SQL += "CREATE PROCEDURE [dbo].[STP_Insert_BLOwners] ( @ID uniqueidentifier , @PreName nvarchar (50) , \n";
                SQL += "										 @Name nvarchar (50) , \n";
                SQL += "									     @Family nvarchar (70) , \n";
                SQL += "										 @Nation nvarchar(11)  , \n";
                SQL += "										 @Tel nvarchar(50) , \n";
                SQL += "										 @Fax nvarchar(50) , \n";
                SQL += "										 @Mobile nvarchar(50)  , \n";
                SQL += "										 @Address nvarchar(255) , \n";
                SQL += "										 @State nvarchar(50) , \n";
                SQL += "										 @PostalCode nvarchar(10)) WITH ENCRYPTION AS \n";
                SQL += "	    declare @NewID uniqueidentifier \n";
                SQL += "		declare @NationCNT int \n";
                SQL += "		declare @NameCNT int \n";
                SQL += "		declare @ERR_STR varchar(255) \n";
                SQL += "		declare @ERR bit \n";
                SQL += "		SET @ERR_STR = '' \n";
                SQL += "		SET @ERR = 0 \n";
                SQL += "		SET @NameCNT = (SELECT     COUNT(*) AS CNT \n";
                SQL += "			            FROM         tbl_Owners \n";
                SQL += "			            WHERE     (PreName = @PreName) AND (Name = @Name) AND (Family = @Family)) \n";
                SQL += "		IF (@NameCNT = 0) \n";
                SQL += "		BEGIN \n";
                SQL += "			INSERT INTO tbl_Owners \n";
                SQL += "	     	   (PreName , Name , Family , Nation , Tel	, Fax	, Mobile	, Address	, State	, PostalCode) \n";
                SQL += "			VALUES     (@PreName, @Name, @Family, @Nation, @Tel	, @Fax	, @Mobile	, @Address	, @State , @PostalCode) \n";
                SQL += "		END \n";
                SQL += "		SELECT  @NewID = ID \n";
                SQL += "	    FROM    tbl_Owners \n";
                SQL += "		WHERE   (PreName = @PreName) AND (Name = @Name) AND (Family = @Family) \n";
                SQL += "        UPDATE tbl_OrderVehicles SET Owner = @NewID WHERE Owner = @ID ";
                SQL_SABARUN(SQL, "CYVELIN");
                //


            }//try
            catch (Exception err)
            {
                // As in the other builders, an error stops the remaining batches of this method.
                // The caller in button1_Click still attaches and starts the worker.
                System.Windows.Forms.MessageBox.Show("Create_SAFERViews # " + err.Message);
            }
        }//Create_SAFERViews


        //
        public void SQL_RUN(string SQL)
        {
            // Runs one text batch against the connection Init_ConnectionCyvelin builds for
            // "amirkabir2a" and discards any result sets. Errors are shown and swallowed, so the
            // caller cannot tell whether the batch ran.
            try
            {
                using (SqlConnection SqlConn = new SqlConnection(Init_ConnectionCyvelin("amirkabir2a")))
                {
                    SqlConn.Open();
                    using (SqlCommand SqlCmd = SqlConn.CreateCommand())
                    {
                        SqlCmd.CommandType = System.Data.CommandType.Text;
                        SqlCmd.CommandText = SQL;
                        // A timeout of 0 lets a long batch run without a client-side time limit.
                        SqlCmd.CommandTimeout = 0;
                        SqlCmd.ExecuteNonQuery();
                    }
                    SqlConn.Close();
                }
            }
            catch (Exception ERR)
            {
                System.Windows.Forms.MessageBox.Show("SQL_RUN # " + ERR.Message);
            }
        }
    }//class
}//namespace
