/*
 * Inspector data for one clip: a name, pitch 0.1 to 3, volume 0 to 1 and looping, plus a hidden
 * AudioSource slot.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;

    [Range(0.1f, 3f)]
    public float pitch;

    [Range(0f, 1f)]
    public float volume;
    public bool loop;

    [HideInInspector]
    public AudioSource source;
}
