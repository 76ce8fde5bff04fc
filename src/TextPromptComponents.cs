/*
 * A chat bubble that reports its own height to the parent layout group and animates that height.
 * Refresh must run first to set the real text and the "..." placeholder. Spawn then grows the
 * bubble from zero to the placeholder's height, and Animate cross-fades to the real text while the
 * height moves between the two. Each step marks the parent layout for rebuild so that the group
 * reads the new height.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextPromptComponents : UIBehaviour, ILayoutElement
{
    /// <summary>
    /// 0 shows only the placeholder and 1 only the real text; this value also blends the height.
    /// </summary>
    private float interpolation = 1f;
    public TextMeshProUGUI textComponent;
    public TextMeshProUGUI textComponentBack;
    public float computedHeight;
    public RectOffset padding;

    public RectTransform rectTransform
    {
        get
        {
            return transform as RectTransform;
        }
    }

    /// <summary>
    /// Width follows the bubble's own rect; a flexible width of 1 lets the group stretch it, and a
    /// flexible height of 0 holds it at computedHeight.
    /// </summary>
    public float minWidth { get { return this.rectTransform.rect.width; } }
    public float preferredWidth { get { return this.rectTransform.rect.width; } }
    public float flexibleWidth { get { return 1f; } }

    public float minHeight { get { return this.computedHeight; } }
    public float preferredHeight { get { return this.computedHeight; } }
    public float flexibleHeight { get { return 0f; } }

    public int layoutPriority { get { return 1; } }

    internal void Refresh(string text)
    {
        textComponent.text = text;
        textComponentBack.text = "...";
        // Starts fully on the placeholder, which Spawn expects.
        interpolation = 0;
        InterpolateCanvas();
    }

    private void InterpolateCanvas()
    {
        // With a placeholder 20 high, text 60 high and interpolation 0.25, the text height is 30,
        // plus padding.
        float textHeight = Mathf.Lerp(textComponentBack.preferredHeight, textComponent.preferredHeight, interpolation);
        computedHeight = textHeight + padding.top + padding.bottom;
        textComponentBack.alpha = 1 - interpolation;
        textComponent.alpha = interpolation;
    }


    public void CalculateLayoutInputHorizontal()
    {
    }

    public void CalculateLayoutInputVertical() {}

    public IEnumerator Spawn()
    {
        var duration = 0.1f;
        var timer = 0f;
        timer += Time.deltaTime;
        while (timer < duration)
        {
            this.interpolation = timer / duration;
            // This local shadows the field and holds the target height, which the field approaches
            // from 0.
            float computedHeight = textComponentBack.preferredHeight + padding.top + padding.bottom;
            this.computedHeight = Mathf.Lerp(0, computedHeight, this.interpolation);
            textComponentBack.alpha = this.interpolation;
            textComponent.alpha = 0;
            // The parent is rebuilt because its layout group is what places the bubbles using
            // computedHeight.
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
            yield return null;
            timer += Time.deltaTime;
        }
        // The loop ends short of 1, so the placeholder's full height and alpha are set last.
        this.computedHeight = textComponentBack.preferredHeight + padding.top + padding.bottom;
        textComponentBack.alpha = 1;
        LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
    }
    public IEnumerator Animate()
    {
        var duration = 0.5f;
        var timer = 0f;
        timer += Time.deltaTime;
        while (timer < duration)
        {
            this.interpolation = timer / duration;
           
            InterpolateCanvas();
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
            yield return null;
            timer += Time.deltaTime;
        }
        // Ends showing only the real text, at its full height.
        this.interpolation = 1;
        InterpolateCanvas();
        LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
    }
}
