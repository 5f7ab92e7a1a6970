using UnityEngine;


public class Touch : MonoBehaviour
{
   
    // Start is called before the first frame update
    void Start()
    {
      
    }

    // Update is called once per frame
    void Update()
    {


        // Casts diagonally across this cell, from its lower left corner towards the upper right,
        // to find objects on the Default layer.
        RaycastHit2D hit= Physics2D.Raycast(transform.position + new Vector3(-0.25f, -0.25f), new Vector2(1, 1), (new Vector2(1, 1)*0.5f).magnitude, LayerMask.GetMask("Default"));
        Debug.DrawRay(transform.position + new Vector3(-0.25f, -0.25f), new Vector2(1, 1)*0.5f);
        if (hit)
        {
            print("hit");
        } 
    }
}
