/*
 * Receives key starts and releases from every IDuetInputModule below this object and plays or
 * stops the matching sound through PianiManager. It records each event with a time that skips long
 * silences and reports releases and held-key counts to DuetDialogueUI. PlayBackSong replays a copy
 * of the recording with the background music lowered, then resumes the dialogue through SkipText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GenericInputs : MonoBehaviour
{
    public DuetDialogueUI duetDialogue;
    public PianiManager pianoManager;
    /// <summary>
    /// Keys held right now; their count drives the simultaneous-key prompts.
    /// </summary>
    public HashSet<string> currentlyPlayingNotes = new HashSet<string>();
    /// <summary>
    /// Starts and releases in time order; the list only grows.
    /// </summary>
    private List<NoteEvent> notes =new List<NoteEvent>();
    /// <summary>
    /// Longest silence, in seconds, that the recording keeps between notes.
    /// </summary>
    public float noteShorteningLength;
    public class KeyPlayedEvent : UnityEvent<string> { }
    private float timeLastRelease;
    private float timeBeginning;
    public AudioSource backgroundMusic;

    public void AddChoice(int index, string choiceKey)
    {
        // A key given twice keeps the later index.
        if (indexPerKey.ContainsKey(choiceKey))
        {
            indexPerKey[choiceKey] = index;
        }
        else
        {
            indexPerKey.Add(choiceKey, index);
        }
    }

    public void ClearChoice()
    {
        indexPerKey.Clear();
    }

    /// <summary>
    /// Created in Awake, so AddChoice and OnKeyPlayed need Awake to have run first.
    /// </summary>
    private Dictionary<string, int> indexPerKey;

    void Awake()
    {
        indexPerKey = new Dictionary<string, int>();
        var inputModules = GetComponentsInChildren<IDuetInputModule>();
        timeLastRelease = Time.time;
        foreach (var module in inputModules)
        {
            module.RegisterKeyPlayedEvent(OnKeyPlayed);
            module.RegisterKeyStartedEvent(OnKeyStarted);
        }
        timeBeginning = Time.time;
    }

    private void Update()
    {
        Input.GetKeyDown(KeyCode.Space);
    }

    public void PlayBackSong()
    {
        // Copies the list because playback removes events as it plays them; the recording stays
        // whole and can keep growing.
        StartCoroutine(PlayBackCoroutine(new List<NoteEvent>(notes),1));
    }

    public void OnKeyPlayed(string keyId)
    {
        // An option is picked on key release, not on press.
        if (indexPerKey.ContainsKey(keyId))
        {
            duetDialogue.SelectOption(indexPerKey[keyId]);
        }

        pianoManager.EndNote(keyId);
        // Times are measured from timeBeginning, which OnKeyStarted pushes forward to shorten
        // silences.
        notes.Add(new NoteEvent(Time.time - timeBeginning, keyId, true));
        if (currentlyPlayingNotes.Contains(keyId))
        {
            currentlyPlayingNotes.Remove(keyId);
        }

        // Reported after the removal, so the count covers only keys still held.
        duetDialogue.OnKeyUpdate(currentlyPlayingNotes.Count);

        if (currentlyPlayingNotes.Count == 0)
        {
            timeLastRelease = Time.time;
        }
    }

    public void OnKeyStarted(string keyId)
    {
        pianoManager.StartNote(keyId);
        var currentTime = Time.time;
        // A silence is measured only when no other key is held.
        if (currentlyPlayingNotes.Count == 0)
        {
            var interval = currentTime - timeLastRelease;
            // Silences longer than noteShorteningLength are cut down to that length in the
            // recording; for example, with a 1 s limit, a 4 s gap moves timeBeginning forward 3 s.
            if (interval > noteShorteningLength)
            {
                timeBeginning += interval - noteShorteningLength;
            }
        }
        notes.Add(new NoteEvent(Time.time - timeBeginning, keyId, false));
        if (!currentlyPlayingNotes.Contains(keyId))
        {
            currentlyPlayingNotes.Add(keyId);
        }

        duetDialogue.OnKeyUpdate(currentlyPlayingNotes.Count);
    }

    public System.Collections.IEnumerator PlayBackCoroutine(List<NoteEvent> notes, float speed = 1f)
    {
        StartCoroutine(pianoManager.FadeOutCoroutine(backgroundMusic, duration: 1, targetVolume: 0.2f));
        var timeAtTheBeginningOfThePlayback = Time.time;
        float songTime = 0;
        // Each frame checks only the first pending event, so events closer together than one frame
        // are spread over frames. speed scales song time: at 2 the recording plays in half its
        // length.
        while (notes.Count > 0)
        {
            var ev = notes[0];
            songTime = Time.time - timeAtTheBeginningOfThePlayback;
            songTime *= speed;
            if (ev.time < songTime)
            {
                if (ev.isRelease)
                {
                    pianoManager.EndNote(ev.noteName);
                }
                else
                {
                    pianoManager.StartNote(ev.noteName);
                }
                notes.RemoveAt(0);
            }
            if (notes.Count == 0)
            {
                break;
            }
            yield return null;
        }
        StartCoroutine(pianoManager.FadeOutCoroutine(backgroundMusic, duration: 1, targetVolume: 1f));
        // Resumes the dialogue paused by the play_back_song command.
        duetDialogue.SkipText();
    }

    public struct NoteEvent
    {
        public NoteEvent(float time, string noteName, bool isRelease)
        {
            this.time = time;
            this.noteName = noteName;
            this.isRelease = isRelease;
        }

        public float time;
        public string noteName;
        public bool isRelease;
    }
}
