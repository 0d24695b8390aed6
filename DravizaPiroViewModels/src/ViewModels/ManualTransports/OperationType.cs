/*
 * Distinguishes adding a manual transport from editing one.
 */
namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
	public enum OperationType : int
	{
		Add,
		Edit
	}
}
