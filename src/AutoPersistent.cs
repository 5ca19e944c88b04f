/*
 * Loads the scene named PersistentScene whenever this component wakes in any other active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoPersistent : MonoBehaviour {

    private void Awake()
    {
        if(SceneManager.GetActiveScene().name != "PersistentScene") {
            SceneManager.LoadScene("PersistentScene");
        }
    }
}
