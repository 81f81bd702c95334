/*
 * Opens either the store listing or a Facebook page in the browser through Application.OpenURL.
 */
using UnityEngine;

public class RateApp : MonoBehaviour 
{
	public void Rate()
	{
		Application.OpenURL ("http://play.google.com/store/apps/details?id=com.callazo.stopandroid");
	}

	public void Facebook()
	{
		Application.OpenURL ("https://www.facebook.com/callazo/");
	}
}
