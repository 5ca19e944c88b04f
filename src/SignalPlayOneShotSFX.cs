/*
 * Signal payload that asks SoundManager to play a one-shot sound effect.
 */
using UnityEngine;

public struct SignalPlayOneShotSFX
{
    public AudioClip audioClip;

    public SignalPlayOneShotSFX(AudioClip audioClip)
    {
        this.audioClip = audioClip;
    }
}
