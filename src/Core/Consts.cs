/*
 * Named error-number constants for the two database servers, one class per server, so an error
 * number can be compared with a name instead of a literal.
 */
namespace LANBENEX.Framework.Core
{
  internal class MsSqlErrorNumber
  {
    public const int InvalidHost = 53;
    public const int InvalidDatabase = 4060;
    public const int AccessDenied = 18456;
    public const int LostConnection = 10054;
    public const int IsCloseConnection = -1;
    public const int DuplicateKey = 2601;
    public const int ForgeignKeyViolation = 547;
    public const int TimeOut = -2;
  }
  /// <summary>
  /// Names repeat across the two classes but every value differs, so the class used must match the
  /// server in use.
  /// </summary>
  internal class MySqlErrorNumber
  {
    public const int InvalidHost = 2005;
    public const int InvalidDatabase = 1049;
    public const int AccessDenied = 1045;
    public const int LostConnection = 1042;
    public const int DuplicateKey = 1062;
    public const int ForgeignKeyNotExist = 1452;
    public const int ForgeignKeyViolation = 1451;
    public const int DeadlockFound = 1213;
    public const int LockWaitTimeoutExceeded = 1205;
  }
}
