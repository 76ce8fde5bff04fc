/*
 * Lights icons on a piano row where the icon at index i stands for note 48 + i, the lowest note in
 * MidiInputModule.mapping. This lets a letter key light every note that maps to it.
 */
using UnityEngine;

public class PianoIconController : MonoBehaviour
{

    public PianoNoteIcon[] notesIcons;

    public void ShowNote(int noteId)
    {
        int index = noteId - 48;
        if (index >= 0 && notesIcons.Length > index)
        {
            var note = notesIcons[index];
            if (note == null)
                return;
            note.Show();
        }
    }

    public void ShowNotes(string noteName)
    {
        for (var i = 0; i < notesIcons.Length; i++)
        {
            int noteId = i + 48;
            // "W" lights icons 3 and 4, which stand for notes 51 and 52.
            if (MidiInputModule.mapping.ContainsKey(noteId) && MidiInputModule.mapping[noteId] == noteName)
            {
                notesIcons[i].Show();
            }
        }
    }

    internal void ShowAllNotes()
    {
        for (var i = 0; i < notesIcons.Length; i++)
        {
            notesIcons[i].Show();
        }
    }

    public void HideNote()
    {
        foreach (var n in notesIcons)
        {
            n.Hide();
        }
    }
}
