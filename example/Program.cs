// The engine's part of the game, as a console program: it builds the scenes' objects in code and
// sets their fields as the scene would, runs frames in real time, and turns each typed line into a
// chord of key presses and MIDI notes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MidiJack;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Yarn.Unity;

/// <summary>
/// Builds both scenes' objects in code and drives them from standard input: Main reads lines on a
/// background thread, turns each into presses through Press, and steps Player.Frame at a fixed rate
/// paced against the wall clock.
/// </summary>
public static class Game
{
    /// <summary>
    /// Fixed game-time step for every frame; Main also uses it to pace frames against real time, so
    /// frame n is due n/60 s after the start.
    /// </summary>
    public const float FrameTime = 1f / 60;
    /// <summary>
    /// How long, in game time, a typed chord is held before its release runs: 0.3 s is about 18
    /// frames of FrameTime.
    /// </summary>
    public const float ChordLength = 0.3f;
    /// <summary>
    /// Keys a typed line can press, in order; position i is wired to PianiManager's field Note(i +
    /// 1), so Q feeds Note1 and P feeds Note10.
    /// </summary>
    private const string Letters = "QWERTYUIOP";

    /// <summary>Scene 0 is the menu and scene 1 the game: the same objects, started at another node.</summary>
    public static void RegisterScenes(string story)
    {
        // Clearing first keeps the builders at indexes 0 and 1 if this is called again, and
        // LoadScene's index relies on that.
        SceneManager.buildSettings.Clear();
        SceneManager.buildSettings.Add(() => BuildScene(story, "Menu"));
        SceneManager.buildSettings.Add(() => BuildScene(story, "Game"));
    }

    public static void BuildScene(string story, string startNode)
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var left = Make("LeftChat", canvas, typeof(RectTransform), typeof(CanvasGroup));
        var right = Make("RightChat", canvas, typeof(RectTransform), typeof(CanvasGroup));
        var prompt = Make("Prompt", canvas, typeof(RectTransform), typeof(CanvasGroup));
        prompt.GetComponent<CanvasGroup>().alpha = 0;
        var optionParent = Make("Options", prompt, typeof(RectTransform));

