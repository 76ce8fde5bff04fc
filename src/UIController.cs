using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the two players' chat columns and the choice prompt in and out.
/// </summary>
public class UIController : MonoBehaviour
{
    public CanvasGroup playerOneChat;
    public CanvasGroup playerTwoChat;
    public CanvasGroup prompt;
    public float fadeDuration = 0.3f;

    /// <summary>
    /// Fades the left column (playerOne) or the right one in (visible) or out.
    /// </summary>
    public IEnumerator FadePlayerChat(bool playerOne, bool visible)
    {
        return Fade(playerOne ? playerOneChat : playerTwoChat, visible ? 1 : 0);
    }

    public IEnumerator AnimatePromptCoroutine(bool visible)
    {
        return Fade(prompt, visible ? 1 : 0);
    }

    private IEnumerator Fade(CanvasGroup group, float targetAlpha)
    {
        float baseAlpha = group.alpha;
        float timer = Time.deltaTime;
        while (timer < fadeDuration)
        {
            group.alpha = Mathf.Lerp(baseAlpha, targetAlpha, timer / fadeDuration);
            yield return null;
            timer += Time.deltaTime;
        }
        group.alpha = targetAlpha;
    }
}
