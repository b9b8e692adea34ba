namespace SoftwareUpdater.Models.Enums
{
    /// <summary>
    /// One value to a kind; the other names are aliases of it.
    /// </summary>
    public enum SoftwareType
    {
        None = 0,
        NotFound = None,
        AppStore = 1,
        AppStoreSoftware = AppStore,
        AppleBuiltIn = 2,
        BuiltIn = AppleBuiltIn,
        BuiltInSoftware = AppleBuiltIn,
        ThirdParty = 3,
        ThirdPartySoftware = ThirdParty,
        UserApproved = 4
    }
}
