/*
 * Restarts a child vignette: Disable deactivates the first child, then the Enable coroutine
 * reactivates it after a zero-second wait and sets the Animator's "New Int" to 2; Start must run
 * first.
 */
using UnityEngine;

public class VignetteFix : MonoBehaviour
{
	private GameObject vignetteObject;

	private Animator vignetteAnimator;

	public void Start()
	{
		vignetteObject = transform.GetChild(0).gameObject;
		vignetteAnimator = vignetteObject.GetComponent<Animator>();
	}

	public void Disable()
	{
		vignetteObject.SetActive(false);
		StartCoroutine(Enable());
	}

	public System.Collections.IEnumerator Enable()
	{
		yield return new WaitForSeconds(0f);
		vignetteObject.SetActive(true);
		vignetteAnimator.SetInteger("New Int", 2);
	}
}
