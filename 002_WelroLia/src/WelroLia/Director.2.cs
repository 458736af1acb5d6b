/*
 * Fills in a test group's displayed name by looking up its invariant name, next to a nested class
 * that holds a two-level string table and a localization context.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Interfaces;
using ToolFrameworkPackage;


namespace WelroLia
{
    public partial class Director : BaseDirector, ISureCheckDirector, IDirector
    {

        private partial class LocalizedContent
        {
            Dictionary<string, Dictionary<string, string>> content;
            private ILocalizeContext Localize { get; set; }
        }


        #region Private Methods

        void es(IToolGroup g)
        {
            // Each call overwrites any earlier LocalizedName with the lookup result.
            g.LocalizedName = GetLocalizedString(g.InvariantName);
        }

        #endregion
    }

}
