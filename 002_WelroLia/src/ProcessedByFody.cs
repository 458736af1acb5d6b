/// <summary>
/// Holds the Fody and Costura version strings as compile-time constants.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "2.1.0";
    internal const string Costura = "1.6.2.0";
}
