/*
 * Callback contract that receives a Unity AnimationEvent.
 */
using UnityEngine;

namespace GarraRel.Utility.Unity.Animation
{
    public interface IAnimationEventCallback
    {
        void OnAnimationEvent(AnimationEvent aAnimationEvent);
    }
}
