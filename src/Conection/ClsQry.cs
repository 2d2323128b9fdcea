/*
 * Holds the three-part names, in database velvevanDB and schema dbo, of the stored procedures the
 * controllers run, with one public static string per procedure. Controllers pass a field to
 * ClsConection, either as command text through ExecuteDataTable or as a stored procedure with
 * parameters through ExecuteCommand. The fields are static but not readonly, so reassigning one
 * changes which procedure every later call runs.
 */
using System.Web;

namespace API_PRILAZA.Conection
{
    public static class ClsQry
    {
        /// <summary>
        /// The field name usually mirrors the procedure name after its SP_ prefix, though casing
        /// and spelling sometimes differ.
        /// </summary>
        public static string SetOrdenOnLocation = @"velvevanDB.dbo.SP_setOrdenOnLocation";
        public static string SetCreateOrder = @"velvevanDB.dbo.SP_setCreateOrder";
        public static string GetOrder = @"velvevanDB.dbo.SP_getOrder";
        public static string GetEmployedData = @"velvevanDB.dbo.SP_GetEmployedData";
        public static string SetEmployee = @"velvevanDB.dbo.SP_SetEmployee";
        public static string SetClient = @"velvevanDB.dbo.SP_setClient";
        public static string GetCteBusinessData = @"velvevanDB.dbo.SP_GetCteBusinessData";
        public static string SetClientChangeStatus = @"velvevanDB.dbo.SP_setClientChangeStatus";
        public static string SetClientMediaMedia  = @"velvevanDB.dbo.SP_setClientMediaMedia";
        public static string GetAllCtesBusiness = @"velvevanDB.dbo.SP_getAllCtesBusiness";
        public static string GetCteBusinessDataByID = @"velvevanDB.dbo.SP_GetCteBusinessDataByID";
        /// <summary>
        /// Used by CategoryController.GetCategoryByBusiness; the field name lacks the All that
        /// appears in the procedure name.
        /// </summary>
        public static string GetCategoryByBusiness = @"velvevanDB.dbo.SP_getAllCategoryByBusiness";
        /// <summary>
        /// Run by CategoryController.SetAddCategory, which expects a RESPONSESQL column in the
        /// first returned row.
        /// </summary>
        public static string SetAddCategory = @"velvevanDB.dbo.SP_setAddCategory";
        public static string GetProductListByBusinees = @"velvevanDB.dbo.SP_getProductListByBusinees";
        public static string SetProductoAddInventory = @"velvevanDB.dbo.SP_setProductoAddInventory";
        public static string GetLocationOnBussinessByID = @"velvevanDB.dbo.SP_getLocationOnBussinessByID";
        public static string GetOrderLocationDetail = @"velvevanDB.dbo.SP_getOrderLocationDetail";
        public static string GetLocationOnBussiness = @"velvevanDB.dbo.SP_getLocationOnBussiness";
        public static string SetLocatioStatus = @"velvevanDB.dbo.SP_setLocatioStatus";
        public static string SetNewLocationType = @"velvevanDB.dbo.SP_setNewLocationType";
        /// <summary>
        /// The procedure is spelled Bussines here, unlike the field name, so search by the
        /// procedure name when tracing it in the database.
        /// </summary>
        public static string SetLocationOnBusiness = @"velvevanDB.dbo.SP_setLocationOnBussines";
        public static string SetCreateMenu = @"velvevanDB.dbo.SP_setCreateMenu";
        public static string GetPaymentsType = @"velvevanDB.dbo.SP_getPaymentsType";
        public static string SetPaymentByCliet = @"velvevanDB.dbo.SP_SetPaymentByCliet";
        public static string GetPaymentByCliet = @"velvevanDB.dbo.SP_GetPaymentByCliet";
        public static string GetPaymentByClietByBusiness = @"velvevanDB.dbo.SP_GetPaymentByClietByBusiness";
        public static string SetAddCardClient = @"velvevanDB.dbo.SP_SetAddCardClient";
        /// <summary>
        /// Run as plain command text by CatalogController.GetGenere, with no parameters.
        /// </summary>
        public static string GetGenereSex = @"velvevanDB.dbo.SP_GetGenereSex";
        public static string GetProvider = @"velvevanDB.dbo.SP_GetProvider";
        public static string SetProvider = @"velvevanDB.dbo.SP_SetProvider";
        /// <summary>
        /// Run as plain command text by CatalogController.GetFamily.
        /// </summary>
        public static string GetFamily = @"velvevanDB.dbo.SP_getFamily";
        public static string SetFamily = @"velvevanDB.dbo.SP_setFamily";
    }
}
