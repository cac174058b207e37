/*
 * Requests a web page each frame and sets the static adstart flag after any request that finishes
 * without an error; the callback it passes is empty, so only the flag keeps the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetCheck : MonoBehaviour
{
    public static bool adstart = false;
    void Update()
    {
        StartCoroutine(checkInternetConnection((bool isConnected) =>
        {
        }));

    }
    IEnumerator checkInternetConnection(Action<bool> action)
    {
        using (WWW www = new WWW("http://google.com"))
        {
            yield return www;
            if (www.error != null)
            {
                action(false);
            }
            else
            {
                action(true);
                adstart = true;
            }
        }
    }
}
