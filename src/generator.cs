using UnityEngine;

/// <summary>
/// Lays the track ahead of the ring: each time the ring comes into the last piece laid, a copy of
/// the first roll goes one piece further on. zpos is where the next piece begins.
/// </summary>
public class generator : MonoBehaviour
{
    public static float zpos;
    public GameObject ring;
    public GameObject roll;
    float pieceLength = 37.8f;
    void Start()
    {
        zpos = pieceLength;
    }

    void Update()
    {
        if (ring.transform.position.z > zpos - pieceLength)
        {
            GameObject next = Instantiate(roll);
            next.transform.position = roll.transform.position + new Vector3(0, 0, zpos);
            zpos += pieceLength;
        }
    }
}
