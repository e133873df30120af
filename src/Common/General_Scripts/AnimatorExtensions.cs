/*
 * Extension method telling whether layer 0 of an Animator is currently in the named state.
 */
using UnityEngine;

namespace AnimatorExtensions
{
    public static class AnimatorExtensions
    {
        public static bool IsState(this Animator value, string name)
        {
            return(value.GetCurrentAnimatorStateInfo(0).IsName(name));
        }
    }
}
