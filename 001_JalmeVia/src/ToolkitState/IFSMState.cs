/*
 * State contract with enter, exit and per-step update hooks for a state machine.
 */
namespace ToolkitState
{
	public interface IFSMState 
	{
		void EnterState();

		void ExitState();

		void UpdateState();
	}
}
