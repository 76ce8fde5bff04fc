using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one AudioSource for each of the ten key letters; an unknown letter plays nothing.
/// </summary>
public class PianiManager : MonoBehaviour
{
    public AudioSource Note1;
    public AudioSource Note2;
    public AudioSource Note3;
    public AudioSource Note4;
    public AudioSource Note5;
    public AudioSource Note6;
    public AudioSource Note7;
    public AudioSource Note8;
    public AudioSource Note9;
    public AudioSource Note10;
    /// <summary>
    /// Seek position set after Play; the default is negative.
    /// </summary>
    public float Delay=-0.1f;
    public float fadeOutDuration = 1f;
    /// <summary>
    /// The fade started by each source's last release; pressing the key again stops it.
    /// </summary>
    private readonly Dictionary<AudioSource, IEnumerator> fadeOuts = new Dictionary<AudioSource, IEnumerator>();

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void StartNote(string noteName)
    {
        var s = GetSource(noteName);
        if (s)
        {
            if (fadeOuts.TryGetValue(s, out var fadeOut))
            {
                StopCoroutine(fadeOut);
            }
            s.Play();
            // Volume is reset because an earlier fade may have lowered it.
            s.volume = 1;
            s.time = Delay;
        }
    }

    public AudioSource GetSource(string noteName)
    {

        switch (noteName)
        {
            case "Q": return Note1;
            case "W": return Note2;
            case "E": return Note3;
            case "R": return Note4;
            case "T": return Note5;
            case "Y": return Note6;
            case "U": return Note7;
            case "I": return Note8;
            case "O": return Note9;
            case "P": return Note10;
        }
        return null;
    }

    public void EndNote(string noteName)
    {
        AudioSource source = GetSource(noteName);
        if (source)
        {
            IEnumerator fadeOutCoroutine = FadeOutCoroutine(source, fadeOutDuration);
            fadeOuts[source] = fadeOutCoroutine;
            StartCoroutine(fadeOutCoroutine);
        }
    }

    /// <summary>
    /// Fades the volume to targetVolume over duration seconds, then stops the source only when it
    /// faded to zero, so background music lowered or raised by a fade keeps playing.
    /// </summary>
    public IEnumerator FadeOutCoroutine(AudioSource source, float duration, float targetVolume= 0)
    {
        float baseVolume = source.volume;
        float timer = 0;
        timer += Time.deltaTime;
        while (timer < duration)
        {
            float interpolation = timer / duration;
            source.volume = Mathf.Lerp(baseVolume, targetVolume, interpolation);

            yield return true;
            timer += Time.deltaTime;
        }
        source.volume = targetVolume;
        if (targetVolume == 0)
        {
            source.Stop();
        }
    }
}
