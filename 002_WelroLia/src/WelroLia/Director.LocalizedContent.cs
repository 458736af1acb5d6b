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

            /// <summary>Reads the text of every language from the embedded Localization.json.</summary>
            public LocalizedContent(ILocalizeContext localize)
            {
                Localize = localize;
                using (var stream = typeof(Director).Assembly.GetManifestResourceStream("WelroLia.Localization.json"))
                using (var reader = new System.IO.StreamReader(stream))
                {
                    content = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
                }
            }
        }


        #region Private Methods

        void SetLocalizedName(IToolGroup g)
        {
            // Each call overwrites any earlier LocalizedName with the lookup result.
            g.LocalizedName = GetLocalizedString(g.InvariantName);
        }

        #endregion
    }

}
