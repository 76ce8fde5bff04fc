/*
 * Turns MIDI note-on and note-off messages from MidiJack into key-started and key-played events
 * named by a letter from Q to P. Notes 48 to 72 fold onto ten letters, two or three notes each,
 * and other notes raise no event. IsMidiUsed turns true at the first note-on; the option views use
 * it to show piano notes instead of letters.
 */
using MidiJack;
using System.Collections.Generic;
using UnityEngine;

public class MidiInputModule : MonoBehaviour,IDuetInputModule
{
    /// <summary>
    /// Static and shared by all instances; nothing here sets it back to false.
    /// </summary>
    public static bool IsMidiUsed { get; private set; }
    public GenericInputs.KeyPlayedEvent OnKeyPlayedEvent;
    public GenericInputs.KeyPlayedEvent OnKeyStartedEvent;

    /// <summary>
    /// PianoIconController relies on this table starting at 48, with its icon i standing for note
    /// 48 + i.
    /// </summary>
    public static Dictionary<int, string> mapping = new Dictionary<int, string>()
    {
        {48, "Q" },
        {49, "Q" },
        {50, "Q" },
        {51, "W" },
        {52, "W" },
        {53, "E" },
        {54, "E" },
        {55, "E" },
        {56, "R" },
        {57, "R" },
        {58, "T" },
        {59, "T" },
        {60, "T" },
        {61, "Y" },
        {62, "Y" },
        {63, "U" },
        {64, "U" },
        {65, "U" },
        {66, "I" },
        {67, "I" },
        {68, "O" },
        {69, "O" },
        {70, "O" },
        {71, "P" },
        {72, "P" }
    };

    public void RegisterKeyPlayedEvent(UnityEngine.Events.UnityAction<string> action)
    {
        // The event is null when the editor did not assign one, so it is created before the first
        // listener is added.
        if (OnKeyPlayedEvent == null)
        {
            OnKeyPlayedEvent = new GenericInputs.KeyPlayedEvent();
        }

        OnKeyPlayedEvent.AddListener(action);
    }

    public void UnregisterKeyPlayedEvent(UnityEngine.Events.UnityAction<string> action)
    {
        if (OnKeyPlayedEvent == null)
        {
            OnKeyPlayedEvent = new GenericInputs.KeyPlayedEvent();
        }

        OnKeyPlayedEvent.RemoveListener(action);
    }

    public void RegisterKeyStartedEvent(UnityEngine.Events.UnityAction<string> action)
    {
        if (OnKeyStartedEvent == null)
        {
            OnKeyStartedEvent = new GenericInputs.KeyPlayedEvent();
        }

        OnKeyStartedEvent.AddListener(action);
    }

    public void UnregisterKeyStartedEvent(UnityEngine.Events.UnityAction<string> action)
    {
        if (OnKeyStartedEvent == null)
        {
            OnKeyStartedEvent = new GenericInputs.KeyPlayedEvent();
        }

        OnKeyStartedEvent.RemoveListener(action);
    }

    void Awake()
    {
        // These subscriptions are made in Awake and are not removed here.
        MidiMaster.noteOnDelegate += OnNoteOn;
        MidiMaster.noteOffDelegate += OnNoteOff;
    }

    private void OnNoteOff(MidiChannel channel, int note)
    {
        if (mapping.ContainsKey(note))
        {
            OnKeyPlayedEvent?.Invoke(mapping[note]);
        }
    }

    private void OnNoteOn(MidiChannel channel, int note, float velocity)
    {
        if (mapping.ContainsKey(note))
        {
            OnKeyStartedEvent?.Invoke(mapping[note]);
        }
        // Set even for notes outside the mapping.
        IsMidiUsed = true;
    }
}
