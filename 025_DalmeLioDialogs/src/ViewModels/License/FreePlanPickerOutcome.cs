namespace DalmeLio.Dialogs.ViewModels.License
{
    /// <summary>
    /// What the user chose in the free plan picker; Cancelled (the default) when it was closed.
    /// </summary>
    public enum FreePlanPickerOutcome
    {
        Cancelled,
        SwitchToFree,
        Buy
    }
}
