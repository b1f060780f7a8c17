/*
 * Action names for local HTTP requests, all database operations: queries, non-query, scalar and
 * DML execution, table creation, and table filling from JSON or JSON URLs with Encrypt and batch
 * variants. Each value equals its member name and the same-named constant in
 * CefProcessMessageNames.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public class LocalHttpRequestActions
    {
        public const string DatabaseQueryJson = "DatabaseQueryJson";

        public const string DatabaseQueryJsons = "DatabaseQueryJsons";
        
        public const string DatabaseExecuteNonQuery = "DatabaseExecuteNonQuery";

        public const string DatabaseExecuteScalar = "DatabaseExecuteScalar";
        
        public const string DatabaseExecuteDML = "DatabaseExecuteDML";
        
        public const string DatabaseCreateTableIfNotExists = "DatabaseCreateTableIfNotExists";
        
        public const string DatabaseFillTableWithJson = "DatabaseFillTableWithJson";

        public const string DatabaseFillTableWithJsonUrl = "DatabaseFillTableWithJsonUrl";

        public const string DatabaseFillTableWithJsonUrlEncrypt = "DatabaseFillTableWithJsonUrlEncrypt";

        public const string DatabaseFillTableWithBatchJsonUrlEncrypt = "DatabaseFillTableWithBatchJsonUrlEncrypt";
    }
}
