using UnityEngine;

/// <summary>
/// Empty placeholder component with no state or per-frame work.
/// </summary>
public class PlayerDeck : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
