/*
 * Keeps its sprite hidden for ShowTime fixed steps, then spins it and shrinks its uniform scale by
 * 0.05 per fixed step until the scale reaches zero and the object destroys itself.
 */
using UnityEngine;

public class FadeEffect : MonoBehaviour
{
    int StepCount = 0;
    public int ShowTime = 10;
    SpriteRenderer sprite;
    float size;
    // Start is called before the first frame update
    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
        // Only the x scale is read, so the object becomes uniformly scaled on its first visible
        // step.
        size= transform.localScale.x;
        sprite.enabled = false;
    }
    private void FixedUpdate()
    {
        StepCount++;

        if(StepCount < ShowTime)
        {
            return;
        }
        else if(StepCount >= ShowTime)
        {
            sprite.enabled = true;
        }

        transform.Rotate(5, 0, 5);
        size -= 0.05f;
        transform.localScale = new Vector3(size,size,size);

        if (size <= 0)
        {
            Destroy(gameObject);
        }
    }
}
