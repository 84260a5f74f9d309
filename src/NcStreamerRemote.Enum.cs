/*
 * Lists the numeric codes used by the remote-control protocol and the error codes it reports.
 * MessageType holds the wire values that requests send and that incoming replies are matched
 * against. ErrorCategory, Start and Stop hold the category and code that are passed together to
 * the error callback.
 */
namespace NcStreamer.Remote
{
    /// <summary>
    /// Hundreds group a feature, and the last digit gives the role: 1 for a request, 2 for its
    /// reply, 3 for an unsolicited event. For example, StreamingStartRequest 201 is answered by
    /// 202, and 203 is the matching event. Renumbering an entry changes what is sent and what
    /// incoming messages match.
    /// </summary>
    public enum MessageType
    {
        Undefined = 0,
        StreamingStatusRequest = 101,
        StreamingStatusResponse = 102,

        StreamingStartRequest = 201,
        StreamingStartResponse = 202,
        StreamingStartEvent = 203,
        StreamingStopRequest = 211,
        StreamingStopResponse = 212,
        StreamingStopEvent = 213,

        SettingsQualityUpdateRequest = 301,
        SettingsQualityUpdateResponse = 302,
        SettingsWebcamSearchRequest = 501,
        SettingsWebcamSearchResponse = 502,
        SettingsWebcamOnRequest = 511,
        SettingsWebcamOnResponse = 512,
        SettingsWebcamOffRequest = 521,
        SettingsWebcamOffResponse = 522,
        SettingsWebcamSizeRequest = 531,
        SettingsWebcamSizeResponse = 532,
        SettingsWebcamPositionRequest = 541,
        SettingsWebcamPositionResponse = 542,
        SettingsChromaKeyOnRequest = 601,
        SettingsChromaKeyOnResponse = 602,
        SettingsChromaKeyOffRequest = 611,
        SettingsChromaKeyOffResponse = 612,
        SettingsChromaKeyColorRequest = 621,
        SettingsChromaKeyColorResponse = 622,
        SettingsChromaKeySimilarityRequest = 631,
        SettingsChromaKeySimilarityResponse = 632,

        SettingsMicOnRequest = 701,
        SettingsMicOnResponse = 702,
        SettingsMicOffRequest = 711,
        SettingsMicOffResponse = 712,
        SettingsMicSearchRequest = 721,
        SettingsMicSearchResponse = 722,
        StreamingUrlRequest = 731,
        StreamingUrlResponse = 732,

        NcStreamerExitRequest = 901,
        NcStreamerExitResponse = 902,
    };

    /// <summary>
    /// Passed as the first argument of the error callback; Start and Stop pair with the codes of
    /// the enums below, while Misc is reported with code 0.
    /// </summary>
    public enum ErrorCategory
    {
        NoCategory = 0,
        Unknown = 1, Misc = 2,
        Connection = 101,
        Start = 102,
        Stop = 103
    };

    /// <summary>
    /// Each server error text for a failed start maps to one of these codes, cast to int and
    /// reported under ErrorCategory.Start.
    /// </summary>
    public enum Start
    {
        NoError = 0,
        UnknownError = 1,
        NoUser = 101,
        NotStandbySelf = 102,
        NotStandbyOther = 103,
        UnknownTitle = 104,
        MePageSelectEmpty = 105,
        PrivacySelectEmpty = 106,
        OwnPageSelectEmpty = 107,
        ObsInternal = 108,
        StreamingServiceFacebookLive = 109,
    };

    /// <summary>
    /// Codes for a failed stop, reported under ErrorCategory.Stop in the same way as Start.
    /// </summary>
    public enum Stop
    {
        NoError = 0,
        UnknownError = 1,
        NotOnAir = 101,
        TitleMismatch = 102,
    };
}
