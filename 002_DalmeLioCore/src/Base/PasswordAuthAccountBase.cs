/*
 * Base for serializable accounts that sign in with a username and password, where the password
 * carries the SensitiveData attribute.
 */
using System;
using DalmeLio.Core.Security;

namespace DalmeLio.Core.Base
{
    [Serializable]
    public abstract class PasswordAuthAccountBase : AccountBase
    {
        protected PasswordAuthAccountBase() : base()
        {
        }

#region public methods

public string Username { get; set; }

        [SensitiveData]
        public string Password { get; set; }

#endregion
    }
}
