/*
 * Makes a map creature hop, grow and sometimes spin when it is clicked, or when its z drops across
 * -1. Afterwards it restores the creature's local position and rotation.
 */
using UnityEngine;

public class MapJellyfishInteractive : MonoBehaviour
{
    private const float Z = -1f;

    private float m_z;
    
    void Update()
    {
        // Compares last frame's z with this one, so only the crossing fires: -0.8 then -1.2
        // triggers, while staying at -1.2 does not.
        float pz = m_z;
        m_z = transform.position.z;
        if(pz > Z && m_z <= Z)
            OnMouseDown();
    }

    void Start()
    {
    }

    void OnMouseDown()
    {
        // Ignored while a tween runs, so animations never stack and the restored pose is the
        // resting one.
        if(LeanTween.isTweening(gameObject))
            return;

        Vector3 p = transform.position;
        if(p.z < 0f && !CommonSpace.instance.isMapAnimateToCurrent)
        {
            Vector3 localPos = transform.localPosition;
            Quaternion localRot = transform.localRotation;
            const float minH = 2f;
            // The height lies between 2 and 3.5, and each leg lasts h * 0.2 s. Ping-pong with two
            // loops goes up and back in sec * 2. For h = 3, each leg is 0.6 s and the scale peaks
            // at 2.5 times.
            float h = Random.Range(minH, 3.5f);
            float sec = h * 0.2f;
            Vector3 scale0 = transform.localScale;
            LeanTween.moveLocalY(gameObject, h, sec).setEase(LeanTweenType.easeOutQuad)
                .setLoopPingPong().setLoopCount(2);
            LeanTween.scale(gameObject, scale0 * (h * 0.5f + 1f), sec).setEase(LeanTweenType.easeOutQuad)
                .setLoopPingPong().setLoopCount(2);
            // There is a 70% chance of one full turn, in a random direction, about a random axis,
            // spanning both legs.
            if(Random.value < 0.7f)
            {
                float r = Random.value;
                Vector3 ax = r < 0.33f ? Vector3.right : r < 0.66 ? Vector3.up : Vector3.forward;
                float sgn = Random.value < 0.5f ? 1 : -1;
                LeanTween.rotateAround(gameObject, ax, 360f * sgn, sec * 2f).setEase(LeanTweenType.easeInOutSine)
                    .setLoopCount(1);
            }

            CommonSpace.instance.audioSound.MapMonsterDance();
            
            GetComponent<Animator>().SetTrigger("move");
            // After both legs the pose is snapped back to the captured local values; the null
            // check skips an object destroyed meanwhile.
            LeanTween.delayedCall(sec * 2f, delegate () {
                if(transform != null)
                {
                    transform.localPosition = localPos;
                    transform.localRotation = localRot;
                }});
        }
    }
}
