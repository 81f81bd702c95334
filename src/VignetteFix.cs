using UnityEngine;

public class VignetteFix : MonoBehaviour
{
	private GameObject vignetteObject;

	private Animator vignetteAnimator;

	public void Start()
	{
		this.vignetteObject = base.transform.GetChild(0).gameObject;
		this.vignetteAnimator = this.vignetteObject.GetComponent<Animator>();
	}

	/// <summary>
	/// The child is switched off and back on in separate frames, which restarts its Animator.
	/// </summary>
	public void Disable()
	{
		this.vignetteObject.SetActive(value: false);
		StartCoroutine(this.Enable());
	}

	public System.Collections.IEnumerator Enable()
	{
		// A zero-second wait still resumes no earlier than the next frame.
		yield return new WaitForSeconds(0f);
		this.vignetteObject.SetActive(value: true);
		this.vignetteAnimator.SetInteger("New Int", 2);
	}
}
