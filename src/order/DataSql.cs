/*
 * Builds SQL Server query text for the Brims database as plain strings, which the order classes
 * pass to their own ODBC or data helpers to execute. Every caller-supplied text value except the
 * timestamp in the upsert goes through Esc, which doubles single quotes so that a value such as
 * O'Neil becomes O''Neil inside its literal. Most lookups find an asset by pin or by phone number,
 * then reach customer-scoped tables through the asset's department. The class holds no state, so
 * one instance can build any number of statements.
 */
using System;
using System.Web;
using System.Security.Cryptography;

namespace WcfFrimsLibrary.order
{
    public class DataSql
    {
        /// <summary>
        /// Builds a single batch for one (ordId, name) pair. It updates the row when the pair
        /// already exists and inserts one otherwise, so uploading the same pair again replaces
        /// OESD_Data and OESD_Date instead of adding a row. cid is written only on insert. strDt is
        /// placed in its literal exactly as given.
        /// </summary>
        public String GetInsertExtrSvcSql(String ordId, String name, String data, String strDt, String cid)
        {
            return "IF EXISTS (SELECT * FROM Brims.dbo.OrdExtraServicesData WHERE OD_ID='" + Esc(ordId) + "' AND OESI_ID='" + Esc(name) + "') UPDATE Brims.dbo.OrdExtraServicesData " +
                "SET OESD_Data='" + Esc(data) + "', OESD_Date='" + strDt +  "' WHERE OD_ID='" + Esc(ordId) + "' AND OESI_ID='" + Esc(name) + "' ELSE INSERT INTO Brims.dbo.OrdExtraServicesData " +
                "(OD_ID, OESI_ID, OESD_Data, OESD_Date, Cust_ID) VALUES ('" + Esc(ordId) + "', '" + Esc(name) + "', '" + Esc(data) + "', '" + strDt + "', '" + Esc(cid) + "')";
        }

        public String GetDeviceInfoSql(String pin)
        {
            // Both joins are LEFT joins, so an asset whose department or customer row is missing
            // still comes back, with null customer columns.
            return "SELECT C.Cust_ID, C.Cust_Name, C.Cust_Pro_Len, A.Asset_ID, A.Asset_BBID FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B " +
                "ON A.Dept_ID=B.Dept_ID LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID WHERE A.Asset_Pin='" + Esc(pin) + "'";
        }

        public String GetOrdExtraSvcItemSql(String pin)
        {
            // The inner joins return rows only when the asset's department belongs to a customer
            // that has item rows. Results are ordered by OESI_ID.
            return "SELECT C.OESI_ID,C.OESI_Name,C.OESI_Name_Fr,C.OESI_Type,C.OESI_AddDay,C.OESI_Note,C.Cust_ID,C.OESI_Item,C.OESI_Unit FROM Brims.dbo.Asset AS A" +
                " JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID JOIN Brims.dbo.OrdExtraServicesItem AS C ON B.Cust_ID=C.Cust_ID WHERE A.Asset_Pin='" + Esc(pin) + "' ORDER BY OESI_ID";
        }

        public String GetMockupExtraSvcItemSql(String cellno)
        {
            String tmpCellNo0 = cellno;
            String tmpCellNo1 = cellno;
            // Builds two phone variants so that numbers stored with or without a leading country
            // digit both match. For example, "5145550123" also tries "15145550123", and
            // "15145550123" also tries "5145550123". With any other length, both variants are the
            // same. A null cellno throws here, at Length.
            if (cellno.Length == 10)
            {
                tmpCellNo1 = "1" + cellno;
            }
            else if (cellno.Length == 11)
            {
                tmpCellNo0 = cellno.Substring(1);
            }

            return "SELECT C.OESI_ID,C.OESI_Name,C.OESI_Name_Fr,C.OESI_Type,C.OESI_AddDay,C.OESI_Note,C.Cust_ID,C.OESI_Item,C.OESI_Unit FROM Brims.dbo.Asset AS A" +
                " JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID JOIN Brims.dbo.OrdExtraServicesItem AS C ON B.Cust_ID=C.Cust_ID WHERE (Asset_Phone='" + Esc(tmpCellNo0) + "' OR Asset_Phone='"
                + Esc(tmpCellNo1) + "')";
        }

        public String GetDailyLogTypeSql(String pin)
        {
            return "SELECT C.DLT_ID,C.DLT_Name,C.DLT_Name_Fr,C.DLT_Status,C.DLT_Note,C.Cust_ID FROM Brims.dbo.Asset AS A" +
                " JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID JOIN Brims.dbo.DailyLog_Type AS C ON B.Cust_ID=C.Cust_ID WHERE A.Asset_Pin='" + Esc(pin) + "'";
        }

        public String GetOrdSubmitItemSql(String pin)
        {
            // The WHERE on B.Asset_Pin drops rows with no matching asset, so only items for the
            // pin's department are returned, grouped by order type and then by sequence number.
            return "SELECT A.OSI_ID,A.OSI_Tag,A.OSI_DisplayName,A.OSI_OrderType, A.OSI_DisplayValue,A.OSI_SeqNo,A.OSI_Mandatory,A.OSI_ItemType,A.OSI_ItemList " +
              "FROM Brims.dbo.OrderSubmitItem AS A LEFT JOIN Brims.dbo.Asset AS B ON A.Dept_ID=B.Dept_ID WHERE B.Asset_Pin='" + Esc(pin) + "' ORDER BY OSI_OrderType,OSI_SeqNo ";
        }

        public String GetParaObjSql(String cellno)
        {
            String tmpCellNo0 = cellno; //检查 CellNo的前十位
            String tmpCellNo1 = cellno; //检查CellNo 加 1 再检查
            // Uses the same 10/11-digit normalization as GetMockupExtraSvcItemSql.
            if(cellno.Length == 10)
            {
                tmpCellNo1 = "1" + cellno;
            } else if(cellno.Length == 11)
            {
                tmpCellNo0 = cellno.Substring(1);
            }

            return "SELECT PM_GPSSendTime,PM_GPSCaptureTime,PM_Push_Service,PM_SendDataWithGPS,PM_History_Ord,PM_History_Msg,PM_History_Log,PM_Pic_Num,PM_OrdUp_Mth,PM_OrdScanCube,PM_OrdScanCubeData" +
                " FROM Brims.dbo.Parameter AS A" +
                " LEFT JOIN Brims.dbo.Asset AS B ON A.Dept_ID=B.Dept_ID WHERE (B.Asset_Phone='" + Esc(tmpCellNo0) + "' OR B.Asset_Phone='" + Esc(tmpCellNo1) + "')";
        }

        private static String Esc(String value)
        {
            // A null value stays null. When it is concatenated into the SQL, C# turns it into an
            // empty string, so the literal becomes ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
