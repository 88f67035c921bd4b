/*
 * Receives animation events sent to a method named OnAnimationEvent on this GameObject and
 * forwards them to the assigned component, ignoring them when it does not implement
 * IAnimationEventCallback.
 */
using UnityEngine;

namespace GarraRel.Utility.Unity.Animation
{
    public class AnimationEventCallback : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour m_CallbackObject;

        private void OnAnimationEvent(AnimationEvent aAnimationEvent)
        {
            var lHandlerComponent = m_CallbackObject as IAnimationEventCallback;
            if (lHandlerComponent != null)
            {
                lHandlerComponent.OnAnimationEvent(aAnimationEvent);
            }
        }
    }
}
