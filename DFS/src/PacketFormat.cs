namespace DFS
{
    /// <summary>
    /// Kind of request sent to the tax server through SendAnyRequestAsync.
    /// </summary>
    public enum PacketFormat
    {
        Ping,
        OpenShift,
        ToOnline,
        OfflineIds,
        ToOffline,
        Zreport,
        RROInfo,
        LastChk,
        DelLastChk,
        DelastChkId
    }
}
