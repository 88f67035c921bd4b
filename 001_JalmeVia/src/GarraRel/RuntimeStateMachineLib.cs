/*
 * Commands and per-state callbacks of a state machine; both enums begin with Unknown at -1, number
 * real members from zero and end with Count.
 */
namespace GarraRel
{
    //-----------------------------------------
    public enum EStateCommand
    {
        Unknown = -1,
        PushState = 0,
        ChangeState,
        PopState,
        PopAllState,
        Override,
        /// <summary>
        /// Count is 5, the number of valid commands before it.
        /// </summary>
        Count
    };

    //---------------------------------------------------
    public enum EStateAction
    {
        Unknown = -1,
        OnEnter = 0,
        OnExit,
        OnBackward,
        OnForward,
        Update,
        LateUpdate,
        FixedUpdate,
        Count
    };

}
