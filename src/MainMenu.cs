using UnityEngine;

/// <summary>
/// Empty component; placing it in a scene adds no behaviour.
/// </summary>
public class MainMenu : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
