// Stand-in for MidiJack, the MIDI input plug-in: no device is read here. The host, standing in for
// the keyboard, invokes MidiMaster's two delegates itself.
namespace MidiJack
{
    public enum MidiChannel { Ch1, All }

    public delegate void NoteOnDelegate(MidiChannel channel, int note, float velocity);
    public delegate void NoteOffDelegate(MidiChannel channel, int note);

    public static class MidiMaster
    {
        public static NoteOnDelegate noteOnDelegate;
        public static NoteOffDelegate noteOffDelegate;
    }
}