        var prefabs = new GameObject("Prefabs");
        // Templates live under an inactive root, so they never wake, update or print; Instantiate
        // copies each template's own active flag, which is on, so the copies are active under
        // their new parent.
        prefabs.SetActive(false);
        var bubble = Make("TextPrompt", prefabs, typeof(RectTransform), typeof(TextPromptComponents)).GetComponent<TextPromptComponents>();
        bubble.textComponent = Make("Text", bubble.gameObject, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        bubble.textComponentBack = Make("Dots", bubble.gameObject, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        bubble.padding = new RectOffset { top = 8, bottom = 8 };
        var option = Make("Option", prefabs, typeof(DialogueOptionUIComponents)).GetComponent<DialogueOptionUIComponents>();
        option.titleText = Make("Title", option.gameObject, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        option.keyClueText = Make("Key", option.gameObject, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        option.pianoIcon = Make("Piano", option.gameObject, typeof(PianoIconController)).GetComponent<PianoIconController>();
        // One icon per note number from 48 through 72 (25 values), named Key48 to Key72 in
        // ascending order.
        option.pianoIcon.notesIcons = Enumerable.Range(48, 25)
            .Select(note => Make("Key" + note, option.pianoIcon.gameObject, typeof(Image), typeof(PianoNoteIcon)).GetComponent<PianoNoteIcon>())
            .ToArray();

        var ui = new GameObject("UIController", typeof(UIController)).GetComponent<UIController>();
        ui.playerOneChat = left.GetComponent<CanvasGroup>();
        ui.playerTwoChat = right.GetComponent<CanvasGroup>();
        ui.prompt = prompt.GetComponent<CanvasGroup>();

        var inputs = new GameObject("Inputs", typeof(GenericInputs)).GetComponent<GenericInputs>();
        Make("Midi", inputs.gameObject, typeof(MidiInputModule));
        Make("Keyboard", inputs.gameObject, typeof(KeyboardInputModule));
        inputs.noteShorteningLength = 1;
        inputs.backgroundMusic = Make("Music", inputs.gameObject, typeof(AudioSource)).GetComponent<AudioSource>();
        inputs.backgroundMusic.Play();

        var piano = new GameObject("Piano", typeof(PianiManager)).GetComponent<PianiManager>();
        for (int i = 0; i < Letters.Length; i++)
        {
            var source = Make("Note" + Letters[i], piano.gameObject, typeof(AudioSource)).GetComponent<AudioSource>();
            // Fields are found by name through reflection; a missing Note field makes GetField
            // return null and SetValue throw.
            typeof(PianiManager).GetField("Note" + (i + 1)).SetValue(piano, source);
        }

        var beetle = new GameObject("Beetle", typeof(BettleAnimation)).GetComponent<BettleAnimation>();
        beetle.bettlePart = new List<Transform>();
        for (int i = 0; i < 12; i++)
        {
            var part = Make("Part" + i, beetle.gameObject, typeof(MeshFilter));
            // Blank placeholder meshes; the last has too few vertices to show.
            part.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertexCount = i == 11 ? 2 : 24 };
            // Lays the twelve parts out on a grid four wide: part 5 sits at (1, 1, 0) and part 11
            // at (3, 2, 0).
            part.transform.localPosition = new Vector3(i % 4, i / 4, 0);
            beetle.bettlePart.Add(part.transform);
        }

        var variables = new GameObject("Variables", typeof(InMemoryVariableStorage)).GetComponent<InMemoryVariableStorage>();
        variables.SetValue("$name", new Yarn.Value("Scarab"));

        var dialogue = new GameObject("Dialogue", typeof(DuetDialogueUI)).GetComponent<DuetDialogueUI>();
        dialogue.inputs = inputs;
        dialogue.textContainerLeft = left.transform;
        dialogue.textContainerRight = right.transform;
        dialogue.textPromptPrefabs = bubble;
        dialogue.variableStorage = variables;
        dialogue.dialogueOptionPrefab = option;
        dialogue.dialogueOptionParent = optionParent.transform;
        dialogue.uIController = ui;
        dialogue.bettleAnimation = beetle;
        inputs.duetDialogue = dialogue;
        inputs.pianoManager = piano;

        var runner = new GameObject("DialogueRunner", typeof(DialogueRunner)).GetComponent<DialogueRunner>();
        // The runner gets the whole story text; only the start node differs between the two
        // scenes.
        runner.yarnScript = story;
        runner.startNode = startNode;
        runner.dialogueUI = dialogue;
    }

    /// <summary>
    /// Creates a child object; root objects are made with new GameObject directly.
    /// </summary>
    private static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        var made = new GameObject(name, components);
        made.transform.SetParent(parent.transform);
        return made;
    }

    /// <summary>
    /// Presses a typed line's letters among QWERTYUIOP together and sends its numbers as MIDI
    /// note-ons, as the device would; the returned action releases them all.
    /// </summary>
    public static Action Press(string chord)
    {
        // Letters outside QWERTYUIOP are dropped and case is ignored: "qa 60 64" presses only Q. A
        // repeated letter presses the same key twice, which Input's sets count as one.
        var keys = chord.ToUpperInvariant().Where(c => Letters.Contains(c)).Select(c => Enum.Parse<KeyCode>(c.ToString())).ToList();
        // Every run of digits is one note, even between letters: "qa 60 64" sends 60 and 64, and
        // "e12r" sends 12.
        var notes = Regex.Matches(chord, @"\d+").Select(m => int.Parse(m.Value)).ToList();
        keys.ForEach(Input.Press);
        // With no listener registered the delegate is null and the notes go nowhere; velocity is
        // always 1.
        notes.ForEach(note => MidiMaster.noteOnDelegate?.Invoke(MidiChannel.All, note, 1));
        // The closure keeps the same key and note lists, so the release undoes exactly this chord.
        return () =>
        {
            keys.ForEach(Input.Release);
            notes.ForEach(note => MidiMaster.noteOffDelegate?.Invoke(MidiChannel.All, note));
        };
    }

    public static void Main()
    {
        // story.yarn must sit next to the executable; ReadAllText throws if it is missing, before
        // any frame runs.
        RegisterScenes(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "story.yarn")));
        // Only requests the load; scene 0 is built at the end of the first Frame call.
        SceneManager.LoadScene(0);
        var typed = new ConcurrentQueue<string>();
        bool inputEnded = false;
        // Console.ReadLine blocks, so reading runs on its own thread and frames keep going;
        // IsBackground lets the process end while that thread still waits.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) typed.Enqueue(line);
            inputEnded = true;
        }) { IsBackground = true }.Start();

        var releases = new List<(float time, Action release)>();
        var clock = Stopwatch.StartNew();
        // Runs until Quit is requested, or until input has ended and every typed line has been
        // taken from the queue.
        for (int frame = 1; !Application.quitRequested && !(inputEnded && typed.IsEmpty); frame++)
        {
            while (typed.TryDequeue(out var chord)) releases.Add((Time.time + ChordLength, Press(chord)));
            // ToList snapshots the due entries so that removing them does not disturb the
            // enumeration; a chord pressed at time 1.0 is released on the first frame with
            // Time.time at least 1.3.
            foreach (var due in releases.Where(r => r.time <= Time.time).ToList())
            {
                due.release();
                releases.Remove(due);
            }
            Player.Frame(FrameTime);
            // How far the game clock is ahead of real time: frame 60 is due at 1.0 s, so at 0.98 s
            // elapsed the loop sleeps 0.02 s; when it is behind, the next frame runs at once.
            var ahead = frame * FrameTime - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }
}
