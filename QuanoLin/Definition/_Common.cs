/*
 * Declares the enums that other code uses to pick menu pages, track network request progress, name
 * properties and list settings entries and options. Each enum starts with None, so a
 * default-initialised field reads as None.
 */
using static QuanoLin.Definition.Definition;

namespace QuanoLin.Definition
{
    public enum MenuChoice
    {
        None,   //Default
        TokenList,
        TokenReg,
        QRCode,
        Setting,
    }

    /// <summary>
    /// The members follow a request's life in order: Connecting, then Sent, then Connected, then
    /// End.
    /// </summary>
    public enum NetState
    {
        None,   //Default, no call at all
        Connecting,  //connection establishing
        Sent,  //request sent; waiting for response
        Connected, //response received 
        End,
    }

    public enum PropName
    {
        None,   //Default
        Key,  
        BrokerID,
        LoginID,
        IsExpired,
        LongName,
        IconURL,
        IconSmall,
        IconBanner,  
        IconState, 
        LocalTime, 
        BrokerListState,
        TokenList, 
        OfflineBrokerList,

    }

    public enum SettingElement
    {
        None,  //Default
        ServiceType,
        ServerName,
        OSVersion,
        DeviceType,
        DeviceName,
        DeviceModel,
        AppVersion,
        OfflineBroker,
        PermissionCamera,
    }

    public enum SettingOption
    {
        None,  //Default
        Language,
        Theme,
        UserInfo,
        SystemInfo,
        ReportProblem,
    }
}
