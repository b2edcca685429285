/*
 * Runs MachinePhotobooth.CaptureAll once when its scene starts, then destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MachinePhotoboothTrigger : MonoBehaviour
{
    /// <summary>
    /// Under Application.dataPath, which in the Unity Editor is the project's Assets folder.
    /// </summary>
    private static readonly string OutputFolder = Path.Combine(Application.dataPath, "Resources", "2D", "MachineArt");

    void Start()
    {
        StartCoroutine(RunAndCleanUp(gameObject));
    }

    IEnumerator RunAndCleanUp(GameObject host)
    {
        Debug.Log("MachinePhotobooth: Starting - capturing all machines to " + OutputFolder + "...");
        yield return CaptureAll();
        Destroy(host);
        Debug.Log("MachinePhotobooth: Finished.");
    }

    IEnumerator CaptureAll()
    {
        List<string> writtenPaths = new List<string>();
        yield return MachinePhotobooth.CaptureAll(OutputFolder, writtenPaths);
    }
}
