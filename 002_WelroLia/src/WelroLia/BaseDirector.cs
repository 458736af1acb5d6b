/*
 * Abstract base that supplies localized strings to derived directors through ILocalizer.
 */
using Interfaces;
using System.Windows;

namespace WelroLia
{
    public abstract class BaseDirector : ILocalizer
    {
        public abstract string GetLocalizedString(string key);

        protected BaseDirector() { }
    }
}
