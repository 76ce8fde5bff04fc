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
    /// Returns 1 for a null other; otherwise returns this note's own value without looking at
    /// other.
    /// </summary>
    public int CompareTo(chosenNote other)
    {
        if (other == null)
        {
            return 1;
        }
        else
        {
            return note;    
        }

    }
}
