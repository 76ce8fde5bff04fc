/*
 * Marks one key icon as lit or unlit by recoloring the first Image found on it or its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoNoteIcon : MonoBehaviour
{
    Image image;
    public Color baseColor = Color.white;
    public Color showColor = Color.red;

    void Awake()
    {
        image = GetComponentInChildren<Image>();
    }

    public void Show()
    {
        image.color = showColor;
    }

    public void Hide()
    {
        image.color = baseColor;
    }
}
