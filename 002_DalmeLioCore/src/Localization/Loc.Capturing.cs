using System.ComponentModel;

namespace DalmeLio.Core.Localization
{
    public static partial class Loc
    {
        private sealed partial class CapturingLocalizationService
        {
            /// <summary>
            /// Passes the inner service's change notifications on to the bindings.
            /// </summary>
            private void OnInnerChanged(object sender, PropertyChangedEventArgs e)
            {
                _changed?.Invoke(this, e);
            }
        }
    }
}
