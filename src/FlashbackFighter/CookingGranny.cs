using UnityEngine;

namespace FlashbackFighter
{
    /// <summary>
    /// Granny at the cooking table, walking between the pie tins, the mixer and the berry bowl
    /// while the table's steps drive her animator.
    /// </summary>
    public class CookingGranny : MonoBehaviour
    {
        public Animator anim;

        /// <summary>
        /// Walks to the given x, keeping her height.
        /// </summary>
        public void MoveTo(float x)
        {
            LerpPosition lerp = GetComponent<LerpPosition>();
            lerp.Position = new Vector2(x, transform.position.y);
        }
    }
}
