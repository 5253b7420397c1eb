namespace NortaRen.Definition
{
    /// <summary>
    /// Languages of the labels; None is unset (the app's language). The second names after
    /// Bahasa are used by no code, but they stay: the saved settings hold the name that ToString
    /// picks among them (ZH_TW for TraditionalChinese).
    /// </summary>
    public enum Language
    {
        None,
        English,
        Korean,
        Japanese,
        Vietnam,
        SimplifiedChinese,
        TraditionalChinese,
        French,
        Spanish,
        Bahasa,

        NA = None,
        MATCH_APP = None,
        EN_US = English,
        ko_KR = Korean,
        SIMP_CHINESE = SimplifiedChinese,
        ZH_CN = SimplifiedChinese,
        ZH_TW = TraditionalChinese,
    }

    /// <summary>
    /// Colour themes: White is the light one, Black the dark one; None is unset.
    /// </summary>
    public enum Theme
    {
        None,
        White,
        Black,
        Gold,
        Green,
    }

    /// <summary>
    /// CommRes' observable properties. Observable indexes Enum.GetNames by value, so the members
    /// run 0..n-1 with no aliases.
    /// </summary>
    public enum CommPropName
    {
        None,
        CurrLang,
        CurrTheme,
        IsPermission,
        IsAvailCamera,
    }

    public enum AppCountry
    {
        HK,
        VN,
    }

    public enum DeviceType
    {
        None,
        Mobile,
        Tablet,
    }

    public enum PlatformType
    {
        None,
        Android,
    }
}
