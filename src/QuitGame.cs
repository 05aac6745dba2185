/*
 * Quits the application when the chosen key is pressed or Quit is called.
 */
using UnityEngine;

public class QuitGame : MonoBehaviour {
    public KeyCode key;
    
    void Update() {
        if(Input.GetKeyDown(key)) {
            Quit();
        }
    }

    public void Quit() {
        Application.Quit();
    }
}
