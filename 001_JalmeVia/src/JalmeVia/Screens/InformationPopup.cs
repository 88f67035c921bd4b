/*
 * Builds the popup's content once, in OnInit. The template is hidden, then every paragraph gets
 * its own copy under m_Content. Copies are stacked from the top down and named by anchor or by
 * index. Each copy's height is estimated from its text length. Finally m_Content is sized to the
 * total height, so the scroll view covers every paragraph. A parameter that is not an HtmlText
 * leaves only the close button wired.
 */
using System.Text.RegularExpressions;
using GarraRel.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace JalmeVia.Screens
{
    /// <summary>
    /// Shows an HtmlText: its title, then one linkable text per paragraph, made from the paragraph
    /// template. A paragraph that starts with &lt;a name=ID&gt; is the anchor that a link to #ID
    /// scrolls to.
    /// </summary>
    public class InformationPopup : BasePopup
    {
        /// <summary>
        /// Height of one estimated line. A paragraph gets one line, plus one more for every full 60
        /// characters.
        /// </summary>
        private const float PARAGRAPH_LINE_HEIGHT = 40f;

        [SerializeField]
        private TextMeshProUGUI m_TxtTitle;

        [SerializeField]
        private ScrollRect m_Scroller;

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private TextPicHyperlinkHandler m_ParagraphTemplate;

        [SerializeField]
        private Button m_BtnClose;

        protected override void OnInit(object aParameter)
        {
            InitButtons(new SPopupButton { mButton = m_BtnClose, mActionResult = EPopupResult.Cancel });
            // The template stays hidden so only its copies show. Each copy is switched on at the
            // end of its own loop pass.
            m_ParagraphTemplate.gameObject.SetActive(false);
            HtmlText lText = aParameter as HtmlText;
            if (lText == null)
                return;
            m_TxtTitle.text = lText.m_Title;
            float lTop = 0f;
            for (int i = 0; i < lText.m_Paragraphs.Length; ++i)
            {
                HtmlText.HtmlParagraph lParagraph = lText.m_Paragraphs[i];
                // The pattern only matches at the very start of the content, with optional quotes.
                // The captured id becomes the object's name.
                Match lAnchor = Regex.Match(lParagraph.content, "^<a name=\"?([^\">]+)\"?>");
                TextPicHyperlinkHandler lParagraphObject = Instantiate(m_ParagraphTemplate, m_Content);
                lParagraphObject.name = lAnchor.Success ? lAnchor.Groups[1].Value : "Paragraph" + i;
                var lRect = (RectTransform)lParagraphObject.transform;
                // This is integer division, so a 130-character paragraph gets 1 + 130 / 60 = 3
                // lines, which is 120 units tall.
                float lHeight = PARAGRAPH_LINE_HEIGHT * (1 + lParagraph.content.Length / 60);
                // lTop is the total height placed so far. Using it as a negative y starts each
                // paragraph where the previous one ended.
                lRect.anchoredPosition = new Vector2(0f, -lTop);
                lRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lHeight);
                lTop += lHeight;
                lParagraphObject.GetComponent<TextPic>().text = lParagraph.content;
                lParagraphObject.gameObject.SetActive(true);
            }
            // After the loop, lTop is the sum of all paragraph heights. An empty paragraph list
            // leaves the content at height 0.
            m_Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lTop);
        }
    }
}
