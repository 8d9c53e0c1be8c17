namespace Evrerel.Lang {
    /// <summary>Language of downloaded texts: the active one, English when none is set.</summary>
    public static class Language {
        public const string Default = "en";

        public static string Short {
            get {
                string lang = Localization.activeLanguageShort;
                return string.IsNullOrEmpty(lang) ? Default : lang;
            }
        }
    }
}
