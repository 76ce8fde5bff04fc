using System;
using UnityEngine;

/// <summary>
/// A recorded note carrying its pitch, play time and key name.
/// </summary>
public class chosenNote : IComparable<chosenNote>
{

    private int note;
    private float playTime;
    private string keyName;

    public chosenNote(int newNote, float newPlayTime,string newKeyName) //constructor
    {
        note = newNote;
        playTime = newPlayTime;
        keyName = newKeyName;
    }


    /// <summary>
    /// Orders notes by pitch; a null other sorts first, so this note compares greater (1).
    /// </summary>
    public int CompareTo(chosenNote other)
    {
        if (other == null)
        {
            return 1;
        }
        else
        {
            return note.CompareTo(other.note);
        }

    }
}
