using UnityEngine;

/// <summary>
/// Counts whole seconds of play while MediumRing.timergo is set; it stops while its object is hidden.
/// </summary>
public class timer1 : MonoBehaviour
{
    public static int minutes;
    float seconds;
    void Start()
    {
        minutes = 0;
        seconds = 0;
    }

    void Update()
    {
        if (MediumRing.timergo)
        {
            seconds += Time.deltaTime;
            minutes = (int)seconds;
        }
    }
}
