/*
 * Numbering starts at 1, so NoUI is 2, NoBad is 3 and NoGood is 4; no member has the value zero.
 */
namespace WelroLia.Security
{
    internal enum UiChoice : int
    {
        /// <summary>Display all UI.</summary>
        All = 1,

        /// <summary>No UI.</summary>
        NoUI,

        /// <summary>Show only errors.</summary>
        NoBad,

        /// <summary>Show only warnings and errors.</summary>
        NoGood
    }
}
