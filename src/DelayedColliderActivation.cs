using UnityEngine;

/// <summary>
/// Used to turn-on a collider after a set amount of time. Useful for avoiding accidental button taps when
/// some buttons are shown at a certain part of a tap.
/// </summary>
public class DelayedColliderActivation : MonoBehaviour
{
    [SerializeField]
    private Collider m_collider_to_enable;
    [SerializeField]
    private float m_time_before_enable = 0.2f;

    private void Update()
    {
        // The serialized delay is used as the countdown, so the inspector value is used up rather
        // than kept.
        m_time_before_enable -= Time.deltaTime;
        if(m_time_before_enable <= 0)
        {
            if(m_collider_to_enable)
            {
                m_collider_to_enable.enabled = true;
            }

            // Only this component is removed, not the object, so the collider stays enabled.
            Destroy(this);
        }
    }
}
