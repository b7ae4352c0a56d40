using UnityEngine;

namespace Academy.CharacterDetail
{
    /// <summary>
    /// Base of the views the character detail controller creates: each one sets itself up in
    /// Initialize and lets go of what it holds in Release.
    /// </summary>
    public abstract class CharacterDetailBase : MonoBehaviour
    {
        public abstract void Initialize();

        public abstract void Release();
    }
}
