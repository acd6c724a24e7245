/*
 * Wraps Animator setters so a parameter name the controller lacks is skipped instead of passed to
 * the Animator. HasParameter scans the parameters linearly and matches by name only, not by type.
 */
using UnityEngine;

public class CustomAnimator : MonoBehaviour
{
    public static void SafeSetBool(Animator anim, string boolName, bool boolVal)
    {
        if (HasParameter(boolName, anim))
        {
            anim.SetBool(boolName, boolVal);
        }
    }

    public static void SafeSetTrigger(Animator anim, string triggerName)
    {
        if(HasParameter(triggerName, anim))
        {
            anim.SetTrigger(triggerName);
        }
    }

    public static void SafeResetTrigger(Animator anim, string triggerName)
    {
        if (HasParameter(triggerName, anim))
        {
            anim.ResetTrigger(triggerName);
        }
    }

    public static bool HasParameter(string paramName, Animator animator)
    {
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }
        return false;
    }
}
