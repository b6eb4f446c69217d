using DalmeLio.Core.Base;

namespace DalmeLio.Core.Models.GenericData
{
    /// <summary>
    /// Plain description of a storage account (its ID and title), handed to a connection manager
    /// when it lists the entries at the top of the account.
    /// </summary>
    public class Account
    {
        public Account(AccountBase account)
        {
            ID = account.ID;
            Title = account.Title;
        }

        public int ID { get; }

        public string Title { get; }
    }
}
