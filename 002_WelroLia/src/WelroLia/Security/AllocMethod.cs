/*
 * Names two unmanaged allocation methods: HGlobal as 0 and CoTaskMem as 1.
 */
namespace WelroLia.Security
{
    // ReSharper disable InconsistentNaming

    internal enum AllocMethod : int
    {
        HGlobal = 0,
        CoTaskMem = 1,
    }
}
