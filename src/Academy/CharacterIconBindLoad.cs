using System;
using System.Collections;
using UnityEngine;

namespace Academy
{
    /// <summary>
    /// Binds the character icon pack to the game's binder, from which the bust-up icons load their
    /// parts.
    /// </summary>
    public class CharacterIconBindLoad : MonoBehaviour
    {
        private const string CpkName = "charaicon.cpk";

        /// <summary>
        /// A pack that is already bound is not bound again. in_end is called when binding ends.
        /// </summary>
        public IEnumerator SetCRI(Action in_end = null)
        {
            yield return StartCoroutine(GameSystem.binder.BindCpk(this, CRI.BindModule.installTargetPath, CpkName));
            if (in_end != null)
            {
                in_end();
            }
        }
    }
}
