using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MidiJack;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds the scene with the example's builder and a short story, then plays it frame by
/// frame at a fixed step; engine state is static, so the tests share one class and run in turn.
/// </summary>
public class GameTests
{
    private const string Left = "Canvas/LeftChat/TextPrompt(Clone)/Text: ";
    private const string Right = "Canvas/RightChat/TextPrompt(Clone)/Text: ";
    private const string Option = "Canvas/Prompt/Options/Option(Clone)/";
    private readonly StringWriter screen = new StringWriter();

    /// <summary>
    /// One entry per line the scene wrote to the console, as "path: text", in the order written.
    /// </summary>
    private List<string> Shown => screen.ToString().Split(Environment.NewLine).ToList();

    private void Start(string story)
    {
        // Engine and MIDI state is static and outlives a test, so each start clears what an
        // earlier test may have left.
        MidiMaster.noteOnDelegate = null;
        MidiMaster.noteOffDelegate = null;
        typeof(MidiInputModule).GetProperty(nameof(MidiInputModule.IsMidiUsed)).SetValue(null, false);
        Application.quitRequested = false;
        // Everything the scene prints is captured here, and the checks read it back through Shown.
        Console.SetOut(screen);
        Game.RegisterScenes(story);
        SceneManager.LoadScene(0);
    }

    private static string Menu(string body, string otherNodes = "")
    {
        return "title: Menu\n---\n" + body + "\n===\n" + otherNodes;
    }

    private static void Run(float seconds)
    {
        // Float steps can add one frame past the asked time; the checks allow that slack.
        for (float t = 0; t < seconds; t += Game.FrameTime)
        {
            Player.Frame(Game.FrameTime);
        }
    }

    private static void Play(string chord)
    {
        // The key stays held for a whole chord before it is released.
        var release = Game.Press(chord);
        Run(Game.ChordLength);
        release();
    }

    [Fact]
    public void LinesGoToTheirSpeakersColumns()
    {
        Start(Menu("P1: one\nBOTH: two\nP2: three\nfour"));
        Run(16);
        var shown = Shown;
        // The typing dots must come before the line they stand for.
        Assert.True(shown.IndexOf("Canvas/LeftChat/TextPrompt(Clone)/Dots: ...") < shown.IndexOf(Left + "one"));
        Assert.Subset(shown.ToHashSet(), new HashSet<string> { Left + "one", Left + "two", Right + "two", Right + "three", Right + "four" });
        Assert.DoesNotContain(Left + "three", shown);
        Assert.DoesNotContain(Left + "four", shown);
        var ui = Object.FindObjectOfType<UIController>();
        // The last line had no speaker and went right like P2's, so only the right column is left
        // opaque.
        Assert.Equal(0, ui.playerOneChat.alpha);
        Assert.Equal(1, ui.playerTwoChat.alpha);
    }

    [Fact]
    public void VariablesAreShownByValue()
    {
        Start(Menu("P1: hi [$name] at [$time] and [x]\nP1: kept [dropped"));
        Run(5);
        // $name and $time are replaced by values, the time in any numeric format; [x] without a $
        // stays as plain text.
        Assert.Contains(Shown, line => Regex.IsMatch(line, @"Text: hi Scarab at \d[\d.,E+-]* and x$"));
        // An unclosed bracket drops the rest of the line but keeps what came before it.
        Assert.Contains(Left + "kept ", Shown);
        Assert.DoesNotContain("dropped", screen.ToString());
    }

    private static string ChoiceStory(string first, string second, string nodeB = "P1: went B")
    {
        // The first option leads to A and the second to B; a different nodeB can offer further
        // options.
        return Menu($"[[{first}|A]]\n[[{second}|B]]", "title: A\n---\nP1: went A\n===\ntitle: B\n---\n" + nodeB + "\n===");
    }

    [Fact]
    public void KeyReleasePicksItsOption()
    {
        Start(ChoiceStory("Q: left", "W: right"));
        Run(1);
        Assert.Contains(Option + "Title: right", Shown);
        Assert.Contains(Option + "Key: W", Shown);
        Play("w");
        Run(2);
        Assert.Contains(Left + "went B", Shown);
        Assert.DoesNotContain(Left + "went A", Shown);
        Assert.Equal(0, Object.FindObjectOfType<UIController>().prompt.alpha);
    }

    [Fact]
    public void RepeatedKeyPicksTheLastOption()
    {
        Start(ChoiceStory("Q: first", "Q: second"));
        Run(1);
        // Both options share Q, and releasing it must choose the later one, B.
        Play("q");
        Run(2);
        Assert.Contains(Left + "went B", Shown);
    }

    [Fact]
    public void MidiNotePicksItsLetterAndLightsPianoKeys()
    {
        Start(ChoiceStory("Q: low", "T: middle", "[[Y: next|A]]"));
        Run(1);
        // Note 60 picks the T option, whose node B offers the Y option that is checked next.
        Play("60");
        Run(1);
        Assert.Contains(Option + "Title: next", Shown);
        var entry = Object.FindObjectOfType<DialogueOptionUIComponents>();
        Assert.Equal("", entry.keyClueText.text);
        entry.pianoIcon.ShowNote(47);
        // Icon i stands for note i + 48, so 0 can only mean an unlit icon.
        var lit = entry.pianoIcon.notesIcons.Select((icon, i) => icon.GetComponent<Image>().color.Equals(Color.red) ? i + 48 : 0);
        Assert.Equal(new[] { 61, 62 }, lit.Where(note => note != 0));
    }

