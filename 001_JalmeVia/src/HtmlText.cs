/*
 * Defines an asset, made from the Create menu, that holds a title and paragraphs; each paragraph
 * has an alignment, text content and an image given as a sprite and a size.
 */
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "HtmlText", menuName = "Text/Html")]
public class HtmlText : ScriptableObject {

    [SerializeField]
    public string m_Title;

    [SerializeField]
    public HtmlParagraph[] m_Paragraphs;

    [System.Serializable]
    public class HtmlParagraph {

        public TextAlignmentOptions align;
        public string content;
        public HtmlImage image;
    }

    [System.Serializable]
    public struct HtmlImage {

        public Sprite sprite;
        public Vector2 size;
    }
}
