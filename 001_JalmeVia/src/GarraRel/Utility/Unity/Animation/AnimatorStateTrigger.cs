/*
 * An animator state behaviour that, on entering or leaving its state, finds the first component on
 * the animator's GameObject or its parents implementing the enter or exit listener interface and
 * passes it the state's short name hash and the inspector-set tag.
 */
using UnityEngine;

namespace GarraRel.Utility.Unity.Animation
{
    public class AnimatorStateTrigger : StateMachineBehaviour
    {
        [SerializeField] private string tag;

        public override void OnStateEnter(Animator aAnimator, AnimatorStateInfo aStateInfo, int aLayerIndex)
        {
            var lHandlerComponent = aAnimator.gameObject.GetComponentInParent<IAnimatorStateEnterListener>();
            if (lHandlerComponent != null)
            {
                lHandlerComponent.OnAnimationStateEnter(aStateInfo.shortNameHash, tag);
            }
        }

        public override void OnStateExit(Animator aAnimator, AnimatorStateInfo aStateInfo, int aLayerIndex)
        {
            var lHandlerComponent = aAnimator.gameObject.GetComponentInParent<IAnimatorStateExitListener>();
            if (lHandlerComponent != null)
            {
                lHandlerComponent.OnAnimationStateExit(aStateInfo.shortNameHash, tag);
            }
        }
    }
}
