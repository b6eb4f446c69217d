namespace DalmeLio.Browser.Browser
{
    public abstract partial class BrowserViewModel
    {
        /// <summary>
        /// A transfer into the folder this pane shows has ended: the listing is loaded again so the
        /// new or moved items appear.
        /// </summary>
        public virtual void OnTransferMutationApplied()
        {
            Navigation.Refresh();
        }
    }
}
