/*
 * Fills one pooled dialogue option view with its title and the key that picks it. The key shows as
 * lit piano notes once any MIDI note has been played, and as plain text otherwise.
 */
using TMPro;
using UnityEngine;

public class DialogueOptionUIComponents : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI keyClueText;
    public PianoIconController pianoIcon;

    public void Refresh(string title, string key)
    {
        // Clears notes lit by an earlier use of this pooled view before the new key is shown.
        pianoIcon.HideNote();
        titleText.text = title;
        keyClueText.text = key;
        if (MidiInputModule.IsMidiUsed)
        {
            pianoIcon.ShowNotes(key);
            keyClueText.text = "";
            pianoIcon.gameObject.SetActive(true);
        }
        else
        {
            pianoIcon.gameObject.SetActive(false);
        }
    }

    internal void RefreshAnyKey()
    {
        titleText.text = "Press any key";
        pianoIcon.HideNote();
        if (MidiInputModule.IsMidiUsed)
        {
            pianoIcon.ShowAllNotes();
            pianoIcon.gameObject.SetActive(true);
            keyClueText.text = "";
        }
        else
        {
            pianoIcon.gameObject.SetActive(false);
            keyClueText.text = "QWERTYUIOP";
        }
    }
}
