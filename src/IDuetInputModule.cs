using UnityEngine.Events;

/// <summary>
/// A source of key events carrying the key letter; GenericInputs registers with every one among
/// its children.
/// </summary>
public interface IDuetInputModule
{
    void RegisterKeyPlayedEvent(UnityAction<string> action);
    void UnregisterKeyPlayedEvent(UnityAction<string> action);
    void RegisterKeyStartedEvent(UnityAction<string> action);
    void UnregisterKeyStartedEvent(UnityAction<string> action);
}
