/*
 * Wraps an AccountBase for data binding, exposing its title, ID and small logo resource path as
 * read-only properties.
 */
using GalaSoft.MvvmLight;
using DalmeLio.Core.Base;
using System.Windows;

namespace DalmeLio.Browser.Item
{
    public class StorageAccountViewModel : ViewModelBase
    {
        private readonly AccountBase model;

        public StorageAccountViewModel(AccountBase model)
        {
            this.model = model;
        }

        public string Name => this.model.Title;

        public int Id => this.model.ID;

        public string LogoPath => this.model.SmallLogoResourcePath;
    }
}
