/*
 * States of a transfer; Completed, Failed and Cancelled are numbered 3 to 5.
 */
namespace ActivationClient
{
	public enum TransferState
	{
		Pending = 0,
		Running = 1,
		Paused = 2,
		Completed = 3,
		Failed = 4,
		Cancelled = 5,
	}
}
