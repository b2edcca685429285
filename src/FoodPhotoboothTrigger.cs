/*
 * On Start, runs FoodPhotobooth.CaptureAll as a coroutine, writing into the ItemArt folder under
 * Application.dataPath's Resources/2D, then destroys its own GameObject once every capture has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FoodPhotoboothTrigger : MonoBehaviour {
    static readonly string OutputFolder = Path.Combine(
        Application.dataPath,
        "Resources", 
        "2D",
        "ItemArt"
    );
    
    void Start() {
        StartCoroutine(RunAndCleanUp(gameObject));
    }

    IEnumerator RunAndCleanUp(GameObject host) {
        Debug.Log("FoodPhotobooth: Starting - capturing all items to " + OutputFolder + "...");
        yield return CaptureAll();

        // cleans-up on finish
        Destroy(host); 
        Debug.Log("FoodPhotobooth: Finished.");
    }

    IEnumerator CaptureAll() {
        var writtenPaths = new List<string>();
        yield return FoodPhotobooth.CaptureAll(OutputFolder, writtenPaths);
    }
}
