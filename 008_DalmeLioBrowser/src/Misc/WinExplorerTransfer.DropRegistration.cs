namespace DalmeLio.Browser.Misc
{
    public partial class WinExplorerTransfer
    {
        /// <summary>
        /// Whether <paramref name="path"/> is a key made by RegisterDrop (what AddToClipboard puts
        /// on the clipboard in place of the files).
        /// </summary>
        public bool IsRegisteredDrop(string path)
        {
            return path != null && _dictionary.ContainsKey(path);
        }

        private sealed partial class DropRegistration
        {
            /// <summary>
            /// Whether the items were cut rather than copied.
            /// </summary>
            public bool IsMove => _isMove;

            public void SetIsMove(bool isMove)
            {
                _isMove = isMove;
            }
        }
    }
}
