using UnityEngine;

/// <summary>
/// Removes the object after SurvriseTime rendered frames, so the lifetime depends on the frame
/// rate.
/// </summary>
public class DestroyObject : MonoBehaviour
{
    int FrameCount=0;
    public int SurvriseTime=60;
    // Update is called once per frame
    void Update()
    {
        FrameCount++;
        if (FrameCount > SurvriseTime)
        {
            Destroy(this.gameObject);
        }
    }
}
