// Stand-in for I2 Localization's LocalizationManager: no translation files are loaded, so a term
// translates to itself; the language code and the OnLocalizeEvent are kept.
using System;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// The current language and term lookup. Without loaded sources every term is its own
    /// translation.
    /// </summary>
    public static class LocalizationManager
    {
        private const string DefaultLanguageCode = "en";

        private static string _currentLanguageCode = DefaultLanguageCode;

        static LocalizationManager()
        {
            EngineLoop.Resetting += () =>
            {
                _currentLanguageCode = DefaultLanguageCode;
                OnLocalizeEvent = null;
            };
        }

        /// <summary>Raised when the language changes and every text should be localized again.</summary>
        public static event Action OnLocalizeEvent;

        /// <summary>The current language's code ("en" by default); setting a new one raises OnLocalizeEvent.</summary>
        public static string CurrentLanguageCode
        {
            get { return _currentLanguageCode; }
            set
            {
                if (string.Equals(_currentLanguageCode, value))
                {
                    return;
                }

                _currentLanguageCode = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        /// <summary>The translation of a term in the current language: the term itself.</summary>
        public static string GetTermTranslation(string Term)
        {
            return Term;
        }
    }
}
