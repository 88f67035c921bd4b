/*
 * Turns its GameObject into a click-to-close area: after a delay it adds an EventTrigger whose
 * pointer-click entry calls OnClick, which may hide the enclosing screen, raises the close event
 * and then strips the trigger's listeners. Because the delay runs in a coroutine started in Awake,
 * clicks in the first m_ClickDelay seconds (1 by default) find no trigger.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CustomBlocker : MonoBehaviour
{
    private const float CLICK_DELAY = 1f;

    [SerializeField]
    UnityEvent m_OnCloseEvent;

    private BoxCollider2D mCollider;
    private EventTrigger mEventTrigger;

    [SerializeField] private bool m_UseAutoClose = true;

    [SerializeField] private float m_ClickDelay = CLICK_DELAY;
    public void Awake()
    {
        StartCoroutine(DelayedAddTrigger(m_ClickDelay));
    }

    public void ChangeUnityEvent(UnityEvent aEvent)
    {
        m_OnCloseEvent = aEvent;
    }

    /// <summary>
    /// Hides the nearest parent BaseScreen only when auto-close is on and the managers report
    /// ready. The close event fires either way, and the RemoveTrigger call afterwards leaves the
    /// trigger empty, so later clicks do nothing.
    /// </summary>
    public void OnClick(PointerEventData aEventData)
    {
        if (m_UseAutoClose && Core.Managers.IsReady())
        {
            var screenBase = GetComponentInParent<ToolkitUI.ScreenManagement.BaseScreen>();
            if (screenBase)
            {
                MonoSingleton<ToolkitUI.ScreenManagement.ScreenManager>.Instance.Hide(screenBase.ScreenId);
            }
        }

        if(m_OnCloseEvent != null)
            m_OnCloseEvent.Invoke();

        RemoveTrigger();
    }

    private void OnDestroy()
    {
        // Stops a pending DelayedAddTrigger, so no trigger is added to an object that is being
        // destroyed.
        StopAllCoroutines();

        RemoveTrigger();
    }

    private IEnumerator DelayedAddTrigger(float aDelay)
    {
        yield return new WaitForSeconds(aDelay);

        AddTrigger();
    }

    private void AddTrigger()
    {
        mEventTrigger = gameObject.AddComponent<EventTrigger>();

        EventTrigger.Entry lEntry = new EventTrigger.Entry();
        lEntry.eventID = EventTriggerType.PointerClick;
        lEntry.callback.AddListener((aData) => { OnClick((PointerEventData)aData); });

        mEventTrigger.triggers.Add(lEntry);
    }

    private void RemoveTrigger()
    {
        if (mEventTrigger == null)
            return;

        while (mEventTrigger.triggers.Count > 0)
        {
            EventTrigger.Entry lEntry = mEventTrigger.triggers[0];

            lEntry.callback.RemoveAllListeners();

            mEventTrigger.triggers.Remove(lEntry);
        }
    }
}
