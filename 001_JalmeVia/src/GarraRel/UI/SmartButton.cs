/*
 * Adds an optional icon, a click sound and press and release events to a button. A pointer press
 * sets the pressed flag and fires onPressedDown only while the button is interactable. A pointer
 * release always clears the flag and fires onReleased. A click plays the sound named by m_SoundId.
 */
namespace GarraRel.UI {
    using Core;
    using ToolkitAudio;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class SmartButton : BaseSmartButton<EButtonId> {
        #region Fields

        [SerializeField]
        private Image m_Icon;

        [SerializeField]
        private string m_SoundId = Sound.RL_UI_Basic_Select_ForCalvirel;

        private bool mIsPressedDown;
        
        public readonly PressedDownEvent onPressedDown = new PressedDownEvent();
        public readonly ReleasedEvent onReleased = new ReleasedEvent();
        #endregion

        #region Properties

        public string SoundId {
            get => m_SoundId;
            set => m_SoundId = value;
        }

        public Sprite IconSprite {
            // When no icon Image is assigned, this reads as null.
            get => m_Icon ? m_Icon.sprite : null;
            set => SetIconSprite(value);
        }

        public bool IsPressedDown {
            get => mIsPressedDown;
        }

        #endregion

        #region Methods

        private void SetIconSprite(Sprite aSprite)
        {
            // A null sprite is ignored, so setting IconSprite to null keeps the current sprite.
            if (m_Icon != null && aSprite != null) {
                m_Icon.sprite = aSprite;
            }
        }

        public override void OnPointerDown(PointerEventData aEventData)
        {
            base.OnPointerDown(aEventData);

            if (IsInteractable()) {
                mIsPressedDown = true;
                onPressedDown.Invoke();
            }
        }

        public override void OnPointerUp(PointerEventData aEventData)
        {
            base.OnPointerUp(aEventData);

            // This runs whether or not the press was recorded, so onReleased can fire without an
            // earlier onPressedDown.
            mIsPressedDown = false;
            onReleased.Invoke();
        }

        protected override void OnClick()
        {
            // No sound plays until the Managers report ready, and none plays while the id is null
            // or empty.
            if (Managers.IsReady() && !string.IsNullOrEmpty(m_SoundId)) {
                SoundManager.Instance.Play(m_SoundId);
            }
        }
        #endregion

        public class PressedDownEvent : UnityEvent {
        }

        public class ReleasedEvent : UnityEvent {
        }
    }
}
