/*
 * Wraps one node of the parsed archive tree as a browser item that refuses every change. Content
 * is built straight from the node's Children, and each child is wrapped with the same account. A
 * file node yields an empty collection. GetSubFolders keeps only the directories from that
 * content.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DynamicMemoryFile;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;

namespace ZipViewer.ViewModels
{
    public class ZipItemViewModel : BrowserItemViewModel
    {
        private readonly Account account;

        public ZipItemViewModel(FileEntry model, Account account)
        {
            _model = model;
            this.account = account;
            // Items start expanded.
            IsExpanded = true;
        }

        public override AccountBase Account => account;

        public override string Name => _model.Name;

        public override bool CanCreateSubFolder => false;
        public override bool CanTransferInto => false;
        public override bool CanBeDeleted => false;
        public override bool CanBeRenamed => false;
        public override bool CanBeSharedAsLink => false;
        /// <summary>
        /// Refused like every other change, for files and folders alike.
        /// </summary>
        public override bool CanUploadFileInto => false;

        public override bool CanBeTransferred => false;

        public override Task<ObservableCollection<BrowserItemViewModel>> GetContent(bool refresh = false)
        {
            var fileEntry = (FileEntry) _model;
            // File entries have no children to list.
            if (!_model.IsDirectory)
                return Task.FromResult(new ObservableCollection<BrowserItemViewModel>());
            var items = fileEntry.Children.Select(e => new ZipItemViewModel(e, account)).ToList();
            if(items.Any())
                return Task.FromResult(new ObservableCollection<BrowserItemViewModel>(items));
            return Task.FromResult(new ObservableCollection<BrowserItemViewModel>());
        }

        protected override System.Collections.Generic.IEnumerable<BrowserItemViewModel> GetSubFolders()
        {
            // GetContent only returns Task.FromResult values, so Result is already available and
            // does not wait.
            return GetContent().Result.Where(e => e.IsDirectory);
        }
    }
}
