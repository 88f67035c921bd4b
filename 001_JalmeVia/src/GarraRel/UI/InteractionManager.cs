/*
 * Looks up UI buttons by id in the shared smart-button registry and reports whether one can be
 * pressed. In builds with DEBUG_UI_AUTOMATION defined, it can also toggle a button's interactable
 * state or fire its click listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarraRel.UI
{
    public class InteractionManager : MonoSingleton<InteractionManager>
    {
        private ButtonRegistry<EButtonId> mButtonRegistry;

        protected override void Init()
        {
            // The registry is static on BaseSmartButton, so this holds the same registry that
            // every smart button uses.
            mButtonRegistry = BaseSmartButton<EButtonId>.Registry;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless
        /// DEBUG_UI_AUTOMATION is defined where they are made.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_UI_AUTOMATION")]
        public void SetInteractable(EButtonId aButtonId, bool aInteractable = true)
        {
            Button button = mButtonRegistry.GetButton<Button>(aButtonId);
            if(button != null)
            {
                button.interactable = aInteractable;
            }
        }

        public bool CanInteract(EButtonId aButtonId)
        {
            Button button = mButtonRegistry.GetButton<Button>(aButtonId);
            // False when no button is found for the id.
            return button != null && button.interactable;
        }

        [System.Diagnostics.Conditional("DEBUG_UI_AUTOMATION")]
        public void InteractWith(EButtonId aButtonId)
        {
            Button button = mButtonRegistry.GetButton<Button>(aButtonId);
            if(button != null && button.onClick != null)
            {
                // Runs the listeners whether or not the button is interactable.
                button.onClick.Invoke();
            }
        }

        public Button[] GetButtons()
        {
            return mButtonRegistry.GetButtons();
        }
    }
}
