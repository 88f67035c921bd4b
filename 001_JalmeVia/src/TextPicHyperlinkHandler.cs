/*
 * Handles link clicks in a TextPic: links starting with # scroll m_Scroller to a sibling object of
 * that name, and any other link opens with Application.OpenURL after quotes are stripped. The
 * parent, whose children are searched and whose height is used, is cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

[RequireComponent(typeof(TextPic))]
public class TextPicHyperlinkHandler : MonoBehaviour
{
    [SerializeField]
    private ScrollRect m_Scroller;

    private TextPic m_TextPic;

    private GameObject mParent;

    private void Awake()
    {
        m_TextPic = GetComponent<TextPic>();

        var lParentTransform = gameObject.transform.parent;
        if (lParentTransform != null)
            mParent = lParentTransform.gameObject;
    }

    private void Start()
    {
        m_TextPic.onHrefClick.AddListener(HyperLinkClick);
    }

    private void OnDestroy()
    {
        m_TextPic.onHrefClick.RemoveListener(HyperLinkClick);
    }

    private void HyperLinkClick(string aURL)
    {
        string lUrl = aURL.Replace("\"", string.Empty);
        if (lUrl.StartsWith("#"))
        {
            if (m_Scroller != null)
            {
                string lAnchorName = lUrl.Substring(1);
                if (mParent != null)
                {
                    RectTransform lParentRect = (RectTransform)mParent.transform;
                    float lMaskHeight = lParentRect.rect.height;
                    // Transform.Find looks among the parent's direct children by name, so the
                    // anchor must sit beside this text, not inside it.
                    var lAnchorTransform = mParent.transform.Find(lAnchorName);
                    GameObject lAnchor = (lAnchorTransform != null) ? lAnchorTransform.gameObject : null;
                    if (lAnchor != null)
                    {
                        RectTransform lRect = (RectTransform)lAnchor.transform; // we use the anchor as the one to specify the normalized position
                        float posY = lRect.anchoredPosition.y;

                        // Maps the anchor's y into a 0 to 1 scroll value: with a parent height of
                        // 400 and an anchor at y -100, (400 - 100) / 400 = 0.75; an anchor at y 0
                        // gives 1, the top.
                        float verticalNormalizedPosition = (lMaskHeight + posY) / lMaskHeight;

                        m_Scroller.verticalNormalizedPosition = verticalNormalizedPosition;

                        Debug.Log("[TextPicHyperlinkHandler] - HyperLinkClick - NormalizedPosition = " + verticalNormalizedPosition);
                    }
                }
            }
        }
        else
        {
            Application.OpenURL(lUrl);
        }
    }
}
