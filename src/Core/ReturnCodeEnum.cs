/*
 * Lists the integer result codes that the data-access methods return as plain ints, where zero
 * means success and each other value names one failure kind.
 */
namespace LANBENEX.Framework.Core
{
    public enum ReturnCodeEnum
    {
        Success = 0,
        AccessDenied = 1,
        DuplicateKey = 2,
        ForgeignKeyNotExist = 3,
        ForeignKeyViolation = 4,
        InvalidDatabase = 5,
        InvalidHost = 6,
        LostConnection = 7,
        LockWaitTimeoutExceeded = 8,
        DeadlockFound = 9,

        ExceptionOccured = 10,
        DataNotFound = 11,
        ConcurrencyViolation = 12,
        /// <summary>
        /// DeleteData returns this, without deleting, when the usage check counts at least one
        /// record in another table that uses the ones being deleted.
        /// </summary>
        DocumentCannotDelete = 13,

    }
}
