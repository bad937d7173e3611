namespace ObveLia.NetPayMobile.Globalisation
{
    /// <summary>
    /// Pay run status as the web API sends it.
    /// </summary>
    public enum PayRunStatus
    {
        NotProcessed = 0,
        Processed = 1, // awaiting authorisation
        Authorised = 2
    }
}
