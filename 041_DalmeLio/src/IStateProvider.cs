/// <summary>
/// Supplies the current view state as an IViewState.
/// </summary>
internal interface IStateProvider
{
	IViewState GetState();
}
