/*
 * Signal payload that carries the data, sound and scene managers to objects in newly loaded
 * scenes.
 */
using UnityEngine;

public struct SignalFeedManagerUsers
{
    public DataManager dataManager;
    public SoundManager soundManager;
    public SceneController sceneController;

    public SignalFeedManagerUsers(DataManager dataManager, SoundManager soundManager, SceneController sceneController)
    {
        this.dataManager = dataManager;
        this.soundManager = soundManager;
        this.sceneController = sceneController;
    }
}
