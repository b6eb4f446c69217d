/// <summary>
/// Contract supplying a view as an IStateHolder for readiness and state.
/// </summary>
internal interface IViewProvider
{
	IStateHolder GetView();
}
