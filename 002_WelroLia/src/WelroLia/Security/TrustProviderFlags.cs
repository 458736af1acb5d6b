/*
 * Defines option bits, each a distinct power of two from 0x1 to 0x800, so members can be OR-ed
 * together; 0x8 has no member.
 */
namespace WelroLia.Security
{
    internal enum TrustProviderFlags : int
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,	
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }
}
