/*
 * Reloads the active scene by name, restarting it, on a key press or a call to Reload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadScene : MonoBehaviour {
    public KeyCode key;
    
    void Update() {
        if(Input.GetKeyDown(key)) {
            Reload();
        }
    }

    public void Reload() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
