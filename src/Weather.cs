/*
 * Polls WeatherControl.singleton every frame and, once rain is ready, resets its timer and runs
 * one storm. The storm plays thunder, sets the animator to 1 and shows the lightning. After 1 s
 * the rain sound starts, and after another 1 s the rain lens effect turns on. The lens stays for
 * 23 s, then everything is undone with animator value 2.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Weather : MonoBehaviour
{
    private GameObject blitz;
    Animator animator;
    private GameObject lensEffect;

    private void Start()
    {
        lensEffect = GameObject.Find("Camera_Rain");
        lensEffect.SetActive(false);
        animator = this.GetComponent<Animator>();
        // Lightning is the child at index 5 and stays hidden until a storm starts.
        blitz = this.transform.GetChild(5).gameObject;
        blitz.SetActive(false);
    }

    private void Update()
    {
        // return if no rain should occur
        if(!WeatherControl.singleton.IsRainReady())
        {
            return;
        }
        WeatherControl.singleton.ResetTimer();
        StartCoroutine(StartRaining(0f));
    }

    IEnumerator StartRaining(float time) {
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(time));
        AudioManager.PlayClip(AudioManager.AudioClips.Thunder);
        animator.SetInteger("New Int", 1);
        blitz.SetActive(true);
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1));
        AudioManager.PlayClip(AudioManager.AudioClips.Rain);
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1));
        lensEffect.SetActive(true);
        // The whole storm therefore lasts about 25 s from its start.
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(23));
        lensEffect.SetActive(false);
        AudioManager.Stop();
        animator.SetInteger("New Int", 2);
        blitz.SetActive(false);
    }
}
