/*
 * Polls a fixed set of ten letter keys each frame and passes each key's name, such as "Q", to the
 * listeners registered through the interface methods.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Reads the ten computer keyboard keys Q to P: a key going down starts its note and a key coming
/// up plays it.
/// </summary>
public class KeyboardInputModule : MonoBehaviour, IDuetInputModule
{
    /// <summary>
    /// The array's order is the order in which events fire within one frame, Q first and P last.
    /// </summary>
    private static readonly KeyCode[] keys = { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.I, KeyCode.O, KeyCode.P };
    public GenericInputs.KeyPlayedEvent OnKeyPlayedEvent = new GenericInputs.KeyPlayedEvent();
    public GenericInputs.KeyPlayedEvent OnKeyStartedEvent = new GenericInputs.KeyPlayedEvent();

    public void RegisterKeyPlayedEvent(UnityAction<string> action) { OnKeyPlayedEvent.AddListener(action); }
    public void UnregisterKeyPlayedEvent(UnityAction<string> action) { OnKeyPlayedEvent.RemoveListener(action); }
    public void RegisterKeyStartedEvent(UnityAction<string> action) { OnKeyStartedEvent.AddListener(action); }
    public void UnregisterKeyStartedEvent(UnityAction<string> action) { OnKeyStartedEvent.RemoveListener(action); }

    void Update()
    {
        foreach (var key in keys)
        {
            if (Input.GetKeyDown(key))
            {
                // A key pressed and released in the same frame fires its started event before its
                // played one.
                OnKeyStartedEvent.Invoke(key.ToString());
            }
            if (Input.GetKeyUp(key))
            {
                OnKeyPlayedEvent.Invoke(key.ToString());
            }
        }
    }
}
