using UnityEngine;

/// <summary>
/// Plays the sound effects; with no AudioManager in the scene, Play does nothing.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    static AudioManager instance;

    /// <summary>
    /// One clip per SFX.Type, in its order.
    /// </summary>
    [SerializeField]
    AudioClip[] clips;

    AudioSource audioSource;

    void Awake()
    {
        instance = this;
        audioSource = GetComponent<AudioSource>();
    }

    public static void Play(SFX.Type type)
    {
        if (instance != null)
        {
            instance.audioSource.PlayOneShot(instance.clips[(int)type]);
        }
    }
}
