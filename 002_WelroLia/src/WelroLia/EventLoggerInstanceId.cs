/*
 * The event ids the program writes to its event log.
 */
namespace WelroLia
{
    public enum EventLoggerInstanceId : long
    {
        Started = 100,
        BadCommandLine = 101,
        AdministratorPrivilegesRequired = 102,
        SystemNotSupported = 103,
        IE11Required = 104,
        Security = 105,
        WebServerTimeout = 106,
        UnknownTest = 107,
        CannotExecuteTest = 108,
        TestResult = 109,
        MissingHistoryRecord = 110,
        OcfUserAgreed = 111,
        OcfUserDisagreed = 112,
        PrivacyStatementAccepted = 113,
        PrivacyStatementDeclined = 114
    }
}
