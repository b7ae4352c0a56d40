using UnityEngine;

namespace Academy
{
    /// <summary>
    /// Has no members in the shown code.
    /// </summary>
    public class CharacterIconBindLoad : MonoBehaviour
    {
    }
}
