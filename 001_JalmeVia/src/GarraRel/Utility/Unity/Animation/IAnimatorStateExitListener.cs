namespace GarraRel.Utility.Unity.Animation
{
    /// <summary>
    /// Interface for any class that wants to read exit events from
    /// an `AnimatorState` implementation.
    /// </summary>
    public interface IAnimatorStateExitListener
    {
         /// <summary>
        /// This method will be called when the state is exited
        /// </summary>
        /// <param name="aStateShortNameHash">
        /// The `Short name` of the state being exited.
        /// You can select it in leftmost field of the state inspector.
        /// Use floating point parameters on the Animator otherwise,
        /// `AnimatorControllerParameter.nameHash` property is not accesible
        /// in runtime.
        /// `http://forum.unity3d.com/threads/get-animatorcontroller-parameter-nameid-at-runtime.271313/`
        /// </param>
        /// <param name="aTag">The `Tag` of the state being exited.</param>
        void OnAnimationStateExit(int aStateShortNameHash, string aTag);
    }
}
