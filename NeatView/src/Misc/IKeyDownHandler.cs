using System.Windows.Input;

namespace NeatView.Misc
{
    /// <summary>A view model that takes the key presses of the view hosting it.</summary>
    public interface IKeyDownHandler
    {
        void OnKeyDown(object sender, KeyEventArgs e);
    }
}
