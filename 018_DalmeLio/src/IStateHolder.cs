/// <summary>
/// Contract exposing readiness, an untyped state object, and a reset.
/// </summary>
internal interface IStateHolder
{
	bool IsReady();
	object GetState();
	void Reset();
}
