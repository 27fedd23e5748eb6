/*
 * Part of the main window class that holds the record types used while copying data between
 * sources, an enum that picks the active source, and a few helpers. The radio-button handlers call
 * DisableAllBTN and then set CURRENTSTATE to a REPSTATE value. The file-pick handlers store the
 * chosen .xls path in ExclePath. Convert_Gr_Sh formats dates in the Persian calendar, and
 * GetFieldData reads one value through the CYVELIN connection. ResetPerosnCyvelin marks every
 * person profile and address inactive.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace DataReplication
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each member has an explicit number, so its int value stays the same even if the members
        /// are reordered.
        /// </summary>
        public enum REPSTATE : int
        {
            CYVELIN = 0,
            SABAPATH = 1,
            SABABACK = 2,
            EBL = 3,
            RMTO = 4,
            ALMAS = 5,
            EBLBACK = 6,
            BAHAEE = 7,
            EXCEL = 8
        }
        /// <summary>
        /// Static, so one value is shared by every MainWindow instance; it starts false.
        /// </summary>
        public static bool IsWinUser = false;

        private class PersonInfo
        {
            public int Code;
            public string PreName = "";
            public string Name = "";
            public string Family = "";
            public string Nation = "";
            public bool Law = false;
            public int City = 0;
            public string Address = "";
            public string PostalCode = "";
            public string Tels = "";
            public string Fax = "";
            public string Mobile = "";
            public string Repository = "";
        }

        private class OwnerInfo
        {
            public Guid ID = Guid.Empty;
            public string Nation = "";
            public string PreName = "";
            public string Name = "";
            public string Family = "";
            public string Mobile = "";
            public string Tel = "";
            public string Fax = "";
            public string Address = "";
            public string State = "";
            public string PostalCode = "";
            public string Company_Code = "";
        }

        private class BLGood
        {
            /// <summary>
            /// Each new instance gets its own fresh identifier when it is created, while the linked
            /// order, document and contract ids stay Guid.Empty until they are assigned.
            /// </summary>
            public Guid ID = Guid.NewGuid();
            public string Goods = "";
            public string GoodCaption = "";
            public string Unit = "";
            public string Weight = "";
            public string LoadCount = "";
            public string GoodValue = "";
            public bool Igneous = false;
            public bool Traffic = false;
            public bool TypeTraffic = false;
            public bool Dangerous = false;
            public string EmptyBascule = "";
            public string FullBascule = "";
            public string NetWeight = "";
            public Guid OrderCode = Guid.Empty;
            public Guid DocNumber = Guid.Empty;
            public Guid ContractID = Guid.Empty;
        }

        private class BL
        {
            /// <summary>
            /// As in BLGood, the identifier is generated at construction, so two BL objects never
            /// start with the same ID.
            /// </summary>
            public Guid ID = Guid.NewGuid();
            /// <summary>
            /// The date and time fields are typed object and start as an empty string, so they can
            /// hold either a string or any other value assigned later.
            /// </summary>
            public object BLDate = "";
            public object TODate = "";
            public int BLNumber = 0;
            public int TONumber = 0;
            public string BLSerial = "";
            public object LadingTime = "";
            public object ArrivalApproximateDate = "";
            public Guid Owner = Guid.Empty;
            public Guid Goods = Guid.Empty;
            public Guid Sender = Guid.Empty;
            public Guid Receiver = Guid.Empty;
            public string Driver1 = "";
            public string Driver2 = "";
            public string DriverNation1 = "";
            public string DriverNation2 = "";
            public string Vehicle = "";
            public string TruckType = "";
            public string BLDes = "";
            public Guid OrderCode = Guid.Empty;
            public Guid DocNumber = Guid.Empty;
            /// <summary>
            /// Typed object here, unlike the Guid-typed ContractID in BLGood, though it also starts
            /// as Guid.Empty.
            /// </summary>
            public object ContractID = Guid.Empty;
            public Guid FinanceProfile = Guid.Empty;
            public Guid ClientID = Guid.Empty;
            public string Auxiliary = "";
            public string CustomsDeclaration = "";
            public string CustomsDoc = "";
            public string ContainerNo = "";
            public string SealedNo = "";
            public bool DriverCash = false;
            public bool IsCanceledTO = false;
            public bool IsPrinted = false;
            public bool IsCanceled = false;
            public string MainTC = "";
            public int StorageType = 0;
            public int OrderState = 0;
            /// <summary>
            /// These two fields default to the string "0" rather than to an empty string like the
            /// other text fields.
            /// </summary>
            public string WSTC = "0";
            public string Rahgiry = "0";
            public string Plaque = "";
            public string PlaqueSeri = "";
            public string TechnicalExamManager = "";
        }

        /// <summary>
        /// Holds a fixed integer code for each charge; the codes run from 1 to 17, and no field has
        /// the value 10.
        /// </summary>
        private class NewCyvelinFinanceID
        {
            public int Fare = 1;
            public int Comision = 2;
            public int Terminal = 3;
            public int Insu = 4;
            public int TaxPlus = 5;
            public int TotalFare = 6;
            public int Bascule = 7;
            public int LoadCost = 8;
            public int UnLoadCost = 9;
            public int Bills = 11;
            public int PreFare = 12;
            public int DrvFare = 13;
            public int DrvRem = 14;
            public int MinFare = 15;
            public int OverWeightFare = 16;
            public int InsuTaxPlus = 17;
        }

        /// <summary>
        /// Holds the charge amounts, all starting at zero, with names that mostly match the code
        /// fields in NewCyvelinFinanceID; Terminal and TaxPlus are double so they can carry
        /// fractions, and the rest are int.
        /// </summary>
        private class NewCyvelinFinance
        {
            public int Fare = 0;
            public int Comision = 0;
            public double Terminal = 0;
            public int Insu = 0;
            public double TaxPlus = 0;
            public int Bascule = 0;
            public int LoadCost = 0;
            public int UNLoadCost = 0;
            public int Biils = 0;
            public int MinFare = 0;
            public int OverWeightFare = 0;
            public int InsuTaxPlus = 0;
            public int TotalFare = 0;
            public int PreFare = 0;
            public int DrvFare = 0;
            public int DrvRem = 0;
        }

        private class Driver
        {
            public string Name = "";
            public string Fam = "";
            public string nationCode = "";
            public string livingCity = "";
            public string driverTel = "";
            public string address = "";
        }

        private class InsuInfo
        {
            public string ContractNo = "";
            public int InsuranceCoName = 0;
        }

        private class Vehicle
        {
            public string Plaque = "";
            public string PlaqueSeri = "";
            public string DamTC = "";
        }

        /// <summary>
        /// Formats the date as year/month/day in the Persian calendar, with month and day padded to
        /// two digits and the year left unpadded, so Persian year 1400, month 3, day 5 becomes
        /// "1400/03/05". If PersianCalendar rejects the date, for example one before its supported
        /// range, today's date is returned instead.
        /// </summary>
        private static string Convert_Gr_Sh(DateTime GR)
        {
            PersianCalendar d1 = new PersianCalendar();
            string ret, strMounth, strDay;
            string strYear = "";
            try
            {
                strMounth = d1.GetMonth(GR).ToString("00");
                strDay = d1.GetDayOfMonth(GR).ToString("00");
                strYear = d1.GetYear(GR).ToString();
                ret = strYear + "/" + strMounth + "/" + strDay;
            }
            catch
            {
                strMounth = d1.GetMonth(DateTime.Now).ToString("00");
                strDay = d1.GetDayOfMonth(DateTime.Now).ToString("00");
                strYear = d1.GetYear(DateTime.Now).ToString();
                ret = strYear + "/" + strMounth + "/" + strDay;
            }

            return ret;
        }

        /// <summary>
        /// Opens a new CYVELIN connection on every call and returns FieldName from the first row
        /// only. It returns null when the query yields no rows, or when anything throws, such as a
        /// FieldName missing from the result; in that case the error is shown in a message box. A
        /// database NULL comes back as DBNull.Value, not null.
        /// </summary>
        private object GetFieldData(string FieldName, string SQL)
        {
            object ret = null;

            try
            {
                using (SqlConnection cn = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand(SQL, cn))
                    {
                        // Zero removes the time limit, so a slow query blocks the caller until it
                        // completes.
                        cmd.CommandTimeout = 0;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // The loop assigns the same first-row value once per result column, so
                            // the result is simply that one field.
                            if (reader.Read())
                                foreach (DataRow dr in reader.GetSchemaTable().Rows)
                                {
                                    ret = reader[FieldName];
                                }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return ret;
        }
        /// <summary>
        /// Swaps the first two slash-separated parts: "12/34" becomes "34/12". Any parts after the
        /// second are dropped, and a string without a slash throws IndexOutOfRangeException.
        /// </summary>
        public string Reverse(string source)
        {
            string[] arrStr = source.Split('/');
            return arrStr[1] + "/" + arrStr[0];
        }
        /// <summary>
        /// Unlike the Excel option, this handler turns no button back on after DisableAllBTN.
        /// </summary>
        private void rbBahaee_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.BAHAEE;

        }

        private void rbExcel_Checked(object sender, RoutedEventArgs e)
        {
            DisableAllBTN();
            CURRENTSTATE = REPSTATE.EXCEL;
            // After the general disable, only the Excel file button is turned on.
            btnGetExcelk.IsEnabled = true;
        }

        /// <summary>
        /// Shows a single-file Windows Forms dialog limited to .xls files. ExclePath changes only
        /// when the user presses OK, so cancelling keeps the previous path.
        /// </summary>
        private void btnGetExcelk_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "All Files (*.xls)|*.xls";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExclePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Writes the same ExclePath field as the Excel button, so whichever file was picked last
        /// is the one kept.
        /// </summary>
        private void btnGetRMTO_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "All Files (*.xls)|*.xls";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExclePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Both UPDATE statements have no WHERE clause, so every row in tbl_PersonProfiles and
        /// tbl_Address ends up with IsActive = 0. They run one after the other without a
        /// transaction, so if the second fails, the first stays applied; the error is then shown
        /// with a "Restore_DB # " prefix.
        /// </summary>
        public void ResetPerosnCyvelin()
        {
            try
            {
                using (SqlConnection cnSource = new SqlConnection(Init_Connection("CYVELIN")))
                {
                    cnSource.Open();
                    using (SqlCommand cmdSource = cnSource.CreateCommand())
                    {
                        string SQL = "UPDATE tbl_PersonProfiles SET IsActive = 0 ";
                        cmdSource.CommandText = SQL;
                        cmdSource.CommandTimeout = 0;
                        cmdSource.CommandType = CommandType.Text;
                        cmdSource.ExecuteNonQuery();
                        // The same command is reused, so the zero timeout and text command type
                        // set above still apply to this second statement.
                        SQL = "UPDATE tbl_Address SET IsActive = 0 ";
                        cmdSource.CommandText = SQL;
                        cmdSource.ExecuteNonQuery();

                    }
                    cnSource.Close();
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Restore_DB # " + ex.Message);
            }
        }
    }
}
