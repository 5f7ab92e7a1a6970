using UnityEngine;

/// <summary>
/// Removes the object after SurvriseTime rendered frames, so the lifetime depends on the frame
/// rate.
/// </summary>
public class DestroyObject : MonoBehaviour
{
    int AATime=0;
    public int SurvriseTime=60;
    // Update is called once per frame
    void Update()
    {
        AATime++;
        if (AATime > SurvriseTime)
        {
            Destroy(this.gameObject);
        }
    }
}
