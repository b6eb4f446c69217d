/// <summary>
/// Reports whether a state is ready, gives its value, and refreshes it.
/// </summary>
internal interface IViewState
{
	bool IsReady();

	object Value();

	void Refresh();
}
