/*
 * Defines the integer return codes that the data-access layer gives callers: 0 for success, -1 for
 * a general failure, and 1 through 13 for specific database conditions. The exception mappers
 * translate provider error numbers into these codes.
 */
namespace LANBENEX.Framework.Core
{
    internal class CommonData
    {
        public struct DbReturnCode
        {
            // Error System
            public const int Failed = -1;
            public const int Succeed = 0;

            // MySql Error
            public const int AccessDenied = 1;
            public const int InvalidHost = 2;
            public const int InvalidDatabase = 3;
            public const int LostConnection = 4;
            public const int DuplicateKey = 5;
            public const int ForgeignKeyNotExist = 6;
            public const int ForeignKeyViolation = 7;
            public const int DataNotFound = 8;
            public const int ExceptionOccured = 9;
            public const int DeadlockFound = 10;
            public const int LockWaitTimeoutExceeded = 11;
            public const int ConcurrencyViolation = 12;
            public const int DataIsUsing = 13;
        }
    }
}
