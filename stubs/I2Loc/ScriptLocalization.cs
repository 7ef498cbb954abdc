// Stand-in for I2 Localization's generated ScriptLocalization class: Get(term) and the generated
// term classes the game reads; each term translates to itself (see LocalizationManager).
namespace I2.Loc
{
    /// <summary>Term lookup from scripts, with the generated per-category term properties.</summary>
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }

        /// <summary>Terms of the "SettingsScreen" category.</summary>
        public static class SettingsScreen
        {
            public static string sound_on
            {
                get { return Get("SettingsScreen/sound_on"); }
            }

            public static string sound_off
            {
                get { return Get("SettingsScreen/sound_off"); }
            }

            public static string music_on
            {
                get { return Get("SettingsScreen/music_on"); }
            }

            public static string music_off
            {
                get { return Get("SettingsScreen/music_off"); }
            }
        }

        /// <summary>Terms of the "TowerScreen" category.</summary>
        public static class TowerScreen
        {
            public static string best
            {
                get { return Get("TowerScreen/best"); }
            }

            public static string best_result
            {
                get { return Get("TowerScreen/best_result"); }
            }

            public static string good
            {
                get { return Get("TowerScreen/good"); }
            }

            public static string perfect
            {
                get { return Get("TowerScreen/perfect"); }
            }

            public static string ideally
            {
                get { return Get("TowerScreen/ideally"); }
            }

            public static string steady
            {
                get { return Get("TowerScreen/steady"); }
            }
        }
    }
}
