namespace DalmeLio.Recording.Models
{
	/// <summary>
	/// The recorder dialog's state: Ready (idle, or holding a finished file), Recording, Paused,
	/// and Stopping from the stop request until the recorder reports the file complete or failed.
	/// </summary>
	public enum State
	{
		Ready,
		Recording,
		Paused,
		Stopping
	}
}
