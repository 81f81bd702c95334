/*
 * Keeps one persistent weather controller that raises a rain-ready flag after a real-time delay of
 * 120 seconds at start and a random delay after each reset, so pausing the game does not hold it
 * back.
 */
using System;
using UnityEngine;

public class WeatherControl : MonoBehaviour
{
    public static WeatherControl singleton;

    bool rainReady;

    private void Awake()
    {
        if (!singleton)
        {
            singleton = this;
        }
        else
            DestroyObject(gameObject);
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        StartCoroutine(PrepareRainEffect(120));
    }

    System.Collections.IEnumerator PrepareRainEffect(float time)
    {
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(time));

        rainReady = true;
    }

    public bool IsRainReady()
    {
        return rainReady;
    }

    public void ResetTimer()
    {
        rainReady = false;
        // The integer overload of Random.Range excludes its upper bound, so the delay is a whole
        // number from 120 to 359 seconds.
        StartCoroutine(PrepareRainEffect(UnityEngine.Random.Range(120,360)));
    }

}