    [Fact]
    public void KeyPlaysItsNoteAndReleaseFadesItOut()
    {
        Start(Menu("P1: hi"));
        Run(0.5f);
        var release = Game.Press("e");
        Run(0.3f);
        Assert.Contains("Piano/NoteE: play", Shown);
        release();
        Run(0.5f);
        var note = Object.FindObjectOfType<PianiManager>().GetSource("E");
        // The volume must be between full and silent, so the note is still fading and not yet
        // stopped.
        Assert.InRange(note.volume, 0.01f, 0.9f);
        // Pressed again while it fades, the note plays on at full volume.
        release = Game.Press("e");
        Run(1);
        Assert.True(note.isPlaying);
        Assert.Equal(1, note.volume);
        release();
        Run(1.5f);
        Assert.Contains("Piano/NoteE: stop", Shown);
    }

    [Fact]
    public void TwoKeyPromptWaitsForTwoHeldKeys()
    {
        Start(Menu("<<play_any_key>>\n<<play_two_key>>\nP1: done"));
        Run(1);
        Assert.Contains(Option + "Title: Press any key", Shown);
        // A second key while the any-key prompt hides must not also answer the two-key prompt.
        var releaseQ = Game.Press("q");
        Run(0.1f);
        // W is pressed and released while Q is still held.
        Play("w");
        releaseQ();
        Run(2);
        Assert.DoesNotContain(Left + "done", Shown);
        releaseQ = Game.Press("q");
        Run(2);
        Assert.DoesNotContain(Left + "done", Shown);
        var releaseW = Game.Press("w");
        Run(2);
        Assert.Contains(Left + "done", Shown);
        releaseQ();
        releaseW();
    }

    [Fact]
    public void SongIsPlayedBackAndTheMusicGoesOn()
    {
        Start(Menu("P1: play three notes now please ok\n<<play_back_song>>\nP1: after"));
        Run(0.5f);
        Play("q");
        Play("w");
        Play("e");
        // Only lines after this count are replay, so the notes played by hand are not counted
        // twice.
        int played = Shown.Count;
        Run(8);
        var replayed = Shown.Skip(played).Where(line => line.StartsWith("Piano/Note") && line.EndsWith(": play"));
        Assert.Equal(new[] { "Piano/NoteQ: play", "Piano/NoteW: play", "Piano/NoteE: play" }, replayed);
        Assert.Contains(Left + "after", Shown);
        var music = Object.FindObjectOfType<GenericInputs>().backgroundMusic;
        Assert.True(music.isPlaying);
        Assert.InRange(music.volume, 0.9f, 1);
    }

    [Fact]
    public void BeetlePartsScatterAndFlyHome()
    {
        Start(Menu("P1: wait\n<<advance_bettle_three>>\nP1: more\n<<advance_bettle_five>>\n<<advance_bettle_four>>"));
        // The parts are still at their authored poses after the first frame; they scatter on the
        // next.
        Player.Frame(Game.FrameTime);
        var beetle = Object.FindObjectOfType<BettleAnimation>();
        var authored = beetle.bettlePart.Select(part => part.localPosition).ToList();
        Func<int> home = () => beetle.bettlePart.Where((part, i) => part.localPosition.Equals(authored[i])).Count();
        Player.Frame(Game.FrameTime);
        Assert.Equal(0, home());
        Run(2);
        Assert.Equal(3, home());
        Run(2);
        Assert.Equal(12, home());
        // Replayed, the reconstruction scatters it again first; replayed while parts are still
        // scattered, it brings them to their authored poses all the same.
        beetle.StartCoroutine(beetle.AnimateFullReconstruction());
        Assert.Equal(0, home());
        Run(1);
        beetle.StartCoroutine(beetle.AnimateFullReconstruction());
        Run(7);
        Assert.Equal(12, home());

        // The part is held here so the check below can see it was destroyed, which makes a Unity
        // object test false.
        var emptyPart = beetle.bettlePart[11];
        // The method is not public, so it is found by its context-menu label and invoked by
        // reflection.
        typeof(BettleAnimation).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(m => m.GetCustomAttribute<ContextMenuAttribute>()?.menuItem == "Remove Empty Mesh")
            .Invoke(beetle, null);
        Assert.Equal(11, beetle.bettlePart.Count);
        Assert.False(emptyPart);
    }

    [Fact]
    public void ScenesLoadAndTheGameQuits()
    {
        Start(Menu("P1: menu\n[[Q: play|Play]]\n[[W: quit|Quit]]",
            "title: Play\n---\n<<start_game>>\n===\ntitle: Quit\n---\n<<exit_game>>\n===\ntitle: Game\n---\nP1: game\n<<start_menu>>\n==="));
        Run(2);
        Play("q");
        Run(1);
        Assert.Equal("Game", Object.FindObjectOfType<Yarn.Unity.DialogueRunner>().startNode);
        Run(3);
        Assert.Contains(Left + "game", Shown);
        // Menu shows twice: once at start and once after start_menu in Game brings it back.
        Assert.Equal(2, Shown.Count(line => line == Left + "menu"));
        Play("w");
        Run(1);
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void NotesSortByPitch()
    {
        // The second argument does not set the order: middle has 0 yet sorts between the others,
        // by the first argument.
        var low = new chosenNote(48, 2, "Q");
        var middle = new chosenNote(60, 0, "T");
        var high = new chosenNote(72, 1, "P");
        var notes = new List<chosenNote> { high, low, middle };
        notes.Sort();
        Assert.Equal(new[] { low, middle, high }, notes);
        Assert.True(high.CompareTo(low) > 0 && low.CompareTo(high) < 0);
        // By the IComparable rule, any instance compares greater than null.
        Assert.Equal(1, low.CompareTo(null));
    }
}
