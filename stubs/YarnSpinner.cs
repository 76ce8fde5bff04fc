// Stand-in for Yarn Spinner, the dialogue engine: its types as the project calls them, a small
// dialogue runner for scripts of nodes, lines, commands and options, and an in-memory variable store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Yarn
{
    public class Value
    {
        public static readonly Value NULL = new Value(null);
        private readonly object value;

        public Value(object value)
        {
            this.value = value;
        }

        public string AsString { get { return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); } }
    }

    public class Line
    {
        public string ID;
        public string Text;
    }

    public class Option
    {
        public Line Line;
    }

    public class OptionSet
    {
        public Option[] Options;
    }

    public class Command
    {
        public string Text;
    }

    public class Dialogue
    {
        public enum HandlerExecutionType { PauseExecution, ContinueExecution }
    }
}

namespace Yarn.Unity
{
    public abstract class DialogueUIBehaviour : MonoBehaviour
    {
        public abstract Dialogue.HandlerExecutionType RunLine(Line line, IDictionary<string, string> strings, Action onComplete);
        public abstract void RunOptions(OptionSet optionsCollection, IDictionary<string, string> strings, Action<int> selectOption);
        public abstract Dialogue.HandlerExecutionType RunCommand(Command command, Action onComplete);
        public virtual void DialogueStarted() { }
        public virtual void DialogueComplete() { }
    }

    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract Value GetValue(string variableName);
    }

    /// <summary>Variables that the host sets; an unknown name answers Value.NULL.</summary>
    public class InMemoryVariableStorage : VariableStorageBehaviour
    {
        private readonly Dictionary<string, Value> variables = new Dictionary<string, Value>();

        public void SetValue(string variableName, Value value)
        {
            variables[variableName] = value;
        }

        public override Value GetValue(string variableName)
        {
            return variables.TryGetValue(variableName, out var value) ? value : Value.NULL;
        }
    }

    /// <summary>
    /// Runs a script of nodes ("title: Name", "---", body, "==="). In a body, "&lt;&lt;text&gt;&gt;" is a command,
    /// "[[text|Node]]" an option offered when the body ends, and any other line a line. A node that
    /// ends with no options ends the dialogue.
    /// </summary>
    public class DialogueRunner : MonoBehaviour
    {
        public string yarnScript;
        public string startNode = "Start";
        public DialogueUIBehaviour dialogueUI;

        private void Start()
        {
            // This stub always starts the dialogue when the component starts, while Yarn Spinner's
            // runner does so only when its start-automatically setting is on.
            StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            // The raw script text is read line by line here, so built-in Yarn statements such as
            // <<set>> and <<if>> reach RunCommand as plain commands, unlike Yarn Spinner, which
            // compiles the script and handles those statements itself.
            var nodes = Parse(yarnScript);
            var strings = new Dictionary<string, string>();
            dialogueUI.DialogueStarted();
            for (var node = startNode; node != null;)
            {
                var options = new List<Option>();
                var targets = new List<string>();
                int lineNumber = 0;
                foreach (var statement in nodes[node])
                {
                    var id = node + "-" + lineNumber++;
                    if (statement.StartsWith("[[") && statement.EndsWith("]]"))
                    {
                        var parts = statement.Substring(2, statement.Length - 4).Split('|');
                        strings[id] = parts[0];
                        options.Add(new Option { Line = new Line { ID = id, Text = parts[0] } });
                        targets.Add(parts[parts.Length - 1].Trim());
                        continue;
                    }
                    bool complete = false;
                    Dialogue.HandlerExecutionType result;
                    if (statement.StartsWith("<<") && statement.EndsWith(">>"))
                    {
                        result = dialogueUI.RunCommand(new Command { Text = statement.Substring(2, statement.Length - 4) }, () => complete = true);
                    }
                    else
                    {
                        strings[id] = statement;
                        result = dialogueUI.RunLine(new Line { ID = id, Text = statement }, strings, () => complete = true);
                    }
                    while (result == Dialogue.HandlerExecutionType.PauseExecution && !complete)
                    {
                        yield return null;
                    }
                }
                node = null;
                if (options.Count > 0)
                {
                    int chosen = -1;
                    dialogueUI.RunOptions(new OptionSet { Options = options.ToArray() }, strings, index => chosen = index);
                    while (chosen < 0)
                    {
                        yield return null;
                    }
                    node = targets[chosen];
                }
            }
            dialogueUI.DialogueComplete();
        }

        private static Dictionary<string, List<string>> Parse(string script)
        {
            var nodes = new Dictionary<string, List<string>>();
            string title = null;
            List<string> body = null;
            foreach (var line in script.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                if (body == null && line.StartsWith("title:")) title = line.Substring(6).Trim();
                else if (body == null && line == "---") nodes[title] = body = new List<string>();
                else if (line == "===") body = null;
                else body?.Add(line);
            }
            return nodes;
        }
    }
}
