/*
 * Presents Yarn dialogue for two speakers, P1 and P2, plus BOTH. A "Name:" prefix sends a line to
 * the left or right text container. Options are picked by playing the key written as each option's
 * prefix. Custom commands pause the dialogue for key presses, song playback or scene loads, or
 * they advance BettleAnimation. Each handler starts a coroutine and keeps Yarn's callback, which
 * runs only after prompts and animations finish. GenericInputs reports keys through OnKeyUpdate
 * and SelectOption, and its playback ends the pause through SkipText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;

public class DuetDialogueUI : DialogueUIBehaviour
{
    /// <summary>
    /// Captures a leading word followed by a colon, with an optional space before the colon; for
    /// "P2: Hello" group 1 is "P2".
    /// </summary>
    private const string NamePattern = @"^(\w+) ?:";
    public GenericInputs inputs;
    public Transform textContainerLeft;
    public Transform textContainerRight;
    public TextPromptComponents textPromptPrefabs;
    public VariableStorageBehaviour variableStorage;
    public ObjectPool<DialogueOptionUIComponents> dialogueOptionPool;
    public DialogueOptionUIComponents dialogueOptionPrefab;
    public Transform dialogueOptionParent;
    public UIController uIController;
    public BettleAnimation bettleAnimation;

    private bool userRequestedNextLine;
    private Action<int> currentOptionSelectionHandler;
    private bool waitingForOptionSelection;
    /// <summary>
    /// Number of keys that must be held at once to finish a play_any_key or play_two_key command; 0
    /// means no such wait.
    /// </summary>
    private int waitingForSimultaneousInput;
    /// <summary>
    /// Yarn's callback for a paused command; SkipText or PlayedAnyKeyCoroutine invokes it and then
    /// clears it.
    /// </summary>
    private Action onInputRequestComplete;
    /// <summary>
    /// Speaker of the last line; lines without a prefix keep this speaker, and dialogue starts as
    /// P1.
    /// </summary>
    private string lastUser = "P1";

    private void Awake()
    {
        // The pool must exist before RunOptions or ShowPromptAnyKey asks it for views.
        dialogueOptionPool = new ObjectPool<DialogueOptionUIComponents>(dialogueOptionPrefab, dialogueOptionParent);

    }

    public override Yarn.Dialogue.HandlerExecutionType RunLine(Yarn.Line line, IDictionary<string, string> strings, Action onComplete)
    {
        StartCoroutine(DoRunLine(line, strings, onComplete));
        // Yarn stays paused until DoRunLine calls onComplete.
        return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
    }

    private System.Collections.IEnumerator DoRunLine(Yarn.Line line, IDictionary<string, string> strings, Action onComplete)
    {
       

        yield return null;
        string text = line.Text;
        userRequestedNextLine = false;
        // Localized text from the table replaces the line's own text when the table holds the
        // line's ID.
        if (strings.ContainsKey(line.ID))
        {
            text = strings[line.ID];
        }

        // Extract username if a name prefix is present
        string username = "";
        ExtractUsername(ref text, ref username);
        string oldUser = lastUser;
        if (!string.IsNullOrEmpty(username))
        {
            lastUser = username;
        }

        // Only a change of speaker adds the 2 s pause, the chat fades and the 0.5 s pause;
        // consecutive lines by the same speaker skip all of them.
        if (oldUser != lastUser)
        {
            yield return new WaitForSeconds(2);
            if (lastUser == "P2")
            {
                // The first fade runs alongside; the line waits only for the second one.
                StartCoroutine(uIController.FadePlayerChat(true,false));
                yield return StartCoroutine(uIController.FadePlayerChat(false,true));

            }
            else if (lastUser == "BOTH")
            {
                StartCoroutine(uIController.FadePlayerChat(true,true));
                yield return StartCoroutine(uIController.FadePlayerChat(false, true));
            }
            else
            {
                // Any other speaker name, including P1, takes this branch.
                StartCoroutine(uIController.FadePlayerChat(true, true));
                yield return StartCoroutine(uIController.FadePlayerChat(false,false));

            }

            yield return new WaitForSeconds(0.5f);
        }



        // Check and replace variables [varname]
        text = CheckVars(text);

        if (lastUser == "BOTH")
        {
            // For BOTH the same text goes to both containers; the right prompt runs on its own,
            // and the line continues once the left one finishes.
            StartCoroutine( AnimateTextPrompt(text, textContainerRight));
            yield return (AnimateTextPrompt(text, textContainerLeft));
        }
        else
        {
            // P2 goes to the right container and every other speaker to the left.
            Transform container = lastUser == "P2" ? textContainerRight : textContainerLeft;
            yield return AnimateTextPrompt(text, container);
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.2f);
        // Resumes Yarn only after the prompt has been revealed and the short pause has passed.
        onComplete.Invoke();
    }

    /// <summary>
    /// Resumes a command that paused Yarn and drops any pending key wait; GenericInputs calls this
    /// when song playback ends.
    /// </summary>
    internal void SkipText()
    {
        onInputRequestComplete?.Invoke();
        onInputRequestComplete = null;
        waitingForSimultaneousInput = 0;
    }

    public System.Collections.IEnumerator AnimateTextPrompt(string text, Transform container)
    {
        var textPrompt = Instantiate(textPromptPrefabs, container);
        textPrompt.Refresh(text);
        Debug.Log(text);

        yield return (textPrompt.Spawn());
        // The hold scales with word count at 0.2 s per word, clamped to 0.3–2 s; a 4-word line
        // holds 0.8 s and a 12-word line holds 2 s. The order is spawn placeholder, hold, then
        // reveal the text.
        float delay = Mathf.Clamp( text.Split(' ').Length * 0.2f,0.3f,2f);
        yield return new WaitForSeconds(delay);
        yield return (textPrompt.Animate());
    }

    private static void ExtractUsername(ref string text, ref string username)
    {
        // If we have a name prefix in the form "Username:", extract it and
        // update the line to remove the name
        var match = Regex.Match(text, NamePattern);
        if (match.Success)
        {
            username = match.Groups[1].Value.Trim();

            // The same anchored pattern removes only the leading prefix; "P1 : hi" matches "P1 :"
            // and leaves "hi" after the trim.
            text = Regex.Replace(text, NamePattern, "").Trim();
        }
    }

    public override void RunOptions(Yarn.OptionSet optionsCollection, IDictionary<string, string> strings, Action<int> selectOption)
    {
        StartCoroutine(DoRunOptions(optionsCollection, strings, selectOption));
    }

    public System.Collections.IEnumerator DoRunOptions(Yarn.OptionSet optionsCollection, IDictionary<string, string> strings, Action<int> selectOption)
    {
        // The flag stays true until a selection or a key prompt clears it; the wait loop below
        // depends on it.
        waitingForOptionSelection = true;

        // We have options to present; record the callback
        // we'll send the selection to when it's time
        currentOptionSelectionHandler = selectOption;

        int optionIndex = 0;
        // Pairs each option (Key) with a pooled view (Value).
        foreach (var kp in dialogueOptionPool.ForEach(optionsCollection.Options))
        {
            Yarn.Line optionLine = kp.Key.Line;
            string text = optionLine.Text;

            // Do we have desired text for it?
            
            if (strings.ContainsKey(optionLine.ID))
            {
                // Yes! Return that.
                text = strings[optionLine.ID];
            }

            string username = "";
            // For options the prefix is the key that picks it: "Q: Yes" gives the title "Yes" and
            // the key "Q".
            ExtractUsername(ref text, ref username);

            var optionView = kp.Value;

            text = CheckVars(text);
            optionView.Refresh(text, username);

            // GenericInputs keeps this key-to-index map until ClearChoice; if two options share a
            // key, the later index wins.
            inputs.AddChoice(optionIndex, username);

            optionIndex++;
        }

        StartCoroutine(uIController.AnimatePromptCoroutine(true));
        // Keeps the coroutine alive until a selection is made; the result reaches Yarn through
        // currentOptionSelectionHandler, not from here.
        while (waitingForOptionSelection)
        {
            yield return null;

        }
    }

    public override Yarn.Dialogue.HandlerExecutionType RunCommand(Yarn.Command command, Action onComplete)
    {
        Debug.Log(command.Text);
        var commandStr = command.Text.Trim();
        // play_any_key finishes when one key is held; play_two_key needs two keys held at the same
        // time, because OnKeyUpdate receives the count of held keys.
        if (commandStr == "play_any_key")
        {
            waitingForSimultaneousInput = 1;
            onInputRequestComplete = onComplete;
            StartCoroutine(ShowPromptAnyKey());
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }
        else if (commandStr == "play_two_key")
        {
            waitingForSimultaneousInput = 2;
            onInputRequestComplete = onComplete;
            StartCoroutine(ShowPromptAnyKey());
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }
        else if (commandStr == "start_game")
        {
            // The callback is stored and runs only if SkipText or a key prompt invokes it later.
            SceneManager.LoadScene(1);
            onInputRequestComplete = onComplete;
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }
        else if(commandStr == "start_menu")
        {
            SceneManager.LoadScene(0);
            onInputRequestComplete = onComplete;
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }
        else if (commandStr == "exit_game")
        {
            Application.Quit();
            onInputRequestComplete = onComplete;
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }
        else if (commandStr == "advance_bettle")
        {

            // The advance commands start that many next parts at once and let the dialogue
            // continue without waiting for them.
            bettleAnimation.AnimateNextPart(1);    
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }
        else if (commandStr == "advance_bettle_two")
        {

            bettleAnimation.AnimateNextPart(2);
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }
        else if (commandStr == "advance_bettle_three")
        {

            bettleAnimation.AnimateNextPart(3);
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }
        else if (commandStr == "advance_bettle_four")
        {

            bettleAnimation.AnimateNextPart(4);
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }
        else if (commandStr == "advance_bettle_five")
        {

            bettleAnimation.AnimateNextPart(5);
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }
        else if (commandStr == "play_back_song")
        {

            // Stays paused until the playback coroutine in GenericInputs ends and calls SkipText.
            inputs.PlayBackSong();
            onInputRequestComplete = onComplete;
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }

        // Unrecognised commands are ignored and the dialogue continues.
        return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
    }

    public System.Collections.IEnumerator ShowPromptAnyKey()
    {
        // A one-element array yields a single pooled view for the "Press any key" prompt.
        foreach (var kp in dialogueOptionPool.ForEach(new int[1]))
        {
            kp.Value.RefreshAnyKey();
        }
        yield return StartCoroutine(uIController.AnimatePromptCoroutine(true));

    }

    public override void DialogueStarted()
    {
    }

    public override void DialogueComplete()
    {
    }

    public void MarkLineComplete()
    {
        userRequestedNextLine = true;
    }

    /// <summary>
    /// Called by buttons to make a selection.
    /// </summary>
    public void SelectOption(int index)
    {
        // A key that is still mapped but arrives after a selection was made is ignored here.
        if (waitingForOptionSelection == false)
        {
            Debug.LogWarning("An option was selected, but the dialogue UI was not expecting it.");
            return;
        }
        StartCoroutine(SelectOptionCoroutine(index));
    }

    public void OnKeyUpdate(int keyCount)
    {
        // keyCount is the number of keys held. During play_two_key the first key gives 1 and is
        // ignored, while the second gives 2 and completes the command. With no command waiting,
        // the required count is 0 and nothing happens.
        if (keyCount >= waitingForSimultaneousInput && waitingForSimultaneousInput != 0)
        {
            StartCoroutine(PlayedAnyKeyCoroutine());
            return;
        }
    }

    public System.Collections.IEnumerator PlayedAnyKeyCoroutine()
    {
        waitingForOptionSelection = false;
        // Cleared at once, so keys played during the hide animation start no second completion.
        waitingForSimultaneousInput = 0;
        inputs.ClearChoice();

        yield return StartCoroutine(uIController.AnimatePromptCoroutine(false));      
        

        onInputRequestComplete?.Invoke();
        onInputRequestComplete = null;
   }

    public System.Collections.IEnumerator SelectOptionCoroutine(int index)
    {
        waitingForOptionSelection = false;
        // The key map is cleared before the hide animation, so keys played during it select
        // nothing.
        inputs.ClearChoice();

        yield return StartCoroutine(uIController.AnimatePromptCoroutine(false));      

        
        // Yarn receives the index only after the prompt has been hidden.
        currentOptionSelectionHandler?.Invoke(index);
    }

    /// <summary>
    /// Copies the text one character at a time; characters between '[' and ']' are collected as a
    /// name and replaced by ParseVariable, so "Time [$time]" becomes "Time " followed by the value.
    /// </summary>
    string CheckVars(string input)
    {
        string output = string.Empty;

        bool isVar = false;
        string varName = string.Empty;

        for (int i = 0; i < input.Length; i++)
        {
            if (input[i] == '[')
            {
                isVar = true;
                varName = string.Empty;
            }
            else if (input[i] == ']')
            {
                isVar = false;
                output += ParseVariable(varName);
                varName = string.Empty;
            }
            else if (isVar)
            {
                varName += input[i].ToString();
            }
            else
            {
                output += input[i].ToString();
            }
        }
        return output;
    }

    string ParseVariable(string varName)
    {

        // Variable storage is checked first, then the built-in $time, which gives the seconds
        // since start. Any other name comes back as-is, without its brackets.
        if(variableStorage.GetValue(varName) != Yarn.Value.NULL)
        {
            return variableStorage.GetValue(varName).AsString;
        }
        else if(varName == "$time")
        {
            return Time.time.ToString();
        }
        return varName;
    }

}
