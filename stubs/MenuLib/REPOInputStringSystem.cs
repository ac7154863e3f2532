// A small replacement for the MenuLib mod's text field: whether any of its fields has focus,
// which the host's side sets.
using UnityEngine;

namespace MenuLib.MonoBehaviors
{
    public class REPOInputStringSystem : MonoBehaviour
    {
        public static bool hasAnyFocus;
    }
}
